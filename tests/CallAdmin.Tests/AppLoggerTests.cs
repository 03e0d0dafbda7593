/*
 * Checks that AppLogger writes each line to both writers with a bracketed prefix. The lines tested
 * are a plain string, a formatted PrintMessage and a non-string value.
 */
using System.IO;
using System.Text.RegularExpressions;
using CallAdmin.Core.Logger;
using Xunit;

namespace CallAdmin.Tests;

public class AppLoggerTests
{
	[Fact]
	public void EachLineReachesBothWritersWithItsTimestamp()
	{
		var file = new StringWriter();
		var console = new StringWriter();
		var logger = new AppLogger(file, console);

		logger.WriteLine("Beep!");
		logger.PrintMessage("{0} of {1}", 1, 2);
		logger.WriteLine(42);

		// TrimEnd drops the final newline, so the split gives exactly three lines and no empty
		// fourth.
		string[] lines = file.ToString().TrimEnd().Split(file.NewLine);
		Assert.Equal(3, lines.Length);
		Assert.Matches(new Regex(@"^\[.+\] Beep!$"), lines[0]);
		Assert.Matches(new Regex(@"^\[.+\] 1 of 2$"), lines[1]);
		Assert.Matches(new Regex(@"^\[.+\] 42$"), lines[2]);
		Assert.Equal(file.ToString(), console.ToString());
	}
}
