using System.Windows;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A text of its own, such as a warning beside a property.
    /// </summary>
    public class LabelProperty : ColumnsProperty<string>
    {
        public HorizontalAlignment PropertyNameHorizontalAlignment { get; set; }
        public Thickness PropertyNameMargin { get; set; }

        /// <summary>
        /// Shows a colon after the text.
        /// </summary>
        public bool ShowTwoPoints { get; set; } = true;

        public double LineHeight { get; set; } = double.NaN;
    }
}
