using Common;
using SyraVex.Model;
using System.Windows;
using System.Windows.Media;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// Base of the panel's properties: a Value of the module of ModuleTab, shown under a name at
    /// Positioning in the grid of its GridedProperties.
    /// </summary>
    public abstract class ModuleProperty<T> : NotifyChangedObject, IVisualItem, IProperty, IUpdateProperty
    {
        protected ModuleTabProperties moduleTab;
        protected ModuleBase module;

        private string keyPropertyName;
        private string propertyName;
        private bool isEnabled = true;
        private Visibility visibility = Visibility.Visible;
        private Brush foreground = COLORS.BRUSH_TEXT_DEFAULT;

        /// <summary>
        /// Hands the tab's module to the property.
        /// </summary>
        public virtual ModuleTabProperties ModuleTab
        {
            get { return moduleTab; }
            set
            {
                moduleTab = value;
                module = value?.Module;
            }
        }

        public abstract T Value { get; set; }

        /// <summary>
        /// Shows what the module's RegsMap holds; hardUpdate shows it even when it looks unchanged.
        /// </summary>
        public abstract void Update(bool hardUpdate = false);

        public virtual bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value); }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set { SetProperty(ref visibility, value); }
        }

        public Brush Foreground
        {
            get { return foreground; }
            set { SetProperty(ref foreground, value); }
        }

        public double FontSize { get; set; } = 14;

        public GridPositioning Positioning { get; set; } = new GridPositioning();

        public MsgInteraction Interaction => MsgInteraction.Default;

        /// <summary>
        /// Key of the name's language string. While it is set, it wins over the literal name.
        /// </summary>
        public string KeyPropertyName
        {
            get { return keyPropertyName; }
            set
            {
                keyPropertyName = value;
                OnPropertyChanged(nameof(PropertyName));
            }
        }

        /// <summary>
        /// The name shown: the language string of KeyPropertyName, else the literal text set here.
        /// </summary>
        public virtual string PropertyName
        {
            get { return keyPropertyName != null ? LanguageDictionary.STRING(keyPropertyName) : propertyName; }
            set
            {
                propertyName = value;
                OnPropertyChanged(nameof(PropertyName));
            }
        }

        /// <summary>
        /// Every text is read again from the language resources.
        /// </summary>
        public virtual void UpdateLanguage()
        {
            OnPropertyChanged(null);
        }
    }
}
