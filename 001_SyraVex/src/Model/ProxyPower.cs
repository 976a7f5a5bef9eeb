/*
 * Models a gateway as a tree node whose Children are the online modules reached through it, while
 * the gateway module itself is kept apart in Module. The collection properties join the gateway
 * and its children in different orders. Expanding the node first asks SystemOnline to add IPs into
 * Children. It then reads every child in parallel on the thread pool. Ordering uses the gateway's
 * IP dword, then its serial number.
 */
using SyraVex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyraVex.Model
{
    public class ProxyPower : Tree.Middle<ModuleOnline>, IProxyPower, IModulesOnlineSource, ITreeModuleOnlineParent
    {
        /// <summary>
        /// The type metric is a constant, so all gateway nodes share it; the item and sub metrics
        /// then order them by IP dword and serial number.
        /// </summary>
        public override ushort TreeOrderMetricType => 201;

        public override uint TreeOrderMetricItem => Module.IPAddrDword;

        public override uint TreeOrderMetricSub => Module.NodeSerialNumber;

        public override string TreeOrderStringMetric => null;

        /// <summary>
        /// the gateway module
        /// </summary>
        public ModuleOnline Module
        {
            get { return module; }
            // The value must not be null, because it is dereferenced at once. Passing null to
            // OnPropertyChanged signals that every property changed, since most of them derive
            // from Module.
            set
            {
                module = value;
                module.OverrideActualSelection = this;
                OnPropertyChanged(null);
            }
        }
        private ModuleOnline module;

        public bool IsOffline => false;

        /// <summary>
        /// The children come first and the gateway last; Union drops any duplicate under default
        /// equality.
        /// </summary>
        public ReadOnlyCollection<ModuleBase> ModulesCollection
            => Children.Union(new ModuleOnline[] { Module }).ToList<ModuleBase>().AsReadOnly();


        public ReadOnlyCollection<ModuleOnline> OnlineModules => ModulesWithGateway;

        /// <summary>
        /// Same set as ModulesCollection, but with the gateway first.
        /// </summary>
        public ReadOnlyCollection<ModuleOnline> ModulesWithGateway
            => new ModuleOnline[] { Module }.Union(Children).ToList().AsReadOnly();
        /// <summary>
        /// In difference to OnlineModules only those modules are returned are really connected, that gateway is not included.
        /// </summary>
        public ObservableCollection<ModuleOnline> OnlineModuleTreeChildren => Children;

        public bool HasModules => Children.Any();

        /// <summary>
        /// Only the children are grouped, not the gateway; any IP dword shared by two children
        /// gives a group of count 2, so the result is true.
        /// </summary>
        public bool HasDuplicatedIPs
                    => Children.GroupBy(item => item.IPAddrDword)
                    .Any(gr => gr.Count() > 1);

        public override string NumChilds => LanguageDictionary.STRING("Tree_Module", Children.Count);

        public override string TreeDescription => Module.IPAddr;

        public string Name => Module.IPAddr;

        public override string ImageSource
            => Common.GetModulePictureSmall(Module.NodeSubtype, false);

        public ProxyPower(ModuleOnline module)
        {
            Module = module;
            // HasDuplicatedIPs is computed, so bindings are told to refresh it on every change to
            // Children.
            Children.CollectionChanged += delegate
            {
                OnPropertyChanged(nameof(HasDuplicatedIPs));
            };
        }

        public bool InitialRead()
        {
            // With no children it returns true at once, and no counter or work items are created.
            if (!Children.Any())
            {
                return true;
            }
            var success = true;
            var mre = new ManualResetEventWrapper(false);
            // The counter equals the number of queued items; each item calls Set once when its
            // read finishes.
            mre.SetCounter(Children.Count);
            foreach (var module in Children)
            {
                ThreadPool.QueueUserWorkItem((_) =>
                        {
                            if (!module.InitialRead(false, false))
                            {
                                success = false;
                            }
                            mre.Set();
                        }
                    );               
            }
            // The wait ends after 25 seconds even if reads are still running; the result of
            // WaitOne is ignored, so success reflects only the reads that have finished by then.
            mre.WaitOne(25000);
            return success;
        }


        public override void OnExpanded()
        {
            // The wait cursor stays on while the calling thread blocks on the IP update and on the
            // read, which can take up to 25 seconds.
            Mouse.OverrideCursor = Cursors.Wait;
            SystemOnline.AddIP_IfNeeded(Module.Adapter, Children, null);
            Mouse.OverrideCursor = null;
            Mouse.OverrideCursor = Cursors.Wait;
            InitialRead();                
                Mouse.OverrideCursor = null;
        }


        public int TreeCompareTo(Tree.IComparableChild _other)
        {
            var other = _other as IProxyPower;
            if (other != null)
            {
                // Example: if this IP is 10 and the other is 5, the result is 1. With equal IPs,
                // the serial numbers decide the same way. Every other case, including identical
                // keys, gives -1, so 0 is never returned.
                if (other.Module.IPAddrDword < this.Module.IPAddrDword) return 1;
                if (other.Module.IPAddrDword == this.Module.IPAddrDword
                    && other.Module.NodeSerialNumber < this.Module.NodeSerialNumber) return 1;

                return -1;



            }
            // Items that are not gateways always sort before this node.
            return 1;
        }

        /// <summary>
        /// Checks if the have the same IP
        /// We do not check for the subnet, because due to DHCP it is possible that a gateway gets an IP with subnet m8 then one with 0
        /// At this place we only want to know, if we have this gateway in our list to update information, e.g. State.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsTheSameIPAs(IProxyPower other)
        {
            return other.Module.IPAddrDword == this.Module.IPAddrDword;
        }

        public override void RMouseClicked()
        {
        }
        public void RMouseClicked(IEnumerable<IProxyPower> selection)
        {
        }

        public override string ToString()
        {
            return $"Gateway [{Module.NodeSerialNumber} - {Module.IPAddr}]";
        }






    }
}
