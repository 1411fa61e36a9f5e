/*
 * Turns a DeviceConfig into the byte image a TempU03 logger keeps, writes it through USBManager,
 * then reads the configuration back with GetDeviceConfig and compares it field by field, returning
 * true only when every checked field matches. Two writers exist: one whose buffer size and layout
 * depend on the Hardware string, and one that always builds a fixed 304-byte layout.
 * GetDeviceConfig_U04 works in the other direction for TempU04 loggers, decoding a 104-byte image
 * into a new DeviceConfig and caching it in _DeviceConfig. Multi-byte numbers are stored low byte
 * first, temperatures, humidities and calibrations as signed tenths, and dates as year minus 1980
 * plus one byte per field. Each method logs exceptions and returns false or null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using TZONE.USBLibrary;
using TempManage.Model;
using TempManage.Utils;


namespace TempManage.Services
{
    public partial class DeviceService : IDisposable
    {
        /// <summary>
        /// Returns false without writing unless a TempU03 device is connected. The buffer size
        /// follows the Hardware string, and later blocks of bytes are filled only when Hardware is
        /// high enough.
        /// </summary>
        private bool SetDeviceConfig_U03(DeviceConfig config)
        {
            if (_Device == null || _Device.DType != DeviceType.TempU03) { return false; }
            try
            {
                byte[] writeData = new byte[28];
                // Exactly "0100" gives a 92-byte buffer and exactly "0104" a 104-byte one; any
                // other string keeps 28 bytes.
                if (_Device.Hardware == "0100") { writeData = new byte[92]; }
                else if (_Device.Hardware == "0104") { writeData = new byte[104]; }
                else { writeData = new byte[28]; }

                // Bytes 0 to 2 are always these fixed values; byte 3 is 1 for Fahrenheit and 0 for
                // any other unit.
                writeData[0] = 0x5A;
                writeData[1] = 0xA5;
                writeData[2] = 0x01;
                if (config.TemperatureUnit == (int)TemperatureUnit.Fahrenheit) { writeData[3] = 1; }
                else { writeData[3] = 0x00; }


                // The layout has one delay for both temperature limits: the high limit's delay is
                // taken when that limit is written, and the low limit's delay is used only if the
                // high one was not written or its delay was 0.
                int alarmDelayTime = 0;
                if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                {
                    AlarmSetting temp_alarm = config.TemperatureAlarmList[0];
                    // A limit is stored only when it is enabled and above -1000; otherwise its two
                    // bytes stay 0.
                    if (temp_alarm.H_Enable && temp_alarm.H > AppGlobal.InvalidateNumber)
                    {
                        // Tenths in signed 16 bits: 25.3 gives 253, stored as 0xFD, 0x00; -10.5
                        // gives -105, stored as 0x97, 0xFF. A value outside about ±3276.7 makes
                        // Convert.ToInt16 throw, which ends in the catch and returns false.
                        short th = Convert.ToInt16(Math.Round(Convert.ToDouble(temp_alarm.H) * 10, 0));
                        writeData[4] = (byte)th;
                        writeData[5] = (byte)(th >> 8);

                        alarmDelayTime = (int)temp_alarm.H_DelayTime;
                    }
                    if (temp_alarm.L_Enable && temp_alarm.L > AppGlobal.InvalidateNumber)
                    {
                        short tl = Convert.ToInt16(Math.Round(Convert.ToDouble(temp_alarm.L) * 10, 0));
                        writeData[6] = (byte)tl;
                        writeData[7] = (byte)(tl >> 8);

                        if (alarmDelayTime == 0) { alarmDelayTime = (int)temp_alarm.L_DelayTime; }
                    }
                }
                // Only the first humidity pair is written, in bytes 8 to 11; humidity delays and
                // alarm types have no place in this layout.
                if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 0)
                {
                    AlarmSetting humi_alarm = config.HumidityAlarmList[0];

                    if (humi_alarm.H_Enable && humi_alarm.H > AppGlobal.InvalidateNumber)
                    {
                        short hh = Convert.ToInt16(Math.Round(Convert.ToDouble(humi_alarm.H) * 10, 0));
                        writeData[8] = (byte)hh;
                        writeData[9] = (byte)(hh >> 8);
                    }
                    if (humi_alarm.L_Enable && humi_alarm.L > AppGlobal.InvalidateNumber)
                    {
                        short hl = Convert.ToInt16(Math.Round(Convert.ToDouble(humi_alarm.L) * 10, 0));
                        writeData[10] = (byte)hl;
                        writeData[11] = (byte)(hl >> 8);
                    }
                }

                int h_interval = config.Interval;
                // The interval is split into low and high bytes: 600 s gives 600 / 256 = 2 and 600
                // - 512 = 88, so byte 12 = 88 and byte 13 = 2.
                writeData[12] = (byte)(h_interval - ((h_interval / 256) * 256));
                writeData[13] = (byte)(h_interval / 256);

                // Seconds become whole minutes in one byte: 300 s gives 5 and 90 s gives 1, since
                // integer division drops the remainder.
                short delay_time = Convert.ToInt16(config.DelayTime / 60);
                writeData[14] = (byte)delay_time;

                // Time-zone hours go into one byte as a signed value: -5 gives 256 - 5 = 251, and
                // 0 gives 256, which the byte cast wraps to 0.
                int start_zone = config.Timezone[0];
                if (start_zone > 0)
                {
                    writeData[15] = (byte)start_zone;
                }
                else
                {
                    writeData[15] = (byte)(256 + start_zone);
                }

                // The shared alarm delay chosen above goes into bytes 16 and 17, low byte first.
                writeData[16] = (byte)alarmDelayTime;
                writeData[17] = (byte)(alarmDelayTime >> 8);

                writeData[18] = 0x00;
                if (config.IsButtonStop)
                { writeData[18] = 1; }
                else
                { writeData[18] = 0; }

                writeData[19] = 0x00;
                // Byte 19 is 0x3E only for exactly "zh-CN" and 0 for any other language.
                if (config.PDFLanguage == "zh-CN")
                {
                    writeData[19] = 0x3E;
                }
                else
                {
                    writeData[19] = 0x00;
                }

                // The clock is stored from byte 20 as year minus 1980 and then month, day, hour,
                // minute and second, one byte each.
                DateTime deviceDateTime = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                writeData[20] = (byte)(deviceDateTime.Year - 1980);
                writeData[21] = (byte)(deviceDateTime.Month);
                writeData[22] = (byte)(deviceDateTime.Day);
                writeData[23] = (byte)(deviceDateTime.Hour);
                writeData[24] = (byte)(deviceDateTime.Minute);
                writeData[25] = (byte)(deviceDateTime.Second);

                // Hardware is parsed as a decimal number, so "0100" is 100 and "0104" is 104; a
                // non-numeric string throws, which ends in the catch and returns false.
                if (Convert.ToInt32(_Device.Hardware) >= Convert.ToInt32("0100"))
                {
                    writeData[28] = (byte)config.Timezone[1];
                    // Time-zone minutes go raw into byte 28; byte 29 holds the time format as
                    // 0x01, 0x1A or 0, and byte 30 is 0x1A only when ChartSet is 1.
                    if (config.TimeFormat == (int)TimeFormat._12) { writeData[29] = 0x01; }
                    else if (config.TimeFormat == (int)TimeFormat._24) { writeData[29] = 0x1A; }
                    else { writeData[29] = 0x00; }

                    writeData[30] = 0x00;
                    if (config.ChartSet == 1) { writeData[30] = 0x1A; }

                    // Only hardware exactly "0100" stores the description, from byte 36 in the
                    // system default encoding.
                    if (_Device.Hardware == "0100")
                    {
                        byte[] dBytes = System.Text.Encoding.Default.GetBytes(config.Description);
                        for (int k = 0; k < dBytes.Length; k++)
                        {
                            writeData[36 + k] = dBytes[k];
                        }
                    }
                }

                // From "0104" on, bytes 32 to 35 hold the calibrations, bytes 36 to 41 the timed
                // start and byte 42 the LCD value, so the description moves to byte 48.
                if (Convert.ToInt32(_Device.Hardware) >= Convert.ToInt32("0104"))
                {
                    // Tenths again, but Convert.ToInt32 rounds to the nearest integer with ties to
                    // even; the -1000 default becomes -10000, which still fits in 16 bits.
                    short temp_cal = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
                    writeData[32] = (byte)temp_cal;
                    writeData[33] = (byte)(temp_cal >> 8);

                    short humi_cal = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.HumidityCalibration) * 10));
                    writeData[34] = (byte)humi_cal;
                    writeData[35] = (byte)(humi_cal >> 8);

                    // The start date and time are written only for a positive timestamp; otherwise
                    // bytes 36 to 41 stay 0.
                    if (config.StartTime > 0)
                    {
                        deviceDateTime = DateTimeUtil.GetDateTime(config.StartTime);
                        writeData[36] = (byte)(deviceDateTime.Year - 1980);
                        writeData[37] = (byte)(deviceDateTime.Month);
                        writeData[38] = (byte)(deviceDateTime.Day);
                        writeData[39] = (byte)(deviceDateTime.Hour);
                        writeData[40] = (byte)(deviceDateTime.Minute);
                        writeData[41] = (byte)(deviceDateTime.Second);
                    }

                    // The default LCD of -1 leaves byte 42 at 0.
                    if (config.LCD > -1)
                    {
                        writeData[42] = (byte)config.LCD;
                    }

                    // Byte 43 is 1 for any StartTime of 0 or more and 0 for the -1 default;
                    // GetDeviceConfig_U04 reads this byte and sets StartTime back to -1 when it is
                    // 0.
                    writeData[43] = (byte)(config.StartTime > -1 ? 1 : 0);

                    byte[] dBytes2 = null;

                    // Chinese text uses the system default encoding and every other language
                    // ASCII, where each non-ASCII character becomes '?'.
                    if (config.PDFLanguage == "zh-CN")
                    {
                        dBytes2 = System.Text.Encoding.Default.GetBytes(config.Description);
                    }
                    else
                    {
                        dBytes2 = System.Text.Encoding.ASCII.GetBytes(config.Description);
                    }

                    if (dBytes2 != null)
                    {
                        for (int k = 0; k < dBytes2.Length; k++)
                        {
                            writeData[48 + k] = dBytes2[k];
                        }
                    }
                }

                // Hardware of "0100" or higher and older hardware are written with different Write
                // arguments, chosen by the same numeric comparison.
                if (Convert.ToInt32(_Device.Hardware) >= Convert.ToInt32("0100"))
                {
                    if (!USBManager.GetInstance().Write(0xce, 0x18000, writeData)) { return false; }
                }
                else
                {
                    if (!USBManager.GetInstance().Write(0x3d, 0x14000, writeData)) { return false; }
                }


                // A successful write is not enough: the configuration is read back, and any
                // mismatch below makes the method return false.
                DeviceConfig backDC = GetDeviceConfig();

                if (backDC.TemperatureUnit != config.TemperatureUnit) { return false; }

                // Only the first alarm pair is compared, and only when both lists have one; IsSame
                // ignores the values of limits that are disabled.
                if (backDC.TemperatureAlarmList != null && backDC.TemperatureAlarmList.Count > 0)
                {
                    AlarmSetting backTemperatureAlarm = backDC.TemperatureAlarmList[0];
                    if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0 && !backTemperatureAlarm.IsSame(config.TemperatureAlarmList[0])) { return false; }
                }

                if (backDC.HumidityAlarmList != null && backDC.HumidityAlarmList.Count > 0)
                {
                    AlarmSetting backHumidityAlarm = backDC.HumidityAlarmList[0];
                    if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 0 && !backHumidityAlarm.IsSame(config.HumidityAlarmList[0])) { return false; }
                }

                if (backDC.Interval != config.Interval) { return false; }
                if (backDC.DelayTime != config.DelayTime) { return false; }
                if (backDC.Timezone[0] != config.Timezone[0] || backDC.Timezone[1] != config.Timezone[1]) { return false; }
                if (backDC.IsButtonStop != config.IsButtonStop) { return false; }
                // The clock may differ by up to 5000 ms, since time passes between building the
                // buffer and reading it back and the device stores only whole seconds.
                if (Math.Abs(backDC.DeviceDateTime - config.DeviceDateTime) > 5000) { return false; }
                if (backDC.TimeFormat != config.TimeFormat) { return false; }
                if (backDC.ChartSet != config.ChartSet) { return false; }
                if (backDC.TemperatureCalibration != config.TemperatureCalibration) { return false; }
                if (backDC.HumidityCalibration != config.HumidityCalibration) { return false; }
                if (backDC.StartTime != config.StartTime) { return false; }
                // The LCD value is compared only when the caller set one; the -1 default skips
                // this check.
                if (config.LCD > -1 && backDC.LCD != config.LCD) { return false; }
                if (backDC.Description != config.Description) { return false; }

                return true;
            }
            catch (Exception ee)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " " + "SetDeviceConfig_U03 => " + ee.Message);
                return false;
            }
        }

        /// <summary>
        /// Same contract as SetDeviceConfig_U03, but the layout is always 304 bytes and written
        /// with one set of Write arguments, with no branching on Hardware.
        /// </summary>
        private bool SetDeviceConfig_U03_v5(DeviceConfig config)
        {
            if (_Device == null || _Device.DType != DeviceType.TempU03) { return false; }
            try
            {
                byte[] writeData = new byte[304];
                
                writeData[0] = 0x5A;
                writeData[1] = 0xA5;
                writeData[2] = 0x01;
                
                // Temperature Unit
                if (config.TemperatureUnit == (int)TemperatureUnit.Fahrenheit) { writeData[3] = 1; }
                else { writeData[3] = 0x00; }
                
                // Start By Button
                writeData[4] = 0x00;
                // Byte 4 is 1 whenever a positive StartTime is set, and 0 otherwise.
                if (config.StartTime > 0) { writeData[4] = 1; }
                
                // Stop By Button
                writeData[5] = 0x00;
                if (config.IsButtonStop) { writeData[5] = 1; }
                
                // Start by press button or device running
                writeData[6] = 0x01;
                // Byte 6 starts at 1 and becomes 0 only when RepeateStart is 1; the -1 default and
                // 0 both leave it at 1.
                if (config.RepeateStart == 1) { writeData[6] = 0; }
                
                // Recording Interval
                byte[] interval_bytes = BitConverter.GetBytes(Convert.ToUInt32(config.Interval));
                // The interval takes four bytes in BitConverter's order, which is low byte first
                // on little-endian machines. The -1 default makes Convert.ToUInt32 throw, so the
                // method logs and returns false unless an interval was set.
                writeData[8] = interval_bytes[0];
                writeData[9] = interval_bytes[1];
                writeData[10] = interval_bytes[2];
                writeData[11] = interval_bytes[3];

                // Delay in whole minutes, here in 16 bits: 300 s gives 5, stored as 5, 0. A delay
                // of -60 s or less makes Convert.ToUInt16 throw and the method return false.
                ushort delay_time = Convert.ToUInt16(config.DelayTime / 60);
                writeData[12] = (byte)delay_time;
                writeData[13] = (byte)(delay_time >> 8);
 
                writeData[14] = 0x00;
                writeData[15] = 0x00;
                writeData[16] = 0x00;
                writeData[17] = 0x00;
                writeData[18] = 0x00;
                writeData[19] = 0x00;
                // The timed start uses the same year-minus-1980 byte format as the clock; without
                // a positive StartTime all six bytes stay 0.
                if (config.StartTime > 0)
                {
                    DateTime deviceDateTime = DateTimeUtil.GetDateTime(config.StartTime);
                    writeData[14] = (byte)(deviceDateTime.Year - 1980);
                    writeData[15] = (byte)(deviceDateTime.Month);
                    writeData[16] = (byte)(deviceDateTime.Day);
                    writeData[17] = (byte)(deviceDateTime.Hour);
                    writeData[18] = (byte)(deviceDateTime.Minute);
                    writeData[19] = (byte)(deviceDateTime.Second);
                }

                // Same hour encoding as the older layout: -5 is stored as 251, and 0 wraps from
                // 256 to 0.
                int start_zone = config.Timezone[0];
                if (start_zone > 0)
                {
                    writeData[20] = (byte)start_zone;
                }
                else
                {
                    writeData[20] = (byte)(256 + start_zone);
                }

                // Minutes are stored as a raw byte, so a negative value would wrap.
                writeData[21] = (byte)config.Timezone[1];

                writeData[22] = 0x00;
                // Byte 22 is 1 only when DST is exactly 1.
                if (config.DST == 1) { writeData[22] = 1; }

                writeData[23] = 0x00;
                // The codes match the older layout: 0x1A for 24-hour, 0x01 for 12-hour, and 0 for
                // anything else.
                if (config.TimeFormat == (int)TimeFormat._24) { writeData[23] = 0x1A; }
                else if (config.TimeFormat == (int)TimeFormat._12) { writeData[23] = 0x01; }
                
                writeData[24] = 0x00;
                writeData[25] = 0x00;
                writeData[26] = 0x00;
                writeData[27] = 0x00;
                writeData[28] = 0x00;
                writeData[29] = 0x00;
                // The clock is written only for a positive timestamp; a 0 or negative
                // DeviceDateTime leaves bytes 24 to 29 at 0.
                if (config.DeviceDateTime > 0)
                {
                    DateTime deviceDateTime = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    writeData[24] = (byte)(deviceDateTime.Year - 1980);
                    writeData[25] = (byte)(deviceDateTime.Month);
                    writeData[26] = (byte)(deviceDateTime.Day);
                    writeData[27] = (byte)(deviceDateTime.Hour);
                    writeData[28] = (byte)(deviceDateTime.Minute);
                    writeData[29] = (byte)(deviceDateTime.Second);
                }

                // Calibrations are signed tenths in bytes 30 to 33, with the same rounding and the
                // same -1000 to -10000 default as the older layout.
                short temp_cal = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
                writeData[30] = (byte)temp_cal;
                writeData[31] = (byte)(temp_cal >> 8);

                short humi_cal = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.HumidityCalibration) * 10));
                writeData[32] = (byte)humi_cal;
                writeData[33] = (byte)(humi_cal >> 8);

                writeData[34] = 0x00;
                // Only a positive LCD is stored, so both 0 and the -1 default give 0.
                if (config.LCD > 0) { writeData[34] = (byte)config.LCD; }

                // PDF Language
                writeData[35] = 0x00;
                // Byte 35 is 0x3E for "zh-CN", 0x1A for "ja" and 0 for any other language.
                if (config.PDFLanguage == "zh-CN")  /* C */
                {
                    writeData[35] = 0x3E;
                }
                else if (config.PDFLanguage == "ja") /* J */
                {
                    writeData[35] = 0x1A;
                }

                writeData[36] = 0x00;
                if (config.ChartSet == 1) { writeData[36] = 0x1A; }

                // File Type
                writeData[37] = 0x00;
                // Only FileType 1 or 2 is stored; any other value gives 0.
                if (config.FileType == 1) { writeData[37] = 0x01; }
                else if (config.FileType == 2) { writeData[37] = 0x02; }

                writeData[39] = 0x00;
                // Byte 39 is 1 only when PdfTempStop is exactly 1.
                if (config.PdfTempStop == 1)
                {
                    writeData[39] = 1;
                }

                // 64 Temperature Alarm
                int temp_alarm_index = 64;
                // Each alarm slot is 16 bytes: the low limit at +0 to +7 and the high limit at +8
                // to +15. Each half holds an enable flag 0x1A, a type flag that is 0x1A only for
                // AlarmType.Protect, two bytes of tenths and a four-byte delay, low byte first.
                for (int i = 0; i < 8; i++) { writeData[temp_alarm_index + i] = 0x00; }
                for (int i = 0; i < 8; i++) { writeData[temp_alarm_index + 8 + i] = 0x00; }
                // 80 Temperature Alarm 2
                int temp_alarm2_index = 80;
                for (int i = 0; i < 8; i++) { writeData[temp_alarm2_index + i] = 0x00; }
                for (int i = 0; i < 8; i++) { writeData[temp_alarm2_index + 8 + i] = 0x00; }

                // List entry 0 goes to offset 64 and entry 1 to offset 80; further entries are
                // ignored, and a null or empty list leaves both slots zero.
                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting temp_alarm = config.TemperatureAlarmList[0];
                        if (temp_alarm.L_Enable)
                        {
                            writeData[temp_alarm_index] = 0x1A;
                            writeData[temp_alarm_index + 1] = (temp_alarm.L_AlarmType == (int)AlarmType.Protect ? (byte)0x1A : (byte)0x00);

                            // Unlike the older layout there is no -1000 check: an enabled limit is
                            // written as it is, so -1000 would be stored as -10000.
                            short tl = Convert.ToInt16(temp_alarm.L * 10);
                            writeData[temp_alarm_index + 2] = (byte)tl;
                            writeData[temp_alarm_index + 3] = (byte)(tl >> 8);

                            // The long delay is cut to int and then stored as four bytes.
                            int alarm_delay_time = (int)temp_alarm.L_DelayTime;
                            writeData[temp_alarm_index + 4] = (byte)alarm_delay_time;
                            writeData[temp_alarm_index + 5] = (byte)(alarm_delay_time >> 8);
                            writeData[temp_alarm_index + 6] = (byte)(alarm_delay_time >> 16);
                            writeData[temp_alarm_index + 7] = (byte)(alarm_delay_time >> 24);
                        }
                        if (temp_alarm.H_Enable)
                        {
                            writeData[temp_alarm_index + 8] = 0x1A;
                            writeData[temp_alarm_index + 9] = (temp_alarm.H_AlarmType == (int)AlarmType.Protect ? (byte)0x1A : (byte)0x00);

                            short th = Convert.ToInt16(temp_alarm.H * 10);
                            writeData[temp_alarm_index + 10] = (byte)th;
                            writeData[temp_alarm_index + 11] = (byte)(th >> 8);

                            int alarm_delay_time = (int)temp_alarm.H_DelayTime;
                            writeData[temp_alarm_index + 12] = (byte)alarm_delay_time;
                            writeData[temp_alarm_index + 13] = (byte)(alarm_delay_time >> 8);
                            writeData[temp_alarm_index + 14] = (byte)(alarm_delay_time >> 16);
                            writeData[temp_alarm_index + 15] = (byte)(alarm_delay_time >> 24);
                        }
                    }
                    // The second pair fills the slot at offset 80 the same way; it is read only
                    // when the list has at least two entries.
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting temp_alarm_2 = config.TemperatureAlarmList[1];
                        if (temp_alarm_2.L_Enable)
                        {
                            writeData[temp_alarm2_index] = 0x1A;
                            writeData[temp_alarm2_index + 1] = (temp_alarm_2.L_AlarmType == (int)AlarmType.Protect ? (byte)0x1A : (byte)0x00);

                            short tl_2 = Convert.ToInt16(temp_alarm_2.L * 10);
                            writeData[temp_alarm2_index + 2] = (byte)tl_2;
                            writeData[temp_alarm2_index + 3] = (byte)(tl_2 >> 8);

                            int alarm_delay_time_2 = (int)temp_alarm_2.L_DelayTime;
                            writeData[temp_alarm2_index + 4] = (byte)alarm_delay_time_2;
                            writeData[temp_alarm2_index + 5] = (byte)(alarm_delay_time_2 >> 8);
                            writeData[temp_alarm2_index + 6] = (byte)(alarm_delay_time_2 >> 16);
                            writeData[temp_alarm2_index + 7] = (byte)(alarm_delay_time_2 >> 24);
                        }
                        if (temp_alarm_2.H_Enable)
                        {
                            writeData[temp_alarm2_index + 8] = 0x1A;
                            writeData[temp_alarm2_index + 9] = (temp_alarm_2.H_AlarmType == (int)AlarmType.Protect ? (byte)0x1A : (byte)0x00);

                            short th_2 = Convert.ToInt16(temp_alarm_2.H * 10);
                            writeData[temp_alarm2_index + 10] = (byte)th_2;
                            writeData[temp_alarm2_index + 11] = (byte)(th_2 >> 8);

                            int alarm_delay_time_2 = (int)temp_alarm_2.H_DelayTime;
                            writeData[temp_alarm2_index + 12] = (byte)alarm_delay_time_2;
                            writeData[temp_alarm2_index + 13] = (byte)(alarm_delay_time_2 >> 8);
                            writeData[temp_alarm2_index + 14] = (byte)(alarm_delay_time_2 >> 16);
                            writeData[temp_alarm2_index + 15] = (byte)(alarm_delay_time_2 >> 24);
                        }
                    }
                }

                // 272 Humidity Alarm
                int humi_alarm_index = 272;
                // The humidity slots at 272 and 288 use the same 16-byte format as the temperature
                // slots.
                for (int i = 0; i < 8; i++) { writeData[humi_alarm_index + i] = 0x00; }
                for (int i = 0; i < 8; i++) { writeData[humi_alarm_index + 8 + i] = 0x00; }
                // 288 Humidity Alarm 2
                int humi_alarm2_index = 288;
                for (int i = 0; i < 8; i++) { writeData[humi_alarm2_index + i] = 0x00; }
                for (int i = 0; i < 8; i++) { writeData[humi_alarm2_index + 8 + i] = 0x00; }

                // Humidity entry 0 goes to 272 and entry 1 to 288; a null list leaves both zero.
                if (config.HumidityAlarmList != null)
                {
                    if (config.HumidityAlarmList.Count > 0)
                    {
                        AlarmSetting humi_alarm = config.HumidityAlarmList[0];
                        if (humi_alarm.L_Enable)
                        {
                            writeData[humi_alarm_index] = 0x1A;
                            writeData[humi_alarm_index + 1] = (humi_alarm.L_AlarmType == (int)AlarmType.Protect ? (byte)0x1A : (byte)0x00);

                            short hl = Convert.ToInt16(humi_alarm.L * 10);
                            writeData[humi_alarm_index + 2] = (byte)hl;
                            writeData[humi_alarm_index + 3] = (byte)(hl >> 8);

                            int alarm_delay_time = (int)humi_alarm.L_DelayTime;
                            writeData[humi_alarm_index + 4] = (byte)alarm_delay_time;
                            writeData[humi_alarm_index + 5] = (byte)(alarm_delay_time >> 8);
                            writeData[humi_alarm_index + 6] = (byte)(alarm_delay_time >> 16);
                            writeData[humi_alarm_index + 7] = (byte)(alarm_delay_time >> 24);
                        }
                        if (humi_alarm.H_Enable)
                        {
                            writeData[humi_alarm_index + 8] = 0x1A;
                            writeData[humi_alarm_index + 9] = (humi_alarm.H_AlarmType == (int)AlarmType.Protect ? (byte)0x1A : (byte)0x00);

                            short hh = Convert.ToInt16(humi_alarm.H * 10);
                            writeData[humi_alarm_index + 10] = (byte)hh;
                            writeData[humi_alarm_index + 11] = (byte)(hh >> 8);

                            int alarm_delay_time = (int)humi_alarm.H_DelayTime;
                            writeData[humi_alarm_index + 12] = (byte)alarm_delay_time;
                            writeData[humi_alarm_index + 13] = (byte)(alarm_delay_time >> 8);
                            writeData[humi_alarm_index + 14] = (byte)(alarm_delay_time >> 16);
                            writeData[humi_alarm_index + 15] = (byte)(alarm_delay_time >> 24);
                        }
                    }
                    if (config.HumidityAlarmList.Count > 1)
                    {
                        AlarmSetting humi_alarm_2 = config.HumidityAlarmList[1];
                        if (humi_alarm_2.L_Enable)
                        {
                            writeData[humi_alarm2_index] = 0x1A;
                            writeData[humi_alarm2_index + 1] = (humi_alarm_2.L_AlarmType == (int)AlarmType.Protect ? (byte)0x1A : (byte)0x00);

                            short hl_2 = Convert.ToInt16(humi_alarm_2.L * 10);
                            writeData[humi_alarm2_index + 2] = (byte)hl_2;
                            writeData[humi_alarm2_index + 3] = (byte)(hl_2 >> 8);

                            int alarm_delay_time_2 = (int)humi_alarm_2.L_DelayTime;
                            writeData[humi_alarm2_index + 4] = (byte)alarm_delay_time_2;
                            writeData[humi_alarm2_index + 5] = (byte)(alarm_delay_time_2 >> 8);
                            writeData[humi_alarm2_index + 6] = (byte)(alarm_delay_time_2 >> 16);
                            writeData[humi_alarm2_index + 7] = (byte)(alarm_delay_time_2 >> 24);
                        }
                        if (humi_alarm_2.H_Enable)
                        {
                            writeData[humi_alarm2_index + 8] = 0x1A;
                            writeData[humi_alarm2_index + 9] = (humi_alarm_2.H_AlarmType == (int)AlarmType.Protect ? (byte)0x1A : (byte)0x00);

                            short hh_2 = Convert.ToInt16(humi_alarm_2.H * 10);
                            writeData[humi_alarm2_index + 10] = (byte)hh_2;
                            writeData[humi_alarm2_index + 11] = (byte)(hh_2 >> 8);

                            int alarm_delay_time_2 = (int)humi_alarm_2.H_DelayTime;
                            writeData[humi_alarm2_index + 12] = (byte)alarm_delay_time_2;
                            writeData[humi_alarm2_index + 13] = (byte)(alarm_delay_time_2 >> 8);
                            writeData[humi_alarm2_index + 14] = (byte)(alarm_delay_time_2 >> 16);
                            writeData[humi_alarm2_index + 15] = (byte)(alarm_delay_time_2 >> 24);
                        }
                    }
                }

                // Data Log Store Day
                writeData[96] = 0x00;
                // Bytes 96 and 97 hold LogDay, low byte first, and only when it is positive;
                // otherwise they stay 0.
                writeData[97] = 0x00;
                if (config.LogDay > 0)
                {
                    short log_day = Convert.ToInt16(config.LogDay);
                    writeData[96] = (byte)log_day;
                    writeData[97] = (byte)(log_day >> 8);
                }

                // PDF Password
                for (int j = 0; j < 6; j++)
                {
                    // The six password bytes are zero unless a replacement is written below.
                    writeData[98 + j] = 0x00;
                }
                // A password is stored only when it is exactly six characters and not all
                // whitespace, in ASCII; any other length leaves six zero bytes.
                if (!string.IsNullOrWhiteSpace(config.PDFPassword) && config.PDFPassword.Length == 6)
                {
                    byte[] pdfPwdBytes = System.Text.Encoding.ASCII.GetBytes(config.PDFPassword);
                    for (int j = 0; j < 6; j++)
                    {
                        if (j < pdfPwdBytes.Length)
                        {
                            writeData[98 + j] = pdfPwdBytes[j];
                        }
                        else
                        {
                            writeData[98 + j] = 0x00;
                        }
                    }
                }

                // Description
                byte[] dBytes = null;
                // The encoding follows the language: system default for "zh-CN", Shift-JIS for
                // "ja", and ASCII for any other, where non-ASCII characters become '?'.
                if (config.PDFLanguage == "zh-CN")
                {
                    dBytes = System.Text.Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ja")
                {
                    dBytes = System.Text.Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    dBytes = System.Text.Encoding.ASCII.GetBytes(config.Description);
                }

                if (dBytes != null)
                {
                    // The description field is fixed at 120 bytes, 128 to 247: longer text is cut
                    // at 120 bytes and shorter text padded with zeros.
                    for (int k = 0; k < 120; k++)
                    {
                        if (k < dBytes.Length)
                        {
                            writeData[128 + k] = dBytes[k];
                        }
                        else
                        {
                            writeData[128 + k] = 0x00;
                        }
                    }
                }

                // A failed write returns false at once, without the read-back.
                if (!USBManager.GetInstance().Write(0xce, 0x3f000, writeData)) { return false; }

                // Read back for the same field checks as the older writer.
                DeviceConfig backDC = GetDeviceConfig();

                if (backDC.TemperatureUnit != config.TemperatureUnit) { return false; }

                if (backDC.TemperatureAlarmList != null && backDC.TemperatureAlarmList.Count > 0)
                {
                    AlarmSetting backTemperatureAlarm = backDC.TemperatureAlarmList[0];
                    if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0 
                        && !backTemperatureAlarm.IsSame(config.TemperatureAlarmList[0])) { return false; }
                }
                if (backDC.HumidityAlarmList != null && backDC.HumidityAlarmList.Count > 0)
                {
                    AlarmSetting backHumidityAlarm = backDC.HumidityAlarmList[0];
                    if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 0 
                        && !backHumidityAlarm.IsSame(config.HumidityAlarmList[0])) { return false; }
                }

                // RepeateStart and PdfTempStop are checked here as well; LogDay, FileType, DST,
                // PDFPassword and PDFLanguage are written but never compared.
                if (backDC.Interval != config.Interval) { return false; }
                if (backDC.DelayTime != config.DelayTime) { return false; }
                if (backDC.Timezone[0] != config.Timezone[0] || backDC.Timezone[1] != config.Timezone[1]) { return false; }
                if (backDC.IsButtonStop != config.IsButtonStop) { return false; }
                if (backDC.RepeateStart != config.RepeateStart) { return false; }
                if (backDC.PdfTempStop != config.PdfTempStop) { return false; }
                // Same 5000 ms tolerance on the clock as the older writer.
                if (Math.Abs(backDC.DeviceDateTime - config.DeviceDateTime) > 5000) { return false; }
                if (backDC.TimeFormat != config.TimeFormat) { return false; }
                if (backDC.ChartSet != config.ChartSet) { return false; }
                if (backDC.TemperatureCalibration != config.TemperatureCalibration) { return false; }
                if (backDC.HumidityCalibration != config.HumidityCalibration) { return false; }
                if (backDC.StartTime != config.StartTime) { return false; }
                if (config.LCD > -1 && backDC.LCD != config.LCD) { return false; }
                if (backDC.Description != config.Description) { return false; }
                
                return true;
            }
            catch (Exception ee)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " " + "SetDeviceConfig_U03_v5 => " + ee.Message);
                return false;
            }
        }


        /// <summary>
        /// Decodes the 104-byte image of a TempU04 logger with the same offsets that the U03 writer
        /// uses from hardware "0104" on; it returns null when no TempU04 is connected, the read
        /// fails or any exception occurs.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U04()
        {
            if (_Device == null || _Device.DType != DeviceType.TempU04) { return null; }
            try
            {
                byte[] readData = null;
                readData = new byte[104];
                // A failed USB read returns null at once.
                if (!USBManager.GetInstance().Read((byte)0xEC, 0x18000, ref readData)) { return null; }

                // The object starts from the constructor's sentinels and the connected device's
                // identity, and is then filled from the bytes.
                DeviceConfig dc = new DeviceConfig(_Device);

                // Only the value 1 sets Fahrenheit; otherwise TemperatureUnit keeps its default of
                // 0.
                if (readData[3] == 1) { dc.TemperatureUnit = (int)TemperatureUnit.Fahrenheit; }

                // Each limit is a 16-bit value, low byte first, made signed by hand: bytes 0x97,
                // 0xFF give 65431, which is above 32767, so (65431 - 65536) / 10 = -10.5; bytes
                // 0xFD, 0x00 give 253, or 25.3.
                double alarm_high = (readData[5] * 256 + readData[4]);
                double alarm_low = (readData[7] * 256 + readData[6]);
                if (alarm_high > 32767) { alarm_high = (alarm_high - 65536) / 10; } else { alarm_high = alarm_high / 10; }
                if (alarm_low > 32767) { alarm_low = (alarm_low - 65536) / 10; } else { alarm_low = alarm_low / 10; }

                // The interval comes from two bytes, and the delay byte holds minutes, so 5
                // becomes 300 seconds.
                dc.Interval = (readData[13] * 256 + readData[12]);
                dc.DelayTime = readData[14] * 60;
                double zone = 0;
                // Hour byte: 0 gives 0, 244 to 255 give -12 to -1 (251 gives -5), and 1 to 12 give
                // themselves; any value from 13 to 243 falls through and leaves 0.
                if (readData[15] == 0)
                {
                    zone = 0;
                }
                else if (readData[15] >= 244)
                {
                    zone = (256 - readData[15]) * (-1); // < 0
                }
                else if (readData[15] <= 12)
                {
                    zone = (readData[15]); // > 0
                }
                dc.Timezone[0] = (int)zone;

                // The one stored delay is given to both limits, and both limits are always enabled
                // with the Warn type, since this layout holds no flags for them.
                int alarm_delay_time = (readData[17] * 256 + readData[16]);
                dc.TemperatureAlarmList = new List<AlarmSetting>();
                dc.TemperatureAlarmList.Add(new AlarmSetting(true, alarm_low, true, alarm_high, (int)AlarmType.Warn, alarm_delay_time, (int)AlarmType.Warn, alarm_delay_time));

                dc.IsButtonStop = false;
                if (readData[18] == 1) { dc.IsButtonStop = true; }

                // 0x3E gives "zh-CN"; every other value is read as "en-US".
                if (readData[19] == 0x3E)
                {
                    dc.PDFLanguage = "zh-CN";
                }
                else
                {
                    dc.PDFLanguage = "en-US";
                }

                // The clock is rebuilt as a "y/M/d h:m:s" string and parsed with
                // Convert.ToDateTime, which uses the current culture. If parsing fails the error
                // is swallowed and DeviceDateTime keeps its default of 0.
                string y = Convert.ToString(readData[20] + 1980);
                string M = Convert.ToString(readData[21]);
                string d = Convert.ToString(readData[22]);
                string h = Convert.ToString(readData[23]);
                string m = Convert.ToString(readData[24]);
                string s = Convert.ToString(readData[25]);
                try
                {
                    dc.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(y + "/" + M + "/" + d + " " + h + ":" + m + ":" + s));
                }
                catch (Exception) { }

                // Minutes above 60 are reset to 0; a byte can never be below 0.
                int zone2 = Convert.ToInt32(readData[28]);
                if (zone2 < 0 || zone2 > 60) { zone2 = 0; }
                dc.Timezone[1] = zone2;

                // 0x1A gives 24-hour and 0x01 gives 12-hour; any other byte leaves 0.
                dc.TimeFormat = 0;
                if (readData[29] == 0x1A) { dc.TimeFormat = (int)TimeFormat._24; }
                else if (readData[29] == 0x01) { dc.TimeFormat = (int)TimeFormat._12; }

                if (readData[30] == 0x1A) { dc.ChartSet = 1; }

                // The two calibration bytes are joined as hex, high byte first, and parsed as
                // signed 16 bits: byte 32 = 0x9C and byte 33 = 0xFF give "FF9C", or -100, so
                // -10.0. HumidityCalibration is not read here and keeps -1000.
                Int16 temp_cal = Convert.ToInt16(BitConverter.ToString(readData, 33, 1).PadLeft(2, '0') + BitConverter.ToString(readData, 32, 1).PadLeft(2, '0'), 16);
                dc.TemperatureCalibration = Convert.ToDouble(temp_cal) / 10;

                try
                {
                    // A zero year byte falls back to a fixed year string; if the fields do not
                    // make a valid date, StartTime becomes 0.
                    y = readData[36] > 0 ? Convert.ToString(readData[36] + 1980) : "2018";
                    M = Convert.ToString(readData[37]).PadLeft(2, '0');
                    d = Convert.ToString(readData[38]).PadLeft(2, '0');
                    h = Convert.ToString(readData[39]).PadLeft(2, '0');
                    m = Convert.ToString(readData[40]).PadLeft(2, '0');
                    s = Convert.ToString(readData[41]).PadLeft(2, '0');
                    dc.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(y).ToString() + "/" + Convert.ToInt32(M).ToString() + "/" + Convert.ToInt32(d).ToString() + " " + Convert.ToInt32(h).ToString() + ":" + Convert.ToInt32(m).ToString() + ":" + Convert.ToInt32(s).ToString()));
                }
                catch (Exception) { dc.StartTime = 0; }

                dc.LCD = Convert.ToInt32(readData[42]);
                // A zero byte 43 marks a button start, and StartTime becomes -1 even if a date was
                // parsed above.
                if (readData[43] == 0) { dc.StartTime = -1; }

                dc.Description = "";
                // Bytes from 48 up to the second-to-last byte become hex text. Trailing '0' digits
                // are trimmed, and an odd length is padded with one '0' again, so "41500000"
                // becomes "415" and then "4150", and only the trailing zero bytes are dropped.
                string data_hex = BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(readData, 48, readData.Length - 48 - 1)).TrimEnd('0');
                if ((data_hex.Length % 2) != 0) { data_hex = data_hex + "0"; }

                // The decoding follows the language just read: system default for "zh-CN" and
                // ASCII otherwise.
                if (dc.PDFLanguage == "zh-CN")
                {
                    dc.Description = System.Text.Encoding.Default.GetString(BytesUtil.FromHexString(data_hex));
                }
                else
                {
                    dc.Description = System.Text.Encoding.ASCII.GetString(BytesUtil.FromHexString(data_hex));
                }

                // The cache holds a deep copy of dc, and that same copy is returned, so changes
                // the caller makes to the result also change _DeviceConfig.
                _DeviceConfig = (DeviceConfig)dc.Clone();

                return _DeviceConfig;
            }
            catch (Exception ee)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " " + "GetDeviceConfig_U04 => " + ee.Message);
                return null;
            }
        }

    }
}
