using System.Windows;

namespace CallAdmin
{
	public partial class App : Application
	{
	}
}
