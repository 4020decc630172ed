namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Internal marker attribute; a local definition, not one from a referenced library.
    /// </summary>
    internal sealed partial class EmbeddedAttribute : System.Attribute { }
}
