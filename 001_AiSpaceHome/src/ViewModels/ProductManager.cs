/*
 * Loads the catalogue of installable products from a cached or bundled JSON list, or from the
 * server, and turns each entry into a Product. It also caches product images on disk and drives
 * the download, install and launch of each product. ReadLocalAppList and DownloadLatestProductList
 * both parse entries through CreateProductFromJson and replace the shared static
 * CurrentProductList, which the download callback later searches by Uuid. DownloadProduct
 * registers a per-product progress handler on the shared downloader. On completion the callback
 * extracts archives and hands off to InstallProductAsync, which runs the installer and then sets
 * the product's state on the UI dispatcher. LaunchProduct resolves the executable from the
 * registry and starts it through the shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AiSpaceHome.Models;
using AiSpaceHome.Utilities;
using Path = System.IO.Path;
using System.IO;
using AiSpaceHome.APIs;
using System.Diagnostics;
using System.Windows;

namespace AiSpaceHome.ViewModels
{
    /// <summary>
    /// Singleton reached through Instance; its private constructor is the only place that assigns
    /// the static instance field.
    /// </summary>
    public class ProductManager
    {
        private static readonly string TAG = "[ProductManager]";

        // const/variables
        public const int DOWNLOAD_MAX_PROGRESS_VALUE = 100;
        /// <summary>
        /// Every Product built by CreateProductFromJson starts its download progress at this value.
        /// </summary>
        public const int DOWNLOAD_MIN_PROGRESS_VALUE = 0;
        //
        public static bool IsDownloadedProductListFinished = false;
        // static instance
        private static ProductManager instance;
        // product list
        public static List<Product> CurrentProductList = new List<Product>();

        // UI events,sending message to UI
        private event ProductEventHandler? ProductDownloadEventHandler;

        private event ProductEventHandler? LaunchProductFailedEventHandler;

        /// <summary>
        /// The first read builds a ProductManager whose constructor stores itself in instance, so
        /// later reads return that same object; the getter itself never assigns instance.
        /// </summary>
        public static ProductManager Instance { get => instance ?? new ProductManager(); }

        /// <summary>
        /// Shared downloader: DownloadProduct adds tasks and progress handlers to it, and each
        /// handler unregisters itself once its task stops downloading.
        /// </summary>
        private readonly HttpFastFileDownloader HttpFastFileDownloader = HttpFastFileDownloader.Instance;

        /// <summary>
        /// Bundled list shipped under Models next to the executable; it is the fallback when no
        /// cached copy exists or a cached copy fails to parse.
        /// </summary>
        private readonly string DefaultAppListFilePath = Path.Combine(AppContext.BaseDirectory, "Models", "app-list.json");

        // if we want to process & save json in this app, we must save in AppData folder 
        private readonly string[] AppDataAppListFilePath = ["alririo", "ai-space-home", "Models", "app-list.json"];

        /// <summary>
        /// Image cache folder under the user's local application data; GetImgsFromProductList
        /// creates it before any image is written, since FileStream does not create missing
        /// folders.
        /// </summary>
        private readonly string ImageDownloadPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "alririo", "ai-space-home/Cache");

        private ProductManager()
        {
            // Storing this here is what makes Instance return the same object on later reads.
            instance = this;

           
        }


        // Read product list from JSON file
        public List<Product> ReadLocalAppList()
        {

            // The bundled file is checked first, so it must exist even when a cached copy would be
            // used; a missing file throws before the cache is consulted.
            if (!File.Exists(DefaultAppListFilePath))
            {
                throw new FileNotFoundException($"The local applist file at path {DefaultAppListFilePath} not found.");
            }


            // A non-empty cached list in local app data, written by Json2ProductList or
            // DownloadLatestProductList, takes priority over the bundled one.
            if (!AppDataDirManager.IsFileEmpty(AppDataDirManager.SubDirType.Local, AppDataAppListFilePath))
            {  // use the latest one which are downloaded  from cloud
                return Json2ProductList(AppDataDirManager.PathOf(AppDataDirManager.SubDirType.Local, AppDataAppListFilePath));
            }

            // using default app-list
            return Json2ProductList(DefaultAppListFilePath);
        }

        /// <summary>
        /// Reads and parses a list file, rewrites it into the app-data cache and replaces
        /// CurrentProductList with the result. If a cached file fails to read or parse, it retries
        /// once with the bundled file; the retry stops there because the bundled path is never
        /// retried.
        /// </summary>
        private List<Product> Json2ProductList(string filePath)
        {
            try
            {

                // Reading the bundled file also copies it into the cache, so after a first
                // successful run ReadLocalAppList takes the cached branch.
                string json = File.ReadAllText(filePath);

                // write json to AppData folder  for latest used cache
                AppDataDirManager.WriteFile(AppDataDirManager.SubDirType.Local, json, AppDataAppListFilePath);

                JArray jsonArray = JArray.Parse(json);

                // The assignment updates the shared static list and returns it in one step.
                return CurrentProductList = jsonArray.Select(item => CreateProductFromJson(item)).ToList();
            }
            catch (Exception ex)
            {
                Logger.LogException("Parsing local applist json to List<Product> Fail!! APPDATA path:" + filePath + ", reason:", ex, nameof(Json2ProductList));
                // using default app-list
                if (filePath != DefaultAppListFilePath)
                {
                    // The return value is discarded, because a successful nested call has already
                    // assigned CurrentProductList, which the next line returns. If the bundled
                    // file also fails, CurrentProductList keeps whatever it held before.
                    Json2ProductList(DefaultAppListFilePath);
                }
                return CurrentProductList;
            }
        }


        // Download the latest product list, update UI
        public async Task<List<Product>> DownloadLatestProductList()
        {
            // On an empty response or any exception, the existing CurrentProductList is returned
            // unchanged and nothing is replaced.
            try
            {
                var products = await HttpTask.GetProductsAsync();
                if (!string.IsNullOrEmpty(products))
                {

                    // write json to AppData folder  for latest used cache
                    AppDataDirManager.WriteFile(AppDataDirManager.SubDirType.Local, products, AppDataAppListFilePath);

                    JArray productArray = JArray.Parse(products);
                    List<Product> updateProductList = new List<Product>();

                    foreach (JToken item in productArray)
                    {
                        var product = CreateProductFromJson(item);
                        updateProductList.Add(product);


                     
                    }
                    // Images are fetched before the list is swapped in, so the new list becomes
                    // current only after every image attempt has finished; a failed image is
                    // logged and does not abort the update.
                    await GetImgsFromProductList(updateProductList);

                    

                    // Replacing the static list changes which Product objects
                    // OnFastFileDownloadCallBack finds by Uuid for later progress events.
                    CurrentProductList = updateProductList;
                    Logger.LogInfo("Latest products downloaded: ", $"{updateProductList.Count} products in product list.");

                    foreach (Product item in CurrentProductList)
                    {
                        Console.WriteLine(TAG + " Product is :  " + item.Uuid);
                        Console.WriteLine(TAG + " [installer and launcher] InstallerSubFolder, : " + item.InstallerSubFolder);
                        Console.WriteLine(TAG + " [installer and launcher] InstallerFileName, : " + item.InstallerFileName);
                        Console.WriteLine(TAG + " [installer and launcher] Launcher, : " + item.Launcher);
                        Console.WriteLine("===============================================");

                    }

                    return updateProductList;



                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Error downloading product list", ex);
            }
            return CurrentProductList;
        }

        // Create Product instance from JSON object
        private 
            Product CreateProductFromJson(JToken item)
        {
            // Missing keys fall back to empty strings, empty collections, zero or
            // CTAState.Install, so a sparse entry still yields a Product.
            string uuid = item["UUID"]?.ToString() ?? string.Empty;
            string name = item["Name"]?.ToString() ?? string.Empty;
            Dictionary<string, string> subtitle = ConvertToDictionary(item["Subtitle"]);
            Dictionary<string, string> description = ConvertToDictionary(item["Description"]);
            // With no Thumbnail key and Images ["a.png", "b.png"], the thumbnail becomes "a.png";
            // with neither key it is empty.
            string thumbnail = item["Thumbnail"]?.ToString()
                  ?? item["Images"]?.ToObject<List<string>>()?.FirstOrDefault()
                  ?? string.Empty;
            string installUrl = item["InstallUrl"]?.ToString() ?? string.Empty;
            string registryKey = item["RegistryKey"]?.ToString() ?? string.Empty;
            List<string> images = item["Images"]?.ToObject<List<string>>() ?? new List<string>();
            int focusSequence = item["FocusSequence"]?.Value<int>() ?? default;
            int style = item["Style"]?.Value<int>() ?? default;
            string style1BgColor = item["Style1BgColor"]?.ToString() ?? string.Empty;
            string skinImage = item["SkinImage"]?.ToString() ?? string.Empty;
            // The number read here is cast to CTAState when the Product is built, so the JSON
            // holds the enum's integer value.
            var initialState = item["InitialState"]?.Value<int>() ?? (int)CTAState.Install;
            string systemRequirement = item["SystemRequirement"]?.ToString() ?? string.Empty;
            // Installer is a nested object; its SubFolder and InstallerFileName are later joined
            // to the extraction folder in InstallProductAsync.
            string installerSubFolder = item["Installer"]?["SubFolder"]?.ToString() ?? string.Empty;
            string installerFileName = item["Installer"]?["InstallerFileName"]?.ToString() ?? string.Empty;
            string launcher = item["Launcher"]?.ToString() ?? string.Empty;

            // The download fields start fresh no matter what the JSON holds: progress at
            // DOWNLOAD_MIN_PROGRESS_VALUE, status NotStarted and not installing.
            return new Product(
                uuid: uuid,
                name: name,
                thumbnail: thumbnail,
                installUrl: installUrl,
                registryKey: registryKey,
                subtitle: subtitle,
                description: description,
                images: images,
                focusSequence: focusSequence,
                style: style,
                style1BgColor: style1BgColor,
                skinImage: skinImage,
                initialState: (CTAState)initialState,
                systemRequirementJsonText: systemRequirement,

                downloadProgressPercent: DOWNLOAD_MIN_PROGRESS_VALUE,
                downloadStatus: DownloadStatus.NotStarted,
                appInstalling: false,

                installerSubFolder: installerSubFolder,
                installerFileName: installerFileName,
                launcher: launcher
            );
        }

        // 解析多语言字段（Subtitle/Description）
        private Dictionary<string, string> ConvertToDictionary(JToken? token)
        {
            // Accepts either a plain string or an object mapping language codes to text. A string
            // "Hello" becomes one entry keyed "en-US"; null or any other token type, such as an
            // array, gives an empty dictionary.
            if (token == null)
            {
                return new Dictionary<string, string>();
            }

            // 单语言（字符串）
            if (token.Type == JTokenType.String)
            {
                return new Dictionary<string, string> { { "en-US", token.ToString() } };
            }

            // 多语言（对象）
            if (token.Type == JTokenType.Object)
            {
                // Each property of the object becomes one entry, keyed by the property name.
                return token.ToObject<Dictionary<string, string>>();
            }

            return new Dictionary<string, string>();
        }

        // Download product images
        public async Task GetImgsFromProductList(List<Product> products)
        {
            // Downloads run one product at a time, and each product's images in order.
            Directory.CreateDirectory(ImageDownloadPath);
            foreach (var product in products)
            {
                await DownloadProductImgs(product);
            }
        }


        // Download images for a single product
        private async Task DownloadProductImgs(Product product)
        {
            // The thumbnail is saved as <uuid>_thumbnail.png and each Images entry as
            // <uuid>_imageN.png. When CreateProductFromJson took the thumbnail from Images, that
            // first image is fetched twice under both names.
            var thumbnailImg = product.Thumbnail ?? "";
            if (!string.IsNullOrEmpty(thumbnailImg))
            {
                await HandleDownloadSingleImage(thumbnailImg, product.Uuid, "thumbnail");
            }
            if (product.Images.Count == 0)
            {
                return;
            }

            for (int i = 0; i < product.Images.Count; i++)
            {
                var url = product.Images[i];
                // i + 1 makes file numbers start at 1, so the first URL becomes _image1.png.
                await HandleDownloadedImgs(url, product.Uuid, i + 1);
            }
        }

        // Download images for a single product
        private async Task HandleDownloadedImgs(string url, string productUuid, int imageNumber)
        {
            try
            {
                Console.WriteLine(TAG + " Imgs download of " + productUuid + " with URL: " + url);

                byte[] imageData = await HttpTask.GetImageAsync(url);
                // An empty response writes no file, so any earlier file of the same name stays in
                // the cache.
                if (imageData.Length == 0)
                {
                    return;
                }

                // Spaces are removed for the file name: a Uuid "Game Assistant" with imageNumber 1
                // gives GameAssistant_image1.png.
                productUuid = productUuid.Replace(" ", "");

                // Format the new file name
                string fileName = $"{productUuid}_image{imageNumber}.png";
                string filePath = System.IO.Path.Combine(ImageDownloadPath, fileName);

                // Write the content to a new file using FileStream with a larger buffer size
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    // FileMode.Create overwrites an existing file of the same name, so a refresh
                    // replaces cached images in place.
                    await fileStream.WriteAsync(imageData, 0, imageData.Length);
                }
                Console.WriteLine(TAG + " Img downloaded, formatted name: " + fileName);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so one bad image does not stop the remaining
                // downloads.
                Logger.LogException("Imgs downloading ERROR", ex);
            }

        }

        // Download a single product image
        private async Task HandleDownloadSingleImage(string url, string productUuid, string imageKind)
        {
            try
            {
                // Same steps as HandleDownloadedImgs, but the name suffix is imageKind; for
                // example, "Game Assistant" with "thumbnail" gives GameAssistant_thumbnail.png.
                byte[] imageData = await HttpTask.GetImageAsync(url);

                if (imageData.Length == 0)
                {
                    return;
                }

                productUuid = productUuid.Replace(" ", "");

                // Format the new file name
                string fileName = $"{productUuid}_{imageKind}.png";
                string filePath = System.IO.Path.Combine(ImageDownloadPath, fileName);

                // Write the content to a new file using FileStream with a larger buffer size
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    await fileStream.WriteAsync(imageData, 0, imageData.Length);
                }

                Console.WriteLine(TAG + " Thumbnail downloaded, formatted name: " + fileName);
            }
            catch (Exception ex)
            {
                Logger.LogException("Thumbnail downloading ERROR:", ex);
            }

        }


        // Download product by URL
        public async Task<string> DownloadProductByUrl(string url)
        {
            // Thin wrapper that returns whatever HttpTask.GetProductAsync yields for the URL.
            return await HttpTask.GetProductAsync(url);
        }


        // add product Download function
        public void DownloadProduct(Product product)
        {
            // Returns right after queueing the task, and progress arrives later through the
            // handler. Any exception while queueing is only logged.
            try
            {
                Logger.LogInfo("", "Product Name:" + product.Name + " \nUrl: " + product.InstallUrl + "\n StorePath: " + product.Path);

                // Create an event handler delegate for file download progress callback
                DownloadFileEventHandler downloadEventHandler = null;
                // The variable is declared first and assigned here so the lambda can pass itself
                // to UnregisterFileDownloadProgressChanged.
                downloadEventHandler = (productUuid, sender, e) =>
                {
                    // The shared event reaches every later task: other tasks' events are left
                    // alone, and the handler leaves the event once its own task has ended.
                    if (productUuid != product.Uuid) return;
                    if (!e.IsDownloading) HttpFastFileDownloader.UnregisterFileDownloadProgressChanged(downloadEventHandler);
                    OnFastFileDownloadCallBack(productUuid, e);
                    return;
                };

                // Register the event handler for a specific product
                HttpFastFileDownloader.RegisterFileDownloadProgressChanged(product.Uuid, downloadEventHandler);

                // Add the product download task
                HttpFastFileDownloader.AddTask(product.Uuid, product.InstallUrl, product.Path);

                HttpFastFileDownloader.PeekAll();

            }
            catch (Exception ex)
            {
                Logger.LogException(nameof(DownloadProduct), ex);
            }
        }

        // Callback for file download progress and status
        private async void OnFastFileDownloadCallBack(string productUUID, DownloadFileEventArgs e)
        {
            // Find the product with the matching ID in CurrentProductList
            var matchingProduct = CurrentProductList.FirstOrDefault(p => p.Uuid == productUUID);

            // The product is looked up on every callback, so an update goes to whichever Product
            // with this Uuid is in CurrentProductList at that moment; with no match the event is
            // only logged.
            if (matchingProduct != null)
            {
                // Marshal the updates to the main thread using Dispatcher.Invoke
                await Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    // Progress is copied on every event, including completion and error events.
                    matchingProduct.DownloadProgressPercent = e.Info.ProgressPercentage;

                    // Update the download status based on the event
                    if (e.IsDownloading)
                    {
                        matchingProduct.DownloadStatus = DownloadStatus.Downloading;
                        // State moves to Downloading on each progress event, which the completed
                        // branch below relies on when checking that State is no longer Install.
                        matchingProduct.State = CTAState.Downloading;
                        Console.WriteLine($"{TAG} Downloading {matchingProduct.Name}: {e.Info.ProgressPercentage}%");



                    }
                    else if (e.IsDownloadCompleted)
                    {
                        matchingProduct.DownloadStatus = DownloadStatus.Completed;
                        Console.WriteLine(TAG + " " + matchingProduct.Name + " Download completed!");

                        // Extraction and install run only when State differs from Install; a
                        // completion arriving while State is still Install marks the download
                        // Completed and stops there.
                        if (matchingProduct.State != CTAState.Install)
                        {
                            matchingProduct.State = CTAState.Installing;
                            Logger.Log(TAG, $"if is need extract after downloading??{IsInstallerZip(matchingProduct.InstallUrl)}");

                            // The archive is looked for in the user's Downloads folder under the
                            // URL's file name. For an install URL ending in /Tool.zip,
                            // destinationPath is <profile>/Downloads/Tool.zip and extractPath is
                            // <profile>/Downloads/Tool.
                            string downloadsPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                            downloadsPath = Path.Combine(downloadsPath, "Downloads");
                            // 定义文件名和目标解压路径
                            string fileName = Path.GetFileName(matchingProduct.InstallUrl);
                            string destinationPath = Path.Combine(downloadsPath, fileName);
                            string extractPath = Path.Combine(downloadsPath, Path.GetFileNameWithoutExtension(fileName));

                            // This lambda's task is not awaited by the dispatcher call, so a failure
                            // is handled here and the product leaves Installing.
                            try
                            {
                                // A non-archive installer skips extraction but is still handed the
                                // extraction folder; InstallProductAsync uses product.Path instead
                                // for the name-matched products.
                                if (IsInstallerZip(matchingProduct.InstallUrl))
                                {
                                    await RegistryManager.ExtractZipAsync(destinationPath, extractPath, true);
                                }
                                await InstallProductAsync(matchingProduct, extractPath);
                            }
                            catch (Exception ex)
                            {
                                matchingProduct.UpdateCTAState();
                                Logger.LogException("Install Product Failed, Error:", ex);
                            }
                        }
                    }
                    else if (e.IsDownloadError)
                    {
                        // State goes back to Install and the status to NotStarted before
                        // UpdateCTAState runs.
                        matchingProduct.DownloadStatus = DownloadStatus.NotStarted;
                        matchingProduct.State = CTAState.Install;
                        matchingProduct.UpdateCTAState();
                        Console.WriteLine($"{TAG} {matchingProduct.Name} Download error : {e.Info.ErrorMessage}");
                    }
                });

            }
            else
            {
                // Handle the case where no matching product is found
                Console.WriteLine($"{TAG} No matching product found in CurrentProductList for: {productUUID}");
            }


        }

        private bool IsInstallerZip(string installerPath)
        {
            // Only the end of the string is tested, ignoring case, so a URL ending in .ZIP or .7z
            // counts, while one with a query string after the extension does not.
            if (string.IsNullOrWhiteSpace(installerPath))
            {
                return false;
            }

            return new[] { ".zip", ".rar", ".7z" }
                .Any(format => installerPath.EndsWith(format, StringComparison.OrdinalIgnoreCase));
        }

        // open the file at path
        public void LaunchProduct(Product product)
        {
            try
            {

                // regist value of app install path, app real launcher path + file name

                var filePath = "";

                // Products whose Uuid contains one of these phrases, in any case, take their
                // launch path from GetCustomAppsRegistryValue. All others build it from the
                // registry install location plus Launcher.
                if (product.Uuid.IndexOf("Creator Space", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    product.Uuid.IndexOf("Game Assistant", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    product.Uuid.IndexOf("Desktop Utilities", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Add special case for AI Creator Space
                    (string _, filePath) = RegistryManager.GetCustomAppsRegistryValue(product.Uuid);
                }
                else
                {

                    (string _, string installLocation64) = RegistryManager.GetRegistryValue(product.RegistryKey);
                    (string _, string installLocation32) = RegistryManager.Get32RegistryValue(product.RegistryKey);
                    // The 64-bit location wins when both exist. For base C:\Apps\Tool and Launcher
                    // bin\tool.exe the path is C:\Apps\Tool\bin\tool.exe; a rooted Launcher makes
                    // Path.Combine return Launcher alone.
                    string registryBaseDir = !string.IsNullOrEmpty(installLocation64) ? installLocation64 : installLocation32;
                    // When neither registry view has a location, filePath stays empty and the
                    // existence check below stops the launch.
                    if (!String.IsNullOrEmpty(registryBaseDir))
                    {
                        filePath = Path.Combine(registryBaseDir, product.Launcher);

                        Logger.LogInfo(product.Name + " LAUNCHER fullPath=> ", filePath);
                    }

                }

                var args = "";
                // When SplitCommand yields an executable and its argument text, they are used
                // separately; otherwise the whole string is the file to start, with no arguments.
                if (ApplicationManager.SplitCommand(filePath) is var (executablePath, remainArgs))
                {
                    filePath = executablePath;
                    args = remainArgs;
                    Console.WriteLine(TAG + " After SplitCommand, FilePath:" + filePath + ", Args:" + args);
                }
                else
                {
                    // Keep original
                    Console.WriteLine(TAG + " The command format is invalid. keep origin file path: " + filePath);
                }

                // Assert if the file path is valid
                if (!System.IO.File.Exists(filePath))
                {
                    // The state refresh is posted to the UI dispatcher and not awaited, so the
                    // method returns before the product's state changes.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        product.UpdateCTAState();
                        Logger.LogInfo("", "Stop to launch " + product.Name + " product not found at: " + filePath);
                    });
                    return;
                }


                Console.WriteLine(TAG + " Start to launch product at: " + filePath);
                var processInfo = new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = args,
                    UseShellExecute = true,                    
                };
                // With UseShellExecute the shell opens the file; the started process is neither
                // tracked nor awaited.
                Process.Start(processInfo);

            }
            catch (Exception ex)
            {
                // Marshal the updates to the main thread using Dispatcher.Invoke
                Application.Current.Dispatcher.InvokeAsync(() =>
                {                  
                    // The error is logged after UpdateCTAState has run on the dispatcher, so the
                    // logged state is the refreshed one.
                    product.UpdateCTAState();
                    Logger.LogException($"LaucnProduct failed, PRODUCT STATE:{product.State}, error:", ex);
                });
            }
        }



        // Install product from the downloaded installer
        public async Task InstallProductAsync(Product product, string extractpath)
        {
            // Called after a download completes, with the folder the archive was extracted to. It
            // starts the installer and waits for it to exit unless the product is already in
            // Launch state. It then asks the product whether it is installed and sets the state
            // accordingly.
            Console.WriteLine(TAG + " After downloading :  " + product.Uuid);
            Console.WriteLine(TAG + " [After downloading] InstallerSubFolder, : " + product.InstallerSubFolder);
            Console.WriteLine(TAG + " [After downloading] InstallerFileName, : " + product.InstallerFileName);
            Console.WriteLine(TAG + " [After downloading] LauncherCustomPath, : " + product.Launcher);
            Console.WriteLine("===============================================");

            try
            {
                var filePath = "";

                // This list also includes ProCam, which LaunchProduct does not; for these products
                // the downloaded file at product.Path is run directly and extractpath is ignored.
                if (product.Uuid.IndexOf("Creator Space", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    product.Uuid.IndexOf("ProCam", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    product.Uuid.IndexOf("Game Assistant", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    product.Uuid.IndexOf("Desktop Utilities", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    filePath = product.Path;


                }
                else
                {
                    // For extractpath ...\Tool, SubFolder setup and InstallerFileName install.msi,
                    // the installer is ...\Tool\setup\install.msi; an empty SubFolder is skipped
                    // by Path.Combine.
                    filePath = Path.Combine(extractpath, product.InstallerSubFolder, product.InstallerFileName);
                }

                Console.WriteLine(TAG + " Start to install product at: " + filePath);

                if (!System.IO.File.Exists(filePath))
                {

                    // A missing installer only refreshes the state and returns without starting
                    // anything.
                    product.UpdateCTAState();
                    Console.WriteLine(TAG + " Stop to install cause " + product.Name + " not found at: " + filePath);
                    return;
                }


                var processInfo = new ProcessStartInfo   // MSI installer file
                {
                    FileName = filePath,
                    Arguments = "",
                    UseShellExecute = true,                // 安装进度弹窗

                };


                // With shell execution, Process.Start can return null when no new process is
                // started; then nothing is awaited and the state is left as it was.
                using (Process? process = Process.Start(processInfo))
                {
                    // WaitForExit runs on a pool thread through Task.Run, so the caller's thread
                    // is not blocked while the installer is open; when State is already Launch,
                    // the check follows at once.
                    if (process != null)
                    {
                        // CTA state [Open / Installing], don't need waiting to install finished
                        if (product.State != CTAState.Launch)
                        {
                            // Wait for the installation to complete
                            await Task.Run(() => process.WaitForExit());
                        }

                        // Marshal the updates to the main thread using Dispatcher.Invoke
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {

                            // CheckIsInstalled decides the outcome: Launch when installed,
                            // otherwise UpdateCTAState recomputes the state.
                            if (!product.CheckIsInstalled()) // check if install status, if not adjust for retry
                            {
                                product.UpdateCTAState();
                                Logger.LogInfo("", $"Install {product.Name} failed, set state: {product.State}");
                            }
                            else
                            {
                                product.State = CTAState.Launch;
                                Logger.LogInfo("", $"Install {product.Name} finished, set state: {product.State}");
                            }

                        });
                        // The posted callback only uses product, so closing the process here,
                        // before that callback runs, does not affect it.
                        process.Close();
                    }

                }
            }
            catch (Exception ex)
            {
                // Marshal the updates to the main thread using Dispatcher.Invoke
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Exceptions from starting or waiting on the installer end here; the state is
                    // refreshed on the dispatcher and the error logged.
                    product.UpdateCTAState();
                    Logger.LogException("Launch Product Failed, Error:", ex);
                });
            }
        }

    }
}
