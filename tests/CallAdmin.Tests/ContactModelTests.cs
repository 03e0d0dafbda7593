/*
 * Checks that ContactModel.LastMessage follows the newest message: null for none, short text
 * unchanged, the first 16 characters of a 40-character text, and null for a null text.
 */
using System.Collections.ObjectModel;
using CallAdmin.MVVM.Model.Report;
using Xunit;

namespace CallAdmin.Tests;

public class ContactModelTests
{
	[Fact]
	public void LastMessagePreviewsTheNewestMessage()
	{
		var contact = new ContactModel { Messages = new ObservableCollection<MessageModel>() };
		Assert.Null(contact.LastMessage);

		contact.Messages.Add(new MessageModel { Message = "first" });
		Assert.Equal("first", contact.LastMessage);

		contact.Messages.Add(new MessageModel { Message = new string('a', 20) + new string('b', 20) });
		Assert.Equal(new string('a', 16), contact.LastMessage);

		contact.Messages.Add(new MessageModel { Message = null! });
		Assert.Null(contact.LastMessage);
	}
}
