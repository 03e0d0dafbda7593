/*
 * Keeps one shared Socket.IO client in the static CONNECTION and sends chat, console commands and
 * events through it. The constructor builds a client for a ws or wss address and, on later calls,
 * disconnects the shared client and replaces it. Connect must follow each construction so that the
 * tryingConnection flag is cleared. The static send methods emit nothing while the shared socket
 * is disconnected, and PingServer probes a server with a throwaway client.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using CallAdmin.Core.Current;
using CallAdmin.Core.Scheduler;
using SocketIOClient;

namespace CallAdmin.Core.Socket;

internal class SocketConnection
{
	/// <summary>
	/// Set by the constructor and cleared only in Connect's continuation; while it is set, a new
	/// construction shows an error box and leaves socket null.
	/// </summary>
	private static bool tryingConnection;

	/// <summary>
	/// Stays the first instance ever built; later instances only swap the socket it holds.
	/// </summary>
	private static SocketConnection? CONNECTION;

	public SocketIO? socket;

	public SocketConnection(string address, int port = 3000, bool ssl = false)
	{
		if (tryingConnection)
		{
			MessageBox.Show("We are already trying to connect to a server!", "Error");
			return;
		}
		string url = "ws://" + address + ":" + port;
		if (ssl)
		{
			url = "wss://" + address + ":" + port;
		}
		if (CONNECTION == null)
		{
			tryingConnection = true;
			socket = new SocketIO(url, new SocketIOOptions { Reconnection = false });
			CONNECTION = this;
			return;
		}
		tryingConnection = true;
		socket = CONNECTION.socket;
		socket.DisconnectAsync();
		socket = new SocketIO(url, new SocketIOOptions { Reconnection = false });
		// Points the first instance at the new client, so this instance and the static senders use
		// the same socket.
		CONNECTION.socket = socket;
	}

	/// <summary>
	/// The sockets never reconnect by themselves: ConnectAsync would otherwise not return for an
	/// unreachable server. ConnectAsync returns once the transport is open, before the server's
	/// connect packet, so this completes when the connect event has come, the attempt has failed,
	/// or the options' ConnectionTimeout has passed; then Connected holds the result.
	/// </summary>
	private static async Task Open(SocketIO io)
	{
		TaskCompletionSource<bool> opened = new TaskCompletionSource<bool>();
		io.OnConnected += delegate
		{
			opened.TrySetResult(result: true);
		};
		_ = io.ConnectAsync().ContinueWith(delegate
		{
			opened.TrySetResult(result: false);
		}, TaskContinuationOptions.OnlyOnFaulted);
		await Task.WhenAny(opened.Task, Task.Delay(io.Options.ConnectionTimeout));
	}

	public void Connect(Action<SocketIO?>? onConnect = null)
	{
		Open(socket).ContinueWith(delegate
		{
			tryingConnection = false;
			// Passes null to the callback when the connect event never came, so callers test the
			// argument rather than Connected.
			onConnect?.Invoke(socket.Connected ? socket : null);
		});
	}

	public void On(string? name, Action<SocketIOResponse>? response)
	{
		// Handlers are registered only if the socket is already connected, so On calls made before
		// a successful Connect are dropped without notice.
		if (socket != null && socket.Connected && name != null && response != null)
		{
			socket.On(name, response);
		}
	}

	/// <summary>
	/// Because this is async void, the caller cannot catch emit failures. With a response, the
	/// callback goes to EmitAsync ahead of the argument as the acknowledgement handler.
	/// </summary>
	public static async void Trigger(string name, string? argument, Action<SocketIOResponse>? response = null)
	{
		if (CONNECTION != null)
		{
			SocketIO socketIO = CONNECTION.socket;
			if (socketIO.Connected)
			{
				if (response == null)
				{
					await socketIO.EmitAsync(name, argument);
				}
				else
				{
					await socketIO.EmitAsync(name, response, argument);
				}
			}
		}
	}

	public static async void SendCommand(string command)
	{
		if (CONNECTION == null)
		{
			return;
		}
		SocketIO socketIO = CONNECTION.socket;
		if (socketIO.Connected)
		{
			await socketIO.EmitAsync("command", command);
		}
	}

	public static async void SendMessage(string lId, int svId, string target, string message, bool isTicket)
	{
		if (CONNECTION == null)
		{
			return;
		}
		SocketIO socketIO = CONNECTION.socket;
		if (socketIO.Connected)
		{
			// The payload is sent as one JSON string rather than an object, and sender comes from
			// the current server's user name.
			string text = JsonSerializer.Serialize(new
			{
				id = lId,
				sender = CurrentServer.GetInstance().Server.Server.UserName,
				target = target,
				text = message,
				ticket = isTicket,
				server = svId
			});
			await socketIO.EmitAsync("message", text);
		}
	}

	public static async void SendCloseMessage(long lId, int svId, string target, bool isTicket)
	{
		if (CONNECTION == null)
		{
			return;
		}
		SocketIO socketIO = CONNECTION.socket;
		if (socketIO.Connected)
		{
			// Same shape as SendMessage, with empty text and close set, but here id is a number.
			string text = JsonSerializer.Serialize(new
			{
				id = lId,
				sender = CurrentServer.GetInstance().Server.Server.UserName,
				target = target,
				text = "",
				server = svId,
				close = true,
				ticket = isTicket
			});
			await socketIO.EmitAsync("message", text);
		}
	}

	public static void DisconnectInstance()
	{
		if (CONNECTION != null)
		{
			SocketIO socketIO = CONNECTION.socket;
			if (socketIO != null && socketIO.Connected)
			{
				// CONNECTION itself is kept, so a later constructor replaces its socket.
				socketIO.DisconnectAsync();
			}
		}
	}

	/// <summary>
	/// Returns (true, 0) without probing while the shared socket is connected. Otherwise it opens a
	/// temporary client, and a one-shot 10-second timer disconnects it if it has not connected by
	/// then.
	/// </summary>
	public static async Task<(bool _connected, int _latency)> PingServer(string address, int port, bool ssl = false)
	{
		if (CONNECTION?.socket != null && CONNECTION.socket.Connected)
		{
			return (_connected: true, _latency: 0);
		}
		string url = "ws://" + address + ":" + port;
		if (ssl)
		{
			url = "wss://" + address + ":" + port;
		}
		SocketIO io = new SocketIO(url, new SocketIOOptions { Reconnection = false });
		bool connected = false;
		int latency = 0;
		new TimerWrapper(10000.0).OnFinish(delegate
		{
			if (!connected && !io.Connected)
			{
				io.DisconnectAsync();
			}
		}).AutoReset(reset: false).Start();
		await Open(io);
		if (io.Connected)
		{
			connected = true;
			// Latency is the wall-clock time around the awaited emit, truncated to whole
			// milliseconds: 45.7 ms elapsed gives 45.
			DateTime start = DateTime.Now;
			await io.EmitAsync("ping", delegate
			{
			});
			DateTime end = DateTime.Now;
			latency = (int)(end - start).TotalMilliseconds;
			io.DisconnectAsync();
		}
		return (_connected: connected, _latency: latency);
	}
}
