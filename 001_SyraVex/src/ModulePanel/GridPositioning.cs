using System.Windows;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// Place of an item in the grid of its GridedProperties. A NaN height sizes it to its content.
    /// </summary>
    public class GridPositioning
    {
        public int Column { get; set; }
        public int Row { get; set; }
        public int ColumnSpan { get; set; } = 1;
        public double Height { get; set; } = double.NaN;
        public HorizontalAlignment Alignment { get; set; } = HorizontalAlignment.Stretch;
    }
}
