/*
 * Code-behind for a console panel. The constructor publishes itself through the static INSTANCE
 * and disables CommandSender when CurrentServer has no Server. ScrollToBottom finds the
 * ScrollViewer inside ConsoleMessages and keeps the newest message in view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CallAdmin.Core.Current;

namespace CallAdmin.MVVM.View.Admin
{
    public partial class AdminView : UserControl
    {
        public static AdminView INSTANCE;

        public AdminView()
        {
            InitializeComponent();
            INSTANCE = this;

            if (CurrentServer.GetInstance().Server == null)
            {
                CommandSender.IsEnabled = false;
            }
        }

        public void ScrollToBottom()
        {
            var scrollViewer = GetScrollViewer(ConsoleMessages);
            // New items are followed only when the view already sits at the end, so a user reading
            // older lines is not pulled down. Selecting the last item and scrolling to it is what
            // moves the view.
            if (scrollViewer != null && scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)
            {
                ConsoleMessages.SelectedIndex = ConsoleMessages.Items.Count - 1;
                ConsoleMessages.ScrollIntoView(ConsoleMessages.SelectedItem);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found, or null
        /// when there is none.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject depObj)
        {
            if (depObj is ScrollViewer)
                return depObj as ScrollViewer;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }

            return null;
        }
    }
}
