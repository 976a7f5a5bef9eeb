namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A part of the panel that shows again what the module's registers hold.
    /// </summary>
    public interface IUpdateProperty
    {
        void Update(bool hardUpdate = false);
    }
}
