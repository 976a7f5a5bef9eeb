using System.Windows;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// Asks the user a question.
    /// </summary>
    public interface IMsgInteraction
    {
        MessageBoxResult PromptUser(string message, string caption, MessageBoxImage image);
    }
}
