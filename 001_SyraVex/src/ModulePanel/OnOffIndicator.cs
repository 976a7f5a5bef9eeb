using SyraVex.ModulePanel.SubModules;
using OxyPlot;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static SyraVex.Pages.MainPage;

namespace SyraVex.ModulePanel
{
    /// <summary>
    /// Class to Add a On/Off Indicator, inherited from <see cref="ModuleProperty{K}"/>.
    /// </summary>
    public class OnOffIndicator : ModuleProperty<Brush>, IOneRegisterProperty
    {
        /// <summary>
        /// Default proportions 3 : 0.25 : 2.75 of six stars, so at a width of 600 px the columns
        /// get 300, 25 and 275 px.
        /// </summary>
        private static readonly System.Windows.GridLength DEFAULT_LENGTH_COLUMN_1 = new System.Windows.GridLength(3, System.Windows.GridUnitType.Star);
        private static readonly System.Windows.GridLength DEFAULT_LENGTH_COLUMN_2 = new System.Windows.GridLength(0.25, System.Windows.GridUnitType.Star);
        private static readonly System.Windows.GridLength DEFAULT_LENGTH_COLUMN_3 = new System.Windows.GridLength(2.75, System.Windows.GridUnitType.Star);

        /// <summary>
        /// Saves the current state of the indicator to prevent multiple calls of the <see cref="CheckChanged"/> action.
        /// </summary>
        private bool? indicator_state;
        /// <summary>
        /// Brush when indicator is on.
        /// </summary>
        public Brush On_Brush;
        /// <summary>
        /// Brush when indicator is off.
        /// </summary>
        public Brush Off_Brush;

        private REGISTER register;
        /// <summary>
        /// Represents the Internal/Private register in enum <see cref="REGISTER"/> format.
        /// </summary>
        public REGISTER Register
        {
            get { return register; }
            set
            {
                register = value;
                // Keeps IRegister in step with the enum. Setting IRegister directly does not
                // update Register.
                IRegister = (ushort)value;
            }
        }
        /// <summary>
        /// Represents the Internal/Private register in <see cref="ushort"/> format.
        /// </summary>
        public ushort IRegister { get; set; }
        /// <summary>
        /// Represents which bit in the register format will be monitored.
        /// </summary>
        public ushort Bit = 0;
        /// <summary>
        /// When true, a cleared bit counts as on and a set bit as off.
        /// </summary>
        public bool Inverted = false;
        /// <summary>
        /// Defines if the indicator will be hidden while it is off.
        /// </summary>
        public bool HideOnOK;
        /// <summary>
        /// Action called when the indicator is changed.
        /// </summary>
        public Action<bool> CheckChanged;

        public OnOffIndicator() => FontSize = 15;
        public override void Update(bool hardUpdate = false)
        {
            // indicator_state starts as null, so the first Update always raises CheckChanged.
            bool? previous_state = indicator_state;
            // Example: Bit = 3 and register 0x0008 gives 8 == 8, so the lamp is on; with Inverted
            // it is 8 == 0, so off. The shift is on an int, so Bit above 31 wraps to its low five
            // bits.
            bool bit = (module.RegsMap[IRegister] & (1 << Bit)) == (Inverted == false ? (1 << Bit) : 0);
            indicator_state = bit;
            // Visibility is only changed while HideOnOK is true; clearing HideOnOK later leaves
            // the last visibility in place.
            if (HideOnOK == true)
            {
                if (indicator_state == false && Visibility != Visibility.Collapsed)
                {
                    Visibility = Visibility.Collapsed;
                }
                else if (indicator_state == true && Visibility != Visibility.Visible)
                {
                    Visibility = Visibility.Visible;
                }
            }
            if (CheckChanged != null && previous_state != indicator_state)
            {
                CheckChanged(indicator_state == true);
            }
            // Raised on every update, not only on change, so the bound brush is read again each
            // time.
            OnPropertyChanged("Value");
        }
        /// <summary>
        /// Value of the invisible property Value of this <see cref="ModuleProperty{K}"/>
        /// </summary>
        public override Brush Value
        {
            get
            {
                // Before the first Update the state is null and the off brush is shown.
                return indicator_state == true ? On_Brush : Off_Brush;
            }
            // Ignored on purpose; the shown brush comes only from the register bit.
            set
            {
            }
        }

        private System.Windows.GridLength star_grid_length_column_1;
        public System.Windows.GridLength StarColumn1Length
        {
            get
            {
                // An unassigned GridLength field is Auto, so it is replaced by the default star
                // width. An explicit Auto value is replaced as well.
                if (star_grid_length_column_1.IsAuto)
                {
                    star_grid_length_column_1 = DEFAULT_LENGTH_COLUMN_1;
                }
                return star_grid_length_column_1;
            }
            set
            {
                star_grid_length_column_1 = value;
            }
        }
        private System.Windows.GridLength star_grid_length_column_2;
        public System.Windows.GridLength StarColumn2Length
        {
            get
            {
                if (star_grid_length_column_2.IsAuto)
                {
                    star_grid_length_column_2 = DEFAULT_LENGTH_COLUMN_2;
                }
                return star_grid_length_column_2;
            }
            set
            {
                star_grid_length_column_2 = value;
            }
        }
        private System.Windows.GridLength star_grid_length_column_3;
        public System.Windows.GridLength StarColumn3Length
        {
            get
            {
                if (star_grid_length_column_3.IsAuto)
                {
                    star_grid_length_column_3 = DEFAULT_LENGTH_COLUMN_3;
                }
                return star_grid_length_column_3;
            }
            set
            {
                star_grid_length_column_3 = value;
            }
        }
    }
}
