/*
 * Runs the application's main window. At construction it sends all console output through an
 * AppLogger into runtime.log, may turn on a themed mode chosen by a folder check and a random
 * roll, and sets up an auto-updater that swaps the executable and exits the app. On load it opens
 * the SQLite helper and either plays a startup sound or schedules a timed glitch sequence. It also
 * installs a Closing handler that backs up database.db, files runtime.log by date and shuts down.
 * A one-second timer files the log whenever the day changes, IsMonika blocks exit and minimize
 * while set, and exitHandled stops the exit work from running twice.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CallAdmin.Core;
using CallAdmin.Core.Audio;
using CallAdmin.Core.Data;
using CallAdmin.Core.Logger;
using CallAdmin.Core.Scheduler;
using NetSparkleUpdater;
using Color = System.Windows.Media.Color;
using Timer = System.Timers.Timer;
using Window = System.Windows.Window;
using File = System.IO.File;

namespace CallAdmin
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by the constructor so that the static Glitch method can reach this window's
        /// controls.
        /// </summary>
        private static MainWindow INSTANCE;

        /// <summary>
        /// When true, the themed mode is active: exit, minimize and closing are refused, and OnLoad
        /// schedules the glitch sequence.
        /// </summary>
        public static bool IsMonika = false;
        /// <summary>
        /// Static player, created when the type is first used, and played in OnLoad when the themed
        /// mode is on.
        /// </summary>
        public static AudioPlayer MonikaPlayer = new AudioPlayer("sayonara");
        
        /// <summary>
        /// True only when a matching folder was found at startup. It gates the extra log lines in
        /// the constructor and the one-time effect in Glitch.
        /// </summary>
        private static bool HasMonika = false;
        
        /// <summary>
        /// Captured at field initialisation, before the constructor calls Console.SetOut, so it
        /// still holds the console's own writer.
        /// </summary>
        private readonly TextWriter original = Console.Out;

        /// <summary>
        /// Appends to runtime.log in the working directory. CheckDayChange replaces it each time
        /// the day changes, and the exit paths close it before the file is moved.
        /// </summary>
        private StreamWriter writer;
        /// <summary>
        /// Synchronized wrapper around writer; this is the writer handed to AppLogger.
        /// </summary>
        private TextWriter logWriter;

        /// <summary>
        /// The day the current runtime.log belongs to; CheckDayChange compares the date against it.
        /// </summary>
        private DateTime today = DateTime.Now;
        
        private AppLogger applicationLogger;

        /// <summary>
        /// Set once the updater's exit has backed up and filed the log, so the Closing handler that
        /// its Shutdown raises does not do it again.
        /// </summary>
        private bool exitHandled = false;

        /// <summary>
        /// Button the pointer was last over. It makes the hover sound play once per entry rather
        /// than on every mouse move.
        /// </summary>
        private static Button lastOverButton = null;

        public MainWindow()
        {
            INSTANCE = this;

            // Opened in append mode, so text left from an earlier run that was not filed away is
            // kept.
            writer = new StreamWriter("runtime.log", true);
            logWriter = TextWriter.Synchronized(writer);
            applicationLogger = new AppLogger(logWriter, original);
            // From here on, every Console.WriteLine in this class goes to applicationLogger.
            Console.SetOut(applicationLogger);
            
            writer.AutoFlush = true;
            
            int roll = 100;
            
            string[] cmdLine = Environment.GetCommandLineArgs();
            if (!cmdLine.Contains("-debug"))
            {
                // Folder under the roaming application-data directory whose subfolders decide
                // whether the themed mode can start.
                string ddlc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenPy");
                if (Directory.Exists(ddlc))
                {
                    string searchPattern = "^(DDLC|Monika)";
                    // Keeps only top-level subfolders whose names start with one of the two
                    // prefixes in the pattern, compared without regard to case.
                    string[] allPaths = Directory.GetDirectories(ddlc, "*", SearchOption.TopDirectoryOnly).Where(path => Regex.IsMatch(Path.GetFileName(path), searchPattern, RegexOptions.IgnoreCase)).ToArray();

                    if (allPaths.Length > 0)
                    {
                        HasMonika = true;
                        
                        Random randomGenerator = new Random();
                        // Next(0, 100) returns 0 to 99, so a roll of 99 means 1 chance in 100.
                        // "-monika" forces it, but only when a matching folder exists, and
                        // "-debug" skips the whole check. The roll is kept for the log line
                        // below, and stays 100 when no roll happens.
                        IsMonika = (roll = randomGenerator.Next(0, 100)) >= 99 || cmdLine.Contains("-monika");
                        if (IsMonika)
                        {
                            // Shows its dialogs modally here, before InitializeComponent, so the
                            // main window is not built until the dialog is dismissed.
                            BuildMonika();
                        }
                    }
                }
            }
            
            InitializeComponent();
            

            // Takes the icon associated with the entry assembly's file; it is used as the image in
            // the updater's dialogs.
            System.Drawing.Icon ico = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName);
            // Configured to check Ed25519 signatures of software downloads only. Downloads go to
            // an update folder beside the executable.
            SparkleUpdater updater = new SparkleUpdater("https://updates.example/calladmin/appcast.xml",
                new NetSparkleUpdater.SignatureVerifiers.Ed25519Checker(NetSparkleUpdater.Enums.SecurityMode.OnlyVerifySoftwareDownloads,
                    "YOUR_ED25519_PUBLIC_KEY", "NetSparkle_Ed25519.pub", false, 26214400))
            {
                UIFactory = new NetSparkleUpdater.UI.WPF.UIFactory(NetSparkleUpdater.UI.WPF.IconUtilities.ToImageSource(ico)),
                
                RelaunchAfterUpdate = true,
                ShowsUIOnMainThread = true,
                TmpDownloadFilePath = AppDomain.CurrentDomain.BaseDirectory + "update"
            };

            updater.SecurityProtocolType = SecurityProtocolType.Tls12;
            updater.StartLoop(true, true);
            updater.LogWriter = applicationLogger;

            // The path where DownloadFinished parks the replaced executable. It is deleted here on
            // the next start so that the next update can move a file to the same name.
            string updateFileDir = AppDomain.CurrentDomain.BaseDirectory + "update\\CallAdmin.update";
            if (File.Exists(updateFileDir))
            {
                Console.WriteLine("Removing old version file");
                File.Delete(updateFileDir);
            }
            
            // Puts the downloaded build in place. The running CallAdmin.exe is moved aside to
            // CallAdmin.update, then the downloaded CallAdmin.exe from the update folder takes its
            // name.
            updater.DownloadFinished += (x, cancellable) =>
            {
                Console.WriteLine("Trying to update .exe file from " + updater.TmpDownloadFilePath);
                // This is CallAdmin.exe in the update folder beside the running executable.
                string updatedExe = Path.Combine(updater.TmpDownloadFilePath, "CallAdmin.exe");
                Console.WriteLine("Preparing to update from " + updatedExe);

                File.Move(AppDomain.CurrentDomain.BaseDirectory + "CallAdmin.exe", updateFileDir);
                File.Move(updatedExe, AppDomain.CurrentDomain.BaseDirectory + "CallAdmin.exe");
            };

            // Raised when the updater is about to exit. Because Shutdown is called here, the
            // Closing handler sees exitHandled set and skips its own backup and log filing.
            updater.PreparingToExit += (x, cancellable) =>
            {
                // The updater exits the app here, so the backup and log filing of the normal close
                // path are done here, and exitHandled keeps that path from doing them again.
                BackupDatabase();
                
                Console.WriteLine("Boop");
                writer.Close();
                // writer is closed first so that runtime.log is no longer held open when
                // CloseLogFile reads or moves it.
                CloseLogFile();
                exitHandled = true;
                
                AudioPlayer player = new AudioPlayer("goodbye");
                player.Play();
                
                Application.Current.Shutdown();
            };
            
            Console.WriteLine("CallAdmin initialized at " + Directory.GetCurrentDirectory());
            // The extra lines are logged only when a matching folder exists. When the themed mode
            // is off, the value logged is the roll that did not reach 99.
            if (HasMonika)
            {
                if (IsMonika)
                {
                    Console.WriteLine("CallAmona detected you don't spend enough time whits reso. Monika: (mmommoooiiiinnniiikaa)");
                }
                else
                {
                    Console.WriteLine("CallAdmin detected illegal access to one of its resources. Resources affected: MonKA (monitor kernel access)");
                    Console.WriteLine("Amount of data saved against the illegal access: " + roll);
                }
            }
            
            // Registered as a class handler, so every preview mouse move over the window reaches
            // OnPreviewMouseMove, whichever element is under the pointer.
            EventManager.RegisterClassHandler(typeof(MainWindow), Mouse.PreviewMouseMoveEvent, new RoutedEventHandler(OnPreviewMouseMove));

            var ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            // Shows the file version of the executing assembly under the name, on a second line.
            ApplicationName.Text = "CallAdmin\nv" + ver;
        }

        /**
         * Invoked when the mouse moves over the window
         *
         * @param sender the event sender
         * @param args the event arguments
         */
        private static void OnPreviewMouseMove(object sender, RoutedEventArgs args)
        {
            // Walks up from the element under the pointer to the nearest Button.
            // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so the walk stops with
            // null at any other kind of element.
            DependencyObject parent = (DependencyObject) args.OriginalSource;
            while (parent != null && !(parent is Button))
            {
                if (parent is Visual || parent is System.Windows.Media.Media3D.Visual3D)
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                else
                {
                    parent = null;
                }
            }

            if (parent != null)
            {
                Button b = parent as Button;
                // No sound is played when the button does not report the pointer over it, or when
                // it is the button already recorded.
                if (!b.IsMouseOver || lastOverButton == b) return; //Mouse is dragged maybe?
                    
                lastOverButton = b;
                AudioPlayer soundEffect = new AudioPlayer("ui_hover");
                soundEffect.Play();
                return;
            }
            
            // The pointer is over no button. If it just left one, the leave sound plays once and
            // the record is cleared, so later moves stay silent.
            if (lastOverButton != null)
            {
                AudioPlayer soundEffect = new AudioPlayer("ui_out");
                soundEffect.Play();
                lastOverButton = null;
            }
        }

        /// <summary>
        /// Invoked when window is loaded
        /// </summary>
        /// <param name="sender">The window</param>
        /// <param name="e">The event arguments</param>
        public void OnLoad(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Beep!");
            // Subscribed before the helper is created, so the handler is attached before anything
            // the new helper raises. Each time it fires, a database restore point is made.
            SQLiteHelper.OnAvailable += (e1, s) =>
            {
                Console.WriteLine("Stablished SQLite connection successfully");
                BackupDatabase();
            };

            SQLiteHelper helper = new SQLiteHelper();

            if (IsMonika)
            {
                MonikaPlayer.Play();
                
                string resourceName = "CallAdmin.Images.monika.png";
                using System.IO.Stream imageStreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = imageStreamSource;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();

                ImageBrush sayonBrush = new ImageBrush(bitmap);
                
                // The original brushes are saved now so the timed steps below can switch back and
                // forth between them and the image look.
                Brush originalBackground = BorderMainUI.Background;
                Brush originalDraggable = DragBorder.Background;
                
                SolidColorBrush transparent = new SolidColorBrush(Colors.Transparent);
                
                SolidColorBrush exitColor = new SolidColorBrush();
                SolidColorBrush minColor = new SolidColorBrush();
                exitColor.Color = System.Windows.Media.Colors.Blue;
                minColor.Color = Colors.Black;
                
                Brush originalExit = ExitBtn.Background;
                Brush originalMin = MinBtn.Background;

                // Fires once, about twelve seconds after load. Everything in its handler runs on a
                // timer thread, which is why each UI change goes through Dispatcher.Invoke.
                Timer detonator = new Timer(12000) { AutoReset = false };
                detonator.Elapsed += (detonatorSender, detonatorArgs) =>
                {
                    // Five wrappers, given 1000, 1200, 1500, 1750 and 2000, alternate between the
                    // image look and the saved look. The image look comes first and last, and the
                    // exit button is shown or hidden at each step.
                    new TimerWrapper(1000).OnFinish(() =>
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // GenerateString puts three random characters between the words.
                                // The title text also gets a random colour, with each channel from
                                // 0 to 254.
                                ApplicationName.Text = "Just" + GenerateString() + "Monika";

                                Random random = new Random();
                                byte r = Convert.ToByte(random.Next(255));
                                byte g = Convert.ToByte(random.Next(255));
                                byte b = Convert.ToByte(random.Next(255));

                                Color color = Color.FromRgb(r, g, b);
                                ApplicationName.Foreground = new SolidColorBrush(color);
                                BorderMainUI.Background = sayonBrush;

                                ExitBtn.Background = exitColor;
                                MinBtn.Background = minColor;
                                DragBorder.Background = transparent;
                                ExitBtn.Visibility = Visibility.Visible;
                            });
                        }
                        catch (TaskCanceledException)
                        {
                            // Funny, just ignore it
                        }
                    }).AutoReset(false)
                        .Start();

                    new TimerWrapper(1200)
                        .OnFinish(() =>
                        {
                            try
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ApplicationName.Text = GenerateString() + "\nCallAdmin";

                                    Random random = new Random();
                                    byte r = Convert.ToByte(random.Next(255));
                                    byte g = Convert.ToByte(random.Next(255));
                                    byte b = Convert.ToByte(random.Next(255));

                                    Color color = Color.FromRgb(r, g, b);
                                    ApplicationName.Foreground = new SolidColorBrush(color);
                                    BorderMainUI.Background = originalBackground;
                                    ExitBtn.Background = originalExit;
                                    MinBtn.Background = originalMin;
                                    DragBorder.Background = originalDraggable;
                                    ExitBtn.Visibility = Visibility.Hidden;
                                });
                            }
                            catch (TaskCanceledException)
                            {
                                // Funny, just ignore it
                            }
                        }).Start();

                    new TimerWrapper(1500)
                        .OnFinish(() =>
                        {
                            try
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ApplicationName.Text = "Monika\n" + GenerateString();

                                    Random random = new Random();
                                    byte r = Convert.ToByte(random.Next(255));
                                    byte g = Convert.ToByte(random.Next(255));
                                    byte b = Convert.ToByte(random.Next(255));

                                    Color color = Color.FromRgb(r, g, b);
                                    ApplicationName.Foreground = new SolidColorBrush(color);

                                    BorderMainUI.Background = sayonBrush;
                                    ExitBtn.Background = exitColor;
                                    MinBtn.Background = minColor;
                                    DragBorder.Background = transparent;
                                    ExitBtn.Visibility = Visibility.Visible;
                                });
                            }
                            catch (TaskCanceledException)
                            {
                                // Funny, just ignore it
                            }
                        }).Start();

                    new TimerWrapper(1750).OnFinish(() =>
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ApplicationName.Text = "Just\n" + GenerateString();

                                Random random = new Random();
                                byte r = Convert.ToByte(random.Next(255));
                                byte g = Convert.ToByte(random.Next(255));
                                byte b = Convert.ToByte(random.Next(255));

                                Color color = Color.FromRgb(r, g, b);
                                ApplicationName.Foreground = new SolidColorBrush(color);

                                BorderMainUI.Background = originalBackground;
                                ExitBtn.Background = originalExit;
                                MinBtn.Background = originalMin;
                                DragBorder.Background = originalDraggable;
                                ExitBtn.Visibility = Visibility.Visible;
                            });
                        }
                        catch (TaskCanceledException)
                        {
                            // Funny, just ignore it
                        }
                    }).Start();

                    new TimerWrapper(2000).OnFinish(() =>
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ApplicationName.Text = GenerateString() + "\nMonika";


                                Random random = new Random();
                                byte r = Convert.ToByte(random.Next(255));
                                byte g = Convert.ToByte(random.Next(255));
                                byte b = Convert.ToByte(random.Next(255));

                                Color color = Color.FromRgb(r, g, b);
                                ApplicationName.Foreground = new SolidColorBrush(color);

                                BorderMainUI.Background = sayonBrush;
                                ExitBtn.Background = exitColor;
                                MinBtn.Background = minColor;
                                DragBorder.Background = transparent;
                                ExitBtn.Visibility = Visibility.Hidden;
                            });
                        }
                        catch (TaskCanceledException)
                        {
                            // Funny, just ignore it
                        }
                    }).Start();

                    // The timer given 37000 logs a line and plays the monika sound shortly before
                    // the timer given 40000 closes the window.
                    new TimerWrapper(37000)
                        .OnFinish(() =>
                        {
                            Console.WriteLine("An illegal AccmOOONiKAA detected and apPLjUst mOni will end");
                            AudioPlayer player = new AudioPlayer("monika");
                            player.Play();
                        }).AutoReset(false).Start();
                    
                    new TimerWrapper(40000)
                        .OnFinish(() =>
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Must be cleared before Close, otherwise the Closing handler
                                // would see the themed mode and cancel. With it cleared, the close
                                // goes through the normal backup, log filing and shutdown.
                                IsMonika = false;
                                Close();
                            });
                        }).AutoReset(false).Start();
                };
                
                detonator.Start();

                // Undoes any minimize while in the themed mode, including one not made through
                // OnWindowMinimize.
                StateChanged += (stateSender, stateArgs) =>
                {
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal; //Monika can't be minimized
                        MessageBox.Show("Trying hacky methods uh? Stay a bit more with me", "Monika");
                    }
                };
            }
            else
            {
                AudioPlayer startup = new AudioPlayer("startup");
                startup.Play();
            }

            Closing += (closeSender, closeArgs) =>
            {
                // Closing is cancelled while IsMonika is true. Otherwise the backup and log filing
                // run unless the updater's exit has already done them.
                if (IsMonika)
                {
                    closeArgs.Cancel = true;
                    MessageBox.Show("Trying hacky methods uh? Don't exit yet please :(", "Monika");
                }
                else if (!exitHandled)
                {
                    BackupDatabase();
                    
                    Console.WriteLine("Boop");
                    writer.Close();
                    CloseLogFile();
                    
                    AudioPlayer player = new AudioPlayer("goodbye");
                    player.Play();
                    
                    Application.Current.Shutdown();
                }
            };

            // AutoReset is left at its default, so CheckDayChange runs about every second on a
            // timer thread.
            Timer dayChange = new Timer
            {
                Interval = 1000
            };
            
            dayChange.Elapsed += CheckDayChange;
            dayChange.Start();
        }

        /// <summary>
        /// Drags the window when it's possible
        /// </summary>
        /// <param name="sender">The container</param>
        /// <param name="e">The event arguments</param>
        public void DragWithHeader(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held down, so presses of other buttons
            // return early.
            if (e.ChangedButton != MouseButton.Left) return;
            DragMove();
        }

        public void OnWindowExit(object sender, RoutedEventArgs e)
        {
            // While in the themed mode the exit button only shows a message. Otherwise Close runs
            // the Closing handler, then Shutdown is called.
            if (IsMonika)
            {
                MessageBox.Show("It's not time to leave", "Monika");
            }
            else
            {
                Close();
                Application.Current.Shutdown();
            }
        }
        
        public void OnWindowMinimize(object sender, RoutedEventArgs e)
        {
            if (IsMonika)
            {
                MessageBox.Show("Stay here a bit more <3", "Monika");
            }
            else
            {
                WindowState = WindowState.Minimized;
            }
        }
        
        public static void Glitch(bool force = false)
        {
            // Runs once per user setting: only when the saved flag is false and a matching folder
            // was found. force skips that check and leaves the flag unchanged, so forced calls can
            // repeat.
            if ((!Properties.Settings.Default.isMonikaExistent && HasMonika) || force)
            {
                if (!force)
                {
                    Properties.Settings.Default.isMonikaExistent = true;
                    Properties.Settings.Default.Save();
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    string resourceName = "CallAdmin.Images.monika.png";
                    AudioPlayer glitch = new AudioPlayer("glitch3");
                    glitch.Play();

                    System.IO.Stream imageStreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = imageStreamSource;
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();

                    ImageBrush sayonBrush = new ImageBrush(bitmap);
                
                    // The current brushes are saved before the image look is applied; the 500 ms
                    // timer below puts them back.
                    Brush originalBackground = INSTANCE.BorderMainUI.Background;
                    Brush originalDraggable = INSTANCE.DragBorder.Background;
                
                    SolidColorBrush transparent = new SolidColorBrush(Colors.Transparent);
                
                    SolidColorBrush exitColor = new SolidColorBrush();
                    SolidColorBrush minColor = new SolidColorBrush();
                    exitColor.Color = System.Windows.Media.Colors.Blue;
                    minColor.Color = Colors.Black;
                
                    Brush originalExit = INSTANCE.ExitBtn.Background;
                    Brush originalMin = INSTANCE.MinBtn.Background;
                    
                    INSTANCE.BorderMainUI.Background = sayonBrush;
                    INSTANCE.ExitBtn.Background = exitColor;
                    INSTANCE.MinBtn.Background = minColor;
                    INSTANCE.DragBorder.Background = transparent;

                    // Fires once, since AutoReset is set to false before Start. It returns the
                    // four controls to their saved brushes on the UI thread.
                    Timer glitcher = new Timer(500);
                    glitcher.Elapsed += (sender, args) =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            INSTANCE.BorderMainUI.Background = originalBackground;
                            INSTANCE.ExitBtn.Background = originalExit;
                            INSTANCE.MinBtn.Background = originalMin;
                            INSTANCE.DragBorder.Background = originalDraggable;
                        });
                    };

                    glitcher.AutoReset = false;
                    glitcher.Start();
                });
            }
        }

        /// <summary>
        /// Checks if the date has changed
        /// </summary>
        private void CheckDayChange(object sender, ElapsedEventArgs e)
        {
            // Only the day of the month is compared, which is enough to catch a change from one
            // day to the next. For example, going from the 31st to the 1st, 31 differs from 1, so
            // the 31st's log is filed.
            DateTime now = DateTime.Today;
            if (now.Day != today.Day)
            {
                // The ended day is kept so the log is filed under the date it covers, not the new
                // one.
                DateTime ended = today;
                today = now;
                // Runs on the UI thread, where the Closing handler also closes writer, so the two
                // cannot touch the log at the same moment.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Console.WriteLine("Boop");
                    writer.Close();
                    CloseLogFile(ended);

                    writer = new StreamWriter("runtime.log", true);
                    logWriter = TextWriter.Synchronized(writer);
                    writer.AutoFlush = true;

                    // The logger is switched to the new writer. Without this it would keep writing
                    // to the closed one.
                    applicationLogger.LogWriter = logWriter;
                });
            }
        }

        /// <summary>
        /// Backup the database
        /// </summary>
        private void BackupDatabase()
        {
            DateTime today = DateTime.Now;
            
            // Backups go in database, then a folder for the year and a folder for the full month
            // name in the current culture.
            string date = Path.Combine("database", today.ToString("yyyy"), today.ToString("MMMM"));
            // The name is two-digit day, then the hour on a 24-hour clock, minute and second, e.g.
            // "dd HH mm ss" gives eight digits plus ".db". File.Copy does not overwrite, so an
            // existing copy with the same name makes it throw.
            string saveCopy = Path.Combine(date, today.ToString("dd") + today.ToString("HH") + today.ToString("mm") + today.ToString("ss") + ".db");

            Directory.CreateDirectory(date);
            // Copies database.db from the working directory as it is at the moment of the call.
            File.Copy("database.db", saveCopy);
            Console.WriteLine("Created database restore point at " + saveCopy);
        }

        /// <summary>
        /// Closes the application logger and appends (if exists) or saves it to the log file of day,
        /// by default the current date
        /// </summary>
        private void CloseLogFile(DateTime? day = null)
        {
            // With no argument the log is filed under the current date; CheckDayChange passes the
            // day that just ended.
            DateTime today = day ?? DateTime.Now;
            
            string date = Path.Combine("logs", today.ToString("yyyy"), today.ToString("MMMM"));
            // For example, a log for the 5th goes to logs, then the year, then the month name, in
            // a file named 05.log.
            string logFile = Path.Combine(date, today.ToString("dd") + ".log");
            
            Directory.CreateDirectory(date);

            // If the day's log already exists, for example from an earlier run that day,
            // runtime.log is added after a marker line and then deleted. Otherwise it is renamed
            // into place. Callers close writer first.
            if (File.Exists(logFile))
            {
                string newData = "---- APPENDED ----\n" + File.ReadAllText("runtime.log");
                File.AppendAllText(logFile, newData);
                File.Delete("runtime.log");
            }
            else
            {
                File.Move("runtime.log", logFile);
            }
        }

        /// <summary>
        /// Builds a three-character string. Each character is a Random.Next value cast to char,
        /// which keeps only the low 16 bits.
        /// </summary>
        private string GenerateString()
        {
            char[] randomArr = new char[3];
            for (int i = 0; i < 3; i++)
            {
                Random random = new Random();
                randomArr[i] = (char)random.Next();
            }

            return new string(randomArr);
        }

        /// <summary>
        /// Shows two message boxes and then a modal window with three choices. Hovering Natsuki or
        /// Yuri relabels the buttons so the hovered one reads Monika, and leaving restores the
        /// labels.
        /// </summary>
        private void BuildMonika()
        {
            MessageBox.Show("Just Monika", "Sayonara", MessageBoxButton.OK);
            MessageBox.Show("Monika", "Monika", MessageBoxButton.OK);
            
            Window customMessageBox = null;
            
            // Every button's command closes the dialog, so any choice, including the default
            // Monika button, ends it the same way.
            var natsuki = new Button
            {
                Content = "Natsuki",
                IsDefault = false,
                Margin = new Thickness(5),
                Padding = new Thickness(5),
                Command = new RelayCommand(w =>
                {
                    w = true;
                    customMessageBox.Close();
                }, w => true),
                CommandParameter = null
            };
            var yuri = new Button
            {
                Content = "Yuri",
                IsDefault = false,
                Margin = new Thickness(5),
                Padding = new Thickness(5),
                Command = new RelayCommand(w =>
                {
                    w = true;
                    customMessageBox.Close();
                }, w => true),
                CommandParameter = null
            };
            var monika = new Button
            {
                Content = "Monika",
                IsDefault = true,
                Margin = new Thickness(5),
                Padding = new Thickness(5),
                Command = new RelayCommand(w =>
                {
                    w = true;
                    customMessageBox.Close();
                }, w => true),
                CommandParameter = null
            };

            natsuki.MouseEnter += (sender, e) =>
            {
                natsuki.Content = "Monika";
                yuri.Content = "Natsuki";
                monika.Content = "Yuri";
            };
            natsuki.MouseLeave += (sender, e) =>
            {
                natsuki.Content = "Natsuki";
                yuri.Content = "Yuri";
                monika.Content = "Monika";
            };
            
            yuri.MouseEnter += (sender, e) =>
            {
                yuri.Content = "Monika";
                natsuki.Content = "Yuri";
                monika.Content = "Natsuki";
            };
            yuri.MouseLeave += (sender, e) =>
            {
                yuri.Content = "Yuri";
                natsuki.Content = "Natsuki";
                monika.Content = "Monika";
            };

            // customMessageBox is assigned only here, after the button commands that close it are
            // built. Those commands can run only once the dialog is shown.
            customMessageBox = new Window
            {
                Title = "Who will you be with on weekends?",
                Content = new StackPanel {Children = {new TextBlock {Text = "Just Monika Just Monika Just Monika Just Monika Just Monika Just Monika"}, monika, natsuki, 
                    yuri}, Margin=new Thickness(10)},
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            // Blocks until the dialog is closed, which also holds up the constructor that called
            // this method.
            customMessageBox.ShowDialog();
            customMessageBox.Close();
        }
    }
}
