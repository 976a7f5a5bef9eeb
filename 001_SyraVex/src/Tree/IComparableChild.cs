namespace SyraVex.Tree
{
    /// <summary>
    /// A node that its siblings are sorted against.
    /// </summary>
    public interface IComparableChild
    {
        int TreeCompareTo(IComparableChild other);
    }
}
