/*
 * Asks which reading to show for a given device type and returns the choice in unit once the
 * dialog closes with true. The constructor first hides all three radio buttons, then shows the
 * ones that fit the device. VELTEVEX801_L40 gets all three, the listed TempU models get only
 * temperature, and any other type gets temperature and humidity.
 */
using TempManage.Model;
using TempManage.Properties;
using System.Windows;
using System.Windows.Controls;
using static TempManage.AppServer;

namespace TempManage
{
    /// <summary>
    /// SelectTempRHWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTempRHWindow : Window
    {
        /// <summary>
        /// 0 means temperature, 1 humidity and 2 the second temperature (rbtnTemperature1); it is
        /// meaningful only after a true DialogResult.
        /// </summary>
        public int unit;
        public SelectTempRHWindow(DeviceType deviceType)
        {
            InitializeComponent();
            rbtnTemperature.Visibility = Visibility.Collapsed;
            rbtnHumidity.Visibility = Visibility.Collapsed;
            rbtnTemperature1.Visibility = Visibility.Collapsed;
            if (deviceType == DeviceType.VELTEVEX801_L40)
            {
                rbtnTemperature.Visibility = Visibility.Visible;
                rbtnHumidity.Visibility = Visibility.Visible;
                rbtnTemperature1.Visibility = Visibility.Visible;
                // Both temperature buttons use the l_075 label, so each is prefixed with a
                // bracketed resource text (l_472 or l_473) to tell them apart.
                rbtnTemperature.Content = "[" + TempManage.Properties.Resources.l_472 + "]" + TempManage.Properties.Resources.l_075;
                rbtnHumidity.Content = TempManage.Properties.Resources.l_076;
                rbtnTemperature1.Content = "[" + TempManage.Properties.Resources.l_473 + "]" + TempManage.Properties.Resources.l_075;
            }
            else if (deviceType == DeviceType.TempU02 || deviceType == DeviceType.TempU02A_N
                || deviceType == DeviceType.TempU04 || deviceType == DeviceType.TempU05
                || deviceType == DeviceType.TempU06L60 || deviceType == DeviceType.TempU06L80
                || deviceType == DeviceType.TempU06L100 || deviceType == DeviceType.TempU06L200
                || deviceType == DeviceType.TempU07 || deviceType == DeviceType.TempU07L100
                || deviceType == DeviceType.TempU08|| deviceType == DeviceType.TempU09
                || deviceType == DeviceType.TempU12)
            {
                rbtnTemperature.Visibility = Visibility.Visible;
                rbtnTemperature.Content = TempManage.Properties.Resources.l_075 ?? "";
            }
            else
            {
                rbtnTemperature.Visibility = Visibility.Visible;
                rbtnHumidity.Visibility = Visibility.Visible;
                rbtnTemperature.Content = TempManage.Properties.Resources.l_075 ?? "";
                rbtnHumidity.Content = TempManage.Properties.Resources.l_076;
            }
        }
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Defaults to 0, so temperature is chosen when rbtnTemperature is checked or when
            // nothing is. Humidity is tested first, so it wins over rbtnTemperature1 if both are
            // checked.
            unit = 0;
            if (rbtnHumidity.IsChecked == true)
                unit = 1;
            else if (rbtnTemperature1.IsChecked == true)
                unit = 2;
            this.DialogResult = true;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
