/*
 * Maps permission names to 11-character bit strings, each with a single '1' at its own position,
 * kept in a JsonDocument built once from an anonymous object. Lookups work in both directions
 * between name and string, and BuildBinary merges several names into one combined string.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace CallAdmin.Core.RemoteServer;

public class Permission
{
	private static readonly JsonDocument Permissions = JsonDocument.Parse(JsonSerializer.Serialize(new
	{
		ERROR = "10000000000",
		ACTION_SERVER_STOP = "01000000000",
		ACTION_CONSOLE = "00100000000",
		READ_CHAT = "00010000000",
		WRITE_CHAT_NODE = "00001000000",
		WRITE_CHAT_GLOBAL = "00000100000",
		READ_CONSOLE = "00000010000",
		READ_LOGS = "00000001000",
		EXECUTE_COMMAND = "00000000100",
		USE_CUSTOM_COMMANDS = "00000000010",
		READ_RCON = "00000000001"
	}));

	public static ObservableCollection<string> GetKnownPermissions()
	{
		ObservableCollection<string> observableCollection = new ObservableCollection<string>();
		foreach (JsonProperty item in Permissions.RootElement.EnumerateObject())
		{
			observableCollection.Add(item.Name);
		}
		return observableCollection;
	}

	public static string GetId(string name)
	{
		// GetProperty throws KeyNotFoundException for a name not in the table, and the match is
		// case-sensitive.
		return Permissions.RootElement.GetProperty(name).GetString();
	}

	public static string? GetLabel(string id)
	{
		foreach (JsonProperty current in Permissions.RootElement.EnumerateObject())
		{
			if (current.Value.GetString().Equals(id))
			{
				return current.Name;
			}
		}
		return null;
	}

	public static string BuildBinary(params string[] groups)
	{
		string text = "00000000000";
		JsonElement rootElement = Permissions.RootElement;
		foreach (string key in groups)
		{
			// Sets the character at the name's single '1' position: READ_CHAT and READ_RCON give
			// "00010000001", a repeated name changes nothing, and no names leave all zeros.
			int index = rootElement.GetProperty(key).GetString().IndexOf('1');
			char[] array = text.ToCharArray();
			array[index] = '1';
			text = new string(array);
		}
		return text;
	}
}
