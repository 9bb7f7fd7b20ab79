/*
 * Builds the app's settings through the private static BuildSettings, found by reflection, then
 * checks the story endpoint, that each ApiSettings property is an absolute URI string, and the
 * ID.me client values.
 */
using System;
using System.Reflection;
using Calrara.App;
using Xunit;

namespace Calrara.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsLoadFromTheEmbeddedFiles()
        {
            var build = typeof(App.App).GetMethod("BuildSettings", BindingFlags.NonPublic | BindingFlags.Static);
            // Invoke takes a null target and null arguments because BuildSettings is static and
            // takes no parameters.
            var settings = (AppSettings)build.Invoke(null, null);

            Assert.Equal("http://127.0.0.1:5080/api/v1/story", settings.Api.StoryEndpoint);
            foreach (var property in typeof(ApiSettings).GetProperties())
            {
                Assert.True(Uri.IsWellFormedUriString((string)property.GetValue(settings.Api), UriKind.Absolute), property.Name);
            }
            Assert.Equal("calrara-reader", settings.IdMe.ClientId);
            // The platform file, read after appsettings.json, sets the app's own redirect scheme.
            Assert.Equal("org.calrara.reader://oauth", settings.IdMe.RedirectUri);
        }
    }
}
