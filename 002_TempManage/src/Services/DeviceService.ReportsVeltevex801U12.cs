/*
 * Reads a logger's stored record over USB and turns it into a Report of timestamped points. Both
 * methods read a 64-byte header and check its 'T','U' signature and format bytes. They then walk
 * its length-prefixed sections to get the point count, start time, MKT, a read offset and one
 * memory address per channel. Next they read each channel's 16-bit samples from device memory in
 * chunks, decode them, and combine them into TerminalData points spaced by the log interval. The
 * DATA_ fields of the partial class carry values between these steps and are mostly reset at the
 * top of each call. A failed USB read or header check returns null, and any exception is logged
 * and also gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TempManage.Model;
using TempManage.Utils;
using TZONE.USBLibrary;

namespace TempManage.Services
{
    public partial class DeviceService : IDisposable
    {
        /// <summary>
        /// Builds a report from a logger that may carry temperature, humidity, acceleration-address
        /// and second-temperature sections, plus a separate block of lost-point markers. Channels
        /// whose address is not found in the header come out as -1000 (humidity) or stay zero
        /// (temperatures).
        /// </summary>
        private Report GetVELTEVEX801Report()
        {
            // Without a configuration there is no interval or timezone to work with, so nothing is
            // read.
            if (_DeviceConfig == null) return null;

            // Clears the shared DATA_ state so addresses and counts from an earlier read cannot
            // leak into this one; the interval starts from the configured value and may be
            // overridden from the header.
            DATA_Count = 0;
            DATA_Interval = _DeviceConfig.Interval;
            DATA_BeginTime = 0;
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_RH = null;
            DATA_Address_Accel = null;
            DATA_Address_ExtT = null;
            DATA_Address_Offset = null;

            try
            {
                // The report is built on a clone of the configuration rather than the shared
                // _DeviceConfig instance.
                var report = new Report((DeviceConfig)_DeviceConfig.Clone());

                byte[] RT = null;
                // Only the VELTEVEX801_L40 type gets a header read; for any other type RT stays null
                // and the signature check below returns null.
                if (_Device.DType == DeviceType.VELTEVEX801_L40)
                {
                    RT = new byte[64];
                    USBManager mana = USBManager.GetInstance();
                    // Read fills the 64-byte buffer by ref; a false result aborts the whole
                    // report.
                    if (!mana.Read(0xec, 0x05000000, ref RT))
                    {
                        return null;
                    }
                }

                // The first two header bytes must be 'T' and 'U', otherwise the buffer is not a
                // valid header.
                if (RT == null || RT[0] != (byte)'T' || RT[1] != (byte)'U')
                {
                    return null;
                }

                int deviceVersion = RT[3];
                int templateVersion = RT[2];
                // Byte 4 must be 0x26 and byte 5 must be 0x26 or 0x31; any other combination is
                // rejected.
                if ((RT[5] != 0x26 && RT[5] != 0x31) || RT[4] != 0x26)
                {
                    return null;
                }

                //info
                int index = 6;
                // Each section starts with a two-byte little-endian length at index, index+1; for
                // example bytes 0x18,0x00 give 24. The section body follows those two bytes.
                int infoLength = RT[index + 1] * 256 + RT[index];
                if (infoLength > 0)
                {
                    #region 基础信息
                    report.StartMode = RT[index + 2];
                    report.StopMode = RT[index + 3];
                    // This first count is only 16 bits wide; a long enough info section widens it
                    // below.
                    DATA_Count = RT[index + 5] * 256 + RT[index + 4];
                    var hour = Convert.ToString(RT[index + 6]);
                    var min = Convert.ToString(RT[index + 7]);
                    var day = Convert.ToString(RT[index + 8]);
                    var month = Convert.ToString(RT[index + 9]);
                    var year = Convert.ToString(RT[index + 10]);
                    var sec = Convert.ToString(RT[index + 11]);

                    // The clock bytes are decimal fields joined into a date string with the
                    // century prefixed, then parsed back into a DateTime.
                    var UTCTime = Convert.ToDateTime($"20{year}/{month}/{day} {hour}:{min}:{sec}");
                    // The configured zone offset is subtracted: Timezone {8,30} turns 10:30 into
                    // 02:00, and {-5,30} turns 10:30 into 16:00, because the minutes follow the
                    // direction of the hours.
                    UTCTime = UTCTime.AddHours(_DeviceConfig.Timezone[0] * -1);
                    UTCTime = UTCTime.AddMinutes(_DeviceConfig.Timezone[0] > 0 ? _DeviceConfig.Timezone[1] * -1 : _DeviceConfig.Timezone[1]);
                    var startTime = UTCTime.ToString("yyyy/MM/dd HH:mm:ss");
                    // The shifted time is formatted and re-parsed before conversion, so any
                    // sub-second part is dropped; this value must be non-zero or the method
                    // returns null later.
                    DATA_BeginTime = DateTimeUtil.GetUTCTimestamp(Convert.ToDateTime(startTime));
                    if (infoLength >= 12)
                    {
                        // The MKT is a signed little-endian 16-bit value in tenths; for example
                        // 0xFF38 is 65336, which becomes -200 and then -20.0.
                        int mkt = RT[index + 13] * 256 + RT[index + 12];
                        if (mkt > 32767)
                        {
                            mkt = mkt - 65536;
                        }
                        report.MKT = mkt / 10d;
                    }
                    if (infoLength >= 16)
                    {
                        // The four offset bytes are kept raw; each channel read below converts
                        // them to a point offset.
                        DATA_Address_Offset = RT.CloneRange(index + 14, 4);
                    }
                    if (infoLength >= 20)
                    {
                        // The two original count bytes become the low half of a 32-bit count and
                        // bytes 20 and 21 become the high half; for example 0x10,0x27,0x01,0x00
                        // gives 0x00012710 = 75536 points.
                        DATA_Count = BitConverter.ToInt32(new byte[] { RT[index + 4], RT[index + 5], RT[index + 20], RT[index + 21] }, 0);
                    }
                    // Only when StartMode is 3 does the header's own interval replace the
                    // configured one.
                    if (report.StartMode == 3)
                    {
                        if (infoLength >= 22)
                        {
                            // Bytes 22 and 23 are read as an unsigned little-endian 16-bit
                            // interval.
                            DATA_Interval = Convert.ToInt32(BitConverter.ToUInt16(RT.CloneRange(index + 22, 2), 0));
                        }
                    }
                    #endregion
                }

                //auth
                index = infoLength + index + 2;
                // The auth section begins right after the info body and its two length bytes; with
                // infoLength 24 this is index 24 + 6 + 2 = 32.
                int authLength = RT[index + 1] * 256 + RT[index];
                if (authLength > 0)
                {
                    // The fourth byte of the auth section selects which four-byte channel
                    // addresses follow: 0 gives temperature only, 1 temperature and humidity, 2
                    // humidity and acceleration, 3 temperature, humidity and the second
                    // temperature.
                    var authType = RT[index + 3];
                    if (authType == 0)
                    {
                        //t
                        DATA_Address_T = RT.CloneRange(index + 4, 4);
                    }
                    else if (authType == 1)
                    {
                        //t
                        DATA_Address_T = RT.CloneRange(index + 4, 4);
                        //rh
                        DATA_Address_RH = RT.CloneRange(index + 8, 4);
                    }
                    else if (authType == 2)
                    {
                        //rh
                        DATA_Address_RH = RT.CloneRange(index + 4, 4);
                        //加速度
                        DATA_Address_Accel = RT.CloneRange(index + 8, 4);
                    }
                    else if (authType == 3)
                    {
                        //t
                        DATA_Address_T = RT.CloneRange(index + 4, 4);
                        //rh
                        DATA_Address_RH = RT.CloneRange(index + 8, 4);
                        // T
                        DATA_Address_ExtT = RT.CloneRange(index + 12, 4);
                    }
                }

                //lostData
                int lostDataLength = authLength;
                // One flag per point; a 1 marks that point as lost and everything else stays
                // Normal. If the count is zero here, later point indexes cannot be marked and the
                // zero check below ends the method.
                int[] lostInedx = new int[DATA_Count];
                index = lostDataLength + index + 2;
                // The lost section is located the same way as the other sections: its length bytes
                // sit just after the auth body.
                int lostLength = RT[index + 1] * 256 + RT[index];
                if (lostLength > 0)
                {
                    // lostType is used as the number of marker entries to scan, and lostStructLen
                    // as the size in bytes of each entry.
                    int lostType = RT[index + 2];
                    int lostStruct = RT[index + 3];
                    int lostStructLen = RT[index + 4];
                    if (lostType > 0)
                    {
                        byte[] lostOptimizeBuf = new byte[64];
                        // The markers live in a second 64-byte block read at its own address; a
                        // failed read aborts the report.
                        if (!USBManager.GetInstance().Read(0xec, 0x07000000, ref lostOptimizeBuf))
                        {
                            return null;
                        }
                        // The marker block carries the same 'T','U' signature, with format bytes
                        // 0x26 and 0x4D at positions 4 and 5.
                        if (lostOptimizeBuf == null || lostOptimizeBuf[0] != (byte)'T' || lostOptimizeBuf[1] != (byte)'U' || lostOptimizeBuf[4] != 0x26 || lostOptimizeBuf[5] != 0x4D)
                        {
                            return null;
                        }
                        // The block's length is little-endian in bytes 6 and 7, and it must exceed
                        // 6 before any entries are taken.
                        int lostOptimizeLength = lostOptimizeBuf[7] * 256 + lostOptimizeBuf[6];
                        if (lostOptimizeLength > 6)
                        {
                            // The entries start at byte 12, after eight header bytes and four more
                            // that the length also counts, so the length is reduced by 4.
                            byte[] lostOptimizeBuffer = lostOptimizeBuf.CloneRange(8 + 4, lostOptimizeLength - 4);
                            for (int i = 0; i < lostType; i++)
                            {
                                // Entry i occupies bytes i*lostStructLen onward; with
                                // lostStructLen 2, entry 3 is bytes 6 and 7.
                                byte[] lostData = lostOptimizeBuffer.CloneRange(i * lostStructLen, lostStructLen);
                                // An entry of 0xFF,0xFF is empty and is skipped.
                                if (lostData[0] == 0xff && lostData[1] == 0xff)
                                {
                                    continue;
                                }
                                // An entry whose first byte is 0xFE is also skipped, whatever its
                                // second byte.
                                if (lostData[0] == 0xfe)
                                {
                                    continue;
                                }
                                // The remaining entries hold a little-endian point index, and the
                                // matching flag is set; indexes beyond the point count are ignored
                                // instead of throwing.
                                int number = lostData[1] * 256 + lostData[0];
                                if (number >= lostInedx.Length) continue;
                                lostInedx[number] = 1;
                            }
                        }
                    }
                }

                //temperature
                int temperaturec = lostLength + index + 2;
                // This is the position just past the temperature section's body, which is where
                // the next section's length bytes are read from; any of these header reads past 64
                // bytes throws and ends in the catch.
                int temperatureLength = RT[temperaturec + 1] * 256 + RT[temperaturec] + temperaturec + 2;

                //length8
                int length8 = RT[temperatureLength + 1] * 256 + RT[temperatureLength];

                //readPoint
                if (DATA_Count == 0 || DATA_BeginTime == 0)
                {
                    // A record without points or without a start time cannot be turned into a
                    // timeline.
                    return null;
                }

                #region 
                // Raw samples equal to these hex strings are not decoded as readings; 8000 and
                // 7FFF get their own codes below and the other two stay at -1000.
                string[] defaultValueArr = new string[] { "FFFF", "FE00", "8000", "7FFF" };

                //t
                double[] arrTemp = new double[DATA_Count];
                // Each channel is read only if its address was found in the auth section.
                if (DATA_Address_T != null)
                {
                    // Two bytes per point, stored low byte first.
                    byte[] bufferData = new byte[DATA_Count * 2];
                    // The channel address is the four auth bytes read as a little-endian int.
                    int start = BitConverter.ToInt32(DATA_Address_T, 0);
                    int offset = 0;
                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                    {
                        // The offset counts points, so it is doubled wherever a byte address is
                        // needed.
                        offset = Convert.ToInt32(BitConverter.ToInt32(DATA_Address_Offset, 0));
                    }
                    // With a positive offset the oldest sample sits offset points into the channel
                    // area, and reading continues from there, wrapping back to the channel start
                    // if needed; with an offset of 64000 bytes or more, nothing is read and the
                    // buffer stays zero.
                    if (offset > 0) //可用偏移地址
                    {
                        //确定一个最大偏移值conOffset
                        int conOffset = 64000;
                        if ((offset * 2) < conOffset)
                        {
                            // Points left before the end of the 64000-byte area: with offset 1000
                            // this is (64000 - 2000) / 2 = 31000.
                            int canRead = (conOffset - offset * 2) / 2;
                            if (canRead < DATA_Count)
                            {
                                // When more points exist than fit after the offset, the first part
                                // runs from the offset to the end of the area and the rest is read
                                // from the channel start; with 32000 points and offset 1000 that
                                // is 31000 points, then 1000.
                                int recStart = start + offset * 2;
                                var recHex = new byte[canRead * 2];
                                var upreturn = BitConverter.GetBytes(recStart);

                                // The address is rebuilt as a hex string of 0x01 followed by the
                                // three low bytes of the computed address, high to low, then
                                // parsed with base 16; for example 0x00012340 becomes 0x01012340,
                                // so the top byte of the computed address is always replaced.
                                if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01,
                                        upreturn[2], upreturn[1],upreturn[0] }), 16), ref recHex))
                                {
                                    return null;
                                }
                                //加上剩余
                                int recStart2 = start;
                                // The remainder is the point count minus what was read after the
                                // offset.
                                var recHex2 = new byte[(DATA_Count - canRead) * 2];
                                upreturn = BitConverter.GetBytes(recStart2);
                                if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01,
                                        upreturn[2], upreturn[1],upreturn[0] }), 16), ref recHex2))
                                {
                                    return null;
                                }
                                // The part after the offset goes first, so the buffer ends up in
                                // oldest-first order.
                                recHex.CopyTo(bufferData, 0);
                                recHex2.CopyTo(bufferData, recHex.Length);
                            }
                            else
                            {
                                // Everything fits after the offset, so a single read starting at
                                // the offset fills the whole buffer.
                                start = start + offset * 2;
                                var upreturn = BitConverter.GetBytes(start);

                                if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01,
                                        upreturn[2], upreturn[1],upreturn[0] }), 16), ref bufferData))
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        #region 
                        // Without an offset the channel is read from its start in chunks of 32000
                        // points (64000 bytes); times rounds up, so 70000 points give 3 reads.
                        int conOffset = 32000;
                        int remainTime = DATA_Count;
                        int times = (remainTime + conOffset - 1) / conOffset;

                        for (int i = 0; i < times; i++)
                        {
                            var readOnce = new byte[conOffset * 2];
                            if (i == times - 1)
                            {
                                // The last chunk holds only the leftover points; in the 70000
                                // example that is 70000 - 64000 = 6000 points.
                                readOnce = new byte[(DATA_Count - i * conOffset) * 2];
                            }
                            // Chunk i starts i*64000 bytes past the channel address and is copied
                            // to the same offset in the buffer.
                            var addr = BitConverter.GetBytes(start + i * (conOffset * 2));
                            if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01, addr[2], addr[1], addr[0] }), 16), ref readOnce))
                            {
                                return null;
                            }
                            readOnce.CopyTo(bufferData, i * (conOffset * 2));
                        }
                        #endregion
                    }
                    //float
                    for (int i = 0; i < bufferData.Length / 2; i++)
                    {
                        // -1000 is the default for every slot, so a sentinel sample that has no
                        // special code below keeps it.
                        arrTemp[i] = AppGlobal.InvalidateNumber;
                        // The two bytes are joined high byte first, so the string matches the
                        // sentinel list as written.
                        var value = BytesUtil.ToHexString(new byte[] { bufferData[i * 2 + 1], bufferData[i * 2] });
                        if (!defaultValueArr.Contains(value))
                        {
                            var dataArr = new byte[] { bufferData[i * 2 + 1], bufferData[i * 2] };
                            // Bit 7 of the high byte is a sign flag and the remaining 15 bits hold
                            // the magnitude in tenths; for high 0x81 and low 0x2C the magnitude is
                            // 1*256 + 44 = 300, the sign makes it -300, and the reading is -30.0.
                            int rawReading = ((byte)((byte)(dataArr[0] << 1) >> 1)) * 256 + dataArr[1];
                            if ((dataArr[0] >> 7) == 1)
                            {
                                rawReading = rawReading * -1;
                            }
                            arrTemp[i] = rawReading / 10.0;
                        }
                        else
                        {
                            // Raw 8000 is stored as -1001 and raw 7FFF as -1002, so later code can
                            // tell these cases apart from the -1000 default.
                            if (value == "8000")
                            {
                                arrTemp[i] = -1001;
                            }
                            if (value == "7FFF")
                            {
                                arrTemp[i] = -1002;
                            }
                        }
                    }
                }

                //rh
                double[] arrRh = new double[DATA_Count];
                // Humidity uses the same address, offset and chunking scheme as temperature, only
                // with its own address bytes.
                if (DATA_Address_RH != null)
                {
                    // The buffer again holds two bytes per point, filled oldest-first by the reads
                    // below.
                    byte[] bufferData = new byte[DATA_Count * 2];
                    int start = BitConverter.ToInt32(DATA_Address_RH, 0);
                    int offset = 0;
                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                    {
                        offset = Convert.ToInt32(BitConverter.ToInt32(DATA_Address_Offset, 0));
                    }
                    if (offset > 0) //可用偏移地址
                    {
                        //确定一个最大偏移值conOffset
                        int conOffset = 64000;
                        if ((offset * 2) < conOffset)
                        {
                            int canRead = (conOffset - offset * 2) / 2;
                            if (canRead < DATA_Count)
                            {
                                int recStart = start + offset * 2;
                                var recHex = new byte[canRead * 2];
                                var upreturn = BitConverter.GetBytes(recStart);

                                if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01,
                                        upreturn[2], upreturn[1],upreturn[0] }), 16), ref recHex))
                                {
                                    return null;
                                }
                                //加上剩余
                                int recStart2 = start;
                                var recHex2 = new byte[(DATA_Count - canRead) * 2];
                                upreturn = BitConverter.GetBytes(recStart2);
                                if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01, upreturn[2], upreturn[1], upreturn[0] }), 16), ref recHex2))
                                {
                                    return null;
                                }
                                recHex.CopyTo(bufferData, 0);
                                recHex2.CopyTo(bufferData, recHex.Length);
                            }
                            else
                            {
                                start = start + offset * 2;
                                var upreturn = BitConverter.GetBytes(start);

                                if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01,
                                        upreturn[2], upreturn[1],upreturn[0] }), 16), ref bufferData))
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        #region
                        int conOffset = 32000;
                        int remainTime = DATA_Count;
                        int times = (remainTime + conOffset - 1) / conOffset;

                        for (int i = 0; i < times; i++)
                        {
                            var readOnce = new byte[conOffset * 2];
                            if (i == times - 1)
                            {
                                readOnce = new byte[(DATA_Count - i * conOffset) * 2];
                            }
                            var addr = BitConverter.GetBytes(start + i * (conOffset * 2));
                            if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01, addr[2], addr[1], addr[0] }), 16), ref readOnce))
                            {
                                return null;
                            }

                            readOnce.CopyTo(bufferData, i * (conOffset * 2));
                        }
                        #endregion
                    }

                    for (int i = 0; i < bufferData.Length / 2; i++)
                    {
                        arrRh[i] = AppGlobal.InvalidateNumber;
                        var value = BytesUtil.ToHexString(new byte[] { bufferData[i * 2 + 1], bufferData[i * 2] });
                        if (!defaultValueArr.Contains(value))
                        {
                            // Humidity uses plain two's complement instead of a sign bit: low 0x58
                            // with high 0x02 gives 600, which is 60.0; anything above 32767 wraps
                            // to negative.
                            int rawReading = bufferData[i * 2 + 1] * 256 + bufferData[i * 2];
                            if (rawReading > 32767)
                            {
                                rawReading = rawReading - 65536;
                            }
                            arrRh[i] = rawReading / 10.0;
                        }
                        else
                        {
                            // The same -1001 and -1002 codes as temperature are used here.
                            if (value == "8000")
                            {
                                arrRh[i] = -1001;
                            }
                            if (value == "7FFF")
                            {
                                arrRh[i] = -1002;
                            }
                        }
                    }
                }
                else
                {
                    //没有湿度数据
                    for (int i = 0; i < DATA_Count; i++)
                    {
                        // Without a humidity address every point's humidity is set to the -1000
                        // default.
                        arrRh[i] = AppGlobal.InvalidateNumber;
                    }
                }

                //T
                double[] arrTemp1 = new double[DATA_Count];
                // The second temperature channel repeats the first channel's read scheme, using
                // the address from auth type 3.
                if (DATA_Address_ExtT != null)
                {
                    byte[] bufferData = new byte[DATA_Count * 2];
                    int start = BitConverter.ToInt32(DATA_Address_ExtT, 0);
                    int offset = 0;
                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                    {
                        offset = Convert.ToInt32(BitConverter.ToInt32(DATA_Address_Offset, 0));
                    }
                    if (offset > 0) //可用偏移地址
                    {
                        //确定一个最大偏移值conOffset
                        int conOffset = 64000;
                        if ((offset * 2) < conOffset)
                        {
                            int canRead = (conOffset - offset * 2) / 2;
                            if (canRead < DATA_Count)
                            {
                                int recStart = start + offset * 2;
                                var recHex = new byte[canRead * 2];
                                var upreturn = BitConverter.GetBytes(recStart);

                                if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01,
                                        upreturn[2], upreturn[1],upreturn[0] }), 16), ref recHex))
                                {
                                    return null;
                                }
                                //加上剩余
                                int recStart2 = start;
                                var recHex2 = new byte[(DATA_Count - canRead) * 2];
                                upreturn = BitConverter.GetBytes(recStart2);
                                if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01, upreturn[2], upreturn[1], upreturn[0] }), 16), ref recHex2))
                                {
                                    return null;
                                }
                                recHex.CopyTo(bufferData, 0);
                                recHex2.CopyTo(bufferData, recHex.Length);
                            }
                            else
                            {
                                start = start + offset * 2;
                                var upreturn = BitConverter.GetBytes(start);

                                if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01,
                                        upreturn[2], upreturn[1],upreturn[0] }), 16), ref bufferData))
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        #region
                        int conOffset = 32000;
                        int remainTime = DATA_Count;
                        int times = (remainTime + conOffset - 1) / conOffset;

                        for (int i = 0; i < times; i++)
                        {
                            var readOnce = new byte[conOffset * 2];
                            if (i == times - 1)
                            {
                                readOnce = new byte[(DATA_Count - i * conOffset) * 2];
                            }
                            var addr = BitConverter.GetBytes(start + i * (conOffset * 2));
                            if (!USBManager.GetInstance().Read(0xec, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01, addr[2], addr[1], addr[0] }), 16), ref readOnce))
                            {
                                return null;
                            }

                            readOnce.CopyTo(bufferData, i * (conOffset * 2));
                        }
                        #endregion
                    }

                    // Decoded with the same sign-and-magnitude rule and the same sentinel codes as
                    // the first temperature channel.
                    for (int i = 0; i < bufferData.Length / 2; i++)
                    {
                        arrTemp1[i] = AppGlobal.InvalidateNumber;
                        var value = BytesUtil.ToHexString(new byte[] { bufferData[i * 2 + 1], bufferData[i * 2] });
                        if (!defaultValueArr.Contains(value))
                        {
                            var dataArr = new byte[] { bufferData[i * 2 + 1], bufferData[i * 2] };
                            int rawReading = ((byte)((byte)(dataArr[0] << 1) >> 1)) * 256 + dataArr[1];
                            if ((dataArr[0] >> 7) == 1)
                            {
                                rawReading = rawReading * -1;
                            }
                            arrTemp1[i] = rawReading / 10.0;
                        }
                        else
                        {
                            if (value == "8000")
                            {
                                arrTemp1[i] = -1001;
                            }
                            if (value == "7FFF")
                            {
                                arrTemp1[i] = -1002;
                            }
                        }
                    }
                }
                #endregion
                #region
                //points
                List<TerminalData> list = new List<TerminalData>();
                // Points are laid out from the start time at a fixed step; lost points keep their
                // slot and time but are flagged.
                long nextStamp = DATA_BeginTime;
                for (int i = 0; i < DATA_Count; i++)
                {
                    var point = new TerminalData();
                    point.ID = i + 1;
                    point.Temperature = arrTemp[i];
                    point.Humidity = arrRh[i];
                    point.Temperature1 = arrTemp1[i];
                    // Points flagged in the marker block become LostData and all others Normal.
                    point.DataTypeID = lostInedx[i] == 1 ? DataType.LostData : DataType.Normal;
                    point.CreateTime = nextStamp;
                    list.Add(point);
                    // Each point is the interval times 1000 later than the one before it; an
                    // interval of 60 gives steps of 60000.
                    nextStamp += DATA_Interval * 1000;
                }
                #endregion

                // The report gets the interval that was actually used, which may come from the
                // header when StartMode is 3.
                report.LogInterval = DATA_Interval;
                // The list is passed to Generate and then the report is returned.
                report.Generate(list);

                return report;
            }
            catch (Exception e)
            {
                // Any exception, such as a header index past the 64-byte buffer, is logged with
                // the type name and only the message, and the method then returns null.
                LogHelper.WriteLog(LogFile.Error, $"{this.GetType().ToString()} GetVELTEVEX801Report => {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Builds a temperature-only report with the same header walk. It reads from a different
        /// block and reads temperature in at most two chunks. It also decodes the MKT with a sign
        /// bit and skips the lost-point marker block.
        /// </summary>
        private Report GetTempU12Report()
        {
            // The DATA_ state is cleared as in the other method. The interval is not reset here
            // because points below step by _DeviceConfig.Interval directly.
            if (_DeviceConfig == null) return null;

            DATA_Count = 0;
            DATA_BeginTime = 0;
            DATA_Address_M = null;
            DATA_Address_T = null;
            DATA_Address_RH = null;
            DATA_Address_Offset = null;
            try
            {
                var report = new Report((DeviceConfig)_DeviceConfig.Clone());

                byte[] RT = null;

                RT = new byte[64];
                USBManager mana = USBManager.GetInstance();
                // This device type is read with its own command value and header address; the
                // header layout checked below is the same.
                if (!mana.Read(0xe8, 0x06000000, ref RT))
                {
                    return null;
                }

                if (RT == null || RT[0] != (byte)'T' || RT[1] != (byte)'U')
                {
                    return null;
                }

                int deviceVersion = RT[3];
                int templateVersion = RT[2];
                if ((RT[5] != 0x26 && RT[5] != 0x31) || RT[4] != 0x26)
                {
                    return null;
                }

                //info
                int index = 6;
                int infoLength = RT[index + 1] * 256 + RT[index];
                if (infoLength > 0)
                {
                    #region 基础信息
                    report.StartMode = RT[index + 2];
                    report.StopMode = RT[index + 3];
                    DATA_Count = RT[index + 5] * 256 + RT[index + 4];
                    var hour = Convert.ToString(RT[index + 6]);
                    var min = Convert.ToString(RT[index + 7]);
                    var day = Convert.ToString(RT[index + 8]);
                    var month = Convert.ToString(RT[index + 9]);
                    var year = Convert.ToString(RT[index + 10]);
                    var sec = Convert.ToString(RT[index + 11]);

                    var UTCTime = Convert.ToDateTime($"20{year}/{month}/{day} {hour}:{min}:{sec}");
                    UTCTime = UTCTime.AddHours(_DeviceConfig.Timezone[0] * -1);
                    UTCTime = UTCTime.AddMinutes(_DeviceConfig.Timezone[0] > 0 ? _DeviceConfig.Timezone[1] * -1 : _DeviceConfig.Timezone[1]);
                    var startTime = UTCTime.ToString("yyyy/MM/dd HH:mm:ss");

                    // The start time follows the same timezone shift and re-parse as in the other
                    // method.
                    DATA_BeginTime = DateTimeUtil.GetUTCTimestamp(Convert.ToDateTime(startTime));
                    if (infoLength >= 12)
                    {
                        // The high MKT byte is written out as eight binary digits: the first digit
                        // is a sign flag and the other seven are the magnitude's high part. For
                        // high 0x81 and low 0x2C this gives "10000001", a magnitude of 1*256 + 44
                        // = 300, then 30.0, and with the flag set -30.0.
                        var s = Convert.ToString(RT[index + 13], 2).PadLeft(8, '0');
                        int mkt = Convert.ToByte(s.Substring(1), 2) * 256 + RT[index + 12];
                        if (mkt > 32767)
                        {
                            mkt = mkt - 65536;
                        }
                        report.MKT = mkt / 10d;
                        if (s.Substring(0, 1) == "1")
                        {
                            report.MKT = report.MKT * -1;
                        }
                    }
                    if (infoLength >= 16)
                    {
                        // No count widening or StartMode interval is read on this path; only the
                        // offset follows the MKT.
                        DATA_Address_Offset = RT.CloneRange(index + 14, 4);
                    }
                    #endregion
                }

                //auth
                index = infoLength + index + 2;
                int authLength = RT[index + 1] * 256 + RT[index];
                if (authLength > 0)
                {
                    var authType = RT[index + 3];
                    // authType is a byte, so the temperature address is taken whenever the auth
                    // section is non-empty; values 1 and above also take a humidity address.
                    if (authType >= 0)
                    {
                        //t
                        DATA_Address_T = RT.CloneRange(index + 4, 4);
                    }
                    if (authType >= 1)
                    {
                        //rh
                        DATA_Address_RH = RT.CloneRange(index + 8, 4);
                    }
                }

                //lostData
                int lostDataLength = authLength;
                // Nothing in this method sets these flags, so every point ends up as
                // DataType.Normal.
                int[] lostInedx = new int[DATA_Count];
                index = lostDataLength + index + 2;
                // The lost length is only used to step past its section to the next one.
                int lostLength = RT[index + 1] * 256 + RT[index];

                //temperature
                int temperaturec = lostLength + index + 2;
                int temperatureLength = RT[temperaturec + 1] * 256 + RT[temperaturec] + temperaturec + 2;

                //length8
                int length8 = RT[temperatureLength + 1] * 256 + RT[temperatureLength];

                //readPoint
                if (DATA_Count == 0 || DATA_BeginTime == 0)
                {
                    return null;
                }

                #region
                //t
                Double[] arrTemp = new double[DATA_Count];

                if (DATA_Address_T != null)
                {
                    byte[] bufferData = new byte[DATA_Count * 2];

                    int start = BitConverter.ToInt32(DATA_Address_T, 0);

                    int offset = 0;
                    if (DATA_Address_Offset != null && DATA_Address_Offset.Length == 4)
                    {
                        offset = Convert.ToInt32(BitConverter.ToInt32(DATA_Address_Offset, 0));
                    }
                    if (offset > 0) //可用偏移地址
                    {
                        //确定一个最大偏移值conOffset
                        int conOffset = 64000;
                        if ((offset * 2) < conOffset)
                        {
                            int canRead = (conOffset - offset * 2) / 2;
                            if (canRead < DATA_Count)
                            {
                                int recStart = start + offset * 2;
                                var recHex = new byte[canRead * 2];
                                var upreturn = BitConverter.GetBytes(recStart);

                                if (!USBManager.GetInstance().Read(0xe8, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01,
                                        upreturn[2], upreturn[1],upreturn[0] }), 16), ref recHex))
                                {
                                    return null;
                                }
                                //加上剩余
                                int recStart2 = start;
                                var recHex2 = new byte[(DATA_Count - canRead) * 2];
                                upreturn = BitConverter.GetBytes(recStart2);
                                if (!USBManager.GetInstance().Read(0xe8, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01, upreturn[2], upreturn[1], upreturn[0] }), 16), ref recHex2))
                                {
                                    return null;
                                }
                                recHex.CopyTo(bufferData, 0);
                                recHex2.CopyTo(bufferData, recHex.Length);
                            }
                            else
                            {
                                start = start + offset * 2;
                                var upreturn = BitConverter.GetBytes(start);

                                if (!USBManager.GetInstance().Read(0xe8, Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01,
                                        upreturn[2], upreturn[1],upreturn[0] }), 16), ref bufferData))
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without an offset at most two reads are made: the first 32000 points,
                        // then all remaining points in a single read starting 64000 bytes later.
                        int conOffset = 32000;

                        if (DATA_Count > conOffset)
                        {
                            var addr = BitConverter.GetBytes(start);
                            var readOnce = new byte[(conOffset) * 2];
                            if (!USBManager.GetInstance().Read(0xe8,
                                    Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01, addr[2], addr[1], addr[0] }), 16), ref readOnce))
                            {
                                return null;
                            }

                            addr = BitConverter.GetBytes(start + conOffset * 2);
                            var readOnce2 = new byte[(DATA_Count - conOffset) * 2];
                            if (!USBManager.GetInstance().Read(0xe8,
                                    Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01, addr[2], addr[1], addr[0] }), 16), ref readOnce2))
                            {
                                return null;
                            }
                            readOnce.CopyTo(bufferData, 0);
                            readOnce2.CopyTo(bufferData, readOnce.Length);
                        }
                        else
                        {
                            // A count of 32000 or fewer fits in one read straight into the buffer.
                            var addr = BitConverter.GetBytes(start);
                            if (!USBManager.GetInstance().Read(0xe8,
                                    Convert.ToInt32(BytesUtil.ToHexString(new byte[] { (byte)0x01, addr[2], addr[1], addr[0] }), 16), ref bufferData))
                            {
                                return null;
                            }
                        }
                    }

                    for (int i = 0; i < bufferData.Length / 2; i++)
                    {
                        var dataArr = new byte[] { bufferData[i * 2 + 1], bufferData[i * 2] };
                        // && binds tighter than ||, so this matches any high byte of 0xFE
                        // regardless of the low byte, or exactly 0xFF,0xFF; both give -1000. This
                        // method has no -1001 or -1002 codes.
                        if (dataArr[0] == 0xfe || dataArr[0] == 0xff && dataArr[1] == 0xff)
                        {
                            arrTemp[i] = AppGlobal.InvalidateNumber;
                        }
                        else
                        {
                            // Same sign-and-magnitude decoding as in the other method: bit 7 of
                            // the high byte is the sign and the reading is in tenths.
                            int rawReading = ((byte)((byte)(dataArr[0] << 1) >> 1)) * 256 + dataArr[1];
                            if ((dataArr[0] >> 7) == 1)
                            {
                                rawReading = rawReading * -1;
                            }
                            arrTemp[i] = rawReading / 10.0;
                        }
                    }
                }

                //rh
                Double[] arrRh = new double[DATA_Count];
                // Without a humidity address every point's humidity is set to the -1000 default.
                if (DATA_Address_RH == null)
                {
                    for (int i = 0; i < DATA_Count; i++)
                    {
                        arrRh[i] = AppGlobal.InvalidateNumber;
                    }
                }
                #endregion

                #region
                //points
                List<TerminalData> list = new List<TerminalData>();
                long nextStamp = DATA_BeginTime;
                for (int i = 0; i < DATA_Count; i++)
                {
                    var point = new TerminalData();
                    point.ID = i + 1;
                    point.Temperature = arrTemp[i];
                    point.Humidity = arrRh[i];
                    point.DataTypeID = lostInedx[i] == 1 ? DataType.LostData : DataType.Normal;
                    point.CreateTime = nextStamp;
                    list.Add(point);
                    // The step always comes from the configured interval times 1000.
                    nextStamp += _DeviceConfig.Interval * 1000;
                }
                #endregion
                // LogInterval is not set here; the list is passed straight to Generate.
                report.Generate(list);
                return report;
            }
            catch (Exception e)
            {
                // Exceptions are logged under this method's name and the method then returns null.
                LogHelper.WriteLog(LogFile.Error, $"{this.GetType().ToString()} GetTempU12Report => {e.Message}");
            }
            return null;
        }
    }
}
