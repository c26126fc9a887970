/*
 * Holds the driver's user-scoped settings in one synchronized instance reached through Default.
 * Each property reads and writes the base class indexer under a key equal to its own name. When
 * nothing is stored yet, the string in DefaultSettingValue is converted to the property's type.
 * Save first writes every setting back onto itself and then calls the base save.
 */
using System.Configuration;

namespace ASCOM.GeminiFocuserPro.Properties
{
    /// <summary>
    /// The driver's user settings, kept by the setup dialog and used when connecting.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so that access from more than one thread goes
        /// through a lock. The cast is needed because Synchronized returns the base type.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every caller gets this same instance, so a value set by one part of the driver is seen
        /// by all the others and is written by the next Save.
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
            foreach (SettingsProperty property in Properties)
            {
                this[property.Name] = this[property.Name];
            }
            // The base save runs only after the loop, so it writes the values that were just
            // reassigned.
            base.Save();
        }

        /// <summary>
        /// The indexer key must match the property name exactly. ApplicationSettingsBase finds the
        /// setting by that name, so renaming only the property or only the string fails at run
        /// time.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("/dev/ttyUSB0")]
        public string MyComPort
        {
            get { return (string)this["MyComPort"]; }
            set { this["MyComPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("9600")]
        public int ComPortSpeed
        {
            // The unboxing cast needs the stored object to be an int. The settings provider
            // converts the default text "9600" to 9600 before this cast sees it.
            get { return (int)this["ComPortSpeed"]; }
            set { this["ComPortSpeed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public System.Drawing.Point FormLocation
        {
            // Point's type converter turns the default "0, 0" into the screen origin, x 0 and y 0.
            get { return (System.Drawing.Point)this["FormLocation"]; }
            set { this["FormLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10000")]
        public int MaxStep
        {
            get { return (int)this["MaxStep"]; }
            set { this["MaxStep"] = value; }
        }

        /// <summary>
        /// The default position of 5000 is half of the MaxStep default of 10000, so a fresh setup
        /// starts mid-range.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5000")]
        public int FocuserPosition
        {
            get { return (int)this["FocuserPosition"]; }
            set { this["FocuserPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int DelayOnConnect
        {
            get { return (int)this["DelayOnConnect"]; }
            set { this["DelayOnConnect"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int SerialPortReadTimeout
        {
            get { return (int)this["SerialPortReadTimeout"]; }
            set { this["SerialPortReadTimeout"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DelayAfterMove
        {
            get { return (int)this["DelayAfterMove"]; }
            set { this["DelayAfterMove"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int BacklashStepsIn
        {
            // Both backlash step counts start at 0, meaning no compensation steps until the user
            // enters a value.
            get { return (int)this["BacklashStepsIn"]; }
            set { this["BacklashStepsIn"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int BacklashStepsOut
        {
            get { return (int)this["BacklashStepsOut"]; }
            set { this["BacklashStepsOut"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("20")]
        public int TempCompSteps
        {
            get { return (int)this["TempCompSteps"]; }
            set { this["TempCompSteps"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double StepSize
        {
            // StepSize is the only double here. Its default "0" converts to 0.0.
            get { return (double)this["StepSize"]; }
            set { this["StepSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int MotorSpeedSetting
        {
            get { return (int)this["MotorSpeedSetting"]; }
            set { this["MotorSpeedSetting"] = value; }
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
        public bool Reversed
        {
            get { return (bool)this["Reversed"]; }
            set { this["Reversed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UpdateOnConnectMSPos
        {
            get { return (bool)this["UpdateOnConnectMSPos"]; }
            set { this["UpdateOnConnectMSPos"] = value; }
        }

        /// <summary>
        /// This is the only one of the three on-connect flags that defaults to True.
        /// UpdateOnConnectMSPos and BacklashSendOnConnect both start False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpdateMotorSpeedOnConnect
        {
            get { return (bool)this["UpdateMotorSpeedOnConnect"]; }
            set { this["UpdateMotorSpeedOnConnect"] = value; }
        }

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
        [DefaultSettingValue("False")]
        public bool BacklashSendOnConnect
        {
            get { return (bool)this["BacklashSendOnConnect"]; }
            set { this["BacklashSendOnConnect"] = value; }
        }
    }
}
