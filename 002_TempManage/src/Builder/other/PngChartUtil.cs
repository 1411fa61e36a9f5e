/*
 * Renders a report's temperature and humidity readings as a 700x350 PNG line chart with OxyPlot
 * and writes it to a fixed chart.png under the application data Temp folder, overwriting it on
 * every call. GeneratePngChart stores the server and report in public fields, then builds a plot
 * model with a time axis and two value axes keyed "Temp" and "RH". It fills two series from the
 * readings, adds dashed horizontal alarm-limit lines and up to six numbered vertical mark lines,
 * and pads the temperature range before exporting. On success it returns the path and also keeps
 * it in outFilePath; any exception is logged and yields null.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage.Builder.other
{
    /// <summary>
    /// png 图表工具类
    /// </summary>
    public class PngChartUtil
    {
        public BuilderOptions Options;

        /// <summary>
        /// Replaced on every GeneratePngChart call before any chart work starts.
        /// </summary>
        public AppServer _AppServer;

        /// <summary>
        /// Source of all plotted data, alarm limits, axis range and temperature unit; replaced on
        /// every call.
        /// </summary>
        public Report _Report;

        /// <summary>
        /// Path of the last successful export; a failed call leaves the previous value in place.
        /// </summary>
        public string outFilePath;

        public string TemperatureUnit = "°C";

        public PngChartUtil(BuilderOptions options)
        {
            // A null options argument fails construction immediately, unlike the null checks in
            // GeneratePngChart, which are caught and logged.
            if (options == null)
            {
                throw new Exception("Options is not null");
            }
            this.Options = options;
        }

        public string GeneratePngChart(AppServer appServer, Report report)
        {
            try
            {
                // These throws happen inside the try block, so a null argument is logged and
                // returns null instead of reaching the caller.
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

                //判断是否存在存储文件路径
                if (!System.IO.Directory.Exists(AppServer.AppDataPath + "Temp\\"))
                {
                    //新建文件夹存储数据文件
                    System.IO.Directory.CreateDirectory(AppServer.AppDataPath + "Temp\\");
                }
                //图片路径
                var path = AppServer.AppDataPath + "Temp\\chart.png";
                var model = new PlotModel();
                // The legend sits outside the plot area in a single horizontal row at the top
                // right, keeping the plot area free for the data.
                model.Legends.Add(new Legend() { LegendPlacement = LegendPlacement.Outside, LegendPosition = LegendPosition.TopRight, LegendOrientation = LegendOrientation.Horizontal });
                // The label format has a line break, so each tick shows the date above the time;
                // this axis has no key and serves every series.
                var X = new DateTimeAxis()
                {
                    StringFormat = "yyyy/MM/dd \n  HH:mm:ss",
                    MajorGridlineStyle = LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true
                };
                // Key "Temp" is the name the temperature series, the temperature limit lines and
                // the mark lines bind to through YAxisKey; the title appends the report's unit.
                var Y = new LinearAxis()
                {
                    Key = "Temp",
                    Title = TempManage.Properties.Resources.l_075 + "(" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit) + ")",
                    AxisTitleDistance = 2,
                    MajorGridlineStyle = LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true
                };
                // Drawn on the right side so both value scales are visible at once; humidity
                // series and limits bind to it via "RH".
                var SY = new LinearAxis()
                {
                    Key = "RH",
                    Title = TempManage.Properties.Resources.l_076 + "(%)",
                    Position = AxisPosition.Right,
                    MajorGridlineStyle = LineStyle.Dash,
                    IsPanEnabled = true,
                    IsZoomEnabled = true
                };
                model.Axes.Add(X);
                model.Axes.Add(Y);
                model.Axes.Add(SY);
                // In OxyPlot's tracker format {0} is the series title, {2} the X value and {4} the
                // Y value shown with at most one decimal, followed by the report's unit.
                var serial = new LineSeries { YAxisKey = "Temp", Title = TempManage.Properties.Resources.l_075, TrackerFormatString = "{2}\n{0}: {4:0.#}" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit), Color = OxyColor.FromRgb(0, 0, 0) };
                model.Series.Add(serial);
                var serial2 = new LineSeries { Title = TempManage.Properties.Resources.l_076, YAxisKey = "RH", TrackerFormatString = "{2}\n{0}: {4:0.#}%", Color = OxyColor.FromRgb(0, 0, 255) };
                model.Series.Add(serial2);
                // This series is never given points, so it appears only as a legend entry in the
                // same green as the vertical mark lines.
                var serialMarker = new LineSeries { Title = TempManage.Properties.Resources.l_219, Color = OxyColor.FromRgb(0, 128, 0) };
                model.Series.Add(serialMarker);
                // Collects the timestamps of mark readings in data order; only the first six are
                // drawn.
                List<System.DateTime> dts = new List<DateTime>() { };

                // Only readings with a temperature above the invalid sentinel are plotted; their
                // humidity may still be invalid and is handled per point below.
                var datas0 = _Report.Datas.Where(a => a.Temperature > AppGlobal.InvalidateNumber).ToList();
                // With no valid readings the series get no items and the chart shows only axes and
                // any limit lines.
                if (datas0.Count > 0)
                {
                    List<DataPoint> serial_items = new List<DataPoint>();
                    List<DataPoint> serial2_items = new List<DataPoint>();
                    for (int j = 0; j < datas0.Count; j++)
                    {
                        var data = datas0[j];
                        // CreateDataPoint converts the DateTime into OxyPlot's numeric axis value;
                        // the temperature goes through AppServer.GetTemperature before plotting.
                        serial_items.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), (data.Temperature > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(data.Temperature) : double.NaN)));
                        // An invalid humidity becomes NaN, which OxyPlot treats as a missing
                        // point, leaving a gap in the blue line rather than a drop to the
                        // sentinel.
                        serial2_items.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(data.CreateTime), (data.Humidity > AppGlobal.InvalidateNumber ? data.Humidity : double.NaN)));

                        //记号数据
                        if (data.DataTypeID == DataType.Mark || data.DataTypeID == DataType.MarkAlarm)
                        {
                            // Both Mark and MarkAlarm readings count as marks.
                            dts.Add(DateTimeUtil.GetDateTime(data.CreateTime));
                        }
                    }
                    serial.ItemsSource = serial_items;
                    serial2.ItemsSource = serial2_items;
                }

                // Each enabled low or high limit above the sentinel becomes a dashed black
                // horizontal line on the temperature axis; the label is formatted in the report's
                // unit.
                if (_Report.TemperatureAlarmList != null && _Report.TemperatureAlarmList.Count() > 0)
                {
                    foreach (var t in _Report.TemperatureAlarmList)
                    {
                        if (t.L_Enable && t.L > AppGlobal.InvalidateNumber)
                        {
                            //低
                            var l1 = new LineAnnotation { Text = TempManage.Properties.Resources.l_062 + " : " + AppServer.GetShowStringTemperature(t.L, _Report.TemperatureUnit), YAxisKey = "Temp", Y = AppServer.GetTemperature(t.L), Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 0), LineStyle = LineStyle.Dash,TextMargin=490 };
                            model.Annotations.Add(l1);
                            // Setting the margin after the annotation is added still works because
                            // the model is only rendered at export; for en-US the label moves from
                            // 490 to 440.
                            if (AppServer.AppLanguage == "en-US")
                            {
                                l1.TextMargin= 440;
                            }
                        }

                        if (t.H_Enable && t.H > AppGlobal.InvalidateNumber)
                        {
                            //高
                            var l2 = new LineAnnotation { Text = TempManage.Properties.Resources.l_063 + " : " + AppServer.GetShowStringTemperature(t.H, _Report.TemperatureUnit), YAxisKey = "Temp", Y = AppServer.GetTemperature(t.H), Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 0), LineStyle = LineStyle.Dash,TextMargin= 490 };
                            model.Annotations.Add(l2);
                            if (AppServer.AppLanguage == "en-US")
                            {
                                l2.TextMargin = 440;
                            }
                        }
                    }
                }

                // Humidity limits are drawn in blue on the right axis with the raw value and a
                // percent sign, text placed below the line.
                if (_Report.HumidityAlarmList != null && _Report.HumidityAlarmList.Count() > 0)
                {
                    foreach (var t in _Report.HumidityAlarmList)
                    {
                        if (t.L_Enable && t.L > AppGlobal.InvalidateNumber)
                        {
                            var l1 = new LineAnnotation { Text = TempManage.Properties.Resources.l_064 + " : " + t.L + "%", YAxisKey = "RH", Y = t.L, Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 255), LineStyle = LineStyle.Dash, TextVerticalAlignment = VerticalAlignment.Bottom };
                            model.Annotations.Add(l1);
                        }
                        if (t.H_Enable && t.H > AppGlobal.InvalidateNumber)
                        {
                            //高
                            var l2 = new LineAnnotation { Text = TempManage.Properties.Resources.l_065 + " : " + t.H + "%", YAxisKey = "RH", Y = t.H, Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 255), LineStyle = LineStyle.Dash, TextVerticalAlignment = VerticalAlignment.Bottom };
                            model.Annotations.Add(l2);
                        }
                    }
                }

                // Marks are numbered 1 to 6 in the order they occur; with eight marks only the
                // first six get a line and the rest are not drawn.
                if (dts.Count > 0)
                {
                    var l1 = new LineAnnotation { X = DateTimeAxis.ToDouble(dts[0]), YAxisKey = "Temp", Text = "1", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };
                    model.Annotations.Add(l1);
                }
                if (dts.Count > 1)
                {
                    var l1 = new LineAnnotation { X = DateTimeAxis.ToDouble(dts[1]), YAxisKey = "Temp", Text = "2", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };
                    model.Annotations.Add(l1);
                }
                if (dts.Count > 2)
                {
                    var l1 = new LineAnnotation { X = DateTimeAxis.ToDouble(dts[2]), YAxisKey = "Temp", Text = "3", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };
                    model.Annotations.Add(l1);
                }

                if (dts.Count > 3)
                {
                    var l1 = new LineAnnotation { X = DateTimeAxis.ToDouble(dts[3]), YAxisKey = "Temp", Text = "4", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };
                    model.Annotations.Add(l1);
                }

                if (dts.Count > 4)
                {
                    var l1 = new LineAnnotation { X = DateTimeAxis.ToDouble(dts[4]), YAxisKey = "Temp", Text = "5", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };
                    model.Annotations.Add(l1);
                }

                if (dts.Count > 5)
                {
                    var l1 = new LineAnnotation { X = DateTimeAxis.ToDouble(dts[5]), YAxisKey = "Temp", Text = "6", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };
                    model.Annotations.Add(l1);
                }

                //计算坐标比例
                var tMin = _Report.T_Min;
                var tMax = _Report.T_Max;
                // The range starts at the report's minimum and maximum and widens to any enabled
                // valid alarm limit, so limit lines stay inside the visible range.
                if (_Report.TemperatureAlarmList != null)
                {
                    foreach (var t in _Report.TemperatureAlarmList)
                    {
                        if (t.L_Enable && t.L > AppGlobal.InvalidateNumber && t.L < tMin)
                        {
                            tMin = t.L;
                        }
                        if (t.H_Enable && t.H > AppGlobal.InvalidateNumber && t.H > tMax)
                        {
                            tMax = t.H;
                        }
                    }
                }
                // A sentinel minimum or maximum becomes NaN, which skips the manual range below
                // and leaves OxyPlot to scale the axis itself.
                if (tMin == AppGlobal.InvalidateNumber)
                {
                    tMin = double.NaN;
                }
                if (tMax == AppGlobal.InvalidateNumber)
                {
                    tMax = double.NaN;
                }
                if (!double.IsNaN(tMax) && !double.IsNaN(tMin))
                {
                    //计算最小值最大值差
                    double cY = Math.Abs(tMax - tMin);
                    // Each side is padded by 10% of the span; for tMin 2 and tMax 8 the span is 6
                    // and the axis runs from -0.6 to 8.6. A zero span keeps automatic scaling.
                    if (cY > 0)
                    {
                        Y.Minimum = (float)tMin - (float)(cY * 0.1);
                        Y.Maximum = (float)tMax + (float)(cY * 0.1);
                    }
                }

                // Humidity is always shown on a fixed 0 to 100 scale regardless of the data.
                SY.Minimum = 0;
                SY.Maximum = 100;


                // Fixed output size in pixels; the en-US label margin of 440 and the default 490
                // are sized against this width.
                var pngExporter = new PngExporter { Width = 700, Height = 350 };

                // Writes to the same file each time, so the image from a previous call is
                // replaced.
                pngExporter.ExportToFile(model, path);
                outFilePath = path;
                return path;

            }
            catch (Exception ex)
            {
                // The stack trace is written before the message; outFilePath is not updated on
                // this path.
                TempManage.Utils.LogHelper.WriteLog(LogFile.Error, "PngChartUtil GeneratePngChart => " + ex.StackTrace + ex.Message);
                return null;
            }
        }

    }
}
