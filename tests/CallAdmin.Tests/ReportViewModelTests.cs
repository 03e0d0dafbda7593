/*
 * Checks that a second ReportViewModel, as made for a new window, sees the reports added through
 * the first. After switching to the tickets view, it shows the tickets welcome message instead of
 * those reports.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using CallAdmin.MVVM.Model.Report;
using CallAdmin.MVVM.ViewModel.Report;
using Xunit;

namespace CallAdmin.Tests;

public class ReportViewModelTests
{
	[Fact]
	public void NewWindowKeepsBothViews()
	{
		// As at the app's start: no view model yet, the reports view chosen.
		typeof(ReportViewModel).GetField("INSTANCE", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
		// Clearing the private static INSTANCE and choosing the reports view undoes any static
		// state another test in the run may have left.
		ReportViewModel.SetTicketView(false);

		var first = new ReportViewModel();
		ReportViewModel.SetTicketView(true);
		Assert.Contains(first.Messages, m => m.Message.StartsWith("Welcome to the tickets view!"));
		ReportViewModel.SetTicketView(false);

		var report = new ContactModel { UniqueId = "player-1", UserName = "player", Messages = new ObservableCollection<MessageModel>() };
		first.ActiveReports.Add(report);

		var second = new ReportViewModel();
		Assert.Contains(report, second.ActiveReports);
		ReportViewModel.SetTicketView(true);
		Assert.DoesNotContain(report, second.ActiveReports);
		Assert.Contains(second.Messages, m => m.Message.StartsWith("Welcome to the tickets view!"));
	}
}
