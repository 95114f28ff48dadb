/*
 * Gives the projection page a new view model when it is built, and has that view model load its
 * projection every time the page appears.
 */
using Mundial2026.ViewModels;

namespace Mundial2026.Pages;

public partial class ProjectionPage : ContentPage
{
    public ProjectionPage()
    {
        InitializeComponent();
        BindingContext = new ProjectionViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is ProjectionViewModel viewModel)
        {
            await viewModel.LoadProjectionAsync();
        }
    }
}
