/*
 * Checks what Bootstrapper holds once it has loaded: server data, URLs, theme, language, localized
 * texts and banners. Lookups walk dotted paths through the loaded JSON and return the given
 * default when the path ends early. One test breaks the API address in auth.json and then restores
 * it and reloads, so later tests see the normal state.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZeroLauncher.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so the auth.json rewrite below
    /// cannot race another test reading Bootstrapper.
    /// </summary>
    [Collection("api")]
    public class StartTests
    {
        [Fact]
        public void LoadingGivesTheLauncherDataTheThemeTheTextsAndTheBanners()
        {
            Assert.Equal(2, Bootstrapper.GetServerValue("data.version", 0));
            Assert.Equal("http://localhost:5080/files/patches/", Bootstrapper.PatchesUrl);
            Assert.Equal(1280, Bootstrapper.GetThemeValue("frm_home.width", 0));
            Assert.Equal("en", Bootstrapper.Language);
            Assert.Equal("Ready to play.", Bootstrapper.GetLocalizedText("all_ok"));
            // An unknown text key comes back as the key itself, not as null or empty.
            Assert.Equal("no_such_text", Bootstrapper.GetLocalizedText("no_such_text"));

            Assert.Equal(2, Bootstrapper.Banners.Count);
            foreach (JToken banner in Bootstrapper.Banners)
                Assert.True(File.Exists((string)banner["url_img"]), (string)banner["url_img"]);
        }

        [Fact]
        public async Task LoadingWithTheApiUnreachableFailsAndSaysWhy()
        {
            string authPath = Path.Combine(Bootstrapper.InstallDirectory, "auth.json");
            string auth = File.ReadAllText(authPath);
            try
            {
                // Only the port changes, so loading reaches for an address the test expects
                // nothing to serve.
                File.WriteAllText(authPath, auth.Replace("localhost:5080", "localhost:5089"));
                Exception error = await Assert.ThrowsAnyAsync<Exception>(Bootstrapper.LoadAsync);
                Assert.False(string.IsNullOrWhiteSpace(error.Message));
            }
            finally
            {
                File.WriteAllText(authPath, auth);
                // The finally block restores the file and reloads even if an assertion failed,
                // because the other tests read the same static Bootstrapper.
                await Bootstrapper.LoadAsync();
            }
        }

        [Fact]
        public void LookupsFollowDottedPathsAndFallBackToTheDefault()
        {
            Assert.True(Bootstrapper.GetThemeValue("frm_home.controls.lbl_cs_status.show", false));
            Assert.Equal("#66FF66", Bootstrapper.GetThemeValue("frm_home.controls.lbl_cs_status.font_color_on", "#000000"));
            Assert.Equal(400, Bootstrapper.GetThemeValue("frm_home.no_such_key", 400));
            // "width" is a number, so walking one step past it yields the default instead of
            // throwing.
            Assert.Equal(7, Bootstrapper.GetThemeValue("frm_home.width.deeper", 7));
            // The default's type sets the result type, so the stored value comes back as the
            // string "1".
            Assert.Equal("1", Bootstrapper.GetServerValue("data.serverfiles_type", "2"));
            Assert.Equal("fallback", Bootstrapper.GetTokenValue(new JObject(), "msg", "fallback"));
        }

        [Fact]
        public void AJObjectComesBackAsTheLiveObject()
        {
            JObject controls = Bootstrapper.GetThemeValue("frm_home.controls", (JObject)null);
            // Assert.Same checks reference identity, so changes to the returned object change
            // ThemeConfig itself.
            Assert.Same(Bootstrapper.ThemeConfig["frm_home"]["controls"], controls);
        }
    }
}
