/*
 * Shows several reports together in one window. The constructor stores the app server, the report
 * list and the display unit. It then places a new MultTempRH chart as the only child of gdChart
 * and has the chart draw from those three values.
 */
using TempManage.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TempManage.Utils;
using static TempManage.AppServer;
using TempManage.WpfControls.Chart;

namespace TempManage
{
    /// <summary>
    /// MultReport.xaml 的交互逻辑
    /// </summary>
    public partial class MultReport : Window
    {
        public AppServer _AppServer { get; set; }
        public List<Report> _Reports { get; set; }
        public int _ShowUnit { get; set; }

        public MultReport(AppServer appServer, List<Report> reports, int showUnit)
        {
            InitializeComponent();

            _AppServer = appServer;
            _Reports = reports;
            _ShowUnit = showUnit;

            MultTempRH tempRH = new MultTempRH();
            tempRH.FontStyle = FontStyles.Normal;
            gdChart.Children.Clear();
            gdChart.Children.Add(tempRH);
            // The chart draws only after it has been added to the grid.
            tempRH.CreateChart(_AppServer, _Reports, _ShowUnit);
        }
    }
}
