using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using CallAdmin.Core.Current;
using CallAdmin.Core.Data.Model;
using CallAdmin.Core.Socket;
using CallAdmin.MVVM.Model.Server;
using SocketIOClient;
using Xunit;

namespace CallAdmin.Tests;

public class SocketConnectionTests : IClassFixture<StandInServer>
{
	/// <summary>
	/// Upper bound for every awaited reply, so a lost event fails the test instead of hanging it.
	/// </summary>
	private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

	private readonly StandInServer _server;

	public SocketConnectionTests(StandInServer server)
	{
		_server = server;
	}

	/// <summary>
	/// Nothing listens on a fresh free port, so the ping must report false with zero latency, and
	/// it must give up within the ten-second bound.
	/// </summary>
	private static async Task AssertClosedPortIsOffline()
	{
		Stopwatch watch = Stopwatch.StartNew();
		var (connected, latency) = await SocketConnection.PingServer("127.0.0.1", StandInServer.FreePort());
		Assert.False(connected);
		Assert.Equal(0, latency);
		Assert.True(watch.Elapsed < Wait);
	}

	[Fact]
	public async Task PingTellsARunningServerFromAClosedPort()
	{
		var (connected, _) = await SocketConnection.PingServer("127.0.0.1", _server.Port);
		Assert.True(connected);
		await AssertClosedPortIsOffline();
	}

	[Fact]
	public async Task SessionLogsInAndCarriesCommandsMessagesAndUserChanges()
	{
		// The constructor names MessageBox, which cannot be compiled without WPF's runtime, so the
		// connection is installed here as the constructor installs the first one.
		var connection = (SocketConnection)RuntimeHelpers.GetUninitializedObject(typeof(SocketConnection));
		// Reconnection is off, so a closed connection stays closed instead of retrying.
		connection.socket = new SocketIO("ws://127.0.0.1:" + _server.Port, new SocketIOOptions { Reconnection = false });
		// Setting the private static CONNECTION lets the static SendCommand, SendMessage, Trigger
		// and DisconnectInstance calls below reach this connection.
		typeof(SocketConnection).GetField("CONNECTION", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, connection);

		var opened = new TaskCompletionSource<SocketIO>(TaskCreationOptions.RunContinuationsAsynchronously);
		connection.Connect(socket => opened.TrySetResult(socket));
		SocketIO socket = await opened.Task.WaitAsync(Wait);
		Assert.NotNull(socket);

		async Task<bool> Authenticate(string password)
		{
			var reply = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			await socket.EmitAsync("authenticate", response => reply.TrySetResult(response.GetValue<bool>(0)), false, "admin", "", password);
			return await reply.Task.WaitAsync(Wait);
		}
		Assert.False(await Authenticate("wrong"));
		Assert.True(await Authenticate("admin"));

		var console = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
		socket.On("console", response => console.TrySetResult(response.GetValue<string>(0)));
		SocketConnection.SendCommand("status");
		Assert.Equal("status", await console.Task.WaitAsync(Wait));

		var message = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
		socket.On("message", response => message.TrySetResult(response.GetValue<JsonElement>(0)));
		// The echoed display field is expected to be admin, the user name of the server made
		// current here.
		new CurrentServer(ServerModel.FromServer(new Server { UserName = "admin" }));
		SocketConnection.SendMessage("local-1", 4, "player-uuid", "hello", true);
		JsonElement echoed = await message.Task.WaitAsync(Wait);
		Assert.Equal("local-1", echoed.GetProperty("localId").GetString());
		Assert.Equal("player-uuid", echoed.GetProperty("from").GetString());
		Assert.Equal("admin", echoed.GetProperty("display").GetString());
		Assert.True(echoed.GetProperty("ticket").GetBoolean());

		var deleted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		SocketConnection.Trigger("delete_user", "5c1e9b1a-0002-4000-8000-000000000002", response => deleted.TrySetResult(response.GetValue<bool>(0)));
		Assert.True(await deleted.Task.WaitAsync(Wait));

		var closed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
		// Subscribing before disconnecting makes sure the close is not missed.
		socket.OnDisconnected += (sender, reason) => closed.TrySetResult(reason);
		SocketConnection.DisconnectInstance();
		await closed.Task.WaitAsync(Wait);
		await AssertClosedPortIsOffline();
	}
}
