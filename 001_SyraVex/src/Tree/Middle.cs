using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SyraVex.Tree
{
    /// <summary>
    /// A tree node between the root and the leaves: it has Children of type T, a place in the tree
    /// order and the texts and picture that the tree shows.
    /// </summary>
    public abstract class Middle<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

        /// <summary>
        /// A null name raises the change for every property.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // tree order: type first, then item, then sub item
        public abstract ushort TreeOrderMetricType { get; }
        public abstract uint TreeOrderMetricItem { get; }
        public abstract uint TreeOrderMetricSub { get; }
        public abstract string TreeOrderStringMetric { get; }

        // shown by the tree
        public abstract string NumChilds { get; }
        public abstract string TreeDescription { get; }
        public abstract string ImageSource { get; }

        public abstract void OnExpanded();
        public abstract void RMouseClicked();
    }
}
