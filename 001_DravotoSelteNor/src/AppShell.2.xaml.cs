using Dravoto.SelteNor.Helpers;
using Dravoto.SelteNor.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppShell : Shell
	{
	}
}
