namespace SyraVex.Tree
{
    /// <summary>
    /// A node under a parent, sorted among its siblings.
    /// </summary>
    public interface IChild : IComparableChild
    {
    }
}
