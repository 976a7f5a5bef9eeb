namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A property bound to one register.
    /// </summary>
    public interface IOneRegisterProperty
    {
        REGISTER Register { get; }
        ushort IRegister { get; }
    }
}
