/*
 * Combines a checkbox and a textbox into one string-valued module property, passing tab
 * assignment, enablement, language and update calls on to both parts. Setting either part also
 * sets its three grid column widths. The value read back depends on the checkbox: when it is
 * unchecked, the textbox's maximum is returned as text.
 */
namespace SyraVex.ModulePanel
{
    /// <summary>
    /// Class to Add a Checkbox and a Textbox property based on the textbox (<see cref="TxtType"/>) and the Checkbox (<see cref="ChkType"/>).
    /// </summary>
    /// <typeparam name="ChkType">Generic variable indicate the type of the checkbox<see cref="CheckBoxProperty"/></typeparam>
    /// <typeparam name="TxtType">Generic variable indicate the type of the Textbox <see cref="TextBoxProperty"/></typeparam>
    public class CheckboxWithTextBoxProperty<ChkType, TxtType> : BaseCheckboxWithTextBoxProperty
        where ChkType : CheckBoxProperty
        where TxtType : TextBoxProperty
    {
        private ChkType checkBox;
        private TxtType textBox;

        public override CheckBoxProperty CheckBoxVisual => checkBox;
        public override TextBoxProperty TxtBoxVisual => textBox;

        /// <summary>
        /// CheckBox and TextBox must both be assigned before this setter runs, because it writes to
        /// both parts.
        /// </summary>
        public override ModuleTabProperties ModuleTab 
        { 
            get => moduleTab;
            set
            {
                moduleTab = value;
                checkBox.ModuleTab = value;
                textBox.ModuleTab = value;
            }
        }
        public ChkType CheckBox
        {
            get => checkBox;
            set
            {
                checkBox = value;
                // Checkbox columns: a fixed 5-pixel third column, with 1* and 0.25* sharing the
                // rest.
                checkBox.StarColumn1Length = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                checkBox.StarColumn2Length = new System.Windows.GridLength(0.25, System.Windows.GridUnitType.Star);
                checkBox.StarColumn3Length = new System.Windows.GridLength(5, System.Windows.GridUnitType.Pixel);
            }
        }
        public TxtType TextBox
        {
            get => textBox;
            set
            {
                textBox = value;
                // Textbox columns: a fixed 5-pixel first column, then 1* and 1.5* splitting the
                // rest; for example, 250 spare pixels give 100 and 150.
                textBox.StarColumn1Length = new System.Windows.GridLength(5, System.Windows.GridUnitType.Pixel);
                textBox.StarColumn2Length = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                textBox.StarColumn3Length = new System.Windows.GridLength(1.5, System.Windows.GridUnitType.Star);
            }
        }
        public override string Value
        {
            get
            {
                // When unchecked, the typed text is ignored and MaxValue is cast to double and
                // returned as a string; for example, 100 gives "100".
                return checkBox.Value ? textBox.Value : ((double)textBox.MaxValue).ToString();
            }
            set
            {
                // Sets only the text, so an unchecked box still makes reads return the MaxValue
                // fallback.
                textBox.Value = value;
            }
        }

        public override bool IsEnabled 
        {
            // Enabled only when both parts are enabled.
            get => textBox.IsEnabled && checkBox.IsEnabled;
            set
            {
                textBox.IsEnabled = value;
                checkBox.IsEnabled = value;
            }
        }
        public override void UpdateLanguage()
        {
            checkBox.UpdateLanguage();
            textBox.UpdateLanguage();
        }
        /// <summary>
        /// Both parts get their default Update call, whatever hardUpdate is.
        /// </summary>
        public override void Update(bool hardUpdate = false)
        {
            textBox.Update();
            checkBox.Update();
        }
    }
}
