/*
 * Creates its own StandingsViewModel as binding context, starts auto-refresh and loads standings
 * each time the page appears, and stops auto-refresh when it disappears.
 */
using Mundial2026.ViewModels;

namespace Mundial2026.Pages;

public partial class StandingsPage : ContentPage
{
    public StandingsPage()
    {
        InitializeComponent();
        BindingContext = new StandingsViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is StandingsViewModel viewModel)
        {
            viewModel.StartAutoRefresh();
            await viewModel.LoadStandingsAsync();
        }
    }

    protected override void OnDisappearing()
    {
        if (BindingContext is StandingsViewModel viewModel)
        {
            // Pairs with StartAutoRefresh in OnAppearing, so refreshing stops while the page is
            // hidden.
            viewModel.StopAutoRefresh();
        }

        base.OnDisappearing();
    }
}
