/*
 * Keeps the console log for the RCON view in one message list that every instance shares, and
 * fills it from static handlers. The first instance creates the list and registers itself as
 * INSTANCE, and later instances reuse that list. The four handlers each run on the WPF dispatcher
 * and do nothing until an instance exists. All of them except the disconnect handler scroll
 * RconView to the end when it is open. Connecting and disconnecting clear the log before adding a
 * status line.
 */
using System;
using System.Text;
using System.Linq;
using System.Windows;

using System.Collections.ObjectModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CallAdmin.Core;
using CallAdmin.MVVM.View.Rcon;
using CallAdmin.MVVM.Model.Rcon;
using CallAdmin.Core.Current;
using CallAdmin.Core.Color;

namespace CallAdmin.MVVM.ViewModel.Rcon
{
    class RconViewModel : ObservableObject
    {
        /// <summary>
        /// Set only by the first instance and never replaced, so the static handlers always write
        /// to the list that instance created.
        /// </summary>
        private static RconViewModel INSTANCE;

        public ObservableCollection<RconMessageModel> Messages { get; set; }

        public RconViewModel()
        {
            if (INSTANCE != null)
            {
                Messages = INSTANCE.Messages;
            }
            else
            {
                Messages = new ObservableCollection<RconMessageModel>();
                INSTANCE = this;
            }

            // With no server selected, any log, including one taken over from the first instance,
            // is replaced by a single prompt line.
            if(CurrentServer.GetInstance().Server == null)
            {
                Messages.Clear();
                Messages.Add(new RconMessageModel
                {
                    Message = $"&cConnect to a server to access the console!",
                    Time = DateTime.Now
                });
            }
        }

        public static void HandleMessage(long when, long offset, string output)
        {
            // Invoke blocks the caller until the UI thread has run the update; bound
            // ObservableCollections must be changed on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (INSTANCE == null)
                    return;

                StringBuilder sb = new StringBuilder(output);
                string separator = "\n";

                // The step is 46 plus the separator length because each insert shifts the rest one
                // place right. For 100 characters, breaks go in at 46 and 93, giving lines of 46,
                // 46 and 8 characters.
                for (int i = 46; i < sb.Length; i += (46 + separator.Length))
                {
                    sb.Insert(i, separator);
                }

                // `when` is Unix time in milliseconds and `offset` is in minutes. ToOffset keeps
                // the same instant, and ToLocalTime then expresses it in the machine's time zone,
                // whose clock time is stored.
                DateTimeOffset timestamp = DateTimeOffset.FromUnixTimeMilliseconds(when);
                TimeSpan offsetObj = TimeSpan.FromMinutes(offset);

                DateTimeOffset timestampWithCustomOffset = timestamp.ToOffset(offsetObj);
                DateTimeOffset localTimestamp = timestampWithCustomOffset.ToLocalTime();

                INSTANCE.Messages.Add(new RconMessageModel
                {
                    Message = sb.ToString(),
                    Time = localTimestamp.DateTime
                });

                if (RconView.INSTANCE != null)
                    RconView.INSTANCE.ScrollToBottom();
            });
        }

        public static void HandleError(long when, long offset, string message, string[] stackTrace)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (INSTANCE == null)
                    return;

                DateTimeOffset timestamp = DateTimeOffset.FromUnixTimeMilliseconds(when);
                TimeSpan offsetObj = TimeSpan.FromMinutes(offset);

                DateTimeOffset timestampWithCustomOffset = timestamp.ToOffset(offsetObj);
                DateTimeOffset localTimestamp = timestampWithCustomOffset.ToLocalTime();

                // The message comes first, then each stack line indented by three spaces, each
                // followed by a newline.
                StringBuilder sbl = new StringBuilder(message).Append("\n");
                foreach (string s in stackTrace)
                    sbl.Append("   ").Append(s).Append("\n");

                // Drops the trailing newline; with an empty stack trace the result is just the
                // message.
                string msg = sbl.ToString().Substring(0, sbl.Length - 1);

                INSTANCE.Messages.Add(new RconMessageModel
                {
                    Message = msg,
                    Time = localTimestamp.DateTime
                });

                if (RconView.INSTANCE != null)
                    RconView.INSTANCE.ScrollToBottom();
            });
        }

        /// <summary>
        /// Clears whatever was shown before connecting, so the console lines that follow start from
        /// a fresh log.
        /// </summary>
        public static void HandleConnection()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (INSTANCE == null)
                    return;

                INSTANCE.Messages.Clear();
                INSTANCE.Messages.Add(new RconMessageModel
                {
                    Message = $"&aConnected to the server. Synchronizing console",
                    Time = DateTime.Now
                });

                if (RconView.INSTANCE != null)
                    RconView.INSTANCE.ScrollToBottom();
            });
        }

        public static void HandleDisconnection()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (INSTANCE == null)
                    return;

                INSTANCE.Messages.Clear();
                INSTANCE.Messages.Add(new RconMessageModel
                {
                    Message = $"&cConnect to a server to access the console!",
                    Time = DateTime.Now
                });
            });
        }
    }
}
