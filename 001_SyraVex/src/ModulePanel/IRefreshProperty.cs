namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A panel that refreshes itself when it is displayed.
    /// </summary>
    public interface IRefreshProperty
    {
        void OnAppear();
    }
}
