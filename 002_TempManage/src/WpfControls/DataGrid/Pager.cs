/*
 * A horizontal paging bar: four buttons sit around a text block that reads current / total page.
 * Each button raises its own bubbling routed event (first, previous, next or last page), with the
 * pager as source. The pager holds no paging logic. A parent handles the events and sets
 * CurrentPage and TotalPage, and each setter redraws the text.
 */
using System.Windows;
using System.Windows.Controls;

namespace TempManage.WpfControls.DataGrid
{
    /// <summary>
    /// 分页：首页、上一页、下一页、末页，显示 当前页 / 总页数
    /// </summary>
    public class Pager : StackPanel
    {
        /// <summary>
        /// Bubble routing lets a handler on any ancestor element catch these events, as well as one
        /// attached to the pager itself.
        /// </summary>
        public static readonly RoutedEvent FirstPageEvent = EventManager.RegisterRoutedEvent("FirstPage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Pager));
        public static readonly RoutedEvent PreviousPageEvent = EventManager.RegisterRoutedEvent("PreviousPage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Pager));
        public static readonly RoutedEvent NextPageEvent = EventManager.RegisterRoutedEvent("NextPage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Pager));
        public static readonly RoutedEvent LastPageEvent = EventManager.RegisterRoutedEvent("LastPage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Pager));

        /// <summary>
        /// CLR event wrappers let handlers be attached with += or as XAML attributes; they go
        /// through AddHandler and RemoveHandler, so the routed event system does the dispatch.
        /// </summary>
        public event RoutedEventHandler FirstPage { add { AddHandler(FirstPageEvent, value); } remove { RemoveHandler(FirstPageEvent, value); } }
        public event RoutedEventHandler PreviousPage { add { AddHandler(PreviousPageEvent, value); } remove { RemoveHandler(PreviousPageEvent, value); } }
        public event RoutedEventHandler NextPage { add { AddHandler(NextPageEvent, value); } remove { RemoveHandler(NextPageEvent, value); } }
        public event RoutedEventHandler LastPage { add { AddHandler(LastPageEvent, value); } remove { RemoveHandler(LastPageEvent, value); } }

        private readonly TextBlock _PageText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
        /// <summary>
        /// Page values are kept as strings and shown as given, so no number check is made; both
        /// start at "0", which shows "0 / 0" until a caller sets them.
        /// </summary>
        private string _CurrentPage = "0";
        private string _TotalPage = "0";

        public Pager()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(NewButton("|<", FirstPageEvent));
            Children.Add(NewButton("<", PreviousPageEvent));
            Children.Add(_PageText);
            Children.Add(NewButton(">", NextPageEvent));
            Children.Add(NewButton(">|", LastPageEvent));
            // Draws the starting text here, because the setters that normally refresh it have not
            // run yet.
            ShowPage();
        }

        public string CurrentPage
        {
            get { return _CurrentPage; }
            // Each set redraws at once, so setting both pages updates the text twice.
            set { _CurrentPage = value; ShowPage(); }
        }

        public string TotalPage
        {
            get { return _TotalPage; }
            set { _TotalPage = value; ShowPage(); }
        }

        private Button NewButton(string content, RoutedEvent routedEvent)
        {
            Button button = new Button { Content = content, Width = 30, Margin = new Thickness(3) };
            // The lambda captures routedEvent, so each button raises the event it was built for;
            // the event starts at the pager, with the pager as Source, not the button.
            button.Click += (sender, e) => RaiseEvent(new RoutedEventArgs(routedEvent, this));
            return button;
        }

        private void ShowPage()
        {
            // With CurrentPage "3" and TotalPage "10", the text reads "3 / 10".
            _PageText.Text = _CurrentPage + " / " + _TotalPage;
        }
    }
}
