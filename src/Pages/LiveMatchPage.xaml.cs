using Mundial2026.ViewModels;
using Mundial2026.Models;

namespace Mundial2026.Pages;

[QueryProperty(nameof(MatchNumber), "matchNumber")]
public partial class LiveMatchPage : ContentPage
{
    private readonly LiveMatchViewModel viewModel = new();
    private readonly Random soundRandom = new();
    private int? matchNumber;

    public LiveMatchPage()
    {
        InitializeComponent();
        BindingContext = viewModel;
        viewModel.GoalDetected += ViewModel_GoalDetected;
    }

    public string MatchNumber
    {
        set => matchNumber = int.TryParse(value, out var parsed) ? parsed : null;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        viewModel.StartLiveRefresh();
        await viewModel.InitializeAsync(matchNumber);
    }

    protected override void OnDisappearing()
    {
        viewModel.StopLiveRefresh();
        base.OnDisappearing();
    }

    private async void Back_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }

    private async void ViewModel_GoalDetected(object? sender, LiveGoalDetectedEventArgs e)
    {
        var mascot = e.HomeTeamScored == false ? AwayMascot : HomeMascot;
        var normalImage = e.HomeTeamScored == false ? viewModel.AwayMascotImage : viewModel.HomeMascotImage;
        var goalImage = TeamMascotCatalog.GetGoalMascotImage(
            e.HomeTeamScored == false ? viewModel.AwayTeam : viewModel.HomeTeam,
            soundRandom.Next(2));
        var audioTask = PlaySr7GoalAudioAsync();
        await CelebrateWhileAsync(mascot, normalImage, goalImage, audioTask);
    }

    private static async Task CelebrateWhileAsync(Image mascot, string normalImage, string goalImage, Task audioTask)
    {
        try
        {
            mascot.Source = goalImage;
            var cycle = 0;
            while (!audioTask.IsCompleted)
            {
                await mascot.ScaleTo(2.05, 160, Easing.CubicOut);
                await mascot.RotateTo(cycle % 2 == 0 ? 16 : -16, 120, Easing.CubicInOut);
                await mascot.ScaleTo(1.48, 145, Easing.CubicIn);
                cycle++;
            }

            await audioTask;
        }
        finally
        {
            await mascot.RotateTo(0, 120);
            await mascot.ScaleTo(1, 160);
            mascot.Source = normalImage;
        }
    }

    private async Task PlaySr7GoalAudioAsync()
    {
        await PlayWindowsWavAsync("goal_short.wav");
        await Task.Delay(180);
        await PlayWindowsWavAsync(soundRandom.Next(2) == 0 ? "brand_siete.wav" : "brand_seven.wav");
    }

    private static async Task PlayWindowsWavAsync(string fileName)
    {
#if WINDOWS
        var path = Path.Combine(AppContext.BaseDirectory, fileName);
        if (!File.Exists(path))
            return;

        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var player = new Windows.Media.Playback.MediaPlayer();
        var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
        player.Source = Windows.Media.Core.MediaSource.CreateFromStorageFile(file);
        player.MediaEnded += (_, _) => tcs.TrySetResult();
        player.MediaFailed += (_, _) => tcs.TrySetResult();
        player.Play();

        try
        {
            await tcs.Task.WaitAsync(TimeSpan.FromSeconds(8));
        }
        catch (TimeoutException)
        {
        }
        finally
        {
            player.Dispose();
        }
#else
        await Task.CompletedTask;
#endif
    }
}
