/*
 * The three theme choices a setting can hold: System, Light and Dark.
 */
namespace ScreenRecorder.App.Models;

public enum AppTheme
{
    System,
    Light,
    Dark
}
