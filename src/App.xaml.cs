/*
 * Application root whose constructor loads its XAML and opens MainPage.
 */
namespace BelleFen.DigitalDispalySignage;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();

		MainPage = new MainPage();
	}
}
