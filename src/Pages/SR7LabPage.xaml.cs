/*
 * A MAUI page that plays a scripted Colombia–Portugal demo match with mascot images, a score label
 * and a colored event banner, and keeps a matches view model refreshing while it is on screen.
 * Each button handler changes the score or the images, then awaits a shared banner routine and a
 * short animation that puts the images back as they were. The two score fields are the only demo
 * state. They live only on this page. The test controls are hidden unless internal testing is on.
 * The overlay helpers choose one match to show: the favorite, then a live match, then the next
 * scheduled one, then the last one.
 */
using Mundial2026.Services;

namespace Mundial2026.Pages;

public partial class SR7LabPage : ContentPage
{
    private readonly WorldCupDataService worldCupDataService = new();
    private readonly FavoriteMatchStore favoriteMatchStore = new();
    private readonly IRealMatchFeedService realMatchFeedService = new EspnRealMatchFeedService();
    /// <summary>
    /// This view model fills once and then refreshes only between OnAppearing and OnDisappearing.
    /// </summary>
    private readonly ViewModels.MatchesViewModel liveRefreshViewModel = new();
    /// <summary>
    /// These are local demo counters, separate from any feed data; the VAR handlers keep them from
    /// going below zero.
    /// </summary>
    private int colombiaScore;
    private int portugalScore;

    public SR7LabPage()
    {
        InitializeComponent();
        // Both panels start hidden, so the test controls appear only after the toggle and only
        // when internal testing is on.
        ToggleDebugControlsButton.IsVisible = AppBuildMode.InternalTestingEnabled;
        DemoMatchPanel.IsVisible = false;
        DebugControlsPanel.IsVisible = false;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The page loads only when the list is empty, so coming back to it reuses the loaded
        // matches, and refresh starts after that load is done.
        if (liveRefreshViewModel.Matches.Count == 0)
        {
            await liveRefreshViewModel.LoadMatchesAsync();
        }

        liveRefreshViewModel.StartLiveRefresh();
    }

    protected override void OnDisappearing()
    {
        // Refresh is stopped here so the view model does not keep polling while the page is not
        // shown.
        liveRefreshViewModel.StopLiveRefresh();
        base.OnDisappearing();
    }

    private void ToggleDebugControls_Clicked(object? sender, EventArgs e)
    {
        // This guard hides the panel even if the button was somehow clicked while testing is off.
        if (!AppBuildMode.InternalTestingEnabled)
        {
            DebugControlsPanel.IsVisible = false;
            return;
        }

        // One flag drives both panels and the button text, so they always show or hide together.
        var show = !DebugControlsPanel.IsVisible;
        DebugControlsPanel.IsVisible = show;
        DemoMatchPanel.IsVisible = show;
        ToggleDebugControlsButton.Text = show ? "Ocultar pruebas" : "Pruebas";
    }

    private async void ColombiaGoal_Clicked(object? sender, EventArgs e)
    {
        // The score is updated before the animation, so the label shows the new value at once.
        colombiaScore++;
        ScoreLabel.Text = $"{colombiaScore} - {portugalScore}";
        await ShowGoalAsync(ColombiaImage, "Colombia", "Luis Diaz", "sr7_colombia_normal.png", RandomColombiaGoal());
    }

    private async void PortugalGoal_Clicked(object? sender, EventArgs e)
    {
        portugalScore++;
        ScoreLabel.Text = $"{colombiaScore} - {portugalScore}";
        await ShowGoalAsync(PortugalImage, "Portugal", "Cristiano Ronaldo", "sr7_portugal_normal.png", RandomPortugalGoal());
    }

    private async void ColombiaVar_Clicked(object? sender, EventArgs e)
    {
        // The score is clamped at zero: at 0 - 2, a Colombia VAR leaves 0 - 2 but still plays the
        // sad animation and banner.
        if (colombiaScore > 0)
        {
            colombiaScore--;
        }

        ScoreLabel.Text = $"{colombiaScore} - {portugalScore}";
        await ShowSadAsync(ColombiaImage, "VAR: GOL ANULADO", "Se anula el gol de Colombia", "sr7_colombia_normal.png", "sr7_colombia_sad.png");
    }

    private async void PortugalVar_Clicked(object? sender, EventArgs e)
    {
        if (portugalScore > 0)
        {
            portugalScore--;
        }

        ScoreLabel.Text = $"{colombiaScore} - {portugalScore}";
        await ShowSadAsync(PortugalImage, "VAR: GOL ANULADO", "Se anula el gol de Portugal", "sr7_portugal_normal.png", "sr7_portugal_sad.png");
    }

    private async void Shootout_Clicked(object? sender, EventArgs e)
    {
        // The tension images stay up for the banner and the shake, and the normal images come back
        // only after both shakes finish.
        ColombiaImage.Source = "sr7_colombia_shootout_tension.png";
        PortugalImage.Source = "sr7_portugal_shootout_tension.png";
        await ShowBannerAsync("TANDA DE PENALES", "Definicion desde el punto penal", Color.FromArgb("#324E7B"), Colors.White, Color.FromArgb("#DDE8FF"));
        await Task.WhenAll(ShakeAsync(ColombiaImage), ShakeAsync(PortugalImage));
        ColombiaImage.Source = "sr7_colombia_normal.png";
        PortugalImage.Source = "sr7_portugal_normal.png";
    }

    private async void PortugalPenaltyMiss_Clicked(object? sender, EventArgs e)
    {
        await ShowSadAsync(PortugalImage, "PENAL FALLADO", "Portugal desperdicia la oportunidad", "sr7_portugal_normal.png", "sr7_portugal_sad.png");
    }

    private async void ColombiaAdvance_Clicked(object? sender, EventArgs e)
    {
        await ShowAdvanceAsync(ColombiaImage, PortugalImage, "COLOMBIA AVANZA", "sr7_colombia_normal.png", "sr7_colombia_advance.png", "sr7_portugal_normal.png", "sr7_portugal_sad.png");
    }

    private async void PortugalAdvance_Clicked(object? sender, EventArgs e)
    {
        await ShowAdvanceAsync(PortugalImage, ColombiaImage, "PORTUGAL AVANZA", "sr7_portugal_normal.png", "sr7_portugal_advance.png", "sr7_colombia_normal.png", "sr7_colombia_sad.png");
    }

    private async void OverlayPermission_Clicked(object? sender, EventArgs e)
    {
        await DisplayAlert("Overlay", "El overlay sobre otras apps solo aplica en Android.", "OK");
    }

    private async void StartOverlay_Clicked(object? sender, EventArgs e)
    {
        await DisplayAlert("Overlay", "El overlay sobre otras apps solo aplica en Android.", "OK");
    }

    /// <summary>
    /// The choice goes in this order: the stored favorite, then the matches in kickoff order. A
    /// match that kicked off within the last 130 minutes is checked against the feed and returned
    /// only if it is live. Otherwise the first future kickoff is returned as scheduled. With 3:30
    /// PM ET now, a 2:00 PM match is inside its window, until 4:10 PM; if its feed says Finished,
    /// the loop goes on to later matches. The final fallback needs at least one match, since Last
    /// throws on an empty sequence.
    /// </summary>
    private async Task<OverlayMatch> GetOverlayMatchAsync()
    {
        var matches = await worldCupDataService.GetGroupStageMatchesAsync();
        var favorite = favoriteMatchStore.FindFavorite(matches);
        if (favorite != null)
        {
            return await CreateOverlayMatchAsync(favorite, "Partido favorito");
        }

        // "Now" is put in Eastern time so it can be compared with kickoffs built from ET labels.
        var now = TimeZoneInfo.ConvertTime(DateTimeOffset.Now, EasternTimeZone);
        foreach (var match in matches.OrderBy(GetKickoffEt))
        {
            var kickoff = GetKickoffEt(match);
            if (now >= kickoff && now <= kickoff.Add(MatchLiveWindow))
            {
                var liveOverlayMatch = await CreateOverlayMatchAsync(match, "Partido en vivo");
                if (liveOverlayMatch.IsLive)
                {
                    return liveOverlayMatch;
                }
            }

            if (kickoff > now)
            {
                return CreateScheduledOverlayMatch(match, "Proximo partido");
            }
        }

        return CreateScheduledOverlayMatch(matches.OrderBy(GetKickoffEt).Last(), "Sin partidos proximos");
    }

    private async Task<OverlayMatch> CreateOverlayMatchAsync(Models.WorldCupMatch match, string fallbackTitle)
    {
        // With no snapshot, the match shows as scheduled at 0 - 0 under the fallback title.
        var snapshot = await realMatchFeedService.GetSnapshotAsync(match);
        if (snapshot == null)
        {
            return CreateScheduledOverlayMatch(match, fallbackTitle);
        }

        // Live, Halftime and ExtraTime all count as "En vivo" here and also set IsLive below, so
        // the two always agree.
        var status = snapshot.Status switch
        {
            Models.LiveMatchStatus.Live or Models.LiveMatchStatus.Halftime or Models.LiveMatchStatus.ExtraTime => "En vivo",
            Models.LiveMatchStatus.Finished => "Final",
            _ => "Programado"
        };

        // The event title falls back to the caller's title when the feed's latest event is blank.
        return new OverlayMatch(
            match,
            snapshot.HomeScore,
            snapshot.AwayScore,
            $"{snapshot.Minute} | {status}",
            string.IsNullOrWhiteSpace(snapshot.LatestEvent) ? fallbackTitle : snapshot.LatestEvent,
            snapshot.Status is Models.LiveMatchStatus.Live or Models.LiveMatchStatus.Halftime or Models.LiveMatchStatus.ExtraTime);
    }

    private static OverlayMatch CreateScheduledOverlayMatch(Models.WorldCupMatch match, string eventTitle)
    {
        // A scheduled entry always shows 0 - 0, is not live, and uses the ET kickoff text from the
        // match.
        return new OverlayMatch(match, 0, 0, $"{match.TimeEt} ET | Programado", eventTitle, false);
    }

    /// <summary>
    /// This is how long after kickoff a match may still be checked as live.
    /// </summary>
    private static readonly TimeSpan MatchLiveWindow = TimeSpan.FromMinutes(130);

    /// <summary>
    /// The Windows zone id is tried first and the IANA id is used only when the first is not found;
    /// the lookup runs again on each access.
    /// </summary>
    private static TimeZoneInfo EasternTimeZone
    {
        get
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
            }
        }
    }

    private static DateTimeOffset GetKickoffEt(Models.WorldCupMatch match)
    {
        // The label text must match "d MMM yyyy h:mm tt" in the invariant culture: day with no
        // leading zero, short English month, four-digit year, and 12-hour time with AM/PM.
        // ParseExact throws if the text does not match.
        var localKickoff = DateTime.ParseExact(
            $"{match.DateLabel} {match.TimeEt}",
            "d MMM yyyy h:mm tt",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None);

        // The offset comes from the Eastern rules for that wall-clock time, so kickoffs on either
        // side of a daylight-saving change get the right UTC offset.
        return new DateTimeOffset(localKickoff, EasternTimeZone.GetUtcOffset(localKickoff));
    }

    private async Task ShowGoalAsync(Image mascot, string team, string player, string normalSource, string celebrationSource)
    {
        // The celebration image stays up through the banner (about 1.85 s) and the pop animation,
        // and only then goes back to normal.
        mascot.Source = celebrationSource;
        await ShowBannerAsync($"GOOOOOLLLLL {team.ToUpperInvariant()}!", $"{player} 1'", Color.FromArgb("#D8A31A"), Color.FromArgb("#111417"), Color.FromArgb("#243143"));
        // A negative Y moves up on screen, so the mascot grows 12% and jumps up and to the right,
        // then comes back.
        await Task.WhenAll(mascot.ScaleTo(1.12, 160), mascot.TranslateTo(24, -24, 260));
        await Task.WhenAll(mascot.ScaleTo(1, 180), mascot.TranslateTo(0, 0, 260));
        mascot.Source = normalSource;
    }

    private async Task ShowSadAsync(Image mascot, string title, string detail, string normalSource, string sadSource)
    {
        mascot.Source = sadSource;
        await ShowBannerAsync(title, detail, Color.FromArgb("#7A2732"), Colors.White, Color.FromArgb("#F5CCD3"));
        // The mascot dips 18 units down and comes back, each way taking 220 ms.
        await mascot.TranslateTo(0, 18, 220);
        await mascot.TranslateTo(0, 0, 220);
        mascot.Source = normalSource;
    }

    private async Task ShowAdvanceAsync(Image winner, Image loser, string title, string winnerNormal, string winnerAdvance, string loserNormal, string loserSad)
    {
        winner.Source = winnerAdvance;
        loser.Source = loserSad;
        await ShowBannerAsync(title, "Clasificado a la siguiente ronda", Color.FromArgb("#B8870B"), Colors.White, Color.FromArgb("#FFF3CA"));
        await Task.WhenAll(
            winner.ScaleTo(1.15, 220),
            winner.TranslateTo(38, 0, 420),
            loser.TranslateTo(0, 18, 420));

        // The winner and loser poses are held for 900 ms before everything goes back.
        await Task.Delay(900);
        await Task.WhenAll(winner.ScaleTo(1, 220), winner.TranslateTo(0, 0, 320), loser.TranslateTo(0, 0, 320));
        winner.Source = winnerNormal;
        loser.Source = loserNormal;
    }

    private async Task ShowBannerAsync(string title, string detail, Color background, Color titleColor, Color detailColor)
    {
        EventTitleLabel.Text = title;
        EventDetailLabel.Text = detail;
        EventBanner.BackgroundColor = background;
        EventTitleLabel.TextColor = titleColor;
        EventDetailLabel.TextColor = detailColor;
        // Opacity is reset because the last call faded the banner to 0. Callers await the 1500 ms
        // hold and the 350 ms fade, so their animations start only after the banner is gone.
        EventBanner.Opacity = 1;

        await Task.Delay(1500);
        await EventBanner.FadeTo(0, 350);
    }

    private static async Task ShakeAsync(Image image)
    {
        // Five left-right cycles of 110 ms each take 550 ms, then the image recenters in 80 ms.
        for (var i = 0; i < 5; i++)
        {
            await image.TranslateTo(-8, 0, 55);
            await image.TranslateTo(8, 0, 55);
        }

        await image.TranslateTo(0, 0, 80);
    }

    private string RandomColombiaGoal()
    {
        // Next(2) returns 0 or 1, so each pose comes up about half the time: 1 gives knees, 0
        // gives jump.
        return random.Next(2) != 0 ? "sr7_colombia_goal_knees.png" : "sr7_colombia_goal_jump.png";
    }

    private string RandomPortugalGoal()
    {
        return random.Next(2) != 0 ? "sr7_portugal_goal_knees.png" : "sr7_portugal_goal_jump.png";
    }

    private readonly Random random = new();

    /// <summary>
    /// This holds everything one overlay needs: the match, both scores, the minute and status text,
    /// the event title, and whether the feed counts it as live.
    /// </summary>
    private sealed record OverlayMatch(Models.WorldCupMatch Match, int HomeScore, int AwayScore, string EventMinute, string EventTitle, bool IsLive);
}
