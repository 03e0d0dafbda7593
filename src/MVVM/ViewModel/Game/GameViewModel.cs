/*
 * Backs the game chat view. GameServers holds one message history per server, and Messages is a
 * separate copy of the selected server's history, which the view shows. The static HandleChat
 * routes each incoming line to its server, creating that server on first sight. It also appends
 * the line to Messages when that server is the selected one, tracked by the static CurrentId and
 * CurrentName. When no server is available, a single placeholder entry with a connect prompt is
 * shown instead.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using CallAdmin.Core;
using CallAdmin.Core.Current;
using CallAdmin.MVVM.Model.Game;
using CallAdmin.MVVM.View.Game;

namespace CallAdmin.MVVM.ViewModel.Game;

internal class GameViewModel : ObservableObject
{
	private static GameViewModel INSTANCE;

	public ObservableCollection<GameMessageModel> Messages { get; set; }

	public ObservableCollection<GameServerModel> GameServers { get; set; }

	private GameServerModel? _activeServer { get; set; }

	/// <summary>
	/// CurrentId and CurrentName are static so the static handlers can tell which server is
	/// selected; -1 and null mean none.
	/// </summary>
	private static int CurrentId { get; set; }


	private static string? CurrentName { get; set; } = null;


	public GameServerModel SelectedServer
	{
		get => _activeServer;
		set
		{
			if (value == null)
			{
				CurrentId = -1;
				CurrentName = null;
			}
			else
			{
				CurrentId = value.Id;
				CurrentName = value.Name;
			}
			_activeServer = value;
			OnPropertyChanged("SelectedServer");
		}
	}

	public GameViewModel()
	{
		if (INSTANCE != null)
		{
			Messages = INSTANCE.Messages;
			_activeServer = INSTANCE._activeServer;
			// Assigning the selection again refills the shared Messages through OnPropertyChanged.
			SelectedServer = INSTANCE.SelectedServer;
			GameServers = INSTANCE.GameServers;
		}
		else
		{
			INSTANCE = this;
			Messages = new ObservableCollection<GameMessageModel>();
			GameServers = new ObservableCollection<GameServerModel>
			{
				new GameServerModel
				{
					Name = "Server",
					Messages = new ObservableCollection<GameMessageModel>
					{
						new GameMessageModel
						{
							UserName = "CallAdmin",
							Message = "&cConnect to a server to access the chat!",
							Time = DateTime.Now
						}
					}
				}
			};
			_activeServer = GameServers[0];
			SelectedServer = GameServers[0];
		}
		// Without a current server, all histories give way to the placeholder.
		if (CurrentServer.GetInstance().Server == null)
		{
			GameServers.Clear();
			GameServers.Add(new GameServerModel
			{
				Name = "Server",
				Messages = new ObservableCollection<GameMessageModel>
				{
					new GameMessageModel
					{
						UserName = "CallAdmin",
						Message = "&cConnect to a server to access the chat!",
						Time = DateTime.Now
					}
				}
			});
			_activeServer = GameServers[0];
			SelectedServer = GameServers[0];
		}
	}

	public static void HandleChat(int serverId, long when, long offset, string server, string sender, string output, bool reset = false)
	{
		Application.Current.Dispatcher.Invoke(delegate
		{
			if (INSTANCE != null)
			{
				StringBuilder stringBuilder = new StringBuilder(output);
				// Inserts a newline after every 42 characters, stepping by 43 to skip the newline
				// just inserted. A 100-character line becomes lines of 42, 42 and 16, and a line
				// of exactly 42 gets no newline.
				for (int i = 42; i < stringBuilder.Length; i += 42 + "\n".Length)
				{
					stringBuilder.Insert(i, "\n");
				}
				DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(when);
				TimeSpan timeOffset = TimeSpan.FromMinutes(offset);
				// ToOffset keeps the same instant, so the shown time is the Unix-millisecond
				// instant in the machine's local zone.
				DateTimeOffset localTime = dateTimeOffset.ToOffset(timeOffset).ToLocalTime();
				GameServerModel gameServerModel = null;
				GameMessageModel item = new GameMessageModel
				{
					UserName = sender,
					Message = stringBuilder.ToString(),
					Time = localTime.DateTime
				};
				foreach (GameServerModel gameServer in INSTANCE.GameServers)
				{
					// A server matches on Name and Id together, and the loop does not stop at a
					// match, so among duplicates the last one wins.
					if (gameServer.Name == server && gameServer.Id == serverId)
					{
						gameServerModel = gameServer;
					}
				}
				if (gameServerModel == null)
				{
					gameServerModel = new GameServerModel
					{
						Id = serverId,
						Name = server,
						Messages = new ObservableCollection<GameMessageModel>()
					};
					INSTANCE.GameServers.Add(gameServerModel);
				}
				// On reset the history is cleared first, leaving only this line.
				if (reset)
				{
					gameServerModel.Messages.Clear();
				}
				gameServerModel.Messages.Add(item);
				// The shown copy is a different collection from the history, so it is updated only
				// when this is the selected server.
				if (gameServerModel.Id == CurrentId && gameServerModel.Name == CurrentName)
				{
					if (reset)
					{
						INSTANCE.Messages.Clear();
					}
					INSTANCE.Messages.Add(item);
				}
				GameChatView chatView = GameChatView.INSTANCE;
				if (chatView != null)
				{
					chatView.ScrollToBottom();
				}
			}
		});
	}

	public static void HandleDisconnection(int server = -1)
	{
		Application.Current.Dispatcher.Invoke(delegate
		{
			if (INSTANCE != null)
			{
				if (INSTANCE.GameServers == null)
				{
					INSTANCE.GameServers = new ObservableCollection<GameServerModel>();
				}
				// With an Id, only the first server with that Id is removed, whatever its name; -1
				// clears all servers.
				if (server > -1)
				{
					GameServerModel gameServerModel = null;
					foreach (GameServerModel gameServer in INSTANCE.GameServers)
					{
						if (gameServer.Id == server)
						{
							gameServerModel = gameServer;
							break;
						}
					}
					if (gameServerModel != null)
					{
						INSTANCE.GameServers.Remove(gameServerModel);
					}
				}
				else
				{
					INSTANCE.GameServers.Clear();
				}
				// An empty list gets the placeholder back, selected through the view's list when
				// that view exists.
				if (INSTANCE.GameServers.Count <= 0)
				{
					INSTANCE.GameServers.Add(new GameServerModel
					{
						Name = "Server",
						Messages = new ObservableCollection<GameMessageModel>
						{
							new GameMessageModel
							{
								UserName = "CallAdmin",
								Message = "&cConnect to a server to access the chat!",
								Time = DateTime.Now
							}
						}
					});
					if (GameChatView.INSTANCE != null && GameChatView.INSTANCE.ServerModelList != null)
					{
						GameChatView.INSTANCE.ServerModelList.SelectedIndex = 0;
					}
				}
			}
		});
	}

	protected override void OnPropertyChanged([CallerMemberName] string? name = null)
	{
		// A new selection replaces the shown copy with that server's history before the change is
		// raised.
		if (name.Equals("SelectedServer") && SelectedServer != null)
		{
			Messages.Clear();
			foreach (GameMessageModel message in SelectedServer.Messages)
			{
				Messages.Add(message);
			}
		}
		InvokeChanged(name);
	}
}
