/*
 * Abstract string property exposing its paired checkbox and textbox through their base types.
 */
namespace SyraVex.ModulePanel
{
    public abstract class BaseCheckboxWithTextBoxProperty : ModuleProperty<string>
    {
        public abstract CheckBoxProperty CheckBoxVisual { get; }
        public abstract TextBoxProperty TxtBoxVisual { get; }
    }
}
