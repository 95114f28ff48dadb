/*
 * MAUI page code-behind that binds a new PremiumViewModel, then on each appearance loads it and
 * awaits a billing refresh.
 */
using Microsoft.Maui.Controls;
using Mundial2026.ViewModels;

namespace Mundial2026.Pages;

public partial class PremiumPage : ContentPage
{
    public PremiumPage()
    {
        InitializeComponent();
        BindingContext = new PremiumViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is PremiumViewModel vm)
        {
            // Load completes before the billing refresh starts, since it is called synchronously
            // first.
            vm.Load();
            await vm.RefreshBillingAsync();
        }
    }
}
