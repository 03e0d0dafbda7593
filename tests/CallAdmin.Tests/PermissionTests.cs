/*
 * Checks the mapping between permission names and eleven-character flag strings. It also checks
 * that ServerClientModel looks up permissions on the client before its group, and what its JSON
 * holds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using CallAdmin.Core.RemoteServer;
using CallAdmin.MVVM.Model.Server;
using Xunit;

namespace CallAdmin.Tests;

public class PermissionTests
{
	[Fact]
	public void NamesMapToFlagsAndBack()
	{
		// READ_CHAT sets the fourth character and READ_RCON the last. Naming READ_CHAT twice
		// changes nothing, and no names give all zeros.
		Assert.Equal("00010000001", Permission.BuildBinary("READ_CHAT", "READ_RCON", "READ_CHAT"));
		Assert.Equal("00000000000", Permission.BuildBinary());
		Assert.Equal("00100000000", Permission.GetId("ACTION_CONSOLE"));
		Assert.Equal("READ_RCON", Permission.GetLabel("00000000001"));
		// A string with several flags set matches no single name, so it has no label.
		Assert.Null(Permission.GetLabel("11111111111"));

		var known = Permission.GetKnownPermissions();
		Assert.Equal(11, known.Count);
		Assert.Equal("ERROR", known[0]);
		Assert.Equal("READ_RCON", known[10]);
		// Every known name survives the trip to its flags and back to its label.
		foreach (string name in known)
		{
			Assert.Equal(name, Permission.GetLabel(Permission.GetId(name)));
		}

		Assert.Throws<KeyNotFoundException>(() => Permission.GetId("administrator"));
		Assert.Throws<KeyNotFoundException>(() => Permission.BuildBinary("READ_CHAT", "administrator"));
	}

	[Fact]
	public void ClientPermissionsComeBeforeTheGroupsAndTravelAsJson()
	{
		var client = new ServerClientModel
		{
			Id = 7,
			Name = "mod",
			UUID = "u-7",
			Permissions = new[] { "READ_CHAT" },
			Group = new ServerGroupModel { Id = 2, Name = "admin", Permissions = null! }
		};
		// The group's permission list is null here, so this only passes because the client's own
		// list answers first.
		Assert.True(client.HasPermission("READ_CHAT"));

		client.Group.Permissions = new[] { "READ_RCON" };
		// A name the client lacks is then found in the group. The next assertion shows the lookup
		// is case-sensitive.
		Assert.True(client.HasPermission("READ_RCON"));
		Assert.False(client.HasClientPermission("READ_RCON"));
		Assert.False(client.HasPermission("read_chat"));

		JsonElement json = JsonDocument.Parse(client.ToJson()).RootElement;
		Assert.Equal(7, json.GetProperty("Id").GetInt32());
		Assert.Equal("u-7", json.GetProperty("UUID").GetString());
		Assert.Equal("READ_CHAT", json.GetProperty("Permissions")[0].GetString());
		JsonElement group = json.GetProperty("Group");
		// The nested group has exactly three properties, Name and Permissions among them.
		Assert.Equal(3, group.EnumerateObject().Count());
		Assert.Equal("admin", group.GetProperty("Name").GetString());
		Assert.Equal("READ_RCON", group.GetProperty("Permissions")[0].GetString());
	}
}
