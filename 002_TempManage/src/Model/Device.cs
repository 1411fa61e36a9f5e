/*
 * Describes one logger, identified by a serial-number string with a type, hardware label and
 * firmware number. It works out the display name for a logger type and its temperature measuring
 * range. Naming depends on the global AppServer.IsNeutralVersion switch: in neutral mode models
 * are grouped into two generic labels, otherwise each gets its own model name. The range lookup
 * goes by DType alone, and the second unit table is the first one converted to Fahrenheit.
 */
using System;

namespace TempManage.Model
{
    /// <summary>
    /// Model class for logging device information.
    /// </summary>
    public class Device : ICloneable
    {
        /// <summary>
        /// Get or set a serial number.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Get or set a device type.
        /// </summary>
        public DeviceType DType { get; set; }

        /// <summary>
        /// Get or set Hardware type.
        /// </summary>
        public string Hardware { get; set; }

        /// <summary>
        /// Get or set Device firmware version.
        /// </summary>
        public int FirmwareVersion { get; set; }



        /// <summary>
        /// Constructor.
        /// </summary>
        public Device()
        {
            // A new device starts with the serial "00000000", type Unknown, an empty hardware
            // string and firmware 0. Range and name lookups for it fall through to their defaults.
            this.ID = "00000000";
            DType = DeviceType.Unknown;
            Hardware = "";
            FirmwareVersion = 0;
        }

        /// <summary>
        /// In neutral mode, five models that also measure humidity share "Temp&amp;RH Logger" and
        /// every other type, Unknown included, becomes "Temp Logger". In the other mode, a type
        /// whose value is 0 gives an empty string, seven types get the names listed below, and any
        /// other type gives its enum name. For example, TempU07B gives "Temp&amp;RH Logger" in
        /// neutral mode and "TempU07B" otherwise.
        /// </summary>
        public static string GetDeviceTypeName(DeviceType deviceType)
        {
            if (AppServer.IsNeutralVersion)
            {
                switch (deviceType)
                {
                    case DeviceType.TempU03:
                    case DeviceType.TempU08B:
                    case DeviceType.TempU07B:
                    case DeviceType.TempU07TH:
                    case DeviceType.VELTEVEX801_L40:
                        return "Temp&RH Logger";
                    default:
                        return "Temp Logger";
                }
            }
            else
            {
                if (deviceType == 0) { return ""; }
                else if (deviceType == DeviceType.TempU06L80) { return "TempU06"; }
                else if (deviceType == DeviceType.TempU06L60) { return "TempU06 L60"; }
                else if (deviceType == DeviceType.TempU06L100) { return "TempU06 L100"; }
                else if (deviceType == DeviceType.TempU06L200) { return "TempU06 L200"; }
                else if (deviceType == DeviceType.TempU07L100) { return "TempU07 L100"; }
                else if (deviceType == DeviceType.TempU02A_N) { return "TempU02A"; }
                else if (deviceType == DeviceType.VELTEVEX801_L40) { return "VELTEVEX801-L40"; }
                // Fallback for types without their own label: Enum.ToString returns the member
                // name, or the number if the value has no named member.
                return deviceType.ToString();
            }
        }

        /// <summary>
        /// Returns a new two-element array {minimum, maximum} for this device's DType. A unit of 0
        /// selects the Celsius table, and any other number selects the Fahrenheit table. Types not
        /// listed get the default first line: -30 to 60 or -22 to 140. The tables must stay in
        /// step, with each Fahrenheit pair equal to C × 9 / 5 + 32 of its Celsius pair. For
        /// example, -200 becomes -328 and 160 becomes 320.
        /// </summary>
        public double[] GetTemperatureRange(int temperatureUnit)
        {
            if (temperatureUnit == 0)
            {
                double[] range = new double[2] { -30, 60 };
                if (DType == DeviceType.TempU06L60) { range = new double[2] { -60, 160 }; }
                else if (DType == DeviceType.TempU06L80) { range = new double[2] { -80, 80 }; }
                else if (DType == DeviceType.TempU06L100) { range = new double[2] { -100, 80 }; }
                else if (DType == DeviceType.TempU06L200) { range = new double[2] { -200, 80 }; }
                else if (DType == DeviceType.TempU08 || DType == DeviceType.TempU08B) { range = new double[2] { -30, 70 }; }
                else if (DType == DeviceType.TempU07B) { range = new double[2] { -40, 85 }; }
                else if (DType == DeviceType.TempU07L100) { range = new double[2] { -100, 100 }; }
                else if (DType == DeviceType.TempU02 || DType == DeviceType.TempU05) { range = new double[2] { -30, 70 }; }
                else if (DType == DeviceType.TempU03 || DType == DeviceType.TempU04 || DType == DeviceType.TempU07 || DType == DeviceType.TempU07TH) { range = new double[2] { -30, 70 }; }
                else if (DType == DeviceType.TempU09) { range = new double[2] { -30, 70 }; }
                else if (DType == DeviceType.TempU02A_N) { range = new double[2] { -30, 70 }; }
                else if (DType == DeviceType.VELTEVEX801_L40) { range = new double[2] { -30, 70 }; }
                else if (DType == DeviceType.TempU12) { range = new double[2] { -30, 70 }; }
                // A fresh array is built on each call, so callers can change it without affecting
                // later results.
                return range;
            }
            else
            {
                // Fahrenheit counterparts of the Celsius table above, listed in the same order. A
                // new type has to be added to both tables.
                double[] range = new double[2] { -22, 140 };
                if (DType == DeviceType.TempU06L60) { range = new double[2] { -76, 320 }; }
                else if (DType == DeviceType.TempU06L80) { range = new double[2] { -112, 176 }; }
                else if (DType == DeviceType.TempU06L100) { range = new double[2] { -148, 176 }; }
                else if (DType == DeviceType.TempU06L200) { range = new double[2] { -328, 176 }; }
                else if (DType == DeviceType.TempU08 || DType == DeviceType.TempU08B) { range = new double[2] { -22, 158 }; }
                else if (DType == DeviceType.TempU07B) { range = new double[2] { -40, 185 }; }
                else if (DType == DeviceType.TempU07L100) { range = new double[2] { -148, 212 }; }
                else if (DType == DeviceType.TempU02 || DType == DeviceType.TempU05) { range = new double[2] { -22, 158 }; }
                else if (DType == DeviceType.TempU03 || DType == DeviceType.TempU04 || DType == DeviceType.TempU07 || DType == DeviceType.TempU07TH) { range = new double[2] { -22, 158 }; }
                else if (DType == DeviceType.TempU09) { range = new double[2] { -22, 158 }; }
                else if (DType == DeviceType.TempU02A_N) { range = new double[2] { -22, 158 }; }
                else if (DType == DeviceType.VELTEVEX801_L40) { range = new double[2] { -22, 158 }; }
                else if (DType == DeviceType.TempU12) { range = new double[2] { -22, 158 }; }
                return range;
            }
        }

        /// <summary>
        /// True only for VELTEVEX801_L40. That model also has true for TerminalData.Temperature1
        /// readings; every other type returns false.
        /// </summary>
        public bool IsExternalTemperature()
        {
            if (DType == DeviceType.VELTEVEX801_L40)
            {
                return true;
            }
            return false;
        }

        public object Clone()
        {
            // Shallow copy. All four members are values or strings, so changing a property on the
            // copy does not change the original.
            return this.MemberwiseClone();
        }
    }
}
