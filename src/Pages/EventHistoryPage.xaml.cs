/*
 * Page that builds its own history view model and has it reload the history whenever the page
 * appears.
 */
namespace Mundial2026.Pages;

public partial class EventHistoryPage : ContentPage
{
	public EventHistoryPage()
	{
		InitializeComponent();
		BindingContext = new ViewModels.EventHistoryViewModel();
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// If the binding context has been swapped for another type, the reload is skipped.
		if (BindingContext is ViewModels.EventHistoryViewModel viewModel)
			viewModel.LoadHistory();
	}
}
