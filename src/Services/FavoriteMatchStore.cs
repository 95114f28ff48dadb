/*
 * Persists a single favorite match by its match number in MAUI preferences, and resolves that
 * number back against a caller-supplied match list.
 */
using Microsoft.Maui.Storage;
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class FavoriteMatchStore
{
    private const string FavoriteMatchNumberKey = "copa7.favorite_match_number";

    public int? FavoriteMatchNumber
    {
        get
        {
            var matchNumber = Preferences.Default.Get(FavoriteMatchNumberKey, 0);
            // Zero is the missing-key default, so any stored number of zero or below reads as no
            // favorite.
            return matchNumber > 0 ? matchNumber : null;
        }
    }

    public void SaveFavorite(WorldCupMatch match)
    {
        Preferences.Default.Set(FavoriteMatchNumberKey, match.MatchNumber);
    }

    public WorldCupMatch? FindFavorite(IReadOnlyList<WorldCupMatch> matches)
    {
        var favoriteMatchNumber = FavoriteMatchNumber;
        // Returns null when nothing is saved or when the saved number is not in the given list.
        return favoriteMatchNumber is null
            ? null
            : matches.FirstOrDefault(match => match.MatchNumber == favoriteMatchNumber.Value);
    }

    public bool IsFavorite(WorldCupMatch match)
    {
        return FavoriteMatchNumber is int matchNumber && matchNumber == match.MatchNumber;
    }
}
