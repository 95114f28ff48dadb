/*
 * Page that owns a MatchesViewModel, starting its live refresh each time the page appears and
 * stopping it when the page disappears, so refreshing runs only while the page is shown.
 */
using Mundial2026.ViewModels;

namespace Mundial2026.Pages;

public partial class MatchesPage : ContentPage
{
    public MatchesPage()
    {
        InitializeComponent();
        BindingContext = new MatchesViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is MatchesViewModel strongLiveViewModel)
            strongLiveViewModel.StartLiveRefresh();

        // The first load happens only while Matches is empty, so showing the page again keeps the
        // list it already has.
        if (BindingContext is MatchesViewModel viewModel && viewModel.Matches.Count == 0)
        {
            await viewModel.LoadMatchesAsync();
        }
    }

    protected override void OnDisappearing()
    {
        if (BindingContext is MatchesViewModel viewModel)
            viewModel.StopLiveRefresh();

        base.OnDisappearing();
    }
}
