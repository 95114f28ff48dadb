using Mundial2026.Pages;

namespace Mundial2026;

public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState)
    {
        // The splash swaps in AppShell once it has been shown.
        return new Window(new WindowsSplashPage());
    }
}
