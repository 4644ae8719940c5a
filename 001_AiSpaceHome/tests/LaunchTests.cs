using AiSpaceHome.Utilities;
using Xunit;

namespace AiSpaceHome.Tests
{
    /// <summary>
    /// Launch splits the registry's launcher command, and the update check takes an override URL.
    /// </summary>
    public class LaunchTests
    {
        [Fact]
        public void SplitCommandSeparatesTheExecutableFromItsArguments()
        {
            Assert.Equal((@"C:\Apps\Tool\run.exe", "-launchapp 42 --quiet"), ApplicationManager.SplitCommand(@" C:\Apps\Tool\run.exe -launchapp 42 --quiet "));
            Assert.Equal((@"C:\Apps\Tool\run.exe", string.Empty), ApplicationManager.SplitCommand(@"C:\Apps\Tool\run.exe"));
            Assert.Null(ApplicationManager.SplitCommand(null));
        }

        [Fact]
        public void OnlyAnHttpUrlOfAnXmlFileOverridesTheUpdateCheck()
        {
            Assert.True(ApplicationManager.IsValidAutoUpdaterXMLUrl("http://localhost:8000/autoUpdater.xml"));
            Assert.False(ApplicationManager.IsValidAutoUpdaterXMLUrl("ftp://localhost/autoUpdater.xml"));
            Assert.False(ApplicationManager.IsValidAutoUpdaterXMLUrl("https://localhost/App-list.json"));
            Assert.False(ApplicationManager.IsValidAutoUpdaterXMLUrl(""));
        }
    }
}
