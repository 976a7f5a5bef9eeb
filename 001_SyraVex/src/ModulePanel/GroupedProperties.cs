namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A GridedProperties under a header.
    /// </summary>
    public class GroupedProperties : GridedProperties
    {
        private string keyDescription;
        private string description;

        public double HeaderFontSize { get; set; } = 16;

        /// <summary>
        /// Key of the header's language string. While it is set, it wins over the literal header.
        /// </summary>
        public string KeyDescription
        {
            get { return keyDescription; }
            set
            {
                keyDescription = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// The header shown: the language string of KeyDescription, else the literal text set here.
        /// </summary>
        public string Description
        {
            get { return keyDescription != null ? LanguageDictionary.STRING(keyDescription) : description; }
            set
            {
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public override void UpdateLanguage()
        {
            base.UpdateLanguage();
            OnPropertyChanged(nameof(Description));
        }
    }
}
