namespace ScreenRecorder.App.Models;

/// <summary>
/// A rectangle in the monitor's pixels, measured from that monitor's top-left corner.
/// </summary>
public record RegionRect(int X, int Y, int Width, int Height, string MonitorDeviceName);
