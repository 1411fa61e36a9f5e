/*
 * Reads a data logger's recording status and its stored temperature and humidity history over USB,
 * and turns them into a Report. GetReport picks a reader by DeviceType. The default reader and the
 * newer-firmware U02 path both fetch a 64-byte block that starts with 'T','U' and then holds a
 * chain of length-prefixed headers: start, address, mark, time and logger. Each header is found by
 * adding 2 plus the previous header's length to the previous header's offset. The headers fill the
 * class's DATA_Count, DATA_Interval, DATA_BeginTime and DATA_Address_* fields, which later steps
 * use to read and decode sample memory before building one TerminalData per sample for
 * Report.Generate. A failed read, a bad signature or an exception yields false or null, and caught
 * exceptions are written to the error log.
 */
using System;
using System.Collections.Generic;
using TZONE.USBLibrary;
using TempManage.Utils;
using TempManage.Model;

namespace TempManage.Services
{
    public partial class DeviceService : IDisposable
    {
        /// <summary>
        /// Reports the start and stop modes stored in the device's status block. Both outs stay 0
        /// and the result is false unless the block is read, carries the expected signature bytes
        /// and has a non-empty start header.
        /// </summary>
        public bool GetDeviceStatus(out int startMode, out int stopMode)
        {
            startMode = 0;
            stopMode = 0;

            // With no device, or a device of Unknown type, nothing is sent to the USB manager.
            if (_Device == null || _Device.DType == DeviceType.Unknown) return false;

            try
            {
                byte[] data_status = new byte[64];
                // TempU12 is asked with a 0xe8 request for block 6, and every other type with a
                // 0xec request for block 5. The block number sits in the top byte of the address
                // word, so (0x6 << 24) is 0x06000000.
                if (_Device.DType == DeviceType.TempU12)
                {
                    if (!USBManager.GetInstance().Read(0xe8, (0x6 << 24) + (0x00 << 16) + (0x00 << 8) + 0x00, ref data_status))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!USBManager.GetInstance().Read(0xec, (0x5 << 24) + (0x00 << 16) + (0x00 << 8) + 0x00, ref data_status))
                    {
                        return false;
                    }
                }

                // Bytes 0 and 1 must be 'T' and 'U'; any other reply is not treated as a status
                // block.
                if (data_status == null || data_status[0] != (int)'T' || data_status[1] != (int)'U') return false;

                int device_code = data_status[3];
                int device_status = data_status[2];
                int datageter_id = data_status[5];

                // && binds tighter than ||, so the block is rejected when byte 5 is neither 38 nor
                // 49, or when byte 4 is not 38.
                if ((datageter_id != 38) && (datageter_id != 49) || data_status[4] != 38) return false;

                int status_header_pointer = 6;

                // The start header begins at byte 6 with a little-endian length: bytes 0x0C,0x00
                // give 12. Its body follows at byte 8.
                int status_header_length = (int)(data_status[status_header_pointer + 1]) * 256 + (int)(data_status[status_header_pointer]);

                if (status_header_length > 0)
                {
                    // Body byte 0 (block byte 8) is the start mode and body byte 1 (block byte 9)
                    // is the stop mode. An empty header falls through to the false result.
                    startMode = data_status[status_header_pointer + 2];
                    stopMode = data_status[status_header_pointer + 3];
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as an index past a short buffer, is logged here and turns
                // into the false result below.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceStatus => " + e.Message);
            }

            return false;
        }

        public Report GetReport()
        {
            // No device, or an Unknown type, gives null before any reader runs.
            if (_Device == null || _Device.DType == DeviceType.Unknown) return null;

            // U02 and U05 share one reader. Any type without its own case goes to
            // GetDefaultReport.
            switch (_Device.DType)
            {
                case DeviceType.TempU02:
                case DeviceType.TempU05:
                    return GetTempU02Report();
                case DeviceType.VELTEVEX801_L40:
                    return GetVELTEVEX801Report();
                case DeviceType.TempU12:
                    return GetTempU12Report();
                default:
                    return GetDefaultReport();
            }
        }

        /// <summary>
        /// Builds a report from the 0xec status block and the sample memory it points to. First it
        /// resets the shared DATA_* fields. It then parses the header chain into them and reads the
        /// mark, time and logger blocks when their headers ask for them. Finally it reads and
        /// decodes temperature and humidity samples, one TerminalData each, spaced DATA_Interval
        /// apart. Returns null with no config, on any failed read or signature check, when no
        /// sample count or start time was found, or on an exception.
        /// </summary>
        private Report GetDefaultReport()
        {
            if (_DeviceConfig == null) return null;

            //先判斷內存中是否有資料，沒有資料的話不需要讀取歷史記錄
            DATA_Count = 0;
            // The configured interval is the default; a start header in mode 3 can replace it
            // further down.
            DATA_Interval = _DeviceConfig.Interval;
            DATA_BeginTime = 0;
            // Clearing the addresses matters: the sample reads only run for addresses that this
            // call sets, so an earlier report's addresses cannot carry over.
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_RH = null;
            DATA_Address_Offset = null;

            try
            {
                Report report = new Report(_DeviceConfig.Clone() as DeviceConfig);

                //  Start Address Start //

                byte[] Address_Start_buffer = null;

                Address_Start_buffer = new byte[64];

                // Block 5 is fetched with the 0xec request; a false result aborts the report.
                if (USBManager.GetInstance().Read(0xec, (0x5 << 24) + (0x00 << 16) + (0x00 << 8) + 0x00, ref Address_Start_buffer) == false)
                {
                    return null;
                }

                if (Address_Start_buffer == null || Address_Start_buffer[0] != (int)'T' || Address_Start_buffer[1] != (int)'U') return null;

                int Device_code = Address_Start_buffer[3];
                int Device_status = Address_Start_buffer[2];
                int DataGetter_ID = Address_Start_buffer[5];

                // Same gate as in GetDeviceStatus: byte 4 must be 38, and byte 5 must be 38 or 49.
                if ((DataGetter_ID != 38) && (DataGetter_ID != 49) || Address_Start_buffer[4] != 38) return null;

                int Start_header_pointer = 6;

                // Each header has two little-endian length bytes followed by that many body bytes.
                // The offsets below count from the length field, so +2 is the first body byte.
                int Start_header_Length = (int)(Address_Start_buffer[Start_header_pointer + 1]) * 256 + (int)(Address_Start_buffer[Start_header_pointer]);

                if (Start_header_Length > 0)
                {
                    // Start mode and stop mode are single body bytes, as in GetDeviceStatus.
                    report.StartMode = Address_Start_buffer[Start_header_pointer + 2];    //START方式 0-默认 1-endTime 2-greater than 3-较于 4-手动start 5-华氏
                    report.StopMode = Address_Start_buffer[Start_header_pointer + 3];     //停止记录方式
                    // The sample count comes from +4,+5, little-endian: 0x10,0x27 gives 10000.
                    // Headers of 20 bytes or more widen this to 32 bits further down.
                    DATA_Count = (int)(Address_Start_buffer[Start_header_pointer + 5]) * 256 + (int)(Address_Start_buffer[Start_header_pointer + 4]); //记录总资料
                    // Year, month, day, hour, minute and second are single bytes. They are joined
                    // as text behind "20" and parsed by Convert.ToDateTime; a combination that
                    // does not parse throws and ends in the catch.
                    string Year = Convert.ToString((int)(Address_Start_buffer[Start_header_pointer + 6]));
                    string Month = Convert.ToString((int)(Address_Start_buffer[Start_header_pointer + 7]));
                    string Day = Convert.ToString((int)(Address_Start_buffer[Start_header_pointer + 8]));
                    string Hour = Convert.ToString((int)(Address_Start_buffer[Start_header_pointer + 9]));
                    string Minute = Convert.ToString((int)(Address_Start_buffer[Start_header_pointer + 10]));
                    string Second = Convert.ToString((int)(Address_Start_buffer[Start_header_pointer + 11]));
                    string time = "20" + Year + "/" + Month + "/" + Day + " " + Hour + ":" + Minute + ":" + Second;

                    DateTime dt = Convert.ToDateTime(time);
                    //設置時區
                    dt = dt.AddHours(_DeviceConfig.Timezone[0] * -1);
                    // Together with the hour shift above, this moves device time back by the
                    // configured zone. Timezone[1] minutes are subtracted when the hour part is
                    // positive and added otherwise, so {8,0} subtracts 8 h and {-3,30} adds 3 h 30
                    // min.
                    dt = dt.AddMinutes(_DeviceConfig.Timezone[0] > 0 ? _DeviceConfig.Timezone[1] * -1 : _DeviceConfig.Timezone[1]);
                    time = dt.ToString("yyyy/MM/dd HH:mm:ss");

                    // The shifted time is formatted, parsed back and turned into the start
                    // timestamp. A result of 0 later makes the method return null.
                    DATA_BeginTime = DateTimeUtil.GetUTCTimestamp(Convert.ToDateTime(time)); 

                    // MKT sits at +12,+13 and is read only when the start header is at least 12
                    // bytes long.
                    if (Start_header_Length >= 12)
                    {
                        //判斷 1.旧 BT12 t37s03 fw_version小於321    2.u04 fw_version小於103
                        if (
                            (_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion < 321) ||
                            (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion < 103) ||
                            (_Device.DType == DeviceType.TempU02 || _Device.DType == DeviceType.TempU05)
                        )
                        {
                            // Older format: little-endian two's complement in tenths. Low 0x12 and
                            // high 0xFF give 65298, minus 65536 is -238, so MKT is -23.8.
                            int MKT = (int)(Address_Start_buffer[Start_header_pointer + 13]) * 256 + Address_Start_buffer[Start_header_pointer + 12];
                            if (MKT > 32767) MKT -= 65536;
                            report.MKT = MKT / 10.0;
                        }
                        else
                        {
                            // Newer format is sign-magnitude, with MKT_buffer holding the high
                            // byte first. Bit 7 of the high byte is the sign and the remaining 15
                            // bits are the value in tenths.
                            byte[] MKT_buffer = new byte[] { Address_Start_buffer[Start_header_pointer + 13], Address_Start_buffer[Start_header_pointer + 12] };

                            // A high byte of 0xFE, or 0xFFFF overall, is a no-value marker and
                            // becomes AppGlobal.InvalidateNumber.
                            if (MKT_buffer[0] == 0xfe || (MKT_buffer[0] == 0xff && MKT_buffer[1] == 0xff))
                            {
                                report.MKT = AppGlobal.InvalidateNumber;
                            }
                            else
                            {
                                // Shifting left and then right through byte drops bit 7. High 0x80
                                // and low 0xFA give 0*256 + 250 = 250; the set sign bit makes it
                                // -250, so MKT is -25.0.
                                int MKT = (byte)((byte)(MKT_buffer[0] << 1) >> 1) * 256 + MKT_buffer[1];
                                if ((MKT_buffer[0] >> 7) == 1) MKT *= -1;
                                report.MKT = MKT / 10.0;
                            }
                        }
                    }

                    if (Start_header_Length >= 16)
                    {
                        // Four bytes at +14..+17 hold an offset counted in 2-byte samples, used
                        // when reading sample memory.
                        DATA_Address_Offset = BytesUtil.CloneRange(Address_Start_buffer, Start_header_pointer + 14, 4);
                    }
                    if (Start_header_Length >= 20)
                    {
                        // A header of 20 bytes or more carries the high 16 bits of the count at
                        // +20,+21. With the low word at +4,+5 the four bytes form a little-endian
                        // int: 10,27,01,00 hex gives 0x00012710 = 75536 samples.
                        DATA_Count = BitConverter.ToInt32(new byte[] { Address_Start_buffer[Start_header_pointer + 4], Address_Start_buffer[Start_header_pointer + 5], Address_Start_buffer[Start_header_pointer + 20], Address_Start_buffer[Start_header_pointer + 21] }, 0); //記錄總資料
                    }
                    if (report.StartMode == 3 && Start_header_Length >= 22)
                    {
                        // In start mode 3, a header of 22 bytes or more supplies its own interval
                        // from +22,+23, replacing the configured one.
                        DATA_Interval = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(Address_Start_buffer, Start_header_pointer + 22, 2), 0));
                    }
                }
                //  Start Address End //

                //  Address_M Start //
                int Address_M_pointer = Start_header_pointer + 2 + Start_header_Length;
                // The address header starts right after the start header, at 6 + 2 +
                // Start_header_Length; a 24-byte start header puts it at 32.
                int Address_M_Length = (int)(Address_Start_buffer[Address_M_pointer + 1]) * 256 + (int)(Address_Start_buffer[Address_M_pointer]);

                if (Address_M_Length > 0)
                {
                    int is_selecttime = (int)(Address_Start_buffer[Address_M_pointer + 3]);

                    // A byte is never negative, so the temperature address at +4..+7 is taken
                    // whenever this header is non-empty. A flag of 1 or more also takes the
                    // humidity address at +8..+11.
                    if (is_selecttime >= 0)
                    {
                        DATA_Address_T = BytesUtil.CloneRange(Address_Start_buffer, Address_M_pointer + 4, 4);
                    }

                    if (is_selecttime >= 1)
                    {
                        DATA_Address_RH = BytesUtil.CloneRange(Address_Start_buffer, Address_M_pointer + 8, 4);
                    }
                }

                // One mark flag per sample, 0 by default. It is sized only after the start header
                // has set DATA_Count.
                int[] bin = new int[DATA_Count];

                //  Address_M End   //

                //  Bin_Header Start //

                int Bin_Header_pointer = Address_M_pointer + Address_M_Length + 2;
                // The mark header follows the address header the same way. In its body, +2 is the
                // number of mark entries and +4 the bytes per entry.
                int Bin_Header_Length = (int)(Address_Start_buffer[Bin_Header_pointer + 1]) * 256 + (int)(Address_Start_buffer[Bin_Header_pointer]);

                if (Bin_Header_Length > 0)
                {
                    int use_bin = (int)(Address_Start_buffer[Bin_Header_pointer + 2]);
                    int reserve_space = (int)(Address_Start_buffer[Bin_Header_pointer + 3]);
                    int bin_resolution = (int)(Address_Start_buffer[Bin_Header_pointer + 4]);

                    if (use_bin > 0)
                    {
                        byte[] buffer = new byte[64];

                        // Marks live in block 7. The reply must carry 'T','U', 38 at byte 4 and
                        // 'M' at byte 5, or the report is null.
                        if (USBManager.GetInstance().Read(0Xec, (0x7 << 24) + (0x00 << 16) + (0x00 << 8) + 0x00, ref buffer) == false)
                        {
                            return null;
                        }

                        if (buffer == null || buffer[0] != (int)'T' || buffer[1] != (int)'U' || buffer[4] != 38 || buffer[5] != (int)'M') return null;

                        // Bytes 6,7 give the reply length. Entries start at byte 12 and
                        // buffer_Length - 4 bytes are taken from there; a length of 10 leaves 6
                        // bytes, such as three 2-byte entries.
                        int buffer_Length = ((int)(buffer[7]) * 256 + buffer[6]);

                        if (buffer_Length > 6)
                        {
                            //range to read
                            byte[] buffer_payload = BytesUtil.CloneRange(buffer, 12, buffer_Length - 4);

                            for (int i = 0; i < use_bin; i++)
                            {
                                // Entry i begins at i*bin_resolution in the payload. Its first two
                                // bytes, little-endian, are the zero-based sample index.
                                byte[] buffer_payload_index = BytesUtil.CloneRange(buffer_payload, (i * bin_resolution), bin_resolution);

                                //ignore list
                                if (!(buffer_payload_index[0] == 0xff && buffer_payload_index[1] == 0xff) && buffer_payload_index[0] != 0xfe)
                                {
                                    // Pairs of 0xFFFF, or a low byte of 0xFE, are skipped as
                                    // empty. An index of 5 marks the sample that later gets ID 6,
                                    // and an index at or past DATA_Count is ignored.
                                    int index = (int)(buffer_payload_index[1]) * 256 + buffer_payload_index[0];
                                    if (index < bin.Length) bin[index] = 1;
                                }
                            }
                        }
                    }
                }
                //  Bin_Header End  //

                //  DataTime_Header Start //

                int DataTime_Header_pointer = Bin_Header_pointer + Bin_Header_Length + 2;
                // If the time header's record type is above 0, block 8 must be read and carry 'T'
                // at byte 5; otherwise the whole report is null.
                int DataTime_Header_Length = (int)(Address_Start_buffer[DataTime_Header_pointer + 1]) * 256 + (int)(Address_Start_buffer[DataTime_Header_pointer]);

                if (DataTime_Header_Length > 0)
                {
                    int recordType = (int)(Address_Start_buffer[DataTime_Header_pointer + 2]);
                    int dataTime_resolution = (int)(Address_Start_buffer[DataTime_Header_pointer + 3]);
                    int total_size = (int)(Address_Start_buffer[DataTime_Header_pointer + 4]);

                    if (recordType > 0)
                    {
                        byte[] buffer = new byte[64];

                        if (USBManager.GetInstance().Read(0Xec, (0x8 << 24) + (0x00 << 16) + (0x00 << 8) + 0x00, ref buffer) == false)
                        {
                            return null;
                        }

                        if (buffer == null || buffer[0] != (int)'T' || buffer[1] != (int)'U' || buffer[4] != 38 || buffer[5] != (int)'T') return null;
                    }
                }
                //  DataTime_Header End  //

                //  Logger_Header Start //

                int Logger_Header_pointer = DataTime_Header_pointer + DataTime_Header_Length + 2;
                // The logger header works the same way, using block 9 with 'H' at byte 5.
                int Logger_Header_Length = (int)(Address_Start_buffer[Logger_Header_pointer + 1]) * 256 + (int)(Address_Start_buffer[Logger_Header_pointer]);

                if (Logger_Header_Length > 0)
                {
                    int Logger_recordType = (int)(Address_Start_buffer[Logger_Header_pointer + 2]);
                    int Logger_resolution = (int)(Address_Start_buffer[Logger_Header_pointer + 3]);
                    int Logger_total_size = (int)(Address_Start_buffer[Logger_Header_pointer + 4]);

                    if ((Logger_recordType > 0))
                    {
                        byte[] buffer = new byte[64];

                        if (USBManager.GetInstance().Read(0Xec, (0x9 << 24) + (0x00 << 16) + (0x00 << 8) + 0x00, ref buffer) == false)
                        {
                            return null;
                        }

                        if (buffer == null || buffer[0] != (int)'T' || buffer[1] != (int)'U' || buffer[4] != 38 || buffer[5] != (int)'H') return null;
                    }
                }
                //  Logger_Header End //

                if (DATA_Count == 0 || DATA_BeginTime == 0) return null;

                // Temperatures default to 0.0 and keep that value when no temperature address was
                // found.
                double[] temperatures = new double[DATA_Count];

                //  Data_T Start  //
                if (DATA_Address_T != null)
                {
                    // Two bytes per sample. BitConverter reads the stored address in the machine's
                    // byte order.
                    byte[] data_T = new byte[DATA_Count * 2];

                    int addr = BitConverter.ToInt32(DATA_Address_T, 0);

                    int offset_T = 0;

                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                    {
                        offset_T = BitConverter.ToInt32(DATA_Address_Offset, 0);
                    }

                    // With a positive offset, the code treats the region as 64000 bytes that wrap.
                    // Reading starts offset_T*2 bytes in and continues from the region's base.
                    if (offset_T > 0)
                    {
                        // When offset_T*2 is 64000 or more, no read is issued and data_T keeps its
                        // zero bytes.
                        int size = 64000;

                        //不會超過 64000
                        if (offset_T * 2 < size)
                        {
                            // transferSize is how many samples fit between the start point and the
                            // end of the region. For offset 30000 and 5000 samples: 60000 < 64000
                            // and transferSize = 2000, so 2000 samples (4000 bytes) are read at
                            // addr+60000 and the other 3000 (6000 bytes) at the base.
                            int transferSize = (size - offset_T * 2) / 2;

                            if (transferSize < DATA_Count)
                            {
                                addr += offset_T * 2;

                                //offset 的記憶體不連續,需要增加指令分段讀取
                                byte[] data_T1 = new byte[transferSize * 2];

                                byte[] addrBuffer = BitConverter.GetBytes(addr);

                                // The request address is four bytes, 0x01 followed by the low
                                // three bytes of addr from high to low. They are written as hex
                                // text and parsed base 16.
                                if (USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_T1) == false)
                                {
                                    return null;
                                }

                                // The second read starts back at the base address held in
                                // DATA_Address_T.
                                int nextAddr = BitConverter.ToInt32(DATA_Address_T, 0);
                                byte[] data_T2 = new byte[(DATA_Count - transferSize) * 2];
                                addrBuffer = BitConverter.GetBytes(nextAddr);

                                if (USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_T2) == false)
                                {
                                    return null;
                                }

                                // The part read at the offset is copied first and the part from
                                // the base after it.
                                data_T1.CopyTo(data_T, 0);
                                data_T2.CopyTo(data_T, data_T1.Length);
                            }
                            else
                            {
                                // All samples fit before the end of the region, so a single read
                                // from addr + offset_T*2 fills data_T.
                                addr += offset_T * 2;

                                byte[] addrBuffer = BitConverter.GetBytes(addr);

                                if (USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_T) == false)
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // buffer limit total size 64k
                        int pageSize = 32000;
                        // Without an offset, samples are read in pages of 32000 samples (64000
                        // bytes). The page count rounds up, so 70000 samples give 3 pages.
                        int pageCount = (DATA_Count + pageSize - 1) / pageSize;

                        for (int i = 0; i < pageCount; i++)
                        {
                            byte[] page = new byte[pageSize * 2];

                            if (i == pageCount - 1)
                            {
                                // The last page holds what is left: 70000 - 2*32000 = 6000
                                // samples, or 12000 bytes.
                                page = new byte[(DATA_Count - (i * pageSize)) * 2];
                            }

                            // Page i starts i*64000 bytes past the base and is copied to the same
                            // offset in data_T.
                            byte[] addrBuffer = BitConverter.GetBytes(addr + (i * (pageSize * 2)));

                            if (USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref page) == false)
                            {
                                return null;
                            }

                            page.CopyTo(data_T, i * (pageSize * 2));
                        }
                    }

                    // TempU03 below firmware 321 and TempU04 below 103 store little-endian two's
                    // complement tenths. Every other type uses the sign-magnitude form with 0xFE
                    // and 0xFFFF no-value markers, as for MKT.
                    for (int i = 0; i < data_T.Length / 2; i++)
                    {
                        //判斷 1.旧 BT12 t37s03 fw_version小於321    2.u04 fw_version小於103

                        if (
                           (_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion < 321) ||
                           (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion < 103)
                           )
                        {
                            int t = (int)data_T[(i * 2) + 1] * 256 + data_T[(i * 2)];
                            if (t > 32767) t -= 65536;

                            temperatures[i] = t / 10.0;
                        }
                        else
                        {
                            // t_buffer swaps the stored pair so that index 0 is the high byte.
                            // Stored 0x2C,0x81 decodes as magnitude 0x012C = 300 with the sign bit
                            // set, giving -30.0.
                            byte[] t_buffer = new byte[] { data_T[(i * 2) + 1], data_T[(i * 2)] };

                            if (t_buffer[0] == 0xfe || (t_buffer[0] == 0xff && t_buffer[1] == 0xff))
                            {
                                temperatures[i] = AppGlobal.InvalidateNumber;
                            }
                            else
                            {
                                int t = (byte)((byte)(t_buffer[0] << 1) >> 1) * 256 + t_buffer[1];
                                if ((t_buffer[0] >> 7) == 1) t *= -1;
                                temperatures[i] = t / 10.0;
                            }
                        }
                    }
                }

                //  Data_T End    //

                //  Data_RH Start //
                double[] humidities = new double[DATA_Count];

                // Humidity uses the same offset, wrap and paging steps as temperature, with the
                // humidity base address and the same DATA_Address_Offset.
                if (DATA_Address_RH != null)
                {
                    byte[] data_RH = new byte[DATA_Count * 2];

                    int addr = BitConverter.ToInt32(DATA_Address_RH, 0);

                    int offset_RH = 0;

                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                    {
                        offset_RH = BitConverter.ToInt32(DATA_Address_Offset, 0);
                    }

                    if (offset_RH > 0)
                    {
                        int size = 64000;

                        //不會超過 64000
                        if (offset_RH * 2 < size)
                        {
                            int transferSize = (size - offset_RH * 2) / 2;

                            if (transferSize < DATA_Count)
                            {
                                addr += offset_RH * 2;

                                //offset 的記憶體不連續,需要增加指令分段讀取
                                byte[] data_RH1 = new byte[transferSize * 2];

                                byte[] addrBuffer = BitConverter.GetBytes(addr);

                                if (USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_RH1) == false)
                                {
                                    return null;
                                }

                                int nextAddr = BitConverter.ToInt32(DATA_Address_RH, 0);
                                byte[] data_RH2 = new byte[(DATA_Count - transferSize) * 2];
                                addrBuffer = BitConverter.GetBytes(nextAddr);

                                if (USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_RH2) == false)
                                {
                                    return null;
                                }

                                data_RH1.CopyTo(data_RH, 0);
                                data_RH2.CopyTo(data_RH, data_RH1.Length);
                            }
                            else
                            {
                                addr += offset_RH * 2;

                                byte[] addrBuffer = BitConverter.GetBytes(addr);

                                if (USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_RH) == false)
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // buffer limit total size 64k
                        int pageSize = 32000;
                        int pageCount = (DATA_Count + pageSize - 1) / pageSize;

                        for (int i = 0; i < pageCount; i++)
                        {
                            byte[] page = new byte[pageSize * 2];

                            if (i == pageCount - 1)
                            {
                                page = new byte[(DATA_Count - (i * pageSize)) * 2];
                            }

                            byte[] addrBuffer = BitConverter.GetBytes(addr + (i * (pageSize * 2)));

                            if (USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref page) == false)
                            {
                                return null;
                            }

                            page.CopyTo(data_RH, i * (pageSize * 2));
                        }
                    }

                    for (int i = 0; i < data_RH.Length / 2; i++)
                    {
                        // Humidity is always decoded as little-endian two's complement tenths:
                        // 0x9A,0x02 gives 666, or 66.6.
                        int rh = (int)data_RH[(i * 2) + 1] * 256 + data_RH[(i * 2)];
                        if (rh > 32767) rh -= 65536;

                        humidities[i] = rh / 10.0;
                    }
                }
                else
                {
                    // Without a humidity address, every sample gets AppGlobal.InvalidateNumber.
                    for (int i = 0; i < DATA_Count; i++)
                    {
                        humidities[i] = AppGlobal.InvalidateNumber;
                    }
                }

                //  Data_RH End   //

                //  Generate TerminalData Start  //
                List<TerminalData> terminalDatas = new List<TerminalData>();
                long beginTime = DATA_BeginTime;

                // IDs count from 1. Each CreateTime is the start timestamp plus i * DATA_Interval
                // * 1000, so an interval of 60 adds 60000 per sample.
                for (int i = 0; i < DATA_Count; i++)
                {
                    TerminalData terminalData = new TerminalData();

                    terminalData.ID = i + 1;
                    terminalData.Temperature = temperatures[i];
                    terminalData.Humidity = humidities[i];
                    // A sample flagged in bin becomes a Mark record; all others are Normal.
                    terminalData.DataTypeID = (DataType)((bin[i] == 1) ? DataType.Mark : DataType.Normal);
                    terminalData.CreateTime = beginTime;

                    terminalDatas.Add(terminalData);

                    // The cast makes the multiplication happen in long rather than int.
                    beginTime += (long)DATA_Interval * 1000;
                }

                // The interval actually used, including a mode-3 value from the header, is stored
                // on the report.
                report.LogInterval = DATA_Interval;

                report.Generate(terminalDatas);

                return report;
                //  Generate TerminalData End    //
            }
            catch (Exception e)
            {
                // Exceptions are logged and give null. These include an index past the 64-byte
                // block when header lengths run long, and an unparsable date.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDefaultReport => " + e.Message);
                return null;
            }
        }

        /**
         * U02 獲取報表資料
         */
        private Report GetTempU02Report()
        {
            // Reads the history of a TempU02 or TempU05. Firmware 510 or lower uses fixed
            // addresses. Newer firmware parses the 0xe8 block-6 header chain as GetDefaultReport
            // does, but takes values only from the start and address headers. Sample spacing
            // always comes from _DeviceConfig.Interval.
            if (_DeviceConfig == null) return null;

            // DATA_Interval is not reset here, because this reader never uses it.
            DATA_Count = 0;
            DATA_BeginTime = 0;
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_RH = null;
            DATA_Address_Offset = null;

            try
            {
                Report report = new Report(_DeviceConfig.Clone() as DeviceConfig);
                // On firmware 510 or lower, the stop mode and start data come from fixed 0xe8
                // addresses rather than from a header chain.
                if (_Device.FirmwareVersion <= 510)
                {
                    //讀總行數
                    byte[] buffer = null;
                    buffer = new byte[7];
                    // Seven bytes at address 14960; byte 2 holds the stop mode.
                    if (USBManager.GetInstance().Read(0xe8, 14960, ref buffer) == false)
                    {
                        return null;
                    }
                    //STOP方式
                    report.StopMode = buffer[2];

                    buffer = new byte[16];
                    // Sixteen bytes at 16368. Bytes 0..5 hold the date and time, and bytes 12,13
                    // hold the sample count, little-endian.
                    if (USBManager.GetInstance().Read(0xe8, 16368, ref buffer) == false)
                    {
                        return null;
                    }

                    DATA_Count = (int)(buffer[13]) * 256 + (int)(buffer[12]);//記錄總資料
                    // Here the year byte is an offset from 1980, unlike the text-joined year of
                    // the header format.
                    string Year = Convert.ToString((int)(buffer[0]) + 1980);
                    string Month = Convert.ToString((int)(buffer[1]));
                    string Day = Convert.ToString((int)(buffer[2]));
                    string Hour = Convert.ToString((int)(buffer[3]));
                    string Minute = Convert.ToString((int)(buffer[4]));
                    string Second = Convert.ToString((int)(buffer[5]));
                    DateTime dt = Convert.ToDateTime(Year + "/" + Month + "/" + Day + " " + Hour + ":" + Minute + ":" + Second);
                    //設置時區
                    dt = dt.AddHours(_DeviceConfig.Timezone[0] * -1);
                    dt = dt.AddMinutes(_DeviceConfig.Timezone[0] > 0 ? _DeviceConfig.Timezone[1] * -1 : _DeviceConfig.Timezone[1]);
                    string time = dt.ToString("yyyy/MM/dd HH:mm:ss");
                    DATA_BeginTime = DateTimeUtil.GetUTCTimestamp(Convert.ToDateTime(time)); 

                    // A zero count or zero start time ends this path with null before any sample
                    // read.
                    if (DATA_Count == 0 || DATA_BeginTime == 0) return null;

                    // Temperatures for this firmware begin at 0x01030000, which is passed directly
                    // as the 0xe8 address.
                    DATA_Address_T = BitConverter.GetBytes(0x01030000);

                    double[] temperatures = new double[DATA_Count];
                    //読み取り
                    if (DATA_Address_T != null)
                    {
                        byte[] tbuff = new byte[DATA_Count * 2];
                        // Reads go in 64-byte packs. 100 samples are 200 bytes, so 3 full packs
                        // are read at base, +64 and +128, then an 8-byte tail at base+192.
                        int packs_in_area = tbuff.Length / 64;
                        for (int i = 0; i < packs_in_area; i++)
                        {
                            int addr = BitConverter.ToInt32(DATA_Address_T, 0) + 64 * i;
                            byte[] buffer_page = new byte[64];
                            if (USBManager.GetInstance().Read(0xe8, addr, ref buffer_page) == false)
                            {
                                return null;
                            }
                            buffer_page.CopyTo(tbuff, 64 * i);
                        }
                        if (tbuff.Length % 64 > 0)
                        {
                            int addr = BitConverter.ToInt32(DATA_Address_T, 0) + 64 * packs_in_area;
                            byte[] buffer_page = new byte[tbuff.Length - 64 * packs_in_area];
                            if (USBManager.GetInstance().Read(0xe8, addr, ref buffer_page) == false)
                            {
                                return null;
                            }
                            buffer_page.CopyTo(tbuff, 64 * packs_in_area);
                        }

                        for (int i = 0; i < tbuff.Length / 2; i++)
                        {
                            // Little-endian two's complement tenths: 0xF6,0xFF gives 65526 - 65536
                            // = -10, or -1.0.
                            int t = (int)tbuff[(i * 2) + 1] * 256 + tbuff[(i * 2)];
                            if (t > 32767) t -= 65536;
                            temperatures[i] = t / 10.0;
                        }
                    }

                    //  Data_T End    //

                    //组装数据
                    List<TerminalData> terminalDatas = new List<TerminalData>();
                    long beginTime = DATA_BeginTime;
                    for (int i = 0; i < DATA_Count; i++)
                    {
                        TerminalData terminalData = new TerminalData();
                        terminalData.ID = i + 1;
                        terminalData.Temperature = temperatures[i];
                        // This path has no humidity or marks, so every record gets
                        // InvalidateNumber humidity and Normal type.
                        terminalData.Humidity = AppGlobal.InvalidateNumber;
                        terminalData.DataTypeID = DataType.Normal;
                        terminalData.CreateTime = beginTime;
                        terminalDatas.Add(terminalData);

                        // Spacing is the configured interval times 1000, computed in long.
                        beginTime += (long)_DeviceConfig.Interval * 1000;
                    }
                    report.Generate(terminalDatas);
                }
                else
                {
                    byte[] data_status = null;

                    // Only U02 and U05 fetch the block. For any other type data_status stays null
                    // and the next check returns null.
                    if (_Device.DType == DeviceType.TempU02 || _Device.DType == DeviceType.TempU05)
                    {
                        data_status = new byte[64];
                        // Block 6 through 0xe8 is checked and laid out like block 5 in
                        // GetDefaultReport.
                        if (USBManager.GetInstance().Read(0xe8, (0x6 << 24) + (0x00 << 16) + (0x00 << 8) + 0x00, ref data_status) == false)
                        {
                            return null;
                        }
                    }

                    if (data_status == null || data_status[0] != (int)'T' || data_status[1] != (int)'U') return null;

                    int Device_code = data_status[3];
                    int Device_status = data_status[2];
                    int DataGetter_ID = data_status[5];

                    if ((DataGetter_ID != 38) && (DataGetter_ID != 49) || data_status[4] != 38) return null;

                    int Start_header_pointer = 6;

                    int Start_header_Length = (int)(data_status[Start_header_pointer + 1]) * 256 + (int)(data_status[Start_header_pointer]);

                    // Start mode, stop mode, 16-bit count and date are read as in
                    // GetDefaultReport, with the same time-zone shift.
                    if (Start_header_Length > 0)
                    {
                        report.StartMode = data_status[Start_header_pointer + 2];    //START方式 0-默认 1-endTime 2-greater than 3-較于 4-手动start 5-华氏
                        report.StopMode = data_status[Start_header_pointer + 3];     //停止记录方式
                        DATA_Count = (int)(data_status[Start_header_pointer + 5]) * 256 + (int)(data_status[Start_header_pointer + 4]); //記錄總資料
                        string Year = Convert.ToString((int)(data_status[Start_header_pointer + 6]));
                        string Month = Convert.ToString((int)(data_status[Start_header_pointer + 7]));
                        string Day = Convert.ToString((int)(data_status[Start_header_pointer + 8]));
                        string Hour = Convert.ToString((int)(data_status[Start_header_pointer + 9]));
                        string Minute = Convert.ToString((int)(data_status[Start_header_pointer + 10]));
                        string Second = Convert.ToString((int)(data_status[Start_header_pointer + 11]));
                        string time = "20" + Year + "/" + Month + "/" + Day + " " + Hour + ":" + Minute + ":" + Second;

                        DateTime dt = Convert.ToDateTime(time);
                        //設置時區
                        dt = dt.AddHours(_DeviceConfig.Timezone[0] * -1);
                        dt = dt.AddMinutes(_DeviceConfig.Timezone[0] > 0 ? _DeviceConfig.Timezone[1] * -1 : _DeviceConfig.Timezone[1]);
                        time = dt.ToString("yyyy/MM/dd HH:mm:ss");

                        DATA_BeginTime = DateTimeUtil.GetUTCTimestamp(Convert.ToDateTime(time)); 

                        if (Start_header_Length >= 12)
                        {
                            //判斷資料為+或-                         
                            string tem = Convert.ToString(data_status[Start_header_pointer + 13], 2).PadLeft(8, '0');
                            // The high byte becomes an 8-character bit string. Its last seven bits
                            // and the low byte give the magnitude, and its first bit gives the
                            // sign. High 0x81, low 0x2C: "10000001" gives 1*256 + 44 = 300, so
                            // 30.0, then negated to -30.0.
                            int MKT = Convert.ToByte(tem.Substring(1), 2) * 256 + data_status[Start_header_pointer + 12];
                            if (MKT > 32767) MKT -= 65536;

                            report.MKT = MKT / 10.0;
                            if (tem.Substring(0, 1) == "1")
                            {
                                report.MKT = report.MKT * -1;
                            }
                        }
                        // Start headers of 16 bytes or more supply the offset. This path reads no
                        // 32-bit count and no mode-3 interval.
                        if (Start_header_Length >= 16) DATA_Address_Offset = BytesUtil.CloneRange(data_status, Start_header_pointer + 14, 4);
                    }
                    //  Start Address End //

                    //  Address_M Start //
                    int Address_M_pointer = Start_header_pointer + 2 + Start_header_Length;
                    // Same address header as in GetDefaultReport: the temperature address is taken
                    // whenever the header is non-empty, and humidity with a flag of 1 or more.
                    int Address_M_Length = (int)(data_status[Address_M_pointer + 1]) * 256 + (int)(data_status[Address_M_pointer]);

                    if (Address_M_Length > 0)
                    {
                        int is_selecttime = (int)(data_status[Address_M_pointer + 3]);

                        if (is_selecttime >= 0)
                        {
                            DATA_Address_T = BytesUtil.CloneRange(data_status, Address_M_pointer + 4, 4);
                        }

                        if (is_selecttime >= 1)
                        {
                            DATA_Address_RH = BytesUtil.CloneRange(data_status, Address_M_pointer + 8, 4);
                        }
                    }

                    // No mark block is read on this path, so every flag stays 0.
                    int[] bin = new int[DATA_Count];

                    //  Address_M End   //

                    //  Bin_Header Start //

                    int Bin_Header_pointer = Address_M_pointer + Address_M_Length + 2;
                    // The mark, time and logger lengths only step the pointer forward. An index
                    // past the 64-byte block throws and ends in the catch.
                    int Bin_Header_Length = (int)(data_status[Bin_Header_pointer + 1]) * 256 + (int)(data_status[Bin_Header_pointer]);
                    //  Bin_Header End  //

                    //  DataTime_Header Start //
                    int DataTime_Header_pointer = Bin_Header_pointer + Bin_Header_Length + 2;
                    int DataTime_Header_Length = (int)(data_status[DataTime_Header_pointer + 1]) * 256 + (int)(data_status[DataTime_Header_pointer]);
                    //  DataTime_Header End  //

                    //  Logger_Header Start //
                    int Logger_Header_pointer = DataTime_Header_pointer + DataTime_Header_Length + 2;
                    int Logger_Header_Length = (int)(data_status[Logger_Header_pointer + 1]) * 256 + (int)(data_status[Logger_Header_pointer]);
                    //  Logger_Header End //

                    if (DATA_Count == 0 || DATA_BeginTime == 0) return null;

                    double[] temperatures = new double[DATA_Count];

                    //  Data_T Start  //
                    if (DATA_Address_T != null)
                    {
                        // Reading follows GetDefaultReport with 0xe8 requests, including the
                        // 64000-byte wrap when an offset is set.
                        byte[] data_T = new byte[DATA_Count * 2];

                        int addr = BitConverter.ToInt32(DATA_Address_T, 0);

                        int offset_T = 0;

                        if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                        {
                            offset_T = BitConverter.ToInt32(DATA_Address_Offset, 0);
                        }

                        if (offset_T > 0)
                        {
                            int size = 64000;

                            //不會超過 64000
                            if (offset_T * 2 < size)
                            {
                                int transferSize = (size - offset_T * 2) / 2;

                                if (transferSize < DATA_Count)
                                {
                                    addr += offset_T * 2;

                                    //offset 的記憶體不連續,需要增加指令分段讀取
                                    byte[] data_T1 = new byte[transferSize * 2];

                                    byte[] addrBuffer = BitConverter.GetBytes(addr);

                                    if (USBManager.GetInstance().Read(0xe8, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_T1) == false)
                                    {
                                        return null;
                                    }

                                    int nextAddr = BitConverter.ToInt32(DATA_Address_T, 0);
                                    byte[] data_T2 = new byte[(DATA_Count - transferSize) * 2];
                                    addrBuffer = BitConverter.GetBytes(nextAddr);

                                    if (USBManager.GetInstance().Read(0xe8, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_T2) == false)
                                    {
                                        return null;
                                    }

                                    data_T1.CopyTo(data_T, 0);
                                    data_T2.CopyTo(data_T, data_T1.Length);
                                }
                                else
                                {
                                    addr += offset_T * 2;

                                    byte[] addrBuffer = BitConverter.GetBytes(addr);

                                    if (USBManager.GetInstance().Read(0xe8, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_T) == false)
                                    {
                                        return null;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // buffer limit total size 64k
                            int pageSize = 32000;

                            // Without an offset, at most two reads are made: the first 32000
                            // samples (64000 bytes) at addr and the rest at addr+64000. For 40000
                            // samples the second read is 8000 samples, or 16000 bytes.
                            if (DATA_Count > pageSize)
                            {
                                byte[] data_T1 = new byte[pageSize * 2];

                                byte[] addrBuffer = BitConverter.GetBytes(addr);

                                if (USBManager.GetInstance().Read(0xe8, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_T1) == false)
                                {
                                    return null;
                                }

                                int nextAddr = addr + pageSize * 2;
                                byte[] data_T2 = new byte[(DATA_Count - pageSize) * 2];
                                addrBuffer = BitConverter.GetBytes(nextAddr);

                                if (USBManager.GetInstance().Read(0xe8, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_T2) == false)
                                {
                                    return null;
                                }

                                data_T1.CopyTo(data_T, 0);
                                data_T2.CopyTo(data_T, data_T1.Length);
                            }
                            else
                            {
                                byte[] addrBuffer = BitConverter.GetBytes(addr);

                                if (USBManager.GetInstance().Read(0xe8, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { 0x01, addrBuffer[2], addrBuffer[1], addrBuffer[0] }), 16), ref data_T) == false)
                                {
                                    return null;
                                }
                            }
                        }

                        // Decoded as in GetDefaultReport. A U02 or U05 matches neither
                        // old-firmware test, so it takes the sign-magnitude branch.
                        for (int i = 0; i < data_T.Length / 2; i++)
                        {
                            //判斷 1.旧 BT12 t37s03 fw_version小於321    2.u04 fw_version小於103

                            if (
                               (_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion < 321) ||
                               (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion < 103)
                               )
                            {
                                int t = (int)data_T[(i * 2) + 1] * 256 + data_T[(i * 2)];
                                if (t > 32767) t -= 65536;

                                temperatures[i] = t / 10.0;
                            }
                            else
                            {
                                byte[] t_buffer = new byte[] { data_T[(i * 2) + 1], data_T[(i * 2)] };

                                if (t_buffer[0] == 0xfe || (t_buffer[0] == 0xff && t_buffer[1] == 0xff))
                                {
                                    temperatures[i] = AppGlobal.InvalidateNumber;
                                }
                                else
                                {
                                    int t = (byte)((byte)(t_buffer[0] << 1) >> 1) * 256 + t_buffer[1];
                                    if ((t_buffer[0] >> 7) == 1) t *= -1;
                                    temperatures[i] = t / 10.0;
                                }
                            }
                        }
                    }

                    //  Data_T End    //

                    //  Data_RH Start //
                    double[] humidities = new double[DATA_Count];
                    // Humidity is filled only when no humidity address was found; no humidity
                    // memory is read on this path.
                    if (DATA_Address_RH == null)
                    {
                        for (int i = 0; i < DATA_Count; i++)
                        {
                            humidities[i] = AppGlobal.InvalidateNumber;
                        }
                    }

                    //  Data_RH End   //

                    //  Generate TerminalData Start  //
                    List<TerminalData> terminalDatas = new List<TerminalData>();
                    long beginTime = DATA_BeginTime;

                    for (int i = 0; i < DATA_Count; i++)
                    {
                        TerminalData terminalData = new TerminalData();

                        terminalData.ID = i + 1;
                        terminalData.Temperature = temperatures[i];
                        terminalData.Humidity = humidities[i];
                        terminalData.DataTypeID = (DataType)((bin[i] == 1) ? DataType.Mark : DataType.Normal);
                        terminalData.CreateTime = beginTime;

                        terminalDatas.Add(terminalData);

                        // Timestamps advance by _DeviceConfig.Interval * 1000 per sample, starting
                        // from DATA_BeginTime.
                        beginTime += (long)_DeviceConfig.Interval * 1000;
                    }

                    report.Generate(terminalDatas);
                }

                // Both firmware paths reach this point after Generate; a failure before it returns
                // null.
                return report;                
            }
            catch (Exception e)
            {
                // Exceptions, such as an unparsable date or an index past a short block, are
                // logged and give null.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetTempU02Report => " + e.Message);               
                return null;
            }
        }
    }
}
