namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A part of the panel that shows the module of its tab.
    /// </summary>
    public interface IProperty
    {
        ModuleTabProperties ModuleTab { get; set; }
    }
}
