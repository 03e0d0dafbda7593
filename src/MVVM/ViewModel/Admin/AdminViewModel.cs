/*
 * Backs the console view with a chat-style Messages list and an input line whose text SendCommand
 * emits as a console command. The first instance is kept in a static field, and later instances
 * reuse its list, so the history survives when the view is rebuilt. Static handlers, called from
 * socket events, marshal onto the UI thread and rewrite that shared list on connection,
 * disconnection and console output.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using CallAdmin.Core;
using CallAdmin.Core.Color;
using CallAdmin.Core.Current;
using CallAdmin.Core.Socket;
using CallAdmin.MVVM.Model.Report;
using CallAdmin.MVVM.View.Admin;

namespace CallAdmin.MVVM.ViewModel.Admin;

internal class AdminViewModel : ObservableObject
{
	private static AdminViewModel INSTANCE;

	private string _message;

	public ObservableCollection<MessageModel> Messages { get; set; }

	public RelayCommand SendCommand { get; set; }

	public string Message
	{
		get => _message;
		set
		{
			_message = value;
			OnPropertyChanged("Message");
		}
	}

	public AdminViewModel()
	{
		if (INSTANCE != null)
		{
			// Sharing the collection lets the static handlers, which write through INSTANCE,
			// update whichever view is bound.
			Messages = INSTANCE.Messages;
		}
		else
		{
			Messages = new ObservableCollection<MessageModel>();
			INSTANCE = this;
		}
		// Without a current server, any history is replaced by the connect prompt.
		if (CurrentServer.GetInstance().Server == null)
		{
			Messages.Clear();
			Messages.Add(new MessageModel
			{
				UserName = "CallAdmin",
				UserColor = ChatColours.READED,
				Message = "Connect to a server to access the console!",
				Time = DateTime.Now,
				IsNative = true,
				IsFirst = true
			});
		}
		SendCommand = new RelayCommand(delegate
		{
			// If the socket is not connected the command is dropped, but the input is still
			// cleared.
			SocketConnection.SendCommand(Message);
			Message = "";
		});
	}

	public static void HandleConsole(string output)
	{
		// Invoke waits until the UI thread has run the update. This handler reads INSTANCE and the
		// current server directly, so both must already be set.
		Application.Current.Dispatcher.Invoke(delegate
		{
			INSTANCE.Messages.Add(new MessageModel
			{
				UserName = CurrentServer.GetInstance().Server.Server.DisplayName,
				UserColor = ChatColours.READED,
				Message = output.Replace("%n", "\n"),
				Time = DateTime.Now,
				IsNative = true,
				IsFirst = true
			});
			AdminView adminView = AdminView.INSTANCE;
			if (adminView != null)
			{
				adminView.ScrollToBottom();
			}
		});
	}

	public static void HandleConnection(bool admin)
	{
		Application.Current.Dispatcher.Invoke(delegate
		{
			if (INSTANCE != null)
			{
				INSTANCE.Messages.Clear();
				// Admins get the session banner, and other users are told they lack administrative
				// privileges.
				if (admin)
				{
					INSTANCE.Messages.Add(new MessageModel
					{
						UserName = "CallAdmin",
						UserColor = ChatColours.READED,
						Message = "Started console session\nType help for help",
						Time = DateTime.Now,
						IsNative = true,
						IsFirst = true
					});
				}
				else
				{
					INSTANCE.Messages.Add(new MessageModel
					{
						UserName = "CallAdmin",
						UserColor = ChatColours.READED,
						Message = "Connected to " + CurrentServer.GetInstance().Server.Server.DisplayName + " without administratives privileges",
						Time = DateTime.Now,
						IsNative = true,
						IsFirst = true
					});
				}
			}
		});
	}

	public static void HandleDisconnection()
	{
		Application.Current.Dispatcher.Invoke(delegate
		{
			if (INSTANCE != null)
			{
				INSTANCE.Messages.Clear();
				INSTANCE.Messages.Add(new MessageModel
				{
					UserName = "CallAdmin",
					UserColor = ChatColours.READED,
					Message = "Connect to a server to access the console!",
					Time = DateTime.Now,
					IsNative = true,
					IsFirst = true
				});
			}
		});
	}
}
