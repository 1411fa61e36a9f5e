/*
 * Translates between the DeviceConfig model and the raw configuration blocks of several USB
 * temperature loggers: a fixed-size block is read through USBManager and fixed byte offsets are
 * decoded into fields. The U07L path, which U07B also uses, works both ways. SetDeviceConfig_U07L
 * first reads the existing 304-byte block so that bytes it does not set keep their device values,
 * patches the known offsets and writes the block back. It then reads the configuration again
 * through GetDeviceConfig and compares it field by field. The U02, U02_v57 and U05 readers decode
 * other layouts, and each successful read stores its result in the shared _DeviceConfig field.
 * Exceptions that reach a method's outer catch are logged and turned into null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage.Services
{
    public partial class DeviceService : IDisposable
    {
        /// <summary>
        /// Get device configuration U07B (hardware 0404, the same configuration block as U07L100)
        /// </summary>
        private DeviceConfig GetDeviceConfig_U07B()
        {
            // U07B has no layout of its own: it reuses the U07L reader, whose device-type guard
            // accepts both TempU07L100 and TempU07B.
            return GetDeviceConfig_U07L();
        }

        /// <summary>
        /// Set device configuration U07B (hardware 0404, the same configuration block as U07L100)
        /// </summary>
        private bool SetDeviceConfig_U07B(DeviceConfig config)
        {
            // Delegates to the U07L writer, which accepts TempU07B in its guard and verifies the
            // write by reading the block back.
            return SetDeviceConfig_U07L(config);
        }

        /// <summary>
        /// Get device configuration U07L100
        /// </summary>
        /// <returns></returns>
        private DeviceConfig GetDeviceConfig_U07L()
        {
            // Returns null without touching USB unless a device is attached and it is one of the
            // two types that share this block layout.
            if (_Device == null || (_Device.DType != DeviceType.TempU07L100 && _Device.DType != DeviceType.TempU07B)) return null;
            try
            {
                byte[] Bytes = null;
                // Sized to the 304-byte block that SetDeviceConfig_U07L writes back; the decode
                // below reads offsets up to 247, where the description field ends.
                Bytes = new byte[304];
                // 98304 equals 0x18000, the address the write path reads and writes, so both
                // directions see one layout. A false return from Read makes the method return
                // null.
                if (TZONE.USBLibrary.USBManager.GetInstance().Read(0xec, 98304, ref Bytes))
                {
                    DeviceConfig config = new DeviceConfig(_Device);
                    //Temperature Unit
                    if (Bytes[3] == 1)
                    {
                        // Only a byte-3 value of 1 changes TemperatureUnit; any other value keeps
                        // what the DeviceConfig constructor assigned.
                        config.TemperatureUnit = 1;//Fah
                    }
                    //Start Type
                    if (Bytes[4] == 0)
                    {
                        // Byte 4 selects the start mode: 0 maps to StartTime -1 and any other
                        // value to 0. Only the value 1 goes on to decode a start timestamp from
                        // bytes 14-19.
                        config.StartTime = -1;   //Button Start
                    }
                    else
                    {
                        config.StartTime = 0;    //Delayed Start
                    }
                    //Stop By Button
                    config.IsButtonStop = false;
                    // Any byte-5 value other than 1 means no button stop.
                    if (Bytes[5] == 1) config.IsButtonStop = true;
                    //Repeat Start
                    config.RepeateStart = 0;
                    // The repeat flag is stored inverted: a stored 0 means RepeateStart = 1. The
                    // writer mirrors this by storing 1 by default and 0 for RepeateStart == 1.
                    if (Bytes[6] == 0)
                        config.RepeateStart = 1;
                    //record time Interval(seconds)
                    config.Interval = Convert.ToInt32(BitConverter.ToUInt32(Bytes.CloneRange(8, 4), 0));
                    //After start, record delay for(minutes)
                    config.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(Bytes.CloneRange(12, 2), 0)) * 60;//seconds
                    //Start Time
                    try
                    {
                        // Only a timed start (byte 4 == 1) carries a timestamp. The year is an
                        // offset from 1980 and a zero year byte falls back to the literal year in
                        // the code. The padded strings are converted back to ints and rejoined as
                        // y/M/d h:m:s for Convert.ToDateTime.
                        if (Bytes[4] == 1)
                        {
                            string y = (Bytes[14] > 0 ? Convert.ToString(Bytes[14] + 1980) : "2018");
                            string M = Convert.ToString(Bytes[15]).PadLeft(2, '0');
                            string d = Convert.ToString(Bytes[16]).PadLeft(2, '0');
                            string h = Convert.ToString(Bytes[17]).PadLeft(2, '0');
                            string m = Convert.ToString(Bytes[18]).PadLeft(2, '0');
                            string s = Convert.ToString(Bytes[19]).PadLeft(2, '0');
                            int iy = Convert.ToInt32(y);
                            int iM = Convert.ToInt32(M);
                            int id = Convert.ToInt32(d);
                            int ih = Convert.ToInt32(h);
                            int im = Convert.ToInt32(m);
                            int isec = Convert.ToInt32(s);
                            // An impossible date such as month 0 makes Convert.ToDateTime throw.
                            // The empty catch swallows it, and StartTime stays at the 0 set by the
                            // start-mode branch. The string is parsed with the current culture's
                            // date rules.
                            config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(iy + "/" + iM + "/" + id + " " + ih + ":" + im + ":" + isec));//File timestamp
                        }
                    }
                    catch (Exception) { }
                    //Timezone
                    int timezone1 = 0;
                    // Byte 20 holds the whole-hour offset as a signed byte: 1-12 stay positive and
                    // 244-255 map to -12..-1, so 248 gives (256 - 248) * -1 = -8. Values 13-243
                    // match no branch and leave 0.
                    if (Bytes[20] == 0)
                    {
                        timezone1 = 0;
                    }
                    else if (Bytes[20] >= 244)
                    {
                        timezone1 = ((256 - Bytes[20]) * -1);
                    }
                    else if (Bytes[20] <= 12)
                    {
                        timezone1 = Bytes[20];
                    }
                    config.Timezone[0] = timezone1;
                    // Byte 21 is the minute part of the offset; values above 60 are reset to 0.
                    int timezone2 = Convert.ToInt32(Bytes[21]);
                    if (timezone2 < 0 || timezone2 > 60)
                    {
                        timezone2 = 0;
                    }
                    config.Timezone[1] = timezone2;
                    //DST Status
                    config.DST = Bytes[22] == 1 ? 1 : 0;
                    //Set Time Format
                    config.TimeFormat = 0;
                    // Byte 23 is mapped, not copied: 26 gives TimeFormat 1, 1 gives 2 and anything
                    // else gives 0. The writer uses the inverse table.
                    if (Bytes[23] == 26)
                    {
                        config.TimeFormat = 1;
                    }
                    else if (Bytes[23] == 1)
                    {
                        config.TimeFormat = 2;
                    }
                    //Device Date time
                    try
                    {
                        // The device clock in bytes 24-29 uses the same 1980-based year but has no
                        // zero-year fallback. An all-zero clock has month 0 and fails to parse, so
                        // DeviceDateTime keeps its earlier value.
                        string y = Convert.ToString(Bytes[24] + 1980);
                        string M = Convert.ToString(Bytes[25]);
                        string d = Convert.ToString(Bytes[26]);
                        string h = Convert.ToString(Bytes[27]);
                        string m = Convert.ToString(Bytes[28]);
                        string s = Convert.ToString(Bytes[29]);
                        config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(y + "/" + M + "/" + d + " " + h + ":" + m + ":" + s));//File timestamp
                    }
                    catch (Exception) { }
                    //Temperature Calibration
                    short shortTC = Convert.ToInt16(
                        string.Concat(
                        BitConverter.ToString(Bytes, 31, 1).PadLeft(2, '0')
                        , BitConverter.ToString(Bytes, 30, 1).PadLeft(2, '0'))
                        , 16);
                    // Calibration is a signed 16-bit little-endian value in tenths. Bytes 31 and
                    // 30 are joined as hex, high byte first, and parsed in base 16, which
                    // Convert.ToInt16 reads as two's complement. So 0xF6 at 30 and 0xFF at 31 give
                    // "FFF6" = -10, a calibration of -1.0.
                    config.TemperatureCalibration = Convert.ToDouble(shortTC) / 10.0;

                    //LCD display temperature, humidity, type
                    config.LCD = Convert.ToInt32(Bytes[34]); //lcd bit
                    //PDF Language
                    if (Bytes[35] == 26)
                    {
                        // Byte 35 sets the PDF language and, through it, the text encoding used
                        // for the description below: 26 is ja, 62 is zh-CN and anything else is
                        // en-US. Byte 34 has been copied to LCD unchanged just above.
                        config.PDFLanguage = "ja";
                    }
                    else if (Bytes[35] == 62)
                    {
                        config.PDFLanguage = "zh-CN";
                    }
                    else
                    {
                        config.PDFLanguage = "en-US";
                    }
                    //ChartSet
                    config.ChartSet = 0;
                    // ChartSet is not read from this block and is always reported as 0.
                    // PdfTempStop is 1 only when byte 39 is exactly 1.
                    config.PdfTempStop = 0;
                    if (Bytes[39] == 1)
                    {
                        config.PdfTempStop = 1;
                    }
                    //Temperature alarm 1
                    int TP_index = 64;
                    // Each alarm record is 16 bytes: low enable, low mode, a 2-byte low threshold
                    // and a 4-byte low delay, then the same eight bytes for the high side. The
                    // enable and mode flags count as set only when the byte is 26.
                    AlarmSetting aLTemp = new AlarmSetting();
                    aLTemp.L_Enable = Bytes[TP_index] == 26;
                    aLTemp.L_AlarmType = Bytes[TP_index + 1] == 26 ? 1 : 0;
                    //L
                    double l_vTemp = Bytes[TP_index + 3] * 256 + Bytes[TP_index + 2];
                    // Thresholds are signed tenths of a degree, stored little-endian. Bytes 0x38
                    // then 0xFF give 65336, which is above 32767, so the result is (65336 - 65536)
                    // / 10 = -20.0.
                    if (l_vTemp > 32767)
                    {
                        l_vTemp = (l_vTemp - 65536) / 10;
                    }
                    else
                    {
                        l_vTemp = l_vTemp / 10;
                    }
                    aLTemp.L = l_vTemp;
                    // The delay is a four-byte unsigned value read in BitConverter byte order and
                    // widened to long.
                    aLTemp.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(Bytes.CloneRange(TP_index + 4, 4), 0));

                    //H
                    aLTemp.H_Enable = Bytes[TP_index + 8] == 26;
                    aLTemp.H_AlarmType = Bytes[TP_index + 9] == 26 ? 1 : 0;
                    // The high threshold at offsets 10-11 uses the same signed tenth-degree
                    // decoding as the low one.
                    double h_vTemp = Bytes[TP_index + 11] * 256 + Bytes[TP_index + 10];
                    if (h_vTemp > 32767)
                    {
                        h_vTemp = (h_vTemp - 65536) / 10;
                    }
                    else
                    {
                        h_vTemp = h_vTemp / 10;
                    }
                    aLTemp.H = h_vTemp;
                    aLTemp.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(Bytes.CloneRange(TP_index + 12, 4), 0));
                    //Temperature alarm 2 -- U07L100
                    int TP_index2 = 80;
                    // The second record starts at 80, directly after the first, and is decoded the
                    // same way.
                    AlarmSetting aLTemp2 = new AlarmSetting();
                    aLTemp2.L_Enable = Bytes[TP_index2] == 26;
                    aLTemp2.L_AlarmType = Bytes[TP_index2 + 1] == 26 ? 1 : 0;
                    //L
                    l_vTemp = Bytes[TP_index2 + 3] * 256 + Bytes[TP_index2 + 2];
                    if (l_vTemp > 32767)
                    {
                        l_vTemp = (l_vTemp - 65536) / 10;
                    }
                    else
                    {
                        l_vTemp = l_vTemp / 10;
                    }
                    aLTemp2.L = l_vTemp;
                    aLTemp2.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(Bytes.CloneRange(TP_index2 + 4, 4), 0));

                    //H
                    aLTemp2.H_Enable = Bytes[TP_index2 + 8] == 26;
                    aLTemp2.H_AlarmType = Bytes[TP_index2 + 9] == 26 ? 1 : 0;
                    h_vTemp = Bytes[TP_index2 + 11] * 256 + Bytes[TP_index2 + 10];
                    if (h_vTemp > 32767)
                    {
                        h_vTemp = (h_vTemp - 65536) / 10;
                    }
                    else
                    {
                        h_vTemp = h_vTemp / 10;
                    }
                    aLTemp2.H = h_vTemp;
                    aLTemp2.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(Bytes.CloneRange(TP_index2 + 12, 4), 0));
                    // The list always holds two entries here, alarm 1 then alarm 2. The writer and
                    // its verification index them as [0] and [1].
                    config.TemperatureAlarmList = new List<AlarmSetting>();
                    config.TemperatureAlarmList.Add(aLTemp);
                    config.TemperatureAlarmList.Add(aLTemp2);

                    //PDF Description --120
                    config.Description = "";
                    // The 120-byte description at 128 is zero-padded. It is turned into hex and
                    // trailing '0' digits are trimmed, which drops the padding. If the trim cut
                    // into a real byte, for example a final 0x30 left as "3", one '0' is appended
                    // so "30" decodes again. Zero bytes inside the text are kept.
                    string s2 = BytesUtil.ToHexString(BytesUtil.CloneRange(Bytes, 128, 120)).TrimEnd('0');
                    if (s2.Length % 2 != 0)
                    {
                        s2 = s2 + "0";
                    }
                    // The decoding follows PDFLanguage: zh-CN uses Encoding.Default, ja uses
                    // Shift-JIS and everything else uses ASCII, which turns bytes above 127 into
                    // '?'. The writer encodes with the same choice.
                    if (config.PDFLanguage == "zh-CN")
                    {
                        config.Description = Encoding.Default.GetString(BytesUtil.FromHexString(s2));
                    }
                    else if (config.PDFLanguage == "ja")
                    {
                        config.Description = Encoding.GetEncoding("shift_jis").GetString(BytesUtil.FromHexString(s2));
                    }
                    else
                    {
                        config.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(s2));
                    }
                    // A clone is stored in _DeviceConfig and that stored instance is returned, so
                    // the caller and the field share one object.
                    _DeviceConfig = (DeviceConfig)config.Clone();
                    return _DeviceConfig;
                }
                // Reached when the USB read reports failure.
                return null;
            }
            catch (Exception e)
            {
                // Any exception, such as an index or conversion error while decoding, is logged
                // with the method name and turned into null.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U07L => " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Set device configuration U07L100
        /// </summary>
        /// <param name="config">Device config</param>
        /// <returns>Enable</returns>
        private bool SetDeviceConfig_U07L(DeviceConfig config)
        {
            // Uses the same device-type guard as the reader; returns false before any USB traffic.
            if (_Device == null || (_Device.DType != DeviceType.TempU07L100 && _Device.DType != DeviceType.TempU07B)) return false;
            try
            {
                byte[] Bytes = new byte[304];
                // The current block is read first, so every byte this method does not set (for
                // example 7, 32-33, 37-38, 40-63 and 96-127) is written back unchanged. If this
                // read fails, nothing is written.
                if (!TZONE.USBLibrary.USBManager.GetInstance().Read(0xec, 0x18000, ref Bytes))
                {
                    return false;
                }
                // The first three bytes are set to fixed values on every write, whatever the
                // device held.
                Bytes[0] = 90;
                Bytes[1] = 165;
                Bytes[2] = 1;
                Bytes[3] = 0;
                //Temperature Unit
                if (config.TemperatureUnit == 1)
                {
                    // Unit 1 writes 1; any other unit writes 0.
                    Bytes[3] = 1;
                }
                Bytes[4] = 0;
                //Start Type
                if (config.StartTime > 0)
                {
                    // Only a positive StartTime, a timestamp, selects timed start. Both -1 and 0
                    // store button start, which the reader reports as -1, so a requested StartTime
                    // of 0 fails the StartTime check at the end and the method returns false.
                    Bytes[4] = 1;   //Trigger start
                }
                Bytes[5] = 0;
                //Stop By Button
                if (config.IsButtonStop)
                {
                    Bytes[5] = 1;
                }
                // Repeat start is stored inverted: 1 by default and 0 when RepeateStart is 1.
                Bytes[6] = 1;
                //Repeat Start
                if (config.RepeateStart == 1)
                    Bytes[6] = 0;
                //record time Interval(seconds)
                byte[] Interval = BitConverter.GetBytes(Convert.ToUInt32(config.Interval));
                // Interval is written as four bytes in BitConverter order, the same order the
                // reader decodes. A negative Interval makes Convert.ToUInt32 throw, which ends in
                // the outer catch and false.
                Bytes[8] = Interval[0];
                Bytes[9] = Interval[1];
                Bytes[10] = Interval[2];
                Bytes[11] = Interval[3];
                //After start, record delay for(minutes)
                uint DelayTime = Convert.ToUInt16(config.DelayTime / 60);
                // Stored little-endian: the low byte goes to 12 and the high byte to 13.
                Bytes[12] = (byte)DelayTime;
                Bytes[13] = (byte)(DelayTime >> 8);

                // The start timestamp is cleared first, so a button-start config stores zeros
                // rather than an old date.
                Bytes[14] = 0x00;
                Bytes[15] = 0x00;
                Bytes[16] = 0x00;
                Bytes[17] = 0x00;
                Bytes[18] = 0x00;
                Bytes[19] = 0x00;
                if (config.StartTime > 0)
                {
                    DateTime dt = DateTimeUtil.GetDateTime(config.StartTime);
                    // The year is stored as an offset from 1980 in one byte. The byte casts keep
                    // only the low eight bits of each part.
                    Bytes[14] = (byte)(dt.Year - 1980);
                    Bytes[15] = (byte)dt.Month;
                    Bytes[16] = (byte)dt.Day;
                    Bytes[17] = (byte)dt.Hour;
                    Bytes[18] = (byte)dt.Minute;
                    Bytes[19] = (byte)dt.Second;
                }
                //Timezone
                int timezone1 = config.Timezone[0];
                // Negative hours are stored as 256 + value, so -5 becomes 251 and the reader's
                // 244-255 branch maps it back. Zero also takes this branch, and 256 + 0 cast to a
                // byte is 0.
                if (timezone1 > 0)
                {
                    Bytes[20] = (byte)timezone1;
                }
                else
                {
                    Bytes[20] = (byte)(256 + timezone1);
                }
                // Minutes are cast straight to a byte. The reader resets anything above 60 to 0,
                // which then fails the Timezone[1] check.
                Bytes[21] = (byte)config.Timezone[1];
                //DST Status
                Bytes[22] = 0;
                if (config.DST == 1)
                {
                    Bytes[22] = 0x01;
                }
                //Set Time Format
                Bytes[23] = 0;
                // This is the inverse of the reader's table: TimeFormat 1 writes 26, 2 writes 1
                // and other values write 0.
                if (config.TimeFormat == 1)
                {
                    Bytes[23] = 26;
                }
                else if (config.TimeFormat == 2)
                {
                    Bytes[23] = 1;
                }
                // The device clock is cleared and filled only from a positive DeviceDateTime,
                // using the same 1980-based packing as the start time.
                Bytes[24] = 0x00;
                Bytes[25] = 0x00;
                Bytes[26] = 0x00;
                Bytes[27] = 0x00;
                Bytes[28] = 0x00;
                Bytes[29] = 0x00;
                //Device Date time
                if (config.DeviceDateTime > 0)
                {
                    DateTime dt = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    Bytes[24] = (byte)(dt.Year - 1980);
                    Bytes[25] = (byte)dt.Month;
                    Bytes[26] = (byte)dt.Day;
                    Bytes[27] = (byte)dt.Hour;
                    Bytes[28] = (byte)dt.Minute;
                    Bytes[29] = (byte)dt.Second;
                }
                //Temperature Calibration
                short shortTC = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
                // Calibration is scaled to tenths and rounded by Convert.ToInt32, with .5 going to
                // even, then stored low byte first: -1.0 becomes -10, written as 0xF6, 0xFF. A
                // value with more than one decimal, such as 0.25 becoming 2, reads back as 0.2 and
                // fails the exact equality check.
                Bytes[30] = (byte)shortTC;
                Bytes[31] = (byte)(shortTC >> 8);

                //LCD display temperature, humidity, type
                if (config.LCD > -1)
                {
                    // Byte 34 is written only for an LCD of 0 or more. -1 leaves the device's
                    // current value, and the verification also skips LCD in that case.
                    Bytes[34] = (byte)config.LCD; //lcd bit
                }
                //PDF Language
                Bytes[35] = 0;
                // Language byte: zh-CN writes 62, ja writes 26 and anything else writes 0, which
                // the reader reports as en-US.
                if (config.PDFLanguage == "zh-CN")
                {
                    Bytes[35] = 62;
                }
                else if (config.PDFLanguage == "ja")
                {
                    Bytes[35] = 26;
                }
                // Bytes 36 and 39 are reset; 39 is then set to 1 only for PdfTempStop 1.
                Bytes[36] = 0;
                Bytes[39] = 0;
                if (config.PdfTempStop == 1)
                {
                    Bytes[39] = 1;
                }

                //Temperature alarm 1
                int TP_index = 64;
                // Each alarm record is cleared in two six-byte runs, offsets 0-5 and 8-13. The top
                // two delay bytes of each side (6-7 and 14-15) keep their old values unless that
                // side is enabled and rewritten below.
                for (int i = 0; i < 6; i++)
                {
                    Bytes[TP_index + i] = 0;
                }
                for (int i = 0; i < 6; i++)
                {
                    Bytes[TP_index + 8 + i] = 0;
                }
                //U07L100 Temperature alarm 2
                int TP_index2 = 80;
                // The second record at 80 is cleared with the same pattern.
                for (int i = 0; i < 6; i++)
                {
                    Bytes[TP_index2 + i] = 0;
                }
                for (int i = 0; i < 6; i++)
                {
                    Bytes[TP_index2 + 8 + i] = 0;
                }
                // A null or empty list leaves both records cleared, so the reader sees all four
                // alarm sides as disabled, because their enable bytes are not 26.
                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting aLTemp = config.TemperatureAlarmList[0];
                        if (aLTemp.L_Enable)
                        {
                            // 26 is the byte the reader treats as enabled. The mode byte likewise
                            // stores 26 for AlarmType 1 and 0 otherwise.
                            Bytes[TP_index] = 26;                 //Temperature Low Enable
                            Bytes[TP_index + 1] = (aLTemp.L_AlarmType == 1 ? (byte)26 : (byte)0); // Low temperature alarm mode (0: alarm once / 1: repeated)
                            // The threshold is stored in tenths, rounded by Convert.ToInt16 and
                            // written little-endian: -20.0 becomes -200, written as 0x38, 0xFF.
                            // Values whose tenths fall outside the Int16 range throw and end in
                            // false.
                            short TempL = Convert.ToInt16(aLTemp.L * 10.0);
                            Bytes[TP_index + 2] = (byte)TempL;    //Temperature low alarm(2 byte * celsius *10
                            Bytes[TP_index + 3] = (byte)(TempL >> 8);
                            // The long delay is truncated to int and written as four little-endian
                            // bytes, which matches the reader's four-byte unsigned decode.
                            int alarmTimeL = (int)(aLTemp.L_DelayTime);
                            Bytes[TP_index + 4] = (byte)(alarmTimeL);   //Low temperature delay alarm time(4 byte s)
                            Bytes[TP_index + 5] = (byte)(alarmTimeL >> 8);
                            Bytes[TP_index + 6] = (byte)(alarmTimeL >> 16);
                            Bytes[TP_index + 7] = (byte)(alarmTimeL >> 24);
                        }
                        if (aLTemp.H_Enable)
                        {
                            // High side: same encoding as the low side, at offsets 8-15 of the
                            // record.
                            Bytes[TP_index + 8] = 26;                 //Temperature High Enable
                            Bytes[TP_index + 9] = (aLTemp.H_AlarmType == 1 ? (byte)26 : (byte)0); //High temperature alarm mode (0: alarm once / 1: repeated)
                            short TempH = Convert.ToInt16(aLTemp.H * 10.0);
                            Bytes[TP_index + 10] = (byte)TempH;   //Temperature high alarm(2 byte*celsius*10)
                            Bytes[TP_index + 11] = (byte)(TempH >> 8);
                            int alarmTimeH = (int)(aLTemp.H_DelayTime);
                            Bytes[TP_index + 12] = (byte)(alarmTimeH);    //High temperature delayed alarm time(4 bytes)
                            Bytes[TP_index + 13] = (byte)(alarmTimeH >> 8);
                            Bytes[TP_index + 14] = (byte)(alarmTimeH >> 16);
                            Bytes[TP_index + 15] = (byte)(alarmTimeH >> 24);
                        }
                    }
                    // The second record is written only when the list has at least two entries;
                    // otherwise it stays cleared.
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting aLTemp2 = config.TemperatureAlarmList[1];
                        if (aLTemp2.L_Enable)
                        {
                            Bytes[TP_index2] = 26;                 //Temperature Low Enable
                            Bytes[TP_index2 + 1] = (aLTemp2.L_AlarmType == 1 ? (byte)26 : (byte)0); // Low temperature alarm mode (0: alarm once / 1: repeated)
                            // Same tenth-degree rounding and little-endian order as the first
                            // record's low threshold.
                            short TempL = Convert.ToInt16(aLTemp2.L * 10.0);
                            Bytes[TP_index2 + 2] = (byte)TempL;    //Temperature low alarm(2 byte * celsius *10
                            Bytes[TP_index2 + 3] = (byte)(TempL >> 8);
                            int alarmTimeL = (int)(aLTemp2.L_DelayTime);
                            Bytes[TP_index2 + 4] = (byte)(alarmTimeL);   //Low temperature delay alarm time(4 byte s)
                            Bytes[TP_index2 + 5] = (byte)(alarmTimeL >> 8);
                            Bytes[TP_index2 + 6] = (byte)(alarmTimeL >> 16);
                            Bytes[TP_index2 + 7] = (byte)(alarmTimeL >> 24);
                        }
                        if (aLTemp2.H_Enable)
                        {
                            Bytes[TP_index2 + 8] = 26;                 //Temperature High Enable
                            Bytes[TP_index2 + 9] = (aLTemp2.H_AlarmType == 1 ? (byte)26 : (byte)0); //High temperature alarm mode (0: alarm once / 1: repeated)
                            short TempH = Convert.ToInt16(aLTemp2.H * 10.0);
                            Bytes[TP_index2 + 10] = (byte)TempH;   //Temperature high alarm(2 byte*celsius*10)
                            Bytes[TP_index2 + 11] = (byte)(TempH >> 8);
                            int alarmTimeH = (int)(aLTemp2.H_DelayTime);
                            Bytes[TP_index2 + 12] = (byte)(alarmTimeH);    //High temperature delayed alarm time(4 bytes)
                            Bytes[TP_index2 + 13] = (byte)(alarmTimeH >> 8);
                            Bytes[TP_index2 + 14] = (byte)(alarmTimeH >> 16);
                            Bytes[TP_index2 + 15] = (byte)(alarmTimeH >> 24);
                        }
                    }
                }

                // The blocks at 272 and 288 are cleared with the same six-byte pattern; the
                // readers here do not decode them.
                int TH_index = 272;
                for (int i = 0; i < 6; i++)
                {
                    Bytes[TH_index + i] = 0;
                }
                for (int i = 0; i < 6; i++)
                {
                    Bytes[TH_index + 8 + i] = 0;
                }
                int TH_index2 = 288;
                for (int i = 0; i < 6; i++)
                {
                    Bytes[TH_index2 + i] = 0;
                }
                for (int i = 0; i < 6; i++)
                {
                    Bytes[TH_index2 + 8 + i] = 0;
                }

                //PDF Description --120
                byte[] descriptionBytes = null;
                // The description is encoded with the same per-language choice as the reader, so
                // the comparison after writing can match.
                if (config.PDFLanguage == "zh-CN")
                {
                    descriptionBytes = Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ja")
                {
                    descriptionBytes = Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    descriptionBytes = Encoding.ASCII.GetBytes(config.Description);
                }
                if (descriptionBytes != null)
                {
                    // Exactly 120 bytes are written. Shorter text is zero-padded, and the reader
                    // strips that padding. Longer text is cut off, which then fails the
                    // Description check, and the cut can also split a multi-byte character.
                    for (int i = 0; i < 120; i++)
                    {
                        if (i < descriptionBytes.Length)
                        {
                            Bytes[128 + i] = descriptionBytes[i];
                        }
                        else
                        {
                            Bytes[128 + i] = 0;
                        }
                    }
                }
                // The write uses a different first argument from the reads but the same 0x18000
                // address. A false return stops before any verification.
                if (!TZONE.USBLibrary.USBManager.GetInstance().Write(0xce, 0x18000, Bytes))
                {
                    return false;
                }
                //check
                DeviceConfig deviceConfig = GetDeviceConfig();
                // Verification reads the configuration back through GetDeviceConfig. If that
                // returns null, the first field access throws and the catch returns false.
                if (deviceConfig.TemperatureUnit != config.TemperatureUnit) return false;
                if (deviceConfig.TemperatureAlarmList != null)
                {
                    if (deviceConfig.TemperatureAlarmList.Count > 0)
                    {
                        // Alarms are compared with IsSame only when both the device result and the
                        // request have that entry. A request with fewer entries skips that
                        // comparison.
                        AlarmSetting aLTemp = deviceConfig.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                            if (!aLTemp.IsSame(config.TemperatureAlarmList[0]))
                            {
                                return false;
                            }
                    }
                    if (deviceConfig.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting aLTemp2 = deviceConfig.TemperatureAlarmList[1];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1)
                            if (!aLTemp2.IsSame(config.TemperatureAlarmList[1]))
                            {
                                return false;
                            }
                    }
                }
                // The remaining fields are compared with the request one by one, and the first
                // mismatch returns false.
                if (deviceConfig.Interval != config.Interval) return false;
                if (deviceConfig.DelayTime != config.DelayTime) return false;
                if (deviceConfig.Timezone[0] != config.Timezone[0]) return false;
                if (deviceConfig.Timezone[1] != config.Timezone[1]) return false;
                if (deviceConfig.IsButtonStop != config.IsButtonStop) return false;
                // Only the device clock is compared with a tolerance: the two values may differ by
                // up to 5000 in DateTimeUtil timestamp units.
                if (Math.Abs(deviceConfig.DeviceDateTime - config.DeviceDateTime) > 5000) return false;
                if (deviceConfig.TimeFormat != config.TimeFormat) return false;
                // The reader always reports ChartSet 0, so any other requested value returns false
                // here.
                if (deviceConfig.ChartSet != config.ChartSet) return false;
                // This is an exact double comparison; see the rounding note at the calibration
                // write.
                if (deviceConfig.TemperatureCalibration != config.TemperatureCalibration) return false;
                if (deviceConfig.StartTime != config.StartTime) return false;
                if (config.LCD > -1 && deviceConfig.LCD != config.LCD) return false;
                if (deviceConfig.Description != config.Description) return false;
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including the conversion overflows noted above, is logged with
                // the method name and reported as a failed write.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " SetDeviceConfig_U07L => " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get device configuration U02
        /// </summary>
        /// <returns></returns>
        private DeviceConfig GetDeviceConfig_U02()
        {
            // Only TempU02 devices are accepted; the U05 reader has identical decoding with its
            // own type check.
            if (_Device == null || _Device.DType != DeviceType.TempU02) return null;
            try
            {
                byte[] Bytes = null;
                Bytes = new byte[21];
                // U02 uses a short 21-byte block with its own layout: unit at 3, thresholds at
                // 4-7, timezone at 8-9, interval at 12-13, delay at 14 and clock at 15-20.
                if (TZONE.USBLibrary.USBManager.GetInstance().Read(199, 0x3fc0, ref Bytes))
                {
                    DeviceConfig config = new DeviceConfig(_Device);
                    //Temperature Unit
                    if (Bytes[3] == 1)
                    {
                        config.TemperatureUnit = 1;//Fah
                    }
                    //Temperature alarm 
                    double TempL = Bytes[5] * 256 + Bytes[4];
                    double TempH = Bytes[7] * 256 + Bytes[6];
                    // The thresholds use the same signed tenth-degree little-endian encoding as
                    // the U07L alarm records, so 0xFF38 gives -20.0.
                    if (TempL > 32767)
                    {
                        TempL = (TempL - 65536) / 10;
                    }
                    else
                    {
                        TempL = TempL / 10;
                    }
                    if (TempH > 32767)
                    {
                        TempH = (TempH - 65536) / 10;
                    }
                    else
                    {
                        TempH = TempH / 10;
                    }
                    config.TemperatureAlarmList = new List<AlarmSetting>();
                    // The block holds thresholds only, so a single AlarmSetting is built from
                    // them, with the remaining constructor arguments fixed.
                    config.TemperatureAlarmList.Add(new AlarmSetting(true, TempL, true, TempH, 0, -1000L, 0, -1000L));
                    //record time Interval(seconds)
                    config.Interval = Bytes[13] * 256 + Bytes[12];
                    //After start, record delay for(minutes)
                    config.DelayTime = Bytes[14] * 60; //seconds
                    //Timezone
                    int timezone1 = 0;
                    // Same timezone decoding as the U07L reader, but taken from bytes 8 and 9.
                    if (Bytes[8] == 0)
                    {
                        timezone1 = 0;
                    }
                    else if (Bytes[8] >= 244)
                    {
                        timezone1 = ((256 - Bytes[8]) * -1);
                    }
                    else if (Bytes[8] <= 12)
                    {
                        timezone1 = Bytes[8];
                    }
                    config.Timezone[0] = timezone1;
                    int timezone2 = Convert.ToInt32(Bytes[9]);
                    if (timezone2 < 0 || timezone2 > 60)
                    {
                        timezone2 = 0;
                    }
                    config.Timezone[1] = timezone2;

                    //Device Date time
                    try
                    {
                        // The clock fields sit at 15-20. An unparseable date is swallowed and
                        // DeviceDateTime keeps its earlier value.
                        string y = Convert.ToString(Bytes[15] + 1980);
                        string M = Convert.ToString(Bytes[16]);
                        string d = Convert.ToString(Bytes[17]);
                        string h = Convert.ToString(Bytes[18]);
                        string m = Convert.ToString(Bytes[19]);
                        string s = Convert.ToString(Bytes[20]);
                        config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(y + "/" + M + "/" + d + " " + h + ":" + m + ":" + s));//File timestamp
                    }
                    catch (Exception) { }

                    // LCD -1 is the value the U07L writer treats as leave unchanged. The
                    // calibration fields are not decoded from this block and get
                    // AppGlobal.InvalidateNumber.
                    config.LCD = -1; //lcd bit
                    //Temperature Calibration
                    config.TemperatureCalibration = AppGlobal.InvalidateNumber;
                    //Humidity Calibration
                    config.HumidityCalibration = AppGlobal.InvalidateNumber;
                    //PDF Description --120
                    config.Description = "";

                    // Caches a clone in _DeviceConfig and returns that same instance.
                    _DeviceConfig = (DeviceConfig)config.Clone();
                    return _DeviceConfig;
                }
                else
                {
                    // Reached when the USB read reports failure.
                    return null;
                }
            }
            catch (Exception e)
            {
                // Exceptions during decoding are logged with the method name and turned into null.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U02 => " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Get device configuration U02 for v57
        /// </summary>
        /// <returns></returns>
        private DeviceConfig GetDeviceConfig_U02_v57()
        {
            // Accepts the same device type as GetDeviceConfig_U02 but reads a different block.
            if (_Device == null || _Device.DType != DeviceType.TempU02) return null;
            try
            {
                byte[] Bytes = null;
                Bytes = new byte[256];
                // Reads a 256-byte block at an address built from a hex constant. Many fields sit
                // at the same offsets as in the U07L block (3-29, 39 and the first alarm record at
                // 64), plus LogDay at 96-97. There is no repeat flag, alarm mode or delay,
                // calibration, LCD or language byte.
                if (TZONE.USBLibrary.USBManager.GetInstance().Read(0xe8, BytesUtil.BytesToInt(BytesUtil.FromHexString("D0003000")), ref Bytes))
                {
                    DeviceConfig config = new DeviceConfig(_Device);
                    //Temperature Unit
                    if (Bytes[3] == 1)
                    {
                        config.TemperatureUnit = 1;//Fah
                    }
                    //Start Type
                    if (Bytes[4] == 0)
                    {
                        // Same start-mode mapping as the U07L reader: 0 gives -1 and any other
                        // value gives 0.
                        config.StartTime = -1;   //Button Start
                    }
                    else
                    {
                        config.StartTime = 0;    //Delayed Start
                    }
                    //Stop By Button
                    config.IsButtonStop = false;
                    if (Bytes[5] == 1) config.IsButtonStop = true;
                    //record time Interval(seconds)
                    config.Interval = Convert.ToInt32(BitConverter.ToUInt32(Bytes.CloneRange(8, 4), 0));
                    //After start, record delay for(minutes)
                    config.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(Bytes.CloneRange(12, 2), 0)) * 60;//seconds
                    //Start Time
                    try
                    {
                        // Same timed-start decode as the U07L reader, with a parse failure leaving
                        // StartTime at 0.
                        if (Bytes[4] == 1)
                        {
                            string y = (Bytes[14] > 0 ? Convert.ToString(Bytes[14] + 1980) : "2018");
                            string M = Convert.ToString(Bytes[15]).PadLeft(2, '0');
                            string d = Convert.ToString(Bytes[16]).PadLeft(2, '0');
                            string h = Convert.ToString(Bytes[17]).PadLeft(2, '0');
                            string m = Convert.ToString(Bytes[18]).PadLeft(2, '0');
                            string s = Convert.ToString(Bytes[19]).PadLeft(2, '0');
                            int iy = Convert.ToInt32(y);
                            int iM = Convert.ToInt32(M);
                            int id = Convert.ToInt32(d);
                            int ih = Convert.ToInt32(h);
                            int im = Convert.ToInt32(m);
                            int isec = Convert.ToInt32(s);
                            config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(iy + "/" + iM + "/" + id + " " + ih + ":" + im + ":" + isec));//File timestamp
                        }
                    }
                    catch (Exception) { }
                    //Timezone
                    int timezone1 = 0;
                    // Same signed whole-hour decoding of byte 20 as the U07L reader.
                    if (Bytes[20] == 0)
                    {
                        timezone1 = 0;
                    }
                    else if (Bytes[20] >= 244)
                    {
                        timezone1 = ((256 - Bytes[20]) * -1);
                    }
                    else if (Bytes[20] <= 12)
                    {
                        timezone1 = Bytes[20];
                    }
                    config.Timezone[0] = timezone1;
                    int timezone2 = Convert.ToInt32(Bytes[21]);
                    if (timezone2 < 0 || timezone2 > 60)
                    {
                        timezone2 = 0;
                    }
                    config.Timezone[1] = timezone2;
                    //DST Status
                    config.DST = Bytes[22] == 1 ? 1 : 0;
                    //Set Time Format
                    config.TimeFormat = 0;
                    // Same TimeFormat table: 26 gives 1, 1 gives 2 and anything else gives 0.
                    if (Bytes[23] == 26)
                    {
                        config.TimeFormat = 1;
                    }
                    else if (Bytes[23] == 1)
                    {
                        config.TimeFormat = 2;
                    }
                    //Device Date time
                    try
                    {
                        string y = Convert.ToString(Bytes[24] + 1980);
                        string M = Convert.ToString(Bytes[25]);
                        string d = Convert.ToString(Bytes[26]);
                        string h = Convert.ToString(Bytes[27]);
                        string m = Convert.ToString(Bytes[28]);
                        string s = Convert.ToString(Bytes[29]);
                        config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(y + "/" + M + "/" + d + " " + h + ":" + m + ":" + s));//File timestamp
                    }
                    catch (Exception) { }
                    //PDF Language
                    config.PDFLanguage = "en-US";
                    //ChartSet
                    config.ChartSet = 0;
                    //Pdf file type
                    config.FileType = 0;
                    // PdfTempStop is 1 only when byte 39 is exactly 1.
                    config.PdfTempStop = 0;
                    if (Bytes[39] == 1)
                    {
                        config.PdfTempStop = 1;
                    }
                    //Temperature alarm 
                    int TP_index = 64;
                    // Only the enable flags and thresholds of the first record are decoded; modes
                    // and delays stay as a new AlarmSetting has them.
                    AlarmSetting aLTemp = new AlarmSetting();
                    aLTemp.L_Enable = Bytes[TP_index] == 26;
                    double TempL = Bytes[TP_index + 3] * 256 + Bytes[TP_index + 2];
                    if (TempL > 32767)
                    {
                        TempL = (TempL - 65536) / 10;
                    }
                    else
                    {
                        TempL = TempL / 10;
                    }
                    aLTemp.L = TempL;
                    aLTemp.H_Enable = Bytes[TP_index + 8] == 26;
                    double TempH = Bytes[TP_index + 11] * 256 + Bytes[TP_index + 10];
                    if (TempH > 32767)
                    {
                        TempH = (TempH - 65536) / 10;
                    }
                    else
                    {
                        TempH = TempH / 10;
                    }
                    aLTemp.H = TempH;
                    config.TemperatureAlarmList = new List<AlarmSetting>();
                    config.TemperatureAlarmList.Add(aLTemp);
                    //LogDay
                    config.LogDay = Convert.ToInt32(BitConverter.ToUInt16(Bytes.CloneRange(96, 2), 0));
                    //PDF Description --120
                    config.Description = "";

                    // This description is null-terminated: the text ends at the first zero byte in
                    // the 120-byte field, or runs the full 120 bytes if there is none. A leading
                    // zero leaves it empty. With PDFLanguage set to en-US above, the text is
                    // decoded as ASCII.
                    byte[] by = Bytes.CloneRange(128, 120);
                    int pos = by.IndexOf<byte>(0, 0, by.Length);
                    if (pos < 0) pos = by.Length;
                    if (pos > 0)
                    {
                        if (config.PDFLanguage == "zh-CN")
                        {
                            config.Description = Encoding.Default.GetString(by.CloneRange(0, pos));
                        }
                        else if (config.PDFLanguage == "ja")
                        {
                            config.Description = Encoding.GetEncoding("shift_jis").GetString(by.CloneRange(0, pos));
                        }
                        else
                        {
                            config.Description = Encoding.ASCII.GetString(by.CloneRange(0, pos));
                        }
                    }
                    // LCD and the calibrations get the same sentinels as in the U02 reader.
                    config.LCD = -1; //lcd bit
                    //Temperature Calibration
                    config.TemperatureCalibration = AppGlobal.InvalidateNumber;
                    //Humidity Calibration
                    config.HumidityCalibration = AppGlobal.InvalidateNumber;

                    // Caches a clone in _DeviceConfig and returns that same instance.
                    _DeviceConfig = (DeviceConfig)config.Clone();
                    return _DeviceConfig;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // Exceptions during decoding are logged with the method name and turned into null.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U02_v57 => " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Set device configuration U02
        /// </summary>
        /// <param name="config">Device config</param>
        /// <returns>Enable</returns>
        private bool SetDeviceConfig_U02(DeviceConfig config)
        {
            return false;
        }

        /// <summary>
        /// Get device configuration U05
        /// </summary>
        /// <returns></returns>
        private DeviceConfig GetDeviceConfig_U05()
        {
            // Reads the same 21-byte block, with the same layout, as GetDeviceConfig_U02; only the
            // accepted device type differs.
            if (_Device == null || _Device.DType != DeviceType.TempU05) return null;
            try
            {
                byte[] Bytes = null;
                Bytes = new byte[21];
                if (TZONE.USBLibrary.USBManager.GetInstance().Read(199, 0x3fc0, ref Bytes))
                {
                    DeviceConfig config = new DeviceConfig(_Device);
                    //Temperature Unit
                    if (Bytes[3] == 1)
                    {
                        config.TemperatureUnit = 1;//Fah
                    }
                    //Temperature alarm 
                    double TempL = Bytes[5] * 256 + Bytes[4];
                    double TempH = Bytes[7] * 256 + Bytes[6];
                    // Signed tenths, little-endian: a raw 65336 gives (65336 - 65536) / 10 =
                    // -20.0.
                    if (TempL > 32767)
                    {
                        TempL = (TempL - 65536) / 10;
                    }
                    else
                    {
                        TempL = TempL / 10;
                    }
                    if (TempH > 32767)
                    {
                        TempH = (TempH - 65536) / 10;
                    }
                    else
                    {
                        TempH = TempH / 10;
                    }
                    config.TemperatureAlarmList = new List<AlarmSetting>();
                    // A single AlarmSetting is built from the two thresholds, with the remaining
                    // constructor arguments fixed, as in the U02 reader.
                    config.TemperatureAlarmList.Add(new AlarmSetting(true, TempL, true, TempH, 0, -1000L, 0, -1000L));
                    //record time Interval(seconds)
                    config.Interval = Bytes[13] * 256 + Bytes[12];
                    //After start, record delay for(minutes)
                    config.DelayTime = Bytes[14] * 60; //seconds
                    //Timezone
                    int timezone1 = 0;
                    // Byte 8 holds the hour offset: 244-255 are negative, 1-12 positive, and
                    // anything else leaves 0.
                    if (Bytes[8] == 0)
                    {
                        timezone1 = 0;
                    }
                    else if (Bytes[8] >= 244)
                    {
                        timezone1 = ((256 - Bytes[8]) * -1);
                    }
                    else if (Bytes[8] <= 12)
                    {
                        timezone1 = Bytes[8];
                    }
                    config.Timezone[0] = timezone1;
                    int timezone2 = Convert.ToInt32(Bytes[9]);
                    if (timezone2 < 0 || timezone2 > 60)
                    {
                        timezone2 = 0;
                    }
                    config.Timezone[1] = timezone2;

                    //Device Date time
                    try
                    {
                        // The clock sits at bytes 15-20 with a 1980-based year. A parse failure is
                        // swallowed.
                        string y = Convert.ToString(Bytes[15] + 1980);
                        string M = Convert.ToString(Bytes[16]);
                        string d = Convert.ToString(Bytes[17]);
                        string h = Convert.ToString(Bytes[18]);
                        string m = Convert.ToString(Bytes[19]);
                        string s = Convert.ToString(Bytes[20]);
                        config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(y + "/" + M + "/" + d + " " + h + ":" + m + ":" + s));//File timestamp
                    }
                    catch (Exception) { }

                    // Sentinels for the fields this block does not hold.
                    config.LCD = -1; //lcd bit
                    //Temperature Calibration
                    config.TemperatureCalibration = AppGlobal.InvalidateNumber;
                    //Humidity Calibration
                    config.HumidityCalibration = AppGlobal.InvalidateNumber;
                    //PDF Description --120
                    config.Description = "";

                    // Caches a clone in _DeviceConfig and returns that same instance.
                    _DeviceConfig = (DeviceConfig)config.Clone();
                    return _DeviceConfig;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U05 => " + e.Message);
                return null;
            }
        }
    }
}
