using System.Collections.ObjectModel;

namespace SyraVex.Model
{
    /// <summary>
    /// The modules of a source that are reached over the network.
    /// </summary>
    public interface IModulesOnlineSource
    {
        ReadOnlyCollection<ModuleOnline> OnlineModules { get; }
    }
}
