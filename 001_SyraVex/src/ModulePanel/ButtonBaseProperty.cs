using System.Windows;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A button that shows the language string of KeyButtonString.
    /// </summary>
    public abstract class ButtonBaseProperty : ColumnsProperty<string>
    {
        public string KeyButtonString { get; set; }

        public string ButtonString => LanguageDictionary.STRING(KeyButtonString);

        /// <summary>
        /// Shows no name beside the button.
        /// </summary>
        public bool NoDescription { get; set; }

        public Thickness ButtonMargin { get; set; }
    }
}
