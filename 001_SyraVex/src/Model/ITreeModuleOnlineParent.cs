using System.Collections.ObjectModel;

namespace SyraVex.Model
{
    /// <summary>
    /// The modules that the tree shows under a node.
    /// </summary>
    public interface ITreeModuleOnlineParent
    {
        ObservableCollection<ModuleOnline> OnlineModuleTreeChildren { get; }
    }
}
