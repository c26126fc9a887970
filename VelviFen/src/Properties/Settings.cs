/*
 * Holds the program's user-scoped settings in one ApplicationSettingsBase subclass. Each property
 * reads and writes the base indexer under its own name. On first access the base class loads
 * stored values from the settings provider; a setting with nothing stored gets the string in its
 * DefaultSettingValue, converted to the property's type. Callers share the one instance behind
 * Default, and Save first assigns every property to itself so that the provider writes each value
 * explicitly. Many numeric-looking settings are typed string, so whoever reads them must parse
 * them, and nothing here checks ranges.
 */
using System.Configuration;

namespace VelviFen.Properties
{
    /// <summary>
    /// The program's user settings, read and written through Settings.Default.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this same instance as synchronized and returns it, which is why the
        /// cast back to Settings holds; after that the base indexer locks on each get and set. The
        /// static initializer runs once, before Default is first read.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every caller gets this one instance, so a value set anywhere is seen everywhere and is
        /// persisted by whichever Save runs next.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Mono writes a setting that still holds its default as an empty value, which then reads
        /// back as "", so each one is assigned before the save.
        /// </summary>
        public override void Save()
        {
            // The base class builds Properties by reflection from the attributed properties below,
            // so a newly added setting is covered by this loop with no further code.
            foreach (SettingsProperty property in Properties)
            {
                // Reading through the indexer gives the current value, or the converted default
                // when nothing was stored. Writing that value back marks it as set, so base.Save
                // passes it to the provider. Each assignment also raises SettingChanging and
                // PropertyChanged, and a SettingChanging handler that cancels leaves that value
                // unmarked.
                this[property.Name] = this[property.Name];
            }
            // Must run after the loop, so that the values the provider writes are the reassigned
            // ones.
            base.Save();
        }

        /// <summary>
        /// Empty by default. The key string in the getter and the setter must match the property
        /// name exactly, here and in every setting below, or the base indexer throws
        /// SettingsPropertyNotFoundException.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string errorlogpath
        {
            get { return (string)this["errorlogpath"]; }
            set { this["errorlogpath"] = value; }
        }

        /// <summary>
        /// One of three bool settings whose default is True, along with DisplayInCelsius and
        /// LCDEnabled. Every other bool here defaults to False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool loggingerrors
        {
            // The cast unboxes the stored object, so a value of any other type throws
            // InvalidCastException instead of converting.
            get { return (bool)this["loggingerrors"]; }
            set { this["loggingerrors"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool templogging
        {
            get { return (bool)this["templogging"]; }
            set { this["templogging"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool positionlogging
        {
            get { return (bool)this["positionlogging"]; }
            set { this["positionlogging"] = value; }
        }

        /// <summary>
        /// When nothing is stored, Point's type converter parses the default "0, 0" into Point(0,
        /// 0).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public System.Drawing.Point FormLocation
        {
            get { return (System.Drawing.Point)this["FormLocation"]; }
            set { this["FormLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ComPortString
        {
            get { return (string)this["ComPortString"]; }
            set { this["ComPortString"] = value; }
        }

        /// <summary>
        /// An int with a default of 9600. Nothing here limits it to particular values.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("9600")]
        public int ComPortSpeed
        {
            get { return (int)this["ComPortSpeed"]; }
            set { this["ComPortSpeed"] = value; }
        }

        /// <summary>
        /// An int defaulting to 1, with no range check in this class.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int SteppingMode
        {
            get { return (int)this["SteppingMode"]; }
            set { this["SteppingMode"] = value; }
        }

        /// <summary>
        /// An int defaulting to 2, with no range check in this class.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int MotorSpeed
        {
            get { return (int)this["MotorSpeed"]; }
            set { this["MotorSpeed"] = value; }
        }

        /// <summary>
        /// Held as text. The default "0.0" uses a period as its decimal mark, so the number it
        /// yields depends on how the reader parses it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0.0")]
        public string TempOffset
        {
            get { return (string)this["TempOffset"]; }
            set { this["TempOffset"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TempCEnabled
        {
            get { return (bool)this["TempCEnabled"]; }
            set { this["TempCEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TempCompRecording
        {
            get { return (bool)this["TempCompRecording"]; }
            set { this["TempCompRecording"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TempReFocusNow
        {
            get { return (bool)this["TempReFocusNow"]; }
            set { this["TempReFocusNow"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TimerTempRefreshEnable
        {
            get { return (bool)this["TimerTempRefreshEnable"]; }
            set { this["TimerTempRefreshEnable"] = value; }
        }

        /// <summary>
        /// Paired with TimerTempRefreshEnable and defaulting to 15000. The flag and the rate are
        /// separate settings, so the rate is kept while the flag is False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("15000")]
        public int TimerTempRefreshRate
        {
            get { return (int)this["TimerTempRefreshRate"]; }
            set { this["TimerTempRefreshRate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TimerPositionRefreshEnable
        {
            get { return (bool)this["TimerPositionRefreshEnable"]; }
            set { this["TimerPositionRefreshEnable"] = value; }
        }

        /// <summary>
        /// Paired with TimerPositionRefreshEnable in the same way, with a default of 1000.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public int TimerPositionRefreshRate
        {
            get { return (int)this["TimerPositionRefreshRate"]; }
            set { this["TimerPositionRefreshRate"] = value; }
        }

        /// <summary>
        /// A long defaulting to 1024, so a stored value beyond int's range still round-trips.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1024")]
        public long MaxLowerLimit
        {
            get { return (long)this["MaxLowerLimit"]; }
            set { this["MaxLowerLimit"] = value; }
        }

        /// <summary>
        /// Text defaulting to "5"; whoever reads it must convert it to a number.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public string StatusMsgClearDelay
        {
            get { return (string)this["StatusMsgClearDelay"]; }
            set { this["StatusMsgClearDelay"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ControllerIsAMicro
        {
            get { return (bool)this["ControllerIsAMicro"]; }
            set { this["ControllerIsAMicro"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ConfirmDialogSetPosSetMaxPos
        {
            get { return (bool)this["ConfirmDialogSetPosSetMaxPos"]; }
            set { this["ConfirmDialogSetPosSetMaxPos"] = value; }
        }

        /// <summary>
        /// Text defaulting to "5", like StatusMsgClearDelay.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public string ReadTimeOutWait
        {
            get { return (string)this["ReadTimeOutWait"]; }
            set { this["ReadTimeOutWait"] = value; }
        }

        /// <summary>
        /// Text defaulting to "2".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public string DelayOnConnect
        {
            get { return (string)this["DelayOnConnect"]; }
            set { this["DelayOnConnect"] = value; }
        }

        /// <summary>
        /// The eight preset positions are strings whose defaults run from 1000 to 8000 in steps of
        /// 1000. Each one pairs with a PresetNLabel defaulting to "Preset N", and nothing in this
        /// class ties a position to its label.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public string PresetPosition1
        {
            get { return (string)this["PresetPosition1"]; }
            set { this["PresetPosition1"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2000")]
        public string PresetPosition2
        {
            get { return (string)this["PresetPosition2"]; }
            set { this["PresetPosition2"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3000")]
        public string PresetPosition3
        {
            get { return (string)this["PresetPosition3"]; }
            set { this["PresetPosition3"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("4000")]
        public string PresetPosition4
        {
            get { return (string)this["PresetPosition4"]; }
            set { this["PresetPosition4"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5000")]
        public string PresetPosition5
        {
            get { return (string)this["PresetPosition5"]; }
            set { this["PresetPosition5"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("6000")]
        public string PresetPosition6
        {
            get { return (string)this["PresetPosition6"]; }
            set { this["PresetPosition6"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("7000")]
        public string PresetPosition7
        {
            get { return (string)this["PresetPosition7"]; }
            set { this["PresetPosition7"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8000")]
        public string PresetPosition8
        {
            get { return (string)this["PresetPosition8"]; }
            set { this["PresetPosition8"] = value; }
        }

        /// <summary>
        /// The label for PresetPosition1, stored as a separate setting.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Preset 1")]
        public string Preset1Label
        {
            get { return (string)this["Preset1Label"]; }
            set { this["Preset1Label"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Preset 2")]
        public string Preset2Label
        {
            get { return (string)this["Preset2Label"]; }
            set { this["Preset2Label"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Preset 3")]
        public string Preset3Label
        {
            get { return (string)this["Preset3Label"]; }
            set { this["Preset3Label"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Preset 4")]
        public string Preset4Label
        {
            get { return (string)this["Preset4Label"]; }
            set { this["Preset4Label"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Preset 5")]
        public string Preset5Label
        {
            get { return (string)this["Preset5Label"]; }
            set { this["Preset5Label"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Preset 6")]
        public string Preset6Label
        {
            get { return (string)this["Preset6Label"]; }
            set { this["Preset6Label"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Preset 7")]
        public string Preset7Label
        {
            get { return (string)this["Preset7Label"]; }
            set { this["Preset7Label"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Preset 8")]
        public string Preset8Label
        {
            get { return (string)this["Preset8Label"]; }
            set { this["Preset8Label"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ReverseDirSetting
        {
            get { return (bool)this["ReverseDirSetting"]; }
            set { this["ReverseDirSetting"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CoilPower
        {
            get { return (bool)this["CoilPower"]; }
            set { this["CoilPower"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseTFTDisplay
        {
            get { return (bool)this["UseTFTDisplay"]; }
            set { this["UseTFTDisplay"] = value; }
        }

        /// <summary>
        /// Text defaulting to "5000", separate from the long and int settings around it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5000")]
        public string FocuserPosition
        {
            get { return (string)this["FocuserPosition"]; }
            set { this["FocuserPosition"] = value; }
        }

        /// <summary>
        /// A long defaulting to 1000.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public long DelayTempCalls
        {
            get { return (long)this["DelayTempCalls"]; }
            set { this["DelayTempCalls"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayInCelsius
        {
            get { return (bool)this["DisplayInCelsius"]; }
            set { this["DisplayInCelsius"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CheckChangeInSteppingMode
        {
            get { return (bool)this["CheckChangeInSteppingMode"]; }
            set { this["CheckChangeInSteppingMode"] = value; }
        }

        /// <summary>
        /// A bool that pairs with the StepSize text below. Both are stored on their own, so
        /// StepSize keeps its value while this flag is False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableStepSize
        {
            get { return (bool)this["EnableStepSize"]; }
            set { this["EnableStepSize"] = value; }
        }

        /// <summary>
        /// Text defaulting to "0".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public string StepSize
        {
            get { return (string)this["StepSize"]; }
            set { this["StepSize"] = value; }
        }

        /// <summary>
        /// Text defaulting to "20".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("20")]
        public string TempCStepsPerDegree
        {
            get { return (string)this["TempCStepsPerDegree"]; }
            set { this["TempCStepsPerDegree"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool StepSizeUpdateOnConnect
        {
            get { return (bool)this["StepSizeUpdateOnConnect"]; }
            set { this["StepSizeUpdateOnConnect"] = value; }
        }

        /// <summary>
        /// A long defaulting to 1000000. MaxLowerLimit is also a long, but MaxFocuserPosition below
        /// is text, so comparing them needs a parse.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000000")]
        public long MaxFLimit
        {
            get { return (long)this["MaxFLimit"]; }
            set { this["MaxFLimit"] = value; }
        }

        /// <summary>
        /// Text defaulting to "10000".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10000")]
        public string MaxFocuserPosition
        {
            get { return (string)this["MaxFocuserPosition"]; }
            set { this["MaxFocuserPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool LCDEnabled
        {
            get { return (bool)this["LCDEnabled"]; }
            set { this["LCDEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UpdatePosOnControllerWhenMoving
        {
            get { return (bool)this["UpdatePosOnControllerWhenMoving"]; }
            set { this["UpdatePosOnControllerWhenMoving"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ResetSerialPort
        {
            get { return (bool)this["ResetSerialPort"]; }
            set { this["ResetSerialPort"] = value; }
        }

        /// <summary>
        /// An int defaulting to 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DelayAfterMove
        {
            get { return (int)this["DelayAfterMove"]; }
            set { this["DelayAfterMove"] = value; }
        }

        /// <summary>
        /// The backlash settings are four separate values: this flag, BacklashEnabledOut, and the
        /// two step counts below, which are text defaulting to "10". A step count stays stored
        /// while its flag is False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BacklashEnabledIn
        {
            get { return (bool)this["BacklashEnabledIn"]; }
            set { this["BacklashEnabledIn"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BacklashEnabledOut
        {
            get { return (bool)this["BacklashEnabledOut"]; }
            set { this["BacklashEnabledOut"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public string BacklashStepsIn
        {
            get { return (string)this["BacklashStepsIn"]; }
            set { this["BacklashStepsIn"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public string BacklashStepsOut
        {
            get { return (string)this["BacklashStepsOut"]; }
            set { this["BacklashStepsOut"] = value; }
        }

        /// <summary>
        /// The last setting. Like every bool here apart from the three noted above, it defaults to
        /// False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BacklashSendOnConnect
        {
            get { return (bool)this["BacklashSendOnConnect"]; }
            set { this["BacklashSendOnConnect"] = value; }
        }
    }
}
