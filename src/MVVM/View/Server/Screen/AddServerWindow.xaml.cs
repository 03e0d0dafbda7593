/*
 * Code-behind for a single-instance dialog that adds a new server or edits an existing
 * ServerModel. It validates the typed fields, can ping the server, and stores the result through
 * SQLiteHelper.INSTANCE. The static INSTANCE makes a second construction focus the open window and
 * return early, and each constructor's Closing handler clears it again. The parameterless
 * constructor is the add path; the ServerModel constructor fills the fields and sets _model, which
 * OnSaveServer uses to choose between inserting and updating. The static testing flag blocks both
 * a second test and saving while a ping is in flight.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;
using CallAdmin.MVVM.Model.Server;
using CallAdmin.MVVM.ViewModel.Server;
using System.Reflection;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Microsoft.Toolkit.Uwp.Notifications;
using CallAdmin.Core.Socket;
using CallAdmin.Core.Audio;
using CallAdmin.Core.Data;

namespace CallAdmin.MVVM.View.Server.Screen {
    public partial class AddServerWindow : Window {

        /// <summary>
        /// Holds the open window and is cleared by that window's Closing handler; HasInstance reads
        /// it.
        /// </summary>
        private static AddServerWindow INSTANCE;

        /// <summary>
        /// Null for a new server. Otherwise it is the model being edited, which is updated in place
        /// on save.
        /// </summary>
        private readonly ServerModel _model;

        /// <summary>
        /// Static, so it outlives each window. It is set before PingServer starts and cleared in
        /// the ping's continuation, whatever the outcome.
        /// </summary>
        private static bool testing = false;
        /// <summary>
        /// Together with the static player, this makes a reopened window resume the track instead
        /// of starting it over.
        /// </summary>
        private static bool FirstLaunch = true;
        private static AudioPlayer player = new AudioPlayer("letsaddserver");

        public AddServerWindow() {

            // Only one window is allowed: a second construction focuses the open one and returns
            // before InitializeComponent runs or any handler is attached.
            if (INSTANCE != null) {
                INSTANCE.Focus();
                return;
            }

            InitializeComponent();

            // When MainWindow.IsMonika is set, an embedded GIF becomes the background, the input
            // controls and buttons are hidden, and this window's player takes over from
            // MainWindow.MonikaPlayer. The Closing handler below reverses that audio swap.
            if (MainWindow.IsMonika) {
                // Monika watching gif as background
                string resourceName = "CallAdmin.Images.watching.gif";
                using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.CacheOption = BitmapCacheOption.OnLoad; // Needed due to closed stream then image in use
                image.EndInit();
                ImageBrush gifBrush = new ImageBrush(image);
                AddBackground.Background = gifBrush;

                ServerNameText.Visibility = Visibility.Hidden;
                ServerPortText.Visibility = Visibility.Hidden;
                ServerAddressText.Visibility = Visibility.Hidden;
                UserNameText.Visibility = Visibility.Hidden;
                UserPasswordText.Visibility = Visibility.Hidden;
                ServerColor.Visibility = Visibility.Hidden;
                ServerSSLStatus.Visibility = Visibility.Hidden;
                SaveButton.Visibility = Visibility.Hidden;
                TestButton.Visibility = Visibility.Hidden;

                // Start up audio
                MainWindow.MonikaPlayer.Pause();
                if (FirstLaunch) {
                    FirstLaunch = false;
                    player.Play();
                } else {
                    player.Resume();
                }
            }

            INSTANCE = this;
            // A new server starts with black, the same color the edit constructor falls back to.
            ServerColor.SelectedColor = Colors.Black;
            Closing += delegate (object sender, CancelEventArgs args) {
                INSTANCE = null;
                if (MainWindow.IsMonika) {
                    player.Pause();
                    MainWindow.MonikaPlayer.Resume();
                }
            };
        }

        /// <summary>
        /// Edit path: copies each field of model.Server into the controls and keeps model for
        /// OnSaveServer.
        /// </summary>
        public AddServerWindow(ServerModel model) {

            if (INSTANCE != null) {
                INSTANCE.Focus();
                return;
            }

            INSTANCE = this;

            InitializeComponent();

            _model = model;

            ServerNameText.Text = model.Server.DisplayName;
            ServerAddressText.Text = model.Server.Address;
            ServerPortText.Text = model.Server.Port.ToString();
            UserNameText.Text = model.Server.UserName;
            UserPasswordText.Password = model.Server.UserPassword;
            ServerSSLStatus.IsChecked = model.Server.UseSSL;
            // This parses the stored text, such as "#FF000000", which was saved from
            // SelectedColorText. Text that ConvertFromString cannot parse leaves black selected, as
            // for a new server, so the window still opens and its Closing handler is attached.
            try {
                ServerColor.SelectedColor = (Color)ColorConverter.ConvertFromString(model.Server.Color);
            } catch (FormatException) {
                ServerColor.SelectedColor = Colors.Black;
            }

            Closing += delegate (object sender, CancelEventArgs args) {
                INSTANCE = null;
            };
        }

        public static bool HasInstance() {
            return INSTANCE != null;
        }

        /// <summary>
        /// Lets the borderless window be moved by dragging its header with the left mouse button.
        /// </summary>
        public void DragWithHeader(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                DragMove();
            }
        }

        /// <summary>
        /// Validates only the name, address and port, because the ping does not use the user name
        /// or password.
        /// </summary>
        public void OnTestConnection(object sender, RoutedEventArgs e) {

            if (testing) {
                MessageBox.Show("We are already testing a connection", "Error");
                return;
            }

            string serverName = ServerNameText.Text;
            string serveraddress = ServerAddressText.Text;
            string serverPort = ServerPortText.Text;

            if (InvalidString(serverName)) {
                MessageBox.Show("Invalid server name provided", "Error");
                return;
            }

            if (InvalidString(serveraddress)) {
                MessageBox.Show("Invalid server address provided", "Error");
                return;
            }

            if (InvalidNumber(serverPort)) {
                MessageBox.Show("Invalid server port provided", "Error");
                return;
            }

            // This parse cannot fail because InvalidNumber has already limited the text to digits
            // in the range 1 to 65535.
            int port = int.Parse(serverPort);
            // An unchecked box and an indeterminate box both mean no SSL here.
            bool ssl = ServerSSLStatus.IsChecked == true;

            MessageBox.Show("This test connection won't verify user and password, instead, it will only check if the server is valid", "Hey you!", MessageBoxButton.OK, MessageBoxImage.Information);

            testing = true;

            // The continuation runs once the ping finishes or faults. Result is a pair: Item1
            // tells whether the server accepted the connection, and Item2 is the latency in
            // milliseconds. A faulted task has a non-null Exception and is reported as no
            // response. Every branch resets testing.
            SocketConnection.PingServer(serveraddress, port, ssl).ContinueWith(pingTask => {
                if (pingTask.Exception == null) {
                    if (pingTask.Result.Item1) {
                        MessageBox.Show($"The server is operative with a latency of {pingTask.Result.Item2}ms", "Test success", MessageBoxButton.OK, MessageBoxImage.Information);
                    } else {
                        MessageBox.Show("The server declined the connection", "Test failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                } else {
                    MessageBox.Show("The server did not give a response", "Test failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                testing = false;
            });
        }

        /// <summary>
        /// Validates the same fields as OnTestConnection plus the user name, then inserts or
        /// updates depending on _model. It awaits only the duplicate check.
        /// </summary>
        public async void OnSaveServer(object sender, RoutedEventArgs e) {

            if (testing) {
                MessageBox.Show("Please wait for the connection test to end", "System busy");
                return;
            }

            string serverName = ServerNameText.Text;
            string address = ServerAddressText.Text;
            string serverPort = ServerPortText.Text;
            // IsChecked is null only for an indeterminate checkbox. In that case an edited server
            // keeps its stored UseSSL, and a new server defaults to false.
            bool ssl = ServerSSLStatus.IsChecked ?? (_model == null ? false : _model.Server.UseSSL);
            string serverUsername = UserNameText.Text;
            string serverPassword = UserPasswordText.Password;

            if (InvalidString(serverName)) {
                MessageBox.Show("Invalid server name provided", "Error");
                return;
            }

            if (InvalidString(address)) {
                MessageBox.Show("Invalid server address provided", "Error");
                return;
            }

            if (InvalidNumber(serverPort)) {
                MessageBox.Show("Invalid server port provided", "Error");
                return;
            }

            int port = int.Parse(serverPort);

            // The user name must not be blank, but a blank password is accepted once the user
            // confirms it.
            if (InvalidString(serverUsername)) {
                MessageBox.Show("Invalid server admin provided", "Error");
                return;
            }

            if (InvalidString(serverPassword)) {
                if (MessageBox.Show("Do you really want to set empty password?", "Confirmation required", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) {
                    return;
                }
            }

            // A new server is refused when one with the same address and port is already stored;
            // the display name plays no part in this check.
            if (_model == null) {
                bool exists = await SQLiteHelper.INSTANCE.ServerExists(address, port);

                if (exists) {
                    MessageBox.Show("The specified server is already registered!", "Error");
                    return;
                }

                // The color is stored as the picker's text form, which the edit constructor parses
                // back with ColorConverter. The window closes before the toast is shown, and
                // ToLower makes the name comparison case-insensitive.
                SQLiteHelper.INSTANCE.AddServer(address, serverName, port, ServerColor.SelectedColorText, serverUsername, serverPassword, ssl);
                Close();
                if (serverName.ToLower().Equals("monika")) {
                    MainWindow.Glitch();
                }
                new ToastContentBuilder()
                    .AddAttributionText("Navigate to server to view")
                    .AddText(serverName + " has been added!")
                    .SetToastDuration(ToastDuration.Short)
                    .Show();
            } else {
                // The edited model's fields are overwritten in place before UpdateServer writes
                // them, so ServerViewModel.UpdateView receives the same object carrying the new
                // values.
                _model.Server.DisplayName = serverName;
                _model.Server.Address = address;
                _model.Server.Port = port;
                _model.Server.UserName = serverUsername;
                _model.Server.UserPassword = serverPassword;
                _model.Server.Color = ServerColor.SelectedColorText;
                _model.Server.UseSSL = ssl;

                SQLiteHelper.INSTANCE.UpdateServer(_model.Server);
                Close();

                ServerViewModel.UpdateView(_model);
            }
        }

        public void OnCancelServer(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// True for empty or whitespace-only text; for example, "  " trims to length 0.
        /// </summary>
        private bool InvalidString(string raw) {
            return raw.Trim().Length == 0;
        }

        /// <summary>
        /// Any character that is not an ASCII digit is rejected first, so signs, spaces and
        /// separators fail: "-1" and " 80" are invalid. TryParse then catches empty text and values
        /// too large for an int, such as "99999999999". The range check rejects "0" and "65536" but
        /// accepts "080" as 80.
        /// </summary>
        private bool InvalidNumber(string raw) {
            foreach(char c in raw) {
                if (c < '0' || c > '9') {
                    return true;
                }
            }

            if (!int.TryParse(raw, out int number)) {
                return true;
            }

            // Port 0 is refused too: nothing can be reached on it.
            return number < 1 || number > 65535;
        }

        /// <summary>
        /// This handler only writes the event object to the console and never reads the password.
        /// </summary>
        private void UserPasswordText_TextInput(object sender, TextCompositionEventArgs e) {
            Console.WriteLine(e);
        }
    }
}
