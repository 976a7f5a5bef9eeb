namespace SyraVex.Tree
{
    /// <summary>
    /// A node as the tree shows it and passes the user's actions to it.
    /// </summary>
    public interface ITreeItem
    {
        string TreeDescription { get; }
        string ImageSource { get; }

        void OnExpanded();
        void RMouseClicked();
    }
}
