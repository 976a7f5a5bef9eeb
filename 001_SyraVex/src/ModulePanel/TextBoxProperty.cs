using System.Linq;
using System.Windows.Media;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A text box with its name and unit.
    /// </summary>
    public class TextBoxProperty : ColumnsProperty<string>
    {
        private string keyMetricType;
        private Brush background = Brushes.White;
        private object toolTip;

        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Shows Msg_Unable_To_Write_Property when a write fails.
        /// </summary>
        public bool ShowDefaultErrorMessage { get; set; } = true;

        /// <summary>
        /// Key of the unit's language string.
        /// </summary>
        public string KeyMetricType
        {
            get { return keyMetricType; }
            set
            {
                keyMetricType = value;
                OnPropertyChanged(nameof(MetricType));
            }
        }

        public string MetricType => keyMetricType != null ? LanguageDictionary.STRING(keyMetricType) : null;

        public Brush Background
        {
            get { return background; }
            set { SetProperty(ref background, value); }
        }

        /// <summary>
        /// Key of the tooltip's language string, formatted with ParamsKeyTooltip.
        /// </summary>
        public string KeyTooltip { get; set; }
        public ParamKeyTooltip[] ParamsKeyTooltip { get; set; } = new ParamKeyTooltip[0];

        /// <summary>
        /// The tooltip set here, else the text of KeyTooltip.
        /// </summary>
        public object ToolTip
        {
            get
            {
                if (toolTip == null && KeyTooltip != null)
                    return LanguageDictionary.STRING(KeyTooltip, ParamsKeyTooltip.Select(param => param.Text).ToArray());
                return toolTip;
            }
            set { SetProperty(ref toolTip, value); }
        }

        /// <summary>
        /// The entry refused or written: the error is shown when asked for, then the module's value
        /// again.
        /// </summary>
        protected void EndWrite(bool written)
        {
            if (!written && ShowDefaultErrorMessage)
                Interaction.ShowError(LanguageDictionary.STRING("Msg_Unable_To_Write_Property", PropertyName));
            Update(true);
        }
    }
}
