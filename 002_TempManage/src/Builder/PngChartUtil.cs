/*
 * Renders a report's temperature and humidity readings as a PNG line chart with OxyPlot and writes
 * it to a fixed file under the application data folder. GeneratePngChart takes an AppServer and a
 * Report, builds a plot model with one time axis and two value axes, fills the series from the
 * report's readings, and adds horizontal alarm-limit lines and up to six vertical stop-mark lines.
 * It then sets the temperature axis range from the report and alarm limits and exports a 700×350
 * image. The last file path is kept in outFilePath. Any failure is logged and gives null instead
 * of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TempManage.Model;
using TempManage.Properties;
using TempManage.Utils;

namespace TempManage.Builder
{
    /// <summary>
    /// Builds one chart per GeneratePngChart call. The report, server and output path of the last
    /// call stay in the public fields, so an instance shared between callers holds whichever report
    /// ran last.
    /// </summary>
    public class PngChartUtil
    {
        /// <summary>
        /// Options supplied at construction; the constructor rejects null.
        /// </summary>
        public BuilderOptions Options;
        public AppServer _AppServer;
        public Report _Report;
        /// <summary>
        /// Set only after a successful export, so it still holds the previous path, or null, when a
        /// later call fails.
        /// </summary>
        public string outFilePath;

        public string TemperatureUnit = "°C";

        /// <summary>
        /// Throws a plain Exception rather than ArgumentNullException when options is null, so
        /// callers cannot catch the null case by exception type.
        /// </summary>
        public PngChartUtil(BuilderOptions options)
        {
            if (options == null)
            {
                throw new Exception("Options is not null");
            }
            this.Options = options;
        }

        /// <summary>
        /// Returns the full path of the written PNG, or null on any failure. The null checks below
        /// throw inside the try block, so a missing appServer or report is also logged and turned
        /// into a null return rather than reaching the caller.
        /// </summary>
        public string GeneratePngChart(AppServer appServer, Report report)
        {
            try
            {
                if (appServer == null)
                {
                    throw new Exception("appServer is null");
                }
                if (report == null)
                {
                    throw new Exception("report is null");
                }
                this._AppServer = appServer;
                this._Report = report;

                // The Temp subfolder may not exist on first use. CreateDirectory would also
                // succeed if it did, so the Exists check only skips a redundant call.
                if (!Directory.Exists(AppServer.AppDataPath + @"Temp\"))
                {
                    Directory.CreateDirectory(AppServer.AppDataPath + @"Temp\");
                }

                // The file name is fixed, so each call overwrites the previous chart. Two exports
                // running at the same time write to the same file.
                string _filePath = AppServer.AppDataPath + @"Temp\" + "chart.png";

                OxyPlot.PlotModel _plotModel = new OxyPlot.PlotModel();
                //圖注
                _plotModel.Legends.Add(new OxyPlot.Legends.Legend()
                {
                    LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside,
                    LegendPosition = OxyPlot.Legends.LegendPosition.TopRight,
                    LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal
                });

                //X軸
                var timeAxis = new OxyPlot.Axes.DateTimeAxis
                {
                    StringFormat = "yyyy/MM/dd \n  HH:mm:ss",
                    MajorGridlineStyle = OxyPlot.LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true,
                };
                //Y 軸 (溫度)
                var yAxis = new OxyPlot.Axes.LinearAxis
                {
                    Key = "Temp",
                    Title = Resources.l_075 + "(" + _Report.GetTemperatureUnit() + ")",
                    AxisTitleDistance = 2,
                    MajorGridlineStyle = OxyPlot.LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true,
                };
                //Y 軸 (濕度)
                var yAxis2 = new OxyPlot.Axes.LinearAxis
                {
                    Key = "RH",
                    Title = Resources.l_076 + "(%)",
                    Position = OxyPlot.Axes.AxisPosition.Right,
                    MajorGridlineStyle = OxyPlot.LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true,
                };
                // The two value axes are matched to series and annotations by their Key strings
                // "Temp" and "RH". A series or annotation whose YAxisKey does not match an added
                // axis fails when the model is rendered, not here.
                _plotModel.Axes.Add(timeAxis);
                _plotModel.Axes.Add(yAxis);
                _plotModel.Axes.Add(yAxis2);

                //溫度線條
                var temperatureSerie = new OxyPlot.Series.LineSeries
                {
                    YAxisKey = "Temp",
                    Title = Resources.l_075,
                    TrackerFormatString = "{2}\n{0}: {4:0.#}" + _Report.GetTemperatureUnit(),
                    Color = OxyPlot.OxyColors.Black,
                };
                // In TrackerFormatString, {2} is the X value (the timestamp) and {4} is the Y
                // value, shown to one optional decimal place and followed by the report's unit
                // text.
                _plotModel.Series.Add(temperatureSerie);
                //濕度線條
                var humiditySerie = new OxyPlot.Series.LineSeries()
                {
                    Title = Resources.l_076,
                    YAxisKey = "RH",
                    TrackerFormatString = "{2}\n{0}: {4:0.#}%",
                    Color = OxyPlot.OxyColors.Blue,
                };
                _plotModel.Series.Add(humiditySerie);
                // The stop series never receives points. It only puts a green entry with the stop
                // label into the legend, matching the green vertical lines added later.
                var stopSerie = new OxyPlot.Series.LineSeries()
                {
                    Title = Resources.l_219,
                    Color = OxyPlot.OxyColors.Green,
                };
                // Each timestamp of a reading whose DataTypeID is Mark or MarkAlarm is added here
                // in reading order. Only the first six get a line.
                _plotModel.Series.Add(stopSerie);

                List<DateTime> StopMarkList = new List<DateTime>();

                //溫度,濕度,停止點位
                var dataSource = _Report.Datas.Where(a => a.Temperature != -1000).ToList();

                // If every reading has the -1000 temperature sentinel, dataSource is empty, the
                // series keep no ItemsSource, and the chart shows only axes, legend and any alarm
                // lines.
                if (dataSource.Count > 0)
                {
                    List<OxyPlot.DataPoint> temperaturePoints = new List<OxyPlot.DataPoint>();
                    List<OxyPlot.DataPoint> humidityPoints = new List<OxyPlot.DataPoint>();
                    for (int i = 0; i < dataSource.Count; i++)
                    {
                        TerminalData model = dataSource[i];
                        // dataSource already excludes -1000 temperatures, so the temperature point
                        // always takes the GetTemperature branch. The timestamp comes from
                        // DateTimeUtil.GetDateTime(CreateTime) and is turned into OxyPlot's double
                        // X value by CreateDataPoint.
                        temperaturePoints.Add(OxyPlot.Axes.DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(model.CreateTime), model.Temperature != -1000 ? _Report.GetTemperature(model.Temperature) : double.NaN));
                        // A humidity of -1000 becomes NaN, which leaves a gap in the humidity line
                        // at that time instead of a drop to -1000. The temperature point at the
                        // same time is still drawn.
                        humidityPoints.Add(OxyPlot.Axes.DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(model.CreateTime), model.Humidity != -1000 ? model.Humidity : double.NaN));

                        if (model.DataTypeID == DataType.Mark || model.DataTypeID == DataType.MarkAlarm)
                        {
                            StopMarkList.Add(DateTimeUtil.GetDateTime(model.CreateTime));
                        }
                    }
                    // ItemsSource is assigned after both lists are complete, so the series bind to
                    // the finished point lists.
                    temperatureSerie.ItemsSource = temperaturePoints;
                    humiditySerie.ItemsSource = humidityPoints;
                }

                //alarm dashline
                if ((_Report.TemperatureAlarmList != null) && _Report.TemperatureAlarmList.Count() > 0)
                {
                    // Each alarm setting can add up to two dashed lines on the temperature axis,
                    // one for its enabled low limit and one for its enabled high limit. A limit
                    // equal to -1000 is skipped even when enabled.
                    foreach (AlarmSetting model in _Report.TemperatureAlarmList)
                    {
                        if (model.L_Enable && model.L != -1000)
                        {
                            // The line's Y and its label both go through the report's conversion
                            // and formatting helpers, so the line sits at the same scale as the
                            // plotted temperature points.
                            var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                            {
                                Text = Resources.l_062 + " : " + _Report.GetStringTemperature(model.L) + _Report.GetTemperatureUnit(),
                                YAxisKey = "Temp",
                                Y = _Report.GetTemperature(model.L),
                                Type = OxyPlot.Annotations.LineAnnotationType.Horizontal,
                                Color = OxyPlot.OxyColors.Black,
                                LineStyle = OxyPlot.LineStyle.Dash,
                                TextMargin = 490,
                            };
                            _plotModel.Annotations.Add(lineAnnotation);
                            // TextMargin is lowered from 490 to 440 only when AppLanguage is
                            // exactly "en-US". The annotation is already in the model, but OxyPlot
                            // reads the property at render time, so the change still applies.
                            if (AppServer.AppLanguage == "en-US")//設定為英語就調整
                            {
                                lineAnnotation.TextMargin = 440;
                            }
                        }
                        if (model.H_Enable && model.H != -1000)
                        {
                            var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                            {
                                Text = Resources.l_063 + " : " + _Report.GetStringTemperature(model.H) + _Report.GetTemperatureUnit(),
                                YAxisKey = "Temp",
                                Y = _Report.GetTemperature(model.H),
                                Type = OxyPlot.Annotations.LineAnnotationType.Horizontal,
                                Color = OxyPlot.OxyColors.Black,
                                LineStyle = OxyPlot.LineStyle.Dash,
                                TextMargin = 490,
                            };
                            _plotModel.Annotations.Add(lineAnnotation);
                            if (AppServer.AppLanguage == "en-US")//設定為英語就調整
                            {
                                lineAnnotation.TextMargin = 440;
                            }
                        }
                    }
                }
                if ((_Report.HumidityAlarmList != null) && _Report.HumidityAlarmList.Count() > 0)
                {
                    // Humidity limits are drawn on the RH axis as raw values with a "%" label and
                    // no conversion. The text sits below the line through
                    // TextVerticalAlignment.Bottom.
                    foreach (AlarmSetting model in _Report.HumidityAlarmList)
                    {
                        if (model.L_Enable && model.L != -1000)
                        {
                            var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                            {
                                Text = Resources.l_064 + " : " + model.L + "%",
                                YAxisKey = "RH",
                                Y = model.L,
                                Type = OxyPlot.Annotations.LineAnnotationType.Horizontal,
                                Color = OxyPlot.OxyColors.Blue,
                                LineStyle = OxyPlot.LineStyle.Dash,
                                TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom,
                            };
                            _plotModel.Annotations.Add(lineAnnotation);
                        }
                        if (model.H_Enable && model.H != -1000)
                        {
                            var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                            {
                                Text = Resources.l_065 + " : " + model.H + "%",
                                YAxisKey = "RH",
                                Y = model.H,
                                Type = OxyPlot.Annotations.LineAnnotationType.Horizontal,
                                Color = OxyPlot.OxyColors.Blue,
                                LineStyle = OxyPlot.LineStyle.Dash,
                                TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom,
                            };
                            _plotModel.Annotations.Add(lineAnnotation);
                        }
                    }
                }


                //stop line
                if (StopMarkList.Count > 0)
                {
                    // Stop lines are solid green verticals at the mark's time, labelled "1" to "6"
                    // in the order the marks were collected. The six blocks differ only in list
                    // index and label. A seventh or later mark gets no line.
                    var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                    {
                        X = OxyPlot.Axes.DateTimeAxis.ToDouble(StopMarkList[0]),
                        YAxisKey = "Temp",
                        Text = "1",
                        Type = OxyPlot.Annotations.LineAnnotationType.Vertical,
                        Color = OxyPlot.OxyColors.Green,
                        TextOrientation = OxyPlot.Annotations.AnnotationTextOrientation.Horizontal,
                        TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left,
                        StrokeThickness = 3,
                        LineStyle = OxyPlot.LineStyle.Solid,
                    };
                    _plotModel.Annotations.Add(lineAnnotation);
                }
                if (StopMarkList.Count > 1)
                {
                    var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                    {
                        X = OxyPlot.Axes.DateTimeAxis.ToDouble(StopMarkList[1]),
                        YAxisKey = "Temp",
                        Text = "2",
                        Type = OxyPlot.Annotations.LineAnnotationType.Vertical,
                        Color = OxyPlot.OxyColors.Green,
                        TextOrientation = OxyPlot.Annotations.AnnotationTextOrientation.Horizontal,
                        TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left,
                        StrokeThickness = 3,
                        LineStyle = OxyPlot.LineStyle.Solid,
                    };
                    _plotModel.Annotations.Add(lineAnnotation);
                }
                // The literal 02 is the integer 2, so this block runs when there are at least
                // three marks, the same as the neighbouring checks.
                if (StopMarkList.Count > 02)
                {
                    var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                    {
                        X = OxyPlot.Axes.DateTimeAxis.ToDouble(StopMarkList[2]),
                        YAxisKey = "Temp",
                        Text = "3",
                        Type = OxyPlot.Annotations.LineAnnotationType.Vertical,
                        Color = OxyPlot.OxyColors.Green,
                        TextOrientation = OxyPlot.Annotations.AnnotationTextOrientation.Horizontal,
                        TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left,
                        StrokeThickness = 3,
                        LineStyle = OxyPlot.LineStyle.Solid,
                    };
                    _plotModel.Annotations.Add(lineAnnotation);
                }
                if (StopMarkList.Count > 3)
                {
                    var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                    {
                        X = OxyPlot.Axes.DateTimeAxis.ToDouble(StopMarkList[3]),
                        YAxisKey = "Temp",
                        Text = "4",
                        Type = OxyPlot.Annotations.LineAnnotationType.Vertical,
                        Color = OxyPlot.OxyColors.Green,
                        TextOrientation = OxyPlot.Annotations.AnnotationTextOrientation.Horizontal,
                        TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left,
                        StrokeThickness = 3,
                        LineStyle = OxyPlot.LineStyle.Solid,
                    };
                    _plotModel.Annotations.Add(lineAnnotation);
                }
                if (StopMarkList.Count > 4)
                {
                    var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                    {
                        X = OxyPlot.Axes.DateTimeAxis.ToDouble(StopMarkList[4]),
                        YAxisKey = "Temp",
                        Text = "5",
                        Type = OxyPlot.Annotations.LineAnnotationType.Vertical,
                        Color = OxyPlot.OxyColors.Green,
                        TextOrientation = OxyPlot.Annotations.AnnotationTextOrientation.Horizontal,
                        TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left,
                        StrokeThickness = 3,
                        LineStyle = OxyPlot.LineStyle.Solid,
                    };
                    _plotModel.Annotations.Add(lineAnnotation);
                }
                if (StopMarkList.Count > 5)
                {
                    var lineAnnotation = new OxyPlot.Annotations.LineAnnotation
                    {
                        X = OxyPlot.Axes.DateTimeAxis.ToDouble(StopMarkList[5]),
                        YAxisKey = "Temp",
                        Text = "6",
                        Type = OxyPlot.Annotations.LineAnnotationType.Vertical,
                        Color = OxyPlot.OxyColors.Green,
                        TextOrientation = OxyPlot.Annotations.AnnotationTextOrientation.Horizontal,
                        TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left,
                        StrokeThickness = 3,
                        LineStyle = OxyPlot.LineStyle.Solid,
                    };
                    _plotModel.Annotations.Add(lineAnnotation);
                }

                //Y軸範圍
                double temperatureMininum = _Report.T_Min;
                double temperatureMaxinum = _Report.T_Max;
                if (_Report.TemperatureAlarmList != null)
                {
                    foreach (AlarmSetting model in _Report.TemperatureAlarmList)
                    {
                        if (model.L_Enable && model.L != -1000)
                        {
                            if (model.L < temperatureMininum)
                            {
                                temperatureMininum = model.L;
                            }
                        }
                        if (model.H_Enable && model.H != -1000)
                        {
                            if (model.H > temperatureMaxinum)
                            {
                                temperatureMaxinum = model.H;
                            }
                        }
                    }
                }
                // A bound still equal to the -1000 sentinel becomes NaN. This skips the manual
                // scaling below and leaves the temperature axis to OxyPlot's automatic range.
                if (temperatureMininum == -1000) { temperatureMininum = double.NaN; }
                if (temperatureMaxinum == -1000) { temperatureMaxinum = double.NaN; }
                //Y軸縮放
                if (!double.IsNaN(temperatureMaxinum) && !double.IsNaN(temperatureMininum))
                {
                    // The axis gets 10% padding of the range on each side. For example, a minimum
                    // of 2 and a maximum of 8 give a range of 6 and padding of 0.6, so the axis
                    // runs from 1.4 to 8.6. The values are cast to float before they are assigned.
                    double range = Math.Abs(temperatureMaxinum - temperatureMininum);
                    // A range of zero, as when all readings and limits are the same value, leaves
                    // Minimum and Maximum unset, so OxyPlot chooses the axis range instead of
                    // collapsing it to one value.
                    if (range > 0)
                    {
                        yAxis.Minimum = (float)temperatureMininum - (float)(range * 0.1);
                        yAxis.Maximum = (float)temperatureMaxinum + (float)(range * 0.1);
                    }
                }

                // The humidity axis is always fixed at 0 to 100, so humidity values or limits
                // outside that range are clipped out of view.
                yAxis2.Minimum = 0;
                yAxis2.Maximum = 100;

                // The exporter is the WPF PngExporter, so rendering depends on the WPF libraries
                // being available to the process. Width and height are in pixels and fix the image
                // size.
                var pngExporter = new OxyPlot.Wpf.PngExporter { Width = 700, Height = 350 };

                pngExporter.ExportToFile(_plotModel, _filePath);

                // outFilePath is updated only on success. A caller that reads the field after a
                // failed call still sees the path from the previous successful export.
                outFilePath = _filePath;
                return _filePath;
            }
            catch (Exception ex)
            {
                // The log entry joins the stack trace and the message with no separator. Every
                // failure, including a failed export or directory creation, ends here and returns
                // null.
                LogHelper.WriteLog(LogFile.Error, "PngChartUtil GeneratePngChart => " + ex.StackTrace + ex.Message);
                return null;
            }
        }
    }
}
