namespace CallAdmin.MVVM.Model.Server;

public class ServerGroupModel
{
	public int Id { get; set; }

	public string Name { get; set; } = null!;


	public string[] Permissions { get; set; } = null!;


	/// <summary>
	/// Exact, case-sensitive match against the group's list, with no wildcards. Permissions must be
	/// set.
	/// </summary>
	public bool HasPermission(string permission)
	{
		string[] permissions = Permissions;
		foreach (string text in permissions)
		{
			if (text.Equals(permission))
			{
				return true;
			}
		}
		return false;
	}
}
