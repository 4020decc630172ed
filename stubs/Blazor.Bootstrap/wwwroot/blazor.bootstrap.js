// Stand-in for Blazor.Bootstrap's script: its components need no script.
