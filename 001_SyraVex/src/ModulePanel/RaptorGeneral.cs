/*
 * Builds and runs the configuration panel for a Raptor motor controller. Setting ModuleTab stores
 * the module, creates every visual property (eight profiles, run options, motor indicators, units,
 * actual values, regulators), then selects the profile found in bits 4-6 of the control flags
 * register. The properties read the module's register map and write through WriteRegister; many
 * settings are bit fields in the Mtr_Control_Flags_33, Motor_Status_161 and ENCODER_6500_106
 * registers. Motor data (gearbox ratio, roller diameter, max RPM, peak current) comes from the
 * controller's telnet text, fetched by a background poll that starts when the motor-missing
 * indicator clears. These values feed the unit conversions and limit warnings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Common;
using SyraVex.Model;
using System.Windows.Controls;
using TraceErrorsLib;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SyraVex.ModulePanel
{
    public partial class RaptorGeneral : SimpleVisualItem, IProperty, IUpdateProperty, IRefreshProperty
    {
        #region Profiles
        /// <summary>
        /// Profile whose index the run commands put into bits 4-6 of the control flags;
        /// SetProfileFromRegister sets it, so it is non-null once ModuleTab has been assigned.
        /// </summary>
        private Profile selectedProfile;
        /// <summary>
        /// Backing fields of the eight profile radio buttons. The setters write to the device;
        /// SetProfileFromRegister sets these fields directly so that showing the device's profile
        /// does not write it back.
        /// </summary>
        private bool rbProfile0Checked;
        private bool rbProfile1Checked;
        private bool rbProfile2Checked;
        private bool rbProfile3Checked;
        private bool rbProfile4Checked;
        private bool rbProfile5Checked;
        private bool rbProfile6Checked;
        private bool rbProfile7Checked;

        public Profile SelectedProfile
        {
            get { return selectedProfile; }
            set { SetProperty(ref selectedProfile, value); }
        }

        public bool RbProfile0Checked
        {
            get { return rbProfile0Checked; }
            set
            {
                // Only checking a button writes the profile index. Unchecking just stores false.
                // If WriteProfile fails, the setter returns before storing or notifying, so the
                // field keeps its old value.
                if (value && !WriteProfile(0)) return;
                rbProfile0Checked = value;
                OnPropertyChanged("RbProfile0Checked");
            }
        }

        /// <summary>
        /// Same pattern as profile 0; the number in each property name is the index passed to
        /// WriteProfile and equals that profile's Index.
        /// </summary>
        public bool RbProfile1Checked
        {
            get { return rbProfile1Checked; }
            set
            {
                if (value && !WriteProfile(1)) return;
                rbProfile1Checked = value;
                OnPropertyChanged("RbProfile1Checked");
            }
        }

        public bool RbProfile2Checked
        {
            get { return rbProfile2Checked; }
            set
            {
                if (value && !WriteProfile(2)) return;
                rbProfile2Checked = value;
                OnPropertyChanged("RbProfile2Checked");
            }
        }

        public bool RbProfile3Checked
        {
            get { return rbProfile3Checked; }
            set
            {
                if (value && !WriteProfile(3)) return;
                rbProfile3Checked = value;
                OnPropertyChanged("RbProfile3Checked");
            }
        }

        public bool RbProfile4Checked
        {
            get { return rbProfile4Checked; }
            set
            {
                if (value && !WriteProfile(4)) return;
                rbProfile4Checked = value;
                OnPropertyChanged("RbProfile4Checked");
            }
        }

        public bool RbProfile5Checked
        {
            get { return rbProfile5Checked; }
            set
            {
                if (value && !WriteProfile(5)) return;
                rbProfile5Checked = value;
                OnPropertyChanged("RbProfile5Checked");
            }
        }

        public bool RbProfile6Checked
        {
            get { return rbProfile6Checked; }
            set
            {
                if (value && !WriteProfile(6)) return;
                rbProfile6Checked = value;
                OnPropertyChanged("RbProfile6Checked");
            }
        }

        public bool RbProfile7Checked
        {
            get { return rbProfile7Checked; }
            set
            {
                if (value && !WriteProfile(7)) return;
                rbProfile7Checked = value;
                OnPropertyChanged("RbProfile7Checked");
            }
        }

        /// <summary>
        /// All four groups are created in CreateProperties and are null until ModuleTab is set;
        /// Update and UpdateLanguage use them without null checks.
        /// </summary>
        public GroupedProperties RunOptions { get; set; }
        public GridedProperties MtrIndicatorsAndUnits { get; set; }
        public GroupedProperties ActualValues { get; set; }
        public GroupedProperties Regulators { get; set; }

        public ModuleBase Module { get; set; }

        /// <summary>
        /// Upper current limit in amps used for warnings and the holding-torque range. It starts at
        /// 7 and SetMotorInfoFromTelnet replaces it with peakCur when that value is above 0.
        /// </summary>
        private double maxCurrLimA = 7;
        /// <summary>
        /// Top of the speed-limit range and the clamp in WriteConvertedSpeed. 32767 is the largest
        /// positive short, matching the signed reading of the speed register.
        /// </summary>
        private double maxSpeed = 32767;
        private const double minCurrLimA = 0;
        private const double minRamp = 0;
        /// <summary>
        /// Ramp range 0 to 65535, the full ushort range; WriteConvertedSpeed also clamps converted
        /// ramps to this top value.
        /// </summary>
        private const double maxRamp = 65535;
        private const double minSpeed = 0;
        /// <summary>
        /// Proportional and integral gain presets for the Speed Regulation combo. Check compares
        /// these floats exactly with values read back from registers 152-155. Aggressive and Normal
        /// share the same Kp, so only Ki tells them apart.
        /// </summary>
        private const float KP_Aggressive = 0.007f;
        private const float KI_Aggressive = 0.0007f;
        private const float KP_Normal = 0.007f;
        private const float KI_Normal = 0.0003f;
        private const float KP_Smooth = 0.0037f;
        private const float KI_Smooth = 0.00015f;
        /// <summary>
        /// Roller diameter, gearbox ratio and max RPM from the telnet text; they stay 0 until
        /// SetMotorInfoFromTelnet parses all three.
        /// </summary>
        private double _tubeDiam = 0;
        private double _gearBox = 0;
        private double _maxRPM = 0;
        /// <summary>
        /// Filled with eight profiles in index order by CreateProperties, so list position equals
        /// Profile.Index.
        /// </summary>
        private List<Profile> profiles = new List<Profile>();


        /// <summary>
        /// The order matters: Module must be set before CreateProperties, whose lambdas read it,
        /// and the profiles must exist before SetProfileFromRegister indexes them.
        /// </summary>
        public ModuleTabProperties ModuleTab
        {
            get { return moduleTab; }
            set
            {
                moduleTab = value;
                Module = moduleTab.module;
                CreateProperties();
                SetProfileFromRegister();
            }
        }
        #endregion Profiles
        public RaptorGeneral()
        {
            // The radius in mm is half of the telnet diameter plus the register-112 correction
            // divided by 100, and RPM = 60 / (2πr) * mm/s. Example: diameter 50 and correction 0
            // give r = 25, so 100 mm/s gives about 38.2 RPM.
            ConvertMMsToRPM = (double mms) => // get float: returns in RPM in input in mm/s
            {
                double radius = ((_tubeDiam + Module.RegsMap[(int)REGISTER.MY_UPSTREAM_FLEXZONE_SENSOR_DELAY_TIMER_112] / 100d) / 2);
                return 60d / (2 * Math.PI * radius) * mms;
            };

            // Inverse of ConvertMMsToRPM with the same radius: mm/s = r * (2π/60 * RPM). With r =
            // 25, 38.2 RPM gives about 100 mm/s.
            ConvertRPMToMMs = (double rpm) =>
            {
                double radius = ((_tubeDiam + Module.RegsMap[(int)REGISTER.MY_UPSTREAM_FLEXZONE_SENSOR_DELAY_TIMER_112] / 100d) / 2);
                return radius * (2 * Math.PI / 60 * rpm);
            };

            // Divides torque by 0.055 and by the gearbox ratio. With gearbox 10, 1.1 Nm gives 1.1
            // / 0.055 = 20, then 2 A.
            ConvertNmToA = (double nm) => // get float
            {
                return nm / 0.055 / _gearBox;
            };

            // Inverse of ConvertNmToA: 2 A with gearbox 10 gives 2 * 0.055 * 10 = 1.1 Nm.
            ConvertAToNM = (double a) => // get float
            {
                return a * 0.055 * _gearBox;
            };
        }

        /// <summary>
        /// Puts the profile index into bits 4-6 (mask 0x0070) of the control flags and keeps the
        /// other bits. Example: cached 0x0803 and index 5 give 0x0803 | 0x0050 = 0x0853. On success
        /// selectedProfile is set directly; on failure an error is shown and false is returned.
        /// </summary>
        private bool WriteProfile(int index)
        {
            try
            {
                // An index past the list returns false with no write; the finally block still
                // raises the notification.
                if (index >= profiles.Count) return false;
                if (Module.WriteRegister((int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33,
                    (ushort)((Module.RegsMap[(ushort)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & ~0x0070) | index << 4)))
                {
                    selectedProfile = profiles[index];
                }
                else
                {
                    Interaction.ShowError(string.Format(Application.Current.Resources["Raptor_Could_Not_Switch_Profile"].ToString(),
                        index));
                    return false;
                }
                return true;
            }
            finally
            {
                // Runs on every exit, including the early false returns, so bindings re-read
                // SelectedProfile even when the switch did not happen.
                OnPropertyChanged("SelectedProfile");
            }
        }

        /// <summary>
        /// Reads bits 4-6 of the control flags from the register map, giving 0 to 7; for example
        /// 0x0853 gives 5. An index past the list falls back to profile 0. The switch sets backing
        /// fields so the radio buttons show the device's profile without calling WriteProfile.
        /// </summary>
        private void SetProfileFromRegister()
        {
            ushort profile = (ushort)((Module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & 0x0070) >> 4);
            SelectedProfile = profiles[profile <= profiles.Count - 1 ? profile : 0];
            switch (profile)
            {
                case 0:
                    rbProfile0Checked = true;
                    OnPropertyChanged("RbProfile0Checked");
                    break;
                case 1:
                    rbProfile1Checked = true;
                    OnPropertyChanged("RbProfile1Checked");
                    break;
                case 2:
                    rbProfile2Checked = true;
                    OnPropertyChanged("RbProfile2Checked");
                    break;
                case 3:
                    rbProfile3Checked = true;
                    OnPropertyChanged("RbProfile3Checked");
                    break;
                case 4:
                    rbProfile4Checked = true;
                    OnPropertyChanged("RbProfile4Checked");
                    break;
                case 5:
                    rbProfile5Checked = true;
                    OnPropertyChanged("RbProfile5Checked");
                    break;
                case 6:
                    rbProfile6Checked = true;
                    OnPropertyChanged("RbProfile6Checked");
                    break;
                case 7:
                    rbProfile7Checked = true;
                    OnPropertyChanged("RbProfile7Checked");
                    break;
                default:
                    rbProfile0Checked = true;
                    OnPropertyChanged("RbProfile0Checked");
                    break;
            }
        }

        /// <summary>
        /// Re-localizes each profile's Name and grid items, then the four groups; needs
        /// CreateProperties to have created them.
        /// </summary>
        public override void UpdateLanguage()
        {
            foreach (Profile profile in profiles)
            {
                profile.UpdateLanguage();
                foreach (IVisualItem item in profile.Properties.VisualItems)
                    item.UpdateLanguage();
            }
            RunOptions.UpdateLanguage();
            MtrIndicatorsAndUnits.UpdateLanguage();
            ActualValues.UpdateLanguage();
            Regulators.UpdateLanguage();
        }

        /// <summary>
        /// After a unit write, waits until the device reports the new value. It sleeps 100 ms, then
        /// reads Motor_Status_161 about every 50 ms for up to 400 ms. The field is (reg &amp;
        /// (indicatorValue &lt;&lt; shiftValue)) &gt;&gt; shiftValue, so (7, 4) reads bits 4-6 and
        /// (7, 7) reads bits 7-9. A read failure shows keyMetric and a timeout shows
        /// keyIncompatible; both return false. It blocks the calling thread throughout.
        /// </summary>
        private bool WaitUnitsSet(int indicatorValue, int shiftValue, int checkValue, string keyMetric, string keyIncompatible)
        {
            Thread.Sleep(100);
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 400)
            {
                // ReadRegisters refreshes register 161 in the register map before the field is
                // checked.
                if (!Module.ReadRegisters((ushort)REGISTER.RAPTOR_STATUS_Motor_Status_161, 1))
                {
                    Interaction.ShowError(Application.Current.Resources[keyMetric].ToString());
                    return false;
                }
                if ((ushort)((Module.RegsMap[(int)REGISTER.RAPTOR_STATUS_Motor_Status_161] & indicatorValue << shiftValue) >> shiftValue) == checkValue)
                    return true;

                Thread.Sleep(50);
            }
            Interaction.ShowError(Application.Current.Resources[keyIncompatible].ToString());
            return false;
        }

        /// <summary>
        /// Creates the module configurator's properties.
        /// </summary>
        private void CreateProperties()
        {
            // Last distance unit reported by the distance combo's ValueChanged. The distance Write
            // lambdas read it to choose how to rescale the current position.
            ComboBoxItemVM oldDistance = null;
            // Converters between displayed amps and raw register values, shared by every profile's
            // current limit and the holding-torque box.
            ProcessingDelegate<ushort, double> currentLimWriteProc = ModuleTabProperties.MultiplyBy10;
            ProcessingDelegate<string, ushort> currentLimReadProc = ModuleTabProperties.DivideBy10;
            ProcessingDelegate<ushort, double> torqueLimWriteProc = ModuleTabProperties.MultiplyBy1000;
            ProcessingDelegate<string, ushort> torqueLimReadProc = ModuleTabProperties.DivideBy1000;
            #region PROFILES
            // Eight profiles. Register enum names come from the index with base 40 + i*8: current
            // limit at +0, speed limit at +1, ramp at +2. For i = 2 these are
            // RAPTOR_CURRENT_LIMIT_2_56, RAPTOR_SPEED_LIMIT_2_57 and RAPTOR_RAMP_2_58. Enum.Parse
            // throws if a built name does not exist.
            for (int i = 0; i < 8; i++)
            {
                // With the setting below the width of the property names are the same in any profile.
                int gridRow = 0;
                Profile profile = new Profile(i);


                // MaxValue is null; the upper bound is checked in the read processing against
                // maxCurrLimA, which telnet can change at run time.
                OneRegisterTextBoxProperty txtCurrLimit = new OneRegisterTextBoxProperty()
                {
                    KeyPropertyName = "Raptor_Current_Limit",
                    KeyMetricType = "Units_A",
                    MinValue = minCurrLimA,
                    MaxValue = null,
                    Register = (REGISTER)Enum.Parse(typeof(REGISTER),
                        String.Format("RAPTOR_CURRENT_LIMIT_{0}_{1}", i, 40 + i * 8)),
                    Positioning = new GridPositioning()
                    {
                        Column = 0,
                        Row = gridRow,
                        ColumnSpan = 10
                    },
                    WriteProcessing = currentLimWriteProc,
                    StarColumn1Length = new GridLength(3.5, GridUnitType.Star),
                    StarColumn2Length = new GridLength(2, GridUnitType.Star),
                    StarColumn3Length = new GridLength(4.5, GridUnitType.Star)
                };
                // Error label in columns 6-9 of the current-limit row, hidden until read
                // processing finds the value too high; its first text uses maxCurrLimA as it is at
                // creation.
                LabelProperty lblCurrentExceeded = new LabelProperty()
                {
                    PropertyName = string.Format("Max current = {0}{1}", maxCurrLimA, LanguageDictionary.STRING("Units_A")),
                    PropertyNameHorizontalAlignment = HorizontalAlignment.Left,
                    Foreground = COLORS.BRUSH_ERROR,
                    ShowTwoPoints = false,
                    LineHeight = 15,
                    FontSize = 14,
                    Positioning = new GridPositioning()
                    {
                        Column = 6,
                        Row = gridRow,
                        ColumnSpan = 4
                    },
                    Visibility = Visibility.Hidden,
                    PropertyNameMargin = new Thickness(30, 0, 0, 0),
                    StarColumn1Length = new GridLength(1, GridUnitType.Star),
                    StarColumn2Length = new GridLength(0, GridUnitType.Star),
                    StarColumn3Length = new GridLength(0, GridUnitType.Star)
                };
                // Checks three cases in order. If status-163 bit 0 is set (the indicator labelled
                // 24V) and the raw value is over 50, it shows the 24 V 5 A warning. Else, if the
                // raw value exceeds currentLimWriteProc(maxCurrLimA), it shows the motor-current
                // warning. Otherwise it restores default colour and hides the label. In every case
                // it returns the converted text.
                txtCurrLimit.ReadProcessing = (ushort uValue) => { if ((Module.RegsMap[(int)REGISTER.RAPTOR_STATUS_163] & 1) == 1 && uValue > 50) { lblCurrentExceeded.PropertyName = "24V - Max motor current 5" + LanguageDictionary.STRING("Units_A"); lblCurrentExceeded.Visibility = Visibility.Visible; txtCurrLimit.Foreground = COLORS.BRUSH_ERROR; } else if (uValue > currentLimWriteProc(maxCurrLimA)) { lblCurrentExceeded.PropertyName = string.Format("Max motor current {0}{1}", maxCurrLimA, LanguageDictionary.STRING("Units_A")); lblCurrentExceeded.Visibility = Visibility.Visible; txtCurrLimit.Foreground = COLORS.BRUSH_ERROR; }  else { txtCurrLimit.Foreground = COLORS.BRUSH_TEXT_DEFAULT; lblCurrentExceeded.Visibility = Visibility.Hidden; } return currentLimReadProc(uValue).ToString(); };
                profile.Properties.VisualItems.Add(txtCurrLimit);
                profile.Properties.VisualItems.Add(lblCurrentExceeded);
                gridRow += 1;

                // Ramp register at base + 2, range minRamp to maxRamp; its unit label switches
                // between RPM/s and mm/s² in the speed-unit Check.
                OneRegisterTextBoxProperty txtRamp = new OneRegisterTextBoxProperty()
                {
                    KeyPropertyName = "Raptor_Ramp",
                    KeyMetricType = "Units_RPM_s",
                    MinValue = minRamp,
                    MaxValue = maxRamp,
                    Register = (REGISTER)Enum.Parse(typeof(REGISTER),
                        String.Format("RAPTOR_RAMP_{0}_{1}", i, 40 + i * 8 + 2)),
                    Positioning = new GridPositioning()
                    {
                        Column = 0,
                        Row = gridRow,
                        ColumnSpan = 10
                    },
                    StarColumn1Length = new GridLength(3.5, GridUnitType.Star),
                    StarColumn2Length = new GridLength(2, GridUnitType.Star),
                    StarColumn3Length = new GridLength(4.5, GridUnitType.Star)
                };
                profile.Properties.VisualItems.Add(txtRamp);
                gridRow += 1;

                // Speed-limit register at base + 1. The register holds a signed value whose sign
                // gives the direction; the box shows only the magnitude.
                OneRegisterTextBoxProperty txtSpeedLimit = new OneRegisterTextBoxProperty()
                {
                    KeyPropertyName = "Raptor_Speed_Limit",
                    KeyMetricType = "Units_RPM",
                    MinValue = minSpeed,
                    MaxValue = maxSpeed,
                    Register = (REGISTER)Enum.Parse(typeof(REGISTER),
                        String.Format("RAPTOR_SPEED_LIMIT_{0}_{1}", i, 40 + i * 8 + 1)),
                    Positioning = new GridPositioning()
                    {
                        Column = 0,
                        Row = gridRow,
                        ColumnSpan = 10
                    },
                    StarColumn1Length = new GridLength(3.5, GridUnitType.Star),
                    StarColumn2Length = new GridLength(2, GridUnitType.Star),
                    StarColumn3Length = new GridLength(4.5, GridUnitType.Star)
                };
                // First text uses maxSpeed; the read processing replaces it with the motor's
                // actual limit in the current unit.
                LabelProperty lblSpeedLimitExceeded = new LabelProperty()
                {
                    PropertyName = string.Format("Max motor speed {0} RPM", txtSpeedLimit.MaxValue),
                    PropertyNameHorizontalAlignment = HorizontalAlignment.Left,
                    Foreground = COLORS.BRUSH_ERROR,
                    ShowTwoPoints = false,
                    LineHeight = 15,
                    FontSize = 14,
                    Positioning = new GridPositioning()
                    {
                        Column = 6,
                        Row = gridRow,
                        ColumnSpan = 4
                    },
                    Visibility = Visibility.Hidden,
                    PropertyNameMargin = new Thickness(30, 0, 0, 0),
                    StarColumn1Length = new GridLength(1, GridUnitType.Star),
                    StarColumn2Length = new GridLength(0, GridUnitType.Star),
                    StarColumn3Length = new GridLength(0, GridUnitType.Star)
                };

                // The tooltip text is built on each Opened event so it uses the telnet values
                // current at that moment. The CheckChanged handler of mtrMissing shows it only
                // while a motor is present.
                TextBlock toolTipTxtRaptorMaxPossibleSpeed = new TextBlock();
                ToolTip toolTRaptorMaxPossibleSpeed = new ToolTip
                {
                    Content = toolTipTxtRaptorMaxPossibleSpeed
                };
                toolTRaptorMaxPossibleSpeed.Opened += (obj, args) =>
                {
                    // Max output speed is _maxRPM / _gearBox, converted to mm/s with the same
                    // radius formula as ConvertRPMToMMs. Example: 4000 RPM, gearbox 10 and
                    // diameter 50 give 400 RPM and about 1047.2 mm/s.
                    double maxRpm = _maxRPM / _gearBox;
                    double maxMms = ((_tubeDiam + Module.RegsMap[(int)REGISTER.MY_UPSTREAM_FLEXZONE_SENSOR_DELAY_TIMER_112] / 100d) / 2) * (2 * Math.PI / 60 * maxRpm);

                    toolTipTxtRaptorMaxPossibleSpeed.Text = string.Format(Application.Current.FindResource("Raptor_Maximum_Possible_Speed_In")
                              .ToString(), Application.Current.FindResource("Units_RPM").ToString())
                        + " " + maxRpm.ToString() + Environment.NewLine +
                        string.Format(Application.Current.FindResource("Raptor_Maximum_Possible_Speed_In")
                              .ToString(), Application.Current.FindResource("Units_mm_s").ToString())
                        + " " + maxMms.ToString("0.##");
                };

                txtSpeedLimit.ToolTip = toolTRaptorMaxPossibleSpeed;

                // Negates the entered value for a CCW profile so the register keeps the direction
                // as its sign.
                txtSpeedLimit.WriteProcessing = (value) =>
                {
                    return profile.IsCCW ? (ushort)(value * -1) : (ushort)value;
                };
                // Takes the magnitude of the signed register value and compares it with _maxRPM /
                // _gearBox, converted to mm/s when bits 7-9 of status 161 equal 1. Example: raw
                // 64536 reads as short -1000, so converted is 1000. With a 400 RPM limit the label
                // reads "Max motor speed 400 RPM" and the box turns red.
                txtSpeedLimit.ReadProcessing = (value) =>
                {
                    short converted = (short)value < 0 ? (short)(-value) : (short)value;
                    double limit = _maxRPM / _gearBox;

                    double unitLimit;
                    bool isMmUnits = (ushort)((Module.RegsMap[(int)REGISTER.RAPTOR_STATUS_Motor_Status_161] &
                        0x0380) >> 7) == 1;
                    if (isMmUnits)
                    {
                        unitLimit = ConvertRPMToMMs(limit);
                    }
                    else
                    {
                        unitLimit = limit;
                    }

                    if (converted > unitLimit)
                    {
                        // Not dependent of changing units, which isn't possible if the motor is connected
                        lblSpeedLimitExceeded.PropertyName = "Max motor speed " + ((int)(unitLimit)).ToString() + " " +  LanguageDictionary.STRING(isMmUnits? "Units_mm_s" : "Units_RPM");
                        lblSpeedLimitExceeded.Visibility = Visibility.Visible;
                        txtSpeedLimit.Foreground = COLORS.BRUSH_ERROR;
                    }
                    else
                    {
                        txtSpeedLimit.Foreground = COLORS.BRUSH_TEXT_DEFAULT;
                        lblSpeedLimitExceeded.Visibility = Visibility.Hidden;
                    }
                    // The sign sets the direction flag through SetIsCCW or SetIsCW, which do not
                    // write back; the box shows the magnitude, so 64536 shows "1000".
                    if ((short)value < 0)
                    {
                        profile.SetIsCCW(true);
                        return ((short)(value * -1)).ToString();
                    }
                    else
                    {
                        profile.SetIsCW(true);
                        return value.ToString();
                    }

                };

                // Stored on the profile so its IsEnabled setter can hide both warning labels.
                profile.LblCurrentExceeded = lblCurrentExceeded;
                profile.LblSpeedExceeded = lblSpeedLimitExceeded;

                profile.Properties.VisualItems.Add(txtSpeedLimit);
                profile.Properties.VisualItems.Add(lblSpeedLimitExceeded);
                gridRow += 1;

                // The profile keeps these three boxes for IsEnabled, the direction setters, the
                // speed-unit Check and WriteConvertedSpeed.
                profile.CurrentLimitProperty = txtCurrLimit;
                profile.RampProperty = txtRamp;
                profile.SpeedLimitProperty = txtSpeedLimit;

                profile.Properties.Rows = gridRow;
                profile.Properties.Columns = 10;

                profiles.Add(profile);
                profile.Properties.ModuleTab = moduleTab;
            }
            #endregion PROFILES
            #region RUN
            // row counts grid rows inside the current group; AddRowWithHeight inserts fixed-height
            // spacer rows between controls.
            int row = 1;

            // Run Options header line
            RunOptions = new GroupedProperties()
            {
                KeyDescription = "Raptor_Run_Options",
                HeaderFontSize = 16,
            };
            RunOptions.AddRowWithHeight(row, 10);
            row++;

            // Shows checked only when bits 0x0800 and 0x0001 of the control flags are both set.
            // Its SetValue is assigned further down because it refreshes mtrMissing, which does
            // not exist yet.
            ComplexCheckBoxProperty chkRunPC = new ComplexCheckBoxProperty()
            {
                KeyPropertyName = "Raptor_Enable_PC_Ctrl",
                Positioning = new GridPositioning() { ColumnSpan = 10, Row = row },
                UpdateValue = () => { return (Module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & 0x0801) == 0x0801; },
            };
            row++;
            // Runs only while pressed. Press clears 0x0004 and sets 0x0002 and 0x0080; release
            // does the reverse. It starts disabled, and mtrMissing's CheckChanged enables it when
            // a motor is present.
            var runHold = new ButtonHoldProperty()
            {
                KeyButtonString = "Raptor_Run_Hold",
                NoDescription = true,
                IsEnabled = false,
                ButtonMargin = new Thickness(0, 5, 0, 0),
                Positioning = new GridPositioning ()
                {
                    Height = 38,
                    ColumnSpan = 10,
                    Row = row
                },
                OnMouseDown = (ButtonSyncProperty btn) =>
                {
                    // Example: cached 0x0805 gives (0x0805 & ~0x0004) | 0x0082 = 0x0883; with
                    // profile 2 the next line makes it 0x08A3.
                    ushort v = (ushort)(Module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & ~(0x0004) | 0x0002 | 0x0080);
                    // The profile bits are always rewritten from selectedProfile, so a run command
                    // keeps the profile shown in the panel.
                    v = (ushort)(v & ~0x0070 | (ushort)(selectedProfile.Index << 4)); // Retain the selected profile
                    if (!Module.WriteRegister((int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33, v))
                        Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Run"].ToString());
                },
                OnMouseUp = (ButtonSyncProperty btn) =>
                {
                    // Stop pattern: clears 0x0002 and 0x0080 and sets 0x0004, again keeping the
                    // selected profile in bits 4-6.
                    ushort v = (ushort)((Module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & ~(0x0002) | 0x0004) & ~0x0080);
                    v = (ushort)(v & ~0x0070 | (ushort)(selectedProfile.Index << 4)); // Retain the selected profile
                    if (!Module.WriteRegister((int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33, v))
                        Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Stop"].ToString());
                },
                StarColumn1Length = new GridLength(1, GridUnitType.Star),
                StarColumn2Length = new GridLength(1.5, GridUnitType.Star),
                StarColumn3Length = new GridLength(1, GridUnitType.Star)
            };
            row++;

            // Toggle with the same run and stop bit patterns as the hold button; UpdateValue
            // reports running while bit 0x0002 is set.
            var run = new ComplexToggleProperty()
            {
                KeyStateChecked = "Main_Run",
                KeyStateUnChecked = "Main_Stop",
                Positioning = new GridPositioning() { ColumnSpan = 10, Row = row },
                IsEnabled = false,
                SetValue = (ModuleBase module, bool value) =>
                {
                    ushort v;
                    if (value)
                        v = (ushort)(module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & ~(0x0004) | 0x0002 | 0x0080);
                    else
                        v = (ushort)((module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & ~(0x0002) | 0x0004) & ~0x0080);
                    // Same profile retention as the hold button; needs selectedProfile to be
                    // non-null when toggled.
                    v = (ushort)(v & ~0x0070 | (ushort)(selectedProfile.Index << 4)); // Retain the selected profile
                    if (!module.WriteRegister((int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33, v))
                    {
                        Interaction.ShowError(value ? Application.Current.Resources["Raptor_Cannot_Run"].ToString() :
                            Application.Current.Resources["Raptor_Cannot_Stop"].ToString());
                        return false;
                    }
                    return true;
                },
                UpdateValue = () =>
                {
                    return (Module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & 0x0002) == 0x0002;
                }
            };
            row++;

            RunOptions.AddRowWithHeight(row, 10);
            row++;

            // Holding current for brake method 7, collapsed and disabled until that method is
            // active and a motor is connected. Its range uses maxCurrLimA as it is at creation.
            constantHoldingTorque = new OneRegisterTextBoxProperty
            {
                KeyPropertyName = "Main_Current",
                KeyMetricType = "Units_A",
                KeyTooltip = "Raptor_ConstantHolding_Mtr_May_Overheat_Over",
                ParamsKeyTooltip = new ParamKeyTooltip[] {ParamKeyTooltip.AddName("3.5 A")},
                MinValue = minCurrLimA,
                MaxValue = maxCurrLimA,
                Register = REGISTER.RAPTOR_CONSTANT_HOLDING_TORQUE_156,
                WriteProcessing = currentLimWriteProc,
                Visibility = Visibility.Collapsed,
                IsEnabled = false,
                StarColumn1Length = new GridLength(0.7, GridUnitType.Star),
                StarColumn2Length = new GridLength(0.3, GridUnitType.Star),
                StarColumn3Length = new GridLength(0.7, GridUnitType.Star)
            };

            // Reads register 156 from the register map and paints the background red when it
            // exceeds the raw form of 3.5 A, the level named in the tooltip.
            constantHoldingTorque.ReadProcessing = (ushort txt) =>
            {
                if (Module.RegsMap[(int)REGISTER.RAPTOR_CONSTANT_HOLDING_TORQUE_156] > currentLimWriteProc(3.5))
                {
                    constantHoldingTorque.Background = COLORS.BRUSH_ERROR;
                }
                else
                {
                    constantHoldingTorque.Background = Brushes.White;
                }
                return currentLimReadProc(Module.RegsMap[(int)REGISTER.RAPTOR_CONSTANT_HOLDING_TORQUE_156]);
            };

            // Brake method in Mtr_Stop_Method_108: 0 is free stop, 6 shorted phases, 7 constant
            // holding torque. Check and Write both set the holding-torque box visibility, so it
            // follows the device value whether read or chosen. Any other register value matches no
            // item.
            var cmbBrkMethod = new ComboBoxProperty
            {
                KeyPropertyName = "Mtr_Brake_Method",
                Positioning = new GridPositioning()
                {
                    ColumnSpan = 10,
                    Row = row
                },
                StarColumn1Length = new GridLength(0.7, GridUnitType.Star),
                StarColumn2Length = new GridLength(1, GridUnitType.Star),
                StarColumn3Length = new GridLength(0, GridUnitType.Star)
            };
            cmbBrkMethod.ComboItems.Add(new ComboBoxItemVM
            {
                ItemKey = "Raptor_Free_Stop",
                Check = (ModuleBase module) =>
                {
                    // Each Check compares the whole register with the item's value, not a bit
                    // field.
                    if (module.RegsMap[(int)REGISTER.RAPTOR_FOLDBACK_CFG_Mtr_Stop_Method_108] == 0x0000)
                    {
                        constantHoldingTorque.Visibility = Visibility.Collapsed;
                        return true;
                    }
                    return false;
                },
                Write = (ModuleBase module) =>
                {
                    if (!module.WriteRegister((int)REGISTER.RAPTOR_FOLDBACK_CFG_Mtr_Stop_Method_108, 0x0000))
                    {
                        Interaction.ShowError(Application.Current.Resources["Raptor_Could_Not_Set_Brake_Mode"].ToString());
                        return false;
                    }
                    constantHoldingTorque.Visibility = Visibility.Collapsed;
                    return true;
                }
            });
            cmbBrkMethod.ComboItems.Add(new ComboBoxItemVM
            {
                ItemKey = "Raptor_Shorted_Phases",
                Check = (ModuleBase module) =>
                {
                    if (module.RegsMap[(int)REGISTER.RAPTOR_FOLDBACK_CFG_Mtr_Stop_Method_108] == 0x0006)
                    {
                        constantHoldingTorque.Visibility = Visibility.Collapsed;
                        return true;
                    }
                    return false;
                },
                Write = (ModuleBase module) =>
                {
                    if (!module.WriteRegister((int)REGISTER.RAPTOR_FOLDBACK_CFG_Mtr_Stop_Method_108, 0x0006))
                    {
                        Interaction.ShowError(Application.Current.Resources["Raptor_Could_Not_Set_Brake_Mode"].ToString());
                        return false;
                    }
                    constantHoldingTorque.Visibility = Visibility.Collapsed;
                    return true;
                }
            });
            cmbBrkMethod.ComboItems.Add(new ComboBoxItemVM
            {
                ItemKey = "Raptor_Constant_Holding_Torque",
                Check = (ModuleBase module) =>
                {
                    if (module.RegsMap[(int)REGISTER.RAPTOR_FOLDBACK_CFG_Mtr_Stop_Method_108] == 0x0007)
                    {
                        constantHoldingTorque.Visibility = Visibility.Visible;
                        return true;
                    }
                    return false;
                },
                Write = (ModuleBase module) =>
                {
                    if (!module.WriteRegister((int)REGISTER.RAPTOR_FOLDBACK_CFG_Mtr_Stop_Method_108, 0x0007))
                    {
                        Interaction.ShowError(Application.Current.Resources["Raptor_Could_Not_Set_Brake_Mode"].ToString());
                        return false;
                    }
                    constantHoldingTorque.Visibility = Visibility.Visible;
                    return true;
                }
            });
            row++;
            RunOptions.AddRowWithHeight(row, 5);
            row++;
            // Positioned here, after the spacer row, though created earlier because the brake
            // lambdas capture it.
            constantHoldingTorque.Positioning = new GridPositioning()
            {
                ColumnSpan = 10,
                Row = row
            };

            // Write sends Kp and Ki together through WriteKpKiValues; Check decodes both floats
            // from the register map and needs an exact match for both. Its row is taken with ++row
            // inside the initializer.
            RunOptions.VisualItems.Add(new ComboBoxProperty()
            {
                PropertyName = "Speed Regulation",
                ComboItems =
                {
                    new ComboBoxItemVM()
                    {
                        ItemName = "Aggressive",
                        Write = (ModuleBase module) => { return WriteKpKiValues(module, KP_Aggressive, KI_Aggressive); },
                        Check = (ModuleBase module) => { return GetKpValue(module)==KP_Aggressive && GetKiValue(module)==KI_Aggressive; }
                    },
                    new ComboBoxItemVM()
                    {
                        ItemName = "Normal",
                        Write = (ModuleBase module) => { return WriteKpKiValues(module, KP_Normal, KI_Normal); },
                        Check = (ModuleBase module) => { return GetKpValue(module)==KP_Normal && GetKiValue(module)==KI_Normal; }
                    },
                    new ComboBoxItemVM()
                    {
                        ItemName = "Smooth",
                        Write = (ModuleBase module) => { return WriteKpKiValues(module, KP_Smooth, KI_Smooth); },
                        Check = (ModuleBase module) => { return GetKpValue(module)==KP_Smooth && GetKiValue(module)==KI_Smooth; }
                    }
                },
                TxtDefaultValue = "Custom",
                Positioning = new GridPositioning()
                {
                    ColumnSpan = 10,
                    Row = ++row
                },
                StarColumn1Length = new GridLength(0.7, GridUnitType.Star),
                StarColumn2Length = new GridLength(1.0, GridUnitType.Star),
                StarColumn3Length = new GridLength(0, GridUnitType.Star)
            });
            row++;

            // Final row count, set after every control has taken its row.
            RunOptions.Rows = row;
            RunOptions.VisualItems.Add(runHold);
            RunOptions.VisualItems.Add(run);
            RunOptions.VisualItems.Add(chkRunPC);
            RunOptions.VisualItems.Add(cmbBrkMethod);
            RunOptions.VisualItems.Add(constantHoldingTorque);
            #endregion RUN

            #region INDICATOR_AND_UNITS

            // row1 counts groups inside MtrIndicatorsAndUnits and row2 counts groups inside
            // ActualValues, while row counts rows within a single group.
            int row1 = 0;
            int row2 = 0;
            MtrIndicatorsAndUnits = new GridedProperties();

            #region MOTOR INDICATORS
            row = 1;
            GroupedProperties mtrIndicators = new GroupedProperties()
            {
                KeyDescription = "Raptor_Mtr_Indicators",
                HeaderFontSize = 16,
                Positioning = new GridPositioning() { Row = row1, ColumnSpan = 10 }
            };
            // Alarm column is 1.5 times the header font size, 16 * 1.5 = 24 pixels.
            var mtrIndAlarmColWidth = new GridLength(mtrIndicators.HeaderFontSize * 1.5, GridUnitType.Pixel);
            var mtrIndIniColWidth = new GridLength(1, GridUnitType.Star);
            var mtrIndVertColWidth = new GridLength(0.2, GridUnitType.Star);
            var mtrIndVertTwoLineColWidth = new GridLength(1, GridUnitType.Star);
            var mtrIndVertTwoLineIniColWidth = new GridLength(0.05, GridUnitType.Star);

            mtrIndicators.AddRowWithHeight(row, 5);
            row++;

            // Diagnostic register 160 bit 9: error brush while set, OK brush while clear.
            OnOffIndicator mtrMissing = new OnOffIndicator()
            {
                KeyPropertyName = "Raptor_Ind_Mtr_Miss",
                Off_Brush = COLORS.BRUSH_OK,
                On_Brush = COLORS.BRUSH_ERROR,
                Register = REGISTER.RAPTOR_DIAGNOSTIC_STATUS_160,
                Bit = 9,
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = mtrIndIniColWidth,
                StarColumn2Length = mtrIndAlarmColWidth,
                StarColumn3Length = mtrIndVertColWidth
            };
            // Sets or clears bits 0x0800 and 0x0001 together. After a successful write it polls
            // register 160 every 20 ms for up to 1 s. Enabling waits for bit 9 to clear and
            // disabling waits for it to set. Then it refreshes mtrMissing. It returns true after
            // the write even if the wait times out, and false only when the write fails.
            chkRunPC.SetValue = (ModuleBase module, bool value) =>
            {
                ushort cmd = value ? (ushort)(module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] | 0x0800 | 0x0001) : (ushort)(module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & ~0x0800 & ~0x0001);
                if (!module.WriteRegister((int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33, cmd))
                    return false;

                Stopwatch sw = Stopwatch.StartNew();
                int reg = (int)REGISTER.RAPTOR_DIAGNOSTIC_STATUS_160;
                while (sw.ElapsedMilliseconds < 1000)
                {
                    // Without this read the register map would keep the old bit 9 and the loop
                    // would run the full second.
                    module.ReadRegisters((ushort)reg, 1); // to update bit
                    bool isMtrMissing = (module.RegsMap[reg] & 0x0200) == 0;

                    if ((value && isMtrMissing) || (!value && !isMtrMissing))
                        break;

                    System.Threading.Thread.Sleep(20);
                }

                mtrMissing.Update();

                return true;
            };
            // Runs when bit 9 changes. Clear means a motor is present, so the telnet poll starts.
            // Set disables the motor-dependent inputs through SetInfoOnMotorState(false). The
            // awaited call returns once the poll task is started, not when it finishes.
            mtrMissing.CheckChanged = async (bool new_val) =>
            {
                if (!new_val)
                {
                    // Start a task to try to fetch the values from Raptor telnet for 5*250ms then each 5000ms in background. 
                    // Do not wait for SetMotorInfoFromTelnet to return in case it takes several seconds to return false. Thus start a background task to regularly call it.
                    await StartMotorInfoPollTaskAsync().ConfigureAwait(false);
                    mtrMissing.KeyPropertyName = "Raptor_MtrConnected";
                }
                else
                {
                    SetInfoOnMotorState(false);
                    mtrMissing.KeyPropertyName = "Raptor_Ind_Mtr_Miss";
                }

                // Clear-error, run and run-hold are enabled only while no motor-missing bit is
                // set.
                BtnClrError.IsEnabled = !new_val;
                run.IsEnabled = !new_val;
                runHold.IsEnabled = !new_val;
                // Hides each speed-limit tooltip while the motor is missing.
                foreach (Profile profile in profiles) { (profile.SpeedLimitProperty.ToolTip as ToolTip).Visibility = new_val ? Visibility.Collapsed : Visibility.Visible; }
            };

            OnOffIndicator mtrShortCirc = new OnOffIndicator()
            {
                KeyPropertyName = "Main_Mtr_Short_Cir",
                Off_Brush = COLORS.BRUSH_OK,
                On_Brush = COLORS.BRUSH_ERROR,
                Register = REGISTER.RAPTOR_DIAGNOSTIC_STATUS_160,
                Bit = 8,
                Positioning = new GridPositioning()
                {
                    Column = 5,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = mtrIndVertTwoLineColWidth,
                StarColumn2Length = mtrIndAlarmColWidth,
                StarColumn3Length = mtrIndVertTwoLineIniColWidth
            };
            // Only the label changes with bit 8; the brushes show the state.
            mtrShortCirc.CheckChanged = (bool new_val) =>
            {
                mtrShortCirc.KeyPropertyName = new_val ? "Main_Mtr_Short_Cir" : "Main_Mtr_NoShort_Cir";
            };

            row++;
            mtrIndicators.AddRowWithHeight(row, 10);
            row++;

            // Errors register 162 bit 0; the label switches between not-ready and ready.
            OnOffIndicator mtrNotRdy = new OnOffIndicator()
            {
                KeyPropertyName = "Raptor_Ind_Mtr_Not_Rdy",
                Off_Brush = COLORS.BRUSH_OK,
                On_Brush = COLORS.BRUSH_ERROR,
                Register = REGISTER.RAPTOR_ERRORS_162,
                Bit = 0,
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = mtrIndIniColWidth,
                StarColumn2Length = mtrIndAlarmColWidth,
                StarColumn3Length = mtrIndVertColWidth,
            };
            mtrNotRdy.CheckChanged += (bool new_val) =>
            {
                mtrNotRdy.KeyPropertyName = new_val ? "Raptor_Ind_Mtr_Not_Rdy" : "Raptor_Ind_Mtr_Rdy";
            };

            OnOffIndicator mtrPwrVoltFail = new OnOffIndicator()
            {
                KeyPropertyName = "Raptor_Ind_Pwr_Volt_Fail",
                Off_Brush = COLORS.BRUSH_OK,
                On_Brush = COLORS.BRUSH_ERROR,
                Register = REGISTER.RAPTOR_ERRORS_162,
                Bit = 1,
                Positioning = new GridPositioning()
                {
                    Column = 5,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = mtrIndVertTwoLineColWidth,
                StarColumn2Length = mtrIndAlarmColWidth,
                StarColumn3Length = mtrIndVertTwoLineIniColWidth
            };
            // Bit 1 of register 162 means a supply fault. The detail bits 0x0008, 0x0010 and
            // 0x0020 are tested in that order, so the first set one picks the text. Example:
            // 0x0012 gives the 26 V to 36 V message.
            mtrPwrVoltFail.CheckChanged += (bool new_value) =>
            {
                if (new_value)
                {
                    ushort status = Module.RegsMap[(int)REGISTER.RAPTOR_ERRORS_162];
                    if ((status & 0x0008) != 0)
                        mtrPwrVoltFail.KeyPropertyName = "Raptor_Ind_Pwr_Volt_Fail_Below18V";
                    else if ((status & 0x0010) != 0)
                        mtrPwrVoltFail.KeyPropertyName = "Raptor_Ind_Pwr_Volt_Fail_Betw26Vand36V";
                    else if ((status & 0x0020) != 0)
                        mtrPwrVoltFail.KeyPropertyName = "Raptor_Ind_Pwr_Volt_Fail_Above50V";
                    else
                        mtrPwrVoltFail.KeyPropertyName = "Raptor_Ind_Pwr_Volt_Fail";
                }
                else
                    mtrPwrVoltFail.KeyPropertyName = "Raptor_Ind_Pwr_Volt_OK";
            };

            row++;
            mtrIndicators.AddRowWithHeight(row, 10);
            row++;

            OnOffIndicator mtrBrdOverheat = new OnOffIndicator()
            {
                KeyPropertyName = "Raptor_Ind_Mtr_Brd_Overheat",
                Off_Brush = COLORS.BRUSH_OK,
                On_Brush = COLORS.BRUSH_ERROR,
                Register = REGISTER.RAPTOR_ERRORS_162,
                Bit = 2,
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = mtrIndIniColWidth,
                StarColumn2Length = mtrIndAlarmColWidth,
                StarColumn3Length = mtrIndVertColWidth
            };
            mtrBrdOverheat.CheckChanged = (bool new_val) =>
            {
                mtrBrdOverheat.KeyPropertyName = new_val ? "Raptor_Ind_Mtr_Brd_Overheat" : "Raptor_Ind_Mtr_Brd_NoOverheat";
            };

            // Bit 12 of RAPTOR_MOTOR_STATUS_161 uses the attention brush, not the error brush.
            OnOffIndicator currentLimit = new OnOffIndicator()
            {
                KeyPropertyName = "Raptor_Current_Limit",
                Off_Brush = COLORS.BRUSH_OK,
                On_Brush = COLORS.BRUSH_ATTENTION,
                Register = REGISTER.RAPTOR_MOTOR_STATUS_161,
                Bit = 12,
                Positioning = new GridPositioning()
                {
                    Column = 5,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = mtrIndVertTwoLineColWidth,
                StarColumn2Length = mtrIndAlarmColWidth,
                StarColumn3Length = mtrIndVertTwoLineIniColWidth
            };
            currentLimit.CheckChanged = (bool new_val) =>
            {
                currentLimit.KeyPropertyName = new_val ? "Raptor_CurrentLimitError" : "Raptor_CurrentLimitOK";
            };

            row++;
            mtrIndicators.AddRowWithHeight(row, 10);
            row++;

            // Bit 15 of diagnostic register 160; the label switches between wrong and right stored
            // config.
            OnOffIndicator wrongStoredMtrConfig = new OnOffIndicator()
            {
                KeyPropertyName = "Raptor_Ind_Wrong_Mtr_Stored_Cfg",
                Off_Brush = COLORS.BRUSH_OK,
                On_Brush = COLORS.BRUSH_ERROR,
                Register = REGISTER.RAPTOR_DIAGNOSTIC_STATUS_160,
                Bit = 15,
                Positioning = new GridPositioning()
                {
                    Column = 5,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = mtrIndVertTwoLineColWidth,
                StarColumn2Length = mtrIndAlarmColWidth,
                StarColumn3Length = mtrIndVertTwoLineIniColWidth
            };
            wrongStoredMtrConfig.CheckChanged = (bool new_val) =>
            {
                wrongStoredMtrConfig.KeyPropertyName = new_val ? "Raptor_Ind_Wrong_Mtr_Stored_Cfg" : "Raptor_Ind_Right_Mtr_Stored_Cfg";
            };

            // Bit 13 of RAPTOR_MOTOR_STATUS_161, attention brush like the current-limit indicator.
            OnOffIndicator speedLimit = new OnOffIndicator()
            {
                KeyPropertyName = "Raptor_SpeedLimitOK",
                Off_Brush = COLORS.BRUSH_OK,
                On_Brush = COLORS.BRUSH_ATTENTION,
                Register = REGISTER.RAPTOR_MOTOR_STATUS_161,
                Bit = 13,
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = mtrIndIniColWidth,
                StarColumn2Length = mtrIndAlarmColWidth,
                StarColumn3Length = mtrIndVertColWidth
            };
            speedLimit.CheckChanged = (bool new_val) =>
            {
                speedLimit.KeyPropertyName = new_val ? "Raptor_SpeedLimitError" : "Raptor_SpeedLimitOK";
            };

            row++;
            mtrIndicators.AddRowWithHeight(row, 10);
            row++;

            // Bit 0 of status 163, the same bit the profile current-limit check uses for its 5 A
            // warning. The label reads 24V while set and 48V while clear.
            OnOffIndicator _24V = new OnOffIndicator()
            {
                PropertyName = "24V",
                Off_Brush = COLORS.BRUSH_OK,
                On_Brush = COLORS.BRUSH_ATTENTION,
                Register = REGISTER.RAPTOR_STATUS_163,
                Bit = 0,
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = mtrIndIniColWidth,
                StarColumn2Length = mtrIndAlarmColWidth,
                StarColumn3Length = mtrIndVertColWidth
            };
            _24V.CheckChanged = (bool new_value) =>
            {
                _24V.PropertyName = new_value ? "24V" : "48V";
            };

            row++;
            mtrIndicators.AddRowWithHeight(row, 10);
            row++;

            // Pulses bit 0x0100: it writes the flags with the bit cleared, then with it set. It
            // stops at the first failed write and shows an error. mtrMissing's CheckChanged
            // enables it only while a motor is present.
            BtnClrError = new ButtonSyncProperty()
            {
                KeyButtonString = "Raptor_Clear_Error",
                NoDescription = true,
                OnClick = (ButtonSyncProperty btn) =>
                {
                    ushort cmd = (ushort)(Module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] & ~0x0100);
                    if (!Module.WriteRegister((int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33, cmd))
                    {
                        Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Clr_Err"].ToString());
                        return;
                    }

                    // Recomputed from the register map rather than from the previous cmd value.
                    cmd = (ushort)(Module.RegsMap[(int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33] | 0x0100);
                    if (!Module.WriteRegister((int)REGISTER.RAPTOR_WORK_MODE_Mtr_Control_Flags_33, cmd))
                    {
                        Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Clr_Err"].ToString());
                        return;
                    }
                },
                Positioning = new GridPositioning()
                {
                    Height = 32,
                    ColumnSpan = 10,
                    Row = row,
                    Alignment = HorizontalAlignment.Center
                },
                StarColumn1Length = new GridLength(0.3, GridUnitType.Star),
                StarColumn2Length = new GridLength(0.4, GridUnitType.Star),
                StarColumn3Length = new GridLength(0.3, GridUnitType.Star)
            };
            row++;

            mtrIndicators.Rows = row;

            mtrIndicators.VisualItems.Add(mtrMissing);
            mtrIndicators.VisualItems.Add(mtrShortCirc);
            mtrIndicators.VisualItems.Add(mtrNotRdy);
            mtrIndicators.VisualItems.Add(mtrPwrVoltFail);
            mtrIndicators.VisualItems.Add(mtrBrdOverheat);
            mtrIndicators.VisualItems.Add(currentLimit);
            mtrIndicators.VisualItems.Add(wrongStoredMtrConfig);
            mtrIndicators.VisualItems.Add(speedLimit);
            mtrIndicators.VisualItems.Add(_24V);
            mtrIndicators.VisualItems.Add(BtnClrError);

            #endregion MOTOR INDICATORS
            // Moves to the next group row so the units group is placed under the indicators.
            row1++;
            MtrIndicatorsAndUnits.VisualItems.Add(mtrIndicators);

            #region ACTUAL VALUES

            row = 0;

            // Width setting here util the enum property names are the same width in in each cell
            var ini_cell_width = new GridLength(1.0, GridUnitType.Star); // enum_cell_width+offcompress_cell_width+enum_cell_width
            var equalizing_width = new GridLength(0.75, GridUnitType.Star);
            var oneRegComp_width = new GridLength(0.5, GridUnitType.Star); // this needs to be 0.75/1.5=0.5

            ActualValues = new GroupedProperties()
            {
                KeyDescription = "Raptor_Actual_Values",
                HeaderFontSize = 18
            };

            #region ACTUAL POWER AND VOLTAGE
            GroupedProperties actualPwrVoltSet = new GroupedProperties()
            {
                KeyDescription = "Raptor_Actual_Pwr_Volt",
                HeaderFontSize = 16,
                Positioning = new GridPositioning() { Row = row2, ColumnSpan = 10 }
            };

            // Two controls to create larger widths for property names and less for values
            actualPwrVoltSet.AddRowWithHeight(row, 5);
            row++;
            // Read-only voltage in tenths of a volt: raw 245 shows "24.5".
            OneRegisterTextBoxProperty logInPower = new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Main_Logic",
                KeyMetricType = "Units_V",
                IsReadOnly = true,
                Register = REGISTER.RIGHT_MOTOR_DIRECTION_ZPA_176,
                ReadProcessing = (value) =>
                {
                    double voltage = ((double)(value) / 10);
                    return voltage.ToString("0.#");
                },
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };  
            
            // Same tenths-of-a-volt decoding as the logic voltage, from register 177.
            OneRegisterTextBoxProperty mdrVoltage = new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Main_MdrVoltage",
                KeyMetricType = "Units_V",
                IsReadOnly = true,
                Register = REGISTER.MY_DOWNSTREAM_INDUCT_FORWARD_177,
                ReadProcessing = (value) =>
                {
                    double voltage = ((double)(value) / 10);
                    return voltage.ToString("0.#");
                },
                Positioning = new GridPositioning()
                {
                    Column = 5,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };

            row++;
            actualPwrVoltSet.AddRowWithHeight(row, 5);
            row++;
            // Group height is the last row index plus one.
            actualPwrVoltSet.Rows = row;
            actualPwrVoltSet.VisualItems.Add(logInPower);
            actualPwrVoltSet.VisualItems.Add(mdrVoltage);

            // Next ActualValues group goes one row lower.
            row2++;
            ActualValues.VisualItems.Add(actualPwrVoltSet);
            row = 1;
            #endregion ACTUAL POWER AND VOLTAGE

            #region MOTOR VALUES

            GroupedProperties actualMtrVals = new GroupedProperties()
            {
                KeyDescription = "Raptor_Actual_Mtr_Vals",
                HeaderFontSize = 16,
                Positioning = new GridPositioning() { Row = row2, ColumnSpan = 10 }
            };

            actualMtrVals.AddRowWithHeight(row, 5);
            row++;
            // Current is read as a signed short in tenths of an amp: raw 65531 is -5 and shows
            // "-0.5".
            OneRegisterTextBoxProperty actualColumn1_ACValue = new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Main_Current",
                KeyMetricType = "Units_A",
                IsReadOnly = true,
                Register = REGISTER.RAPTOR_ACTUAL_MTR_CURRENT_166,
                ReadProcessing = (value) =>
                {
                    double a = (((short)value) / 10d);
                    return a.ToString("0.#");
                },
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };
            // Unsigned tenths of a volt, like the supply voltages.
            OneRegisterTextBoxProperty actualColumn2_Voltage= new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Raptor_Voltage",
                KeyMetricType = "Units_V",
                IsReadOnly = true,
                Register = REGISTER.MY_DOWNSTREAM_INDUCT_REVERSE_178,
                ReadProcessing = (value) =>
                {
                    double voltage = ((double)(value) / 10);
                    return voltage.ToString("0.#");
                },
                Positioning = new GridPositioning()
                {
                    Column = 5,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };

            row++;
            actualMtrVals.AddRowWithHeight(row, 5);
            row++;

            // Divides the signed raw current by 14.142..., which is tenths of an amp divided by
            // √2: raw 100 gives 7.07 and shows "7.1".
            OneRegisterTextBoxProperty actualColumn1_RMSValue = new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Raptor_Current_RMS",
                KeyMetricType = "Units_A",
                IsReadOnly = true,
                Register = REGISTER.RAPTOR_ACTUAL_MTR_CURRENT_166,
                ReadProcessing = (value) =>
                {
                    double rms = ((short)(value) / 14.1421356237);
                    return rms.ToString("0.#");
                },
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };

            // Torque is RMS current minus a speed-dependent term, with both sides scaled by
            // _gearBox. Speed is converted to RPM first when the unit field is mm/s. Example: raw
            // current 100, _gearBox 10 and 650 RPM give rms 7.07 and y_int 0.32. The result is (7.07
            // - 0.32) * 0.062 * 10, about 4.2 Nm.
            ComplexTextBoxProperty actualColumn2_Nm = new ComplexTextBoxProperty()
            {
                PropertyName = "{0}{1}",
                ParamsKey = new ParamKey[] { ParamKey.AddKey("Raptor_Torque"), ParamKey.AddName("(+/- 10%)") },
                KeyMetricType = "Units_Nm",
                IsReadOnly = true,
                UpdateValue = () =>
                {
                    ushort current = Module.RegsMap[(int)REGISTER.RAPTOR_ACTUAL_MTR_CURRENT_166];
                    short rpm = (short)(Module.RegsMap[(int)REGISTER.RAPTOR_ACTUAL_MTR_SPEED_167]);
                    double speed = (((ushort)(Module.RegsMap[(int)REGISTER.RAPTOR_STATUS_Motor_Status_161] & 0x0380) >> 7) == 1)
                        ? ConvertMMsToRPM(rpm)
                        : rpm;

                    double rms = ((short)(current) / 14.1421356237);
                    double y_int = 0.32 * _gearBox * speed / 6500;

                    double torque = (rms - y_int) * 0.062 * _gearBox;
                    return torque.ToString("0.#");
                },
                Registers =
                {
                    REGISTER.RAPTOR_ACTUAL_MTR_CURRENT_166,
                    REGISTER.RAPTOR_ACTUAL_MTR_SPEED_167
                },
                Positioning = new GridPositioning()
                {
                    Column = 5,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };

            row++;
            actualMtrVals.AddRowWithHeight(row, 5);
            row++;

            // Shows speed without its sign: raw 65036 reads as -500 and shows "500". Its unit
            // label is switched in the speed-unit Check.
            OneRegisterTextBoxProperty mtrSpeed = new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Mtr_Speed",
                KeyMetricType = "Units_RPM",
                IsReadOnly = true,
                Register = REGISTER.RAPTOR_ACTUAL_MTR_SPEED_167,
                ReadProcessing = (value) =>
                {
                    short converted = ((short)value);
                    if (converted < 0)
                        return ((short)(converted * -1)).ToString();
                    return converted.ToString();
                },
                Positioning = new GridPositioning()
                {
                    Column = 2,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };

            row++;
            actualMtrVals.AddRowWithHeight(row, 5);
            row++;
            actualMtrVals.Rows = row;
            actualMtrVals.VisualItems.Add(actualColumn1_ACValue);
            actualMtrVals.VisualItems.Add(actualColumn1_RMSValue); 
            actualMtrVals.VisualItems.Add(actualColumn2_Nm); 
            actualMtrVals.VisualItems.Add(actualColumn2_Voltage);
            actualMtrVals.VisualItems.Add(mtrSpeed);

            row2++;
            ActualValues.VisualItems.Add(actualMtrVals);
            row = 1;
            #endregion MOTOR VALUES

            #region DRIVE VALUES

            GroupedProperties actualDriveVals = new GroupedProperties()
            {
                KeyDescription = "Raptor_Actual_Temp_Vals",
                HeaderFontSize = 16,
                Positioning = new GridPositioning() { Row = row2, ColumnSpan = 10 }
            };

            actualDriveVals.AddRowWithHeight(row, 5);
            row++;
            // Shows "-" while mtrMissing has the error brush; otherwise a signed
            // tenths-of-a-degree value, so raw 253 shows "25.3".
            OneRegisterTextBoxProperty mtrTemp = new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Main_MdrVoltage",
                KeyMetricType = "Units_C",
                IsReadOnly = true,
                Register = REGISTER.MY_DOWNSTREAM_RUN_AFTER_TIMER_179,
                ReadProcessing = (value) =>
                {
                    if (mtrMissing.Value == COLORS.BRUSH_ERROR)
                    {
                        return "-";
                    }
                    else
                    {
                        double temp = ((double)(short)value / 10);
                        return temp.ToString("0.#");
                    }
                },
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };
            // Signed tenths of a degree; raw 65526 reads as -10 and shows "-1".
            OneRegisterTextBoxProperty ambTemp = new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Raptor_Compensator",
                KeyMetricType = "Units_C",
                IsReadOnly = true,
                Register = REGISTER.MY_DOWNSTREAM_JAM_TIMER_180,
                ReadProcessing = (value) =>
                {
                    double temp = ((double)(short)value / 10);
                    return temp.ToString("0.#");
                },
                Positioning = new GridPositioning()
                {
                    Column = 5,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };

            row++;
            actualDriveVals.AddRowWithHeight(row, 5);
            row++;
            // Same signed tenths-of-a-degree decoding, from register 182.
            OneRegisterTextBoxProperty drivePwrStageTemp = new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Raptor_Module_PWR_Stage",
                KeyMetricType = "Units_C",
                IsReadOnly = true,
                Register = REGISTER.MY_DOWNSTREAM_SLOW_DOWN_SPEED_182,
                ReadProcessing = (value) =>
                {
                    double temp = ((double)(short)value / 10);
                    return temp.ToString("0.#");
                },
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };
            // Same decoding, from register 181.
            OneRegisterTextBoxProperty driveCPUTemp = new OneRegisterTextBoxProperty()
            {
                KeyPropertyName = "Raptor_Module_CPU",
                KeyMetricType = "Units_C",
                IsReadOnly = true,
                Register = REGISTER.MY_DOWNSTREAM_T_ZONE_ACCEPT_TIME_181,
                ReadProcessing = (value) =>
                {
                    double temp = ((double)(short)value / 10);
                    return temp.ToString("0.#");
                },
                Positioning = new GridPositioning()
                {
                    Column = 5,
                    ColumnSpan = 5,
                    Row = row
                },
                StarColumn1Length = ini_cell_width,
                StarColumn2Length = equalizing_width,
                StarColumn3Length = oneRegComp_width
            };

            row++;
            actualDriveVals.AddRowWithHeight(row, 5);
            row++;
            actualDriveVals.Rows = row;
            actualDriveVals.VisualItems.Add(mtrTemp);
            actualDriveVals.VisualItems.Add(ambTemp); 
            actualDriveVals.VisualItems.Add(drivePwrStageTemp);
            actualDriveVals.VisualItems.Add(driveCPUTemp);

            row2++;
            ActualValues.VisualItems.Add(actualDriveVals);
            #endregion DRIVE VALUES

            // Three groups: power and voltage, motor values, drive temperatures.
            ActualValues.Rows = row2;

            #endregion ACTUAL VALUES

            #region UNIT

            row = 1;

            // Starts disabled; SetInfoOnMotorState enables it once telnet data is read and
            // disables it when the motor goes missing.
            units = new GroupedProperties()
            {
                KeyDescription = "Raptor_Units",
                HeaderFontSize = 16,
                IsEnabled = false,
                Positioning = new GridPositioning() { Row = row1, ColumnSpan = 10 }
            };
            var initial_left_width = new GridLength(1, GridUnitType.Star);
            var check_width = new GridLength(0.6, GridUnitType.Star);
            var check_width_two = new GridLength(0.25, GridUnitType.Star);

            #region DISTANCE UNITS
            // Bits 4-6 of Motor_Status_161 report the distance unit: 0 radians, 1 mm, 2 degrees.
            // The Write lambdas change the same bits in ENCODER_6500_106. The default error
            // message is off because each Write shows its own.
            ComboBoxProperty distanceUnits = new ComboBoxProperty
            {
                KeyPropertyName = "Zones_Dist",
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 10,
                    Row = row
                },
                ShowDefaultErrorMessage = false,
                StarColumn1Length = initial_left_width,
                StarColumn2Length = check_width,
                StarColumn3Length = check_width_two,
            };

            ComboBoxItemVM distanceUnitsRadians = new ComboBoxItemVM
            {
                ItemKey = "Units_Radians",
                Check = (ModuleBase module) =>
                {
                    if ((ushort)((module.RegsMap[(int)REGISTER.RAPTOR_STATUS_Motor_Status_161] & 0x0070) >> 4) == 0)
                        return true;
                    return false;
                }
            };
            ComboBoxItemVM distanceUnitsMM = new ComboBoxItemVM
            {
                ItemKey = "Units_mm",
                Check = (ModuleBase module) =>
                {
                    if ((ushort)((module.RegsMap[(int)REGISTER.RAPTOR_STATUS_Motor_Status_161] & 0x0070) >> 4) == 1)
                        return true;
                    return false;
                }
            };
            ComboBoxItemVM distanceUnitsDeg = new ComboBoxItemVM
            {
                ItemKey = "Units_deg",
                Check = (ModuleBase module) =>
                {
                    if ((ushort)((module.RegsMap[(int)REGISTER.RAPTOR_STATUS_Motor_Status_161] & 0x0070) >> 4) == 2)
                        return true;
                    return false;
                }
            };

            // Writes unit 0, waits for the device to report it, reads the current position fresh
            // from register 111, rescales it from the previous unit and writes it back. Example,
            // with rad = 240 and circumference 157.08: from mm, 314 becomes 314 * 240 / 157.08 ≈
            // 479.8, truncated to 479. From degrees, 90 becomes 90 * 240 / 360 = 60.
            distanceUnitsRadians.Write = (ModuleBase module) =>
            {
                ushort writer = (ushort)(module.RegsMap[(int)REGISTER.RAPTOR_ENCODER_6500_106] & ~0x0070);
                if (!module.WriteRegister((int)REGISTER.RAPTOR_ENCODER_6500_106, writer))
                {
                    Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Distance_Metric"].ToString());
                    return false;
                }
                if (!WaitUnitsSet(7, 4, 0, "Raptor_Cannot_Set_Distance_Metric", "Raptor_Incompatible_Distance_Metric"))
                    return false;
                // The roller circumference is PI times the corrected diameter, and rad
                // is 24 * _gearBox. Example: a 50 mm diameter and _gearBox 10 give 157.08 and 240.
                double circumference = (_tubeDiam + Module.RegsMap[(int)REGISTER.MY_UPSTREAM_FLEXZONE_SENSOR_DELAY_TIMER_112] / 100d) * Math.PI;
                double rad = 24 * _gearBox;
                double ratio = rad / circumference;

                // A direct read instead of the register map; null means it failed, and the unit
                // change is reported as an error.
                ushort[] oldArray = module.ReadRegistersArray((int)REGISTER.RAPTOR_ACTUAL_POSITION_111, 1);
                if (oldArray == null)
                {
                    Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Distance_Metric"].ToString());
                    return false;
                }

                if (oldDistance == distanceUnitsMM)
                    writer = (ushort)(oldArray[0] * ratio);
                else if (oldDistance == distanceUnitsDeg)
                    writer = (ushort)(oldArray[0] * rad / 360);

                if (!module.WriteRegister((int)REGISTER.RAPTOR_ACTUAL_POSITION_111, writer))
                {
                    Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Distance_Metric"].ToString());
                    return false;
                }

                return true;
            };
            // Sets bits 4-6 to 1 (0x0010). From radians: 480 * 157.08 / 240 ≈ 314. From degrees:
            // 90 * 157.08 / 360 ≈ 39.27, truncated to 39.
            distanceUnitsMM.Write = (ModuleBase module) =>
            {
                ushort writer = (ushort)((module.RegsMap[(int)REGISTER.RAPTOR_ENCODER_6500_106] & ~0x0070) | 0x0010);
                if (!module.WriteRegister((int)REGISTER.RAPTOR_ENCODER_6500_106, writer))
                {
                    Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Distance_Metric"].ToString());
                    return false;
                }
                if (!WaitUnitsSet(7, 4, 1, "Raptor_Cannot_Set_Distance_Metric", "Raptor_Incompatible_Distance_Metric"))
                    return false;
                double circumference = (_tubeDiam + Module.RegsMap[(int)REGISTER.MY_UPSTREAM_FLEXZONE_SENSOR_DELAY_TIMER_112] / 100d) * Math.PI;
                double rad = 24 * _gearBox;

                ushort[] oldArray = module.ReadRegistersArray((int)REGISTER.RAPTOR_ACTUAL_POSITION_111, 1);
                if (oldArray == null)
                {
                    Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Distance_Metric"].ToString());
                    return false;
                }

                if (oldDistance == distanceUnitsRadians)
                   writer = (ushort)(oldArray[0] * circumference / rad);
                else if (oldDistance == distanceUnitsDeg)
                    writer = (ushort)(oldArray[0] * circumference / 360);

                if (!module.WriteRegister((int)REGISTER.RAPTOR_ACTUAL_POSITION_111, writer))
                {
                    Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Distance_Metric"].ToString());
                    return false;
                }

                return true;
            };
            // Sets bits 4-6 to 2 (0x0020). From mm: 314 * 360 / 157.08 ≈ 719.6, truncated to 719.
            // From radians: 240 * 360 / 240 = 360.
            distanceUnitsDeg.Write = (ModuleBase module) =>
            {
                ushort writer = (ushort)((module.RegsMap[(int)REGISTER.RAPTOR_ENCODER_6500_106] & ~0x0070) | 0x0020);
                if (!module.WriteRegister((int)REGISTER.RAPTOR_ENCODER_6500_106, writer))
                {
                    Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Distance_Metric"].ToString());
                    return false;
                }
                if (!WaitUnitsSet(7, 4, 2, "Raptor_Cannot_Set_Distance_Metric", "Raptor_Incompatible_Distance_Metric"))
                    return false;
                double circumference = (_tubeDiam + Module.RegsMap[(int)REGISTER.MY_UPSTREAM_FLEXZONE_SENSOR_DELAY_TIMER_112] / 100d) * Math.PI;
                double rad = 24 * _gearBox;

                ushort[] oldArray = module.ReadRegistersArray((int)REGISTER.RAPTOR_ACTUAL_POSITION_111, 1);
                if (oldArray == null)
                {
                    Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Distance_Metric"].ToString());
                    return false;
                }

                if (oldDistance == distanceUnitsMM)
                    writer = (ushort)(oldArray[0] * 360 / circumference);
                else if (oldDistance == distanceUnitsRadians)
                    writer = (ushort)(oldArray[0] * 360 / rad);

                if (!module.WriteRegister((int)REGISTER.RAPTOR_ACTUAL_POSITION_111, writer))
                {
                    Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Distance_Metric"].ToString());
                    return false;
                }

                return true;
            };

            distanceUnits.ComboItems.Add(distanceUnitsRadians);
            distanceUnits.ComboItems.Add(distanceUnitsMM);
            distanceUnits.ComboItems.Add(distanceUnitsDeg);
            row++;
            units.AddRowWithHeight(row, 10);
            row++;
            #endregion DISTANCE UNITS
            #region SPEED UNITS
            // Bits 7-9 of Motor_Status_161 give the speed unit: 0 RPM, 1 mm/s. Write sets the same
            // bits in ENCODER_6500_106, waits for confirmation, then converts every profile's
            // speed limit and ramp with WriteConvertedSpeed.
            ComboBoxProperty speedUnits = new ComboBoxProperty
            {
                KeyPropertyName = "Mtr_Speed",
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 10,
                    Row = row
                },
                ShowDefaultErrorMessage = false,
                StarColumn1Length = initial_left_width,
                StarColumn2Length = check_width,
                StarColumn3Length = check_width_two,
            };
            

            ComboBoxItemVM speedUnitsRPM = new ComboBoxItemVM
            {
                ItemKey = "Units_RPM",
                Write = (ModuleBase module) =>
                {
                    // Clears mask 0x0380, which is field value 0.
                    ushort writer = (ushort)(module.RegsMap[(int)REGISTER.RAPTOR_ENCODER_6500_106] & ~0x0380);
                    if (!module.WriteRegister((int)REGISTER.RAPTOR_ENCODER_6500_106, writer))
                    {
                        Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Speed_Metric"].ToString());
                        return false;
                    }
                    if (!WaitUnitsSet(7, 7, 0, "Raptor_Cannot_Set_Speed_Metric", "Raptor_Incompatible_Speed_Metric"))
                        return false;
                    if (!WriteConvertedSpeed("Units_RPM"))
                        return false;
                    return true;
                },
                Check = (ModuleBase module) =>
                {
                    // On a match it also relabels every profile's ramp and speed limit and the
                    // actual-speed box, so labels follow the unit read from the device.
                    if ((ushort)((module.RegsMap[(int)REGISTER.RAPTOR_STATUS_Motor_Status_161] &
                    0x0380) >> 7) == 0)
                    { // We use foreach loops for this, but if independent change was tried it'd be Profile[i]. There is a max of 8 and these properties don't change while the program runs.
                        foreach (Profile profile in profiles)
                        {
                            OneRegisterTextBoxProperty ramp = profile.RampProperty;
                            OneRegisterTextBoxProperty speedLim = profile.SpeedLimitProperty;
                            ramp.KeyMetricType = "Units_RPM_s";
                            speedLim.KeyMetricType = "Units_RPM";
                            mtrSpeed.KeyMetricType = "Units_RPM";
                        }
                        return true;
                    }
                    return false;
                }
            };

            ComboBoxItemVM speedUnitsMM = new ComboBoxItemVM
            {
                ItemKey = "Units_mm_s",
                Write = (ModuleBase module) =>
                {
                    // Field value 1 shifted to bit 7 is 0x0080.
                    ushort writer = (ushort)((module.RegsMap[(int)REGISTER.RAPTOR_ENCODER_6500_106] & ~0x0380) | 0x0080);
                    if (!module.WriteRegister((int)REGISTER.RAPTOR_ENCODER_6500_106, writer))
                    {
                        Interaction.ShowError(Application.Current.Resources["Raptor_Cannot_Set_Speed_Metric"].ToString());
                        return false;
                    }
                    if (!WaitUnitsSet(7, 7, 1, "Raptor_Cannot_Set_Speed_Metric", "Raptor_Incompatible_Speed_Metric"))
                        return false;
                    if (!WriteConvertedSpeed("Units_mm_s"))
                        return false;
                    return true;
                },
                Check = (ModuleBase module) =>
                {
                    if ((ushort)((module.RegsMap[(int)REGISTER.RAPTOR_STATUS_Motor_Status_161] &
                    0x0380) >> 7) == 1)
                    {
                        foreach (Profile profile in profiles)
                        {
                            OneRegisterTextBoxProperty ramp = profile.RampProperty;
                            OneRegisterTextBoxProperty speedLim = profile.SpeedLimitProperty;
                            ramp.KeyMetricType = "Units_mm_s_2";
                            speedLim.KeyMetricType = "Units_mm_s";
                            mtrSpeed.KeyMetricType = "Units_mm_s";
                        }
                        return true;
                    }
                    return false;
                }
            };
            speedUnits.ComboItems.Add(speedUnitsRPM);
            speedUnits.ComboItems.Add(speedUnitsMM);
            row++;
            units.AddRowWithHeight(row, 5);
            row++;
            #endregion SPEED UNITS
            #region ROLLERS
            // Register 112 holds an extra roller diameter in hundredths of a mm, added to the
            // telnet diameter in every conversion. Raw 150 adds 1.5 mm. It is visible only while
            // the distance unit or the speed unit is mm-based.
            OneRegisterTextBoxProperty txtRadiusCorrection = new OneRegisterTextBoxProperty()
            {
                ModuleTab = moduleTab,
                Register = REGISTER.MY_UPSTREAM_FLEXZONE_SENSOR_DELAY_TIMER_112,
                ReadProcessing = ModuleTabProperties.DivideBy100_Show2Points,
                WriteProcessing = ModuleTabProperties.MultiplyBy100,
                PropertyName = "Additional Roller Diameter",
                KeyMetricType = "Units_mm",
                Positioning = new GridPositioning()
                {
                    Column = 0,
                    ColumnSpan = 10,
                    Row = row
                },
                StarColumn1Length = initial_left_width,
                StarColumn2Length = check_width,
                StarColumn3Length = check_width_two,
            };
            row++;
            #endregion ROLLERS
            #region CALLBACKS
            // Stores the selected item as oldDistance, the unit the distance Write lambdas rescale
            // from on the next change, and updates the correction box visibility.
            distanceUnits.ValueChanged = (ComboBoxItemVM item) =>
            {
                oldDistance = item;
                if (item == distanceUnitsMM || speedUnits.Value == speedUnitsMM)
                    txtRadiusCorrection.Visibility = Visibility.Visible;
                else
                    txtRadiusCorrection.Visibility = Visibility.Hidden;
            };
            // Same visibility rule, seen from the speed combo.
            speedUnits.ValueChanged = (ComboBoxItemVM item) =>
            {
                if (item == speedUnitsMM || distanceUnits.Value == distanceUnitsMM)
                    txtRadiusCorrection.Visibility = Visibility.Visible;
                else
                    txtRadiusCorrection.Visibility = Visibility.Hidden;
            };
            #endregion CALLBACKS
            units.VisualItems.Add(distanceUnits);
            units.VisualItems.Add(speedUnits);
            units.VisualItems.Add(txtRadiusCorrection);
            units.Rows = row;

            row1++;
            #endregion UNIT

            MtrIndicatorsAndUnits.VisualItems.Add(units);
            MtrIndicatorsAndUnits.Rows = row1;

            #endregion INDICATOR_AND_UNITS

            #region REGULATORS

            row = 1;
            row2 = 0;

            // Shown only when RunTimeOptions allows regulators or admin mode is on; placed on row
            // 1 across two columns.
            Regulators = new GroupedProperties()
            {
                Description = "Regulators",
                HeaderFontSize = 18,
                Visibility = Common.RunTimeOptions.IsRegulatorShown || Common.RunTimeOptions.IsInAdminMode ? Visibility.Visible : Visibility.Collapsed,
                Positioning = new GridPositioning() { Row = 1, ColumnSpan = 2 }
            };

            ComplexTextBoxProperty txtRegKp = new ComplexTextBoxProperty()
            {
                PropertyName = "Kp",
                ShowDefaultErrorMessage = false,
                KeyMetricType = "Units_A_rad_s",
                ToolTip = string.Format(Application.Current.Resources["Raptor_Default_Value"].ToString(), 0.01, Application.Current.Resources["Units_A_rad_s"]),
                Positioning = new GridPositioning()
                {
                    ColumnSpan = 10,
                    Row = row2
                }
            };

            // WriteKpKiValue also returns true when the user declines the prompt, so the text
            // turns black in that case too, with no write.
            txtRegKp.SetValue = (string txt) =>
            {
                bool result = WriteKpKiValue(true, txt);
                if (result)
                    txtRegKp.Foreground = Brushes.Black;
                return result;
            };
            // Displays the float decoded from registers 152 and 153.
            txtRegKp.UpdateValue = () => { return GetKpKiValue(true); };
            row2++;


            ComplexTextBoxProperty txtRegKi = new ComplexTextBoxProperty()
            {
                PropertyName = "Ki",
                ShowDefaultErrorMessage = false,
                KeyMetricType = "Units_A_rad_s_5ms",
                ToolTip = string.Format(Application.Current.Resources["Raptor_Default_Value"].ToString(), 0.001, Application.Current.Resources["Units_A_rad_s_5ms"]),
                Positioning = new GridPositioning()
                {
                    ColumnSpan = 10,
                    Row = row2
                }
            };

            // Same handling as Kp, for registers 154 and 155.
            txtRegKi.SetValue = (string txt) =>
            {
                bool result = WriteKpKiValue(false, txt);
                if (result)
                    txtRegKi.Foreground = Brushes.Black;
                return result;
            };
            txtRegKi.UpdateValue = () => { return GetKpKiValue(false); };
            row2++;
            
            Regulators.Rows = row2;
            Regulators.VisualItems.Add(txtRegKp);
            Regulators.VisualItems.Add(txtRegKi);


            #endregion REGULATORS

            // Each group receives the module tab only after its items are added.
            ActualValues.ModuleTab = moduleTab;
            RunOptions.ModuleTab = moduleTab;
            MtrIndicatorsAndUnits.ModuleTab = moduleTab;
            Regulators.ModuleTab = moduleTab;
        }
        /// <summary>
        /// Assigned in the constructor; they read Module and the telnet fields, so they give
        /// meaningful results only after ModuleTab is set and telnet data is read.
        /// </summary>
        private Func<double, double> ConvertMMsToRPM;
        private Func<double, double> ConvertRPMToMMs;
        private Func<double, double> ConvertNmToA;
        private Func<double, double> ConvertAToNM;

        /// <summary>
        /// Splits each float into two 16-bit words, low word first, using BitConverter's machine
        /// byte order, and writes four registers from 152: Kp low, Kp high, Ki low, Ki high. On a
        /// little-endian machine 1.0f (0x3F800000) becomes 0x0000 then 0x3F80.
        /// </summary>
        private bool WriteKpKiValues(ModuleBase module, float kp, float ki)
        {
            byte[] kpBytes = BitConverter.GetBytes(kp);
            byte[] kiBytes = BitConverter.GetBytes(ki);

            ushort[] kpWords = { BitConverter.ToUInt16(new byte[]{kpBytes[0],kpBytes[1] }, 0),
                BitConverter.ToUInt16(new byte[]{kpBytes[2],kpBytes[3] }, 0)};

            ushort[] kiWords = { BitConverter.ToUInt16(new byte[]{kiBytes[0],kiBytes[1] }, 0),
                BitConverter.ToUInt16(new byte[]{kiBytes[2],kiBytes[3] }, 0)};

            ushort[] words = new ushort[4] { kpWords[0], kpWords[1], kiWords[0], kiWords[1] };


            return module.WriteRegisters((ushort)REGISTER.RAPTOR_KP_AT_FLASH_RAM_152, words);
        }

        /// <summary>
        /// Rebuilds the float in the same byte order as WriteKpKiValues, from registers 152 and 153
        /// in the register map, with no device read.
        /// </summary>
        private float GetKpValue(ModuleBase module)
        {
            ushort r1 = (ushort)REGISTER.RAPTOR_KP_AT_FLASH_RAM_152;
            ushort r2 = (ushort)REGISTER.RAPTOR_KP_AT_FLASH_RAM_153;
            byte b1 = (byte)(module.RegsMap[r1] & 0xFF);
            byte b2 = (byte)(module.RegsMap[r1] >> 8);
            byte b3 = (byte)(module.RegsMap[r2] & 0xFF);
            byte b4 = (byte)(module.RegsMap[r2] >> 8);
            return BitConverter.ToSingle(new byte[] { b1, b2, b3, b4 }, 0);
        }

        private float GetKiValue(ModuleBase module)
        {
            ushort r1 = (ushort)REGISTER.RAPTOR_KI_AT_FLASH_RAM_154;
            ushort r2 = (ushort)REGISTER.RAPTOR_KI_AT_FLASH_RAM_155;
            byte b1 = (byte)(module.RegsMap[r1] & 0xFF);
            byte b2 = (byte)(module.RegsMap[r1] >> 8);
            byte b3 = (byte)(module.RegsMap[r2] & 0xFF);
            byte b4 = (byte)(module.RegsMap[r2] >> 8);
            return BitConverter.ToSingle(new byte[] { b1, b2, b3, b4 }, 0);
        }

        /// <summary>
        /// Decodes Kp or Ki from the register map. The format allows up to 339 fractional digits,
        /// so small gains such as 0.00015 are not rounded away by the format.
        /// </summary>
        private string GetKpKiValue(bool isKp)
        {
            ushort r1 = (ushort)(isKp ? REGISTER.RAPTOR_KP_AT_FLASH_RAM_152 : REGISTER.RAPTOR_KI_AT_FLASH_RAM_154);
            ushort r2 = (ushort)(isKp ? REGISTER.RAPTOR_KP_AT_FLASH_RAM_153 : REGISTER.RAPTOR_KI_AT_FLASH_RAM_155);
            byte b1 = (byte)(Module.RegsMap[r1] & 0xFF);
            byte b2 = (byte)(Module.RegsMap[r1] >> 8);
            byte b3 = (byte)(Module.RegsMap[r2] & 0xFF);
            byte b4 = (byte)(Module.RegsMap[r2] >> 8);

            return BitConverter.ToSingle(new byte[] { b1, b2, b3, b4 }, 0).ToString("0." + new string('#', 339));

        }
        /// <summary>
        /// Declining the prompt returns true without writing. Text that does not parse, or lies
        /// outside the float range, shows an error and returns false. Otherwise the float is split
        /// into two words written at 152 for Kp or 154 for Ki.
        /// </summary>
        private bool WriteKpKiValue(bool isKp, string txt)
        {
            string name = isKp ? "Kp" : "Ki";
            if (Interaction.PromptUser("Setting " + name + " is a dangerous operation. Are you sure?", "Are you sure?", MessageBoxImage.Question) != MessageBoxResult.Yes)
                return true;

            double? value = Common.ParseDouble(txt);
            if (!value.HasValue || value < float.MinValue || value > float.MaxValue)
            {
                Interaction.ShowError("Invalid value for " + name + "!");
                return false;
            }
            byte[] bytes = BitConverter.GetBytes(Convert.ToSingle(value.Value));
            ushort r1 = BitConverter.ToUInt16(new byte[] { bytes[0], bytes[1] }, 0);
            ushort r2 = BitConverter.ToUInt16(new byte[] { bytes[2], bytes[3] }, 0);
            if (!Module.WriteRegisters(isKp ? (ushort)REGISTER.RAPTOR_KP_AT_FLASH_RAM_152 : (ushort)REGISTER.RAPTOR_KI_AT_FLASH_RAM_154,
            new ushort[] { r1, r2 })) { Interaction.ShowError("Could not write " + name + "!"); return false; }
            return true;
        }

        #region DISPLAY

        /// <summary>
        /// Called when the admin panel is displayed
        /// </summary>
        public void OnAppear()
        {
            // Refreshes every group from the register map when the panel is shown.
            Update();
        }

        Task pollMotorInfoTask;
        CancellationTokenSource ctsMotorInfoPoll;
        /// <summary>
        /// Serializes starting and stopping the poll so two starts cannot create two tasks.
        /// </summary>
        SemaphoreSlim mutexMotorPoll = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Returns at once if a poll is still running. Otherwise the new task tries
        /// SetMotorInfoFromTelnet up to five times 250 ms apart, then every 5 s until it succeeds
        /// or is cancelled. The cancellable 5 s delay throws on cancel; the empty catch absorbs
        /// this and the loop condition ends the task.
        /// </summary>
        async Task StartMotorInfoPollTaskAsync()
        {
            await mutexMotorPoll.WaitAsync();
            try
            {
                if (pollMotorInfoTask != null && !pollMotorInfoTask.IsCompleted) return;
                ctsMotorInfoPoll = new CancellationTokenSource();
                pollMotorInfoTask = Task.Run(async () =>
                {
                    for (int i = 0; i < 5; i++)
                    {
                        if (ctsMotorInfoPoll.IsCancellationRequested) return;
                        if (SetMotorInfoFromTelnet()) return;
                        await Task.Delay(250);
                    }
                    while (!ctsMotorInfoPoll.IsCancellationRequested)
                    {
                        if (SetMotorInfoFromTelnet()) return;
                        try { await Task.Delay(5000, ctsMotorInfoPoll.Token); } catch { }
                    }
                });
            }
            finally { mutexMotorPoll.Release(); }
        }

        /// <summary>
        /// Cancels and blocks until the task has finished, including any telnet call in progress,
        /// then releases the token source. Without a running poll it does nothing.
        /// </summary>
        public void StopMotorInfoPoll()
        {
            mutexMotorPoll.Wait();
            if (pollMotorInfoTask != null)
            {
                ctsMotorInfoPoll.Cancel();
                pollMotorInfoTask.GetAwaiter().GetResult();
                pollMotorInfoTask = null;
                ctsMotorInfoPoll.Dispose();
                ctsMotorInfoPoll = null;
            }
            mutexMotorPoll.Release();
        }
        private const double minMaxCurrTelnetA = 0.0;
        /// <summary>
        /// Parses "key:number" pairs from the telnet text, such as "Gear:10.0", "diameter:50.0",
        /// "rateRPM:4000" and "peakCur:5.5". Gear, diameter and peakCur need a decimal point to
        /// match. peakCur is applied on its own; a value of 0 or less resets the limit to 7 A. It
        /// returns true only when gear, diameter and RPM all parse, after enabling the
        /// motor-dependent inputs. A conversion exception is logged and returns false.
        /// </summary>
        public bool SetMotorInfoFromTelnet()
        {

            string info;
            if (Module.GetRaptorTelnetInfo(out info) && !info.Contains("No actuator attached"))
            {
                Regex regGear = new Regex(@"Gear:\d+\.\d+");
                Regex regDiameter = new Regex(@"diameter:\d+\.\d+");
                Regex regRPM = new Regex(@"rateRPM:\d+");

                Match matchGear = regGear.Match(info);
                Match matchDiameter = regDiameter.Match(info);
                Match matchRPM = regRPM.Match(info);

                Match matchPeakCur = new Regex(@"peakCur:\d+\.\d+").Match(info);

                if (matchPeakCur.Success)
                {
                    try
                    {
                        // Invariant culture makes the dot the decimal separator whatever the
                        // system locale is.
                        double matchedMaxCurr = Convert.ToDouble(matchPeakCur.Value.Split(':')[1], CultureInfo.InvariantCulture);
                        if (matchedMaxCurr > minMaxCurrTelnetA)
                        {
                            maxCurrLimA = matchedMaxCurr;
                        }
                        else { maxCurrLimA = 7.0; }
                    }
                    catch (Exception ex)
                    {
                        TraceErrors.LogE(String.Format("Convert to double peakCur {0} exc. from {1}. Exception is: {2}",
                            matchPeakCur.Value != null ? matchPeakCur.Value : "N/A", info, ex));
                        return false;
                    }
                }

                // If any of the three is missing, it returns false and the poll tries again.
                if (matchGear.Success && matchDiameter.Success && matchRPM.Success)
                {
                    try
                    {
                        _gearBox = Convert.ToDouble(matchGear.Value.Split(':')[1], CultureInfo.InvariantCulture);
                        _tubeDiam = Convert.ToDouble(matchDiameter.Value.Split(':')[1], CultureInfo.InvariantCulture);
                        _maxRPM = Convert.ToDouble(matchRPM.Value.Split(':')[1], CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        TraceErrors.LogE(String.Format("Convert to double {0} && {1} && {2} exc. from {3}. Exception is: {4}",
                            matchGear.Value != null ? matchGear.Value : "N/A", matchDiameter.Value != null ? matchDiameter.Value : "N/A",
                            matchRPM.Value != null ? matchRPM.Value : "N/A", info, ex));
                        return false;
                    }

                    SetInfoOnMotorState(true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each profile, reads the speed limit through ReadProcessing, which gives its
        /// magnitude and refreshes the direction flags. It converts that value and the raw ramp to
        /// the new unit, clamps them to maxSpeed and maxRamp, and re-applies the sign through
        /// WriteProcessing. Example with r = 25: 400 RPM becomes about 1047 mm/s. Both words go in
        /// one write starting at the speed register, since the ramp register follows it.
        /// </summary>
        private bool WriteConvertedSpeed(string keyMetric)
        {
            foreach (Profile profile in profiles)
            {
                OneRegisterTextBoxProperty speedLim = profile.SpeedLimitProperty;
                OneRegisterTextBoxProperty ramp = profile.RampProperty;

                ushort[] writer = new ushort[2];
                double newSpeedLim = 0, newRamp = 0;
                if (keyMetric == "Units_RPM")
                {
                    newSpeedLim = ConvertMMsToRPM(Convert.ToDouble(
                        speedLim.ReadProcessing(Module.RegsMap[speedLim.IRegister])));
                    newRamp = ConvertMMsToRPM(
                        Module.RegsMap[ramp.IRegister]);
                    writer[0] = speedLim.WriteProcessing(newSpeedLim >= maxSpeed ? (ushort)maxSpeed : (ushort)newSpeedLim);
                    writer[1] = newRamp >= maxRamp ? (ushort)maxRamp : (ushort)newRamp;
                }
                else
                {
                    newSpeedLim = ConvertRPMToMMs(
                        Convert.ToDouble(speedLim.ReadProcessing(Module.RegsMap[speedLim.IRegister])));
                    newRamp = ConvertRPMToMMs(
                        Module.RegsMap[ramp.IRegister]);
                    writer[0] = speedLim.WriteProcessing(newSpeedLim >= maxSpeed ? (ushort)maxSpeed : (ushort)newSpeedLim);
                    writer[1] = newRamp >= maxRamp ? (ushort)maxRamp : (ushort)newRamp;
                }

                // On failure, earlier profiles are already converted. The message lists this
                // profile and all later ones, so a failure at 5 reports "5, 6, 7".
                if (!Module.WriteRegisters(speedLim.IRegister, writer))
                {
                    string errProfiles = "";
                    for (int j = profile.Index; j < profiles.Count; j++)
                    {
                        if (j == profiles.Count - 1)
                            errProfiles += profiles[j].Index;
                        else
                            errProfiles += String.Format("{0}, ", profiles[j].Index);
                    }
                    Interaction.ShowError(string.Format(Application.Current.Resources["Raptor_Could_Not_Write_Conv_Speed"]
                        .ToString(), errProfiles));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Enables or disables the units group, the holding-torque box and every profile. The
        /// profile setter also clears limit warnings. The null checks cover calls made before
        /// CreateProperties has assigned the fields.
        /// </summary>
        private void SetInfoOnMotorState(bool isMtrConnected)
        {
            if (units != null)
                units.IsEnabled = isMtrConnected;

            if (constantHoldingTorque != null)
                constantHoldingTorque.IsEnabled = isMtrConnected;

            foreach (Profile profile in profiles)
            {
                profile.IsEnabled = isMtrConnected;
            }
        }

        /// <summary>
        /// Assigned in CreateProperties; CheckChanged and SetInfoOnMotorState change their enabled
        /// state.
        /// </summary>
        ButtonBaseProperty BtnClrError;
        OneRegisterTextBoxProperty constantHoldingTorque;
        GroupedProperties units;

        /// <summary>
        /// Refreshes each profile grid, then the four groups; needs CreateProperties to have run,
        /// since none of them is null-checked.
        /// </summary>
        public void Update(bool hardUpdate = false)
        {
            foreach (Profile p in profiles) { p.Properties.Update(); }
            ActualValues.Update();
            MtrIndicatorsAndUnits.Update();
            RunOptions.Update();
            Regulators.Update();
        }

        #endregion DISPLAY
    }
}
