namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A check box with its name.
    /// </summary>
    public class CheckBoxProperty : ColumnsProperty<bool>
    {
    }
}
