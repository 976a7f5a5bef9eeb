using System.Windows.Media;

namespace Common
{
    /// <summary>
    /// Brushes of the module panel. The system brushes are frozen, so they may be assigned from any
    /// thread.
    /// </summary>
    public static class COLORS
    {
        public static readonly Brush BRUSH_TEXT_DEFAULT = Brushes.Black;
        public static readonly Brush BRUSH_ERROR = Brushes.Red;
        public static readonly Brush BRUSH_OK = Brushes.LimeGreen;
        public static readonly Brush BRUSH_ATTENTION = Brushes.Orange;
    }
}
