using SyraVex.Model;
using System;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A check box whose state comes from UpdateValue and whose changes go to SetValue.
    /// </summary>
    public class ComplexCheckBoxProperty : CheckBoxProperty
    {
        public Func<bool> UpdateValue { get; set; }
        public Func<ModuleBase, bool, bool> SetValue { get; set; }

        /// <summary>
        /// The user's change; the module's state is shown again afterwards, so a refused write
        /// puts the box back.
        /// </summary>
        public override bool Value
        {
            get { return base.Value; }
            set
            {
                SetValue(module, value);
                Update(true);
            }
        }

        public override void Update(bool hardUpdate = false)
        {
            ShowValue(UpdateValue(), hardUpdate);
        }
    }
}
