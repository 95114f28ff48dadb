/*
 * Page that exposes a fixed Spanish title and message to its bindings through a record.
 */
namespace Mundial2026.Pages;

public partial class PlaceholderPage : ContentPage
{
    public PlaceholderPage()
    {
        InitializeComponent();
        // The page's loaded layout binds against this record, replaced if set again.
        BindingContext = new PlaceholderPageModel("Proximamente", "Aqui organizaremos la siguiente parte del Mundial 2026.");
    }
}

public sealed record PlaceholderPageModel(string Title, string Message);
