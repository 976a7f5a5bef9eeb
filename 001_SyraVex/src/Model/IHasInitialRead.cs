namespace SyraVex.Model
{
    /// <summary>
    /// Reads what it shows from its modules; true when every read succeeded.
    /// </summary>
    public interface IHasInitialRead
    {
        bool InitialRead();
    }
}
