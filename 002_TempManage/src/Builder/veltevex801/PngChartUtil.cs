/*
 * Builds line-chart PNG images of a report's logged readings with OxyPlot and returns the path of
 * the written file. GeneratePngChart plots the main temperature and humidity channels on two Y
 * axes. GeneratePngChart1 plots only the second temperature channel. Each method follows the same
 * steps: it checks its arguments, ensures the Temp folder exists, and adds axes and series. It
 * then fills the points, draws dashed alarm-limit lines and up to six numbered vertical mark
 * lines, and sets the temperature axis range from report extremes and limits. Last, it exports a
 * 700×350 PNG to a fixed file name, so each call overwrites that method's previous image.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage.Builder.veltevex801
{
    /// <summary>
    /// Keeps the last report, server and output path it was given in public fields, so one instance
    /// should not be shared by concurrent calls.
    /// </summary>
    public class PngChartUtil
    {
        public string TemperatureUnit = "°C";
        public BuilderOptions Options;
        public AppServer _AppServer;
        public Report _Report;
        /// <summary>
        /// Set to the written file path only after a successful export. A failed call returns null
        /// and leaves the previous value in place.
        /// </summary>
        public string outFilePath;

        /// <summary>
        /// Requires non-null options and throws a plain Exception otherwise.
        /// </summary>
        public PngChartUtil(BuilderOptions options)
        {
            if (options == null)
            {
                throw new Exception("Options is not null");
            }

            Options = options;
        }

        /// <summary>
        /// 生成图表
        /// </summary>
        public string GeneratePngChart(AppServer appServer, Report report)
        {
            // Any exception, including the argument checks below and file or export errors, is
            // caught at the end, logged, and turned into a null return.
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

                // These fields are overwritten on every call; the rest of the method reads the
                // report through _Report.
                _AppServer = appServer;
                _Report = report;


                // Creating the folder first makes sure the PNG export has a directory to write
                // into on first use.
                if (!System.IO.Directory.Exists(AppServer.AppDataPath + @"Temp\"))
                {
                    System.IO.Directory.CreateDirectory(AppServer.AppDataPath + @"Temp\");
                }

                // Fixed file name, so each call replaces the image from the previous call.
                string outPath = AppServer.AppDataPath + @"Temp\chart.png";

                PlotModel thisModel = new PlotModel();

                // Puts the legend outside the plot area, top right, with entries laid out
                // horizontally.
                thisModel.Legends.Add((new OxyPlot.Legends.Legend() { LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside, LegendPosition = OxyPlot.Legends.LegendPosition.TopRight, LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal }));

                // The format's newline shows the date and time on two lines under each tick. Pan
                // and zoom only matter if the model is shown interactively.
                DateTimeAxis xAxis = new DateTimeAxis() { StringFormat = "yyyy/MM/dd \n  HH:mm:ss", MajorGridlineStyle = LineStyle.Dash, IsPanEnabled = true, IsZoomEnabled = true};

                // Keyed "Temp" so that the temperature series and the temperature annotations
                // attach to this axis. Its unit text comes from the report's temperature unit.
                LinearAxis tempYAxis = new LinearAxis() { Key = "Temp", Title = "[" + Properties.Resources.l_472 + "]" + Properties.Resources.l_075 + "(" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit) + ")", AxisTitleDistance = 2, MajorGridlineStyle = LineStyle.Dash, IsPanEnabled = true, IsZoomEnabled = true };
                
                // Second Y axis on the right, keyed "RH", for humidity in percent; its range is
                // fixed to 0–100 near the end.
                LinearAxis humidityYAxis = new LinearAxis() { Key = "RH", Title = "[" + Properties.Resources.l_472 + "]" + Properties.Resources.l_076 + "(%)", Position = AxisPosition.Right, MajorGridlineStyle = LineStyle.Dash, IsPanEnabled = true, IsZoomEnabled = true};

                thisModel.Axes.Add(xAxis);
                thisModel.Axes.Add(tempYAxis);
                thisModel.Axes.Add(humidityYAxis);

                // The tracker format ({2} x value, {0} series title, {4:0.#} y value with one
                // optional decimal) is used only for interactive hover and is not drawn in the
                // PNG.
                LineSeries tempSeries = new LineSeries() { YAxisKey = "Temp", Title = "[" + Properties.Resources.l_472 + "]" +  Properties.Resources.l_075, TrackerFormatString = "{2}\n{0}: {4:0.#}" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit), Color = OxyColor.FromRgb(0, 0, 0) };
                thisModel.Series.Add(tempSeries);

                LineSeries humiditySeries = new LineSeries() { Title = "[" + Properties.Resources.l_472 + "]" + Properties.Resources.l_076, YAxisKey = "RH", TrackerFormatString = "{2}\n{0}: {4:0.#}%", Color = OxyColor.FromRgb(0, 0, 255) };
                thisModel.Series.Add(humiditySeries);

                // Gets no points here. Its green matches the vertical mark lines drawn later, so
                // it serves as their legend entry.
                LineSeries markSeries = new LineSeries() { Title = Properties.Resources.l_219, Color = OxyColor.FromRgb(0, 128, 0) };
                thisModel.Series.Add(markSeries);

                // Collects the timestamps of rows flagged as marks, in row order; only the first
                // six are drawn.
                List<DateTime> markTimes = new List<DateTime>();
                // Rows whose temperature equals or falls below the sentinel
                // AppGlobal.InvalidateNumber are dropped entirely, so their humidity and mark flag
                // are dropped too.
                var datas = _Report.Datas.Where(a => a.Temperature > AppGlobal.InvalidateNumber).ToList();
                // With no valid rows both series stay without points, and the axes scale from
                // annotations and the range logic below.
                if (datas.Count > 0)
                {
                    List<DataPoint> ItemsSource = new List<DataPoint>();
                    List<DataPoint> HumidityItemsSource = new List<DataPoint>();
                    for (int i = 0; i < datas.Count; i++)
                    {
                        var item = datas[i];

                        // Because of the filter above, the NaN branch is never taken for
                        // temperature here. The value goes through AppServer.GetTemperature before
                        // plotting.
                        ItemsSource.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(item.CreateTime), item.Temperature > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(item.Temperature) : (double.NaN)));

                        // Humidity is checked on its own; an invalid humidity becomes NaN, which
                        // OxyPlot's LineSeries treats as a break in the line.
                        HumidityItemsSource.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(item.CreateTime), item.Humidity > AppGlobal.InvalidateNumber ? item.Humidity : (double.NaN)));

                        // Both Mark and MarkAlarm rows count as marks. A row that is both a mark
                        // and a reading contributes to both lists.
                        if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                            markTimes.Add(DateTimeUtil.GetDateTime(item.CreateTime));
                    }

                    // Points are assigned only after the loop has built the full lists.
                    tempSeries.ItemsSource = ItemsSource;
                    humiditySeries.ItemsSource = HumidityItemsSource;
                }

                #region Limt

                // Each entry in the alarm list may add one low and one high limit line; several
                // entries give several pairs of lines.
                if (_Report.TemperatureAlarmList != null && _Report.TemperatureAlarmList.Count() > 0)
                {
                    foreach (var item in _Report.TemperatureAlarmList)
                    {
                        // A limit is drawn only if it is enabled and above the sentinel; disabled
                        // or invalid limits draw nothing.
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                        {
                            // Y is converted with AppServer.GetTemperature, the same conversion
                            // used for the plotted temperatures. The label text uses
                            // AppServer.GetShowStringTemperature with the report unit. TextMargin
                            // pushes the label along the line away from its default position.
                            LineAnnotation lineMax = new LineAnnotation() { Text = Properties.Resources.l_062 + " : " + AppServer.GetShowStringTemperature(item.L, _Report.TemperatureUnit), YAxisKey = "Temp", Y = AppServer.GetTemperature(item.L), Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 0), LineStyle = LineStyle.Dash , TextMargin = 490 };

                            thisModel.Annotations.Add(lineMax);

                            // For the "en-US" language the margin is reduced from 490 to 380. The
                            // change is made after Add, on the same annotation object.
                            if (AppServer.AppLanguage == "en-US")
                            {
                                lineMax.TextMargin = 380;
                            }
                        }

                        // High limit, built the same way as the low limit above, including the
                        // language-dependent text margin.
                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                        {
                            LineAnnotation lineMin = new LineAnnotation() { Text = Properties.Resources.l_063 + " : " + AppServer.GetShowStringTemperature(item.H, _Report.TemperatureUnit), YAxisKey = "Temp", Y = AppServer.GetTemperature(item.H), Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 0), LineStyle = LineStyle.Dash , TextMargin = 490 };

                            thisModel.Annotations.Add(lineMin);

                            if (AppServer.AppLanguage == "en-US")
                            {
                                lineMin.TextMargin = 380;
                            }
                        }
                    }
                }

                // Humidity limits are drawn in blue on the "RH" axis. Their raw value is used as Y
                // and in the label, with no unit conversion.
                if (_Report.HumidityAlarmList != null && _Report.HumidityAlarmList.Count() > 0)
                {
                    foreach (var item in _Report.HumidityAlarmList)
                    {
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                        {
                            // Bottom vertical alignment places the label below the dashed line,
                            // and no text margin is set, unlike the temperature limits.
                            LineAnnotation lineMax = new LineAnnotation() { Text = Properties.Resources.l_064 + " : " + item.L + "%", YAxisKey = "RH", Y = item.L, Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 255), LineStyle = LineStyle.Dash, TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom };

                            thisModel.Annotations.Add(lineMax);
                        }

                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                        {
                            LineAnnotation lineMin = new LineAnnotation() { Text = Properties.Resources.l_065 + " : " + item.H + "%", YAxisKey = "RH", Y = item.H, Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 255), LineStyle = LineStyle.Dash, TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom };

                            thisModel.Annotations.Add(lineMin);
                        }
                    }
                }
                #endregion

                #region Light
                // Draws one solid green vertical line per mark time, labeled "1" to "6" by order
                // of appearance. With fewer marks only that many lines appear; marks beyond the
                // sixth are not drawn.
                if (markTimes.Count > 0)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[0]), YAxisKey = "Temp", Text = "1", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 1)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[1]), YAxisKey = "Temp", Text = "2", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 2)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[2]), YAxisKey = "Temp", Text = "3", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 3)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[3]), YAxisKey = "Temp", Text = "4", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 4)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[4]), YAxisKey = "Temp", Text = "5", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 5)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[5]), YAxisKey = "Temp", Text = "6", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }
                #endregion

                // Starts the temperature range from the report's recorded extremes, then widens it
                // to include every enabled, valid alarm limit. For example, T_Min 3, T_Max 7 and
                // an enabled high limit of 8 give min 3 and max 8.
                double min = _Report.T_Min;
                double max = _Report.T_Max;
                // Unlike the annotation loop, these limit values are compared as stored, without
                // AppServer.GetTemperature.
                if (_Report.TemperatureAlarmList != null)
                {
                    foreach (var item in _Report.TemperatureAlarmList)
                    {
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                        {
                            if (item.L < min)
                            {
                                min = item.L;
                            }
                        }

                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                        {
                            if (item.H > max)
                            {
                                max = item.H;
                            }
                        }
                    }
                }

                // An extreme left at the sentinel means no valid value. It becomes NaN so that the
                // range is skipped below.
                if (min == AppGlobal.InvalidateNumber)
                {
                    min = Double.NaN;
                }
                if (max == AppGlobal.InvalidateNumber)
                {
                    max = Double.NaN;
                }

                // The axis range is set only when both ends are known and differ. Otherwise the
                // axis is left to OxyPlot's automatic scaling.
                if (!double.IsNaN(max) && !double.IsNaN(min))
                {
                    double len = Math.Abs(max - min);
                    if (len > 0)
                    {
                        // Pads each end by 10% of the span. For example, min 2 and max 8 give span
                        // 6 and an axis from 1.4 to 8.6. The float casts reduce precision slightly
                        // before the values are assigned back as doubles.
                        tempYAxis.Minimum = (float)min - (float)(0.1 * len);
                        tempYAxis.Maximum = (float)max + (float)(0.1 * len);
                    }
                }

                // Humidity always uses a fixed 0–100 scale, whatever the data or limits are.
                humidityYAxis.Minimum = 0;
                humidityYAxis.Maximum = 100;


                // Renders the model straight to a PNG file at 700×350 pixels, the same size in
                // both methods.
                var pngExp = new PngExporter { Width = 700, Height = 350 };
                pngExp.ExportToFile(thisModel, outPath);

                // Updated only after the export succeeds, so the field and the return value always
                // name a file that was just written.
                outFilePath = outPath;
                return outPath;
            }
            catch (Exception ex)
            {
                // The stack trace is logged before the message. Callers only see the null return.
                LogHelper.WriteLog(LogFile.Error, "PngChartUtil GeneratePngChart => " + ex.StackTrace + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 生成图表 Channel 1
        /// </summary>
        public string GeneratePngChart1(AppServer appServer, Report report)
        {
            // Follows the same steps as GeneratePngChart, but reads Temperature1,
            // TemperatureAlarmList1 and T1_Min/T1_Max. It has no humidity axis, series or limit
            // lines.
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

                _AppServer = appServer;
                _Report = report;


                if (!System.IO.Directory.Exists(AppServer.AppDataPath + @"Temp\"))
                {
                    System.IO.Directory.CreateDirectory(AppServer.AppDataPath + @"Temp\");
                }

                // A separate fixed file name, so this chart does not overwrite the one from
                // GeneratePngChart, but it does overwrite its own previous image.
                string outPath = AppServer.AppDataPath + @"Temp\chart1.png";


                PlotModel thisModel = new PlotModel();

                thisModel.Legends.Add((new OxyPlot.Legends.Legend() { LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside, LegendPosition = OxyPlot.Legends.LegendPosition.TopRight, LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal }));

                DateTimeAxis xAxis = new DateTimeAxis() { StringFormat = "yyyy/MM/dd \n  HH:mm:ss", MajorGridlineStyle = LineStyle.Dash, IsPanEnabled = true, IsZoomEnabled = true };

                // Only one Y axis is added; the "Temp" key still links the series and the
                // annotations to it.
                LinearAxis tempYAxis = new LinearAxis() { Key = "Temp", Title = "["+ Properties.Resources.l_473 + "]" + Properties.Resources.l_075 + "(" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit) + ")", AxisTitleDistance = 2, MajorGridlineStyle = LineStyle.Dash, IsPanEnabled = true, IsZoomEnabled = true };

                thisModel.Axes.Add(xAxis);
                thisModel.Axes.Add(tempYAxis);

                LineSeries tempSeries = new LineSeries() { YAxisKey = "Temp", Title = "[" + Properties.Resources.l_473 + "]" + Properties.Resources.l_075, TrackerFormatString = "{2}\n{0}: {4:0.#}" + AppServer.GetTemperatureUnit(_Report.TemperatureUnit), Color = OxyColor.FromRgb(0, 0, 0) };
                thisModel.Series.Add(tempSeries);

                // Legend-only green series matching the mark lines, as in the first method.
                LineSeries markSeries = new LineSeries() { Title = Properties.Resources.l_219, Color = OxyColor.FromRgb(0, 128, 0) };
                thisModel.Series.Add(markSeries);

                List<DateTime> markTimes = new List<DateTime>();
                // Filters on the channel 1 temperature, so the set of rows, and therefore the
                // marks, can differ from the main-channel chart for the same report.
                var datas = _Report.Datas.Where(a => a.Temperature1 > AppGlobal.InvalidateNumber).ToList();
                if (datas.Count > 0)
                {
                    List<DataPoint> ItemsSource = new List<DataPoint>();
                    for (int i = 0; i < datas.Count; i++)
                    {
                        var item = datas[i];

                        // As in the first method, the NaN branch cannot be reached after the
                        // filter. Values pass through AppServer.GetTemperature.
                        ItemsSource.Add(DateTimeAxis.CreateDataPoint(DateTimeUtil.GetDateTime(item.CreateTime), item.Temperature1 > AppGlobal.InvalidateNumber ? AppServer.GetTemperature(item.Temperature1) : (double.NaN)));

                        if (item.DataTypeID == DataType.Mark || item.DataTypeID == DataType.MarkAlarm)
                            markTimes.Add(DateTimeUtil.GetDateTime(item.CreateTime));
                    }

                    tempSeries.ItemsSource = ItemsSource;
                }

                #region Limit
                // Limit lines come from the channel 1 alarm list with the same rules: enabled,
                // above the sentinel, and a smaller text margin for "en-US".
                if (_Report.TemperatureAlarmList1 != null && _Report.TemperatureAlarmList1.Count() > 0)
                {
                    foreach (var item in _Report.TemperatureAlarmList1)
                    {
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                        {
                            LineAnnotation lineMax = new LineAnnotation() { Text = Properties.Resources.l_062 + " : " + AppServer.GetShowStringTemperature(item.L, _Report.TemperatureUnit), YAxisKey = "Temp", Y = AppServer.GetTemperature(item.L), Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 0), LineStyle = LineStyle.Dash, TextMargin = 490 };

                            thisModel.Annotations.Add(lineMax);

                            if (AppServer.AppLanguage == "en-US")
                            {
                                lineMax.TextMargin = 380;
                            }
                        }

                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                        {
                            LineAnnotation lineMin = new LineAnnotation() { Text = Properties.Resources.l_063 + " : " + AppServer.GetShowStringTemperature(item.H, _Report.TemperatureUnit), YAxisKey = "Temp", Y = AppServer.GetTemperature(item.H), Type = LineAnnotationType.Horizontal, Color = OxyColor.FromRgb(0, 0, 0), LineStyle = LineStyle.Dash, TextMargin = 490 };

                            thisModel.Annotations.Add(lineMin);

                            if (AppServer.AppLanguage == "en-US")
                            {
                                lineMin.TextMargin = 380;
                            }
                        }
                    }
                }
                #endregion

                #region Light
                // Same mark drawing as the first method: at most six numbered vertical lines taken
                // from the mark times collected in this method's loop.
                if (markTimes.Count > 0)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[0]), YAxisKey = "Temp", Text = "1", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 1)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[1]), YAxisKey = "Temp", Text = "2", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 2)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[2]), YAxisKey = "Temp", Text = "3", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 3)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[3]), YAxisKey = "Temp", Text = "4", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 4)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[4]), YAxisKey = "Temp", Text = "5", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }

                if (markTimes.Count > 5)
                {
                    LineAnnotation lineMax = new LineAnnotation() { X = DateTimeAxis.ToDouble(markTimes[5]), YAxisKey = "Temp", Text = "6", Type = LineAnnotationType.Vertical, Color = OxyColor.FromRgb(0, 128, 0), TextOrientation = AnnotationTextOrientation.Horizontal, TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left, StrokeThickness = 3, LineStyle = LineStyle.Solid };

                    thisModel.Annotations.Add(lineMax);
                }
                #endregion

                // Channel 1 extremes, widened by any enabled, valid limit from
                // TemperatureAlarmList1, using unconverted values as in the first method.
                double min = _Report.T1_Min;
                double max = _Report.T1_Max;
                if (_Report.TemperatureAlarmList1 != null)
                {
                    foreach (var item in _Report.TemperatureAlarmList1)
                    {
                        if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
                        {
                            if (item.L < min)
                            {
                                min = item.L;
                            }
                        }

                        if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
                        {
                            if (item.H > max)
                            {
                                max = item.H;
                            }
                        }
                    }
                }

                // Sentinel extremes become NaN so that the range step below is skipped.
                if (min == AppGlobal.InvalidateNumber)
                {
                    min = Double.NaN;
                }
                if (max == AppGlobal.InvalidateNumber)
                {
                    max = Double.NaN;
                }

                // With a known, non-zero span the axis is padded by 10% on each side. For example,
                // 10 and 20 give 9 to 21. Otherwise scaling is automatic.
                if (!double.IsNaN(max) && !double.IsNaN(min))
                {
                    double len = Math.Abs(max - min);
                    if (len > 0)
                    {
                        tempYAxis.Minimum = (float)min - (float)(0.1 * len);
                        tempYAxis.Maximum = (float)max + (float)(0.1 * len);
                    }
                }


                // Exports at the same 700×350 size as the main chart.
                var pngExp = new PngExporter { Width = 700, Height = 350 };
                pngExp.ExportToFile(thisModel, outPath);


                // Records the channel 1 path in the shared field, replacing any path stored by
                // GeneratePngChart on this instance.
                outFilePath = outPath;
                return outPath;
            }
            catch (Exception ex)
            {
                // Failures are logged under this method's name and reported to the caller as a
                // null path.
                LogHelper.WriteLog(LogFile.Error, "PngChartUtil GeneratePngChart1 => " + ex.StackTrace + ex.Message);
                return null;
            }
        }
    }
}
