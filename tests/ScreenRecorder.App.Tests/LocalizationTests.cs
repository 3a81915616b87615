/*
 * Switches LocalizationService through every listed language. It checks that Strings changes with
 * each one and that each language's resource set has exactly the same keys as the invariant set.
 * The culture settings it changes are saved first and restored in finally, so later tests keep
 * their culture.
 */
using System.Collections;
using System.Globalization;
using System.Resources;
using ScreenRecorder.App.Resources;
using ScreenRecorder.App.Services;
using Xunit;

namespace ScreenRecorder.App.Tests;

public class LocalizationTests
{
    [Fact]
    public void EachLanguageShowsItsOwnTranslationOfEveryText()
    {
        var culture = CultureInfo.CurrentUICulture;
        var defaultCulture = CultureInfo.DefaultThreadCurrentUICulture;
        var resources = new ResourceManager(typeof(Strings));
        try
        {
            LocalizationService.Apply("en");
            string english = Strings.ReadyToRecord;
            var keys = Keys(resources, CultureInfo.InvariantCulture);
            // Null is the system-default entry and en is the baseline, so both are skipped here.
            foreach (var language in LocalizationService.GetLanguages().Where(l => l.Code is not (null or "en")))
            {
                LocalizationService.Apply(language.Code);
                Assert.NotEqual(english, Strings.ReadyToRecord);
                Assert.Equal(keys, Keys(resources, CultureInfo.GetCultureInfo(language.Code!)));
            }

            LocalizationService.Apply(null);
            Assert.Equal(english, Strings.ReadyToRecord);
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = defaultCulture;
        }
    }

    /// <summary>
    /// With tryParents set to false, only that culture's own resources are read. A missing
    /// translation therefore shows up as a missing key instead of falling back to the neutral text.
    /// </summary>
    private static string[] Keys(ResourceManager resources, CultureInfo culture) =>
        resources.GetResourceSet(culture, createIfNotExists: true, tryParents: false)!
            .Cast<DictionaryEntry>().Select(e => (string)e.Key).Order().ToArray();
}
