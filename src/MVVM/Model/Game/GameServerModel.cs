/*
 * One game server's chat history; GameViewModel matches incoming chat to it by Id and Name
 * together.
 */
using System.Collections.ObjectModel;

namespace CallAdmin.MVVM.Model.Game;

internal class GameServerModel
{
	public int Id { get; set; }

	public string Name { get; set; } = null!;


	public ObservableCollection<GameMessageModel> Messages { get; set; } = null!;

}
