/*
 * Holds one logged reading: temperature, humidity, a second temperature, an alarm type, a Unix
 * creation time and a delete flag. The value -1000 marks a reading as absent, both in the
 * constructor defaults and in the Humidity getter. Clone gives a field-by-field copy, so a reading
 * can be changed without touching the original.
 */
using System;

namespace TempManage.Model
{
    /// <summary>
    /// Model class for terminal data.
    /// </summary>
    public class TerminalData : ICloneable
    {
        /// <summary>
        /// Raw humidity exactly as assigned. The setter never validates it; only the getter filters
        /// it.
        /// </summary>
        private double _Humidity;

        /// <summary>
        /// Get or set ID.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Get or set a temperature.
        /// </summary>
        public double Temperature { get; set; }
        /// <summary>
        /// Get or set a humidity.
        /// </summary>
        public double Humidity 
        { 
            // Returns the stored humidity only when it lies within 0 to 100 inclusive, and -1000
            // otherwise. For example, 100.0 and 0 come back unchanged, while 100.5 or -0.1 come
            // back as -1000. Callers therefore never see an out-of-range humidity, only the absent
            // marker.
            get 
            {
                if(_Humidity < 0 || _Humidity > 100.0)
                {
                    return AppGlobal.InvalidateNumber;
                }
                return _Humidity; 
            }
            set 
            { 
                _Humidity = value; 
            } 
        }
        /// <summary>
        /// Get or set a enternal temperature.
        /// </summary>
        public double Temperature1 { get; set; }

        /// <summary>
        /// Get or set a alarm type - DataType Enum.
        /// </summary>
        public DataType DataTypeID { get; set; }
        /// <summary>
        /// Get or set a create time - UNIX timestamp.
        /// </summary>
        public long CreateTime { get; set; }
        /// <summary>
        /// Get or set delete flag. 0 : undeleted, 1 : deleted.
        /// </summary>
        public int IsDelete { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TerminalData()
        {
            this.ID = 0;
            // Sets -1000 on all three measurement fields so that a new reading starts as "no
            // value". This matches the marker that the Humidity getter returns for out-of-range
            // input.
            this.Temperature = AppGlobal.InvalidateNumber;
            this.Humidity = AppGlobal.InvalidateNumber;
            this.Temperature1 = AppGlobal.InvalidateNumber;
            this.DataTypeID = DataType.Normal;
            this.CreateTime = 0;
            this.IsDelete = 0;
        }

        /// <summary>
        /// This function create a clone object of TerminalData.
        /// </summary>
        /// <returns>A clone object of TerminalData</returns>
        public object Clone()
        {
            // MemberwiseClone copies every field, and all of them are numbers or the DataTypeID
            // value. The copy therefore holds its own values.
            return this.MemberwiseClone();
        }
    }
}
