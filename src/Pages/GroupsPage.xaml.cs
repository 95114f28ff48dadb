/*
 * Builds a page bound to a new GroupsViewModel and loads its groups the first time the page
 * appears with none loaded.
 */
using Mundial2026.ViewModels;

namespace Mundial2026.Pages;

public partial class GroupsPage : ContentPage
{
    public GroupsPage()
    {
        InitializeComponent();
        BindingContext = new GroupsViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // A non-empty Groups collection skips loading, so returning to the page keeps the groups
        // already loaded.
        if (BindingContext is GroupsViewModel viewModel && viewModel.Groups.Count == 0)
        {
            await viewModel.LoadGroupsAsync();
        }
    }
}
