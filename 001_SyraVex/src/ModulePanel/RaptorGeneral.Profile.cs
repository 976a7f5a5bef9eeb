/*
 * Holds one of the eight Raptor parameter profiles: the current-limit, ramp and speed-limit text
 * boxes, the two warning labels beside them, and the grid that shows them.
 * RaptorGeneral.CreateProperties builds each Profile, assigns these properties and adds it to its
 * profile list, so they stay null until then. IsEnabled passes the enabled state to every grid
 * item and resets the warning colours and labels. The IsCCW and IsCW setters write a negated speed
 * limit to the device. SetIsCCW and SetIsCW only change the flag and raise the notification, and
 * the speed-limit read processing uses them.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Common;

namespace SyraVex.ModulePanel
{
    public partial class RaptorGeneral
    {
        /// <summary>
        /// Parameter profiles for a Raptor controller
        /// </summary>
        public class Profile:NotifyChangedObject
        {
            /// <summary>
            /// Backing field only; the IsEnabled setter also updates the grid items and warning
            /// labels.
            /// </summary>
            private bool isEnabled;
            public OneRegisterTextBoxProperty CurrentLimitProperty { get; set; }
            public OneRegisterTextBoxProperty RampProperty { get; set; }
            public OneRegisterTextBoxProperty SpeedLimitProperty { get; set; }


            public LabelProperty LblCurrentExceeded { get; set; }
            public LabelProperty LblSpeedExceeded { get; set; }

            /// <summary>
            /// CreateProperties fills this with three rows and ten columns: the current limit with
            /// its label, the ramp, and the speed limit with its label.
            /// </summary>
            public GridedProperties Properties { get; private set; } = new GridedProperties();
            /// <summary>
            /// Zero-based position 0 to 7; WriteProfile and the run commands shift this value into
            /// bits 4-6 of the control flags register.
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// Change the status if it's enabled or not. Usually from IsEnabled setter.
            /// </summary>
            public bool IsEnabled {
                get
                {
                    return isEnabled;
                } set
                {
                    isEnabled = value;

                    // Needs CreateProperties to have run first, because the grid items and the
                    // four properties below are assigned there and are null before.
                    foreach (IVisualItem item in Properties.VisualItems)
                        item.IsEnabled = value;

                    // Clears any limit warning; the next read processing of the current or speed
                    // limit shows it again if the value is still too high.
                    CurrentLimitProperty.Foreground = COLORS.BRUSH_TEXT_DEFAULT;
                    SpeedLimitProperty.Foreground = COLORS.BRUSH_TEXT_DEFAULT;
                    LblCurrentExceeded.Visibility = System.Windows.Visibility.Hidden;
                    LblSpeedExceeded.Visibility = System.Windows.Visibility.Hidden;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Localized "Raptor_Profile" text followed by the index, so profile 3 shows that text
            /// with "3" appended; FindResource throws when the key is missing.
            /// </summary>
            public string Name => Application.Current.FindResource("Raptor_Profile").ToString() + Index;

            bool isCCW;
            public bool IsCCW
            {
                get => isCCW;

                set
                {
                    // Turning the flag on negates the speed limit register on the device, so 1000
                    // becomes 64536 (-1000). Turning it off writes nothing. When the write fails,
                    // the flag keeps its old value.
                    if (isCCW != value)
                    {
                        if (value)
                        {
                            var address = SpeedLimitProperty.IRegister;
                            var converted = (ushort)((short)SpeedLimitProperty.ModuleTab.Module.RegsMap[address] * -1);
                            if (!SpeedLimitProperty.ModuleTab.Module.WriteRegister(address, converted))
                            {
                                SpeedLimitProperty.Interaction.ShowError(string.Format(
                                Application.Current.Resources["Msg_Unable_To_Write_Property"].ToString(),
                                Application.Current.Resources["Tplgy_Direction"].ToString())); //"Tplgy_Direction" is there because of conveyor panels.
                                // Putting the old flag back into value makes the assignment below
                                // keep the previous state after a failed write.
                                value = isCCW;
                            }
                        }

                        isCCW = value;
                    }

                    // Raised even when nothing changed or the write failed, so a bound control
                    // returns to the stored value.
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Changes the flag without writing to the device; the speed-limit read processing
            /// calls it when the register's sign shows the direction.
            /// </summary>
            public void SetIsCCW(bool value)
            {
                if (isCCW != value)
                {
                    isCCW = value;
                    OnPropertyChanged("IsCCW");
                }
            }

            bool isCW;
            public bool IsCW
            {
                get => isCW;

                set
                {
                    // Same sequence as IsCCW: only a false-to-true change negates the stored speed
                    // limit and writes it. For example, 64536 (-1000) becomes 1000. On a failed
                    // write the flag keeps its old value.
                    if (isCW != value)
                    {
                        if (value)
                        {
                            var address = SpeedLimitProperty.IRegister;
                            var converted = (ushort)((short)SpeedLimitProperty.ModuleTab.Module.RegsMap[address] * -1);
                            if (!SpeedLimitProperty.ModuleTab.Module.WriteRegister(address, converted))
                            {
                                SpeedLimitProperty.Interaction.ShowError(string.Format(
                                Application.Current.Resources["Msg_Unable_To_Write_Property"].ToString(),
                                Application.Current.Resources["Tplgy_Direction"].ToString())); //"Tplgy_Direction" is there because of conveyor panels.
                                value = isCW;
                            }
                        }

                        isCW = value;
                    }

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Counterpart of SetIsCCW: sets the flag from a register read with no device write.
            /// </summary>
            public void SetIsCW(bool value)
            {
                if (isCW != value)
                {
                    isCW = value;
                    OnPropertyChanged("IsCW");
                }
            }

            /// <summary>
            /// Only stores the index; CreateProperties assigns the properties afterwards.
            /// </summary>
            public Profile(int index)
            {
                Index = index;
            }

            public void UpdateLanguage()
            {
                // A null property name tells WPF bindings that every property changed, so Name is
                // read again in the new language.
                OnPropertyChanged(null);
            }
        }
    }
}
