/*
 * Shows a selection overlay on every screen and returns a task that ends with the chosen region,
 * or null on cancel. All overlays share one TaskCompletionSource and one list, so the first
 * selection or cancel on any screen settles the task and closes them all.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using ScreenRecorder.App.Models;
using ScreenRecorder.App.Views;

namespace ScreenRecorder.App.Services;

public static class RegionSelectorService
{
    public static Task<RegionRect?> SelectRegionAsync()
    {
        var tcs = new TaskCompletionSource<RegionRect?>();
        var overlays = new List<RegionSelectorOverlay>();

        void CloseAll()
        {
            foreach (var overlay in overlays)
                overlay.Close();
        }
        void OnSelected(object? sender, RegionRect region)
        {
            // TrySetResult lets later Selected or Cancelled events from other overlays pass
            // without throwing once the task is settled.
            tcs.TrySetResult(region);
            CloseAll();
        }
        void OnCancelled(object? sender, EventArgs e)
        {
            tcs.TrySetResult(null);
            CloseAll();
        }

        foreach (var screen in Screen.AllScreens)
        {
            var overlay = new RegionSelectorOverlay(screen);
            overlay.RegionSelected += OnSelected;
            overlay.Cancelled += OnCancelled;
            overlays.Add(overlay);
        }

        foreach (var overlay in overlays)
            overlay.Show();
        // Brings the first overlay to the foreground.
        overlays[0].Activate();

        return tcs.Task;
    }
}
