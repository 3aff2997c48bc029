/*
 * Checks that StringCipher.Decrypt, given this fixed encrypted text and key, yields JSON that
 * Json.NET reads as a CustomUIModel carrying the expected Title and TitleBarLogo.
 */
using DalreMex.CustomUIs;
using Newtonsoft.Json;
using Xunit;

namespace DalreMex.Tests
{
    public class CaseDataTests
    {
        [Fact]
        public void StringCipher_DecryptsTheCustomUiFile()
        {
            const string encrypted = "AAECAwQFBgcICQoLDA0ODxAREhMUFRYXGBkaGxwdHh9ytAN/1r5MLuU5uOxjtqAOrKwnXtVZZ+EzxiJwEegh01AjCqbRFq2tnt/VkOFamSBTvUcRySZL5h0nn8K2ldUC";

            var customUi = JsonConvert.DeserializeObject<CustomUIModel>(StringCipher.Decrypt(encrypted, "SERVICE_KEY_PLACEHOLDER"));

            Assert.Equal("Lab Viewer", customUi.Title);
            Assert.Equal("Images/lab.png", customUi.TitleBarLogo);
        }
    }
}
