/*
 * Builds a report from a logger's recorded readings. A DeviceConfig can supply the device settings
 * and alarm lists; Generate then takes the readings and fills the start and end time, the reading
 * count, and the max, min, average and MKT of each channel. Generate also folds the alarm settings
 * into limits and runs one of two alarm passes, chosen by device type and firmware. Both passes
 * rewrite DataTypeID on the readings in place, set Status to 1 when a limit is crossed, and fill
 * TempAlarmInfo, RhAlarmInfo and Temp1AlarmInfo with rows of eight display strings. The static
 * Calc helpers ignore values not above AppGlobal.InvalidateNumber and return that marker when no
 * value is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TempManage.Properties;
using TempManage.Utils;

namespace TempManage.Model
{
    /// <summary>
    /// 报表模型
    /// </summary>
    public class Report : ICloneable
    {
        #region 属性
        /// <summary>
        /// 报表编号
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 设备编号
        /// </summary>
        public string DeviceID { get; set; }
        /// <summary>
        /// 设备序列
        /// </summary>
        public string SerialID { get; set; }
        /// <summary>
        /// 设备型号标识
        /// </summary>
        public DeviceType DType { get; set; }
        /// <summary>
        /// 设备固件版本
        /// </summary>
        public int FirmwareVersion { get; set; }
        /// <summary>
        /// 设备温度单位
        /// </summary>
        public int TemperatureUnit { get; set; }
        /// <summary>
        /// 设备启动延时时间
        /// </summary>
        public long StartDelay { get; set; }
        /// <summary>
        /// 设备记录间隔时间
        /// </summary>
        public long LogInterval { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 起始时间
        /// </summary>
        public long BeginTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public long EndTime { get; set; }
        /// <summary>
        /// 数据条数
        /// </summary>
        public int DataCount { get; set; }
        /// <summary>
        /// 总时长
        /// </summary>
        public long TotalTime { get; set; }
        /// <summary>
        /// 启动方式 0 按键启动，1 定时启动
        /// </summary>
        public int StartMode { get; set; }
        /// <summary>
        /// 停止方式 0 手动停止, 1 定时停止
        /// </summary>
        public int StopMode { get; set; }
        /// <summary>
        /// 外置探头（温湿度）最高温度
        /// </summary>
        public double T_Max { get; set; }
        /// <summary>
        /// 外置探头（温湿度）最低温度
        /// </summary>
        public double T_Min { get; set; }
        /// <summary>
        /// 外置温湿度探头 平均温度
        /// </summary>
        public double T_Average { get; set; }
        /// <summary>
        /// 外置探头（温湿度）MKT
        /// </summary>
        public double MKT { get; set; }
        /// <summary>
        /// 最高相对湿度
        /// </summary>
        public double H_Max { get; set; }
        /// <summary>
        /// 最低相对湿度
        /// </summary>
        public double H_Min { get; set; }
        /// <summary>
        /// 平均相对湿度
        /// </summary>
        public double H_Average { get; set; }
        /// <summary>
        /// 内置探头 最高温度
        /// </summary>
        public double T1_Max { get; set; }
        /// <summary>
        /// 内置探头 最低温度
        /// </summary>
        public double T1_Min { get; set; }
        /// <summary>
        /// 内置探头 平均温度
        /// </summary>
        public double T1_Average { get; set; }
        /// <summary>
        /// 内置探头 MKT
        /// </summary>
        public double MKT1 { get; set; }
        /// <summary>
        /// 温度报警设置
        /// </summary>
        public List<AlarmSetting> TemperatureAlarmList { get; set; }
        /// <summary>
        /// 湿度报警设置
        /// </summary>
        public List<AlarmSetting> HumidityAlarmList { get; set; }
        /// <summary>
        /// 第二路温度报警设置
        /// </summary>
        public List<AlarmSetting> TemperatureAlarmList1 { get; set; }
        /// <summary>
        /// 是否报警 0 未报警 1 报警
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public long CreateTime { get; set; }
        /// <summary>
        /// 是否删除 0 未删除， -1 已删除到回收站
        /// </summary>
        public int IsDelete { get; set; }
        /// <summary>
        /// 记录数据
        /// </summary>
        public List<TerminalData> Datas { get; set; }
        /// <summary>
        /// 签名列表
        /// </summary>
        public List<ReportEndorsement> Endorsements { get; set; }
        /// <summary>
        /// 系统日志
        /// </summary>
        public List<SystemLog> SystemLogs { get; set; }
        /// <summary>
        /// 第一路 温度报警情况
        /// </summary>
        public string[][] TempAlarmInfo { get; set; }
        /// <summary>
        /// 相对湿度 报警情况
        /// </summary>
        public string[][] RhAlarmInfo { get; set; }
        /// <summary>
        /// 第二路 温度报警情况
        /// </summary>
        public string[][] Temp1AlarmInfo { get; set; }
        #endregion

        #region 构造
        /// <summary>
        /// Chains to the config constructor with null. The device fields keep their type defaults
        /// (null strings, zero numbers, null alarm lists), while the statistics and bookkeeping
        /// fields still get their starting values.
        /// </summary>
        public Report():this(null)
        {
        }
        /// <summary>
        /// Starts a report for one device. Settings come from the optional config; everything else
        /// is reset so that Generate can fill it later.
        /// </summary>
        public Report(DeviceConfig deviceConfig)
        {
            // Without a config, DeviceID, Description and the three alarm lists stay null.
            // Generate checks each alarm list for null before using it, so a report built this way
            // can still be generated.
            if (deviceConfig != null)
            {
                this.DeviceID = deviceConfig.ID;
                this.DType = deviceConfig.DType;
                this.FirmwareVersion = deviceConfig.FirmwareVersion;
                this.TemperatureUnit = deviceConfig.TemperatureUnit;
                this.StartDelay = deviceConfig.DelayTime;
                this.LogInterval = deviceConfig.Interval;
                this.Description = deviceConfig.Description;
                // The alarm lists are assigned by reference, so this report and the config hold
                // the same list objects, and a change made through one is seen through the other.
                this.TemperatureAlarmList = deviceConfig.TemperatureAlarmList;
                this.HumidityAlarmList = deviceConfig.HumidityAlarmList;
                this.TemperatureAlarmList1 = deviceConfig.TemperatureAlarmList1;
            }
            // Times and counters start at zero. Generate overwrites them from the first and last
            // readings it is given.
            SerialID = "";
            BeginTime = 0;
            EndTime = 0;
            DataCount = 0;
            TotalTime = 0;
            StartMode = 0;
            StopMode = 0;

            // Every statistic starts at the invalid marker. Generate recomputes all of them except
            // MKT and MKT1, which it computes only while they still hold this marker.
            T_Max = AppGlobal.InvalidateNumber;
            T_Min = AppGlobal.InvalidateNumber;
            T_Average = AppGlobal.InvalidateNumber;
            MKT = AppGlobal.InvalidateNumber;
            H_Max = AppGlobal.InvalidateNumber;
            H_Min = AppGlobal.InvalidateNumber;
            H_Average = AppGlobal.InvalidateNumber;
            T1_Max = AppGlobal.InvalidateNumber;
            T1_Min = AppGlobal.InvalidateNumber;
            T1_Average = AppGlobal.InvalidateNumber;
            MKT1 = AppGlobal.InvalidateNumber;

            // Status starts at 0, and only the alarm passes raise it to 1.
            Status = 0;
            // CreateTime is the moment this object is constructed, converted by
            // DateTimeUtil.GetTimestamp. It is not taken from any reading.
            CreateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
            IsDelete = 0;
            // Datas stays null until Generate stores the readings. GetMarkList and both alarm
            // passes iterate Datas, so it has to be set before they run.
            Datas = null;
        }
        #endregion

        #region 报警相关
        /// <summary>
        /// 第一路温度报警值
        /// </summary>
        public double HT { get; set; }

        /// <summary>
        /// 第一路低温报警值
        /// </summary>
        public double LT { get; set; }

        /// <summary>
        /// 湿度报警值
        /// </summary>
        public double HH { get; set; }

        /// <summary>
        /// 湿度低报警值
        /// </summary>
        public double LH { get; set; }

        /// <summary>
        /// 第二路温度报警值
        /// </summary>
        public double HT1 { get; set; }
        /// <summary>
        /// 第二路低温报警值
        /// </summary>
        public double LT1 { get; set; }
        #endregion

        #region 报表数据
        /// <summary>
        /// 生成报表数据，并整理生成报警数据
        /// </summary>
        public void Generate(List<TerminalData> list)
        {
            // The list must hold at least one reading, because its first and last entries are read
            // directly. TotalTime is the last CreateTime minus the first, which assumes the
            // readings are in time order. Example: CreateTime values of 1000 and 4600 give
            // TotalTime 3600.
            this.BeginTime = list[0].CreateTime;
            this.EndTime = list[list.Count - 1].CreateTime;
            this.DataCount = list.Count;
            this.TotalTime = this.EndTime - this.BeginTime;

            // Each channel is projected to a plain array and passed to the Calc helpers. The
            // helpers drop values not above the invalid marker and apply their own rules for the
            // -1001 and -1002 values.
            this.T_Max = Report.CalcMax(list.Select(a => a.Temperature).ToArray());
            this.T_Min = Report.CalcMin(list.Select(a => a.Temperature).ToArray());
            this.T_Average = Report.CalcAverage(list.Select(a => a.Temperature).ToArray());
            // MKT is computed only while it still holds the invalid marker, so a value set before
            // Generate, or by an earlier Generate call, is kept. Invalid readings are filtered out
            // here because CalcMKT does not filter its input.
            if (this.MKT == AppGlobal.InvalidateNumber)
            {
                this.MKT = Report.CalcMKT(list.Where(a => a.Temperature > AppGlobal.InvalidateNumber).Select(a => a.Temperature).ToList());
            }
            this.H_Max = Report.CalcMax(list.Select(a => a.Humidity).ToArray());
            this.H_Min = Report.CalcMin(list.Select(a => a.Humidity).ToArray());
            this.H_Average = Report.CalcAverage(list.Select(a => a.Humidity).ToArray());
            this.T1_Max = Report.CalcMax(list.Select(a => a.Temperature1).ToArray());
            this.T1_Min = Report.CalcMin(list.Select(a => a.Temperature1).ToArray());
            this.T1_Average = Report.CalcAverage(list.Select(a => a.Temperature1).ToArray());
            // The second temperature channel follows the same keep-if-already-set rule, with the
            // same filtering of invalid readings before CalcMKT.
            if (this.MKT1 == AppGlobal.InvalidateNumber)
            {
                this.MKT1 = Report.CalcMKT(list.Where(a => a.Temperature1 > AppGlobal.InvalidateNumber).Select(a => a.Temperature1).ToList());
            }

            // Stores the caller's list object itself. The alarm passes below change DataTypeID on
            // these same reading objects, so the caller's list reflects the new types afterwards.
            this.Datas = list;

            // These locals hold the folded limits used by the simple alarm pass: h_v and l_v for
            // the first temperature channel, h_v1 and l_v1 for humidity, and h_v2 and l_v2 for the
            // second temperature channel. Each stays at the invalid marker when no setting enables
            // that limit.
            double h_v = AppGlobal.InvalidateNumber;
            double l_v = AppGlobal.InvalidateNumber;
            double h_v1 = AppGlobal.InvalidateNumber;
            double l_v1 = AppGlobal.InvalidateNumber;
            double h_v2 = AppGlobal.InvalidateNumber;
            double l_v2 = AppGlobal.InvalidateNumber;

            // Among all enabled high limits the lowest is kept, and among all enabled low limits
            // the highest is kept, which gives the narrowest band. Example: settings with H 30 and
            // 25 and L 2 and 5 give h_v 25 and l_v 5.
            if (TemperatureAlarmList!=null && TemperatureAlarmList.Count > 0)
            {
                foreach (var item in TemperatureAlarmList)
                {
                    // A limit counts only when its enable flag is set and its value is above the
                    // invalid marker. The first limit that counts seeds the value, and later ones
                    // replace it only when they are tighter.
                    if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                    {
                        if (h_v == AppGlobal.InvalidateNumber)
                        {
                            h_v = item.H;
                        }
                        else if(item.H < h_v)
                        {
                            h_v = item.H;
                        }
                    }
                    if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                    {
                        if (l_v == AppGlobal.InvalidateNumber)
                        {
                            l_v = item.L;
                        }
                        else if (item.L > l_v)
                        {
                            l_v = item.L;
                        }
                    }
                }
            }
            // Humidity limits are folded the same way: the lowest enabled H and the highest
            // enabled L.
            if (HumidityAlarmList != null && HumidityAlarmList.Count > 0)
            {
                foreach (var item in HumidityAlarmList)
                {
                    if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                    {
                        if (h_v1 == AppGlobal.InvalidateNumber)
                        {
                            h_v1 = item.H;
                        }
                        else if (item.H < h_v1)
                        {
                            h_v1 = item.H;
                        }
                    }
                    if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                    {
                        if (l_v1 == AppGlobal.InvalidateNumber)
                        {
                            l_v1 = item.L;
                        }
                        else if (item.L > l_v1)
                        {
                            l_v1 = item.L;
                        }
                    }
                }
            }
            // Limits for the second temperature channel are folded the same way.
            if (TemperatureAlarmList1 != null && TemperatureAlarmList1.Count > 0)
            {
                foreach (var item in TemperatureAlarmList1)
                {
                    if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                    {
                        if (h_v2 == AppGlobal.InvalidateNumber)
                        {
                            h_v2 = item.H;
                        }
                        else if (item.H < h_v2)
                        {
                            h_v2 = item.H;
                        }
                    }
                    if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                    {
                        if (l_v2 == AppGlobal.InvalidateNumber)
                        {
                            l_v2 = item.L;
                        }
                        else if (item.L > l_v2)
                        {
                            l_v2 = item.L;
                        }
                    }
                }
            }

            // The folded limits are stored on the report. HandleData_Alarm compares readings
            // against these fields, while the keep-alarm pass reads each AlarmSetting directly
            // instead.
            this.HT = h_v;
            this.LT = l_v;
            this.HH = h_v1;
            this.LH = l_v1;
            this.HT1 = h_v2;
            this.LT1 = l_v2;

            // Status is reset before either pass runs, so a repeated Generate call starts from "no
            // alarm" rather than keeping an earlier result.
            this.Status = 0;
            // Chooses the pass. TempU03 with firmware up to 500, TempU04 up to 400, and all
            // TempU02 and TempU05 devices use the plain threshold pass. Every other model or
            // firmware uses the pass with delays and one row per setting.
            if ((this.DType == DeviceType.TempU03 && this.FirmwareVersion <= 500) || (this.DType == DeviceType.TempU04 && this.FirmwareVersion <= 400) || this.DType == DeviceType.TempU02 || this.DType == DeviceType.TempU05)
            {
                HandleData_Alarm();
            }
            else
            {
                HandleData_KeepAlarm();
            }
        }

        /// <summary>
        /// Re-runs the full generation on the stored readings. Nothing happens when no readings are
        /// stored, which ensures the overload always receives at least one reading.
        /// </summary>
        public void Generate()
        {
            if (this.Datas != null && this.Datas.Count > 0)
            {
                Generate(this.Datas);
            }
        }
        /// <summary>
        /// 处理记录的数据的报警信息
        /// </summary>
        private void HandleData_Alarm()
        {
            // For each channel and direction, these hold the CreateTime of the first reading past
            // the limit (0 means none seen yet) and the number of such readings. The temp_ prefix
            // is the first temperature channel, ht_ is humidity, and ht1_ is the second
            // temperature channel.
            long temp_h_v = 0;
            int temp_h_c = 0;
            long temp_l_v = 0;
            int temp_l_c = 0;

            long ht_h_v = 0;
            int ht_h_c = 0;
            long ht_l_v = 0;
            int ht_l_c = 0;

            long ht1_h_v = 0;
            int ht1_h_c = 0;
            long ht1_l_v = 0;
            int ht1_l_c = 0;

            // Records whether any channel, in either direction, crossed its limit anywhere in the
            // data.
            bool flag = false;
            foreach (TerminalData item in this.Datas)
            {
                // A reading not above the invalid marker is skipped for this channel. A limit
                // still at the marker disables its own check.
                if (item.Temperature > AppGlobal.InvalidateNumber)
                {
                    //处理温度报警
                    if (this.HT > AppGlobal.InvalidateNumber && item.Temperature > this.HT)
                    {
                        // A reading that carries a mark becomes MarkAlarm, so GetMarkList still
                        // returns it; any other reading becomes Alarm_H. The channels are checked
                        // in the order first temperature, humidity, second temperature, so a later
                        // channel overwrites the type set by an earlier one. For example, a high
                        // temperature followed by a low humidity leaves the reading as Alarm_L.
                        if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                        {
                            item.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            item.DataTypeID = DataType.Alarm_H;
                        }
                        // Because 0 means "not seen yet", only the time of the first offending
                        // reading is kept.
                        if (temp_h_v == 0)
                        {
                            temp_h_v = item.CreateTime;
                        }
                        temp_h_c++;
                        flag = true;
                    }
                    // The low check mirrors the high one, using Alarm_L and its own first time and
                    // count.
                    if (this.LT > AppGlobal.InvalidateNumber && item.Temperature < this.LT)
                    {
                        if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                        {
                            item.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            item.DataTypeID = DataType.Alarm_L;
                        }
                        if (temp_l_v == 0)
                        {
                            temp_l_v = item.CreateTime;
                        }
                        temp_l_c++;
                        flag = true;
                    }
                }
                // Humidity readings go through the same marking and counting, against HH and LH.
                if (item.Humidity > AppGlobal.InvalidateNumber)
                {
                    //处理湿度报警
                    if (this.HH > AppGlobal.InvalidateNumber && item.Humidity > this.HH)
                    {
                        if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                        {
                            item.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            item.DataTypeID = DataType.Alarm_H;
                        }
                        if (ht_h_v == 0)
                        {
                            ht_h_v = item.CreateTime;
                        }
                        ht_h_c++;
                        flag = true;
                    }
                    if (this.LH > AppGlobal.InvalidateNumber && item.Humidity < this.LH)
                    {
                        if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                        {
                            item.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            item.DataTypeID = DataType.Alarm_L;
                        }

                        if (ht_l_v == 0)
                        {
                            ht_l_v = item.CreateTime;
                        }
                        ht_l_c++;
                        flag = true;
                    }
                }
                // The second temperature channel goes through the same steps, against HT1 and LT1.
                if (item.Temperature1 > AppGlobal.InvalidateNumber)
                {
                    //处理温度报警
                    if (this.HT1 > AppGlobal.InvalidateNumber && item.Temperature1 > this.HT1)
                    {
                        if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                        {
                            item.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            item.DataTypeID = DataType.Alarm_H;
                        }
                        if (ht1_h_v == 0)
                        {
                            ht1_h_v = item.CreateTime;
                        }
                        ht1_h_c++;
                        flag = true;
                    }
                    if (this.LT1 > AppGlobal.InvalidateNumber && item.Temperature1 < this.LT1)
                    {
                        if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                        {
                            item.DataTypeID = DataType.MarkAlarm;
                        }
                        else
                        {
                            item.DataTypeID = DataType.Alarm_L;
                        }
                        if (ht1_l_v == 0)
                        {
                            ht1_l_v = item.CreateTime;
                        }
                        ht1_l_c++;
                        flag = true;
                    }
                }
            }
            // Status is only raised here and never lowered; Generate has already reset it to 0.
            if (flag)
            {
                this.Status = 1;
            }

            // Each info array has two slots: [0] for the high limit and [1] for the low limit. A
            // slot stays null when its limit was never set, so code that reads these arrays must
            // handle null rows.
            this.TempAlarmInfo = new string[2][];
            this.RhAlarmInfo = new string[2][];
            this.Temp1AlarmInfo = new string[2][];
            // Each row holds eight strings: the label with the limit, the delay, the mode ("--" in
            // every row of this pass), the first alarm time as a raw CreateTime, the duration, the
            // count, a 1/0 flag, and the status text. The delay comes from the first setting only,
            // and a negative delay prints "--". Duration is LogInterval × (count − 1), and the
            // count includes readings from separate episodes. Example: 3 readings at a 60 s
            // interval give 120 s, shown as 00:02:00.
            if (this.HT > AppGlobal.InvalidateNumber)
            {
                long delay = 0;
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    delay = TemperatureAlarmList[0].H_DelayTime;
                }
                this.TempAlarmInfo[0] = new string[] {
                    Resources.l_224+" " + AppServer.GetShowStringTemperature(this.HT, this.TemperatureUnit),//报警项
                    delay >= 0?  TimeSpan.FromSeconds(delay).ToString() : "--",//报警时间 
                    "--",//报警方式
                    temp_h_v.ToString(),//报警首次
                    temp_h_c>0 ?  TimeSpan.FromSeconds(LogInterval * (temp_h_c - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),//报警持续
                    temp_h_c.ToString(),//报警数量
                    (temp_h_c>0 ?1:0).ToString(),
                    temp_h_c>0? Resources.l_226 : Resources.l_227//报警状态
                };
            }
            // The low temperature row uses the same layout and takes L_DelayTime from the first
            // setting in the list.
            if (this.LT > AppGlobal.InvalidateNumber)
            {
                long delay = 0;
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    delay = TemperatureAlarmList[0].L_DelayTime;
                }
                this.TempAlarmInfo[1] = new string[]{
                    Resources.l_225+" " + AppServer.GetShowStringTemperature(this.LT, this.TemperatureUnit),//报警项
                    delay >= 0 ?  TimeSpan.FromSeconds(delay).ToString() : "--",//报警时间 
                    "--",//报警方式
                    temp_l_v.ToString(),//报警首次
                    temp_l_c>0 ? TimeSpan.FromSeconds(LogInterval * (temp_l_c - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),//报警持续
                    temp_l_c.ToString(),//报警数量
                    (temp_l_c>0 ?1:0).ToString(),
                    temp_l_c>0? Resources.l_226 : Resources.l_227//报警状态
                };
            }
            // Humidity rows print the raw limit followed by a percent sign instead of using a
            // display formatter.
            if (this.HH > AppGlobal.InvalidateNumber)
            {
                long delay = 0;
                if (HumidityAlarmList != null && HumidityAlarmList.Count > 0)
                {
                    delay = HumidityAlarmList[0].H_DelayTime;
                }
                this.RhAlarmInfo[0] = new string[] {
                    Resources.l_224+" " + this.HH.ToString() +"%",//报警项
                    delay >= 0 ? TimeSpan.FromSeconds(delay).ToString() : "--",//报警时间 
                    "--",//报警方式
                    ht_h_v.ToString(),//报警首次
                    ht_h_c>0? TimeSpan.FromSeconds(LogInterval * (ht_h_c - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),//报警持续
                    ht_h_c.ToString(),//报警数量
                    (ht_h_c>0 ?1:0).ToString(),
                    ht_h_c>0 ? Resources.l_226 : Resources.l_227//报警状态
                };
            }
            // The low humidity row uses L_DelayTime from the first humidity setting.
            if (this.LH > AppGlobal.InvalidateNumber)
            {
                long delay = 0;
                if (HumidityAlarmList != null && HumidityAlarmList.Count > 0)
                {
                    delay = HumidityAlarmList[0].L_DelayTime;
                }
                this.RhAlarmInfo[1] = new string[] {
                    Resources.l_225+" " + this.LH.ToString() + "%",//报警项
                    delay >= 0 ? TimeSpan.FromSeconds(delay).ToString() : "--",//报警时间 
                    "--",//报警方式
                    ht_l_v.ToString(),//报警首次
                    ht_l_c>0 ? TimeSpan.FromSeconds(LogInterval * (ht_l_c - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),//报警持续
                    ht_l_c.ToString(),//报警数量
                    (ht_l_c>0 ?1:0).ToString(),
                    ht_l_c>0 ? Resources.l_226 : Resources.l_227//报警状态
                };
            }
            // Rows for the second temperature channel are formatted with the same TemperatureUnit
            // as the first channel.
            if (this.HT1 > AppGlobal.InvalidateNumber)
            {
                long delay = 0;
                if (TemperatureAlarmList1 != null && TemperatureAlarmList1.Count > 0)
                {
                    delay = TemperatureAlarmList1[0].H_DelayTime;
                }
                this.Temp1AlarmInfo[0] = new string[] {
                    Resources.l_224+" " + AppServer.GetShowStringTemperature(this.HT1, this.TemperatureUnit),//报警项
                    delay >= 0 ? TimeSpan.FromSeconds(delay).ToString() : "--",//报警时间 
                    "--",//报警方式
                    ht1_h_v.ToString(),//报警首次
                    ht1_h_c>0 ? TimeSpan.FromSeconds(LogInterval * (ht1_h_c - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),//报警持续
                    ht1_h_c.ToString(),//报警数量
                    (ht1_h_c>0 ?1:0).ToString(),
                    ht1_h_c>0 ? Resources.l_226 : Resources.l_227//报警状态
                };
            }
            // The low row for the second temperature channel takes its delay from the first entry
            // of TemperatureAlarmList1.
            if (this.LT1 > AppGlobal.InvalidateNumber)
            {
                long delay = 0;
                if (TemperatureAlarmList1 != null && TemperatureAlarmList1.Count > 0)
                {
                    delay = TemperatureAlarmList1[0].L_DelayTime;
                }
                this.Temp1AlarmInfo[1] = new string[] {
                    Resources.l_225+" " + AppServer.GetShowStringTemperature(this.LT1, this.TemperatureUnit),//报警项
                    delay >= 0 ? TimeSpan.FromSeconds(delay).ToString() : "--",//报警时间 
                    "--",//报警方式
                    ht1_l_v.ToString(),//报警首次
                    ht1_l_c>0 ? TimeSpan.FromSeconds(LogInterval * (ht1_l_c - 1)).ToString() : TimeSpan.FromSeconds(0).ToString(),//报警持续
                    ht1_l_c.ToString(),//报警数量
                    (ht1_l_c>0 ?1:0).ToString(),
                    ht1_l_c>0 ? Resources.l_226 : Resources.l_227//报警状态
                };
            }
        }

        /// <summary>
        /// 处理记录的数据的报警信息（持续报警）
        /// </summary>
        private void HandleData_KeepAlarm()
        {
            // This pass uses four slots per channel, because each of up to two settings adds a
            // high row and a low row; settings after the second are ignored. Setting 1 writes its
            // high row to [1] and its low row to [2]. Setting 2 writes its high row to [0] and its
            // low row to [3]. The rows therefore read H2, H1, L1, L2.
            this.TempAlarmInfo = new string[4][];
            this.RhAlarmInfo = new string[4][];
            this.Temp1AlarmInfo = new string[4][];
            if(TemperatureAlarmList!=null && TemperatureAlarmList.Count > 0)
            {
                if (TemperatureAlarmList.Count > 0)
                {
                    // The arguments are the setting number used in the row label, followed by the
                    // 1-based slots for the high row and the low row.
                    HandleData_KeepAlarm_Temperature(this.TemperatureAlarmList[0], 1, 2, 3);
                }
                if (TemperatureAlarmList.Count > 1)
                {
                    // The second setting passes label 2, high slot 1 and low slot 4, which are
                    // array positions 0 and 3.
                    HandleData_KeepAlarm_Temperature(this.TemperatureAlarmList[1], 2, 1, 4);
                }
            }
            // Humidity settings use the same slot scheme, writing into RhAlarmInfo.
            if(HumidityAlarmList!=null && HumidityAlarmList.Count > 0)
            {
                if (HumidityAlarmList.Count > 0)
                {
                    HandleData_KeepAlarm_Humidity(this.HumidityAlarmList[0], 1, 2, 3);
                }
                if (HumidityAlarmList.Count > 1)
                {
                    HandleData_KeepAlarm_Humidity(this.HumidityAlarmList[1], 2, 1, 4);
                }
            }
            // Settings for the second temperature channel use the same slot scheme, writing into
            // Temp1AlarmInfo.
            if(TemperatureAlarmList1!=null && TemperatureAlarmList1.Count > 0)
            {
                if (TemperatureAlarmList1.Count > 0)
                {
                    HandleData_KeepAlarm_Temperature1(this.TemperatureAlarmList1[0], 1, 2, 3);
                }
                if (TemperatureAlarmList1.Count > 1)
                {
                    HandleData_KeepAlarm_Temperature1(this.TemperatureAlarmList1[1], 2, 1, 4);
                }
            }
        }
        /// <summary>
        /// 处理记录的数据的报警信息（持续报警）（温度）
        /// </summary>
        private void HandleData_KeepAlarm_Temperature(AlarmSetting alarm,int index,int index_H,int index_L)
        {
            // Both first times start at 0 and are set only once. They record the first reading
            // that actually raises the alarm after the delay, not the first reading past the
            // limit.
            long H_First = 0;
            long L_First = 0;
            // If the high limit is disabled or still at the invalid marker, the high row's slot
            // stays null.
            if (alarm.H_Enable && alarm.H > AppGlobal.InvalidateNumber)
            {
                // The list holds the current run of consecutive readings above the limit, and only
                // its Count is read. H_Time counts every reading above the limit. H_Count counts
                // runs and rises each time a reading starts a new run.
                List<TerminalData> list = new List<TerminalData>();
                int H_Time = 0;
                int H_Count = 0;
                bool flag = false;
                for (int i = 0; i < this.Datas.Count; i++)
                {
                    TerminalData item = this.Datas[i];
                    // Invalid readings neither extend nor end a run, because the list is cleared
                    // only by a valid reading that is within the limit.
                    if (item.Temperature > AppGlobal.InvalidateNumber)
                    {
                        if (item.Temperature > alarm.H)
                        {
                            H_Time++;
                            if (list.Count == 0)
                            {
                                H_Count++;
                            }
                            list.Add(item);

                            // Type 0 times only the current run: the alarm fires once run length ×
                            // LogInterval exceeds H_DelayTime. Example: with interval 60 and delay
                            // 120, the third reading of a run gives 180 > 120 and is the first to
                            // be marked, while the first two stay unmarked.
                            if (alarm.H_AlarmType == 0)//间断
                            {
                                if (list.Count * LogInterval > alarm.H_DelayTime)
                                {
                                    if (H_First == 0)
                                    {
                                        H_First = item.CreateTime;
                                    }
                                    flag = true;
                                    // Only readings past the delay have their type changed, and a
                                    // marked reading becomes MarkAlarm so that the mark is kept.
                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_H;
                                    }
                                }
                            }
                            else
                            {
                                // Any other type times the total across runs. Example: with
                                // interval 60 and delay 120, two readings over the limit, then a
                                // drop, then one more over gives H_Time 3. That is 180 > 120, so
                                // the last reading alarms even though its own run is only one
                                // reading long.
                                if (H_Time * LogInterval > alarm.H_DelayTime)
                                {
                                    if (H_First == 0)
                                    {
                                        H_First = item.CreateTime;
                                    }
                                    flag = true;
                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_H;
                                    }

                                }
                            }
                        }
                        else
                        {
                            // A valid reading back within the limit ends the run, so type 0 timing
                            // starts again from zero for the next run.
                            list.Clear();
                        }
                    }
                }
                // Status is raised only when some reading passed the delay, not when a reading
                // merely crossed the limit.
                if (flag)
                {
                    this.Status = 1;
                }
                // The layout matches the simple pass, with these differences: the label starts
                // with H and the setting number, and the delay is always formatted. The mode shows
                // Resources.l_442 for type 1 and l_441 otherwise, and the count is the number of
                // runs. Duration is LogInterval × (H_Time − 1) over all readings above the limit,
                // whether or not they alarmed.
                TempAlarmInfo[index_H - 1] = new string[]
                {
                    "H" + index.ToString()+":"+ Resources.l_224 +" "+AppServer.GetShowStringTemperature(alarm.H, TemperatureUnit),
                    TimeSpan.FromSeconds(alarm.H_DelayTime).ToString(),
                    alarm.H_AlarmType == 1 ? Resources.l_442 : Resources.l_441,
                    H_First.ToString(),
                    H_Time>0? TimeSpan.FromSeconds(LogInterval *(H_Time-1)).ToString() : TimeSpan.FromSeconds(0).ToString(),
                    H_Count.ToString(),
                    (flag ?1:0).ToString(),
                    flag? Resources.l_226 : Resources.l_227
                };
                
            }
            // The low limit repeats the same logic for readings below alarm.L, with its own run
            // list, counters and flag, and writes to the low slot.
            if (alarm.L_Enable && alarm.L > AppGlobal.InvalidateNumber)
            {
                // Each limit has its own run list and counters, so high and low runs are timed
                // independently over the same readings.
                List<TerminalData> list1 = new List<TerminalData>();
                int L_Time = 0;
                int L_Count = 0;
                bool flag1 = false;
                for (int i = 0; i < this.Datas.Count; i++)
                {
                    TerminalData item = this.Datas[i];
                    if (item.Temperature > AppGlobal.InvalidateNumber)
                    {
                        if (item.Temperature < alarm.L)
                        {
                            L_Time++;
                            if (list1.Count == 0)
                            {
                                L_Count++;
                            }
                            list1.Add(item);

                            // Type 0 again times only the current run of readings below the limit.
                            if (alarm.L_AlarmType == 0)//间断
                            {
                                if (list1.Count * LogInterval > alarm.L_DelayTime)
                                {
                                    if (L_First == 0)
                                    {
                                        L_First = item.CreateTime;
                                    }
                                    flag1 = true;

                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_L;
                                    }
                                }
                            }
                            else
                            {
                                // Other types add up every reading below the limit across all
                                // runs.
                                if (L_Time * LogInterval > alarm.L_DelayTime)
                                {
                                    if (L_First == 0)
                                    {
                                        L_First = item.CreateTime;
                                    }
                                    flag1 = true;
                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_L;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A valid reading at or above the low limit ends the current low run.
                            list1.Clear();
                        }
                    }
                }
                // As with the high limit, Status depends on readings that passed the delay.
                if (flag1)
                {
                    this.Status = 1;
                }
                // The low row uses the L prefix together with the low delay and the low type.
                TempAlarmInfo[index_L - 1] = new string[]
                {
                    "L" + index.ToString()+":"+ Resources.l_225 +" "+AppServer.GetShowStringTemperature(alarm.L, TemperatureUnit),
                    TimeSpan.FromSeconds(alarm.L_DelayTime).ToString(),
                    alarm.L_AlarmType == 1 ? Resources.l_442 : Resources.l_441,
                    L_First.ToString(),
                    L_Time>0? TimeSpan.FromSeconds(LogInterval *(L_Time-1)).ToString() :TimeSpan.FromSeconds(0).ToString(),
                    L_Count.ToString(),
                    (flag1?1:0).ToString(),
                    flag1? Resources.l_226 : Resources.l_227
                };
            }
        }
        /// <summary>
        /// 处理记录的数据的报警信息（持续报警）（湿度）
        /// </summary>
        private void HandleData_KeepAlarm_Humidity(AlarmSetting alarm, int index, int index_H, int index_L)
        {
            // Applies the same run and delay logic as the temperature method to Humidity, writing
            // rows to RhAlarmInfo with limits formatted by AppServer.GetShowStringHumidity.
            long H_First = 0;
            long L_First = 0;
            if (alarm.H_Enable && alarm.H > AppGlobal.InvalidateNumber)
            {
                List<TerminalData> list = new List<TerminalData>();
                int H_Time = 0;
                int H_Count = 0;
                bool flag = false;
                for (int i = 0; i < this.Datas.Count; i++)
                {
                    TerminalData item = this.Datas[i];
                    // A humidity value not above the invalid marker is skipped and leaves the
                    // current run unchanged.
                    if (item.Humidity > AppGlobal.InvalidateNumber)
                    {
                        if (item.Humidity > alarm.H)
                        {
                            H_Time++;
                            if (list.Count == 0)
                            {
                                H_Count++;
                            }
                            list.Add(item);

                            // Type 0 compares the length of the current run × LogInterval with
                            // H_DelayTime.
                            if (alarm.H_AlarmType == 0)//间断
                            {
                                if (list.Count * LogInterval > alarm.H_DelayTime)
                                {
                                    if (H_First == 0)
                                    {
                                        H_First = item.CreateTime;
                                    }
                                    flag = true;

                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_H;
                                    }
                                }
                            }
                            else
                            {
                                // Other types compare the total count of readings above the limit
                                // × LogInterval with the delay.
                                if (H_Time * LogInterval > alarm.H_DelayTime)
                                {
                                    if (H_First == 0)
                                    {
                                        H_First = item.CreateTime;
                                    }
                                    flag = true;
                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_H;
                                    }

                                }
                            }
                        }
                        else
                        {
                            // A valid humidity reading within the limit ends the run.
                            list.Clear();
                        }
                    }
                }
                if (flag)
                {
                    this.Status = 1;
                }
                // The high humidity row goes to the slot passed in, with the same eight fields as
                // the temperature rows.
                RhAlarmInfo[index_H - 1] = new string[]
                {
                    "H" + index.ToString()+":"+ Resources.l_224 +" "+ AppServer.GetShowStringHumidity(alarm.H),
                    TimeSpan.FromSeconds(alarm.H_DelayTime).ToString(),
                    alarm.H_AlarmType == 1 ? Resources.l_442 : Resources.l_441,
                    H_First.ToString(),
                    H_Time>0? TimeSpan.FromSeconds(LogInterval *(H_Time-1)).ToString() :TimeSpan.FromSeconds(0).ToString(),
                    H_Count.ToString(),
                    (flag?1:0).ToString(),
                    flag? Resources.l_226 : Resources.l_227
                };
            }
            // The low humidity limit repeats the logic for readings below alarm.L.
            if (alarm.L_Enable && alarm.L > AppGlobal.InvalidateNumber)
            {
                List<TerminalData> list1 = new List<TerminalData>();
                int L_Time = 0;
                int L_Count = 0;
                bool flag1 = false;
                for (int i = 0; i < this.Datas.Count; i++)
                {
                    TerminalData item = this.Datas[i];
                    if (item.Humidity > AppGlobal.InvalidateNumber)
                    {
                        if (item.Humidity < alarm.L)
                        {
                            L_Time++;
                            if (list1.Count == 0)
                            {
                                L_Count++;
                            }
                            list1.Add(item);

                            if (alarm.L_AlarmType == 0)//间断
                            {
                                // Run-based timing for the low humidity limit.
                                if (list1.Count * LogInterval > alarm.L_DelayTime)
                                {
                                    if (L_First == 0)
                                    {
                                        L_First = item.CreateTime;
                                    }
                                    flag1 = true;

                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_L;
                                    }
                                }
                            }
                            else
                            {
                                // Cumulative timing for the low humidity limit.
                                if (L_Time * LogInterval > alarm.L_DelayTime)
                                {
                                    if (L_First == 0)
                                    {
                                        L_First = item.CreateTime;
                                    }
                                    flag1 = true;
                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_L;
                                    }
                                }
                            }
                        }
                        else
                        {
                            list1.Clear();
                        }
                    }
                }
                if (flag1)
                {
                    this.Status = 1;
                }
                // The low humidity row goes to its own slot. Its duration counts all readings
                // below the limit, including those that never alarmed.
                RhAlarmInfo[index_L - 1] = new string[]
                {
                    "L" + index.ToString()+":"+Resources.l_225 +" "+AppServer.GetShowStringHumidity(alarm.L),
                    TimeSpan.FromSeconds(alarm.L_DelayTime).ToString(),
                    alarm.L_AlarmType == 1 ? Resources.l_442 : Resources.l_441,
                    L_First.ToString(),
                    L_Time>0? TimeSpan.FromSeconds(LogInterval *(L_Time-1)).ToString() :TimeSpan.FromSeconds(0).ToString(),
                    L_Count.ToString(),
                    (flag1?1:0).ToString(),
                    flag1? Resources.l_226 : Resources.l_227
                };
            }
        }
        /// <summary>
        /// 处理记录的数据的报警信息（持续报警）（第二路温度）
        /// </summary>
        private void HandleData_KeepAlarm_Temperature1(AlarmSetting alarm, int index, int index_H, int index_L)
        {
            // Applies the same run and delay logic to Temperature1, writing rows to Temp1AlarmInfo
            // in the same TemperatureUnit as the first channel.
            long H_First = 0;
            long L_First = 0;
            if (alarm.H_Enable && alarm.H > AppGlobal.InvalidateNumber)
            {
                List<TerminalData> list = new List<TerminalData>();
                int H_Time = 0;
                int H_Count = 0;
                bool flag = false;
                for (int i = 0; i < this.Datas.Count; i++)
                {
                    TerminalData item = this.Datas[i];
                    // Invalid second-channel readings are skipped without breaking a run.
                    if (item.Temperature1 > AppGlobal.InvalidateNumber)
                    {
                        if (item.Temperature1 > alarm.H)
                        {
                            H_Time++;
                            if (list.Count == 0)
                            {
                                H_Count++;
                            }
                            list.Add(item);

                            if (alarm.H_AlarmType == 0)//间断
                            {
                                // Run-based timing: the current run length × LogInterval must
                                // exceed H_DelayTime.
                                if (list.Count * LogInterval > alarm.H_DelayTime)
                                {
                                    if (H_First == 0)
                                    {
                                        H_First = item.CreateTime;
                                    }
                                    flag = true;
                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_H;
                                    }
                                }
                            }
                            else
                            {
                                // Cumulative timing over every second-channel reading above the
                                // limit.
                                if (H_Time * LogInterval > alarm.H_DelayTime)
                                {
                                    if (H_First == 0)
                                    {
                                        H_First = item.CreateTime;
                                    }
                                    flag = true;
                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_H;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A valid reading within the limit ends the run.
                            list.Clear();
                        }
                    }
                }
                if (flag)
                {
                    this.Status = 1;
                }
                // The high row for the second channel is written to its slot, labelled with the
                // setting number.
                Temp1AlarmInfo[index_H - 1] = new string[]
                {
                    "H" + index.ToString()+":"+ Resources.l_224 +" "+AppServer.GetShowStringTemperature(alarm.H, TemperatureUnit),
                    TimeSpan.FromSeconds(alarm.H_DelayTime).ToString(),
                    alarm.H_AlarmType == 1 ? Resources.l_442 : Resources.l_441,
                    H_First.ToString(),
                    H_Time>0? TimeSpan.FromSeconds(LogInterval *(H_Time-1)).ToString() :TimeSpan.FromSeconds(0).ToString(),
                    H_Count.ToString(),
                    (flag?1:0).ToString(),
                    flag? Resources.l_226 : Resources.l_227
                };
            }
            // The low limit for the second channel repeats the logic for readings below alarm.L.
            if (alarm.L_Enable && alarm.L > AppGlobal.InvalidateNumber)
            {
                List<TerminalData> list1 = new List<TerminalData>();
                int L_Time = 0;
                int L_Count = 0;
                bool flag1 = false;
                for (int i = 0; i < this.Datas.Count; i++)
                {
                    TerminalData item = this.Datas[i];
                    if (item.Temperature1 > AppGlobal.InvalidateNumber)
                    {
                        if (item.Temperature1 < alarm.L)
                        {
                            L_Time++;
                            if (list1.Count == 0)
                            {
                                L_Count++;
                            }
                            list1.Add(item);

                            if (alarm.L_AlarmType == 0)//间断
                            {
                                // Run-based timing for the low limit of the second channel.
                                if (list1.Count * LogInterval > alarm.L_DelayTime)
                                {
                                    if (L_First == 0)
                                    {
                                        L_First = item.CreateTime;
                                    }
                                    flag1 = true;
                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_L;
                                    }
                                }
                            }
                            else
                            {
                                // Cumulative timing for the low limit of the second channel.
                                if (L_Time * LogInterval > alarm.L_DelayTime)
                                {
                                    if (L_First == 0)
                                    {
                                        L_First = item.CreateTime;
                                    }
                                    flag1 = true;
                                    if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                                    {
                                        item.DataTypeID = DataType.MarkAlarm;
                                    }
                                    else
                                    {
                                        item.DataTypeID = DataType.Alarm_L;
                                    }
                                }
                            }
                        }
                        else
                        {
                            list1.Clear();
                        }
                    }
                }
                if (flag1)
                {
                    this.Status = 1;
                }
                // The low row for the second channel is written to its own slot.
                Temp1AlarmInfo[index_L - 1] = new string[]
                {
                    "L" + index.ToString()+":"+Resources.l_225 +" "+AppServer.GetShowStringTemperature(alarm.L, TemperatureUnit),
                    TimeSpan.FromSeconds(alarm.L_DelayTime).ToString(),
                    alarm.L_AlarmType == 1 ? Resources.l_442 : Resources.l_441,
                    L_First.ToString(),
                    L_Time>0? TimeSpan.FromSeconds(LogInterval *(L_Time-1)).ToString() : TimeSpan.FromSeconds(0).ToString(),
                    L_Count.ToString(),
                    (flag1?1:0).ToString(),
                    flag1? Resources.l_226 : Resources.l_227
                };
            }
        }

        /// <summary>
        /// 获取带标记的数据记录
        /// </summary>
        public List<TerminalData> GetMarkList()
        {
            // Collects, in data order, the readings whose type is Mark or MarkAlarm. Both alarm
            // passes turn marked readings into MarkAlarm rather than a plain alarm type, so marks
            // are still returned after alarm processing. Datas must not be null.
            List<TerminalData> list = new List<TerminalData>();
            foreach (TerminalData item in Datas)
            {
                if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                {
                    list.Add(item);
                }
            }
            return list;
        }
        #endregion

        #region 实用函数
        /// <summary>
        /// Mean kinetic temperature, with the activation energy over the gas constant fixed at
        /// 10000 K and 0 °C taken as 273.1 K. Each value becomes exp(−10000 / (t + 273.1)); the
        /// mean of these terms is taken, and the result is −10000 / ln(mean) − 273.1. The input
        /// must already exclude invalid readings.
        /// </summary>
        public static double CalcMKT(List<double> list)
        {
            // Null or empty input returns the invalid marker instead of dividing by a zero count.
            if (list == null || list.Count == 0)
            {
                return AppGlobal.InvalidateNumber;
            }
            double result = double.NaN;
            try
            {
                int n = list.Count;
                const double dH = 10000;
                double b = 0;

                for (int i = 0; i < n; i++)
                {
                    // Example: a single reading of 25 gives exp(−10000/298.1). The mean equals
                    // that term, its log is −10000/298.1, and the result is 298.1 − 273.1 = 25.0.
                    double temp = Math.Exp(-1 * dH / (list[i] + 273.1));
                    b += temp;
                }

                double dMKT = -1 * dH / (Math.Log(b / n)) - 273.1;

                result = Math.Round(dMKT, 2);

                // Truncates toward zero to one decimal place: 25.37 gives 25.3, and −5.37 gives
                // −5.3.
                result = Math.Truncate(dMKT * 10) / 10;//截取方式，保留一位
            }
            catch (Exception)
            {
            }
            // If the try block throws before result is assigned, result stays NaN. Any NaN is
            // returned as the invalid marker.
            if (double.IsNaN(result))
            {
                return AppGlobal.InvalidateNumber;
            }
            return result;
        }
        /// <summary>
        /// A variant for readings in hundredths of a degree: (item + 27310) / 100 equals item / 100
        /// + 273.1 kelvin, and the final value is multiplied back by 100 and rounded to one
        /// decimal. Example: 2500 maps to 298.1 K and comes back as 2500. Unlike CalcMKT, it
        /// filters out invalid readings itself.
        /// </summary>
        public static double CalcMKT_TS(List<double> list)
        {
            double H = 10000;
            double E = 0;
            double count = 0;
            double MKT = 0;
            try
            {
                foreach (var item in list.Where(a => a > AppGlobal.InvalidateNumber).ToList())
                {
                    E += Math.Exp(-1 * H / (1.0 * (item + 27310) / 100));
                    count = count + 1;
                }
                // With no valid readings it returns the invalid marker. An exception inside the
                // try instead returns the starting value 0.
                if (count == 0)
                {
                    return AppGlobal.InvalidateNumber;
                }
                double z = Math.Log(E / count);
                MKT = (H / -z - 273.1) * 100.0;
                MKT = Math.Round(MKT, 1);
            }
            catch
            {

            }
            return MKT;
        }
        /// <summary>
        /// Maximum with fixed priorities. Any −1002 in the input is returned at once. Otherwise the
        /// result is the largest value above the invalid marker; if there is none, −1001 is
        /// returned when present, else the marker. Example: [20.5, −1002, 30] gives −1002, and [18,
        /// 22] with both above the marker gives 22.
        /// </summary>
        public static double CalcMax(double[] numbers)
        {
            if (numbers.Length == 0)
            {
                return AppGlobal.InvalidateNumber;
            }
            if (numbers.Where(a => a == -1002).Count() > 0)
            {
                return -1002;
            }
            else
            {
                var list = numbers.Where(a => a > AppGlobal.InvalidateNumber).ToList();
                if (list.Count > 0)
                {
                    return list.OrderByDescending(a => a).First();
                }
                else
                {
                    if (numbers.Where(a => a == -1001).Count() > 0)
                    {
                        return -1001;
                    }
                    else
                    {
                        return AppGlobal.InvalidateNumber;
                    }
                }
            }
        }

        /// <summary>
        /// The mirror of CalcMax with the two values swapped: −1001 in the input wins outright, and
        /// −1002 is returned only when no valid value remains.
        /// </summary>
        public static double CalcMin(double[] numbers)
        {
            if (numbers.Length == 0)
            {
                return AppGlobal.InvalidateNumber;
            }
            if (numbers.Where(a => a == -1001).Count() > 0)
            {
                return -1001;
            }
            else
            {
                var list = numbers.Where(a => a > AppGlobal.InvalidateNumber).ToList();
                if (list.Count > 0)
                {
                    return list.OrderBy(a => a).First();
                }
                else
                {
                    if (numbers.Where(a => a == -1002).Count() > 0)
                    {
                        return -1002;
                    }
                    else
                    {
                        return AppGlobal.InvalidateNumber;
                    }
                }
            }
        }
        /// <summary>
        /// Averages the values above the invalid marker. It returns the marker for empty input or
        /// when no value qualifies; −1001 and −1002 get no special handling here.
        /// </summary>
        public static double CalcAverage(double[] numbers)
        {
            if (numbers.Length == 0)
            {
                return AppGlobal.InvalidateNumber;
            }
            var list = numbers.Where(a => a > AppGlobal.InvalidateNumber).ToList();
            if (list.Count > 0)
            {
                // Adds the values as decimal, then truncates the mean toward zero to one decimal
                // place. Example: 20.0, 21.0 and 21.5 sum to 62.5, the mean is 20.833…, and the
                // result is 20.8.
                decimal sum = 0;
                foreach (var number in list)
                {
                    decimal number_d = (decimal)number;
                    sum += number_d;
                }
                return Math.Truncate(Convert.ToDouble(sum / list.Count) * 10) / 10;
            }
            else
            {
                return AppGlobal.InvalidateNumber;
            }
        }

        /// <summary>
        /// Looks up the name through Device.GetDeviceTypeName using this report's DType.
        /// </summary>
        public string GetDeviceTypeName()
        {
            return Device.GetDeviceTypeName(this.DType);
        }

        #endregion

        #region 深度拷贝
        /// <summary>
        /// MemberwiseClone copies field values only. The clone therefore shares the same Datas,
        /// alarm lists, endorsement and log lists and info arrays with the original, and changes to
        /// their contents show in both.
        /// </summary>
        public object Clone()
        {
           return this.MemberwiseClone();
        }
        #endregion
    }
}
