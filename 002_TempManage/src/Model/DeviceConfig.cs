/*
 * Holds one logger's settings as plain properties, with the constructor setting sentinels (-1 for
 * most integers and timestamps, -1000 for calibrations, empty strings for text) so code can tell a
 * value the model does not have from a real one. Clone makes a deep copy: the time-zone array and
 * each alarm list, and each AlarmSetting inside them, are copied so a clone can be edited without
 * touching the original.
 */
using System.Collections.Generic;
using System.Linq;

namespace TempManage.Model
{
    /// <summary>
    /// The configuration of one logger, as read from or written to its memory.
    /// Fields a model does not have keep their defaults: -1 (or -1000 for calibrations).
    /// </summary>
    public class DeviceConfig : Device
    {
        /// <summary>
        /// Not set by the constructor, so it stays at int's default of 0 until a reader sets it.
        /// </summary>
        public int TemperatureUnit { get; set; }

        /// <summary>Log interval, seconds.</summary>
        public int Interval { get; set; }

        /// <summary>Start delay, seconds.</summary>
        public int DelayTime { get; set; }

        /// <summary>Time zone: [0] hours, [1] minutes.</summary>
        public int[] Timezone { get; set; }

        /// <summary>
        /// Index 0 holds the first low/high pair and index 1 a second pair; the device writers use
        /// only those two entries. HumidityAlarmList and TemperatureAlarmList1 follow the same
        /// layout.
        /// </summary>
        public List<AlarmSetting> TemperatureAlarmList { get; set; }

        public List<AlarmSetting> HumidityAlarmList { get; set; }

        public List<AlarmSetting> TemperatureAlarmList1 { get; set; }

        public bool IsButtonStop { get; set; }

        public string PDFLanguage { get; set; }

        /// <summary>Device clock, timestamp (ms).</summary>
        public long DeviceDateTime { get; set; }

        /// <summary>Timed start (timestamp, ms); -1 starts by button.</summary>
        public long StartTime { get; set; }

        public int TimeFormat { get; set; }

        public int ChartSet { get; set; }

        public string Description { get; set; }

        public double TemperatureCalibration { get; set; }

        public double HumidityCalibration { get; set; }

        public int LCD { get; set; }

        public int RepeateStart { get; set; }

        public int DST { get; set; }

        public int FileType { get; set; }

        public int PdfTempStop { get; set; }

        public int LogDay { get; set; }

        public string PDFPassword { get; set; }

        public int BuzzerTime { get; set; }

        public int FullCoverage { get; set; }

        /// <summary>
        /// Timezone gets two entries because the writers read both Timezone[0] and Timezone[1].
        /// TemperatureUnit, TimeFormat, ChartSet, DST, FileType and LogDay are not set here and
        /// keep 0.
        /// </summary>
        public DeviceConfig()
        {
            Interval = -1;
            DelayTime = -1;
            Timezone = new int[2];
            TemperatureAlarmList = new List<AlarmSetting>();
            HumidityAlarmList = new List<AlarmSetting>();
            TemperatureAlarmList1 = new List<AlarmSetting>();
            PDFLanguage = "";
            StartTime = -1;
            Description = "";
            TemperatureCalibration = AppGlobal.InvalidateNumber;
            HumidityCalibration = AppGlobal.InvalidateNumber;
            LCD = -1;
            RepeateStart = -1;
            PdfTempStop = -1;
            PDFPassword = "";
            BuzzerTime = -1;
            FullCoverage = -1;
        }

        /// <summary>
        /// Copies only the identity fields of the device; a null device leaves them at their
        /// defaults while the other settings still get the sentinels from this().
        /// </summary>
        public DeviceConfig(Device device) : this()
        {
            if (device != null)
            {
                ID = device.ID;
                DType = device.DType;
                Hardware = device.Hardware;
                FirmwareVersion = device.FirmwareVersion;
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base Device's Clone: a call through a Device-typed
        /// reference runs the base method, not this deep copy.
        /// </summary>
        public new object Clone()
        {
            DeviceConfig config = (DeviceConfig)this.MemberwiseClone();
            // The array is copied so the clone and the original do not share one Timezone array.
            config.Timezone = Timezone == null ? null : (int[])Timezone.Clone();
            config.TemperatureAlarmList = CloneList(TemperatureAlarmList);
            config.HumidityAlarmList = CloneList(HumidityAlarmList);
            config.TemperatureAlarmList1 = CloneList(TemperatureAlarmList1);
            return config;
        }

        private static List<AlarmSetting> CloneList(List<AlarmSetting> list)
        {
            // Each AlarmSetting is copied memberwise into a new list; a null list stays null in
            // the clone.
            return list == null ? null : list.Select(a => (AlarmSetting)a.Clone()).ToList();
        }
    }
}
