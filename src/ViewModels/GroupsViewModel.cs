/*
 * Loads the World Cup groups from WorldCupDataService and exposes them for binding, with a count
 * summary and a source line. The command and direct callers share LoadGroupsAsync. IsRefreshing
 * stops overlapping loads and disables the command while a load runs.
 */
using System.Windows.Input;
using Mundial2026.Models;
using Mundial2026.Services;

namespace Mundial2026.ViewModels;

public sealed class GroupsViewModel : BindableObject
{
    private readonly WorldCupDataService worldCupDataService = new();
    private bool isRefreshing;
    private string sourceSummary = "Fuente pendiente";
    private IReadOnlyList<WorldCupGroup> groups = Array.Empty<WorldCupGroup>();

    public GroupsViewModel()
    {
        // The can-execute check reads IsRefreshing, and the IsRefreshing setter calls
        // ChangeCanExecute, so the button turns off during a load and back on afterwards.
        RefreshCommand = new Command(async () => await LoadGroupsAsync(), () => !IsRefreshing);
    }

    public IReadOnlyList<WorldCupGroup> Groups
    {
        get => groups;
        private set
        {
            groups = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Summary));
        }
    }

    public ICommand RefreshCommand { get; }

    public string Summary => $"{Groups.Count} grupos | {Groups.Sum(group => group.Teams.Count)} selecciones";

    public string SourceSummary
    {
        get => sourceSummary;
        private set
        {
            sourceSummary = value;
            OnPropertyChanged();
        }
    }

    public bool IsRefreshing
    {
        get => isRefreshing;
        set
        {
            isRefreshing = value;
            OnPropertyChanged();
            (RefreshCommand as Command)?.ChangeCanExecute();
        }
    }

    public async Task LoadGroupsAsync(CancellationToken cancellationToken = default)
    {
        if (IsRefreshing)
        {
            return;
        }

        try
        {
            IsRefreshing = true;
            Groups = await worldCupDataService.GetGroupsAsync(cancellationToken);
            // This is set only after a successful load. If GetGroupsAsync throws, the finally
            // block still resets the flag, the exception propagates, and the previous groups and
            // source text stay.
            SourceSummary = $"Calendario: {worldCupDataService.SourceName} | Actualizado: {DateTime.Now:h:mm:ss tt}";
        }
        finally
        {
            IsRefreshing = false;
        }
    }
}
