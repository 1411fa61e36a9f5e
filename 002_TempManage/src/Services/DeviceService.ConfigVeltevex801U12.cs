/*
 * Writes and reads the configuration block of two USB temperature logger models by packing a
 * DeviceConfig into a fixed-offset byte buffer and unpacking it again. Both writers do a
 * read-modify-write: they read the current block from the device, overwrite the fields they
 * manage, write the whole block back to the same address, and then call GetDeviceConfig to read it
 * back and compare it with the request field by field. Multi-byte numbers are stored low byte
 * first, temperatures are stored as tenths in a signed 16-bit value, and each alarm uses a 16-byte
 * slot. The U12 reader refreshes the shared _DeviceConfig cache that the verification steps depend
 * on. Any exception is logged and turned into false or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using TZONE.USBLibrary;
using TempManage.Model;
using TempManage.Utils;
using System.Timers;

namespace TempManage.Services
{
  public partial class DeviceService : IDisposable
  {
    /// <summary>
    /// Returns true only if the device is a VELTEVEX801_L40, the read, the write and the read-back
    /// comparison all succeed; any failure or exception yields false.
    /// </summary>
    private bool SetDeviceConfig_VELTEVEX801(DeviceConfig config)
    {
      // A missing device or a different model is refused before any USB traffic happens.
      if (_Device == null || _Device.DType != Model.DeviceType.VELTEVEX801_L40)
      {
        return false;
      }
      try
      {
        // The whole 336-byte block is read first so that any bytes this method does not assign
        // keep the values already stored on the device; if the read fails, nothing is written.
        byte[] bytes = new byte[336];
        if (!TZONE.USBLibrary.USBManager.GetInstance().Read(0xEC, 0x80000, ref bytes))
          return false;
        //保留原状   
        bytes[0] = 0x5a;
        bytes[1] = 0xa5;
        bytes[2] = 1;
        // Byte 3 is 1 only for Fahrenheit; every other unit value writes 0.
        bytes[3] = 0;
        //单位C/F
        if (config.TemperatureUnit == (int)Model.TemperatureUnit.Fahrenheit)
        {
          bytes[3] = (1);
        }

        // Byte 5 is 1 when IsButtonStop is set and 0 otherwise.
        bytes[5] = 0;
        //按键只能在记录开启状态下使用
        if (config.IsButtonStop)
        {
          bytes[5] = (1);
        }

        //循环启动
        bytes[6] = 1;
        // The mapping is inverted: RepeateStart 1 writes 0, and any other value, including 0,
        // writes 1.
        if (config.RepeateStart == 1)
        {
          bytes[6] = (0);
        }
        else
        {
          bytes[6] = (1);
        }
        //时间间隔
        byte[] interval = BitConverter.GetBytes(Convert.ToUInt32(config.Interval));
        // Bytes 8 to 11 hold the interval as an unsigned 32-bit value in the order BitConverter
        // produces; a negative interval makes Convert.ToUInt32 throw, which the catch turns into
        // false.
        bytes[8] = interval[0];
        bytes[9] = interval[1];
        bytes[10] = interval[2];
        bytes[11] = interval[3];

        //启动延时
        ushort delay = Convert.ToUInt16(config.DelayTime / 60);
        // The delay is stored in whole minutes as a 16-bit value, so a DelayTime that is not a
        // multiple of 60 (for example 150) cannot come back unchanged and the DelayTime check
        // after the write then fails.
        bytes[12] = (byte)(delay);
        bytes[13] = (byte)(delay >> 8);

        //时区
        int i = config.Timezone[0];
        // Negative hour offsets are stored as two's complement in one byte: -5 gives 256 - 5 =
        // 251. Zero takes the else branch, and (byte)256 wraps to 0.
        if (i > 0)
        {
          bytes[20] = (byte)i;
        }
        else
        {
          bytes[20] = (byte)(256 + i);
        }

        // Byte 21 holds the extra minutes of the time zone offset.
        bytes[21] = (byte)config.Timezone[1];

        //时间格式
        bytes[23] = 0;
        // TimeFormat 1 is stored as 0x1A, 2 as 1 and any other value as 0; the U12 reader applies
        // the reverse mapping.
        if (config.TimeFormat == 1)
        {
          bytes[23] = 0x1A;
        }
        else if (config.TimeFormat == 2)
        {
          bytes[23] = 1;
        }

        //设备时间
        bytes[24] = 0;
        // The six clock bytes are cleared first so that a DeviceDateTime of zero or less leaves
        // the device time field all zero.
        bytes[25] = 0;
        bytes[26] = 0;
        bytes[27] = 0;
        bytes[28] = 0;
        bytes[29] = 0;
        //设备时间为正确时间
        if (config.DeviceDateTime > 0)
        {
          DateTime dt = DateTimeUtil.GetDateTime(config.DeviceDateTime);
          // The year is stored as an offset from 1980 in one byte, so 2024 becomes 44; seconds are
          // truncated, since DateTime fields are whole numbers.
          bytes[24] = (byte)(dt.Year - 1980);
          bytes[25] = (byte)(dt.Month);
          bytes[26] = (byte)(dt.Day);
          bytes[27] = (byte)(dt.Hour);
          bytes[28] = (byte)(dt.Minute);
          bytes[29] = (byte)(dt.Second);
        }

        //报表格式
        bytes[37] = 0;
        // FileType 1 and 2 are stored as themselves; any other value becomes 0.
        if (config.FileType == 1)
        {
          bytes[37] = 1;
        }
        else if (config.FileType == 2)
        {
          bytes[37] = 2;
        }

        bytes[39] = 0;
        // Byte 39 is 1 only when PdfTempStop is exactly 1.
        if (config.PdfTempStop == 1)
        {
          bytes[39] = 1;
        }

        //温度低报警
        int alarmpos = 64;
        // Each alarm slot is 16 bytes: the low alarm in the first eight and the high alarm in the
        // next eight. Only the first six bytes of each half are zeroed here; the remaining two
        // keep what was read unless the alarm is enabled.
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos + j] = 0;
        }
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos + 8 + j] = 0;
        }

        //温度高报警
        int alarmpos1 = 80;
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos1 + j] = 0;
        }
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos1 + 8 + j] = 0;
        }

        // Entry 0 of TemperatureAlarmList goes to the slot at 64 and entry 1 to the slot at 80;
        // within each entry the L fields fill the first half and the H fields the second.
        if (config.TemperatureAlarmList != null)
        {
          if (config.TemperatureAlarmList.Count > 0)
          {
            AlarmSetting TemperatureAlarm = config.TemperatureAlarmList[0];
            if (TemperatureAlarm.L_Enable)
            {
              // The first byte of a half is 0x1A when enabled, which the reader tests for; the
              // next byte is 0x1A only when the alarm type is 1.
              bytes[alarmpos] = 0x1A;
              bytes[alarmpos + 1] = (TemperatureAlarm.L_AlarmType == 1 ? (byte)0x1A : (byte)0);
              // The threshold is stored in tenths and rounded to nearest: 25.3 becomes 253, -20.5
              // becomes -205, written as 0x33 then 0xFF. Values beyond the Int16 range make
              // Convert.ToInt16 throw, which is caught.
              short lValue = Convert.ToInt16(TemperatureAlarm.L * 10);
              bytes[alarmpos + 2] = (byte)(lValue);
              bytes[alarmpos + 3] = (byte)(lValue >> 8);
              // The delay is cast to int, dropping any fraction, and written as four bytes, low
              // byte first.
              int lTime = (int)TemperatureAlarm.L_DelayTime;
              bytes[alarmpos + 4] = (byte)lTime;
              bytes[alarmpos + 5] = (byte)(lTime >> 8);
              bytes[alarmpos + 6] = (byte)(lTime >> 16);
              bytes[alarmpos + 7] = (byte)(lTime >> 24);
            }

            if (TemperatureAlarm.H_Enable)
            {
              bytes[alarmpos + 8] = 0x1A;
              bytes[alarmpos + 9] = (TemperatureAlarm.H_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short hValue = Convert.ToInt16(TemperatureAlarm.H * 10);
              bytes[alarmpos + 10] = (byte)(hValue);
              bytes[alarmpos + 11] = (byte)(hValue >> 8);
              int hTime = (int)TemperatureAlarm.H_DelayTime;
              bytes[alarmpos + 12] = (byte)hTime;
              bytes[alarmpos + 13] = (byte)(hTime >> 8);
              bytes[alarmpos + 14] = (byte)(hTime >> 16);
              bytes[alarmpos + 15] = (byte)(hTime >> 24);
            }
          }

          // A list with more than two entries is accepted, but only the first two are written.
          if (config.TemperatureAlarmList.Count > 1)
          {
            AlarmSetting TemperatureAlarm = config.TemperatureAlarmList[1];
            if (TemperatureAlarm.L_Enable)
            {
              bytes[alarmpos1] = 0x1A;
              bytes[alarmpos1 + 1] = (TemperatureAlarm.L_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short lValue = Convert.ToInt16(TemperatureAlarm.L * 10);
              bytes[alarmpos1 + 2] = (byte)(lValue);
              bytes[alarmpos1 + 3] = (byte)(lValue >> 8);
              int lTime = (int)TemperatureAlarm.L_DelayTime;
              bytes[alarmpos1 + 4] = (byte)lTime;
              bytes[alarmpos1 + 5] = (byte)(lTime >> 8);
              bytes[alarmpos1 + 6] = (byte)(lTime >> 16);
              bytes[alarmpos1 + 7] = (byte)(lTime >> 24);
            }

            if (TemperatureAlarm.H_Enable)
            {
              bytes[alarmpos1 + 8] = 0x1A;
              bytes[alarmpos1 + 9] = (TemperatureAlarm.H_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short hValue = Convert.ToInt16(TemperatureAlarm.H * 10);
              bytes[alarmpos1 + 10] = (byte)(hValue);
              bytes[alarmpos1 + 11] = (byte)(hValue >> 8);
              int hTime = (int)TemperatureAlarm.H_DelayTime;
              bytes[alarmpos1 + 12] = (byte)hTime;
              bytes[alarmpos1 + 13] = (byte)(hTime >> 8);
              bytes[alarmpos1 + 14] = (byte)(hTime >> 16);
              bytes[alarmpos1 + 15] = (byte)(hTime >> 24);
            }
          }
        }


        //保存记录天数
        bytes[96] = 0;
        bytes[97] = 0;
        // LogDay is written only when positive, as a signed 16-bit value; anything above 32767
        // throws and ends in false.
        if (config.LogDay > 0)
        {
          short logday = Convert.ToInt16(config.LogDay);
          bytes[96] = (byte)(logday);
          bytes[97] = (byte)(logday >> 8);
        }

        //PDF密码
        for (int i1 = 0; i1 < 6; i1++)
        {
          bytes[98 + i1] = 0;
        }
        // The password is copied only when it is exactly six characters. ASCII encoding replaces
        // non-ASCII characters with '?', so the six bytes always fill the field. Any other length
        // leaves the zeros written just above.
        if (!string.IsNullOrWhiteSpace(config.PDFPassword) && config.PDFPassword.Length == 6)
        {
          byte[] pass_bytes = System.Text.Encoding.ASCII.GetBytes(config.PDFPassword);
          for (int i1 = 0; i1 < 6; i1++)
          {
            if (i1 < pass_bytes.Length)
            {
              bytes[98 + i1] = pass_bytes[i1];
            }
            else
            {
              bytes[98 + i1] = 0;
            }
          }
        }

        //蜂鸣器时间
        ushort bt = Convert.ToUInt16(config.BuzzerTime);
        // Bytes 115 and 116 hold the buzzer time as an unsigned 16-bit value; a negative or
        // oversized value throws and ends in false.
        bytes[115] = (byte)(bt);
        bytes[116] = (byte)(bt >> 8);


        byte[] b_des = null;
        // For zh-CN the description is encoded with the system default code page, and for every
        // other language with ASCII.
        if (config.PDFLanguage == "zh-CN")
        {
          b_des = System.Text.Encoding.Default.GetBytes(config.Description);
        }
        else
        {
          b_des = System.Text.Encoding.ASCII.GetBytes(config.Description);
        }

        if (b_des != null)
        {
          // The description field is 120 bytes from offset 128. Longer text is cut at 120 bytes,
          // and shorter text is zero padded. A description of exactly 120 bytes has no terminator
          // inside the field.
          for (int i1 = 0; i1 < (120); i1++)
          {
            if (i1 < b_des.Length)
            {
              bytes[128 + i1] = b_des[i1];
            }
            else
            {
              bytes[128 + i1] = 0;
            }
          }
        }
        //湿度低报警
        int alarmpos2 = 272;
        // Humidity slots use the same 16-byte layout but clear all eight bytes of each half.
        for (int j = 0; j < 8; j++)
        {
          bytes[alarmpos2 + j] = 0;
        }
        for (int j = 0; j < 8; j++)
        {
          bytes[alarmpos2 + 8 + j] = 0;
        }

        //湿度高报警
        int alarmpos3 = 288;
        for (int j = 0; j < 8; j++)
        {
          bytes[alarmpos3 + j] = 0;
        }
        for (int j = 0; j < 8; j++)
        {
          bytes[alarmpos3 + 8 + j] = 0;
        }

        // Entry 0 of HumidityAlarmList fills the slot at 272 and entry 1 the slot at 288, with the
        // same value-times-ten and delay encoding as temperature.
        if (config.HumidityAlarmList != null)
        {
          if (config.HumidityAlarmList.Count > 0)
          {
            AlarmSetting HumidityAlarm = config.HumidityAlarmList[0];
            if (HumidityAlarm.L_Enable)
            {
              bytes[alarmpos2] = 0x1A;
              bytes[alarmpos2 + 1] = (HumidityAlarm.L_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short lValue = Convert.ToInt16(HumidityAlarm.L * 10);
              bytes[alarmpos2 + 2] = (byte)(lValue);
              bytes[alarmpos2 + 3] = (byte)(lValue >> 8);
              int lTime = (int)HumidityAlarm.L_DelayTime;
              bytes[alarmpos2 + 4] = (byte)lTime;
              bytes[alarmpos2 + 5] = (byte)(lTime >> 8);
              bytes[alarmpos2 + 6] = (byte)(lTime >> 16);
              bytes[alarmpos2 + 7] = (byte)(lTime >> 24);
            }

            if (HumidityAlarm.H_Enable)
            {
              bytes[alarmpos2 + 8] = 0x1A;
              bytes[alarmpos2 + 9] = (HumidityAlarm.H_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short hValue = Convert.ToInt16(HumidityAlarm.H * 10);
              bytes[alarmpos2 + 10] = (byte)(hValue);
              bytes[alarmpos2 + 11] = (byte)(hValue >> 8);
              int hTime = (int)HumidityAlarm.H_DelayTime;
              bytes[alarmpos2 + 12] = (byte)hTime;
              bytes[alarmpos2 + 13] = (byte)(hTime >> 8);
              bytes[alarmpos2 + 14] = (byte)(hTime >> 16);
              bytes[alarmpos2 + 15] = (byte)(hTime >> 24);
            }
          }

          if (config.HumidityAlarmList.Count > 1)
          {
            AlarmSetting HumidityAlarm = config.HumidityAlarmList[1];
            if (HumidityAlarm.L_Enable)
            {
              bytes[alarmpos3] = 0x1A;
              bytes[alarmpos3 + 1] = (HumidityAlarm.L_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short lValue = Convert.ToInt16(HumidityAlarm.L * 10);
              bytes[alarmpos3 + 2] = (byte)(lValue);
              bytes[alarmpos3 + 3] = (byte)(lValue >> 8);
              int lTime = (int)HumidityAlarm.L_DelayTime;
              bytes[alarmpos3 + 4] = (byte)lTime;
              bytes[alarmpos3 + 5] = (byte)(lTime >> 8);
              bytes[alarmpos3 + 6] = (byte)(lTime >> 16);
              bytes[alarmpos3 + 7] = (byte)(lTime >> 24);
            }

            if (HumidityAlarm.H_Enable)
            {
              bytes[alarmpos3 + 8] = 0x1A;
              bytes[alarmpos3 + 9] = (HumidityAlarm.H_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short hValue = Convert.ToInt16(HumidityAlarm.H * 10);
              bytes[alarmpos3 + 10] = (byte)(hValue);
              bytes[alarmpos3 + 11] = (byte)(hValue >> 8);
              int hTime = (int)HumidityAlarm.H_DelayTime;
              bytes[alarmpos3 + 12] = (byte)hTime;
              bytes[alarmpos3 + 13] = (byte)(hTime >> 8);
              bytes[alarmpos3 + 14] = (byte)(hTime >> 16);
              bytes[alarmpos3 + 15] = (byte)(hTime >> 24);
            }
          }
        }

        //温度2低报警
        int alarmpos4 = 304;
        // The TemperatureAlarmList1 slots at 304 and 320 follow the temperature pattern, clearing
        // only six bytes of each half.
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos4 + j] = 0;
        }
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos4 + 8 + j] = 0;
        }

        //温度2高报警
        int alarmpos5 = 320;
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos5 + j] = 0;
        }
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos5 + 8 + j] = 0;
        }

        // Entry 0 of TemperatureAlarmList1 fills the slot at 304 and entry 1 the slot at 320.
        if (config.TemperatureAlarmList1 != null)
        {
          if (config.TemperatureAlarmList1.Count > 0)
          {
            AlarmSetting TemperatureAlarm = config.TemperatureAlarmList1[0];
            if (TemperatureAlarm.L_Enable)
            {
              bytes[alarmpos4] = 0x1A;
              bytes[alarmpos4 + 1] = (TemperatureAlarm.L_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short lValue = Convert.ToInt16(TemperatureAlarm.L * 10);
              bytes[alarmpos4 + 2] = (byte)(lValue);
              bytes[alarmpos4 + 3] = (byte)(lValue >> 8);
              int lTime = (int)TemperatureAlarm.L_DelayTime;
              bytes[alarmpos4 + 4] = (byte)lTime;
              bytes[alarmpos4 + 5] = (byte)(lTime >> 8);
              bytes[alarmpos4 + 6] = (byte)(lTime >> 16);
              bytes[alarmpos4 + 7] = (byte)(lTime >> 24);
            }

            if (TemperatureAlarm.H_Enable)
            {
              bytes[alarmpos4 + 8] = 0x1A;
              bytes[alarmpos4 + 9] = (TemperatureAlarm.H_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short hValue = Convert.ToInt16(TemperatureAlarm.H * 10);
              bytes[alarmpos4 + 10] = (byte)(hValue);
              bytes[alarmpos4 + 11] = (byte)(hValue >> 8);
              int hTime = (int)TemperatureAlarm.H_DelayTime;
              bytes[alarmpos4 + 12] = (byte)hTime;
              bytes[alarmpos4 + 13] = (byte)(hTime >> 8);
              bytes[alarmpos4 + 14] = (byte)(hTime >> 16);
              bytes[alarmpos4 + 15] = (byte)(hTime >> 24);
            }
          }

          if (config.TemperatureAlarmList1.Count > 1)
          {
            AlarmSetting TemperatureAlarm = config.TemperatureAlarmList1[1];
            if (TemperatureAlarm.L_Enable)
            {
              bytes[alarmpos5] = 0x1A;
              bytes[alarmpos5 + 1] = (TemperatureAlarm.L_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short lValue = Convert.ToInt16(TemperatureAlarm.L * 10);
              bytes[alarmpos5 + 2] = (byte)(lValue);
              bytes[alarmpos5 + 3] = (byte)(lValue >> 8);
              int lTime = (int)TemperatureAlarm.L_DelayTime;
              bytes[alarmpos5 + 4] = (byte)lTime;
              bytes[alarmpos5 + 5] = (byte)(lTime >> 8);
              bytes[alarmpos5 + 6] = (byte)(lTime >> 16);
              bytes[alarmpos5 + 7] = (byte)(lTime >> 24);
            }

            if (TemperatureAlarm.H_Enable)
            {
              bytes[alarmpos5 + 8] = 0x1A;
              bytes[alarmpos5 + 9] = (TemperatureAlarm.H_AlarmType == 1 ? (byte)0x1A : (byte)0);
              short hValue = Convert.ToInt16(TemperatureAlarm.H * 10);
              bytes[alarmpos5 + 10] = (byte)(hValue);
              bytes[alarmpos5 + 11] = (byte)(hValue >> 8);
              int hTime = (int)TemperatureAlarm.H_DelayTime;
              bytes[alarmpos5 + 12] = (byte)hTime;
              bytes[alarmpos5 + 13] = (byte)(hTime >> 8);
              bytes[alarmpos5 + 14] = (byte)(hTime >> 16);
              bytes[alarmpos5 + 15] = (byte)(hTime >> 24);
            }
          }
        }


        // The full 336-byte buffer, including the untouched bytes read earlier, is written back to
        // the address it came from.
        if (!TZONE.USBLibrary.USBManager.GetInstance().Write(0XCE, 0x80000, bytes))
          return false;

        //验证数据
        DeviceConfig dc = this.GetDeviceConfig();
        // From here each check compares the device's read-back with the request, and the first
        // difference returns false.
        if (dc.TemperatureUnit != config.TemperatureUnit)
        {
          return false;
        }

        // An alarm entry is compared only when both the read-back and the request contain it, so a
        // missing entry on either side is not treated as a mismatch.
        if (dc.TemperatureAlarmList != null)
        {
          if (dc.TemperatureAlarmList.Count > 0)
          {
            AlarmSetting _TemperatureAlarm = dc.TemperatureAlarmList[0];
            if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
            {
              if (!_TemperatureAlarm.IsSame(config.TemperatureAlarmList[0]))
              {
                return false;
              }
            }
          }

          if (dc.TemperatureAlarmList.Count > 1)
          {
            AlarmSetting _TemperatureAlarm = dc.TemperatureAlarmList[1];
            if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1)
            {
              if (!_TemperatureAlarm.IsSame(config.TemperatureAlarmList[1]))
              {
                return false;
              }
            }
          }
        }

        if (dc.HumidityAlarmList != null)
        {
          if (dc.HumidityAlarmList.Count > 0)
          {
            AlarmSetting _HumidityAlarm = dc.HumidityAlarmList[0];
            if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 0)
            {
              if (!_HumidityAlarm.IsSame(config.HumidityAlarmList[0]))
              {
                return false;
              }
            }
          }

          if (dc.HumidityAlarmList.Count > 1)
          {
            AlarmSetting _HumidityAlarm = dc.HumidityAlarmList[1];
            if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 1)
            {
              if (!_HumidityAlarm.IsSame(config.HumidityAlarmList[1]))
              {
                return false;
              }
            }
          }
        }
        if (dc.TemperatureAlarmList1 != null)
        {
          if (dc.TemperatureAlarmList1.Count > 0)
          {
            AlarmSetting _TemperatureAlarm = dc.TemperatureAlarmList1[0];
            if (config.TemperatureAlarmList1 != null && config.TemperatureAlarmList1.Count > 0)
            {
              if (!_TemperatureAlarm.IsSame(config.TemperatureAlarmList1[0]))
              {
                return false;
              }
            }
          }

          if (dc.TemperatureAlarmList1.Count > 1)
          {
            AlarmSetting _TemperatureAlarm = dc.TemperatureAlarmList1[1];
            if (config.TemperatureAlarmList1 != null && config.TemperatureAlarmList1.Count > 1)
            {
              if (!_TemperatureAlarm.IsSame(config.TemperatureAlarmList1[1]))
              {
                return false;
              }
            }
          }
        }
        // Interval and DelayTime must match exactly, so they fail for values the encoding cannot
        // hold, such as a delay that is not whole minutes.
        if (dc.Interval != config.Interval)
        {
          return false;
        }
        if (dc.DelayTime != config.DelayTime)
        {
          return false;
        }
        // Both the hour and the minute parts of the time zone must survive the one-byte encoding.
        if (dc.Timezone[0] != config.Timezone[0] || dc.Timezone[1] != config.Timezone[1])
        {
          return false;
        }
        if (dc.BuzzerTime != config.BuzzerTime)
        {
          return false;
        }
        if (dc.IsButtonStop != config.IsButtonStop)
        {
          return false;
        }
        if (dc.RepeateStart != config.RepeateStart)
        {
          return false;
        }
        // The device clock keeps running between the write and the read-back, so a difference of
        // up to 5 * 1000 timestamp units is allowed.
        if (Math.Abs(dc.DeviceDateTime - config.DeviceDateTime) > (5 * 1000))
        {
          return false;
        }
        if (dc.TimeFormat != config.TimeFormat)
        {
          return false;
        }
        if (dc.FileType != config.FileType)
        {
          return false;
        }
        if (dc.TemperatureCalibration != config.TemperatureCalibration)
        {
          return false;
        }
        if (dc.StartTime != config.StartTime)
        {
          return false;
        }
        if (dc.LCD != config.LCD)
        {
          return false;
        }
        // The description is compared as a string, so text changed by encoding or cut to 120 bytes
        // makes the check fail.
        if (dc.Description != config.Description)
        {
          return false;
        }

        // True is returned only after every comparison has passed.
        return true;
      }
      catch (Exception ex)
      {
        // Exceptions from conversions, USB calls or the read-back are logged with the method name
        // and reported as false.
        LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " SetDeviceConfig_VELTEVEX801 => " + ex.Message);
        return false;
      }
    }




    /// <summary>
    /// Builds a DeviceConfig from the U12's 256-byte block and stores a clone in _DeviceConfig;
    /// returns null for a wrong device, a failed read or any exception.
    /// </summary>
    private DeviceConfig GetDeviceConfig_U12()
    {
      if (_Device == null || _Device.DType != Model.DeviceType.TempU12)
      {
        return null;
      }
      try
      {
        byte[] data = null;
        data = new byte[256];
        // The read address is built from a hex string through BytesUtil; the writer below uses the
        // same expression, so both target the same block.
        if (!TZONE.USBLibrary.USBManager.GetInstance().Read(0xE8, BytesUtil.BytesToInt(BytesUtil.FromHexString("D0003000")), ref data))
          return null;

        DeviceConfig tempConfig = new DeviceConfig(_Device);

        //是否摄氏度
        if (data[3] == 1)
        {
          // Only the value 1 selects Fahrenheit; otherwise the unit stays at whatever the
          // DeviceConfig constructor set.
          tempConfig.TemperatureUnit = (int)TemperatureUnit.Fahrenheit;
        }

        //是否定时启动
        if (data[4] == 0)
        {
          // StartTime -1 stands for no scheduled start; 0 is a placeholder that the timed-start
          // parsing below replaces when it succeeds.
          tempConfig.StartTime = -1;
        }
        else
        {
          tempConfig.StartTime = 0;
        }

        //是否按键停止
        tempConfig.IsButtonStop = false;
        // Only the value 1 turns button stop on.
        if (data[5] == 1)
        {
          tempConfig.IsButtonStop = true;
        }

        //记录间隔
        tempConfig.Interval = Convert.ToInt32(BitConverter.ToUInt32(data.CloneRange(8, 4), 0));

        //时间延时启动
        tempConfig.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(data.CloneRange(12, 2), 0)) * 60;

        /*读启动时间*/
        try
        {
          // Bytes 14 to 19 are read as year offset from 1980, month, day, hour, minute and second.
          if (data[4] == 1)
          {
            // A zero year byte falls back to 2018 rather than 1980.
            string MinYear = ((data[14] > 0) ? Convert.ToString(data[14] + 1980) : "2018");
            string MinMonth = Convert.ToString(data[15]).PadLeft(2, '0');
            string MinDay = Convert.ToString(data[16]).PadLeft(2, '0');
            string MinHour = Convert.ToString(data[17]).PadLeft(2, '0');
            string MinMinute = Convert.ToString(data[18]).PadLeft(2, '0');
            string MinMilliseconds = Convert.ToString(data[19]).PadLeft(2, '0');
            // The date is built as text and parsed by Convert.ToDateTime under the current
            // culture; an invalid date throws into the empty catch, leaving StartTime at 0.
            tempConfig.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(MinYear) + "/" + Convert.ToInt32(MinMonth) + "/" + Convert.ToInt32(MinDay) + " " + Convert.ToInt32(MinHour) + ":" + Convert.ToInt32(MinMinute) + ":" + Convert.ToInt32(MinMilliseconds)));
          }
        }
        catch (Exception) { }

        //时区
        int val = 0;
        // Byte values from 244 to 255 decode as negative hours (251 gives -(256 - 251) = -5), 1 to
        // 12 as positive, and 13 to 243 fall through to 0.
        if (data[20] == 0)
        {
          val = 0;
        }
        else if (data[20] >= 244)
        {
          val = (256 - data[20]) * (-1);
        }
        else if (data[20] <= 12)
        {
          val = data[20];
        }
        tempConfig.Timezone[0] = val;

        int val2 = Convert.ToInt32(data[21]);
        // Minute offsets above 60 are replaced by 0; a byte can never be negative.
        if (val2 < 0 || val2 > 60)
        {
          val2 = 0;
        }
        tempConfig.Timezone[1] = val2;
        //夏令时
        tempConfig.DST = (data[22] == 1 ? 1 : 0);

        //时间格式
        tempConfig.TimeFormat = 0;
        // This reverses the writer's mapping: 0x1A gives 1, 1 gives 2 and anything else gives 0.
        if (data[23] == 0x1A)
        {
          //12小时
          tempConfig.TimeFormat = 1;
        }
        else if (data[23] == 1)
        {
          //24小时
          tempConfig.TimeFormat = 2;
        }

        //设备时间
        try
        {
          // An invalid clock, such as all zero bytes giving month 0, makes the parse throw; the
          // empty catch then leaves DeviceDateTime at its default.
          string MinYear = Convert.ToString(data[24] + 1980);
          string MinMonth = Convert.ToString(data[25]);
          string MinDay = Convert.ToString(data[26]);
          string MinHour = Convert.ToString(data[27]);
          string MinMinute = Convert.ToString(data[28]);
          string MinMilliseconds = Convert.ToString(data[29]);
          tempConfig.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(MinYear + "/" + MinMonth + "/" + MinDay + " " + MinHour + ":" + MinMinute + ":" + MinMilliseconds));
        }
        catch (Exception) { }

        //液晶屏显示内容
        tempConfig.LCD = Convert.ToInt32(data[34]);

        //报表语言
        tempConfig.PDFLanguage = "en-US";

        //1. 绘图设置 0为正常，1为强调
        tempConfig.ChartSet = 0;

        //报表格式
        tempConfig.FileType = 0;

        //报表结束方式
        tempConfig.PdfTempStop = 0;
        // Report language, chart setting and file type are fixed above rather than read; only the
        // end-mode byte 39 is decoded.
        if (data[39] == 1)
        {
          tempConfig.PdfTempStop = 1;
        }

        //温度报警设置
        int alarmpos = 64;
        // Only the alarm slot at offset 64 is decoded, and only its enable flags and thresholds;
        // alarm type and delay are not read.
        AlarmSetting TemperatureAlarm = new AlarmSetting();
        TemperatureAlarm.L_Enable = (data[alarmpos] == 0x1A);
        // The two bytes form an unsigned value that is mapped back to a signed one: bytes 0x33,
        // 0xFF give 65331, minus 65536 is -205, divided by 10 is -20.5.
        double lValue = data[alarmpos + 3] * 256 + data[alarmpos + 2];
        if (lValue > 32767)
        {
          lValue = (lValue - 65536) / 10;
        }
        else
        {
          lValue = lValue / 10;
        }
        TemperatureAlarm.L = lValue;
        TemperatureAlarm.H_Enable = (data[alarmpos + 8] == 0x1A);
        double hValue = data[alarmpos + 11] * 256 + data[alarmpos + 10];
        if (hValue > 32767)
        {
          hValue = (hValue - 65536) / 10;
        }
        else
        {
          hValue = hValue / 10;
        }
        TemperatureAlarm.H = hValue;

        // The list always holds exactly one entry, so the writer's second-entry checks never apply
        // to this model.
        tempConfig.TemperatureAlarmList = new List<AlarmSetting>();
        tempConfig.TemperatureAlarmList.Add(TemperatureAlarm);



        //保存记录天数
        tempConfig.LogDay = Convert.ToInt32(BitConverter.ToUInt16(data.CloneRange(96, 2), 0));

        //给设备打印报表的Logo顶层
        byte[] b_Des = data.CloneRange(128, 120);
        // The text ends at the first zero byte; with no zero, all 120 bytes are used, and an empty
        // field leaves Description unchanged.
        int b_Des_len = BytesUtil.IndexOf<byte>(b_Des, 0, 0, b_Des.Length);
        if (b_Des_len < 0) b_Des_len = b_Des.Length;
        if (b_Des_len > 0)
        {
          // PDFLanguage was set to en-US a few lines above, so in this method the ASCII branch is
          // the one taken.
          if (tempConfig.PDFLanguage == "zh-CN")
          {
            tempConfig.Description = Encoding.Default.GetString(b_Des.CloneRange(0, b_Des_len));
          }
          else if (tempConfig.PDFLanguage == "ja")
          {
            tempConfig.Description = Encoding.GetEncoding("shift_jis").GetString(b_Des.CloneRange(0, b_Des_len));
          }
          else
          {
            tempConfig.Description = Encoding.ASCII.GetString(b_Des.CloneRange(0, b_Des_len));
          }
        }

        // The cache receives a clone and that cached object is returned, so a caller holds the
        // same instance as _DeviceConfig.
        _DeviceConfig = (DeviceConfig)tempConfig.Clone();
        return _DeviceConfig;
      }
      catch (Exception ex)
      {
        // Errors are logged with the method name and reported as null rather than thrown.
        LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " GetDeviceConfig_U12 => " + ex.Message);
        return null;
      }
    }




    /// <summary>
    /// Writes config to a TempU12 and verifies it by reading back; returns false for a wrong
    /// device, a USB failure, an exception or a read-back mismatch.
    /// </summary>
    private bool SetDeviceConfig_U12(DeviceConfig config)
    {
      if (_Device == null || _Device.DType != Model.DeviceType.TempU12)
      {
        return false;
      }
      try
      {
        byte[] bytes = new byte[256];
        // The current block is read first, so bytes this method does not assign keep their values
        // from the device.
        if (!TZONE.USBLibrary.USBManager.GetInstance().Read(0xE8, BytesUtil.BytesToInt(BytesUtil.FromHexString("D0003000")), ref bytes))
          return false;
        //保留原状   
        bytes[0] = 0x5a;
        bytes[1] = 0xa5;
        bytes[2] = 1;
        bytes[3] = 0;
        //单位C/F
        if (config.TemperatureUnit == (int)Model.TemperatureUnit.Fahrenheit)
        {
          bytes[3] = (1);
        }

        //0:不启动 1:定时启动
        bytes[4] = 0;
        // The timed-start flag is 1 only for a positive StartTime; -1 and 0 both write 0, which
        // the reader decodes as -1.
        if (config.StartTime > 0)
        {
          bytes[4] = (1);
        }

        bytes[5] = 0;
        //按键停止
        //0:按键无效  1:按键有效
        if (config.IsButtonStop)
        {
          bytes[5] = (1);
        }

        //记录间隔
        byte[] interval = BitConverter.GetBytes(Convert.ToUInt32(config.Interval));
        bytes[8] = interval[0];
        bytes[9] = interval[1];
        bytes[10] = interval[2];
        bytes[11] = interval[3];

        //时间延时启动
        ushort delay = Convert.ToUInt16((int)(config.DelayTime / 60));
        // The delay is reduced to whole minutes before being stored, with the same 16-bit limit as
        // the other model.
        bytes[12] = (byte)(delay);
        bytes[13] = (byte)(delay >> 8);

        //定时启动
        bytes[14] = 0;
        bytes[15] = 0;
        bytes[16] = 0;
        bytes[17] = 0;
        bytes[18] = 0;
        bytes[19] = 0;
        // Bytes 14 to 19 stay zero unless StartTime is positive; the year offset from 1980 must
        // fit in a byte.
        if (config.StartTime > 0)
        {
          DateTime dt = DateTimeUtil.GetDateTime(config.StartTime);
          bytes[14] = (byte)(dt.Year - 1980);
          bytes[15] = (byte)(dt.Month);
          bytes[16] = (byte)(dt.Day);
          bytes[17] = (byte)(dt.Hour);
          bytes[18] = (byte)(dt.Minute);
          bytes[19] = (byte)(dt.Second);
        }


        //时区H
        int i = config.Timezone[0];
        // This uses the same one-byte two's complement encoding that the reader reverses for bytes
        // 244 to 255.
        if (i > 0)
        {
          bytes[20] = (byte)i;
        }
        else
        {
          bytes[20] = (byte)(256 + i);
        }

        //时区M
        bytes[21] = (byte)config.Timezone[1];

        //夏令时
        bytes[22] = 0;
        // Byte 22 is 1 only when DST is exactly 1.
        if (config.DST == 1)
        {
          bytes[22] = 1;
        }

        //时间格式
        bytes[23] = 0;
        if (config.TimeFormat == 1)
        {
          bytes[23] = 0x1A;
        }
        else if (config.TimeFormat == 2)
        {
          bytes[23] = 1;
        }

        // A DeviceDateTime of zero or less leaves the clock bytes zero, which the reader cannot
        // parse into a date.
        bytes[24] = 0;
        bytes[25] = 0;
        bytes[26] = 0;
        bytes[27] = 0;
        bytes[28] = 0;
        bytes[29] = 0;
        //设备时间为正确时间
        if (config.DeviceDateTime > 0)
        {
          DateTime dt = DateTimeUtil.GetDateTime(config.DeviceDateTime);
          bytes[24] = (byte)(dt.Year - 1980);
          bytes[25] = (byte)(dt.Month);
          bytes[26] = (byte)(dt.Day);
          bytes[27] = (byte)(dt.Hour);
          bytes[28] = (byte)(dt.Minute);
          bytes[29] = (byte)(dt.Second);
        }

        //温度校准
        Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
        bytes[30] = 0;
        bytes[31] = 0;

        //液晶屏显示内容
        //0: 不显示 
        //1: 当前温度 
        //2: 最高温度
        //3: 最低温度
        //4: 平均温度 
        //5: 温度类型(T1或者T2)  
        //6：当前湿度 
        //7: 最高湿度
        //8: 最低湿度 
        //9: 平均湿度
        //10: 湿度类型(H1或者H2)
        //10+: 分光亮度
        bytes[34] = 0;
        // The LCD value is copied only when positive, and the cast keeps only its low byte, so 300
        // would become 44.
        if (config.LCD > 0)
        {
          bytes[34] = (byte)config.LCD;
        }

        /*报表平滑度*/
        bytes[35] = 0;
        //1. 绘图设置 0为正常，1为强调
        bytes[36] = 0;
        //报表格式
        bytes[37] = 0;
        //报表结束方式
        bytes[39] = 0;
        // The smoothness, chart and file type bytes are forced to 0, and only the end mode depends
        // on config.
        if (config.PdfTempStop == 1)
        {
          bytes[39] = 1;
        }

        //温度报警设置
        int alarmpos = 64;
        // Both slots have the first six bytes of each half cleared, but only the slot at 64 is
        // filled below, so the slot at 80 keeps only the zeros written here.
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos + j] = 0;
        }
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos + 8 + j] = 0;
        }

        //温度报警设置
        int alarmpos1 = 80;
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos1 + j] = 0;
        }
        for (int j = 0; j < 6; j++)
        {
          bytes[alarmpos1 + 8 + j] = 0;
        }

        // Only entry 0 is written, with the enable flag and threshold in tenths; the type byte and
        // the delay bytes remain zero.
        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
        {
          AlarmSetting TemperatureAlarm = config.TemperatureAlarmList[0];
          if (TemperatureAlarm.L_Enable)
          {
            bytes[alarmpos] = 0x1A;
            //报警类型与延时报警设置这个记录仪用不到 没有延时报警
            short lValue = Convert.ToInt16(TemperatureAlarm.L * 10);
            bytes[alarmpos + 2] = (byte)(lValue);
            bytes[alarmpos + 3] = (byte)(lValue >> 8);
          }

          if (TemperatureAlarm.H_Enable)
          {
            bytes[alarmpos + 8] = 0x1A;
            short hValue = Convert.ToInt16(TemperatureAlarm.H * 10);
            bytes[alarmpos + 10] = (byte)(hValue);
            bytes[alarmpos + 11] = (byte)(hValue >> 8);
          }
        }



        //保存记录天数
        bytes[96] = 0;
        bytes[97] = 0;
        // LogDay uses the same signed 16-bit encoding as in the VELTEVEX801 writer, and values
        // above 32767 end in false.
        if (config.LogDay > 0)
        {
          short logday = Convert.ToInt16(config.LogDay);
          bytes[96] = (byte)(logday);
          bytes[97] = (byte)(logday >> 8);
        }

        //PDF密码
        for (int j = 0; j < 6; j++)
        {
          // The six password bytes are always cleared; no password from config is stored on this
          // model.
          bytes[98 + j] = 0;
        }
        //PDF窗口顶部显示的简介
        byte[] b_des = null;
        // zh-CN uses the system default code page and ja uses Shift-JIS, but the U12 reader always
        // decodes as ASCII. A null Description makes GetBytes throw, which ends in false.
        if (config.PDFLanguage == "zh-CN")
        {
          b_des = System.Text.Encoding.Default.GetBytes(config.Description);
        }
        else if (config.PDFLanguage == "ja")
        {
          b_des = System.Text.Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
        }
        else
        {
          b_des = System.Text.Encoding.ASCII.GetBytes(config.Description);
        }
        if (b_des != null)
        {
          // Encoded text longer than 120 bytes is cut to 120, so a multi-byte character at the
          // boundary can be split.
          if (b_des.Length > 120)
          {
            Array.Resize(ref b_des, 120);
          }
          b_des.CopyTo(bytes, 128);
          //写入截止符
          byte[] terminator = new byte[] { 0x00 };
          // The terminator goes right after the text, at most at offset 248, which is still inside
          // the 256-byte buffer.
          terminator.CopyTo(bytes, 128 + b_des.Length);
        }

        // Zeroing starts one byte past the terminator; with an empty description it covers offsets
        // 129 to 248.
        int padLength = 120 - b_des.Length;
        if (padLength > 0)
        {
          for (int i1 = 0; i1 < padLength; i1++)
          {
            bytes[128 + b_des.Length + 1 + i1] = 0;
          }
        }


        // The whole 256-byte buffer is written back to the address it was read from, using a
        // different command byte from the read.
        if (!TZONE.USBLibrary.USBManager.GetInstance().Write(0x86, BytesUtil.BytesToInt(BytesUtil.FromHexString("D0003000")), bytes))
          return false;

        //验证数据
        DeviceConfig dc = this.GetDeviceConfig();
        // If the read-back returns null, no comparison is made and the method still returns true.
        if (dc != null)
        {
          if (dc.TemperatureUnit != config.TemperatureUnit)
          {
            return false;
          }
          if (dc.TemperatureAlarmList != null)
          {
            if (dc.TemperatureAlarmList.Count > 0)
            {
              AlarmSetting _TemperatureAlarm = dc.TemperatureAlarmList[0];
              if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
              {
                if (!_TemperatureAlarm.IsSame(config.TemperatureAlarmList[0]))
                {
                  return false;
                }
              }
            }
          }
          if (dc.Interval != config.Interval)
          {
            return false;
          }
          if (dc.DelayTime != config.DelayTime)
          {
            return false;
          }
          if (dc.Timezone[0] != config.Timezone[0] || dc.Timezone[1] != config.Timezone[1])
          {
            return false;
          }
          if (dc.IsButtonStop != config.IsButtonStop)
          {
            return false;
          }
          // PdfTempStop is checked here because the U12 reader decodes byte 39.
          if (dc.PdfTempStop != config.PdfTempStop)
          {
            return false;
          }
          // The same clock tolerance as in the VELTEVEX801 writer applies, since the device keeps
          // counting between write and read-back.
          if (Math.Abs(dc.DeviceDateTime - config.DeviceDateTime) > (5 * 1000))
          {
            return false;
          }
          if (dc.TimeFormat != config.TimeFormat)
          {
            return false;
          }
          if (dc.StartTime != config.StartTime)
          {
            return false;
          }
          // An LCD of -1 or below skips this check, because a value that is not positive writes 0
          // rather than the requested value.
          if (config.LCD > -1 && dc.LCD != config.LCD)
          {
            return false;
          }
          if (dc.Description != config.Description)
          {
            return false;
          }
        }

        // True is returned once all comparisons pass, or when no read-back was available.
        return true;
      }
      catch (Exception ex)
      {
        // Any exception is logged with the method name and reported as a failed write.
        LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " SetDeviceConfig_U12 => " + ex.Message);
        return false;
      }
    }





  }

}
