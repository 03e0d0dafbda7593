/*
 * Plain data for one chat line: sender, text and local display time, as GameViewModel fills them
 * in.
 */
using System;
using CallAdmin.Core.Data.Model;

namespace CallAdmin.MVVM.Model.Game;

internal class GameMessageModel
{
	public string Server { get; set; } = null!;


	public string UserName { get; set; } = null!;


	public string Message { get; set; } = "";


	public DateTime Time { get; set; }
}
