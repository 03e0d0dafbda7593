/*
 * Data for one chat or console line. Sorting and Id start at -1 until set, and IsFirst has three
 * states; AdminViewModel fills one of these per console line.
 */
using System;
using CallAdmin.Core.Color;

namespace CallAdmin.MVVM.Model.Report;

internal class MessageModel
{
	public int Sorting { get; set; } = -1;


	public string Id { get; set; } = "-1";


	public string UserName { get; set; } = null!;


	public string UserColor { get; set; } = null!;


	public string Message { get; set; } = "";


	public DateTime Time { get; set; }

	public bool IsNative { get; set; }

	public bool? IsFirst { get; set; }

	public bool IsSending { get; set; }
}
