/*
 * Writes and reads back the 304-byte configuration block that U07-family loggers keep at address
 * 0x3F000. The writer reads the current block over USB, patches the fields it manages, and writes
 * it back. It then compares the values returned by GetDeviceConfig with the requested ones and
 * returns false on any difference. The reader parses the same layout into a DeviceConfig and
 * caches a copy in _DeviceConfig. Both depend on one shared byte map: header 0–2, flags 3–6,
 * interval 8–11, delay 12–13, dates 14–19 and 24–29, calibration 30–33, display and report codes
 * 34–39, alarm slots from 64 and 272, log days 96–97, password 98–103 and description 128–248.
 * Several "on" flags use the marker 0x1A instead of 1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TempManage.Model;
using TempManage.Utils;
using TZONE.USBLibrary;

namespace TempManage.Services
{
    /// <summary>
    /// デバイス取り込み用サービス
    /// </summary>
    public partial class DeviceService : IDisposable
    {
        #region 機種共通処理

        #region 結果設定処理

        #region TEMPERATURE U07

        /// <summary>
        /// デバイスに設定を書き込みます
        /// </summary>
        /// <param name="config">デバイス設定情報</param>
        /// <returns>戻り値を取得します</returns>
        private bool SetDeviceConfig_U07(DeviceConfig config)
        {
            // 機種の確認
            if (_Device == null || _Device.DType != DeviceType.TempU07)
            {
                // U07以外は結果にfalseを戻します
                return false;
            }

            // Any exception raised while encoding or verifying is logged by the catch below, and
            // the method then returns false. Convert.ToUInt32 on a negative Interval and
            // Convert.ToInt16 on a value outside the short range are two such exceptions.
            try
            {
                // Holds the whole block. The highest offsets written are the second humidity slot
                // at 288 through 301 and the description zero fill up to 248, so all of them fit
                // in 304 bytes.
                byte[] dataBytes = new byte[304];

                // The block is read before it is written so that bytes this method never sets keep
                // the device's values. These include 7, 32–33 (humidity calibration on the read
                // side), 38, and 34 when LCD is -1.
                if (!USBManager.GetInstance().Read(0xEC, 0x3F000, ref dataBytes))
                {
                    // If the read fails, nothing is written and the device is left unchanged.
                    return false;
                }

                // ヘッダは固定
                dataBytes[0] = 0x5A;
                // Bytes 0–2 are a fixed header. They are overwritten here whatever the read
                // returned.
                dataBytes[1] = 0xA5;
                dataBytes[2] = 0x01;    // Cmd
                // Only TemperatureUnit 1 is stored as 1. Every other value is stored as 0.
                dataBytes[3] = 0x00;    // TemperatureUnit
                if (config.TemperatureUnit == 1)
                {
                    dataBytes[3] = 0x01;
                }

                dataBytes[4] = 0x00;    // STATUS
                // Byte 4 flags whether a start time is set. The reader turns 0 into StartTime -1,
                // and turns 1 into a timestamp rebuilt from bytes 14–19.
                if (config.StartTime > 0)
                {
                    dataBytes[4] = 0x01;
                }

                // ボタンストップ
                dataBytes[5] = 0x00;
                // The reader maps only the value 1 back to true.
                if (config.IsButtonStop)
                {
                    dataBytes[5] = 0x01;
                }

                // 再開機能
                // 0:あり 1:なし
                dataBytes[6] = 0x01;
                // Stored inverted: RepeateStart 1 becomes 0, and anything else becomes 1. The
                // reader inverts it back the same way.
                if (config.RepeateStart == 1)
                {
                    dataBytes[6] = 0x00;
                }

                // 記録間隔
                byte[] val = BitConverter.GetBytes(Convert.ToUInt32(config.Interval));
                // The bytes are in the host byte order from BitConverter, and the reader uses
                // BitConverter.ToUInt32 on the same bytes. On a little-endian host, an interval of
                // 600 (0x258) is stored as 58 02 00 00.
                dataBytes[8] = val[0];
                dataBytes[9] = val[1];
                dataBytes[10] = val[2];
                dataBytes[11] = val[3];

                // 開始遅延時間(秒を分単位で保存)
                ushort shortVal = Convert.ToUInt16(config.DelayTime / 60);
                // Seconds are divided by 60 with integer division and stored as a 16-bit value,
                // low byte first. For example, 3600 becomes 60 (3C 00). DelayTime must be a whole
                // number of minutes for the later DelayTime check to pass. For example, 90 s is
                // stored as 1 and reads back as 60.
                dataBytes[12] = (byte)shortVal;
                dataBytes[13] = (byte)(shortVal >> 8);

                // 再生開始時間 2000年 → 20年 非加工(必要に応じてリトル端末で変換)
                dataBytes[14] = 0x00;
                // When there is no start time, bytes 14–19 stay zero.
                dataBytes[15] = 0x00;
                dataBytes[16] = 0x00;
                dataBytes[17] = 0x00;
                dataBytes[18] = 0x00;
                dataBytes[19] = 0x00;
                if (config.StartTime > 0)
                {
                    DateTime dt = DateTimeUtil.GetDateTime(config.StartTime);
                    // The year is stored as an offset from 1980, so 2024 becomes 44. The reader
                    // adds 1980 back, and the other five bytes hold the month, day, hour, minute
                    // and second as plain values.
                    dataBytes[14] = (byte)(dt.Year - 1980);
                    dataBytes[15] = (byte)dt.Month;
                    dataBytes[16] = (byte)dt.Day;
                    dataBytes[17] = (byte)dt.Hour;
                    dataBytes[18] = (byte)dt.Minute;
                    dataBytes[19] = (byte)dt.Second;
                }

                // タイムゾーン
                int val22 = config.Timezone[0];
                // The hour offset is stored as an 8-bit two's complement value. For example, -8
                // becomes 256 - 8 = 248 (0xF8) and +9 stays 9. For 0, 256 + 0 is cast to byte 0.
                // The reader treats bytes of 0xF4 and above as negative.
                if (val22 > 0)
                {
                    dataBytes[20] = (byte)val22;
                }
                else
                {
                    dataBytes[20] = (byte)(256 + val22);
                }

                // タイムゾーン分
                dataBytes[21] = (byte)config.Timezone[1];

                // サマータイム(DST)
                dataBytes[22] = 0x00;
                // Only DST 1 sets the flag.
                if (config.DST == 1)
                {
                    dataBytes[22] = 0x01;
                }

                // 時間フォーマット
                dataBytes[23] = 0x00;
                // TimeFormat 1 is stored as 0x1A and TimeFormat 2 as 0x01. Any other value is
                // stored as 0, which the reader turns back into 0.
                if (config.TimeFormat == 1)
                {
                    dataBytes[23] = 0x1A;
                }
                else if (config.TimeFormat == 2)
                {
                    dataBytes[23] = 0x01;
                }

                // デバイスの日付設定
                dataBytes[24] = 0x00;
                // When DeviceDateTime is not positive, bytes 24–29 stay zero. The reader then
                // fails to parse month 0 and leaves its default value.
                dataBytes[25] = 0x00;
                dataBytes[26] = 0x00;
                dataBytes[27] = 0x00;
                dataBytes[28] = 0x00;
                dataBytes[29] = 0x00;
                if (config.DeviceDateTime > 0)
                {
                    DateTime dt = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    // Uses the same 1980-based six-byte encoding as the start time, from the
                    // timestamp that DateTimeUtil.GetDateTime converts.
                    dataBytes[24] = (byte)(dt.Year - 1980);
                    dataBytes[25] = (byte)dt.Month;
                    dataBytes[26] = (byte)dt.Day;
                    dataBytes[27] = (byte)dt.Hour;
                    dataBytes[28] = (byte)dt.Minute;
                    dataBytes[29] = (byte)dt.Second;
                }

                // 温度校正
                short calibrationVal = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10d));
                // The value is stored in tenths as a signed 16-bit number, low byte first. For
                // example, -0.5 gives -5, which is stored as FB FF. Convert.ToInt32 rounds halves
                // to even, so 0.25 × 10 = 2.5 becomes 2.
                dataBytes[30] = (byte)calibrationVal;
                dataBytes[31] = (byte)(calibrationVal >> 8);

                // LCD
                // 0 温度上限下限 1 温度経過 2 最近の温度
                if (config.LCD > -1)
                {
                    // With LCD at -1, byte 34 keeps the value that was read. The LCD check after
                    // the write is skipped in that case too.
                    dataBytes[34] = (byte)config.LCD;
                }

                // PDFの言語設定
                dataBytes[35] = 0x00;
                // zh-CN is stored as 0x3E and ja as 0x1A. Any other language is stored as 0, which
                // the reader reports as en-US.
                if (config.PDFLanguage == "zh-CN")
                {
                    dataBytes[35] = 0x3E;
                }
                else if (config.PDFLanguage == "ja")
                {
                    dataBytes[35] = 0x1A;
                }

                // チャートスケール
                // 0:自動スケーリング 1:アラーム温度範囲でスケーリング
                dataBytes[36] = 0x00;
                // ChartSet 1 is stored with the 0x1A marker. Every other value is stored as 0.
                if (config.ChartSet == 1)
                {
                    dataBytes[36] = 0x1A;
                }

                // ファイル種別
                // 0:両方選択 1:PDF(警告なし) 2:ハイパーリンク
                dataBytes[37] = 0x00;
                // Only FileType 1 and 2 get their own codes. Other values are stored as 0.
                if (config.FileType == 1)
                {
                    dataBytes[37] = 0x01;
                }
                else if (config.FileType == 2)
                {
                    dataBytes[37] = 0x02;
                }

                // 停止タイミングオプション
                // 0:はい 1:いいえ
                dataBytes[39] = 0x00;
                // Only PdfTempStop 1 sets the byte.
                if (config.PdfTempStop == 1)
                {
                    dataBytes[39] = 0x01;
                }

                // 温度アラーム
                int alarmCount = 64;

                // Each alarm slot is 16 bytes. The low limit uses +0..+7 and the high limit
                // +8..+15: an enable marker (0x1A), an alarm type, a 16-bit value in tenths, then
                // a 32-bit delay. These loops clear the first six bytes of each half, so the
                // enable byte reads as disabled unless it is set below.
                for (int i = 0; i < 6; i++)
                {
                    dataBytes[alarmCount + i] = 0x00;
                }

                for (int i = 0; i < 6; i++)
                {
                    dataBytes[alarmCount + 8 + i] = 0x00;
                }

                // The second temperature slot starts right after the first (64 + 16).
                int secondAlarmCount = 80;
                for (int i = 0; i < 6; i++)
                {
                    dataBytes[secondAlarmCount + i] = 0x00;
                }

                for (int i = 0; i < 6; i++)
                {
                    dataBytes[secondAlarmCount + 8 + i] = 0x00;
                }

                // A null or short list leaves the missing slots disabled. Only the first two
                // entries are ever written.
                if (config.TemperatureAlarmList != null)
                {
                    // 一つ目のアラーム設定
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting setting = config.TemperatureAlarmList[0];

                        if (setting.L_Enable)
                        {
                            // The reader treats a half as enabled only if this byte is exactly
                            // 0x1A. The type byte uses the same marker for type 1.
                            dataBytes[alarmCount] = 0x1A;
                            dataBytes[alarmCount + 1] = setting.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            // For example, a limit of -20.5 gives -205, which is 0xFF33 and is
                            // stored as 33 FF. A limit beyond ±3276.7 makes Convert.ToInt16 throw,
                            // and the method then returns false.
                            short setVal = Convert.ToInt16(setting.L * 10);
                            dataBytes[alarmCount + 2] = (byte)setVal;
                            dataBytes[alarmCount + 3] = (byte)(setVal >> 8);

                            // The delay is cast to int and written as four bytes, low first. The
                            // reader reads them back as an unsigned 32-bit value.
                            int delayVal = (int)setting.L_DelayTime;
                            dataBytes[alarmCount + 4] = (byte)delayVal;
                            dataBytes[alarmCount + 5] = (byte)(delayVal >> 8);
                            dataBytes[alarmCount + 6] = (byte)(delayVal >> 16);
                            dataBytes[alarmCount + 7] = (byte)(delayVal >> 24);
                        }

                        // The high limit mirrors the low limit, eight bytes further into the slot.
                        if (setting.H_Enable)
                        {
                            dataBytes[alarmCount + 8] = 0x1A;
                            dataBytes[alarmCount + 9] = setting.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            short setVal = Convert.ToInt16(setting.H * 10);
                            dataBytes[alarmCount + 10] = (byte)setVal;
                            dataBytes[alarmCount + 11] = (byte)(setVal >> 8);

                            int delayVal = (int)setting.H_DelayTime;
                            dataBytes[alarmCount + 12] = (byte)delayVal;
                            dataBytes[alarmCount + 13] = (byte)(delayVal >> 8);
                            dataBytes[alarmCount + 14] = (byte)(delayVal >> 16);
                            dataBytes[alarmCount + 15] = (byte)(delayVal >> 24);
                        }
                    }

                    // 二つ目のアラーム設定
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        // The second list entry goes to the slot at offset 80. Its encoding is the
                        // same as the first slot.
                        AlarmSetting setting = config.TemperatureAlarmList[1];

                        if (setting.L_Enable)
                        {
                            dataBytes[secondAlarmCount] = 0x1A;
                            dataBytes[secondAlarmCount + 1] = setting.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            short setVal = Convert.ToInt16(setting.L * 10);
                            dataBytes[secondAlarmCount + 2] = (byte)setVal;
                            dataBytes[secondAlarmCount + 3] = (byte)(setVal >> 8);

                            int delayVal = (int)setting.L_DelayTime;
                            dataBytes[secondAlarmCount + 4] = (byte)delayVal;
                            dataBytes[secondAlarmCount + 5] = (byte)(delayVal >> 8);
                            dataBytes[secondAlarmCount + 6] = (byte)(delayVal >> 16);
                            dataBytes[secondAlarmCount + 7] = (byte)(delayVal >> 24);
                        }

                        if (setting.H_Enable)
                        {
                            dataBytes[secondAlarmCount + 8] = 0x1A;
                            dataBytes[secondAlarmCount + 9] = setting.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            short setVal = Convert.ToInt16(setting.H * 10);
                            dataBytes[secondAlarmCount + 10] = (byte)setVal;
                            dataBytes[secondAlarmCount + 11] = (byte)(setVal >> 8);

                            int delayVal = (int)setting.H_DelayTime;
                            dataBytes[secondAlarmCount + 12] = (byte)delayVal;
                            dataBytes[secondAlarmCount + 13] = (byte)(delayVal >> 8);
                            dataBytes[secondAlarmCount + 14] = (byte)(delayVal >> 16);
                            dataBytes[secondAlarmCount + 15] = (byte)(delayVal >> 24);
                        }
                    }
                }

                // 湿度アラーム
                int humCount = 272;
                // The humidity slots at 272 and 288 are only cleared here and never enabled. After
                // this write, the reader reports both humidity alarms as disabled.
                for (int i = 0; i < 6; i++)
                {
                    dataBytes[humCount + i] = 0x00;
                }

                for (int i = 0; i < 6; i++)
                {
                    dataBytes[humCount + 8 + i] = 0x00;
                }

                int secondHumCount = 288;
                for (int i = 0; i < 6; i++)
                {
                    dataBytes[secondHumCount + i] = 0x00;
                }

                for (int i = 0; i < 6; i++)
                {
                    dataBytes[secondHumCount + 8 + i] = 0x00;
                }

                // 記録日数
                dataBytes[96] = 0x00;
                dataBytes[97] = 0x00;
                // LogDay is stored as a 16-bit value, and values above 32767 throw. When LogDay is
                // 0 or less, the bytes stay zero, and verification compares Interval instead of
                // LogDay.
                if (config.LogDay > 0)
                {
                    short setVal = Convert.ToInt16(config.LogDay);
                    dataBytes[96] = (byte)setVal;
                    dataBytes[97] = (byte)(setVal >> 8);
                }

                // デフォルトでは0で埋める
                for (int i = 0; i < 6; i++)
                {
                    // Bytes 98–103 are zeroed so that, without a valid password, byte 98 is 0. The
                    // reader then returns an empty password.
                    dataBytes[98 + i] = 0x00;
                }

                // PDFパスワード設定
                // ここからPDFパスワードを6byte使う
                if (!string.IsNullOrWhiteSpace(config.PDFPassword) && config.PDFPassword.Length == 6)
                {
                    // Only a password of exactly six characters that is not all whitespace is
                    // written. ASCII encoding replaces any non-ASCII character with '?'.
                    byte[] pdfPassbys = Encoding.ASCII.GetBytes(config.PDFPassword);

                    for (int i = 0; i < 6; i++)
                    {
                        if (i < pdfPassbys.Length)
                        {
                            dataBytes[98 + i] = pdfPassbys[i];
                        }
                        else
                        {
                            dataBytes[98 + i] = 0x00;
                        }
                    }
                }

                // 備考
                byte[] descby = null;
                // The byte encoding follows PDFLanguage. The reader picks its decoder from the
                // language code in byte 35, so the language and the description are written
                // together for the round trip to match.
                if (config.PDFLanguage == "zh-CN")
                {
                    descby = Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ja")
                {
                    descby = Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    descby = Encoding.ASCII.GetBytes(config.Description);
                }

                if (descby != null)
                {
                    if (descby.Length > 120)
                    {
                        // Text longer than 120 bytes is cut. That can split a multi-byte Shift_JIS
                        // character, and cut text will not equal config.Description in the final
                        // check.
                        Array.Resize(ref descby, 120);
                    }
                    // The text goes at 128, with a single zero byte after it at 128 + length. With
                    // 120 bytes of text, that zero byte lands at 248.
                    descby.CopyTo(dataBytes, 128);
                    byte[] terminater = new byte[1];
                    terminater.CopyTo(dataBytes, 128 + descby.Length);
                }

                // The rest of the area is cleared so that a longer description left over from the
                // read block does not survive. For example, a length of 10 zeroes offsets 139
                // through 248.
                int descleng = 120 - descby.Length;
                if (descleng > 0)
                {
                    for (int i = 0; i < descleng; i++)
                    {
                        dataBytes[128 + descby.Length + 1 + i] = 0x00;
                    }
                }

                // The patched block is written with command 0xCE to the same address it was read
                // from.
                if (!USBManager.GetInstance().Write(0xCE, 0x3F000, dataBytes))
                {
                    return false;
                }

                // The write has already happened at this point. Each check below returns false on
                // the first difference, but the device keeps whatever was written.
                var devieConfig = GetDeviceConfig();

                // 温度単位の検査
                if (devieConfig.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }

                // 温度アラーム
                if (devieConfig.TemperatureAlarmList != null)
                {
                    if (devieConfig.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting setting = devieConfig.TemperatureAlarmList[0];

                        // Alarm slots are compared with IsSame only when both the device result
                        // and the request have an entry at that index.
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                        {
                            if (!setting.IsSame(config.TemperatureAlarmList[0]))
                            {
                                return false;
                            }
                        }
                    }

                    if (devieConfig.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting setting = devieConfig.TemperatureAlarmList[1];

                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1)
                        {
                            if (!setting.IsSame(config.TemperatureAlarmList[1]))
                            {
                                return false;
                            }
                        }
                    }
                }

                // 記録日数
                if (config.LogDay > 0)
                {
                    // 設定されている値が同じかどうか
                    if (devieConfig.LogDay != config.LogDay)
                    {
                        return false;
                    }
                }
                else
                {
                    // 記録間隔
                    if (devieConfig.Interval != config.Interval)
                    {
                        return false;
                    }
                }

                // 遅延時間
                if (devieConfig.DelayTime != config.DelayTime)
                {
                    // Compared exactly, so a delay that is not a multiple of 60 seconds fails here
                    // (see the minute encoding above).
                    return false;
                }

                // タイムゾーン
                if (devieConfig.Timezone[0] != config.Timezone[0] || devieConfig.Timezone[1] != config.Timezone[1])
                {
                    return false;
                }

                // ボタンストップ
                if (devieConfig.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }

                // 時間系統はラグが発生するので誤差5秒なら許可する
                // デバイスの日付設定
                if (Math.Abs(devieConfig.DeviceDateTime - config.DeviceDateTime) > 5000)
                {
                    // The tolerance allows for the time that passes between building the block and
                    // reading it back.
                    return false;
                }

                // 時間フォーマット
                if (devieConfig.TimeFormat != config.TimeFormat)
                {
                    return false;
                }

                // チャートスケール
                if (devieConfig.ChartSet != config.ChartSet)
                {
                    return false;
                }

                // ファイル種別
                if (devieConfig.FileType != config.FileType)
                {
                    return false;
                }

                // 温度校正
                if (devieConfig.TemperatureCalibration != config.TemperatureCalibration)
                {
                    // Compared exactly after the round trip through tenths. For example, 0.25 is
                    // stored as 2 and reads back as 0.2, so this check fails for it.
                    return false;
                }

                // 開始設定確認
                if (devieConfig.StartTime != config.StartTime)
                {
                    return false;
                }

                // LCD
                if (config.LCD > -1 && devieConfig.LCD != config.LCD)
                {
                    return false;
                }

                // 備考
                if (devieConfig.Description != config.Description)
                {
                    // The reader strips the trailing zero padding and decodes with the language's
                    // encoding. Only text that survives that round trip byte for byte passes.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only the type name and the exception message are logged.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " SetDeviceConfig_U07 => " + ex.Message);
                return false;
            }

            // Reached only after every comparison above has matched.
            return true;
        }

        #endregion

        #endregion

        #region データ取得処理

        #region TEMPERATURE U07RT

        /// <summary>
        /// デバイス設定情報を取得します
        /// </summary>
        /// <returns>デバイス情報</returns>
        private DeviceConfig GetDeviceConfig_U07RT()
        {
            // 機種の確認
            if (_Device == null || _Device.DType != DeviceType.TempU07TH)
            {
                // U07RT以外はデバイスにnullを戻します
                return null;
            }

            // Any parse or conversion exception outside the two inner try blocks is logged, and
            // the method returns null.
            try
            {
                byte[] dataBytes = null;
                // Uses the same 304-byte block and address that the writer patches.
                dataBytes = new byte[304];

                // A failed read returns null without touching _DeviceConfig.
                if (!USBManager.GetInstance().Read(0xEC, 0x3F000, ref dataBytes))
                {
                    return null;
                }

                // Any field not assigned below keeps the value the DeviceConfig constructor gives
                // it. For example, TemperatureUnit is left alone when byte 3 is not 1.
                DeviceConfig deviceConfig = new DeviceConfig(_Device);

                // 温度単位
                if (dataBytes[3] == 1)
                {
                    deviceConfig.TemperatureUnit = 1;
                }

                // 自動で開始する
                if (dataBytes[4] == 0)
                {
                    // StartTime -1 means no start time is set. The 0 in the other branch is a
                    // placeholder that is replaced below only when byte 4 is exactly 1.
                    deviceConfig.StartTime = -1;
                }
                else
                {
                    deviceConfig.StartTime = 0;
                }

                // ボタン停止
                deviceConfig.IsButtonStop = false;
                if (dataBytes[5] == 1)
                {
                    deviceConfig.IsButtonStop = true;
                }

                // 再開機能
                // 0:あり 1:なし
                deviceConfig.RepeateStart = 0;
                // Undoes the writer's inversion: 0 means RepeateStart 1.
                if (dataBytes[6] == 0)
                {
                    deviceConfig.RepeateStart = 1;
                }

                // 記録間隔
                deviceConfig.Interval = Convert.ToInt32(BitConverter.ToUInt32(BytesUtil.CloneRange(dataBytes, 8, 4), 0));

                // 遅延時間
                deviceConfig.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(dataBytes, 12, 2), 0)) * 60;

                // 再生開始時間 年は1980年からの差分
                try
                {
                    // If byte 14 is 0, the year defaults to 2018. The string is parsed by
                    // Convert.ToDateTime with the current culture's rules. Any failure, such as
                    // month 0, is swallowed and leaves StartTime at 0.
                    if (dataBytes[4] == 1)
                    {
                        // For example, a byte value of 44 gives the year "2024".
                        string year = dataBytes[14] > 0 ? Convert.ToString(dataBytes[14] + 1980) : "2018";
                        string month = Convert.ToString(dataBytes[15]).PadLeft(2, '0');
                        string day = Convert.ToString(dataBytes[16]).PadLeft(2, '0');
                        string hour = Convert.ToString(dataBytes[17]).PadLeft(2, '0');
                        string minute = Convert.ToString(dataBytes[18]).PadLeft(2, '0');
                        string second = Convert.ToString(dataBytes[19]).PadLeft(2, '0');
                        deviceConfig.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(year) + "/" + Convert.ToInt32(month) + "/" + Convert.ToInt32(day) + " " + Convert.ToInt32(hour) + ":" + Convert.ToInt32(minute) + ":" + Convert.ToInt32(second)));
                    }
                }
                catch (Exception)
                {
                }

                // タイムゾーン
                int val22 = 0;
                // This inverts the writer's two's complement encoding. 0xF8 gives (256 - 248) × -1
                // = -8, and 0x09 gives 9. Bytes from 13 to 243 match neither range and decode as
                // 0.
                if (dataBytes[20] == 0)
                {
                    val22 = 0;
                }
                else if (dataBytes[20] >= 0xF4)
                {
                    val22 = (256 - dataBytes[20]) * -1;
                }
                else if (dataBytes[20] <= 0x0C)
                {
                    val22 = dataBytes[20];
                }
                deviceConfig.Timezone[0] = val22;

                // タイムゾーン分
                // ほぼ0
                int val22min = Convert.ToInt32(dataBytes[21]);
                // A byte cannot be negative, so in practice only values above 60 are reset to 0.
                if (val22min < 0 || val22min > 60)
                {
                    val22min = 0;
                }
                deviceConfig.Timezone[1] = val22min;

                // サマータイム(DST)
                deviceConfig.DST = dataBytes[22] == 1 ? 1 : 0;

                // 時間フォーマット
                deviceConfig.TimeFormat = 0;
                // Maps 0x1A to 1 and 0x01 to 2. Any other byte gives 0.
                if (dataBytes[23] == 0x1A)
                {
                    deviceConfig.TimeFormat = 1;
                }
                else if (dataBytes[23] == 0x01)
                {
                    deviceConfig.TimeFormat = 2;
                }

                // デバイスの日付設定
                try
                {
                    // Unlike the start time, there is no year default here. An all-zero block
                    // gives "1980/0/0 0:0:0", which fails to parse, so DeviceDateTime keeps its
                    // constructor value.
                    string year = Convert.ToString(dataBytes[24] + 1980);
                    string month = Convert.ToString(dataBytes[25]);
                    string day = Convert.ToString(dataBytes[26]);
                    string hour = Convert.ToString(dataBytes[27]);
                    string minute = Convert.ToString(dataBytes[28]);
                    string second = Convert.ToString(dataBytes[29]);
                    deviceConfig.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(year + "/" + month + "/" + day + " " + hour + ":" + minute + ":" + second));
                }
                catch (Exception)
                {
                }

                // 温度校正
                int val26 = Convert.ToInt16(BitConverter.ToString(dataBytes, 31, 1).PadLeft(2, '0') + BitConverter.ToString(dataBytes, 30, 1).PadLeft(2, '0'), 16);
                // The high byte comes first in the hex string, which is parsed as a signed 16-bit
                // value. For example, byte 30 = FB and byte 31 = FF give "FFFB", which is -5, and
                // that divided by 10 is -0.5.
                deviceConfig.TemperatureCalibration = Convert.ToDouble(val26) / 10d;

                // 湿度校正
                int val2628 = Convert.ToInt16(BitConverter.ToString(dataBytes, 33, 1).PadLeft(2, '0') + BitConverter.ToString(dataBytes, 32, 1).PadLeft(2, '0'), 16);
                // Humidity calibration uses the same encoding at bytes 32–33. The writer copies
                // those bytes back unchanged from its read.
                deviceConfig.HumidityCalibration = Convert.ToDouble(val2628) / 10d;

                // LCD
                deviceConfig.LCD = Convert.ToInt32(dataBytes[34]);

                // PDFの言語
                // デフォルトはEn-US
                if (dataBytes[35] == 0x1A)
                {
                    // Any code other than 0x1A or 0x3E, including 0, is reported as en-US.
                    deviceConfig.PDFLanguage = "ja";
                }
                else if (dataBytes[35] == 0x3E)
                {
                    deviceConfig.PDFLanguage = "zh-CN";
                }
                else
                {
                    deviceConfig.PDFLanguage = "en-US";
                }

                // チャートスケール
                // 0:自動スケーリング 1:アラーム温度範囲でスケーリング
                deviceConfig.ChartSet = 0;
                // Only the 0x1A marker means 1.
                if (dataBytes[36] == 0x1A)
                {
                    deviceConfig.ChartSet = 1;
                }

                // ファイル種別
                // 0:両方選択 1:PDF(警告なし) 2:ハイパーリンク
                deviceConfig.FileType = 0;
                // Bytes other than 1 and 2 give 0.
                if (dataBytes[37] == 0x01)
                {
                    deviceConfig.FileType = 1;
                }
                else if (dataBytes[37] == 0x02)
                {
                    deviceConfig.FileType = 2;
                }

                // 停止タイミングオプション
                // 0:はい 1:いいえ
                deviceConfig.PdfTempStop = 0;
                // Only 0x01 means 1.
                if (dataBytes[39] == 0x01)
                {
                    deviceConfig.PdfTempStop = 1;
                }

                // 温度アラーム
                int alarmCount = 64;

                // 温度上限アラーム
                var setting = new AlarmSetting();
                // A half counts as enabled only when its first byte is exactly 0x1A. For a
                // disabled half, the type, limit and delay are left at the AlarmSetting defaults.
                setting.L_Enable = (dataBytes[alarmCount] == 0x1A);
                if (setting.L_Enable)
                {
                    setting.L_AlarmType = dataBytes[alarmCount + 1] == 0x1A ? 1 : 0;

                    // The two bytes are combined with the high byte first, then converted from
                    // 16-bit two's complement and divided by ten. For example, 33 FF gives 65331,
                    // minus 65536 is -205, which is -20.5.
                    double setVal = (dataBytes[alarmCount + 3] * (256)) + dataBytes[alarmCount + 2];

                    // 温度下限アラーム
                    if (setVal > 32767)
                    {
                        setVal = (setVal - 65536) / 10d;
                    }
                    else
                    {
                        setVal = setVal / 10d;
                    }

                    // The delay follows at +4..+7 as an unsigned 32-bit value and is widened to
                    // long.
                    setting.L = setVal;

                    // 温度下限アラーム遅延
                    setting.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(dataBytes, alarmCount + 4, 4), 0));
                }

                // The high half is decoded the same way, from offset +8 of the slot.
                setting.H_Enable = dataBytes[alarmCount + 8] == 0x1A;
                if (setting.H_Enable)
                {
                    // 温度上限アラーム
                    setting.H_AlarmType = dataBytes[alarmCount + 9] == 0x1A ? 1 : 0;

                    double setVal = (dataBytes[alarmCount + 11] * (256)) + dataBytes[alarmCount + 10];

                    if (setVal > 32767)
                    {
                        setVal = (setVal - 65536) / 10d;
                    }
                    else
                    {
                        setVal = setVal / 10d;
                    }

                    setting.H = setVal;

                    // 温度上限アラーム遅延
                    setting.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(dataBytes, alarmCount + 12, 4), 0));
                }

                // デバイス2つ目のアラーム
                int secondAlarmCount = 80;

                // 温度上限アラーム
                var secondSetting = new AlarmSetting();
                // The second temperature slot begins 16 bytes after the first, at offset 80.
                secondSetting.L_Enable = (dataBytes[secondAlarmCount] == 0x1A);
                if (secondSetting.L_Enable)
                {
                    secondSetting.L_AlarmType = dataBytes[secondAlarmCount + 1] == 0x1A ? 1 : 0;

                    double setVal = (dataBytes[secondAlarmCount + 3] * (256)) + dataBytes[secondAlarmCount + 2];

                    // 温度下限アラーム
                    if (setVal > 32767)
                    {
                        setVal = (setVal - 65536) / 10d;
                    }
                    else
                    {
                        setVal = setVal / 10d;
                    }

                    secondSetting.L = setVal;

                    // 温度下限アラーム遅延
                    secondSetting.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(dataBytes, secondAlarmCount + 4, 4), 0));
                }

                secondSetting.H_Enable = dataBytes[secondAlarmCount + 8] == 0x1A;
                if (secondSetting.H_Enable)
                {
                    // 温度上限アラーム
                    secondSetting.H_AlarmType = dataBytes[secondAlarmCount + 9] == 0x1A ? 1 : 0;

                    double setVal = (dataBytes[secondAlarmCount + 11] * (256)) + dataBytes[secondAlarmCount + 10];

                    if (setVal > 32767)
                    {
                        setVal = (setVal - 65536) / 10d;
                    }
                    else
                    {
                        setVal = setVal / 10d;
                    }

                    secondSetting.H = setVal;

                    // 温度上限アラーム遅延
                    secondSetting.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(dataBytes, secondAlarmCount + 12, 4), 0));
                }

                // 配列に入れる
                deviceConfig.TemperatureAlarmList = new List<AlarmSetting>();
                // The list always has exactly two entries, disabled ones included, so callers can
                // index 0 and 1 without a count check.
                deviceConfig.TemperatureAlarmList.Add(setting);
                deviceConfig.TemperatureAlarmList.Add(secondSetting);

                // 湿度アラーム
                int humCount = 272;

                // 湿度上限アラーム
                var humSetting = new AlarmSetting();
                // The humidity slot at 272 uses the same 16-byte layout and tenths encoding as the
                // temperature slots.
                humSetting.L_Enable = (dataBytes[humCount] == 0x1A);
                if (humSetting.L_Enable)
                {
                    humSetting.L_AlarmType = dataBytes[humCount + 1] == 0x1A ? 1 : 0;

                    double setVal = (dataBytes[humCount + 3] * (256)) + dataBytes[humCount + 2];

                    // 湿度下限アラーム
                    if (setVal > 32767)
                    {
                        setVal = (setVal - 65536) / 10d;
                    }
                    else
                    {
                        setVal = setVal / 10d;
                    }

                    humSetting.L = setVal;

                    // 湿度下限アラーム遅延
                    humSetting.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(dataBytes, humCount + 4, 4), 0));
                }

                humSetting.H_Enable = dataBytes[humCount + 8] == 0x1A;
                if (humSetting.H_Enable)
                {
                    // 湿度上限アラーム
                    humSetting.H_AlarmType = dataBytes[humCount + 9] == 0x1A ? 1 : 0;

                    double setVal = (dataBytes[humCount + 11] * (256)) + dataBytes[humCount + 10];

                    if (setVal > 32767)
                    {
                        setVal = (setVal - 65536) / 10d;
                    }
                    else
                    {
                        setVal = setVal / 10d;
                    }

                    humSetting.H = setVal;

                    // 湿度上限アラーム遅延
                    humSetting.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(dataBytes, humCount + 12, 4), 0));
                }

                // デバイス2つ目のアラーム
                int secondHumCount = 288;

                // 湿度上限アラーム
                var secondHumSetting = new AlarmSetting();
                // The second humidity slot starts 16 bytes later, at 288.
                secondHumSetting.L_Enable = (dataBytes[secondHumCount] == 0x1A);
                if (secondHumSetting.L_Enable)
                {
                    secondHumSetting.L_AlarmType = dataBytes[secondHumCount + 1] == 0x1A ? 1 : 0;

                    double setVal = (dataBytes[secondHumCount + 3] * (256)) + dataBytes[secondHumCount + 2];

                    // 湿度下限アラーム
                    if (setVal > 32767)
                    {
                        setVal = (setVal - 65536) / 10d;
                    }
                    else
                    {
                        setVal = setVal / 10d;
                    }

                    secondHumSetting.L = setVal;

                    // 湿度下限アラーム遅延
                    secondHumSetting.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(dataBytes, secondHumCount + 4, 4), 0));
                }

                secondHumSetting.H_Enable = dataBytes[secondHumCount + 8] == 0x1A;
                if (secondHumSetting.H_Enable)
                {
                    // 湿度上限アラーム
                    secondHumSetting.H_AlarmType = dataBytes[secondHumCount + 9] == 0x1A ? 1 : 0;

                    double setVal = (dataBytes[secondHumCount + 11] * (256)) + dataBytes[secondHumCount + 10];

                    if (setVal > 32767)
                    {
                        setVal = (setVal - 65536) / 10d;
                    }
                    else
                    {
                        setVal = setVal / 10d;
                    }

                    secondHumSetting.H = setVal;

                    // 湿度上限アラーム遅延
                    secondHumSetting.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(dataBytes, secondHumCount + 12, 4), 0));
                }

                // 配列に入れる
                deviceConfig.HumidityAlarmList = new List<AlarmSetting>();
                // Like the temperature list, this list always holds two entries.
                deviceConfig.HumidityAlarmList.Add(humSetting);
                deviceConfig.HumidityAlarmList.Add(secondHumSetting);

                // 記録日数
                deviceConfig.LogDay = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(dataBytes, 96, 2), 0));

                // PDFパスワード
                deviceConfig.PDFPassword = string.Empty;
                // A password is reported only when byte 98 is nonzero. All six bytes are then
                // decoded, so a zero byte inside becomes a '\0' character.
                if (dataBytes[98] != 0)
                {
                    deviceConfig.PDFPassword = Encoding.ASCII.GetString(BytesUtil.CloneRange(dataBytes, 98, 6));
                }

                // 備考
                deviceConfig.Description = string.Empty;

                // Dropping the trailing '0' hex digits removes the zero padding after the text,
                // and can also take the low digit of the last real byte. The parity fix below
                // restores that digit. For example, 'A','0' followed by zeros gives "41300000",
                // which trims to "413" and is padded back to "4130".
                string descHex = BytesUtil.ToHexString(BytesUtil.CloneRange(dataBytes, 128, 120)).TrimEnd('0');

                if (descHex.Length % 2 != 0)
                {
                    // 偶数にする
                    descHex = descHex + "0";
                }

                // The decoder is chosen by the language just read from byte 35, which matches the
                // writer's choice of encoder.
                if (deviceConfig.PDFLanguage == "zh-CN")
                {
                    deviceConfig.Description = Encoding.Default.GetString(BytesUtil.FromHexString(descHex));
                }
                else if (deviceConfig.PDFLanguage == "ja")
                {
                    deviceConfig.Description = Encoding.GetEncoding("shift_jis").GetString(BytesUtil.FromHexString(descHex));
                }
                else
                {
                    deviceConfig.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(descHex));
                }

                // The cached clone is itself the return value. A caller that modifies the result
                // also modifies _DeviceConfig.
                _DeviceConfig = (DeviceConfig)deviceConfig.Clone();
                return _DeviceConfig;
            }
            catch (Exception ex)
            {
                // On failure, null is returned and the previously cached _DeviceConfig is left as
                // it was.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U07RT => " + ex.Message);
                return null;
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
