namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A toggle button that shows the language string of KeyStateChecked or KeyStateUnChecked.
    /// </summary>
    public class ComplexToggleProperty : ComplexCheckBoxProperty
    {
        public string KeyStateChecked { get; set; }
        public string KeyStateUnChecked { get; set; }

        public string StateText => LanguageDictionary.STRING(Value ? KeyStateChecked : KeyStateUnChecked);

        public override void Update(bool hardUpdate = false)
        {
            base.Update(hardUpdate);
            OnPropertyChanged(nameof(StateText));
        }
    }
}
