/*
 * Holds one contact's conversation and offers a short preview of its latest message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CallAdmin.MVVM.Model.Report;

internal class ContactModel
{
	public int ServerId { get; set; }

	public string UniqueId { get; set; } = null!;


	public string UserName { get; set; } = null!;


	public string MessageStatus { get; set; } = null!;


	public ObservableCollection<MessageModel> Messages { get; set; } = null!;


	public string? LastMessage
	{
		get
		{
			if (!Messages.Any())
			{
				return null;
			}
			if (Messages.Last().Message == null)
			{
				return null;
			}
			// The preview is at most 16 characters, so "Hello, can you help me" becomes "Hello,
			// can you h"; it is null when there are no messages.
			return Messages.Last().Message.Substring(0, Math.Min(Messages.Last().Message.Length, 16));
		}
	}
}
