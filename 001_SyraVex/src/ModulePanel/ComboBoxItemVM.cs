using Common;
using SyraVex.Model;
using System;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// An item of a ComboBoxProperty: Check says whether the module holds it, Write sets it.
    /// </summary>
    public class ComboBoxItemVM : NotifyChangedObject
    {
        public string ItemKey { get; set; }
        public string ItemName { get; set; }
        public Func<ModuleBase, bool> Check { get; set; }
        public Func<ModuleBase, bool> Write { get; set; }

        /// <summary>
        /// The language string of ItemKey, else the literal ItemName.
        /// </summary>
        public string Text => ItemKey != null ? LanguageDictionary.STRING(ItemKey) : ItemName;

        public void UpdateLanguage()
        {
            OnPropertyChanged(nameof(Text));
        }
    }
}
