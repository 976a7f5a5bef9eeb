using System.Windows;

namespace SyraVex
{
    /// <summary>
    /// Reads the language strings merged into the application's resources.
    /// </summary>
    public static class LanguageDictionary
    {
        /// <summary>
        /// The string resource of the key, formatted with the arguments; the key itself when the
        /// resources hold no such string.
        /// </summary>
        public static string STRING(string key, params object[] args)
        {
            string text = Application.Current?.TryFindResource(key) as string;
            if (text == null)
                return key;
            return args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
