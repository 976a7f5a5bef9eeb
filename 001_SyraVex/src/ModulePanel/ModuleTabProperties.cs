using System;
using SyraVex.Model;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// The tab of one module, and the conversions between its registers and the numbers shown.
    /// Numbers are rounded to the nearest register unit and shown in the current culture.
    /// </summary>
    public class ModuleTabProperties
    {
        public ModuleBase module;

        public ModuleBase Module => module;

        public ModuleTabProperties(ModuleBase module)
        {
            this.module = module;
        }

        // Example: 1.5 is written as 15 and 15 is shown as 1.5.
        public static ushort MultiplyBy10(double value)
        {
            return (ushort)Math.Round(value * 10);
        }

        public static string DivideBy10(ushort value)
        {
            return (value / 10d).ToString();
        }

        public static ushort MultiplyBy100(double value)
        {
            return (ushort)Math.Round(value * 100);
        }

        // Example: 150 is shown as 1.50.
        public static string DivideBy100_Show2Points(ushort value)
        {
            return (value / 100d).ToString("0.00");
        }

        public static ushort MultiplyBy1000(double value)
        {
            return (ushort)Math.Round(value * 1000);
        }

        public static string DivideBy1000(ushort value)
        {
            return (value / 1000d).ToString();
        }
    }
}
