/*
 * Contract for gateway tree nodes: exposes the gateway module and a right-click handler that
 * receives the selected gateways.
 */
using SyraVex.Tree;
using System.Collections.Generic;

namespace SyraVex.Model
{
    public interface IProxyPower : IHasInitialRead, IModulesSource, IParent, ITreeItem, IChild
    {
        ModuleOnline Module { get; }

        void RMouseClicked(IEnumerable<IProxyPower> selection);
    }
}
