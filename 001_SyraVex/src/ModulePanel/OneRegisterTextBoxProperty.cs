namespace SyraVex.ModulePanel
{
    /// <summary>
    /// A text box bound to one register: it shows ReadProcessing of the register and writes
    /// WriteProcessing of the user's number to it.
    /// </summary>
    public class OneRegisterTextBoxProperty : TextBoxProperty, IOneRegisterProperty
    {
        private REGISTER register;

        public REGISTER Register
        {
            get { return register; }
            set
            {
                register = value;
                IRegister = (ushort)value;
            }
        }

        public ushort IRegister { get; set; }

        /// <summary>
        /// Register value of the user's number; without it the number is written as it is.
        /// </summary>
        public ProcessingDelegate<ushort, double> WriteProcessing { get; set; }

        /// <summary>
        /// Text of the register value; without it the plain number is shown.
        /// </summary>
        public ProcessingDelegate<string, ushort> ReadProcessing { get; set; }

        /// <summary>
        /// The user's entry. A text that is no number, or lies outside MinValue/MaxValue, is
        /// refused; either way the module's value is shown again afterwards.
        /// </summary>
        public override string Value
        {
            get { return base.Value; }
            set
            {
                double? number = Common.ParseDouble(value);
                if (number.HasValue && !(number < MinValue) && !(number > MaxValue))
                    EndWrite(module.WriteRegister(IRegister, WriteProcessing != null ? WriteProcessing(number.Value) : (ushort)number.Value));
                else
                    Update(true);
            }
        }

        public override void Update(bool hardUpdate = false)
        {
            ushort regValue = module.RegsMap[IRegister];
            ShowValue(ReadProcessing != null ? ReadProcessing(regValue) : regValue.ToString(), hardUpdate);
        }
    }
}
