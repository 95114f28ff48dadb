/*
 * Shows the group projection only to Premium users. Each load reads the entitlement saved by the
 * billing state store, and calls the projection service only when that entitlement is active.
 * Otherwise it clears the groups and shows a prompt to buy Premium.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Mundial2026.Models;
using Mundial2026.Services;

namespace Mundial2026.ViewModels;

public sealed class ProjectionViewModel : BindableObject
{
    private readonly Sr7ProjectionService projectionService = new();
    private readonly PremiumBillingStateStore billingStateStore = new();
    private bool isRefreshing;
    private bool isPremiumActive;
    private string sourceSummary = "Pronostico pendiente";
    private IReadOnlyList<ProjectionGroup> projectionGroups = Array.Empty<ProjectionGroup>();

    public ProjectionViewModel()
    {
        // The command is disabled while a refresh runs. LoadProjectionAsync checks the same flag
        // again for direct calls.
        RefreshCommand = new Command(async () => await LoadProjectionAsync(), () => !IsRefreshing);
    }

    public ICommand RefreshCommand { get; }

    public IReadOnlyList<ProjectionGroup> ProjectionGroups
    {
        get => projectionGroups;
        private set
        {
            projectionGroups = value;
            OnPropertyChanged();
            // Summary is computed from the group count, so it is refreshed together with the list.
            OnPropertyChanged(nameof(Summary));
        }
    }

    public string Summary => $"{ProjectionGroups.Count} grupos proyectados";

    public string Disclaimer =>
        "Pronostico informativo. No es consejo de apuestas.";

    public bool IsPremiumActive
    {
        get => isPremiumActive;
        private set
        {
            if (isPremiumActive == value)
                return;

            isPremiumActive = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsPremiumLocked));
        }
    }

    /// <summary>
    /// The inverse of IsPremiumActive. Its change event is raised from IsPremiumActive's setter.
    /// </summary>
    public bool IsPremiumLocked => !IsPremiumActive;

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
            // There is no equality guard, so every assignment raises the event and re-checks the
            // command.
            isRefreshing = value;
            OnPropertyChanged();
            ((Command)RefreshCommand).ChangeCanExecute();
        }
    }

    public async Task LoadProjectionAsync()
    {
        if (IsRefreshing)
            return;

        try
        {
            IsRefreshing = true;
            var entitlement = billingStateStore.LoadEffective();
            // The effective stored entitlement is re-read on every load, so a purchase or
            // test-lock change counts the next time this runs.
            IsPremiumActive = entitlement.IsActive;

            if (!IsPremiumActive)
            {
                // The list is emptied so groups loaded earlier do not stay visible after Premium
                // is lost.
                ProjectionGroups = Array.Empty<ProjectionGroup>();
                SourceSummary = "Activa Copa 7 Premium para ver el Pronostico SR7.";
                return;
            }

            var overview = await projectionService.GetProjectionAsync();

            ProjectionGroups = overview.Groups;
            SourceSummary =
                $"Fuente: {projectionService.SourceName} | Actualizado: {projectionService.LastUpdated:dd MMM yyyy}";
        }
        catch (Exception ex)
        {
            // On failure the previous groups are kept, and only the source text reports the error.
            SourceSummary = $"No se pudo cargar el Pronostico SR7: {ex.Message}";
        }
        finally
        {
            IsRefreshing = false;
        }
    }
}
