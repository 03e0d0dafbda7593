/*
 * Turns the game chat list's plain-text messages into colored text. A one-millisecond timer calls
 * ApplyTextColors, which moves onto the UI thread, walks the ChatMessages visual tree for Label
 * controls and rewrites each message label's string into a TextBlock of colored runs chosen by '&'
 * codes. A label's role comes from its position among its siblings: 0 is the time, 1 the name and
 * 2 the message. The static INSTANCE points at the newest view, and each view's timer stops itself
 * once a newer view has replaced it. ScrollToBottom follows new entries only while the list is
 * already scrolled to its end.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CallAdmin.MVVM.ViewModel.Game;

namespace CallAdmin.MVVM.View.Game
{
    /// <summary>
    /// Interaction logic for GameChatView.xaml
    /// </summary>
    public partial class GameChatView : UserControl
    {
        /// <summary>
        /// Most recently constructed view; the constructor replaces it, and every timer tick
        /// compares against it to decide whether that view's timer keeps running.
        /// </summary>
        public static GameChatView? INSTANCE;
        public GameChatView()
        {
            // Reads the previous view's server selection before INSTANCE is overwritten, so a
            // rebuilt view reopens on the same entry; with no earlier view the index stays 0.
            int index = 0;
            if (INSTANCE != null) index = INSTANCE.ServerModelList.SelectedIndex;
            INSTANCE = this;

            // Creates the XAML-declared controls; ServerModelList and ChatMessages can only be
            // used after this call.
            InitializeComponent();

            if (INSTANCE != null && INSTANCE != this)
            {
                foreach (var item in INSTANCE.ChatMessages.Items)
                {
                    Console.WriteLine("Restoring item: " + item?.ToString());
                    this.ChatMessages.Items.Add(item);
                }
            }
            // Applied here rather than earlier because the list control exists only after
            // InitializeComponent.
            ServerModelList.SelectedIndex = index;
            // Timer to track for new messages
            System.Timers.Timer timer = new System.Timers.Timer(1);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so this handler never
            // touches controls itself; ApplyTextColors does the switch to the UI thread.
            timer.Elapsed += (a, b) =>
            {
                // A newer view has taken over INSTANCE, so this one is stale; stopping here ends
                // its polling, and nothing in this code restarts it.
                if (INSTANCE != this)
                {
                    timer.Stop();
                    return;
                }
                // Repeated on every tick so messages added since the last pass get colored; labels
                // converted earlier return at once inside ApplyColorCodesToLabel.
                ApplyTextColors();
            };
            timer.Start();
        }

        /// <summary>
        /// Follows new messages only when the user is already at the bottom, that is when the
        /// offset equals ScrollableHeight; a user who has scrolled up keeps their position. Nothing
        /// happens when no ScrollViewer is found under ChatMessages.
        /// </summary>
        public void ScrollToBottom()
        {
            ScrollViewer scrollViewer = GetScrollViewer(ChatMessages);
            if (scrollViewer != null && scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)
            {
                // Selecting the last item gives ScrollIntoView a target; as a side effect, this
                // also changes the list's selection.
                ChatMessages.SelectedIndex = ChatMessages.Items.Count - 1;
                ChatMessages.ScrollIntoView(ChatMessages.SelectedItem);
            }
        }

        /// <summary>
        /// Depth-first search that checks depObj itself first and then its children in order,
        /// returning the first ScrollViewer met, or null when the subtree has none.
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
        /// Hands each direct child of depObj to FindSubs and concatenates the results in child
        /// order. The direct children themselves are not tested, so a Label sitting directly under
        /// depObj is not returned. Order matters because ApplyTextColors pairs each message with
        /// the time and name labels that come before it.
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
        /// Recursively returns every Label under depObj in depth-first order. Each one is wrapped
        /// with i, its position among its own siblings, which is how ApplyTextColors tells time,
        /// name and message apart. The walk does not descend into a Label, so the TextBlock later
        /// placed inside one is never searched. For example, a row panel whose children are three
        /// Labels yields indexes 0, 1 and 2.
        /// </summary>
        private static WrappedLabel[] FindSubs(DependencyObject depObj)
        {
            var toReturn = new ObservableCollection<WrappedLabel>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                if (child is Label label)
                {
                    // i is the sibling position, not a running count across the whole tree.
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
        /// Runs the formatting pass on the UI thread through Dispatcher.Invoke, which blocks the
        /// calling timer thread until the pass finishes. With no current WPF Application the pass
        /// is skipped. Dispatcher.Invoke throws TaskCanceledException if the dispatcher shuts down
        /// while the call is pending, and that is ignored here.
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
                        // time and name carry over between iterations, so each message label is
                        // paired with the latest index-0 and index-1 labels seen before it in
                        // traversal order.
                        Label? time = null;
                        Label? name = null;
                        foreach (var control in controls)
                        {
                            // For example, labels arriving with indexes 0, 1, 2, 0, 1, 2 format
                            // two messages: the first with the first time and name, the second
                            // with the second pair.
                            if (control.index == 2)
                            {
                                // Message
                                ApplyColorCodesToLabel(time, name, control.label);
                            }else if (control.index == 0)
                            {
                                time = control.label;
                            }else if (control.index == 1)
                            {
                                name = control.label;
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
        /// Converts the label's string content into a TextBlock of Runs; each '&amp;' followed by a
        /// known code character starts a new run in that code's color. For example, "&amp;cHi
        /// &amp;aall" gives three runs: an empty one with no color set, "Hi " in #FF5555 and "all"
        /// in #55FF55. Once converted, the label returns straight away on later calls.
        /// </summary>
        private void ApplyColorCodesToLabel(Label time, Label name, Label label)
        {
            var contents = label.Content;
            // This check keeps the method from reformatting a label on every one-millisecond timer
            // tick.
            if (contents is TextBlock) return;
            string? content = contents as string;
            StringBuilder builder = new StringBuilder();
            TextBlock textBlock = new TextBlock();
            // This first run has no Foreground, so text before any code keeps the TextBlock's
            // inherited color. When a code appears, the first run is added even if it is empty.
            Run run = new Run();
            // Runs are gathered here and attached after the loop, so the TextBlock receives them
            // in source order.
            ObservableCollection<Run> runs = new ObservableCollection<Run>();
            for (int i = 0; i < content.Length; i++)
            {
                // Only '&' can start a code; every other character goes straight into the current
                // run's text.
                if (content[i] == '&')
                {
                    // A trailing '&' with nothing after it is kept as literal text.
                    if(i + 1 < content.Length)
                    {
                        switch (content[i + 1])
                        {

                            // Every color case follows the same steps. It stores the text gathered
                            // so far in the current run and adds that run, starts a new run in the
                            // code's color, then advances i past the code character so the loop's
                            // increment lands after it. Adjacent codes such as "&a&b" therefore
                            // add an empty run.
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

                            // The previous run is closed before the color changes, so a color
                            // never applies to text written before its code.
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
                                run = new Run();
                                // 'r' resets to white, the same color 'f' gives, but built from
                                // Colors.White.
                                run.Foreground = new SolidColorBrush(Colors.White);
                                i++;
                                break;
                            // Digit codes work like the letter codes; "&0x" puts "x" in a run
                            // colored #000000.
                            case '0':

                                if (run != null)
                                {
                                    run.Text = builder.ToString();
                                    runs.Add(run);
                                    builder.Clear();
                                }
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
                            // Codes k to o are removed together with their code character and
                            // change nothing else: the current run and its color continue, and no
                            // other styling is applied.
                            case 'k':
                            case 'l':
                            case 'm':
                            case 'n':
                            case 'o':
                                i++;
                                break;
                            // An unknown code keeps the '&' as text and does not advance i, so the
                            // next character is read normally on the following pass. Matching is
                            // case-sensitive, so "&x" and "&A" stay as typed, and "&&c" shows "&"
                            // and then switches to #FF5555.
                            default:
                                builder.Append(content[i]);
                                break;
                        }
                    } else
                    {
                        builder.Append(content[i]);
                    }
                }
                else
                {
                    builder.Append(content[i]);
                }
            }
            // Flushes the text after the last code. Only non-empty text is added, so a string
            // ending in a code adds no empty trailing run. A string with no codes becomes one run
            // with no color set, and an empty string gives an empty TextBlock.
            if(run != null && builder.Length > 0)
            {
                run.Text = builder.ToString();
                runs.Add(run);
            }
            foreach (var tmp in runs)
            {
                textBlock.Inlines.Add(tmp);
            }
            // Swapping the string for a TextBlock both shows the runs and marks the label as done
            // for the check at the top.
            label.Content = textBlock;
            // The time and name labels of the row are revealed together with the message once it
            // has been colored.
            time.Visibility = Visibility.Visible;
            name.Visibility = Visibility.Visible;
            label.Visibility = Visibility.Visible;
            
        }
    }
}
