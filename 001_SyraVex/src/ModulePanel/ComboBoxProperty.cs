using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A combo box of ComboItems. It selects the first item that the module holds, and writes the
    /// item that the user chooses.
    /// </summary>
    public class ComboBoxProperty : ColumnsProperty<ComboBoxItemVM>
    {
        /// <summary>
        /// Text shown while the module holds none of the items.
        /// </summary>
        public string TxtDefaultValue { get; set; }

        /// <summary>
        /// Shows Msg_Unable_To_Write_Property when an item's Write fails.
        /// </summary>
        public bool ShowDefaultErrorMessage { get; set; } = true;

        public ObservableCollection<ComboBoxItemVM> ComboItems { get; } = new ObservableCollection<ComboBoxItemVM>();

        /// <summary>
        /// Called with the new selection, null included, each time it changes.
        /// </summary>
        public Action<ComboBoxItemVM> ValueChanged { get; set; }

        public string DefaultText => Value == null ? TxtDefaultValue : null;

        /// <summary>
        /// The user's choice: selected only when its Write succeeds, else the selection is shown
        /// again.
        /// </summary>
        public override ComboBoxItemVM Value
        {
            get { return base.Value; }
            set
            {
                if (value == null || value == base.Value)
                    return;
                if (value.Write(module))
                    Select(value);
                else if (ShowDefaultErrorMessage)
                    Interaction.ShowError(LanguageDictionary.STRING("Msg_Unable_To_Write_Property", PropertyName));
                OnPropertyChanged(nameof(Value));
            }
        }

        public override void Update(bool hardUpdate = false)
        {
            Select(ComboItems.FirstOrDefault(item => item.Check(module)));
        }

        public override void UpdateLanguage()
        {
            base.UpdateLanguage();
            foreach (ComboBoxItemVM item in ComboItems)
                item.UpdateLanguage();
        }

        private void Select(ComboBoxItemVM item)
        {
            if (item == base.Value)
                return;
            ShowValue(item, false);
            OnPropertyChanged(nameof(DefaultText));
            ValueChanged?.Invoke(item);
        }
    }
}
