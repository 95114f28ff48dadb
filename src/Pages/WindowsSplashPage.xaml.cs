/*
 * Splash page that waits about 1.3 seconds after it appears, then replaces the first window's page
 * with the app shell.
 */
namespace Mundial2026.Pages;

public partial class WindowsSplashPage : ContentPage
{
	public WindowsSplashPage()
	{
		InitializeComponent();
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await Task.Delay(1300);

		// The null-conditional comparison is false when there is no application or no window, so
		// the swap is skipped and the splash stays on screen.
		if (Application.Current?.Windows.Count > 0)
		{
			Application.Current.Windows[0].Page = new AppShell();
		}
	}
}
