using System.Configuration;
using System.Globalization;

namespace SyraVex
{
    public static class Common
    {
        /// <summary>
        /// Options read once from the program's settings (App.config); a missing or unreadable
        /// setting is false.
        /// </summary>
        public static class RunTimeOptions
        {
            public static bool IsRegulatorShown = ReadOption("IsRegulatorShown");
            public static bool IsInAdminMode = ReadOption("IsInAdminMode");

            private static bool ReadOption(string key)
            {
                return bool.TryParse(ConfigurationManager.AppSettings[key], out bool value) && value;
            }
        }

        /// <summary>
        /// Pack URI of the tree's small module picture. One blank placeholder serves every subtype
        /// and state.
        /// </summary>
        public static string GetModulePictureSmall(ushort nodeSubtype, bool isOffline)
        {
            return "pack://application:,,,/SyraVex;component/src/Images/ModuleSmall.png";
        }

        /// <summary>
        /// Reads a number as the user typed it, in the current culture; null when the text is no
        /// number.
        /// </summary>
        public static double? ParseDouble(string text)
        {
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
                return value;
            return null;
        }
    }
}
