/*
 * Builds an OxyPlot line chart that overlays up to five device reports on one shared time axis,
 * plotting humidity, the second temperature channel or the main temperature depending on the
 * chosen display mode. CreateChart is the only entry point: it checks its input, stores the
 * server, reports and mode in fields, then builds the axes, the fixed set of coloured series and
 * their points. It publishes the finished model through the Model property last, so callers only
 * see a fully built plot. Any exception is logged and leaves the previously published Model in
 * place.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage.WpfControls.Chart
{
    /// <summary>
    /// MultTempRH.xaml 的交互逻辑
    /// </summary>
    public partial class MultTempRH : UserControl
    {
        /// <summary>
        /// Display mode copied from CreateChart: 1 plots humidity in percent, 2 plots Temperature1,
        /// and any other value plots Temperature. It also selects the axis title and the tracker
        /// suffix.
        /// </summary>
        public int ShowUnit = 0;

        /// <summary>
        /// Server kept from the last successful call; it supplies the subtitle date formatting and
        /// the temperature helpers.
        /// </summary>
        private AppServer _AppServer
        {
            get; set;
        }

        /// <summary>
        /// Reports from the last call that passed the null and empty checks; list order decides
        /// which report fills which series.
        /// </summary>
        private List<Report> _Reports
        {
            get; set;
        }

        /// <summary>
        /// Chart shown by the control, replaced as a whole on each successful CreateChart; the
        /// setter is private so only that method publishes a model.
        /// </summary>
        public PlotModel Model
        {
            get; private set;
        }

        public MultTempRH()
        {
            InitializeComponent();
            // Setting the control as its own data context lets bindings in its markup resolve
            // against its properties, such as Model.
            this.DataContext = this;
        }

        /// <summary>
        /// Callers must pass a non-null server and at least one report, or nothing changes. Only
        /// the first five reports are plotted, and the axis title is taken from the first report
        /// alone.
        /// </summary>
        public void CreateChart(AppServer appServer, List<Report> reports, int showUnit)
        {
            try
            {
                if (appServer == null)
                {
                    return;
                }

                // This return happens before ShowUnit and the fields are assigned, so an empty
                // call keeps the previous mode, data and chart.
                if (reports == null || reports.Count == 0)
                {
                    return;
                }

                this.ShowUnit = showUnit;
                this._AppServer = appServer;
                this._Reports = reports;

                // Zero means "not yet set", so the first report seeds both bounds. Example:
                // reports spanning 100–200 and 50–150 give beginTime 50 and endTime 200.
                long beginTime = 0;
                long endTime = 0;
                foreach (var item in this._Reports)
                {
                    if (beginTime == 0 || item.BeginTime < beginTime)
                    {
                        beginTime = item.BeginTime;
                    }

                    if (endTime == 0 || item.EndTime > endTime)
                    {
                        endTime = item.EndTime;
                    }
                }

                // The subtitle shows the overall span of all reports, not just the plotted ones,
                // formatted by the server's GetDateTime.
                PlotModel plot = new PlotModel() { Title = "", Subtitle = _AppServer.GetDateTime(beginTime) + " - " + _AppServer.GetDateTime(endTime) };
                // The legend is placed outside the plot area at the top right and laid out
                // horizontally, so series titles do not cover the data.
                plot.Legends.Add(new OxyPlot.Legends.Legend() { LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside, LegendPosition = OxyPlot.Legends.LegendPosition.TopRight, LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal });

                // The format string puts the date and the time on separate lines of each axis
                // label. Panning and zooming are enabled on both axes.
                var dateax = new DateTimeAxis
                {
                    StringFormat = "yyyy/MM/dd \n  HH:mm:ss",
                    MajorGridlineStyle = LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true //动态显示坐标轴 
                };
                // This is the only vertical axis, so every series draws against it; its title is
                // filled in below.
                var tempax = new LinearAxis
                {
                    Key = "Temp",
                    AxisTitleDistance = 2,
                    MajorGridlineStyle = LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true   //动态显示坐标轴
                };

                // For this device type the title carries a bracketed prefix, and mode 2 swaps the
                // prefix for another resource. Every other type gets no prefix and has no separate
                // mode-2 title, so it falls back to the temperature title.
                if (reports[0].DType == DeviceType.VELTEVEX801_L40)
                {
                    tempax.Title = "[" + TempManage.Properties.Resources.l_472 + "]" + TempManage.Properties.Resources.l_075 + "(" + AppServer.GetTemperatureUnit(reports[0].TemperatureUnit) + ")";
                    if (ShowUnit == 1)
                    {
                        tempax.Title = "[" + TempManage.Properties.Resources.l_472 + "]" + TempManage.Properties.Resources.l_076 + "(%)";
                    }
                    else if (showUnit == 2)
                    {
                        tempax.Title = "[" + TempManage.Properties.Resources.l_473 + "]" + TempManage.Properties.Resources.l_075 + "(" + AppServer.GetTemperatureUnit(reports[0].TemperatureUnit) + ")";
                    }
                }
                else
                {
                    // The temperature unit in the title comes only from reports[0], even if later
                    // reports use another unit.
                    tempax.Title = "" + TempManage.Properties.Resources.l_075 + "(" + AppServer.GetTemperatureUnit(reports[0].TemperatureUnit) + ")";
                    if (ShowUnit == 1)
                    {
                        tempax.Title = TempManage.Properties.Resources.l_076 + "(%)";
                    }
                }

                // The time axis is added first and the value axis second; OxyPlot uses them as the
                // default horizontal and vertical axes.
                plot.Axes.Add(dateax);
                plot.Axes.Add(tempax);

                // All five series are always added, each with its own fixed colour, and start
                // titled "N/A" with no points. With two reports, the last three stay "N/A" and
                // empty but still appear in the plot.
                var templine1 = new LineSeries() { Title = "N/A", Color = OxyColor.FromRgb(0, 0, 0) };
                plot.Series.Add(templine1);

                var templine2 = new LineSeries() { Title = "N/A", Color = OxyColor.FromRgb(0, 0, 255) };
                plot.Series.Add(templine2);

                var templine3 = new LineSeries() { Title = "N/A", Color = OxyColor.FromRgb(153, 50, 204) };
                plot.Series.Add(templine3);

                var templine4 = new LineSeries() { Title = "N/A", Color = OxyColor.FromRgb(218, 165, 32) };
                plot.Series.Add(templine4);

                var templine6 = new LineSeries() { Title = "N/A", Color = OxyColor.FromRgb(0, 128, 0) };
                plot.Series.Add(templine6);

                // Each block below fills one series from the report at the matching index, guarded
                // by the count. The blocks are identical apart from the index and the target
                // series, so a change to one must be copied to all five.
                if (_Reports.Count > 0)
                {
                    Report report = _Reports[0];
                    templine1.Title = report.DeviceID + "-" + report.SerialID;
                    // In the tracker, {2} is the time, {3} the value-axis title, {0} the series
                    // title and {4} the value. "0.#" keeps at most one decimal, so 23.45 shows as
                    // 23.5 and 23.0 shows as 23. The unit suffix uses this report's own
                    // TemperatureUnit.
                    if (ShowUnit == 1)
                    {
                        templine1.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}%";
                    }
                    else if (ShowUnit == 2)
                    {
                        templine1.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    else
                    {
                        templine1.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    // A fresh list per series is handed to ItemsSource, so series never share
                    // point storage.
                    var datas = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        // Each sample's CreateTime is converted to a DateTime and then to the
                        // axis's numeric value by DateTimeAxis.CreateDataPoint.
                        if (ShowUnit == 1)
                        {
                            // A reading at or below AppGlobal.InvalidateNumber becomes NaN, which
                            // OxyPlot treats as an invalid point and leaves a gap instead of a
                            // plunge to the placeholder value. Humidity is plotted as stored.
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity > AppGlobal.InvalidateNumber ? data.Humidity : Double.NaN));
                        }
                        else if (ShowUnit == 2)
                        {
                            // Temperatures, unlike humidity, pass through AppServer.GetTemperature
                            // before plotting. The validity check is done on the raw value, before
                            // that call.
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature1 > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature1) : Double.NaN));
                        }
                        else
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature) : Double.NaN));
                        }
                    }
                    // The series reads its points from ItemsSource when the plot is next updated
                    // with data refresh, which the call at the end of the method triggers.
                    templine1.ItemsSource = datas;
                }

                // The second report fills the second series; same rules as the first block.
                if (_Reports.Count > 1)
                {
                    Report report = _Reports[1];
                    templine2.Title = report.DeviceID + "-" + report.SerialID;
                    if (ShowUnit == 1)
                    {
                        templine2.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}%";
                    }
                    else if (ShowUnit == 2)
                    {
                        templine2.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    else
                    {
                        templine2.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    var datas = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        if (ShowUnit == 1)
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity > AppGlobal.InvalidateNumber ? data.Humidity : Double.NaN));
                        }
                        else if (showUnit == 2)
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature1 > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature1) : Double.NaN));
                        }
                        else
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature) : Double.NaN));
                        }
                    }
                    templine2.ItemsSource = datas;
                }

                // The third report fills the third series; same rules as the first block.
                if (_Reports.Count > 2)
                {
                    Report report = _Reports[2];
                    templine3.Title = report.DeviceID + "-" + report.SerialID;
                    if (ShowUnit == 1)
                    {
                        templine3.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}%";
                    }
                    else if (ShowUnit == 2)
                    {
                        templine3.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    else
                    {
                        templine3.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    var datas = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        if (ShowUnit == 1)
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity > AppGlobal.InvalidateNumber ? data.Humidity : Double.NaN));
                        }
                        else if (showUnit == 2)
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature1 > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature1) : Double.NaN));
                        }
                        else
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature) : Double.NaN));
                        }
                    }
                    templine3.ItemsSource = datas;
                }

                // The fourth report fills the fourth series; same rules as the first block.
                if (_Reports.Count > 3)
                {
                    Report report = _Reports[3];
                    templine4.Title = report.DeviceID + "-" + report.SerialID;
                    if (ShowUnit == 1)
                    {
                        templine4.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}%";
                    }
                    else if (ShowUnit == 2)
                    {
                        templine4.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    else
                    {
                        templine4.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    var datas = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        if (ShowUnit == 1)
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity > AppGlobal.InvalidateNumber ? data.Humidity : Double.NaN));
                        }
                        else if (showUnit == 2)
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature1 > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature1) : Double.NaN));
                        }
                        else
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature) : Double.NaN));
                        }
                    }
                    templine4.ItemsSource = datas;
                }

                // The fifth report fills the last series, so a sixth or later report is not drawn,
                // although it still widens the subtitle's time range.
                if (_Reports.Count > 4)
                {
                    Report report = _Reports[4];
                    templine6.Title = report.DeviceID + "-" + report.SerialID;
                    if (ShowUnit == 1)
                    {
                        templine6.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}%";
                    }
                    else if (ShowUnit == 2)
                    {
                        templine6.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    else
                    {
                        templine6.TrackerFormatString = "{2}\n{3}{0}: {4:0.#}" + AppServer.GetTemperatureUnit(report.TemperatureUnit);
                    }
                    var datas = new List<DataPoint>();
                    for (int i = 0; i < report.Datas.Count; i++)
                    {
                        TerminalData data = report.Datas[i];
                        if (ShowUnit == 1)
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Humidity > AppGlobal.InvalidateNumber ? data.Humidity : Double.NaN));
                        }
                        else if (showUnit == 2)
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature1 > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature1) : Double.NaN));
                        }
                        else
                        {
                            datas.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), data.Temperature > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature) : Double.NaN));
                        }
                    }
                    templine6.ItemsSource = datas;
                }

                // Model is assigned only after every series is built, so a failure part way
                // through never publishes a half-filled chart.
                Model = plot;
                // Passing true makes OxyPlot re-read each series' ItemsSource, not just redraw, so
                // the new points are loaded.
                plot.InvalidatePlot(true);
            }
            catch (Exception ex)
            {
                // The stack trace and message are logged together; the exception does not reach
                // the caller, which gets no sign of failure other than an unchanged Model.
                LogHelper.WriteLog(LogFile.Error, "MultTempRH CreateChart => " + ex.StackTrace + ex.Message);
            }
        }
    }
}
