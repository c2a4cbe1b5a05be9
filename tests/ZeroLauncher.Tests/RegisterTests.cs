using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZeroLauncher.Tests
{
    [Collection("api")]
    public class RegisterTests
    {
        private static async Task<JObject> RegisterAsync(string user) =>
            JObject.Parse(await Bootstrapper.SendApiRequestAsync("register",
                "{\"user\":\"" + user + "\",\"pass\":\"secret1\",\"email\":\"player@example.com\"}", 1, 1000));

        [Fact]
        public async Task ANewAccountIsAcceptedAndTheSameUserIsRefused()
        {
            string user = "u" + Guid.NewGuid().ToString("N").Substring(0, 9);
            JObject first = await RegisterAsync(user);
            Assert.True(Bootstrapper.GetTokenValue(first, "status", false), (string)first["msg"]);

            JObject second = await RegisterAsync(user);
            Assert.False(Bootstrapper.GetTokenValue(second, "status", true));
            Assert.NotEqual("", Bootstrapper.GetTokenValue(second, "msg", ""));
        }

        [Fact]
        public async Task WithTheApiUnreachableTheReplySaysWhyAndNothingThrows()
        {
            JObject auth = Bootstrapper.AuthConfig;
            try
            {
                Bootstrapper.AuthConfig = new JObject { ["api_url"] = "http://localhost:5089/api/", ["license_key"] = "" };
                JObject reply = await RegisterAsync("nobody1");
                Assert.False(Bootstrapper.GetTokenValue(reply, "status", true));
                Assert.NotEqual("", Bootstrapper.GetTokenValue(reply, "msg", ""));
            }
            finally
            {
                Bootstrapper.AuthConfig = auth;
            }
        }

        [Fact]
        public void IsValidEmailTakesWellFormedAddressesOnly()
        {
            Assert.True(Bootstrapper.IsValidEmail("player.one@mail.example.com"));
            Assert.False(Bootstrapper.IsValidEmail("player.example.com"));
            Assert.False(Bootstrapper.IsValidEmail("player@example"));
            Assert.False(Bootstrapper.IsValidEmail("pla\"yer@example.com"));
        }

        [Fact]
        public void GenerateRandomStringGivesThatManyDigits()
        {
            string code = Bootstrapper.GenerateRandomString(6);
            Assert.Equal(6, code.Length);
            Assert.True(code.All(char.IsDigit), code);
        }
    }
}
