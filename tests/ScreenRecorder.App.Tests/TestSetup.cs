using System.Runtime.CompilerServices;
using Xunit;

// The tests share the settings file, the UI culture and the update feed's address.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScreenRecorder.App.Tests;

internal static class TestSetup
{
    /// <summary>Keeps the tests away from the real user's settings file.</summary>
    [ModuleInitializer]
    internal static void UseTemporaryConfigFolder() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());

    internal static string NewFolder() => Directory.CreateTempSubdirectory("ScreenRecorderTests").FullName;
}
