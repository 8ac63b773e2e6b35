using System.IO;
using PAT.Common.Ultility.ConfigSettings;
using Xunit;

namespace PAT.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void OptionsAreReadBackPerModule()
        {
            Settings.FilePath = Path.GetTempFileName();
            Settings.SetOption("A", "Key", "1");
            Settings.SetOption("B", "Key", "2");
            Assert.Equal("1", Settings.GetOption("A", "Key", ""));
            Assert.Equal("2", Settings.GetOption("B", "Key", ""));
            Assert.Equal("x", Settings.GetOption("A", "Other", "x"));
        }
    }
}
