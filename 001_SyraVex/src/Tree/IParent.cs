namespace SyraVex.Tree
{
    /// <summary>
    /// A node with children, which the tree counts beside it.
    /// </summary>
    public interface IParent
    {
        string NumChilds { get; }
    }
}
