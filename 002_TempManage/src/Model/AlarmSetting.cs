using System;

namespace TempManage.Model
{
    /// <summary>
    /// One pair of low/high alarm limits of a channel, with their alarm type and delay (seconds).
    /// </summary>
    public class AlarmSetting : ICloneable
    {
        public bool L_Enable { get; set; }

        public double L { get; set; }

        public bool H_Enable { get; set; }

        public double H { get; set; }

        public int L_AlarmType { get; set; }

        public long L_DelayTime { get; set; }

        public int H_AlarmType { get; set; }

        public long H_DelayTime { get; set; }

        public AlarmSetting()
        {
            L = AppGlobal.InvalidateNumber;
            H = AppGlobal.InvalidateNumber;
        }

        public AlarmSetting(bool lEnable, double l, bool hEnable, double h, int lType, long lDelay, int hType, long hDelay)
        {
            L_Enable = lEnable;
            L = l;
            H_Enable = hEnable;
            H = h;
            L_AlarmType = lType;
            L_DelayTime = lDelay;
            H_AlarmType = hType;
            H_DelayTime = hDelay;
        }

        /// <summary>
        /// True when both hold the same enables and, for each enabled limit, the same value, type and delay.
        /// </summary>
        public bool IsSame(AlarmSetting other)
        {
            if (other == null || L_Enable != other.L_Enable || H_Enable != other.H_Enable)
            {
                return false;
            }
            if (L_Enable && (L != other.L || L_AlarmType != other.L_AlarmType || L_DelayTime != other.L_DelayTime))
            {
                return false;
            }
            if (H_Enable && (H != other.H || H_AlarmType != other.H_AlarmType || H_DelayTime != other.H_DelayTime))
            {
                return false;
            }
            return true;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
