using System.Windows;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A property shown in three columns, name, value and unit, sized by StarColumn1Length to
    /// StarColumn3Length. Value only holds what is shown; the derived properties write the user's
    /// entries to the module.
    /// </summary>
    public class ColumnsProperty<T> : ModuleProperty<T>
    {
        private T value;

        public GridLength StarColumn1Length { get; set; } = new GridLength(1, GridUnitType.Star);
        public GridLength StarColumn2Length { get; set; } = new GridLength(1, GridUnitType.Star);
        public GridLength StarColumn3Length { get; set; } = new GridLength(1, GridUnitType.Star);

        public override T Value
        {
            get { return value; }
            set { ShowValue(value, false); }
        }

        public override void Update(bool hardUpdate = false)
        {
        }

        /// <summary>
        /// Shows the value; force raises the change even for an equal value, so that a view that
        /// holds a refused entry shows the value again.
        /// </summary>
        protected void ShowValue(T newValue, bool force)
        {
            if (!force && Equals(value, newValue))
                return;
            value = newValue;
            OnPropertyChanged(nameof(Value));
        }
    }
}
