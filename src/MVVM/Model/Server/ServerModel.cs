/*
 * Pairs a data-layer server record with display state; FromServer starts each record with the
 * offline colour and a ping of 0.
 */
using CallAdmin.Core.Color;
using CallAdmin.Core.Data.Model;

namespace CallAdmin.MVVM.Model.Server;

public class ServerModel
{
	public CallAdmin.Core.Data.Model.Server Server { get; set; } = null!;


	public string OnlineColor { get; set; } = null!;


	public long Ping { get; set; }


	internal static ServerModel FromServer(CallAdmin.Core.Data.Model.Server server)
	{
		return new ServerModel
		{
			Server = server,
			OnlineColor = OnlineColours.OFFLINE,
			Ping = 0L
		};
	}
}
