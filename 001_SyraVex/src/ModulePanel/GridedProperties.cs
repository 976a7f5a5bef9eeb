using Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A grid of Rows by Columns that places each of its VisualItems by the item's Positioning. It
    /// hands ModuleTab, Update and UpdateLanguage on to every item.
    /// </summary>
    public class GridedProperties : NotifyChangedObject, IVisualItem, IProperty, IUpdateProperty
    {
        private ModuleTabProperties moduleTab;
        private bool isEnabled = true;
        private Visibility visibility = Visibility.Visible;

        public ObservableCollection<IVisualItem> VisualItems { get; } = new ObservableCollection<IVisualItem>();
        public int Rows { get; set; }
        public int Columns { get; set; } = 10;

        /// <summary>
        /// Heights of the rows given by AddRowWithHeight; the other rows size to their content.
        /// </summary>
        public Dictionary<int, double> RowHeights { get; } = new Dictionary<int, double>();

        public GridPositioning Positioning { get; set; } = new GridPositioning();

        public ModuleTabProperties ModuleTab
        {
            get { return moduleTab; }
            set
            {
                moduleTab = value;
                foreach (IProperty item in VisualItems.OfType<IProperty>())
                    item.ModuleTab = value;
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value); }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set { SetProperty(ref visibility, value); }
        }

        public void AddRowWithHeight(int row, double height)
        {
            RowHeights[row] = height;
        }

        public virtual void UpdateLanguage()
        {
            foreach (IVisualItem item in VisualItems)
                item.UpdateLanguage();
        }

        public void Update(bool hardUpdate = false)
        {
            foreach (IUpdateProperty item in VisualItems.OfType<IUpdateProperty>())
                item.Update(hardUpdate);
        }
    }
}
