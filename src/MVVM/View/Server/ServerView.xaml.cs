/*
 * Drives the server list: a left click on a server item connects to it, a right click opens a
 * context menu for it, and two buttons open the add-server window and the shared chat window. A
 * connection goes through SocketConnection.Connect, which hands back a socket or null. Event
 * handlers are registered on that socket before "authenticate" is sent. Only a successful login
 * makes the server current, requests history, clients and groups, and tells the Rcon and Admin
 * view models about the connection. Incoming socket events are routed to ReportViewModel,
 * GameViewModel, AdminViewModel, RconViewModel and UserControlView. The static connecting and
 * disconnecting flags, the shared report window and the open context menu are shared by every
 * ServerView instance and every socket callback.
 */
using System;
using System.Text.Json;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using SocketIOClient;
using CallAdmin.MVVM.Model.Server;
using CallAdmin.MVVM.View.Report;
using CallAdmin.MVVM.View.Server.Screen;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CallAdmin.Core.Current;
using CallAdmin.MVVM.ViewModel.Server;
using Microsoft.Toolkit.Uwp.Notifications;
using CallAdmin.MVVM.ViewModel.Game;
using CallAdmin.Core.Socket;
using CallAdmin.MVVM.ViewModel;
using System.Windows.Input;
using CallAdmin.MVVM.View.Manager;
using CallAdmin.MVVM.ViewModel.Admin;
using CallAdmin.MVVM.ViewModel.Report;
using CallAdmin.MVVM.ViewModel.Rcon;
using CallAdmin.Core.Audio;
using CallAdmin.Core.Color;
using System.Windows.Media.Animation;

namespace CallAdmin.MVVM.View.Server {
	public partial class ServerView : UserControl {

		/// <summary>
		/// The add-server window opened by the "+" button; the "-" state of that button closes it.
		/// </summary>
		private static AddServerWindow window;
		/// <summary>
		/// The context menu last opened from the list. It is closed before another one opens or a
		/// connection starts, so at most one tracked menu is visible.
		/// </summary>
		private static ContextMenu openContext;
		/// <summary>
		/// Chat window shared across connections. It is replaced after each successful login and is
		/// closed and set to null when the socket drops without the user asking.
		/// </summary>
		private static ReportWindow report;
		/// <summary>
		/// Set when a connection attempt starts and cleared in the connect callback; while it is
		/// set, further left clicks only show an error.
		/// </summary>
		private static bool connecting;
		/// <summary>
		/// Marks a disconnect the user asked for. The OnDisconnected handler reads it to skip the
		/// offline marking and the toast, then clears it.
		/// </summary>
		private static bool disconnecting;

		public ServerView() {
			InitializeComponent();
                        
		}

		/// <summary>
		/// Scrolls one line per wheel event, chosen by the sign of Delta; a Delta of 0 or a sender
		/// that is not a ScrollViewer does nothing.
		/// </summary>
		public void OnScrollAttempt(object sender, MouseWheelEventArgs e) {
			ScrollViewer scrollViewer = sender as ScrollViewer;
			if (scrollViewer != null) {
				if (e.Delta > 0) {
					scrollViewer.LineUp();
				} else if (e.Delta < 0) {
					scrollViewer.LineDown();
				}
			}
		}


		/// <summary>
		/// The choice depends on CurrentServer: with none, it connects; with the clicked server's
		/// Id, it reopens the chat window; with any other server, it asks for confirmation, resets
		/// the old server and connects to the new one.
		/// </summary>
		public void OnLeftClick(object sender, MouseButtonEventArgs e) {
                

			// Handled is set before any early return, so the click never bubbles further, even
			// outside an item.
			e.Handled = true;

			ListViewItem serverItem = GetListViewItemUnderMouseCursor(e);

			if (serverItem == null) {
				return;
			}

			if (connecting) {
				MessageBox.Show("Please wait until we finish the current connection", "Error");
				return;
			}

			// Servers shown as OFFLINE are refused before any socket work starts.
			ServerModel server = serverItem.Content as ServerModel;
			if (server.OnlineColor == OnlineColours.OFFLINE) {
				AudioPlayer player = new AudioPlayer("ui_error", 0);
				player.Play(1);
				MessageBox.Show("Cannot connect to offline server!", "Connection error");
				return;
			}

			if (openContext != null) {
				openContext.IsOpen = false;
			}

			SocketConnection connection = null;

			ServerModel currentServer = CurrentServer.GetInstance().Server;
			if (currentServer == null) {
				connecting = true;
				connection = new SocketConnection(server.Server.Address, server.Server.Port, server.Server.UseSSL);
			} else if (currentServer.Server.Id.Equals(server.Server.Id)) {
				report.Show();
				// With Notify false, the message handler below raises no toasts or sounds until
				// Notify is set again elsewhere.
				ReportViewModel.Notify = false;
			} else {
				if (MessageBox.Show("You will be disconnected from " + currentServer.Server.DisplayName + " to connect to " + server.Server.DisplayName + ".\n\nDo you want to proceed?", "Disconnect confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
					return;
				}

				// The old server returns to ONLINE and CurrentServer is cleared before the new
				// connection starts. The new server becomes current only after its login succeeds.
				// The new SocketConnection disconnects the old socket, a disconnect the user asked
				// for, so its handler skips the offline marking and the toast.
				currentServer.OnlineColor = OnlineColours.ONLINE;
				ServerViewModel.UpdateView(currentServer);
				CurrentServer.GetInstance().Server = null;
				disconnecting = true;
				connecting = true;
				connection = new SocketConnection(server.Server.Address, server.Server.Port, server.Server.UseSSL);
			}

			// connection stays null only in the same-server branch, which connects nothing.
			if (connection != null) {
				// The callback gets null when the connection failed; connecting is cleared first
				// in both outcomes.
				connection.Connect((socket) => {
					connecting = false;
					if (socket != null) {

						// Every disconnect, whether requested or not, empties the user list view
						// and the static Clients and Groups lists.
						socket.OnDisconnected += (disconnectSender, disconnectReason) => {
							UserControlView.INSTANCE?.RemoveAll();
							UserControlView.Clients.Clear();
							UserControlView.Groups.Clear();

							Console.WriteLine("Disconnected from websocket: " + disconnectReason);

							// Only an unexpected drop marks the current server OFFLINE, clears
							// CurrentServer and closes the chat window.
							if (!disconnecting) {
								ServerModel oldServer = CurrentServer.GetInstance().Server;
								if (oldServer != null) {
									oldServer.OnlineColor = OnlineColours.OFFLINE;
									CurrentServer.GetInstance().Server = null;
									ServerViewModel.UpdateView(oldServer);
								}

								// The toast and the window close run through the UI dispatcher,
								// because window objects must be touched on the UI thread.
								Application.Current.Dispatcher.Invoke(() => {

									// The toast is skipped whenever
									// CoreViewModel.WatchingServers() returns true.
									if (!CoreViewModel.WatchingServers()) {
										new ToastContentBuilder()
											.AddText("Offline notification")
											.AddText("Server " + server.Server.DisplayName + " has become offline")
											.AddAttributionText("You've been disconnected from this server")
											.SetToastDuration(ToastDuration.Short)
											.Show();
									}

									if (report != null) {
										report.Close();
										report = null;
									}

								});
							}

							// These run for every disconnect. -1 is the argument here, while the
							// "offline" event passes a real server id.
							AdminViewModel.HandleDisconnection();
							GameViewModel.HandleDisconnection(-1);
							ReportViewModel.DestroyChats(-1);
							RconViewModel.HandleDisconnection();
							// Cleared last so the next drop that the user did not ask for is
							// reported again.
							disconnecting = false;
						};

						// Notification toasts ignore the Notify and DisableNotify flags; the title
						// is the server's display name.
						socket.On("notification", (notificationContent) => {
							string content = notificationContent.GetValue<string>(0);

							Console.WriteLine("Received notification from websocket: " + content);

							new ToastContentBuilder()
							.AddText(server.Server.DisplayName)
							.AddText(content)
							.AddAttributionText("This is a server notification")
							.SetToastDuration(ToastDuration.Short)
							.Show();
						});

						socket.On("message", (messageContent) => {
							JsonElement message = messageContent.GetValue<JsonElement>(0);

							// GetRawText accepts both a string and a number for localId;
							// surrounding quotes are stripped, so "\"abc\"" becomes "abc" and 42
							// becomes "42".
							string identifier = message.GetProperty("localId").GetRawText();
							if (identifier.StartsWith("\"") && identifier.EndsWith("\"")) {
								identifier = identifier.Substring(1, identifier.Length - 2);
							}

							string from = message.GetProperty("from").GetString();
							string display = message.GetProperty("display").GetString();
							string content = message.GetProperty("content").GetString();
							string serverName = message.GetProperty("server").GetString();
							int serverId = message.GetProperty("serverId").GetInt32();
							bool isClosed = message.GetProperty("close").GetBoolean();
							int sortId = -1;

							bool isTicket;

							// "ticket" may be a boolean or a number. GetBoolean throws
							// InvalidOperationException on a number, and the fallback treats raw
							// text "1" as true. A missing property gives false in both paths.
							try {
								isTicket = message.TryGetProperty("ticket", out JsonElement value) && value.GetBoolean();
							} catch (InvalidOperationException) {
								isTicket = message.TryGetProperty("ticket", out JsonElement value) && value.GetRawText().Equals("1");
							}

							// A closing message removes the chat keyed by "from" and is not
							// appended.
							if (isClosed) {
								ReportViewModel.DestroyChat(from);
								return;
							}

							// Toasts and sounds need Notify on and DisableNotify off. With either
							// flag blocking, sortId stays -1, even for history messages.
							if (ReportViewModel.Notify && !ReportViewModel.DisableNotify) {
								string trimmedContent = content;

								// Content of 32 characters or more is cut to its first 32 plus
								// "..."; a 40-character text becomes 35 characters, and exactly 32
								// also gains "...".
								if (trimmedContent.Length >= 32) {
									trimmedContent = trimmedContent.Substring(0, 32) + "...";
								}

								// Live messages raise a toast and a sound; history messages stay
								// silent and carry a sortId instead.
								if (!message.GetProperty("history").GetBoolean()) {
									if (isTicket) {
										// A ticket raises a toast only when ReportViewModel does
										// not already hold a ticket from this sender.
										if (!ReportViewModel.ContainsTicket(from)) {
											new ToastContentBuilder()
											.AddText(display)
											.AddText(trimmedContent)
											.AddAttributionText("New ticket")
											.SetToastDuration(ToastDuration.Short)
											.Show();
										}
									} else {
										new ToastContentBuilder()
										.AddText(display)
										.AddText(trimmedContent)
										.AddAttributionText("From " + from)
										.SetToastDuration(ToastDuration.Short)
										.Show();
									}

									// The sound plays for every live message, even when the ticket
									// toast was skipped.
									AudioPlayer player = new AudioPlayer("ui_message", 0);
									player.Play(1);
								} else {
									sortId = message.GetProperty("sortId").GetInt32();
								}
							}

							// Reached for every message that is not a closing one, live or
							// history, whatever the notification flags are.
							ReportViewModel.AppendMessage(isTicket, identifier, from, display, content, serverName, serverId, sortId);
						});

						// The payload is a single server id, passed to the game and report view
						// models.
						socket.On("offline", (data) => {
							int theServerId = data.GetValue<int>(0);
							GameViewModel.HandleDisconnection(theServerId);
							ReportViewModel.DestroyChats(theServerId);
						});

						socket.On("console", (consoleOutput) => {
							AdminViewModel.HandleConsole(consoleOutput.GetValue<string>(0));
						});

						// Every field is required; GetProperty throws if any is missing.
						socket.On("chat", (chatContent) => {
							JsonElement chat = chatContent.GetValue<JsonElement>(0);

							int id = chat.GetProperty("id").GetInt32();
							string serverName = chat.GetProperty("server").GetString();
							string senderName = chat.GetProperty("display").GetString();
							string message = chat.GetProperty("content").GetString();
							long date = chat.GetProperty("date").GetInt64();
							long offset = chat.GetProperty("offset").GetInt64();

							GameViewModel.HandleChat(id, date, offset, serverName, senderName, message, false);

							Application.Current.Dispatcher.Invoke(() => {
								GameViewModel.HandleDisconnection(0);
							});
						});

						// Error entries carry a "stacktrace" string array and go to HandleError;
						// all others go to HandleMessage.
						socket.On("rcon", (consoleContent) => {
							JsonElement console = consoleContent.GetValue<JsonElement>(0);

							bool isError = console.GetProperty("error").GetBoolean();
							string message = console.GetProperty("message").GetString();
							long date = console.GetProperty("date").GetInt64();
							long offset = console.GetProperty("offset").GetInt64();

							if (isError) {
								JsonElement stacktrace = console.GetProperty("stacktrace");
								JsonElement.ArrayEnumerator enumerator = stacktrace.EnumerateArray();
								// The array is sized from GetArrayLength and then filled in order
								// by the enumerator.
								string[] stacktraceLines = new string[stacktrace.GetArrayLength()];
								int i = 0;
								while (enumerator.MoveNext()) {
									JsonElement element = enumerator.Current;
									stacktraceLines[i++] = element.GetString();
								}
								RconViewModel.HandleError(date, offset, message, stacktraceLines);
								return;
							} else {
								RconViewModel.HandleMessage(date, offset, message);
							}
						});

						socket.On("user_remove", (userUpdateRequest) => {
							string uuid = userUpdateRequest.GetValue<string>(0);
							UserControlView.INSTANCE?.RemoveUUID(uuid);
							// RemoveUUID drops the model only together with its list item, which a
							// view from an earlier session no longer has; what is left goes here.
							foreach (ServerClientModel client in UserControlView.Clients.Where(c => c.UUID == uuid).ToArray()) {
								UserControlView.Clients.Remove(client);
							}
						});

						// Builds the same client and group models as the fetch_clients reply. With
						// a live view it goes through AppendClient; otherwise it is added only to
						// the static Clients list.
						socket.On("user_add", (userAddRequest) => {
							JsonElement user = userAddRequest.GetValue<JsonElement>(0);

							int id = user.GetProperty("id").GetInt32();
							bool isCurrent = user.GetProperty("this").GetBoolean();
							string name = user.GetProperty("name").GetString();
							string currentUUID = user.GetProperty("uuid").GetString();
							bool online = user.GetProperty("online").GetBoolean();
							bool isAdmin = user.GetProperty("admin").GetBoolean();

							JsonElement currentPermissions = user.GetProperty("permissions");
							string[] permissions = new string[currentPermissions.GetArrayLength()];
							JsonElement.ArrayEnumerator permissionsEnumerator = currentPermissions.EnumerateArray();
							int ii = 0;
							while (permissionsEnumerator.MoveNext()) {
								permissions[ii++] = permissionsEnumerator.Current.GetString();
							}

							JsonElement group = user.GetProperty("group");
							int groupId = group.GetProperty("id").GetInt32();
							string groupName = group.GetProperty("name").GetString();
							JsonElement groupPermissions = group.GetProperty("permissions");
							string[] groupPermissionsArray = new string[groupPermissions.GetArrayLength()];
							JsonElement.ArrayEnumerator groupPermissionsEnumerator = groupPermissions.EnumerateArray();
							ii = 0;

							while (groupPermissionsEnumerator.MoveNext()) {
								groupPermissionsArray[ii++] = groupPermissionsEnumerator.Current.GetString();
							}

							ServerGroupModel groupModel = new ServerGroupModel {
								Id = groupId,
								Name = groupName,
								Permissions = groupPermissionsArray
							};

							ServerClientModel clientModel = new ServerClientModel {
								Id = id,
								Current = isCurrent,
								Name = name,
								UUID = currentUUID,
								Online = online,
								Admin = isAdmin,
								Permissions = permissions,
								Group = groupModel
							};

							if (UserControlView.INSTANCE != null) {
								UserControlView.INSTANCE.AppendClient(clientModel);
							} else {
								UserControlView.Clients.Add(clientModel);
							}
						});

						// The user name splits at '@' into name and domain: "user@domain" gives
						// "user" and "domain", no '@' gives an empty domain, and "a@b@c" keeps
						// only "a" and "b".
						string permissionUserName = server.Server.UserName;
						string permissionName = permissionUserName;
						string permissionDomain = "";

						if (permissionUserName.Contains("@")) {
							permissionName = permissionUserName.Split('@')[0];
							permissionDomain = permissionUserName.Split('@')[1];
						}

						// Sent with false, name, domain and password. In the reply, index 0 means
						// accepted, index 2 triggers the client-as-server refusal, and index 1 is
						// passed to AdminViewModel.HandleConnection.
						socket.EmitAsync("authenticate", (response) => {
							if (response.GetValue<bool>(0)) {
								// When this flag is set, nothing is marked current, so the server
								// keeps its colour and CurrentServer stays empty.
								if (response.GetValue<bool>(2)) {
									AudioPlayer player = new AudioPlayer("ui_error", 0);
									player.Play(1);
									MessageBox.Show("Cannot connect from client as server", "Client cannot be server!");
								} else {
								Application.Current.Dispatcher.Invoke(() => {
									if (report == null) {
										report = new ReportWindow();
									}

									AudioPlayer player = new AudioPlayer("ui_success", 0);
									player.Play(1);

									// The history replies arrive through the "message" handler as
									// entries with history set to true.
									socket.EmitAsync("history");

									// The server becomes current only here, after a successful
									// login; it is marked ACTIVE and its LastUsed time is updated.
									CurrentServer.GetInstance().Server = server;
									server.Server.LastUsed = DateTime.Now;
									server.OnlineColor = OnlineColours.ACTIVE;
									ServerViewModel.UpdateView(server);

									// Any earlier chat window is closed and replaced with a new
									// one for this session.
									Application.Current.Dispatcher.Invoke(() => {
										if (report != null) {
											report.Close();
										}

										report = new ReportWindow();
									});

									RconViewModel.HandleConnection();
									AdminViewModel.HandleConnection(response.GetValue<bool>(1));

									socket.EmitAsync("fetch_clients", (clientsResponse) => {
										// The reply's first value is "false" when it is refused;
										// otherwise it holds a "data" array of users.
										if (!clientsResponse.GetValue<object>(0).ToString().Equals("false")) {
											JsonElement clients = clientsResponse.GetValue<JsonElement>(0);
											JsonElement.ArrayEnumerator clientsEnumerator = clients.GetProperty("data").EnumerateArray();
											while (clientsEnumerator.MoveNext()) {
												JsonElement user = clientsEnumerator.Current;

												int id = user.GetProperty("id").GetInt32();
												bool isCurrent = user.GetProperty("this").GetBoolean();
												string name = user.GetProperty("name").GetString();
												string currentUUID = user.GetProperty("uuid").GetString();
												bool online = user.GetProperty("online").GetBoolean();
												bool isAdmin = user.GetProperty("admin").GetBoolean();

												JsonElement currentPermissions = user.GetProperty("permissions");
												string[] permissions = new string[currentPermissions.GetArrayLength()];
												JsonElement.ArrayEnumerator permissionsEnumerator = currentPermissions.EnumerateArray();
												int ii = 0;
												while (permissionsEnumerator.MoveNext()) {
													permissions[ii++] = permissionsEnumerator.Current.GetString();
												}

												JsonElement group = user.GetProperty("group");
												int groupId = group.GetProperty("id").GetInt32();
												string groupName = group.GetProperty("name").GetString();
												JsonElement groupPermissions = group.GetProperty("permissions");
												string[] groupPermissionsArray = new string[groupPermissions.GetArrayLength()];
												JsonElement.ArrayEnumerator groupPermissionsEnumerator = groupPermissions.EnumerateArray();
												ii = 0;

												while (groupPermissionsEnumerator.MoveNext()) {
													groupPermissionsArray[ii++] = groupPermissionsEnumerator.Current.GetString();
												}

												ServerGroupModel groupModel = new ServerGroupModel {
													Id = groupId,
													Name = groupName,
													Permissions = groupPermissionsArray
												};

												ServerClientModel clientModel = new ServerClientModel {
													Id = id,
													Current = isCurrent,
													Name = name,
													UUID = currentUUID,
													Online = online,
													Admin = isAdmin,
													Permissions = permissions,
													Group = groupModel
												};

												// Clients are added straight to the static list
												// here, not through UserControlView.INSTANCE as in
												// "user_add".
												UserControlView.Clients.Add(clientModel);
											}
										}

										// The placeholder chat line is posted after the reply,
										// whether the list was refused or not.
										GameViewModel.HandleChat(0, DateTimeOffset.Now.ToUnixTimeMilliseconds(), 0, "Server", "CallAdmin", "&aWaiting for a server to send chat message", true);
									});

									// Same refusal check as fetch_clients; each group is parsed
									// into a ServerGroupModel and added to the static Groups list.
									socket.EmitAsync("fetch_groups", (groupsResponse) => {
										if (!groupsResponse.GetValue<object>(0).ToString().Equals("false")) {
											JsonElement groups = groupsResponse.GetValue<JsonElement>(0);
											JsonElement.ArrayEnumerator groupsEnumerator = groups.GetProperty("data").EnumerateArray();
											while (groupsEnumerator.MoveNext()) {
												JsonElement groupElement = groupsEnumerator.Current;

												int id = groupElement.GetProperty("id").GetInt32();
												string name = groupElement.GetProperty("name").GetString();
												JsonElement groupPermissions = groupElement.GetProperty("permissions");
												string[] groupPermissionsArray = new string[groupPermissions.GetArrayLength()];
												JsonElement.ArrayEnumerator groupPermissionsEnumerator = groupPermissions.EnumerateArray();
												int ii = 0;

												while (groupPermissionsEnumerator.MoveNext()) {
													groupPermissionsArray[ii++] = groupPermissionsEnumerator.Current.GetString();
												}

												ServerGroupModel groupModel = new ServerGroupModel {
													Id = id,
													Name = name,
													Permissions = groupPermissionsArray
												};
												UserControlView.Groups.Add(groupModel);
											}
										}
									});
								});
								}
							} else {
								// A denied login sets nothing: CurrentServer, the colours and the
								// windows stay as they were.
								MessageBox.Show("The server denied the user credentials", "Invalid credentials");
							}

							connecting = false;
						}, false, permissionName, permissionDomain, server.Server.UserPassword);
					} else {
						// A failed connection clears the flag and leaves CurrentServer and the
						// server colours untouched.
						connecting = false;
						MessageBox.Show("Failed to connect to " + server.Server.DisplayName, "Error");
					}
				});
			}
		}

		/// <summary>
		/// A server that is not current gets a Delete/Modify menu; the current server gets a
		/// Disconnect / Open chat / notification toggle menu.
		/// </summary>
		public void OnRightClick(object sender, MouseButtonEventArgs e) {
			e.Handled = true;

			ListViewItem serverItem = GetListViewItemUnderMouseCursor(e);
			if (serverItem == null) {
				return;
			}
			ServerModel server = serverItem.Content as ServerModel;
			ServerModel currentServer = CurrentServer.GetInstance().Server;

			if (currentServer == null || currentServer.Server.Id != server.Server.Id) {

				if (openContext != null) {
					openContext.IsOpen = false;
				}

				openContext = new ContextMenu();
				MenuItem deleteButton = new MenuItem();
				MenuItem modifyButton = new MenuItem();

				deleteButton.Header = "Delete";
				modifyButton.Header = "Modify";

				// Removal happens only after a Yes and runs through the UI dispatcher.
				deleteButton.Click += (s, args) => {
					MessageBoxResult result = MessageBox.Show("Do you really want to remove " + server.Server.DisplayName + " server?", "Confirmation required", MessageBoxButton.YesNo, MessageBoxImage.Question);

					if (result == MessageBoxResult.Yes) {
						Application.Current.Dispatcher.Invoke(() => {
							ServerViewModel.Remove(server);
						});
					}
				};
				modifyButton.Click += (s, args) => {
					// HasInstance is read before the constructor runs; the new window is shown
					// only when no instance existed before it.
					bool noOpenWindow = !AddServerWindow.HasInstance();
					AddServerWindow modify = new AddServerWindow(server);

					if (noOpenWindow) {
						modify.Show();
					}
				};

				openContext.Items.Add(deleteButton);
				openContext.Items.Add(modifyButton);
				openContext.IsOpen = true;
				return;
			}

			if (openContext != null) {
				openContext.IsOpen = false;
			}

			openContext = new ContextMenu();
			MenuItem disconnectButton = new MenuItem();
			MenuItem openChatsButton = new MenuItem();
			MenuItem toggleNotifyButton = new MenuItem();

			disconnectButton.Header = "Disconnect";
			openChatsButton.Header = "Open chat";
			// The label shows the state at the moment the menu opens; the click flips the flag
			// without relabelling this menu.
			if (ReportViewModel.DisableNotify) {
				toggleNotifyButton.Header = "Enable notifications";
			} else {
				toggleNotifyButton.Header = "Disable notifications";
			}

			toggleNotifyButton.Click += (s, args) => {
				ReportViewModel.DisableNotify = !ReportViewModel.DisableNotify;
			};

			disconnectButton.Click += (s, args) => {

				if (MessageBox.Show("Are you sure you want to disconnect from " + currentServer.Server.DisplayName + "?", "Disconnect confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
					return;
				}

				// Set before DisconnectInstance so the OnDisconnected handler treats this
				// disconnect as requested.
				disconnecting = true;

				SocketConnection.DisconnectInstance();

				// A requested disconnect returns the server to ONLINE, not OFFLINE.
				currentServer.OnlineColor = OnlineColours.ONLINE;
				ServerViewModel.UpdateView(currentServer);

				CurrentServer.GetInstance().Server = null;
			};
			openChatsButton.Click += (s, args) => {
				report.Show();
				ReportViewModel.Notify = false;
			};

			openContext.Items.Add(disconnectButton);
			openContext.Items.Add(openChatsButton);
			openContext.Items.Add(toggleNotifyButton);

			openContext.IsOpen = true;
		}

		/// <summary>
		/// Walks up the visual tree from the clicked element to its ListViewItem; it returns null
		/// when the click is not inside an item.
		/// </summary>
		ListViewItem GetListViewItemUnderMouseCursor(MouseButtonEventArgs e) {
			DependencyObject depObject = (DependencyObject)e.OriginalSource;

			while (depObject != null && !(depObject is ListViewItem)) {
				depObject = System.Windows.Media.VisualTreeHelper.GetParent(depObject);
			}

			return depObject as ListViewItem;
		}

		/// <summary>
		/// Toggles on the label: "+" opens the add window and turns the button into a red "-".
		/// Clicking "-" closes the window, and its Closing handler restores the green "+".
		/// </summary>
		void Button_Click(object sender, RoutedEventArgs e) {
			if (ServerAddButton.Content.Equals("+")) {
				ServerAddButton.Content = "-";


				ServerAddButton.Foreground = new SolidColorBrush(Colors.LightCoral);

				// Same HasInstance-before-constructor check as Modify; the window is only shown
				// when none existed before.
				bool noOpenWindow = !AddServerWindow.HasInstance();
				window = new AddServerWindow();
				window.Closing += (wSender, args) => {
					ServerAddButton.Content = "+";
					ServerAddButton.Foreground = new SolidColorBrush(Colors.LightGreen);
				};
				if (noOpenWindow) {
					window.Show();
				}
			} else {
				if (window != null) window.Close();
			}
		}

		/// <summary>
		/// An existing chat window is only activated; otherwise a new one is created and shown.
		/// </summary>
		private void ServerChatsButton_Click(object sender, RoutedEventArgs e) {
			Application.Current.Dispatcher.Invoke(() => {

				if (report != null) {
					report.Activate();
					report.BringIntoView();
					return;
				}



				if (report == null) {
					report = new ReportWindow();
				}
				report.Show();
			});
		}
	}
}
