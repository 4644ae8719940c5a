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

        /// <summary>
        /// Moves LocalApplicationData to a new temporary folder until disposed.
        /// </summary>
        private sealed class TemporaryLocalAppData : IDisposable
        {
            private readonly string _saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            public string Root { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

            public TemporaryLocalAppData()
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", _saved);
                Directory.Delete(Root, true);
            }
        }

        [Fact]
        public void WrittenCatalogueIsReadBackAndAMissingOneCountsAsEmpty()
        {
            using var localAppData = new TemporaryLocalAppData();
            const string catalogue = "[{\"UUID\":\"Sample App\"}]";
            Assert.True(AppDataDirManager.IsFileEmpty(AppDataDirManager.SubDirType.Local, AppListPath));

            AppDataDirManager.WriteFile(AppDataDirManager.SubDirType.Local, catalogue, AppListPath);

            Assert.False(AppDataDirManager.IsFileEmpty(AppDataDirManager.SubDirType.Local, AppListPath));
            var path = AppDataDirManager.PathOf(AppDataDirManager.SubDirType.Local, AppListPath);
            Assert.Equal(Path.Combine(localAppData.Root, "alririo", "ai-space-home", "Models", "app-list.json"), path);
            Assert.Equal(catalogue, File.ReadAllText(path));
        }

        [Fact]
        public async Task FailedRefreshKeepsTheCachedCatalogue()
        {
            using var localAppData = new TemporaryLocalAppData();
            const string catalogue = "[{\"UUID\":\"Cached App\"}]";
            AppDataDirManager.WriteFile(AppDataDirManager.SubDirType.Local, catalogue, AppListPath);

            // The built-in list URL cannot be reached from here, so the refresh fails.
            await ProductManager.Instance.DownloadLatestProductList();

            Assert.Equal(catalogue, File.ReadAllText(AppDataDirManager.PathOf(AppDataDirManager.SubDirType.Local, AppListPath)));
        }
    }
}
