using Mundial2026.Pages;

namespace Mundial2026;

public partial class AppShell : Shell
{
    public AppShell()
    {
        // Must run first so MainTabBar and Sr7ShellContent exist before removal.
        InitializeComponent();

        // LiveMatchPage is outside the tab bar, so it needs this route.
        Routing.RegisterRoute(nameof(LiveMatchPage), typeof(LiveMatchPage));

        // SR7 queda como acción premium dentro del menú, no como pestaña principal.
        MainTabBar.Items.Remove(Sr7ShellContent);
    }
}
