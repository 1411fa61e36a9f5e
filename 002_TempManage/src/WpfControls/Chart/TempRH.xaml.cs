/*
 * Builds an OxyPlot chart of a logger report and publishes it through the Model property, with the
 * control set as its own DataContext. CreateChart draws temperature on a left axis and humidity on
 * a right axis against time. CreateChart1 draws only the Temperature1 channel, with the thresholds
 * from TemperatureAlarmList1. Both follow the same path: check the inputs, store them in the
 * public fields, filter the readings and switch between the no-data label and the plot view. They
 * then add string-keyed axes, fill the series, draw dashed alarm thresholds and up to six vertical
 * key-mark lines, and widen the temperature axis to cover the report extremes and enabled alarm
 * limits. Model is assigned only at the end or in the empty-data branch, so an exception partway
 * leaves the previous Model in place while the catch shows the no-data label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TempManage.Model;
using TempManage.Utils;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using TempManage.Properties;

namespace TempManage.WpfControls.Chart
{
    /// <summary>
    /// TempRH.xaml 的交互逻辑
    /// </summary>
    public partial class TempRH : UserControl
    {
        /// <summary>
        /// Overwritten by every CreateChart or CreateChart1 call that passes the null checks. It is
        /// used only for the instance method GetDateTime that formats the subtitle; the unit,
        /// conversion and language helpers are called statically on the AppServer type.
        /// </summary>
        public AppServer _AppServer;
        /// <summary>
        /// The report most recently charted. It is assigned before any chart building, so it keeps
        /// the new report even if building later throws.
        /// </summary>
        public Report _Report;

        /// <summary>
        /// Replaced with a new PlotModel on each successful build rather than edited in place. In
        /// the empty-data branch it receives a model with a title and legend but no axes or series.
        /// </summary>
        public PlotModel Model { get; private set; }

        public TempRH()
        {
            InitializeComponent();
            // Makes bindings in this control's markup resolve against the control itself, which is
            // how they can reach Model.
            this.DataContext = this;
        }

        /// <summary>
        /// Builds the two-channel temperature and humidity chart. If either argument is null it
        /// returns at once and touches neither the fields, the visibility of the label and plot,
        /// nor Model, so the previous chart stays on screen. Any exception, including a null Datas
        /// collection, is logged and turns the view into the no-data label.
        /// </summary>
        public void CreateChart(AppServer appServer, Report report)
        {
            try
            {
                if (appServer == null) { return; }
                if (report == null) { return; }
                _AppServer = appServer;
                _Report = report;
                var _PlotModel = new PlotModel() { };
                // The title joins device and serial with a hyphen, for example device "A1" and
                // serial "7" give "A1-7".
                _PlotModel.Title = _Report.DeviceID + "-" + _Report.SerialID;
                // The subtitle is the formatted begin and end time of the report, separated by " -
                // ".
                _PlotModel.Subtitle = _AppServer.GetDateTime(_Report.BeginTime) + " - " + _AppServer.GetDateTime(_Report.EndTime);

                // Puts the legend outside the plot area at the top right, laid out horizontally,
                // so the series titles do not sit over the curves.
                _PlotModel.Legends.Add(new OxyPlot.Legends.Legend() { LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside, LegendPosition = OxyPlot.Legends.LegendPosition.TopRight, LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal });
                // Keeps only readings whose Temperature is above the InvalidateNumber sentinel. A
                // reading with valid humidity but an invalid temperature is dropped here, so its
                // humidity is never plotted either.
                List<TerminalData> terminalDataList = _Report.Datas.Where(a => a.Temperature > AppGlobal.InvalidateNumber).ToList();
                // With no valid temperature readings, an axis-less model is still published, and
                // the label replaces the plot view.
                if (terminalDataList.Count == 0)
                {
                    _PlotModel.Series.Clear();
                    noDataLabel.Visibility = Visibility.Visible;
                    plotView.Visibility = Visibility.Collapsed;
                    this.Model = _PlotModel;
                    return;
                }
                else
                {
                    noDataLabel.Visibility = Visibility.Collapsed;
                    plotView.Visibility = Visibility.Visible;
                }
                #region X轴
                DateTimeAxis xAxis = new DateTimeAxis();
                // The embedded newline puts the date and the time on two lines under each tick,
                // which keeps the labels narrow.
                xAxis.StringFormat = "yyyy/MM/dd \n  HH:mm:ss";
                xAxis.MajorGridlineStyle = LineStyle.Dash;
                xAxis.IsPanEnabled = true;
                xAxis.IsZoomEnabled = true;
                #endregion

                #region Y轴
                LinearAxis yAxis = new LinearAxis();
                // The key "Temp" is how the temperature series and the temperature threshold
                // annotations attach to this axis through YAxisKey. The strings must match
                // exactly.
                yAxis.Key = "Temp";
                // The axis title carries the report's unit, so the plotted values and the
                // thresholds below are both passed through the same GetTemperature conversion to
                // stay consistent with it.
                yAxis.Title = TempManage.Properties.Resources.l_075 + "(" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit) + ")";
                yAxis.Position = AxisPosition.Left;
                yAxis.AxisTitleDistance = 2;
                yAxis.MajorGridlineStyle = LineStyle.Dash;
                yAxis.IsPanEnabled = true;
                yAxis.IsZoomEnabled = true;

                LinearAxis yAxis2 = new LinearAxis();
                // The humidity axis is keyed "RH" and placed on the right, so both curves share
                // the time axis but keep separate vertical scales.
                yAxis2.Key = "RH";
                yAxis2.Title = TempManage.Properties.Resources.l_076 + "(%)";
                yAxis2.Position = AxisPosition.Right;
                yAxis2.MajorGridlineStyle = LineStyle.Dash;
                yAxis2.IsPanEnabled = true;
                yAxis2.IsZoomEnabled = true;

                LinearAxis yAxis3 = new LinearAxis();
                // A hidden axis keyed "Mark" gives the vertical key-mark annotations and the mark
                // legend series their own vertical scale, kept apart from temperature and
                // humidity.
                yAxis3.Key = "Mark";
                yAxis3.IsAxisVisible = false;

                // The time axis is added first, followed by the three keyed vertical axes. Series
                // and annotations find their vertical axis by key rather than by position.
                _PlotModel.Axes.Add(xAxis);
                _PlotModel.Axes.Add(yAxis);
                _PlotModel.Axes.Add(yAxis2);
                _PlotModel.Axes.Add(yAxis3);
                #endregion


                #region 数据
                LineSeries tempLine = new LineSeries();
                tempLine.YAxisKey = "Temp";
                tempLine.Title = TempManage.Properties.Resources.l_075;
                // In the LineSeries tracker format, {2} is the X (time) value, {0} the series
                // title and {4} the Y value shown with at most one decimal. The unit text is
                // appended after it.
                tempLine.TrackerFormatString = "{2}\n{0}: {4:0.#}" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit);
                tempLine.Color = OxyColor.FromRgb(0, 0, 0);
                _PlotModel.Series.Add(tempLine);

                LineSeries humidityLine = new LineSeries();
                humidityLine.Title = TempManage.Properties.Resources.l_076;
                humidityLine.YAxisKey = "RH";
                humidityLine.TrackerFormatString = "{2}\n{0}: {4:0.#}%";
                humidityLine.Color = OxyColor.FromRgb(0, 0, 255);
                _PlotModel.Series.Add(humidityLine);

                // This series gets no points. It only adds a green legend entry matching the
                // colour of the vertical mark lines drawn later.
                LineSeries markLine = new LineSeries();
                markLine.Title = TempManage.Properties.Resources.l_219;
                markLine.YAxisKey = "Mark";
                markLine.Color = OxyColor.FromRgb(0, 128, 0);
                _PlotModel.Series.Add(markLine);

                List<DateTime> markDates = new List<DateTime>();
                // Always true at this point, because an empty list returned earlier.
                if (terminalDataList.Count > 0)
                {
                    List<DataPoint> tempPoints = new List<DataPoint>();
                    List<DataPoint> humidityPoints = new List<DataPoint>();
                    for (int i = 0; i < terminalDataList.Count; i++)
                    {
                        TerminalData data = terminalDataList[i];
                        // The temperature test is always true after the filter. Humidity equal to
                        // or below the sentinel becomes NaN, and OxyPlot breaks the line at NaN
                        // points instead of drawing a drop to the sentinel value.
                        tempPoints.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature) : double.NaN));
                        humidityPoints.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity > AppGlobal.InvalidateNumber ? data.Humidity : double.NaN));
                        // Readings of type Mark or MarkAlarm are collected in list order. Their
                        // times become the vertical mark lines, and only the first six are drawn.
                        if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                        {
                            markDates.Add(DateTimeUtil.GetDateTime(data.CreateTime));
                        }
                    }
                    // Both series read their points from the lists built above. Each list has one
                    // point per filtered reading, in the same order.
                    tempLine.ItemsSource = tempPoints;
                    humidityLine.ItemsSource = humidityPoints;
                }
                #endregion

                #region 温度报警界线
                // For every alarm entry, draws a dashed horizontal line for each enabled limit
                // that is above the sentinel. Two entries with the same limit produce two
                // overlapping lines.
                if (_Report.TemperatureAlarmList != null && _Report.TemperatureAlarmList.Count() > 0)
                {
                    foreach (var item in _Report.TemperatureAlarmList)
                    {
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                        {
                            //低温报警
                            LineAnnotation LineAnnotation1 = new LineAnnotation();
                            // The label uses GetShowStringTemperature for the text and
                            // GetTemperature for the position, so the line sits at the same
                            // converted value as the plotted points.
                            LineAnnotation1.Text = TempManage.Properties.Resources.l_062 + " : " + AppServer.GetShowStringTemperature(item.L, _Report.TemperatureUnit);
                            LineAnnotation1.YAxisKey = "Temp";
                            LineAnnotation1.Y = AppServer.GetTemperature(item.L);
                            LineAnnotation1.Type = LineAnnotationType.Horizontal;
                            LineAnnotation1.Color = OxyColor.FromRgb(0, 0, 0);
                            LineAnnotation1.LineStyle = LineStyle.Dash;
                            // TextMargin moves the label along the line by this many units, from
                            // the end of the line.
                            LineAnnotation1.TextMargin = 860;
                            _PlotModel.Annotations.Add(LineAnnotation1);

                            // This override is applied after the annotation has been added. It
                            // still takes effect because the collection holds the same object and
                            // nothing has been rendered yet. English layouts get 760 instead of
                            // 860.
                            if (AppServer.AppLanguage == "en-US")
                            {
                                LineAnnotation1.TextMargin = 760;
                            }
                        }
                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                        {
                            //高温报警
                            LineAnnotation LineAnnotation2 = new LineAnnotation();
                            // The high-temperature threshold mirrors the low one: same axis,
                            // colour, dash style and margins, with its own label text.
                            LineAnnotation2.Text = TempManage.Properties.Resources.l_063 + " : " + AppServer.GetShowStringTemperature(item.H, _Report.TemperatureUnit);
                            LineAnnotation2.YAxisKey = "Temp";
                            LineAnnotation2.Y = AppServer.GetTemperature(item.H);
                            LineAnnotation2.Type = LineAnnotationType.Horizontal;
                            LineAnnotation2.Color = OxyColor.FromRgb(0, 0, 0);
                            LineAnnotation2.LineStyle = LineStyle.Dash;
                            LineAnnotation2.TextMargin = 860;
                            _PlotModel.Annotations.Add(LineAnnotation2);

                            if (AppServer.AppLanguage == "en-US")
                            {
                                LineAnnotation2.TextMargin = 760;
                            }
                        }
                    }
                }
                #endregion

                #region 湿度报警界线
                // Humidity thresholds are drawn in the same blue as the humidity series on the
                // "RH" axis.
                if (_Report.HumidityAlarmList != null && _Report.HumidityAlarmList.Count() > 0)
                {
                    foreach (var item in _Report.HumidityAlarmList)
                    {
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                        {
                            //低湿报警
                            LineAnnotation LineAnnotation1 = new LineAnnotation();
                            // Humidity limits are used as they are stored, with no unit
                            // conversion, and item.L.ToString() follows the current culture's
                            // number format.
                            LineAnnotation1.Text = TempManage.Properties.Resources.l_064 + " : " + item.L.ToString() + "%";
                            LineAnnotation1.YAxisKey = "RH";
                            LineAnnotation1.Y = item.L;
                            LineAnnotation1.Type = LineAnnotationType.Horizontal;
                            LineAnnotation1.Color = OxyColor.FromRgb(0, 0, 255);
                            LineAnnotation1.LineStyle = LineStyle.Dash;
                            // The label is aligned to the bottom of the line, which keeps humidity
                            // labels from sitting on the same spot as the temperature labels that
                            // use the large TextMargin.
                            LineAnnotation1.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                            _PlotModel.Annotations.Add(LineAnnotation1);
                        }
                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                        {
                            //高湿报警
                            LineAnnotation LineAnnotation2 = new LineAnnotation();
                            LineAnnotation2.Text = TempManage.Properties.Resources.l_065 + " : " + item.H.ToString() + "%";
                            LineAnnotation2.YAxisKey = "RH";
                            LineAnnotation2.Y = item.H;
                            LineAnnotation2.Type = LineAnnotationType.Horizontal;
                            LineAnnotation2.Color = OxyColor.FromRgb(0, 0, 255);
                            LineAnnotation2.LineStyle = LineStyle.Dash;
                            LineAnnotation2.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                            _PlotModel.Annotations.Add(LineAnnotation2);
                        }
                    }
                }
                #endregion

                #region 按键标记
                // Draws solid green vertical lines, 3 units thick, at up to six mark times,
                // labelled 1 to 6 by their position in markDates. A seventh or later mark is
                // ignored. With three marks, for example, only the first three blocks run.
                if (markDates.Count > 0)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[0]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 1.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 1)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[1]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 2.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 2)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[2]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 3.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 3)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[3]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 4.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 4)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[4]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 5.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 5)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[5]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 6.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                #endregion

                #region 修改温度坐标轴最大值最小值 取报警数字和计算值中得最大最小值
                // The temperature range starts from the report's T_Min and T_Max and is widened by
                // any enabled alarm limit that lies outside it. For example, T_Min 2, T_Max 8 and
                // limits 0 and 10 give minT 0 and maxT 10, a spread of 10, and an axis from -1 to
                // 11.
                double maxT, minT;
                minT = _Report.T_Min;
                maxT = _Report.T_Max;
                if (_Report.TemperatureAlarmList != null)
                {
                    foreach (var item in _Report.TemperatureAlarmList)
                    {
                        // A limit replaces minT only if it is above the sentinel and below the
                        // current minimum. So if T_Min is itself the sentinel, no limit can lower
                        // it and it remains the sentinel.
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber && item.L < minT)
                        {
                            minT = item.L;
                        }
                        // If T_Max is the sentinel, any enabled high limit above the sentinel
                        // becomes maxT, because it is larger than the sentinel.
                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber && item.H > maxT)
                        {
                            maxT = item.H;
                        }
                    }
                }
                // A sentinel left at either end becomes NaN, which skips the manual range below
                // and leaves the axis to autoscale from the data.
                if (minT == AppGlobal.InvalidateNumber) { minT = double.NaN; }
                if (maxT == AppGlobal.InvalidateNumber) { maxT = double.NaN; }
                if (!double.IsNaN(maxT) && !double.IsNaN(minT))
                {
                    var diffT = Math.Abs(maxT - minT);
                    // A zero spread, as when minimum and maximum are equal, would give a
                    // zero-height axis, so in that case the axis is left to autoscale.
                    if (diffT > 0)
                    {
                        // Pads each end by 10 percent of the spread. Minimum and maximum are only
                        // set together, so one end is never fixed while the other autoscales.
                        yAxis.Minimum = (float)minT - (float)(diffT * 0.1);
                        yAxis.Maximum = (float)maxT + (float)(diffT * 0.1);
                    }
                }
                //修改湿度最小值最大值(由0到100)
                yAxis2.Minimum = 0;
                // These limits are set on every successful build, whatever the data holds. Panning
                // and zooming are still enabled on this axis.
                yAxis2.Maximum = 100;
                #endregion

                // The finished model is published only after every step has succeeded.
                this.Model = _PlotModel;
            }
            catch (Exception ex)
            {
                // The stack trace comes before the message in the log line. Model is not reset
                // here, so it keeps whatever it held before this call while the plot view is
                // hidden.
                LogHelper.WriteLog(LogFile.Error, "TempRH CreateChart => " + ex.StackTrace + ex.Message);
                noDataLabel.Visibility = Visibility.Visible;
                plotView.Visibility = Visibility.Collapsed;
                return;
            }

        }

        /// <summary>
        /// Builds a temperature-only chart from the Temperature1 field of each reading, with no
        /// humidity axis, series or thresholds. Thresholds come from TemperatureAlarmList1. The
        /// null handling, empty-data branch, key marks and error handling match CreateChart.
        /// </summary>
        public void CreateChart1(AppServer appServer, Report report)
        {
            try
            {
                if (appServer == null) { return; }
                if (report == null) { return; }
                _AppServer = appServer;
                _Report = report;
                var _PlotModel = new PlotModel() { };
                _PlotModel.Title = _Report.DeviceID + "-" + _Report.SerialID;
                _PlotModel.Subtitle = _AppServer.GetDateTime(_Report.BeginTime) + " - " + _AppServer.GetDateTime(_Report.EndTime);

                _PlotModel.Legends.Add(new OxyPlot.Legends.Legend() { LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside, LegendPosition = OxyPlot.Legends.LegendPosition.TopRight, LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal });
                // The filter uses Temperature1, so a reading with only a valid Temperature is
                // dropped here, and the reverse case is dropped in CreateChart.
                List<TerminalData> terminalDataList = _Report.Datas.Where(a => a.Temperature1 > AppGlobal.InvalidateNumber).ToList();
                // If nothing is left after the filter, a model without axes or series is published
                // and only the no-data label shows.
                if (terminalDataList.Count == 0)
                {
                    _PlotModel.Series.Clear();
                    noDataLabel.Visibility = Visibility.Visible;
                    plotView.Visibility = Visibility.Collapsed;
                    this.Model = _PlotModel;
                    return;
                }
                else
                {
                    noDataLabel.Visibility = Visibility.Collapsed;
                    plotView.Visibility = Visibility.Visible;
                }
                #region X轴
                DateTimeAxis xAxis = new DateTimeAxis();
                xAxis.StringFormat = "yyyy/MM/dd \n  HH:mm:ss";
                xAxis.MajorGridlineStyle = LineStyle.Dash;
                xAxis.IsPanEnabled = true;
                xAxis.IsZoomEnabled = true;
                #endregion

                #region Y轴
                LinearAxis yAxis = new LinearAxis();
                yAxis.Key = "Temp";
                yAxis.Title = TempManage.Properties.Resources.l_075 + "(" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit) + ")";
                yAxis.Position = AxisPosition.Left;
                yAxis.AxisTitleDistance = 2;
                yAxis.MajorGridlineStyle = LineStyle.Dash;
                yAxis.IsPanEnabled = true;
                yAxis.IsZoomEnabled = true;

                // Without an "RH" axis, this chart has only the time axis, the temperature axis
                // and the hidden mark axis.
                LinearAxis yAxis3 = new LinearAxis();
                yAxis3.Key = "Mark";
                yAxis3.IsAxisVisible = false;

                _PlotModel.Axes.Add(xAxis);
                _PlotModel.Axes.Add(yAxis);
                _PlotModel.Axes.Add(yAxis3);
                #endregion


                #region 数据
                LineSeries tempLine = new LineSeries();
                tempLine.YAxisKey = "Temp";
                tempLine.Title = TempManage.Properties.Resources.l_075;
                // Uses the same tracker layout as CreateChart: time, then series title and value
                // with one decimal, followed by the unit of the report.
                tempLine.TrackerFormatString = "{2}\n{0}: {4:0.#}" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit);
                tempLine.Color = OxyColor.FromRgb(0, 0, 0);
                _PlotModel.Series.Add(tempLine);

                // As in CreateChart, this series has no points and only adds the green legend
                // entry for the marks.
                LineSeries markLine = new LineSeries();
                markLine.Title = TempManage.Properties.Resources.l_219;
                markLine.YAxisKey = "Mark";
                markLine.Color = OxyColor.FromRgb(0, 128, 0);
                _PlotModel.Series.Add(markLine);

                List<DateTime> markDates = new List<DateTime>();
                if (terminalDataList.Count > 0)
                {
                    List<DataPoint> tempPoints = new List<DataPoint>();
                    for (int i = 0; i < terminalDataList.Count; i++)
                    {
                        TerminalData data = terminalDataList[i];
                        // The condition is always true after the Temperature1 filter. Each value
                        // goes through GetTemperature, so the points are in the same unit as the
                        // threshold lines.
                        tempPoints.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature1 > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature1) : double.NaN));
                        // Mark and MarkAlarm readings are collected from the Temperature1-filtered
                        // list, so a mark on a reading without a valid Temperature1 is not drawn.
                        if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                        {
                            markDates.Add(DateTimeUtil.GetDateTime(data.CreateTime));
                        }
                    }
                    tempLine.ItemsSource = tempPoints;
                }
                #endregion

                #region 温度报警界线
                // Only TemperatureAlarmList1 is read here. The thresholds in TemperatureAlarmList
                // do not appear on this chart.
                if (_Report.TemperatureAlarmList1 != null && _Report.TemperatureAlarmList1.Count() > 0)
                {
                    foreach (var item in _Report.TemperatureAlarmList1)
                    {
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                        {
                            //低温报警
                            LineAnnotation LineAnnotation1 = new LineAnnotation();
                            // The label text and the line position use the same conversion helpers
                            // as in CreateChart, so the dashed line matches the plotted
                            // Temperature1 values.
                            LineAnnotation1.Text = TempManage.Properties.Resources.l_062 + " : " + AppServer.GetShowStringTemperature(item.L, _Report.TemperatureUnit);
                            LineAnnotation1.YAxisKey = "Temp";
                            LineAnnotation1.Y = AppServer.GetTemperature(item.L);
                            LineAnnotation1.Type = LineAnnotationType.Horizontal;
                            LineAnnotation1.Color = OxyColor.FromRgb(0, 0, 0);
                            LineAnnotation1.LineStyle = LineStyle.Dash;
                            LineAnnotation1.TextMargin = 860;
                            _PlotModel.Annotations.Add(LineAnnotation1);

                            // As in CreateChart, English layouts shorten the label margin from 860
                            // to 760, after the annotation has been added.
                            if (AppServer.AppLanguage == "en-US")
                            {
                                LineAnnotation1.TextMargin = 760;
                            }
                        }
                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                        {
                            //高温报警
                            LineAnnotation LineAnnotation2 = new LineAnnotation();
                            LineAnnotation2.Text = TempManage.Properties.Resources.l_063 + " : " + AppServer.GetShowStringTemperature(item.H, _Report.TemperatureUnit);
                            LineAnnotation2.YAxisKey = "Temp";
                            LineAnnotation2.Y = AppServer.GetTemperature(item.H);
                            LineAnnotation2.Type = LineAnnotationType.Horizontal;
                            LineAnnotation2.Color = OxyColor.FromRgb(0, 0, 0);
                            LineAnnotation2.LineStyle = LineStyle.Dash;
                            LineAnnotation2.TextMargin = 860;
                            _PlotModel.Annotations.Add(LineAnnotation2);

                            if (AppServer.AppLanguage == "en-US")
                            {
                                LineAnnotation2.TextMargin = 760;
                            }
                        }
                    }
                }
                #endregion

                #region 按键标记
                if (markDates.Count > 0)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[0]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 1.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 1)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[1]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 2.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 2)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[2]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 3.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 3)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[3]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 4.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 4)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[4]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 5.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                if (markDates.Count > 5)
                {
                    LineAnnotation markLine1 = new LineAnnotation();
                    markLine1.X = DateTimeAxis.ToDouble(markDates[5]);
                    markLine1.YAxisKey = "Mark";
                    markLine1.Text = 6.ToString();
                    markLine1.Type = LineAnnotationType.Vertical;
                    markLine1.Color = OxyColor.FromRgb(0, 128, 0);
                    markLine1.TextOrientation = AnnotationTextOrientation.Horizontal;
                    markLine1.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
                    markLine1.StrokeThickness = 3;
                    markLine1.LineStyle = LineStyle.Solid;
                    _PlotModel.Annotations.Add(markLine1);
                }
                #endregion

                #region 修改温度坐标轴最大值最小值 取报警数字和计算值中得最大最小值
                double maxT, minT;
                // The range still starts from the report-level T_Min and T_Max and is widened only
                // by the limits in TemperatureAlarmList1.
                minT = _Report.T_Min;
                maxT = _Report.T_Max;
                if (_Report.TemperatureAlarmList1 != null)
                {
                    foreach (var item in _Report.TemperatureAlarmList1)
                    {
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber && item.L < minT)
                        {
                            minT = item.L;
                        }
                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber && item.H > maxT)
                        {
                            maxT = item.H;
                        }
                    }
                }
                // Either end still at the sentinel becomes NaN, and the axis then autoscales.
                if (minT == AppGlobal.InvalidateNumber) { minT = double.NaN; }
                if (maxT == AppGlobal.InvalidateNumber) { maxT = double.NaN; }
                if (!double.IsNaN(maxT) && !double.IsNaN(minT))
                {
                    // As in CreateChart, a zero spread leaves the axis on autoscale, and a
                    // positive spread adds 10 percent padding at each end.
                    var diffT = Math.Abs(maxT - minT);
                    if (diffT > 0)
                    {
                        yAxis.Minimum = (float)minT - (float)(diffT * 0.1);
                        yAxis.Maximum = (float)maxT + (float)(diffT * 0.1);
                    }
                }
                #endregion
                // There is no humidity axis here, so only the temperature range may have been
                // fixed before the model is published.
                this.Model = _PlotModel;
            }
            catch (Exception ex)
            {
                // The "CreateChart1" prefix in the log line tells the two builders apart. As
                // before, Model keeps its previous value.
                LogHelper.WriteLog(LogFile.Error, "TempRH CreateChart1 => " + ex.StackTrace + ex.Message);
                noDataLabel.Visibility = Visibility.Visible;
                plotView.Visibility = Visibility.Collapsed;
                return;
            }

        }

    }
}
