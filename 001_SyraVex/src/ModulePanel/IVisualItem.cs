namespace SyraVex.ModulePanel
{
    /// <summary>
    /// An item that a GridedProperties places in its grid.
    /// </summary>
    public interface IVisualItem
    {
        bool IsEnabled { get; set; }

        /// <summary>
        /// Reads the language resources again.
        /// </summary>
        void UpdateLanguage();
    }
}
