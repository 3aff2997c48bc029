using System.Collections.Generic;
using System.Linq;
using DalreMex.CustomUIs;
using DynamicProperty;
using Newtonsoft.Json;
using Xunit;

namespace DalreMex.Tests
{
    public class CaseDataTests
    {
        [Fact]
        public void SmartProperty_IndexerCreatesAMissingPathOnceAndFindsItAfterwards()
        {
            var props = new SmartProperty();

            props["RevisionCollection"].ExtendedProperties["Item0"].ExtendedProperties["Filename"].Value = "1 T U.ver2.arc";
            props["RevisionCollection"].ExtendedProperties["Item0"].ExtendedProperties["Index"].Value = "4";

            Assert.Equal(1, props.Count);
            var item = Assert.Single(props["RevisionCollection"].ExtendedProperties);
            Assert.Equal("Item0", item.Name);
            Assert.Equal(new[] { "Filename", "Index" }, item.ExtendedProperties.Select(p => p.Name));
            Assert.Equal("1 T U.ver2.arc", item.ExtendedProperties["Filename"].Value);
        }

        [Fact]
        public void SmartProperty_OverTheServicesPropertiesReadsThemAndTreatsMissingChildrenAsEmpty()
        {
            var fromService = new List<DataProperty>
            {
                new DataProperty { Name = "RevisionNumber", Value = "3" },
                new DataProperty { Name = "ToothAxisOrientation 11", Value = "1;2", ExtendedProperties = null }
            };

            var props = new SmartProperty { Properties = fromService };

            Assert.Equal("3", props["RevisionNumber"].Value);
            var axis = Assert.Single(props.Properties, p => p.Key.StartsWith("ToothAxisOrientation"));
            Assert.False(axis.ExtendedProperties.Any());
            Assert.Equal(0, props["RevisionCollection"].ExtendedProperties.Count);
            Assert.Equal(3, fromService.Count);
        }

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
