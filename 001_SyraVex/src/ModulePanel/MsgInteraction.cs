/*
 * Errors get an OK box captioned with the App_Title language string, and questions get a Yes/No
 * box whose pressed button is returned. The panel's properties reach both through the one shared
 * Default instance.
 */
using System.Windows;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// Shows the panel's errors and questions in message boxes.
    /// </summary>
    public class MsgInteraction : IMsgInteraction
    {
        public static readonly MsgInteraction Default = new MsgInteraction();

        public void ShowError(string message)
        {
            MessageBox.Show(message, LanguageDictionary.STRING("App_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public MessageBoxResult PromptUser(string message, string caption, MessageBoxImage image)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.YesNo, image);
        }
    }
}
