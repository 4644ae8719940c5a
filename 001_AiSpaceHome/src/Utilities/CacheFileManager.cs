/*
 * Keeps paths to a list file under the base directory, a list file under local app data and an
 * image cache folder. Its one method walks the given products and has each update its cached
 * images.
 */
using AiSpaceHome.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace AiSpaceHome.Utilities
{
    internal class CacheFileManager
    {
        private static readonly string TAG = "[CacheFileManager]";

        // Default app data
        private static readonly string DefaultFilePath = System.IO.Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "Models", "app-list.json");

        // App data from server
        private static readonly string[] AppDataFilePath = {
            "alririo", "ai-space-home", "Models", "app-list.json"
        };

        // Cached image folder
        private static readonly string ImageDownloadPath = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-space-home/Cache");

        /// <summary>
        /// An empty list does nothing and a null list throws; only UpdateCacheImages is called,
        /// once per product in list order.
        /// </summary>
        public static void SaveFile(List<Product> productList)
        {
            foreach (var product in productList)
            {
                product.UpdateCacheImages();
            }
        }
    }
}
