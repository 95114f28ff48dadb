/*
 * Shows the live-match events that LiveMatchEventHistoryStore keeps, as display items. LoadHistory
 * wraps each stored entry in an EventHistoryItemViewModel and replaces Events. ClearHistory
 * empties the store and then reloads, so the list always follows the store. Each item turns its
 * entry's event type into a Spanish label and a background and text color pair.
 */
using System.Globalization;
using System.Windows.Input;
using Mundial2026.Services;

namespace Mundial2026.ViewModels;

public sealed class EventHistoryViewModel : BindableObject
{
    private readonly LiveMatchEventHistoryStore historyStore = new();
    private bool isRefreshing;
    private IReadOnlyList<EventHistoryItemViewModel> events = Array.Empty<EventHistoryItemViewModel>();

    public EventHistoryViewModel()
    {
        RefreshCommand = new Command(LoadHistory);
        ClearCommand = new Command(ClearHistory);
    }

    public ICommand RefreshCommand { get; }

    public ICommand ClearCommand { get; }

    public IReadOnlyList<EventHistoryItemViewModel> Events
    {
        get => events;
        // Summary and EmptyMessage are both computed from Events.Count, so they are notified here
        // as well; without that, bindings would keep the old count and empty text.
        private set
        {
            events = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Summary));
            OnPropertyChanged(nameof(EmptyMessage));
        }
    }

    public string Summary => $"{Events.Count} eventos registrados";

    public string EmptyMessage => Events.Count == 0
        ? "Aun no hay eventos. Los goles, VAR y finales de los partidos en vivo apareceran aqui."
        : string.Empty;

    public bool IsRefreshing
    {
        get => isRefreshing;
        set
        {
            isRefreshing = value;
            OnPropertyChanged();
        }
    }

    public void LoadHistory()
    {
        // The store keeps the newest event first.
        Events = historyStore.GetRecent()
            .Select(entry => new EventHistoryItemViewModel(entry))
            .ToArray();
        // The load runs synchronously, so the refresh flag is reset right after it, letting any
        // binding that set it to true see the refresh end.
        IsRefreshing = false;
    }

    private void ClearHistory()
    {
        historyStore.Clear();
        // Reloading from the store, rather than assigning an empty array, makes Events, Summary
        // and EmptyMessage show what the store actually holds after Clear.
        LoadHistory();
    }
}

public sealed class EventHistoryItemViewModel(LiveMatchHistoryEntry entry)
{
    /// <summary>
    /// An event type with no case here falls back to the enum member's name.
    /// </summary>
    public string EventTypeLabel => entry.EventType switch
    {
        LiveMatchPipelineEventType.FavoriteSelected => "Favorito",
        LiveMatchPipelineEventType.Kickoff => "En vivo",
        LiveMatchPipelineEventType.Goal => "Gol",
        LiveMatchPipelineEventType.Var => "VAR",
        LiveMatchPipelineEventType.Final => "Final",
        LiveMatchPipelineEventType.Penalty => "Penal",
        LiveMatchPipelineEventType.Qualification => "Clasificacion",
        LiveMatchPipelineEventType.RedCard => "Tarjeta roja",
        _ => entry.EventType.ToString()
    };

    public Color EventColor => Color.FromArgb(ColorPair.Background);

    public Color EventTextColor => Color.FromArgb(ColorPair.Text);

    public string Minute => entry.Minute;

    public string Score => $"{entry.HomeScore} - {entry.AwayScore}";

    public string EventName => entry.EventName;

    public string MatchTitle => entry.MatchTitle;

    /// <summary>
    /// Converts to the device's local time and then formats with the invariant culture, so month
    /// abbreviations and the AM/PM marker stay in English whatever the device language is.
    /// </summary>
    public string OccurredAt => entry.OccurredAt.ToLocalTime().ToString("d MMM yyyy h:mm:ss tt", CultureInfo.InvariantCulture);

    public string MatchNumber => $"Partido #{entry.MatchNumber}";

    /// <summary>
    /// Goal, Var, Final, Penalty, RedCard and Qualification each get their own pair; every other
    /// type, such as Kickoff or FavoriteSelected, falls back to the last pair.
    /// </summary>
    private (string Background, string Text) ColorPair => entry.EventType switch
    {
        LiveMatchPipelineEventType.Goal => ("#0B8F73", "#FFFFFF"),
        LiveMatchPipelineEventType.Var => ("#D8A31A", "#111417"),
        LiveMatchPipelineEventType.Final => ("#071B2C", "#FFFFFF"),
        LiveMatchPipelineEventType.Penalty => ("#324E7B", "#FFFFFF"),
        LiveMatchPipelineEventType.RedCard => ("#7A2732", "#FFFFFF"),
        LiveMatchPipelineEventType.Qualification => ("#B8870B", "#FFFFFF"),
        _ => ("#35D0A2", "#071B2C")
    };
}
