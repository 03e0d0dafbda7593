/*
 * Keeps the list of servers shown in the view and tracks whether each one answers a ping. The
 * first instance built starts a timer that pings every listed server and becomes the shared
 * instance. Later instances reuse its Servers and TryingConnect collections. Once SQLiteHelper
 * becomes available, stored servers are loaded and newly added ones are picked up; each server not
 * yet listed by Server.Id is added and pinged. Ping results change the model's ping and colour on
 * the dispatcher, may show a toast, and redraw the item. The static UpdateView and Remove go to
 * the first instance, so one must exist before they are called.
 */
using CallAdmin.Core;
using CallAdmin.Core.Color;
using CallAdmin.Core.Current;
using CallAdmin.Core.Data;
using CallAdmin.Core.Data.Model;
using CallAdmin.Core.Socket;
using CallAdmin.MVVM.Model.Server;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;

namespace CallAdmin.MVVM.ViewModel.Server
{
    class ServerViewModel
    {
        public ObservableCollection<ServerModel> Servers { get; set; } = new ObservableCollection<ServerModel>();
        /// <summary>
        /// Holds the servers that have a ping in flight, so CheckServer does not start a second
        /// ping for the same model before the first finishes.
        /// </summary>
        private ObservableCollection<ServerModel> TryingConnect = new ObservableCollection<ServerModel>();

        /// <summary>
        /// Set by the first constructor call only. The static methods dereference it, so calling
        /// them before any instance exists throws NullReferenceException.
        /// </summary>
        private static ServerViewModel INSTANCE;

        public ServerViewModel()
        {
            if (INSTANCE == null)
            {
                // The interval is in milliseconds, so servers are pinged every ten seconds. Only
                // the first instance creates this timer.
                Timer timer = new Timer(10000d);
                timer.Elapsed += (source, args) =>
                {
                    // The dispatcher changes Servers, so the pool thread walks a copy taken there.
                    foreach (ServerModel serverModel in Application.Current.Dispatcher.Invoke(() => Servers.ToArray()))
                    {
                        // Passing notify as true makes a change found by the timer show a toast;
                        // the first checks made on load stay silent.
                        CheckServer(serverModel, true);
                    }
                };
                timer.Start();

                INSTANCE = this;
            }
            else
            {
                // The collections are shared by reference, so every view bound to any instance
                // sees the same list.
                Servers = INSTANCE.Servers;
                TryingConnect = INSTANCE.TryingConnect;
            }

            /* pre-create active thingie */
            _ = OnlineColours.ACTIVE;

            // Each construction adds another handler. The Id check in Contains keeps a server from
            // being listed twice when several handlers, or both loading and adding, deliver it.
            SQLiteHelper.OnAvailable += (parent, helper) =>
            {
                helper.OnServerAdd += (sender, args) =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ServerModel model = ServerModel.FromServer(args);
                        if (!Contains(model))
                        {
                            Servers.Add(model);
                            CheckServer(model);
                        }
                    });
                };

                // The continuation runs off the UI thread, so each add is sent to the dispatcher
                // because Servers is bound to the view.
                helper.GetServers().ContinueWith((serverTask) =>
                {
                    foreach (CallAdmin.Core.Data.Model.Server server in serverTask.Result)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ServerModel model = ServerModel.FromServer(server);
                            if (!Contains(model))
                            {
                                Servers.Add(model);
                                CheckServer(model);
                            }
                        });
                    }
                });
            };
        }

        public static void UpdateView(ServerModel model)
        {
            INSTANCE.UView(model);
        }

        internal void UView(ServerModel model)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Removing the item and inserting it at the same index makes the collection raise
                // change events, so the view redraws the item without changing the list order. A
                // server removed in the meantime is not put back.
                int index = Servers.IndexOf(model);
                if (Servers.Remove(model))
                    Servers.Insert(index, model);
            });
        }

        /// <summary>
        /// Matches on Server.Id rather than on the reference, because FromServer builds a new model
        /// on every call.
        /// </summary>
        private bool Contains(ServerModel model)
        {
            foreach (ServerModel currentModel in Servers)
            {
                if (currentModel.Server.Id == model.Server.Id)
                {
                    return true;
                }
            }
            return false;
        }

        private void CheckServer(ServerModel model, bool notify = false)
        {
            // While a current server is set, no pings are started and the in-flight set is
            // emptied.
            if (CurrentServer.GetInstance().Server != null)
            {
                TryingConnect.Clear();
                return;
            }

            string address = model.Server.Address;
            int port = model.Server.Port;

            if (!TryingConnect.Contains(model))
            {
                TryingConnect.Add(model);
                SocketConnection.PingServer(address, port, model.Server.UseSSL).ContinueWith((tskResult) =>
                {
                    try
                    {
                        // Removal happens before the result is read, so the next timer tick can
                        // ping this server again.
                        TryingConnect.Remove(model);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }

                    // A faulted task counts as offline. Checking Exception first avoids reading
                    // Result, which would throw on a faulted task.
                    if (tskResult.Exception == null && tskResult.Result.Item1)
                    {
                        // Only a change to online is applied. A model already ONLINE or ACTIVE
                        // keeps its colour and its earlier Ping, so a repeated successful ping
                        // leaves the shown ping unchanged.
                        if (model.OnlineColor != OnlineColours.ONLINE && model.OnlineColor != OnlineColours.ACTIVE)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // The toast appears only for timer checks and while the server
                                // list is not being watched.
                                if (!CoreViewModel.WatchingServers() && notify)
                                {
                                    new ToastContentBuilder()
                                        .AddText("Online notification")
                                        .AddText("Server " + model.Server.DisplayName + " is now online")
                                        .SetToastDuration(ToastDuration.Long)
                                        .Show();
                                }
                                
                                model.Ping = tskResult.Result.Item2;
                                model.OnlineColor = OnlineColours.ONLINE;
                                UpdateView(model);
                            });
                        }
                    }
                    else
                    {
                        // Likewise, only a change to offline is applied, and it resets Ping to 0.
                        if (model.OnlineColor != OnlineColours.OFFLINE)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (!CoreViewModel.WatchingServers() && notify)
                                {
                                    new ToastContentBuilder()
                                        .AddText("Offline notification")
                                        .AddText("Server " + model.Server.DisplayName + " has become offline")
                                        .SetToastDuration(ToastDuration.Long)
                                        .Show();
                                }

                                model.Ping = 0;
                                model.OnlineColor = OnlineColours.OFFLINE;
                                UpdateView(model);
                            });
                        }
                    }
                });
            }
        }

        internal static void Remove(ServerModel model)
        {
            INSTANCE.URemove(model);
        }

        /// <summary>
        /// Removes the model from the shown list and the server from the SQLite store, both on the
        /// dispatcher.
        /// </summary>
        internal void URemove(ServerModel model)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Servers.Remove(model);
                SQLiteHelper.INSTANCE.RemoveServer(model.Server);
            });
        }
    }
}
