/*
 * Finds the solution root by walking up from the test output folder and starts node in its
 * stubs/server folder with PORT set. Construction returns once the server has printed a line, and
 * Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace CallAdmin.Tests;

/// <summary>
/// Runs stubs/server/server.js on a free loopback port for the tests of one class.
/// </summary>
public sealed class StandInServer : IDisposable
{
	private readonly Process _process;

	public int Port { get; } = FreePort();

	public StandInServer()
	{
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "CallAdmin.slnx")))
		{
			root = Path.GetDirectoryName(root)!;
		}
		var start = new ProcessStartInfo("node", "server.js")
		{
			WorkingDirectory = Path.Combine(root, "stubs", "server"),
			RedirectStandardInput = true,
			RedirectStandardOutput = true
		};
		start.Environment["PORT"] = Port.ToString();
		_process = Process.Start(start)!;
		// Reading one line makes construction wait until the server has printed something, so
		// tests do not connect before it starts.
		_process.StandardOutput.ReadLine();
	}

	/// <summary>
	/// Port 0 lets the system pick a free port. The listener is stopped at once, so the port is
	/// free but not held for the caller.
	/// </summary>
	public static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Dispose()
	{
		_process.Kill();
		_process.Dispose();
	}
}
