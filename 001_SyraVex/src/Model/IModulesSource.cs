using System.Collections.ObjectModel;

namespace SyraVex.Model
{
    /// <summary>
    /// Every module of a source, the gateway included.
    /// </summary>
    public interface IModulesSource
    {
        ReadOnlyCollection<ModuleBase> ModulesCollection { get; }
    }
}
