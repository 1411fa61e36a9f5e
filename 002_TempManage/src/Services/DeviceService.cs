/*
 * Identifies a USB data logger and decodes its raw configuration block into a DeviceConfig.
 * GetDeviceInfo has to run first: it reads identity bytes, classifies the model into
 * _Device.DType, and stores the hardware code, the firmware number and the ID. GetDeviceConfig and
 * SetDeviceConfig then choose a model- and firmware-specific routine from those fields. The U03
 * readers fetch a fixed-size byte block, decode little-endian fields at fixed offsets, and cache a
 * clone of the result in _DeviceConfig. All device I/O goes through the object returned by
 * USBManager.GetInstance(), and every read reports failure by returning false or null rather than
 * throwing.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Text;
using TempManage.Model;
using TempManage.Utils;
using TZONE.USBLibrary;

namespace TempManage.Services
{
    public partial class DeviceService : IDisposable
    {
        /// <summary>
        /// Created in the constructor and filled in by GetDeviceInfo; the config dispatchers read
        /// its DType, Hardware and FirmwareVersion to choose a routine.
        /// </summary>
        public Device _Device { get; private set; }

        /// <summary>
        /// Holds the config most recently decoded by a U03 reader, and is assigned only after the
        /// whole block parses; a failed read leaves the previous value in place.
        /// </summary>
        public DeviceConfig _DeviceConfig { get; private set; }

        /// <summary>
        /// These DATA_ values can only be set from inside DeviceService; the constructor starts the
        /// count and begin time at zero and the address arrays at null.
        /// </summary>
        public int DATA_Count { get; private set; }
        public int DATA_Interval { get; private set; }
        public Int64 DATA_BeginTime { get; private set; }
        public byte[] DATA_Address_M { get; private set; }
        public byte[] DATA_Address_T { get; private set; }
        public byte[] DATA_Address_RH { get; private set; }
        public byte[] DATA_Address_Accel { get; private set; }
        public byte[] DATA_Address_ExtT { get; private set; }
        public byte[] DATA_Address_Offset { get; private set; }
        public DeviceService()
        {
            // _Device is never set to null in the code shown, so the null checks in the
            // dispatchers only matter if that changes.
            _Device = new Device();
            DATA_Count = 0;
            DATA_BeginTime = 0;
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_RH = null;
            DATA_Address_Accel = null;
            DATA_Address_ExtT = null;
        }

        /// <summary>
        /// Hands the scan to the shared USBManager and returns whatever handle it produces; this
        /// service does not keep the handle.
        /// </summary>
        public SafeFileHandle FindDevice()
        {
            return USBManager.GetInstance().Scanner();
        }

        /// <summary>
        /// Opening is delegated as well, so the result depends only on USBManager's state and not
        /// on any field of this service.
        /// </summary>
        public bool OpenDevice()
        {
            return USBManager.GetInstance().Open();
        }

        /// <summary>
        /// Closes the connection held by USBManager.GetInstance(); any other user of that same
        /// object loses the connection too.
        /// </summary>
        public void Dispose()
        {
            USBManager.GetInstance().Close();
        }

        /// <summary>
        /// Reads six identity bytes, maps them to a DeviceType, parses the firmware number and then
        /// reads the 12-byte ID. It returns false if either read fails on both protocols, and also
        /// when any exception is logged, for example when the firmware string is not decimal.
        /// </summary>
        public bool GetDeviceInfo()
        {
            try
            {
                // Bytes 0-1 hold a model code, bytes 2-3 a hardware code and bytes 4-5 the
                // firmware; each pair becomes a four-character hex string below.
                byte[] data = new byte[6];
                // The read is tried with 236 first and retried with 232 and another address only
                // if that fails; the && short-circuits, so the second read is not sent when the
                // first one succeeds.
                if (!USBManager.GetInstance().Read(236, 0x04000000, ref data) && !USBManager.GetInstance().Read(232, 0x05000000, ref data))
                {
                    return false;
                }
                // Matching works on hex text, so bytes 0x03 0x01 become "0301" and match the
                // TempU03 branch when the hardware code is "0100" or "0104".
                var hardware_msg = BytesUtil.ToHexString(BytesUtil.CloneRange(data, 0, 2));
                var hardware = BytesUtil.ToHexString(BytesUtil.CloneRange(data, 2, 2));
                var firm = BytesUtil.ToHexString(BytesUtil.CloneRange(data, 4, 2));

                if (hardware_msg == "0301" && (hardware == "0100" || hardware == "0104"))
                {
                    _Device.DType = DeviceType.TempU03;
                }
                else if (hardware_msg == "0302" && (hardware == "0200" || hardware == "0201"))
                {
                    _Device.DType = DeviceType.TempU04;
                }
                else if (hardware_msg == "0304" && hardware == "0401")
                {
                    _Device.DType = DeviceType.TempU06L60;
                    firm = firm.Substring(1); // 本身是四个字节,向右移动一个字节变成3个字节
                }
                else if (hardware_msg == "0307" && hardware == "0401")
                {
                    _Device.DType = DeviceType.TempU06L100;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0308" && hardware == "0401")
                {
                    _Device.DType = DeviceType.TempU06L200;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0309" && hardware == "0401")
                {
                    _Device.DType = DeviceType.TempU06L80;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0403" && hardware == "0401")
                {
                    _Device.DType = DeviceType.TempU08;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0410" && hardware == "0403")
                {
                    _Device.DType = DeviceType.TempU08B;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0703" && (hardware == "0200" || hardware == "0405"))
                {
                    _Device.DType = DeviceType.TempU07;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0701" && hardware == "0404")
                {
                    _Device.DType = DeviceType.TempU07B;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0702" && hardware == "0404")
                {
                    _Device.DType = DeviceType.TempU07L100;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0704" && (hardware == "0200" || hardware == "0405"))
                {
                    _Device.DType = DeviceType.TempU07TH;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0501" || (hardware_msg == "0401" && hardware == "0401"))
                {
                    // The model code "0501" is accepted with any hardware code, while "0401" also
                    // needs hardware "0401".
                    _Device.DType = DeviceType.TempU02;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0201" && hardware == "0100")
                {
                    _Device.DType = DeviceType.TempU02A_N;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0502" || (hardware_msg == "0402" && hardware == "0401"))
                {
                    // The same pattern as TempU02: "0502" matches alone, and "0402" needs hardware
                    // "0401".
                    _Device.DType = DeviceType.TempU05;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0420" && hardware == "0401")
                {
                    _Device.DType = DeviceType.TempU09;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0801" && hardware == "0100")
                {
                    _Device.DType = DeviceType.VELTEVEX801_L40;
                    firm = firm.Substring(1);
                }
                else if (hardware_msg == "0510" && hardware == "0100")
                {
                    _Device.DType = DeviceType.TempU12;
                    firm = firm.Substring(1);
                }
                else
                {
                    // An unrecognised model keeps all four firmware digits, and the config
                    // dispatchers return null or false for DeviceType.Unknown.
                    _Device.DType = DeviceType.Unknown;
                }

                _Device.Hardware = hardware;
                // The hex text is parsed as a decimal number. After Substring(1) the string "0570"
                // becomes "570", which is 570 and so selects the v57 readers; a hex digit A-F
                // makes Convert.ToInt32 throw, and the catch below then returns false.
                _Device.FirmwareVersion = Convert.ToInt32(firm);

                // The ID read uses the same two-protocol fallback with a fresh 12-byte buffer,
                // because data was resized to 6 bytes for the identity read.
                data = new byte[12];
                if (!USBManager.GetInstance().Read(236, 0x2100, ref data) && !USBManager.GetInstance().Read(232, 0x01000100, ref data))
                {
                    return false;
                }
                // All 12 bytes are decoded, so any zero padding stays in the ID as NUL characters.
                _Device.ID = Encoding.ASCII.GetString(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                // Every failure inside this method is logged here and turned into false, so
                // callers never see the exception.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceInfo => " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Routes to a reader by DType and, for some models, by firmware number. It returns null
        /// for Unknown, for an unmatched type, or when the chosen reader fails.
        /// </summary>
        public DeviceConfig GetDeviceConfig()
        {
            if (_Device == null || _Device.DType == DeviceType.Unknown)
            {
                return null;
            }
            else if (_Device.DType == DeviceType.TempU03)
            {
                // The threshold is strict: firmware 501 selects the v5 layout, while firmware 500
                // still uses the older layout.
                if (_Device.FirmwareVersion > 500)
                {
                    return GetDeviceConfig_U03_v5();
                }
                else
                {
                    return GetDeviceConfig_U03();
                }
            }
            else if (_Device.DType == DeviceType.TempU04)
            {
                if (_Device.FirmwareVersion > 400)
                {
                    return GetDeviceConfig_U04_v4();
                }
                else
                {
                    return GetDeviceConfig_U04();
                }
            }
            else if (_Device.DType == DeviceType.TempU06L60 || _Device.DType == DeviceType.TempU06L80 || _Device.DType == DeviceType.TempU06L100 || _Device.DType == DeviceType.TempU06L200)
            {
                return GetDeviceConfig_U06();
            }
            else if (_Device.DType == DeviceType.TempU08)
            {
                return GetDeviceConfig_U08();
            }
            else if (_Device.DType == DeviceType.TempU08B)
            {
                return GetDeviceConfig_U08B();
            }
            else if (_Device.DType == DeviceType.TempU07B)
            {
                return GetDeviceConfig_U07B();
            }
            else if (_Device.DType == DeviceType.TempU07L100)
            {
                return GetDeviceConfig_U07L();
            }
            else if (_Device.DType == DeviceType.TempU02)
            {
                // Unlike the U03 and U04 checks, this one is inclusive, so firmware 570 already
                // uses the v57 reader.
                if (_Device.FirmwareVersion >= 570)
                {
                    return GetDeviceConfig_U02_v57();
                }
                else
                {
                    return GetDeviceConfig_U02();
                }
            }
            else if (_Device.DType == DeviceType.TempU05)
            {
                if (_Device.FirmwareVersion >= 570)
                {
                    return GetDeviceConfig_U05_v57();
                }
                else
                {
                    return GetDeviceConfig_U05();
                }
            }
            else if (_Device.DType == DeviceType.TempU09)
            {
                return GetDeviceConfig_U09();
            }
            else if (_Device.DType == DeviceType.TempU07)
            {
                return GetDeviceConfig_U07();
            }
            else if (_Device.DType == DeviceType.TempU07TH)
            {
                return GetDeviceConfig_U07RT();
            }
            else if (_Device.DType == DeviceType.TempU02A_N)
            {
                return GetDeviceConfig_U02A_N();
            }
            else if (_Device.DType == DeviceType.VELTEVEX801_L40)
            {
                return GetDeviceConfig_VELTEVEX801();
            }
            else if (_Device.DType == DeviceType.TempU12)
            {
                return GetDeviceConfig_U12();

            }
            // Reached only by a DType that none of the branches list.
            return null;
        }

        /// <summary>
        /// Mirrors GetDeviceConfig's routing for writes and returns false for an Unknown or
        /// unlisted type. The config object is passed through to the model writer unchanged.
        /// </summary>
        public bool SetDeviceConfig(DeviceConfig config)
        {
            if (_Device == null || _Device.DType == DeviceType.Unknown)
            {
                return false;
            }
            else if (_Device.DType == DeviceType.TempU03)
            {
                if (_Device.FirmwareVersion > 500)
                {
                    return SetDeviceConfig_U03_v5(config);
                }
                else
                {
                    return SetDeviceConfig_U03(config);
                }
            }
            else if (_Device.DType == DeviceType.TempU04)
            {
                if (_Device.FirmwareVersion > 400)
                {
                    return SetDeviceConfig_U04_v4(config);
                }
                else
                {
                    return SetDeviceConfig_U04(config);
                }
            }
            else if (_Device.DType == DeviceType.TempU06L60 || _Device.DType == DeviceType.TempU06L80 || _Device.DType == DeviceType.TempU06L100 || _Device.DType == DeviceType.TempU06L200)
            {
                return SetDeviceConfig_U06(config);
            }
            else if (_Device.DType == DeviceType.TempU08)
            {
                return SetDeviceConfig_U08(config);
            }
            else if (_Device.DType == DeviceType.TempU08B)
            {
                return SetDeviceConfig_U08B(config);
            }
            else if (_Device.DType == DeviceType.TempU07B)
            {
                return SetDeviceConfig_U07B(config);
            }
            else if (_Device.DType == DeviceType.TempU07L100)
            {
                return SetDeviceConfig_U07L(config);
            }
            else if (_Device.DType == DeviceType.TempU02)
            {
                // For U02 and U05, writing has a single routine whatever the firmware number,
                // although reading splits at 570.
                return SetDeviceConfig_U02(config);
            }
            else if (_Device.DType == DeviceType.TempU05)
            {
                return SetDeviceConfig_U05(config);
            }
            else if (_Device.DType == DeviceType.TempU09)
            {
                return SetDeviceConfig_U09(config);
            }
            else if (_Device.DType == DeviceType.TempU07)
            {
                return SetDeviceConfig_U07(config);
            }
            else if (_Device.DType == DeviceType.TempU07TH)
            {
                return SetDeviceConfig_U07RT(config);
            }
            else if (_Device.DType == DeviceType.TempU02A_N)
            {
                return SetDeviceConfig_U02A_N(config);
            }
            else if (_Device.DType == DeviceType.VELTEVEX801_L40)
            {
                return SetDeviceConfig_VELTEVEX801(config);
            }
            else if (_Device.DType == DeviceType.TempU12)
            {
                return SetDeviceConfig_U12(config);
            }
            return false;
        }

        /// <summary>
        /// Decodes the pre-v5 U03 layout, whose length depends on the hardware code. The fields up
        /// to offset 25 are common to every length. Later fields are read only when the numeric
        /// hardware code is high enough, and the description's offset depends on the hardware code.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U03()
        {
            if (_Device == null || _Device.DType != DeviceType.TempU03)
            {
                return null;
            }

            try
            {
                byte[] config = null;
                // Hardware "0100" reads 0x5C (92) bytes and "0104" reads 0x68 (104) bytes, both
                // with command 236 at the same address. Any other code reads 0x1C (28) bytes with
                // command 211.
                if (_Device.Hardware == "0100")
                {
                    config = new byte[0x5C];
                    if (!USBManager.GetInstance().Read(236, 0x018000, ref config))
                    {
                        return null;
                    }
                }
                else if (_Device.Hardware == "0104")
                {
                    config = new byte[0x68];
                    if (!USBManager.GetInstance().Read(236, 0x018000, ref config))
                    {
                        return null;
                    }
                }
                else
                {
                    config = new byte[0x1C];
                    if (!USBManager.GetInstance().Read(211, 0x014000, ref config))
                    {
                        return null;
                    }
                }

                DeviceConfig cfg = new DeviceConfig(this._Device);
                // Only the byte value 0x01 sets unit 1; any other value leaves TemperatureUnit as
                // the DeviceConfig constructor set it.
                if (config[3] == 0x01)
                {
                    cfg.TemperatureUnit = 1;
                }
                // Thresholds are little-endian 16-bit values in tenths, and values above 32767 are
                // treated as negative. For example, bytes 4=0x38 and 5=0xFF give 65336, which
                // becomes (65336-65536)/10 = -20.0.
                double temp_high = (double)(config[5] * 256 + config[4]);
                double temp_low = (double)(config[7] * 256 + config[6]);
                if (temp_high > 32767) { temp_high = (temp_high - 65536) / 10; }
                else { temp_high = (temp_high / 10); }
                if (temp_low > 32767) { temp_low = (temp_low - 65536) / 10; }
                else { temp_low = (temp_low / 10); }

                // Humidity limits use the same signed-tenths encoding as the temperature limits
                // above.
                double humi_high = (config[9] * 256 + config[8]);
                double humi_low = (config[11] * 256 + config[10]);
                if (humi_high > 32767) { humi_high = (humi_high - 65536) / 10; }
                else { humi_high = (humi_high / 10); }
                if (humi_low > 32767) { humi_low = (humi_low - 65536) / 10; }
                else { humi_low = (humi_low / 10); }

                // Interval is an unsigned little-endian 16-bit value, so it ranges from 0 to
                // 65535.
                cfg.Interval = (config[13] * 256 + config[12]);
                // One byte multiplied by 60, so the largest value is 255*60 = 15300.
                cfg.DelayTime = config[14] * 60;

                // The byte holds a signed hour offset. 0xF8 gives (256-248)*-1 = -8, 0x08 gives 8,
                // and bytes from 0x0D to 0xF3 fall through and leave 0.
                int Timezone = 0;
                if (config[15] == 0x00)
                {
                    Timezone = 0x00;
                }
                else if (config[15] >= 0xF4)
                {
                    Timezone = (0x100 - config[15]) * -1;
                }
                else if (config[15] <= 0x0C)
                {
                    Timezone = config[15];
                }
                cfg.Timezone[0] = Timezone;

                // The little-endian 16-bit value at offsets 16-17 is passed into both alarm
                // settings below.
                var logNumber = (config[17] * 256 + config[16]);

                cfg.TemperatureAlarmList = new List<AlarmSetting>();
                // This layout holds one low/high pair per quantity, so each list gets exactly one
                // AlarmSetting with both sides enabled.
                cfg.TemperatureAlarmList.Add(new AlarmSetting(true, temp_low, true, temp_high, 0, logNumber, 0, logNumber));
                cfg.HumidityAlarmList = new List<AlarmSetting>();
                cfg.HumidityAlarmList.Add(new AlarmSetting(true, humi_low, true, humi_high, 0, logNumber, 0, logNumber));

                cfg.IsButtonStop = false;
                if (config[18] == 0x01)
                {
                    cfg.IsButtonStop = true;
                }

                // Only the byte value 62 selects Chinese, and that choice also decides how the
                // description bytes are decoded later.
                if (config[19] == 62)
                {
                    cfg.PDFLanguage = "zh-CN";
                }
                else
                {
                    cfg.PDFLanguage = "en-US";
                }

                // Years are stored as an offset from 1980, so byte 38 means 2018; the date is
                // assembled as text and parsed with the current culture's rules.
                var year = Convert.ToString(config[20] + 1980);
                var month = Convert.ToString(config[21]);
                var day = Convert.ToString(config[22]);
                var hour = Convert.ToString(config[23]);
                var minute = Convert.ToString(config[24]);
                var second = Convert.ToString(config[25]);
                try
                {
                    // An invalid date, for example a month byte of 0, throws; the empty catch then
                    // leaves DeviceDateTime at its default value.
                    cfg.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(year + "/" + month + "/" + day + " " + hour + ":" + minute + ":" + second));
                }
                catch (Exception)
                {
                }

                // The hex hardware code is read as a decimal number, so "0100" becomes 100 and
                // "0104" becomes 104, and this block runs for both.
                if (Convert.ToInt32(_Device.Hardware) >= Convert.ToInt32("0100"))
                {
                    // A byte cannot be negative, so in practice only values above 60 are reset to
                    // 0.
                    var setCode = Convert.ToInt32(config[28]);
                    if (setCode < 0 || setCode > 60)
                    {
                        setCode = 0;
                    }
                    cfg.Timezone[1] = setCode;

                    cfg.TimeFormat = 0;
                    // 26 maps to format 1, 1 maps to format 2, and any other value keeps format 0.
                    if (config[29] == 26)
                    {
                        cfg.TimeFormat = 1;
                    }
                    else if (config[29] == 1)
                    {
                        cfg.TimeFormat = 2;
                    }

                    if (config[30] == 26)
                    {
                        cfg.ChartSet = 1;
                    }

                    if (_Device.Hardware == "0100")
                    {
                        cfg.Description = "";
                        // The description covers offsets 36 to length-2, which is 55 bytes in the
                        // 92-byte block. Trailing '0' hex digits are trimmed, and one is put back
                        // when the count is odd: bytes 41 42 30 00 give "41423000", then "41423",
                        // then "414230", which decodes to "AB0".
                        var str = BytesUtil.ToHexString(BytesUtil.CloneRange(config, 36, config.Length - 36 - 1)).TrimEnd('0');
                        if (str.Length % 2 != 0)
                        {
                            str = str + "0";
                        }
                        if (cfg.PDFLanguage == "zh-CN")
                        {
                            cfg.Description = (Encoding.Default).GetString(BytesUtil.FromHexString(str));
                        }
                        else
                        {
                            cfg.Description = (Encoding.ASCII).GetString(BytesUtil.FromHexString(str));
                        }
                    }
                }
                // Only hardware 104 and above stores calibration and start-time fields at offsets
                // 32-43, and a description starting at offset 48.
                if (Convert.ToInt32(_Device.Hardware) >= Convert.ToInt32("0104"))
                {
                    // Offset 33 supplies the high byte and offset 32 the low byte. Parsing the
                    // four hex digits in base 16 as an Int16 keeps the sign, so "FFEC" becomes -20
                    // and the calibration becomes -2.0.
                    short temp_offset = Convert.ToInt16(BitConverter.ToString(config, 33, 1).PadLeft(2, '0') + BitConverter.ToString(config, 32, 1).PadLeft(2, '0'), 16);
                    cfg.TemperatureCalibration = Convert.ToDouble(temp_offset) / 10;
                    short humi_offset = Convert.ToInt16(BitConverter.ToString(config, 35, 1).PadLeft(2, '0') + BitConverter.ToString(config, 34, 1).PadLeft(2, '0'), 16);
                    cfg.HumidityCalibration = Convert.ToDouble(humi_offset) / 10;

                    try
                    {
                        // A year byte of 0 is replaced by 2018 so the date can still be parsed.
                        year = config[36] > 0 ? Convert.ToString(config[36] + 1980) : "2018";
                        month = Convert.ToString(config[37]).PadLeft(2, '0');
                        day = Convert.ToString(config[38]).PadLeft(2, '0');
                        hour = Convert.ToString(config[39]).PadLeft(2, '0');
                        minute = Convert.ToString(config[40]).PadLeft(2, '0');
                        second = Convert.ToString(config[41]).PadLeft(2, '0');

                        cfg.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(year).ToString() + "/" + Convert.ToInt32(month).ToString() + "/" + Convert.ToInt32(day).ToString() + " "
                            + Convert.ToInt32(hour).ToString() + ":" + Convert.ToInt32(minute).ToString() + ":" + Convert.ToInt32(second).ToString()));
                    }
                    catch (Exception)
                    {
                        // 0 marks a start time that could not be parsed; the check below can still
                        // replace it with -1.
                        cfg.StartTime = 0;
                    }

                    cfg.LCD = Convert.ToInt32(config[42]);

                    // This runs after the date parse, so a zero byte at offset 43 forces StartTime
                    // to -1 even when a valid date was stored.
                    if (config[43] == 0)
                    {
                        cfg.StartTime = -1;
                    }
                    cfg.Description = "";
                    // The same trim-and-pad decoding as the 0100 description, but from offset 48:
                    // 104-48-1 = 55 bytes.
                    var str = BytesUtil.ToHexString(BytesUtil.CloneRange(config, 48, config.Length - 48 - 1)).TrimEnd('0');
                    if (str.Length % 2 != 0)
                    {
                        str = str + "0";
                    }
                    if (cfg.PDFLanguage == "zh-CN")
                    {
                        cfg.Description = (Encoding.Default).GetString(BytesUtil.FromHexString(str));
                    }
                    else
                    {
                        cfg.Description = (Encoding.ASCII).GetString(BytesUtil.FromHexString(str));
                    }
                }
                // The cached field holds a clone of cfg, and the method returns that cached object
                // itself, so a caller who edits the result also changes _DeviceConfig.
                _DeviceConfig = (DeviceConfig)cfg.Clone();
                return _DeviceConfig;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U03 => " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Decodes the 304-byte v5 U03 block. Settings occupy offsets 3-39 and 96-103, two
        /// temperature alarm blocks sit at 0x40 and 0x50, the description at 128-247, and two
        /// humidity alarm blocks at 0x110 and 0x120. The last humidity block ends exactly at offset
        /// 303.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U03_v5()
        {
            if (_Device == null || _Device.DType != DeviceType.TempU03)
            {
                return null;
            }

            try
            {
                byte[] config = null;
                // The buffer must stay 304 bytes, because the second humidity alarm block reads up
                // to offset 0x12F.
                config = new byte[304];
                if (!USBManager.GetInstance().Read(236, 0x03F000, ref config))
                {
                    return null;
                }

                DeviceConfig cfg = new DeviceConfig(this._Device);
                if (config[3] == 0x01)
                {
                    cfg.TemperatureUnit = 1;
                }

                // Byte 4 chooses among three results: 0 gives -1, 1 gives a decoded start date
                // (see below), and any other value leaves 0.
                if (config[4] == 0x00)
                {
                    cfg.StartTime = -1;
                }
                else
                {
                    cfg.StartTime = 0;
                }

                cfg.IsButtonStop = false;
                if (config[5] == 0x01)
                {
                    cfg.IsButtonStop = true;
                }

                cfg.RepeateStart = 0;
                // The stored flag is inverted: a zero byte means RepeateStart = 1.
                if (config[6] == 0x00)
                {
                    cfg.RepeateStart = 1;
                }

                // A 32-bit value read with BitConverter's host byte order. A value above
                // int.MaxValue makes Convert.ToInt32 throw, and the outer catch then returns null.
                cfg.Interval = Convert.ToInt32(BitConverter.ToUInt32(BytesUtil.CloneRange(config, 8, 4), 0));
                // An unsigned 16-bit count multiplied by 60, as in the older layout but twice as
                // wide.
                cfg.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(config, 12, 2), 0)) * 60;

                try
                {
                    // The start date is decoded only when byte 4 is exactly 0x01; a parse failure
                    // is swallowed and StartTime stays 0.
                    if (config[4] == 0x01)
                    {
                        var year = config[14] > 0 ? Convert.ToString(config[14] + 1980) : "2018";
                        var month = Convert.ToString(config[15]).PadLeft(2, '0');
                        var day = Convert.ToString(config[16]).PadLeft(2, '0');
                        var hour = Convert.ToString(config[17]).PadLeft(2, '0');
                        var minute = Convert.ToString(config[18]).PadLeft(2, '0');
                        var second = Convert.ToString(config[19]).PadLeft(2, '0');

                        cfg.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(year).ToString() + "/" + Convert.ToInt32(month).ToString() + "/" + Convert.ToInt32(day).ToString() + " "
                            + Convert.ToInt32(hour).ToString() + ":" + Convert.ToInt32(minute).ToString() + ":" + Convert.ToInt32(second).ToString()));
                    }
                }
                catch (Exception)
                {
                }

                int Timezone = 0;
                // Same signed-hour rule as the older layout: 0x00 gives 0, 0xF4 and above are
                // negative, up to 0x0C is positive, and anything else gives 0.
                if (config[20] == 0x00)
                {
                    Timezone = 0x00;
                }
                else if (config[20] >= 0xF4)
                {
                    Timezone = (0x100 - config[20]) * -1;
                }
                else if (config[20] <= 0x0C)
                {
                    Timezone = config[20];
                }
                cfg.Timezone[0] = Timezone;

                var setCode = Convert.ToInt32(config[21]);
                if (setCode < 0 || setCode > 60)
                {
                    setCode = 0;
                }
                cfg.Timezone[1] = setCode;

                // Only 0x01 enables DST; every other byte value gives 0.
                cfg.DST = config[22] == 0x01 ? 1 : 0;

                cfg.TimeFormat = 0;
                if (config[23] == 26)
                {
                    cfg.TimeFormat = 1;
                }
                else if (config[23] == 1)
                {
                    cfg.TimeFormat = 2;
                }

                try
                {
                    var year = Convert.ToString(config[24] + 1980);
                    var month = Convert.ToString(config[25]);
                    var day = Convert.ToString(config[26]);
                    var hour = Convert.ToString(config[27]);
                    var minute = Convert.ToString(config[28]);
                    var second = Convert.ToString(config[29]);
                    cfg.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(year + "/" + month + "/" + day + " " + hour + ":" + minute + ":" + second));
                }
                catch (Exception)
                {
                }

                // Calibration moves down to offsets 30-33 but keeps the high-byte-first hex parse,
                // so bytes 30=0x0A and 31=0x00 give "000A", which is 10, and a calibration of 1.0.
                short temp_offset = Convert.ToInt16(BitConverter.ToString(config, 31, 1).PadLeft(2, '0') + BitConverter.ToString(config, 30, 1).PadLeft(2, '0'), 16);
                cfg.TemperatureCalibration = Convert.ToDouble(temp_offset) / 10;
                short humi_offset = Convert.ToInt16(BitConverter.ToString(config, 33, 1).PadLeft(2, '0') + BitConverter.ToString(config, 32, 1).PadLeft(2, '0'), 16);
                cfg.HumidityCalibration = Convert.ToDouble(humi_offset) / 10;

                cfg.LCD = Convert.ToInt32(config[34]);

                // This layout adds Japanese for the byte value 26, and that selects Shift-JIS for
                // the description below.
                if (config[35] == 26)
                {
                    cfg.PDFLanguage = "ja";
                }
                else if (config[35] == 62)
                {
                    cfg.PDFLanguage = "zh-CN";
                }
                else
                {
                    cfg.PDFLanguage = "en-US";
                }

                cfg.ChartSet = 0;
                if (config[36] == 26)
                {
                    cfg.ChartSet = 1;
                }

                // Only the values 1 and 2 change FileType; anything else stays 0.
                cfg.FileType = 0;
                if (config[37] == 1)
                {
                    cfg.FileType = 1;
                }
                else if (config[37] == 2)
                {
                    cfg.FileType = 2;
                }

                cfg.PdfTempStop = 0;
                //16进制的1
                if (config[39] == 1)
                {
                    cfg.PdfTempStop = 1;
                }

                // Each 16-byte alarm block is laid out as low enable, type, value (offsets +2..+3)
                // and delay (+4..+7), then the same four fields for the high side at +8..+0xF. A
                // side is enabled only when its first byte is 26, and a disabled side keeps
                // AlarmSetting's defaults.
                int i = 0x40;
                var alarm1 = new AlarmSetting();
                alarm1.L_Enable = config[0x00 + i] == 26;
                if (alarm1.L_Enable)
                {
                    alarm1.L_AlarmType = config[0x01 + i] == 26 ? 1 : 0;
                    double temp_low = (double)(config[0x03 + i] * 256 + config[0x02 + i]);
                    if (temp_low > 32767) { temp_low = (temp_low - 65536) / 10; }
                    else { temp_low = (temp_low / 10); }
                    alarm1.L = temp_low;
                    // The delay is an unsigned 32-bit value widened to Int64, so it cannot
                    // overflow here.
                    alarm1.L_DelayTime = Convert.ToInt64(System.BitConverter.ToUInt32(BytesUtil.CloneRange(config, 0x04 + i, 4), 0));
                }
                alarm1.H_Enable = config[0x08 + i] == 26;
                if (alarm1.H_Enable)
                {
                    alarm1.H_AlarmType = config[0x09 + i] == 26 ? 1 : 0;
                    double temp_high = (double)(config[0x0B + i] * 256 + config[0x0A + i]);
                    if (temp_high > 32767) { temp_high = (temp_high - 65536) / 10; }
                    else { temp_high = (temp_high / 10); }
                    alarm1.H = temp_high;
                    alarm1.H_DelayTime = Convert.ToInt64(System.BitConverter.ToUInt32(BytesUtil.CloneRange(config, 0x0C + i, 4), 0));
                }

                // The second temperature block follows directly at 0x50 and is decoded the same
                // way.
                i = 0x50;
                var alarm2 = new AlarmSetting();
                alarm2.L_Enable = config[0x00 + i] == 26;
                if (alarm2.L_Enable)
                {
                    alarm2.L_AlarmType = config[0x01 + i] == 26 ? 1 : 0;
                    double temp_low = (double)(config[0x03 + i] * 256 + config[0x02 + i]);
                    if (temp_low > 32767) { temp_low = (temp_low - 65536) / 10; }
                    else { temp_low = (temp_low / 10); }
                    alarm2.L = temp_low;
                    alarm2.L_DelayTime = Convert.ToInt64(System.BitConverter.ToUInt32(BytesUtil.CloneRange(config, 0x04 + i, 4), 0));
                }
                alarm2.H_Enable = config[0x08 + i] == 26;
                if (alarm2.H_Enable)
                {
                    alarm2.H_AlarmType = config[0x09 + i] == 26 ? 1 : 0;
                    double temp_high = (double)(config[0x0B + i] * 256 + config[0x0A + i]);
                    if (temp_high > 32767) { temp_high = (temp_high - 65536) / 10; }
                    else { temp_high = (temp_high / 10); }
                    alarm2.H = temp_high;
                    alarm2.H_DelayTime = Convert.ToInt64(System.BitConverter.ToUInt32(BytesUtil.CloneRange(config, 0x0C + i, 4), 0));
                }

                // The temperature list always holds two entries, even when both sides of an alarm
                // are disabled.
                cfg.TemperatureAlarmList = new List<AlarmSetting>();
                cfg.TemperatureAlarmList.Add(alarm1);
                cfg.TemperatureAlarmList.Add(alarm2);

                // The humidity blocks start at 0x110 (272), after the description area, and use
                // the same layout and signed-tenths values.
                i = 0x110;
                var alarm3 = new AlarmSetting();
                alarm3.L_Enable = config[0x00 + i] == 26;
                if (alarm3.L_Enable)
                {
                    alarm3.L_AlarmType = config[0x01 + i] == 26 ? 1 : 0;
                    double humi_low = (double)(config[0x03 + i] * 256 + config[0x02 + i]);
                    if (humi_low > 32767) { humi_low = (humi_low - 65536) / 10; }
                    else { humi_low = (humi_low / 10); }
                    alarm3.L = humi_low;
                    alarm3.L_DelayTime = Convert.ToInt64(System.BitConverter.ToUInt32(BytesUtil.CloneRange(config, 0x04 + i, 4), 0));
                }
                alarm3.H_Enable = config[0x08 + i] == 26;
                if (alarm3.H_Enable)
                {
                    alarm3.H_AlarmType = config[0x09 + i] == 26 ? 1 : 0;
                    double humi_high = (double)(config[0x0B + i] * 256 + config[0x0A + i]);
                    if (humi_high > 32767) { humi_high = (humi_high - 65536) / 10; }
                    else { humi_high = (humi_high / 10); }
                    alarm3.H = humi_high;
                    alarm3.H_DelayTime = Convert.ToInt64(System.BitConverter.ToUInt32(BytesUtil.CloneRange(config, 0x0C + i, 4), 0));
                }

                i = 0x120;
                var alarm4 = new AlarmSetting();
                alarm4.L_Enable = config[0x00 + i] == 26;
                if (alarm4.L_Enable)
                {
                    alarm4.L_AlarmType = config[0x01 + i] == 26 ? 1 : 0;
                    double humi_low = (double)(config[0x03 + i] * 256 + config[0x02 + i]);
                    if (humi_low > 32767) { humi_low = (humi_low - 65536) / 10; }
                    else { humi_low = (humi_low / 10); }
                    alarm4.L = humi_low;
                    alarm4.L_DelayTime = Convert.ToInt64(System.BitConverter.ToUInt32(BytesUtil.CloneRange(config, 0x04 + i, 4), 0));

                }
                alarm4.H_Enable = config[0x08 + i] == 26;
                if (alarm4.H_Enable)
                {
                    alarm4.H_AlarmType = config[0x09 + i] == 26 ? 1 : 0;
                    double humi_high = (double)(config[0x0B + i] * 256 + config[0x0A + i]);
                    if (humi_high > 32767) { humi_high = (humi_high - 65536) / 10; }
                    else { humi_high = (humi_high / 10); }
                    alarm4.H = humi_high;
                    alarm4.H_DelayTime = Convert.ToInt64(System.BitConverter.ToUInt32(BytesUtil.CloneRange(config, 0x0C + i, 4), 0));
                }

                cfg.HumidityAlarmList = new List<AlarmSetting>();
                cfg.HumidityAlarmList.Add(alarm3);
                cfg.HumidityAlarmList.Add(alarm4);

                // LogDay sits at offsets 96-97, directly after the second temperature alarm block
                // ends at 0x5F.
                cfg.LogDay = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(config, 96, 2), 0));

                cfg.PDFPassword = "";
                // A zero first byte means no password. Otherwise all six bytes are decoded as
                // ASCII, so a shorter password keeps its padding as NUL characters.
                if (config[98] != 0x00)
                {
                    cfg.PDFPassword = (Encoding.ASCII).GetString(BytesUtil.CloneRange(config, 98, 6));
                }

                cfg.Description = "";
                // The 120-byte description area goes through the same trailing-zero trim and
                // odd-length pad as the older layout.
                var str = BytesUtil.ToHexString(BytesUtil.CloneRange(config, 128, 120)).TrimEnd('0');
                if (str.Length % 2 != 0)
                {
                    str = str + "0";
                }
                if (cfg.PDFLanguage == "zh-CN")
                {
                    cfg.Description = (Encoding.Default).GetString(BytesUtil.FromHexString(str));
                }
                else if (cfg.PDFLanguage == "ja")
                {
                    // Encoding.GetEncoding throws if the shift_jis code page is not available, and
                    // the outer catch then returns null for the whole config.
                    cfg.Description = (Encoding.GetEncoding("shift_jis")).GetString(BytesUtil.FromHexString(str));
                }
                else
                {
                    cfg.Description = (Encoding.ASCII).GetString(BytesUtil.FromHexString(str));
                }
                // As in the older reader, the cached clone is what the caller receives, so changes
                // the caller makes show up in _DeviceConfig.
                _DeviceConfig = (DeviceConfig)cfg.Clone();
                return _DeviceConfig;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U03_v5 => " + ex.Message);
                return null;
            }
        }
    }
}
