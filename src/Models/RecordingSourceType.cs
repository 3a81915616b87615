/*
 * What a recording captures: a whole monitor, one window or a screen region.
 */
namespace ScreenRecorder.App.Models;

public enum RecordingSourceType
{
    Monitor,
    Window,
    Region
}
