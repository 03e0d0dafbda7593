/*
 * Describes one client and its group, answers permission checks against both, and serialises
 * itself to JSON.
 */
using System.Text.Json;

namespace CallAdmin.MVVM.Model.Server;

public class ServerClientModel
{
	public int Id { get; set; }

	public bool Current { get; set; }

	public string Name { get; set; } = null!;


	public string UUID { get; set; } = null!;


	public bool Online { get; set; }

	public bool Admin { get; set; }

	public string[] Permissions { get; set; } = null!;


	public ServerGroupModel Group { get; set; } = null!;


	public bool HasClientPermission(string permission)
	{
		// The comparison is exact and case-sensitive, and an empty array gives false.
		foreach (string text in Permissions)
		{
			if (text.Equals(permission))
			{
				return true;
			}
		}
		return false;
	}

	public bool HasPermission(string permission)
	{
		if (HasClientPermission(permission))
		{
			return true;
		}
		// Group permissions are checked only when the client's own list has no match.
		return Group.HasPermission(permission);
	}

	public string ToJson(bool pretty = false)
	{
		// The group is flattened to its Id, Name and Permissions, and property names are written
		// unchanged because the default naming policy applies.
		var group = new { Group.Id, Group.Name, Group.Permissions };
		return JsonSerializer.Serialize(new { Id, Current, Name, UUID, Online, Admin, Permissions, Group = group }, new JsonSerializerOptions
		{
			WriteIndented = pretty
		});
	}
}
