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
            await viewModel.LoadQualifiedAsync();
            viewModel.StartAutoRefresh();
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
