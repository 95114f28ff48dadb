/*
 * Gives the qualified page a new view model. Each time the page appears, it starts the view
 * model's auto-refresh and then loads the data; when the page disappears, it stops the refresh.
 */
using Mundial2026.ViewModels;

namespace Mundial2026.Pages;

public partial class QualifiedPage : ContentPage
{
    public QualifiedPage()
    {
        InitializeComponent();
        BindingContext = new QualifiedViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is QualifiedViewModel viewModel)
        {
            viewModel.StartAutoRefresh();
            await viewModel.LoadQualifiedAsync();
        }
    }

    protected override void OnDisappearing()
    {
        if (BindingContext is QualifiedViewModel viewModel)
        {
            viewModel.StopAutoRefresh();
        }

        base.OnDisappearing();
    }
}
