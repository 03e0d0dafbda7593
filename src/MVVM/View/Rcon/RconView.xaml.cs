/*
 * Colors the text in the Rcon view's ChatMessages list. A one-millisecond timer calls
 * ApplyTextColors, which moves onto the UI thread, finds every Label in the list's visual tree and
 * rewrites each message label's string into a TextBlock of colored runs chosen by '&' codes. A
 * label's position among its siblings decides its role: 0 is the time and 1 the message. Each
 * message is revealed together with the time label found before it. INSTANCE holds the newest
 * view, and an older view's timer stops once it has been replaced.
 */
using CallAdmin.MVVM.ViewModel.Game;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Timers;
using System.Text;

namespace CallAdmin.MVVM.View.Rcon
{
    /// <summary>
    /// Interaction logic for RconView.xaml
    /// </summary>
    public partial class RconView : UserControl
    {
        /// <summary>
        /// Newest RconView; each tick of a view's timer compares against it and stops that timer
        /// once another view has taken its place.
        /// </summary>
        public static RconView? INSTANCE;
        public RconView()
        {
            INSTANCE = this;
            
            // Creates the XAML-declared controls, including ChatMessages, which the timer pass and
            // ScrollToBottom depend on.
            InitializeComponent();
            
            if(INSTANCE != null && INSTANCE != this)
            {
                foreach (var item in INSTANCE.ChatMessages.Items)
                {
                    Console.WriteLine("Restoring item: " + item?.ToString());
                    this.ChatMessages.Items.Add(item);
                }
            }
            // Timer to track for new messages
            System.Timers.Timer timer = new System.Timers.Timer(1);
            // Elapsed fires on a thread-pool thread every millisecond, so control access is left
            // to ApplyTextColors, which marshals to the UI thread.
            timer.Elapsed += (a, b) =>
            {
                // Once a newer view owns INSTANCE, this view stops polling for good; nothing here
                // starts the timer again.
                if (INSTANCE != this)
                {
                    timer.Stop();
                    return;
                }
                // Called on every tick so new output is colored soon after it is added; labels
                // already converted are skipped inside ApplyColorCodesToLabel.
                ApplyTextColors();
            };
            timer.Start();
        }

        /// <summary>
        /// Keeps following new output only while the list is scrolled to its end, that is when the
        /// offset equals ScrollableHeight; otherwise the user's scroll position is left alone. If
        /// no ScrollViewer exists under ChatMessages, nothing happens.
        /// </summary>
        public void ScrollToBottom()
        {
            ScrollViewer scrollViewer = GetScrollViewer(ChatMessages);
            if (scrollViewer != null && scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)
            {
                // The last item is selected so ScrollIntoView has a target, which also moves the
                // list's selection.
                ChatMessages.SelectedIndex = ChatMessages.Items.Count - 1;
                ChatMessages.ScrollIntoView(ChatMessages.SelectedItem);
            }
        }

        /// <summary>
        /// Depth-first search starting with depObj itself and going through its children in order;
        /// it returns the first ScrollViewer it reaches, or null if none is present.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject depObj)
        {
            if (depObj is ScrollViewer)
                return (ScrollViewer)depObj;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Passes each direct child of depObj to FindSubs and joins the results in child order. The
        /// direct children are not tested themselves, so a Label placed directly under depObj is
        /// skipped. ApplyTextColors relies on this order so that a row's time label comes before
        /// its message.
        /// </summary>
        private static WrappedLabel[] GetLabels(DependencyObject depObj)
        {
            var toReturn = new ObservableCollection<WrappedLabel>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var result = FindSubs(VisualTreeHelper.GetChild(depObj, i));
                if (result.Length > 0)
                {
                    foreach (var line in result)
                    {
                        toReturn.Add(line);
                    }
                }

            }
            return toReturn.ToArray();
        }

        /// <summary>
        /// Recursively collects every Label below depObj in depth-first order. Each one is wrapped
        /// with i, its index among its own siblings, which decides whether it is treated as time or
        /// message. The walk does not descend into a Label, so the TextBlock later placed inside
        /// one is not searched. For example, a row panel holding two Labels yields indexes 0 and 1.
        /// </summary>
        private static WrappedLabel[] FindSubs(DependencyObject depObj)
        {
            var toReturn = new ObservableCollection<WrappedLabel>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                if (child is Label label)
                {
                    // i counts siblings under the same parent only, so labels in separate rows
                    // both start again at 0.
                    toReturn.Add(new WrappedLabel(i, label));
                }
                else
                {
                    var result = FindSubs(child);
                    if (result.Length > 0)
                    {
                        foreach (var line in result)
                        {
                            toReturn.Add(line);
                        }
                    }
                }
            }
            return toReturn.ToArray();
        }

        /// <summary>
        /// Performs the formatting on the UI thread through Dispatcher.Invoke, blocking the timer
        /// thread until the pass completes. The pass is skipped when there is no current WPF
        /// Application. Dispatcher.Invoke throws TaskCanceledException when the dispatcher shuts
        /// down while the call is pending, and that case is ignored.
        /// </summary>
        public void ApplyTextColors()
        {
            if (System.Windows.Application.Current != null)
            {
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        var controls = GetLabels(this.ChatMessages);
                        // time carries over between iterations: each index-1 label is formatted
                        // together with the most recent index-0 label seen before it.
                        Label time = null;
                        Label message = null;
                        foreach (var control in controls)
                        {
                            // For example, indexes arriving as 0, 1, 0, 1 format two messages,
                            // each paired with the time label just before it.
                            if (control.index == 1)
                            {
                                message = control.label;
                                ApplyColorCodesToLabel(time, message);
                            }else if (control.index == 0)
                            {
                                time = control.label;
                            }
                        }
                    });
                }catch (TaskCanceledException)
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Rebuilds the message label's string as a TextBlock of Runs, starting a new run whenever
        /// '&amp;' is followed by a known code character. For example, "&amp;aok &amp;7done" yields
        /// an empty run with no color set, "ok " in #55FF55 and "done" in #AAAAAA. A label whose
        /// content is already a TextBlock returns at once, so repeated timer passes leave it
        /// unchanged.
        /// </summary>
        private void ApplyColorCodesToLabel(Label time, Label message)
        {
            var contents = message.Content;
            // This early return is what makes the per-tick calls cheap for messages already
            // colored.
            if (contents is TextBlock) return;
            string? content = contents as string;
            StringBuilder builder = new StringBuilder();
            TextBlock textBlock = new TextBlock();
            // This first run has no Foreground, so leading text keeps the inherited color. The run
            // is added, even if empty, as soon as the first code is seen.
            Run run = new Run();
            // Runs are collected first and attached in order after the whole string has been
            // scanned.
            ObservableCollection<Run> runs = new ObservableCollection<Run>();
            for (int i = 0; i < content.Length; i++)
            {
                // Only '&' begins a code; any other character is added to the current run's text
                // as is.
                if (content[i] == '&')
                {
                    // An '&' at the very end of the text has no code after it and is kept as
                    // literal text.
                    if (i + 1 < content.Length)
                    {
                        switch (content[i + 1])
                        {

                            // Each color case stores the text gathered so far in the current run,
                            // adds that run, opens a new run in the code's color, and increments i
                            // so the code character is not printed. Two codes in a row, such as
                            // "&a&b", therefore leave an empty run between them.
                            case 'a':
                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#55FF55"));
                                i++;
                                break;

                            // Closing the old run before switching keeps earlier text in its own
                            // color.
                            case 'b':
                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#55FFFF"));
                                i++;
                                break;

                            case 'c':
                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5555"));
                                i++;
                                break;
                            case 'd':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF55FF"));
                                i++;
                                break;
                            case 'e':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFF55"));
                                i++;
                                break;
                            case 'f':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                                i++;
                                break;
                            case 'r':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                // 'r' gives white, the same color as 'f', built from Colors.White
                                // instead of a hex string.
                                run = new Run();
                                run.Foreground = new SolidColorBrush(Colors.White);
                                i++;
                                break;
                            case '0':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                // Digit codes follow the same steps as the letter codes; "&0x"
                                // puts "x" in a run colored #000000.
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                                i++;
                                break;
                            case '1':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0000AA"));
                                i++;
                                break;
                            case '2':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00AA00"));
                                i++;
                                break;
                            case '3':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00AAAA"));
                                i++;
                                break;
                            case '4':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#AA0000"));
                                i++;
                                break;
                            case '5':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#AA00AA"));
                                i++;
                                break;
                            case '6':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFAA00"));
                                i++;
                                break;
                            case '7':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#AAAAAA"));
                                i++;
                                break;
                            case '8':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#555555"));
                                i++;
                                break;
                            case '9':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
                                run = new Run();
                                run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5555FF"));
                                i++;
                                break;
                            // Codes k to o are dropped along with their code character; the
                            // current run keeps collecting text in its existing color, and no
                            // other styling is applied.
                            case 'k':
                            case 'l':
                            case 'm':
                            case 'n':
                            case 'o':
                                i++;
                                break;
                            // An unrecognised code keeps the '&' as text without advancing i, so
                            // the following character is read normally next time round. Uppercase
                            // codes land here too: "&C" stays visible as typed, while "&&c" shows
                            // "&" followed by text in #FF5555.
                            default:
                                builder.Append(content[i]);
                                break;
                        }
                    }
                    else
                    {
                        builder.Append(content[i]);
                    }
                }
                else
                {
                    builder.Append(content[i]);
                }
            }
            // Adds the text after the last code only if there is any, so a string ending in a code
            // gets no empty final run. A string with no codes becomes a single run with no color
            // set, and empty text gives an empty TextBlock.
            if (run != null && builder.Length > 0)
            {
                run.Text = builder.ToString();
                runs.Add(run);
            }
            foreach (var tmp in runs)
            {
                textBlock.Inlines.Add(tmp);
            }
            // Replacing the string with the TextBlock renders the runs and marks this label as
            // finished for the check at the top.
            message.Content = textBlock;
            // The time label is revealed together with its message once formatting is done.
            time.Visibility = Visibility.Visible;
            message.Visibility = Visibility.Visible;
        }
    }
}
