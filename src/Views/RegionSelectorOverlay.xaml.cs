using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ScreenRecorder.App.Models;

namespace ScreenRecorder.App.Views;

/// <summary>
/// Covers one screen; a mouse drag selects a region of it and Escape cancels.
/// </summary>
public partial class RegionSelectorOverlay : Window
{
    private readonly System.Windows.Forms.Screen _screen;
    private Point? _start;

    public event EventHandler<RegionRect>? RegionSelected;
    public event EventHandler? Cancelled;

    public RegionSelectorOverlay(System.Windows.Forms.Screen screen)
    {
        InitializeComponent();
        _screen = screen;
        // Screen bounds are in pixels and Left and Top in WPF units. Maximizing then fits the
        // overlay to the screen it was placed on.
        DpiScale dpi = VisualTreeHelper.GetDpi(this);
        Left = screen.Bounds.Left / dpi.DpiScaleX;
        Top = screen.Bounds.Top / dpi.DpiScaleY;
        WindowState = WindowState.Maximized;
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        _start = e.GetPosition(this);
        _ = CaptureMouse();
        Selection.Visibility = Visibility.Visible;
        DrawSelection(new Rect(_start.Value, _start.Value));
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (_start is { } start)
            DrawSelection(new Rect(start, e.GetPosition(this)));
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (_start is not { } start)
            return;
        _start = null;
        ReleaseMouseCapture();

        // The overlay's top-left is the screen's, so only WPF units need converting to pixels.
        var rect = new Rect(start, e.GetPosition(this));
        DpiScale dpi = VisualTreeHelper.GetDpi(this);
        int x = (int)Math.Round(rect.X * dpi.DpiScaleX);
        int y = (int)Math.Round(rect.Y * dpi.DpiScaleY);
        int width = (int)Math.Round(rect.Width * dpi.DpiScaleX);
        int height = (int)Math.Round(rect.Height * dpi.DpiScaleY);
        if (width == 0 || height == 0)
        {
            // A click without a drag selects nothing; the person can drag again.
            Selection.Visibility = Visibility.Collapsed;
            return;
        }
        RegionSelected?.Invoke(this, new RegionRect(x, y, width, height, _screen.DeviceName));
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Cancelled?.Invoke(this, EventArgs.Empty);
    }

    private void DrawSelection(Rect rect)
    {
        Canvas.SetLeft(Selection, rect.X);
        Canvas.SetTop(Selection, rect.Y);
        Selection.Width = rect.Width;
        Selection.Height = rect.Height;
    }
}
