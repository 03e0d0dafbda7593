/*
 * A named permission group whose HasPermission does an exact, case-sensitive search of its
 * Permissions array and returns false when the array is empty.
 */
namespace CallAdmin.MVVM.Model.Server;

public class ServerGroupModel
{
	public int Id { get; set; }

	public string Name { get; set; } = null!;


	public string[] Permissions { get; set; } = null!;


	public bool HasPermission(string permission)
	{
		foreach (string text in Permissions)
		{
			if (text.Equals(permission))
			{
				return true;
			}
		}
		return false;
	}
}
