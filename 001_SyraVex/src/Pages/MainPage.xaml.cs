using SyraVex.Model;
using SyraVex.ModulePanel;
using SyraVex.Tree;
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SyraVex.Pages
{
    /// <summary>
    /// The program's main page: the gateways of the settings in a tree, and the panel of the
    /// selected module.
    /// </summary>
    public partial class MainPage : Page
    {
        private readonly ObservableCollection<ProxyPower> gateways = new ObservableCollection<ProxyPower>();
        private RaptorGeneral panel;
        private DispatcherTimer pollTimer;

        public MainPage()
        {
            InitializeComponent();
            // Each setting named Gateway... holds a gateway and the modules behind it, the gateway
            // first, as "IP address;serial number;subtype" separated by |.
            foreach (string key in ConfigurationManager.AppSettings.AllKeys.Where(name => name.StartsWith("Gateway")))
            {
                string[] modules = ConfigurationManager.AppSettings[key].Split('|');
                ProxyPower gateway = new ProxyPower(CreateModule(modules[0]));
                foreach (string module in modules.Skip(1))
                    gateway.Children.Add(CreateModule(module));

                // the gateways stand in tree order, as they compare themselves
                int index = 0;
                while (index < gateways.Count && gateway.TreeCompareTo(gateways[index]) > 0)
                    index++;
                gateways.Insert(index, gateway);
            }
            GatewayTree.ItemsSource = gateways;
        }

        private static ModuleOnline CreateModule(string setting)
        {
            string[] fields = setting.Split(';').Select(field => field.Trim()).ToArray();
            return new ModuleOnline(fields[0], uint.Parse(fields[1]), ushort.Parse(fields[2]), SystemOnline.GetAdapterFor(fields[0]));
        }

        private void OnItemExpanded(object sender, RoutedEventArgs e)
        {
            ((e.OriginalSource as TreeViewItem)?.DataContext as ITreeItem)?.OnExpanded();
        }

        private void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            ((e.OriginalSource as FrameworkElement)?.DataContext as ITreeItem)?.RMouseClicked();
        }

        /// <summary>
        /// A selected module opens its panel once its registers are read; the panel then shows
        /// them read again about once a second.
        /// </summary>
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ClosePanel();
            ModuleOnline module = e.NewValue as ModuleOnline;
            if (module == null || !module.InitialRead(true, false))
                return;

            RaptorGeneral shown = new RaptorGeneral { ModuleTab = new ModuleTabProperties(module) };
            panel = shown;
            PanelHost.Content = shown;
            shown.OnAppear();
            pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            pollTimer.Tick += delegate
            {
                if (module.InitialRead(true, false))
                    shown.Update();
            };
            pollTimer.Start();
        }

        private void ClosePanel()
        {
            if (panel == null)
                return;
            pollTimer.Stop();
            panel.StopMotorInfoPoll();
            PanelHost.Content = null;
            panel = null;
        }
    }
}
