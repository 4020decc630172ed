using Microsoft.AspNetCore.Components;

namespace Leader;

/// <summary>
/// ComponentBase that a page can redraw FPS times a second while it is alive, and that any thread can
/// ask to redraw. Parts (IsPage false) are redrawn by their page or through Update.
/// </summary>
public class ComponentBaseEx : ComponentBase, IDisposable
{
    Timer _timer;

    [Inject]
    public IServiceProvider Service { get; set; }

    public virtual double FPS { get; set; }

    public virtual bool IsPage { get; set; } = true;

    public void Update() => _ = UpdateAsync();

    public Task UpdateAsync() => InvokeAsync(StateHasChanged);

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender && IsPage && FPS > 0)
        {
            var period = TimeSpan.FromSeconds(1 / FPS);
            _timer = new Timer(_ => Tick(), null, period, period);
        }
        base.OnAfterRender(firstRender);
    }

    async void Tick()
    {
        try
        {
            await UpdateAsync();
        }
        catch
        {
            // The circuit went away between two ticks; Dispose stops the timer.
        }
    }

    public virtual void Dispose()
    {
        _timer?.Dispose();
        _timer = null;
    }
}
