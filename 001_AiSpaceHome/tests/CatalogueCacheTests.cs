using System;
using System.IO;
using System.Threading.Tasks;
using AiSpaceHome.Utilities;
using AiSpaceHome.ViewModels;
using Xunit;

namespace AiSpaceHome.Tests
{
    /// <summary>
    /// The catalogue cache that ProductManager writes and ReadLocalAppList reads back, and that a
    /// failed refresh leaves alone.
    /// </summary>
    public class CatalogueCacheTests
    {
        private static readonly string[] AppListPath = { "alririo", "ai-space-home", "Models", "app-list.json" };

        [Fact]
        public void WrittenCatalogueIsReadBackAndAMissingOneCountsAsEmpty()
        {
            var localAppData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localAppData);
            try
            {
                const string catalogue = "[{\"UUID\":\"Sample App\"}]";
                Assert.True(AppDataDirManager.IsFileEmpty(AppDataDirManager.SubDirType.Local, AppListPath));

                AppDataDirManager.WriteFile(AppDataDirManager.SubDirType.Local, catalogue, AppListPath);

                Assert.False(AppDataDirManager.IsFileEmpty(AppDataDirManager.SubDirType.Local, AppListPath));
                var path = AppDataDirManager.PathOf(AppDataDirManager.SubDirType.Local, AppListPath);
                Assert.Equal(Path.Combine(localAppData, "alririo", "ai-space-home", "Models", "app-list.json"), path);
                Assert.Equal(catalogue, File.ReadAllText(path));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
                Directory.Delete(localAppData, true);
            }
        }

        [Fact]
        public async Task FailedRefreshKeepsTheCachedCatalogue()
        {
            var localAppData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localAppData);
            try
            {
                const string catalogue = "[{\"UUID\":\"Cached App\"}]";
                AppDataDirManager.WriteFile(AppDataDirManager.SubDirType.Local, catalogue, AppListPath);

                // The built-in list URL cannot be reached from here, so the refresh fails.
                await ProductManager.Instance.DownloadLatestProductList();

                Assert.Equal(catalogue, File.ReadAllText(AppDataDirManager.PathOf(AppDataDirManager.SubDirType.Local, AppListPath)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
                Directory.Delete(localAppData, true);
            }
        }
    }
}
