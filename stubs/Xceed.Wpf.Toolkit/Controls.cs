// Stand-in for the Xceed Extended WPF Toolkit (package Extended.Wpf.Toolkit, not served here).
// It holds only the controls TempManage uses, with the members it calls, mapped to the toolkit's
// XAML namespace: IntegerUpDown (Text, Minimum; FDA/ManageWindow.xaml) and DateTimePicker
// (Text, IsEnabled; MainWindow's date fields). Both are text boxes that keep their text valid.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>Whole-number box: text that is no number goes back to the last number, one below Minimum becomes Minimum.</summary>
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int?), typeof(IntegerUpDown), new PropertyMetadata(null));

        public int? Minimum
        {
            get { return (int?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private string _LastValid = "";

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            int value;
            if (int.TryParse(Text.Trim(), out value))
                _LastValid = Text;
            base.OnTextChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            int value;
            if (!int.TryParse(Text.Trim(), out value))
                Text = _LastValid;
            else if (Minimum.HasValue && value < Minimum.Value)
                Text = Minimum.Value.ToString();
            base.OnLostFocus(e);
        }
    }

    /// <summary>Date and time box: text that is no date and time goes back to the last one.</summary>
    public class DateTimePicker : TextBox
    {
        private string _LastValid = "";

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            DateTime value;
            if (DateTime.TryParse(Text.Trim(), out value))
                _LastValid = Text;
            base.OnTextChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            DateTime value;
            if (!DateTime.TryParse(Text.Trim(), out value))
                Text = _LastValid;
            base.OnLostFocus(e);
        }
    }
}
