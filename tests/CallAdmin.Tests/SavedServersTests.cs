/*
 * Checks SQLiteHelper on a fresh database in a temporary working directory: it adds, finds, lists,
 * renames and removes one server.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CallAdmin.Core.Data;
using CallAdmin.Core.Data.Model;
using Xunit;

namespace CallAdmin.Tests;

public class SavedServersTests
{
	/// <summary>
	/// Polls every 50 ms for up to 100 tries, about five seconds, then asserts once more.
	/// UpdateServer and RemoveServer are not awaited, so their effect must be waited for.
	/// </summary>
	private static async Task Eventually(Func<Task<bool>> condition)
	{
		for (int i = 0; i < 100 && !await condition(); i++)
		{
			await Task.Delay(50);
		}
		Assert.True(await condition());
	}

	[Fact]
	public async Task ServersAreAddedFoundUpdatedAndRemoved()
	{
		string folder = Directory.CreateTempSubdirectory().FullName;
		string previous = Directory.GetCurrentDirectory();
		// The database file is created in the current directory, so the test moves to the
		// temporary folder and the finally block moves back.
		Directory.SetCurrentDirectory(folder);
		try
		{
			// RunContinuationsAsynchronously keeps the awaiting test from running inside the
			// helper's event handler.
			var available = new TaskCompletionSource<SQLiteHelper>(TaskCreationOptions.RunContinuationsAsynchronously);
			SQLiteHelper.OnAvailable += (sender, helper) => available.TrySetResult(helper);
			// The new object itself is not used; the ready helper arrives through the static
			// OnAvailable event.
			new SQLiteHelper();
			SQLiteHelper helper = await available.Task.WaitAsync(TimeSpan.FromSeconds(10));
			Assert.True(File.Exists(Path.Combine(folder, "database.db")));

			var added = new TaskCompletionSource<Server>(TaskCreationOptions.RunContinuationsAsynchronously);
			helper.OnServerAdd += (sender, server) => added.TrySetResult(server);
			helper.AddServer("localhost", "Alpha", 3000, "#FF000000", "admin", "secret", false);
			Server stored = await added.Task.WaitAsync(TimeSpan.FromSeconds(10));
			Assert.True(stored.Id > 0);

			// A match needs both the host and the port: changing either one gives false.
			Assert.True(await helper.ServerExists("localhost", 3000));
			Assert.False(await helper.ServerExists("localhost", 3001));
			Assert.False(await helper.ServerExists("example.org", 3000));

			Server listed = Assert.Single(await helper.GetServers());
			Assert.Equal(stored.Id, listed.Id);
			Assert.Equal("Alpha", listed.DisplayName);

			listed.DisplayName = "Beta";
			helper.UpdateServer(listed);
			await Eventually(async () => (await helper.GetServers()).Single().DisplayName == "Beta");

			helper.RemoveServer(listed);
			await Eventually(async () => (await helper.GetServers()).Length == 0);
		}
		finally
		{
			Directory.SetCurrentDirectory(previous);
		}
	}
}
