/*
 * Keeps a short, newest-first history of live match events in app preferences as one JSON array
 * under a single key. Add reads the current list, puts the new entry in front and writes the list
 * back, capped at MaxEntries. GetRecent never throws on missing or unreadable data; it returns an
 * empty list instead.
 */
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Mundial2026.Services;

public sealed class LiveMatchEventHistoryStore
{
    private const string HistoryKey = "pelverex.live_event_history";
    /// <summary>
    /// Cap on stored entries; the oldest fall off the end once a 26th entry is added.
    /// </summary>
    private const int MaxEntries = 25;

    public IReadOnlyList<LiveMatchHistoryEntry> GetRecent()
    {
        var raw = Preferences.Default.Get(HistoryKey, string.Empty);
        if (string.IsNullOrWhiteSpace(raw))
        {
            return Array.Empty<LiveMatchHistoryEntry>();
        }

        try
        {
            // A stored literal "null" deserializes to null, so the fallback keeps callers from
            // ever getting null.
            return JsonSerializer.Deserialize<LiveMatchHistoryEntry[]>(raw) ?? Array.Empty<LiveMatchHistoryEntry>();
        }
        catch (JsonException)
        {
            return Array.Empty<LiveMatchHistoryEntry>();
        }
    }

    public void Add(LiveMatchHistoryEntry entry)
    {
        // Example: with 25 stored entries, the new one goes first and the oldest is dropped by
        // Take.
        var items = new[] { entry }
            .Concat(GetRecent())
            .Take(MaxEntries)
            .ToArray();

        Preferences.Default.Set(HistoryKey, JsonSerializer.Serialize(items));
    }

    public void Clear()
    {
        Preferences.Default.Remove(HistoryKey);
    }
}
