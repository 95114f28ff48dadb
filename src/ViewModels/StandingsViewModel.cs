/*
 * Loads group standings from WorldCupDataService and exposes them for binding, along with a
 * derived match count and a source line. Manual refreshes go through RefreshCommand, and timed
 * ones run in a loop that StartAutoRefresh begins and StopAutoRefresh ends. Both paths call
 * LoadStandingsAsync, where IsRefreshing prevents overlapping loads and disables the command
 * meanwhile.
 */
using System.Windows.Input;
using Mundial2026.Models;
using Mundial2026.Services;

namespace Mundial2026.ViewModels;

public sealed class StandingsViewModel : BindableObject
{
    private const int RefreshIntervalSeconds = 60;
    private bool isRefreshing;
    private CancellationTokenSource? refreshCancellationTokenSource;
    private readonly WorldCupDataService worldCupDataService = new();
    private string sourceSummary = "Fuente pendiente";
    private IReadOnlyList<GroupStanding> standings = Array.Empty<GroupStanding>();

    public StandingsViewModel()
    {
        // The manual refresh passes no token, so only loads started by the timed loop can be
        // cancelled.
        RefreshCommand = new Command(async () => await LoadStandingsAsync(), () => !IsRefreshing);
    }

    public IReadOnlyList<GroupStanding> Standings
    {
        get => standings;
        private set
        {
            standings = value;
            OnPropertyChanged();
            // Summary is computed from Standings, so its change must be raised here too.
            OnPropertyChanged(nameof(Summary));
        }
    }

    public ICommand RefreshCommand { get; }

    public string Summary
    {
        get
        {
            // Each match counts once for each of its two teams, hence the halving; a group of four
            // where every team played 3 gives 12 / 2 = 6.
            var playedGames = Standings.Sum(group => group.Rows.Sum(row => row.Played)) / 2;
            return $"{Standings.Count} grupos | {playedGames} partidos aplicados";
        }
    }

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
        // Re-evaluating CanExecute here disables the refresh command for the whole load.
        set
        {
            isRefreshing = value;
            OnPropertyChanged();
            (RefreshCommand as Command)?.ChangeCanExecute();
        }
    }

    public void StartAutoRefresh()
    {
        // The guard keeps a second call from starting a parallel loop.
        if (refreshCancellationTokenSource is not null)
        {
            return;
        }

        refreshCancellationTokenSource = new CancellationTokenSource();
        _ = RunRefreshLoopAsync(refreshCancellationTokenSource.Token);
    }

    public void StopAutoRefresh()
    {
        refreshCancellationTokenSource?.Cancel();
        refreshCancellationTokenSource?.Dispose();
        // Clearing the field lets StartAutoRefresh begin a new loop later.
        refreshCancellationTokenSource = null;
    }

    public async Task LoadStandingsAsync(CancellationToken cancellationToken = default)
    {
        if (IsRefreshing)
        {
            return;
        }

        // Once the token is cancelled, exceptions pass the filter and reach the loop, which stops;
        // finally still clears the flag.
        try
        {
            IsRefreshing = true;
            Standings = await worldCupDataService.GetStandingsAsync(cancellationToken);
            SourceSummary = $"Calendario: {worldCupDataService.SourceName} | Tabla: ESPN | Actualizado: {DateTime.Now:h:mm:ss tt}";
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // A failed load keeps the timed loop alive and shows why.
            SourceSummary = $"No se pudo actualizar la tabla: {ex.Message}";
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    private async Task RunRefreshLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // The wait comes first, so the first timed load runs a minute after starting;
                // cancelling during the wait throws and ends the loop.
                await Task.Delay(TimeSpan.FromSeconds(RefreshIntervalSeconds), cancellationToken);
                await LoadStandingsAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }
}
