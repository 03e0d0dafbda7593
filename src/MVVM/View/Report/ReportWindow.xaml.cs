/*
 * Code-behind for a borderless report window that shows the connected server's display name and
 * user name, keeps a chat message list scrolled to its newest entry, and switches between a
 * tickets view and a reports view. The constructor publishes the window in the static INSTANCE so
 * other code can reach it. Window buttons and header clicks pass their state changes on to static
 * members of ReportViewModel: Notify, SetTicketView and DestroyCurrentView.
 */
using CallAdmin.Core.Current;
using CallAdmin.MVVM.Model.Report;
using CallAdmin.MVVM.ViewModel.Report;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CallAdmin.MVVM.View.Report {
    /// <summary>
    /// Interaction logic for ReportWindow.xaml
    /// </summary>
    public partial class ReportWindow : Window {

        /// <summary>
        /// Every construction overwrites this, so it refers to the most recently created window,
        /// even after that window has been hidden.
        /// </summary>
        public static ReportWindow INSTANCE;

        public ReportWindow() {
            InitializeComponent();

            INSTANCE = this;

            // These are the fallbacks when CurrentServer holds no server: the header reads
            // Disconnected and the user label stays empty.
            string serverName = "Disconnected";
            string userName = "";

            if (CurrentServer.GetInstance().Server != null) {
                serverName = CurrentServer.GetInstance().Server.Server.DisplayName;
                userName = CurrentServer.GetInstance().Server.Server.UserName;
            }

            ServerName.Content = serverName;
            UserName.Content = userName;

            // This is forced so the offset check is skipped. If the list's template has not yet
            // produced a ScrollViewer, GetScrollViewer returns null and nothing happens.
            ScrollToBottom(true);

        }

        /// <summary>
        /// Scrolls only when the view already sits at the bottom (VerticalOffset equals
        /// ScrollableHeight) or when force is true. A user reading older messages is therefore not
        /// pulled down. It also selects the last item; with an empty list the index becomes -1,
        /// which clears the selection.
        /// </summary>
        public void ScrollToBottom(bool force = false) {
            ScrollViewer scrollViewer = GetScrollViewer(ChatMessages);

            if (scrollViewer != null && (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight || force)) {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight);
                ChatMessages.SelectedIndex = ChatMessages.Items.Count - 1;
                ChatMessages.ScrollIntoView(ChatMessages.SelectedItem);
            }
        }

        /// <summary>
        /// Searches the visual tree depth-first, starting with depObj itself, and returns the first
        /// ScrollViewer it finds, or null when there is none.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject depObj) {
            if (depObj is ScrollViewer) { return depObj as ScrollViewer; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++) {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = GetScrollViewer(child);
                if (result != null) {
                    return result;
                }
            }
            return null;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                DragMove();
            }
        }

        private void Minimize_Click(object sender, RoutedEventArgs e) {
            WindowState = WindowState.Minimized;
            // Minimizing and hiding set Notify to true, while maximizing or restoring sets it to
            // false.
            ReportViewModel.Notify = true;
        }

        private void Maximize_Click(object sender, RoutedEventArgs e) {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            ReportViewModel.Notify = false;
        }

        private void Exit_Click(object sender, RoutedEventArgs e) {
            ReportViewModel.Notify = true;
            // Hides instead of closing, so the window object and INSTANCE stay valid and the
            // window can be shown again.
            Hide();
        }

        private void TicketsTitle_MouseDown(object sender, MouseButtonEventArgs e) {
            TicketsTitle.Foreground = new SolidColorBrush(Colors.White);
            ReportsTitle.Foreground = new SolidColorBrush(Colors.Gray);
            // The filter text is cleared before the view is switched, so the newly selected view
            // starts unfiltered.
            FilterBox.Text = "";
            ReportViewModel.SetTicketView(true);
        }

        private void ReportsTitle_MouseDown(object sender, MouseButtonEventArgs e) {
            TicketsTitle.Foreground = new SolidColorBrush(Colors.Gray);
            ReportsTitle.Foreground = new SolidColorBrush(Colors.White);
            FilterBox.Text = "";
            ReportViewModel.SetTicketView(false);
        }

        private void Border_MouseDown_1(object sender, MouseButtonEventArgs e) {
            ReportViewModel.DestroyCurrentView();
        }
    }
}
