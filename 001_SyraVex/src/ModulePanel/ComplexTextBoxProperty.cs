using System;
using System.Collections.Generic;
using System.Linq;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A text box whose value comes from UpdateValue and whose entries go to SetValue, for a value
    /// made of several Registers.
    /// </summary>
    public class ComplexTextBoxProperty : TextBoxProperty
    {
        public Func<string> UpdateValue { get; set; }
        public Func<string, bool> SetValue { get; set; }
        public List<REGISTER> Registers { get; } = new List<REGISTER>();

        /// <summary>
        /// Arguments of the name, which is then a format text such as "{0}{1}".
        /// </summary>
        public ParamKey[] ParamsKey { get; set; } = new ParamKey[0];

        public override string PropertyName
        {
            get { return string.Format(base.PropertyName, ParamsKey.Select(param => param.Text).ToArray()); }
            set { base.PropertyName = value; }
        }

        public override string Value
        {
            get { return base.Value; }
            set { EndWrite(SetValue(value)); }
        }

        public override void Update(bool hardUpdate = false)
        {
            ShowValue(UpdateValue(), hardUpdate);
        }
    }
}
