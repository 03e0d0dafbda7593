/*
 * Holds one line of output text with its time.
 */
using System;

namespace CallAdmin.MVVM.Model.Rcon;

internal class RconMessageModel
{
	public string Message { get; set; } = "";


	public DateTime Time { get; set; }
}
