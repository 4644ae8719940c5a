/*
 * Decides whether this machine meets an application's hardware requirements, as described by a
 * SystemRequirement whose GPU part holds per-vendor rules. If the machine's system model is in the
 * whitelist, the check passes at once. Otherwise each adapter found through WMI is tested against
 * those rules, and for NVIDIA adapters the driver version and VRAM are read from nvidia-smi.
 * nvidia-smi is located with cmd's where command, and WOW64 file-system redirection is turned off
 * around each external call. The GPU check passes when any adapter meets every rule of one vendor.
 * Errors along the way are logged and count as a failed match instead of being thrown.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System;
using System.Management;
using Newtonsoft.Json;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Net.Http;

namespace AiSpaceHome.Utilities
{
    public sealed class SystemRequirementHelper
    {
        private static readonly string TAG = "[SystemRequirementHelper]";

        /// <summary>
        /// Requirement set for one application. Whitelist entries are compared with the machine's
        /// system model, ignoring case and surrounding spaces.
        /// </summary>
        public class SystemRequirement
        {
            public GPU GPU { get; set; }
            public CPU CPU { get; set; }
            public RAM RAM { get; set; }
            public Storage Storage { get; set; }
            public List<string> Whitelist { get; set; }  // Whitelist system model
        }

        public class GPU
        {
            /// <summary>
            /// A vendor left null never matches. Reading its fields inside CheckGPU throws, and
            /// each adapter is then counted as failing for that vendor.
            /// </summary>
            public VendorDetails NVIDIA { get; set; }
            public VendorDetails AMD { get; set; }
            public VendorDetails Intel { get; set; }
        }

        /// <summary>
        /// Vendor and Model may list several alternatives separated by '|'. MinSeries is a prefix,
        /// digits and trailing x's, such as RTX20xx. VRAM is a whole number compared with the
        /// adapter's MB. DriverVersion is compared as a Version when both sides parse.
        /// </summary>
        public class VendorDetails
        {
            public string Vendor { get; set; }
            public string Model { get; set; }
            public string VRAM { get; set; }
            public string DriverVersion { get; set; }  // Minimum required driver version
            public string MinSeries { get; set; }
        }

        public class CPU
        {
        }

        public class RAM
        {
        }

        public class Storage
        {
        }

        /// <summary>
        /// One adapter as reported by WMI, with Vram in MB. For NVIDIA adapters, DriverVersion and
        /// Vram may be replaced by nvidia-smi's values.
        /// </summary>
        public class GpuInfo
        {
            public string Vendor { get; set; }
            public string Model { get; set; }
            public string DriverVersion { get; set; }
            public long Vram { get; set; }
        }

        /// <summary>
        /// All members are static. The localized whitelist text and the system model are read once,
        /// when the class is first used, so every later check sees the same model.
        /// </summary>
        public class GpuHelper
        {
            // 将本地化字符串作为类级别常量
            private static readonly System.Resources.ResourceManager _stringResourceManager = new System.Resources.ResourceManager(typeof(AiSpaceHome.Properties.Langs.Resources));
            private static readonly string whitelistInvalidTxt = _stringResourceManager.GetString("POPUP_WHITELIST_INVALID_TEXT");
            private static readonly string systemModel = ApplicationManager.GetSystemModel();

            /// <summary>
            /// Returns false with the localized invalid-whitelist text when the model isn't listed;
            /// otherwise it returns true with null text.
            /// </summary>
            public static bool CheckWhiteListIsValid(SystemRequirement systemRequirement, out string whitelistInvalidTxt)
            {
                // 白名单未通过显示白名单无效文案
                if (!CheckWhiteList(systemModel, systemRequirement.Whitelist))
                {
                    // The out parameter hides the static field of the same name, so the field is
                    // reached through its qualified name.
                    whitelistInvalidTxt = SystemRequirementHelper.GpuHelper.whitelistInvalidTxt;
                    return false;
                }
                whitelistInvalidTxt = null;
                return true;
            }

            public static bool CheckGPUIsValid(GPU gpuRequirement, out string GPUMinimum)
            {
                //Must have at least least one compatible GPU
                GPUMinimum = GetMinGPURequirementString(gpuRequirement);
                // Turns a whitespace-only result into an empty string. The text is built even when
                // the GPU check then passes.
                GPUMinimum = string.IsNullOrWhiteSpace(GPUMinimum) ? "" : GPUMinimum;
                return CheckGPU(gpuRequirement);
            }

            /// <summary>
            /// 检查本机是否满足安装程序GPU的最低版本要求时，让用户知晓
            /// </summary>
            /// <param name="gpuRequirement"></param>
            /// <returns>仅一个字串，让用户看到支持的GPU种类，并列NVIDIA、AMD、以及Intel</returns>
            private static string GetMinGPURequirementString(GPU gpuRequirement)
            {
                List<string> GPUMinList = new List<string>();

                if (gpuRequirement.NVIDIA != null && !string.IsNullOrEmpty(gpuRequirement.NVIDIA.MinSeries))
                {
                    GPUMinList.Add($"NVIDIA {gpuRequirement.NVIDIA.MinSeries}");
                }

                if (gpuRequirement.AMD != null && !string.IsNullOrEmpty(gpuRequirement.AMD.MinSeries))
                {
                    GPUMinList.Add($"AMD {gpuRequirement.AMD.MinSeries}");
                }

                if (gpuRequirement.Intel != null && !string.IsNullOrEmpty(gpuRequirement.Intel.MinSeries))
                {
                    GPUMinList.Add($"Intel {gpuRequirement.Intel.MinSeries}");
                }

                // Only vendors with a non-empty MinSeries are named, in NVIDIA, AMD, Intel order.
                // For example, NVIDIA with RTX20xx plus Intel with no MinSeries gives "NVIDIA
                // RTX20xx".
                return string.Join(" / ", GPUMinList);
            }

            /// <summary>
            /// A whitelisted model passes without probing hardware, so the WMI query and nvidia-smi
            /// calls are skipped. Otherwise all four checks must pass, and since CheckCPU, CheckRAM
            /// and CheckStorage return true, the result follows the GPU check.
            /// </summary>
            public static bool CheckSystemRequirement(SystemRequirement systemRequirement)
            {
                // 白名单匹配的产品，提前认为硬件满足最低要求
                if (CheckWhiteList(systemModel, systemRequirement.Whitelist))
                {
                    Console.WriteLine(TAG + " CheckSystemRequirement, system model " + systemModel + " FOUND in whitelist");
                    return true;
                }

                Console.WriteLine(TAG + " CheckSystemRequirement " + systemModel + " not in whiteList, keep checking other settings");

                // A null GPU block counts as having no GPU requirement and passes.
                bool isGPUValid = CheckGPU(systemRequirement.GPU);
                Logger.LogInfo("", isGPUValid ? "At least one GPU is valid." : "No valid GPUs found.");
                bool isCPUValid = CheckCPU();
                bool isRAMValid = CheckRAM();
                bool isStorageValid = CheckStorage();

                return isGPUValid && isCPUValid && isRAMValid && isStorageValid;
            }

            /// <summary>
            /// 获取本机GPU设备信息
            /// </summary>
            /// <returns>获取的GPU结果集</returns>
            private static List<GpuInfo> GetGpuInfo()
            {
                // Each adapter is read on its own, so one that fails is logged and left out while
                // the rest are still collected. If the WMI query itself fails, the list comes back
                // empty.
                List<GpuInfo> gpuInfoList = new List<GpuInfo>();

                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                    using (var adapters = searcher.Get())
                    {
                        foreach (var managementObject in adapters)
                        {
                            try
                            {
                                // AdapterRAM is in bytes, and dividing by 1024*1024 gives MB, so
                                // 4294967296 becomes 4096. A missing value converts to 0.
                                GpuInfo gpu = new GpuInfo
                                {
                                    Vendor = managementObject["AdapterCompatibility"]?.ToString(),
                                    Model = managementObject["Name"]?.ToString(),
                                    DriverVersion = managementObject["DriverVersion"]?.ToString(),
                                    Vram = Convert.ToInt64(managementObject["AdapterRAM"]) / (1024 * 1024) // 转换为MB
                                };

                                // 打印原始驱动版本
                                Console.WriteLine(TAG + " GetGpuInfo, driver version is " + gpu.DriverVersion);
                                // An adapter with no AdapterCompatibility value leaves Vendor
                                // null, so this call throws, and that adapter is logged and not
                                // added.
                                if (gpu.Vendor.Equals("NVIDIA", StringComparison.OrdinalIgnoreCase))
                                {
                                    Console.WriteLine(TAG + " GetGpuInfo, it's NVIDIA, need to use nvidia-smi.exe to get driver version");
                                    // 使用 nvidia-smi.exe 获取驱动版本
                                    string driverVersion = GetNvidiaDriverVersion();
                                    // A driver version from nvidia-smi replaces the WMI string; an
                                    // empty result keeps the WMI value.
                                    if (!string.IsNullOrEmpty(driverVersion))
                                    {
                                        gpu.DriverVersion = driverVersion;
                                        Console.WriteLine($"{TAG} GetGpuInfo, assign driver version to {gpu.DriverVersion} for NVIDIA");

                                    }

                                    string vram = GetNvidiaVRAM();
                                    if (!string.IsNullOrEmpty(vram))
                                    {
                                        // The nvidia-smi figure is a bare number of MB; text that
                                        // doesn't parse leaves the WMI figure in place.
                                        if (long.TryParse(vram, out long vRAMValue))
                                        {
                                            gpu.Vram = vRAMValue;
                                        }
                                        Console.WriteLine($"{TAG} GetGpuInfo, assign vram to {gpu.Vram} for NVIDIA");
                                    }

                                }
                                gpuInfoList.Add(gpu);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("", "Error retrieving GPU information: " + ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("Error querying GPU information:", ex);
                }

                return gpuInfoList;
            }

            /// <summary>
            /// 检查本机是否满足指定的GPU要求
            /// </summary>
            /// <param name="gpuRequirement"></param>
            /// <returns>本机是否满足指定的GPU最小要求集合</returns>
            private static bool CheckGPU(GPU gpuRequirement)
            {
                // No GPU block means no GPU requirement, so the check passes without querying
                // adapters.
                if (gpuRequirement == null) return true;

                // Vendors are tried in this order, and the first one with a passing adapter ends
                // the search with true.
                List<string> useGPUs = new List<string> { "NVIDIA", "AMD", "Intel" };
                List<GpuInfo> gpuInfoList = GetGpuInfo();

                // 打印所有获取的GPU信息
                Console.WriteLine(TAG + "CheckGPU, Get Device GPU Information:");
                foreach (var gpu in gpuInfoList)
                {
                    Logger.LogInfo("CheckGPU", $"\n Vendor: {gpu.Vendor}/ \n Model: {gpu.Model}/ \n Driver Version: {gpu.DriverVersion}/ \n VRAM: {gpu.Vram} MB");
                }

                // 检查是否有满足要求的GPU，需要逐个去检查所有gpu，一种GPU类型中（NVIDIA、AMD、Intel）只要有一个满足要求，即认为该类型满足要求
                try
                {
                    foreach (var useGPU in useGPUs)
                    {
                        // Every adapter is tested against the current vendor's rules. NVIDIA needs
                        // vendor, model, driver version and VRAM; AMD leaves out the driver check;
                        // Intel checks only vendor and model. An exception inside the test, such
                        // as one from a null vendor block, fails only that adapter.
                        if (gpuInfoList.Where(gpu =>
                        {
                            try
                            {
                                switch (useGPU)
                                {
                                    case "NVIDIA":
                                        Console.WriteLine(TAG + " Checking GPU: NVIDIA");
                                        return CompareVendor(gpu.Vendor, gpuRequirement.NVIDIA.Vendor)&&
                                                        CompareModel(gpu.Model, gpuRequirement.NVIDIA.Model, gpuRequirement.NVIDIA.MinSeries) &&
                                                        CompareDriverVersion(gpu.DriverVersion, gpuRequirement.NVIDIA.DriverVersion) &&
                                                        CompareVRAM(gpu.Vram, gpuRequirement.NVIDIA.VRAM);
                                    case "AMD":
                                        Console.WriteLine(TAG + " Checking GPU: AMD");
                                        return CompareVendor(gpu.Vendor, gpuRequirement.AMD.Vendor) &&
                                                        CompareModel(gpu.Model, gpuRequirement.AMD.Model, gpuRequirement.AMD.MinSeries) &&
                                                        CompareVRAM(gpu.Vram, gpuRequirement.AMD.VRAM);
                                    case "Intel":
                                        Console.WriteLine(TAG + " Checking GPU: Intel");
                                        return CompareVendor(gpu.Vendor, gpuRequirement.Intel.Vendor) &&
                                                        CompareModel(gpu.Model, gpuRequirement.Intel.Model, gpuRequirement.Intel.MinSeries);
                                    default:
                                        return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("CheckGPU", "Error checking GPU information for " + gpu.Model + ": " + ex.Message);
                                return false;
                            }
                        }).ToList().Count > 0)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("CheckGPU", "Error during GPU checking process: " + ex.Message);
                }

                // Reached when no vendor has a passing adapter, which includes the case where WMI
                // returned no adapters.
                return false;
            }
            
            /// <summary>
            /// 比较物理GPU型号与target指定型号
            /// </summary>
            /// <param name="model">本机一种GPU 型号</param>
            /// <param name="targetModel">一种GPU GPU型号要求的范围</param>
            /// <param name="targetMinSeries">目标型号系列</param>
            /// <returns>GPU型号是否满足要求</returns>
            private static bool CompareModel(string model, string targetModel, string targetMinSeries)
            {
                // 如果model是以targetModel开头(系列匹配),且model衍生出来的一种可能:比如条件为RTX20xx/RTX22xx/RTX30xx,它们都是以RTX开头
                // 根据MinSeries RTX20xx，获取最低可接受版本为RTX20xx，则从本机匹配到的model “RTX22xx/RTX30xx”（都是RTX开头），不满足最低型号为RTX20xx的要求
                // 所以要进行数据筛选，而进行下一轮判断，才是各个型号的明确匹配，即物理GPU型号在凑成的型号范围是否存在，满足MinSeries大小和满足VRAM
                bool isModelMatch = false;
                try
                {
                    // An empty target model never matches, so a vendor block must list at least
                    // one model to pass.
                    if (string.IsNullOrEmpty(targetModel))
                        return isModelMatch;

                    // Each '|'-separated alternative is checked with ContainsIgnoreCase against
                    // the adapter name. A matching target that also appears in MinSeries must meet
                    // the series floor; any other matching target passes at once.
                    string[] targetModels = targetModel.Split('|');
                    foreach (var target in targetModels)
                    {
                        Console.WriteLine(TAG + " CompareModel, checking target: " + target);
                        if (ApplicationManager.ContainsIgnoreCase(model, target)) // 使用 Contains 进行不区分大小写的匹配
                        {
                            Console.WriteLine(TAG + " CompareModel, find targetModel: " + target);
                            if (!string.IsNullOrEmpty(targetMinSeries) && ApplicationManager.ContainsIgnoreCase(targetMinSeries, target)) // 比较MinSeries,判断输入类型为 RTX20xx
                            {
                                // 使用 Regex 解析 MinSeries（如 RTX20xx），提取前缀 (RTX) 和型号 (20)
                                Console.WriteLine($"{TAG} CompareModel, have MinSeries {targetMinSeries} comparing");
                                // For RTX20xx the groups are RTX, 20 and xx: the letters and
                                // spaces before the first digit form the prefix, and the trailing
                                // x's are counted.
                                var match = Regex.Match(targetMinSeries, @"([A-Za-z\s]+)(\d+)([xX]*)");
                                if (match.Success)
                                {
                                    string targetPrefix = match.Groups[1].Value.Trim(); // RTX
                                    // Each trailing x stands for one digit of the model number, so
                                    // RTX20xx gives 2000 and compares with a model such as 2060.
                                    int targetSeries = int.Parse(match.Groups[2].Value + new string('0', match.Groups[3].Length)); // 2000

                                    Console.WriteLine($"{TAG} CompareModel, targetPrefix=[{targetPrefix}], targetSeries=[{targetSeries}]");

                                    // 从 model 中截取对应位置的型号部分（如 RTX20xx）
                                    int startIndex = model.IndexOf(targetPrefix, StringComparison.OrdinalIgnoreCase) + targetPrefix.Length; // 去掉前缀后开始
                                    // Skips spaces after the prefix and then takes the run of
                                    // digits. For NVIDIA GeForce RTX 3060 the digits are 3060, and
                                    // 3060 >= 2000 passes RTX20xx.
                                    while (startIndex < model.Length && char.IsWhiteSpace(model[startIndex]))
                                        startIndex++;
                                    int endIndex = startIndex;
                                    while (endIndex < model.Length && char.IsDigit(model[endIndex]))
                                        endIndex++;

                                    Console.WriteLine($"{TAG}CompareModel, startIndex={startIndex}, endIndex={endIndex}");

                                    string seriesNumber = model.Substring(startIndex, endIndex - startIndex).Trim();
                                    Console.WriteLine(TAG + " CompareModel, seriesNumber=[" + seriesNumber + "]");

                                    // When no digits follow the prefix the text is empty, TryParse
                                    // fails, and this target gives no match; the loop then tries
                                    // the next one.
                                    if (int.TryParse(seriesNumber, out int modelSeries))
                                    {
                                        // 与 targetSeries 进行比较
                                        if (modelSeries >= targetSeries)
                                        {
                                            Console.WriteLine($"{TAG} {modelSeries} >= {targetSeries}, matches Minseries");
                                            isModelMatch = true;
                                            // The first target that meets the floor ends the
                                            // search. A target below the floor leaves the result
                                            // false and still lets a later target match.
                                            break;
                                        }
                                        else
                                        {
                                            Logger.LogInfo($"", $"{modelSeries} < {targetSeries}, below MinSeries comparation.");
                                        }
                                    }
                                }
                                else
                                {
                                    // When MinSeries isn't letters followed by digits, the
                                    // ContainsIgnoreCase test on the model decides the result.
                                    isModelMatch = ApplicationManager.ContainsIgnoreCase(model, target); //如果直接字符串匹配
                                    Logger.LogInfo($"MinSeries regex invalid, LAST COMPARE ", "model => " + model + ", targetModel=> " + target);
                                    Logger.LogInfo($"GPU ModelMatch??", isModelMatch ? "Model is valid." : "Model is invalid.");
                                }
                            }
                            else
                            {
                                Logger.LogInfo("", "no MinSeries, do not need to compare series number. set isModelMatch = true");
                                isModelMatch = true; // 如果没有 MinSeries 也认为匹配
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("", ex.Message);
                }

                Logger.LogInfo($"isModelMatch??", isModelMatch ? "Model is valid." : "Model is invalid.");

                return isModelMatch;
            }

            /// <summary>
            /// 比较物理GPU 显存容量与target指定显存容量
            /// </summary>
            /// <param name="VRAM">本机一种gpu显存容量</param>
            /// <param name="targetVRAM">目标容量</param>
            /// <returns>本机显存容量是否满足要求</returns>
            private static bool CompareVRAM(long VRAM, string targetVRAM)
            {
                // Starts true, so an empty, non-numeric or absent VRAM requirement passes. Only a
                // numeric requirement above the adapter's MB fails: 4096 against 8192 passes, and
                // 8192 against 4096 fails.
                bool isVRAMMatch = true;
                try
                {
                    // 判断目标型号的VRAM是否为空，如果空则不需要判断物理显存大小，因为它是可选项
                    if (!string.IsNullOrEmpty(targetVRAM) && int.TryParse(targetVRAM, out int targetVRAMValue))
                    {
                        Console.WriteLine($"{TAG} CompareVRAM, compare {VRAM} and {targetVRAMValue}");
                        if (VRAM < targetVRAMValue)
                        {
                            isVRAMMatch = false;
                            Console.WriteLine($"{TAG} CompareVRAM, isVRAMMatch = {isVRAMMatch}");
                        }
                        else 
                        {
                            Console.WriteLine($"{TAG} CompareVRAM, isVRAMMatch = {isVRAMMatch}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("", ex.Message);
                }
                Logger.LogInfo("", isVRAMMatch ? "VRAM is valid." : "VRAM is invalid.");
                return isVRAMMatch;
            }

            /// <summary>
            /// 比较物理GPU的Vendor字段和target指定Vendor字段
            /// </summary>
            /// <param name="vendor">本机获取到的一种GPU的Vendor</param>
            /// <param name="targetVendor">一种GPU的Vendor</param>
            /// <returns>本机GPU Vendor是否匹配指定需求</returns>
            private static bool CompareVendor(string vendor, string targetVendor)
            {
                // Starts false, so an empty target vendor never matches. Each '|'-separated
                // alternative is checked with ContainsIgnoreCase against the adapter's vendor, and
                // the first hit ends the loop.
                bool isVendorMatch = false;
                try
                {
                    if (!string.IsNullOrEmpty(targetVendor))
                    {
                        var targetVendors = targetVendor.Split('|');
                        foreach (var vendorString in targetVendors)
                        {
                            Console.WriteLine(TAG + " CompareVendor, compare " + vendor + " and " + vendorString);
                            if (ApplicationManager.ContainsIgnoreCase(vendor, vendorString))
                            {
                                isVendorMatch = true;
                                Console.WriteLine(TAG + " CompareVendor, find targetVendor " + vendor);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("", ex.Message);
                }
                return isVendorMatch;
            }

            /// <summary>
            ///  比较物理GPU的驱动版本和target指定驱动版本
            /// </summary>
            /// <param name="version">本机获取到的驱动版本</param>
            /// <param name="targetVersion">目标驱动版本</param>
            /// <returns>本机GPU驱动版本是否满足要求</returns>
            private static bool CompareDriverVersion(string version, string targetVersion)
            {
                // Starts true, so a missing adapter version or an empty requirement passes, and
                // only a version found to be lower fails. For example, 551.23 against 537.58
                // parses as two Versions and passes.
                bool isDriverVersionMatch = true;
                try
                {
                    if (!string.IsNullOrEmpty(version) && !string.IsNullOrEmpty(targetVersion))
                    {
                        Console.WriteLine($"{TAG} CompareDriverVersion, compare {version} and {targetVersion}");
                        // Versions compare part by part as numbers, so 10.0 is above 9.5; text that
                        // is no version keeps the ordinal comparison.
                        if (Version.TryParse(version, out var current) && Version.TryParse(targetVersion, out var target)
                            ? current < target
                            : string.Compare(version, targetVersion, StringComparison.Ordinal) < 0)
                        {
                            Console.WriteLine($"{TAG} CompareDriverVersion, {version} < {targetVersion}");
                            isDriverVersionMatch = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("", ex.Message);
                }
                Logger.LogInfo("", isDriverVersionMatch ? "Driver Version is valid." : "Driver Version is invalid.");
                return isDriverVersionMatch;
            }


            /// <summary>
            /// 直接调用 nvidia-smi.exe 获取 NVIDIA GPU 的驱动版本
            /// </summary>
            /// <returns>包含驱动版本的字符串</returns>
            private static string GetNvidiaDriverVersion()
            {
                // Returns an empty string when nvidia-smi isn't found or fails, and GetGpuInfo
                // then keeps the WMI value.
                string driverVersion = string.Empty;
                string nvidiaSmiExePath = GetNvidiaSMIPath();
                try
                {
                    if(!string.IsNullOrEmpty(nvidiaSmiExePath))
                    {
                        // 禁用文件系统重定向
                        IntPtr oldValue = IntPtr.Zero;
                        // Redirection is turned off for this thread so that a 32-bit process
                        // reaches nvidia-smi in the real System32. oldValue receives the state
                        // that is passed back when redirection is turned on again below.
                        Wow64DisableWow64FsRedirection(ref oldValue);
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.FileName = nvidiaSmiExePath;
                        // With csv,noheader each GPU prints one bare line, and only the first line
                        // is read. On a machine with several NVIDIA cards, every NVIDIA adapter
                        // therefore gets the first card's value.
                        startInfo.Arguments = "--query-gpu=driver_version --format=csv,noheader";
                        startInfo.RedirectStandardOutput = true;
                        startInfo.RedirectStandardError = true;
                        startInfo.UseShellExecute = false;
                        startInfo.CreateNoWindow = true;

                        using (Process process = Process.Start(startInfo))
                        {
                            using (StreamReader reader = process.StandardOutput)
                            {
                                driverVersion = reader.ReadLine()?.Trim();
                            }
                            // Standard error is read after the output reader is closed. Any text
                            // there is only printed, and the version already read is still
                            // returned.
                            string error = process.StandardError.ReadToEnd();
                            if (!string.IsNullOrEmpty(error))
                            {
                                Console.WriteLine(TAG + " GetNvidiaDriverVersion, Error: " + error);
                            }
                        }

                        // 恢复文件系统重定向
                        Wow64EnableWow64FsRedirection(ref oldValue);

                    }
                    else
                    {
                        Logger.LogError($"", "nvidia-smi.exe full path invalid or not exist");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("", ex.Message);
                }
                return driverVersion;
            }

            private static string GetNvidiaVRAM()
            {
                string vRAM = string.Empty;

                // Looks up the nvidia-smi path again, so each NVIDIA adapter starts two where
                // lookups and two nvidia-smi runs.
                string nvidiaSmiExePath = GetNvidiaSMIPath();
                try
                {
                    if (!string.IsNullOrEmpty(nvidiaSmiExePath))
                    {
                        // 禁用文件系统重定向
                        IntPtr oldValue = IntPtr.Zero;
                        Wow64DisableWow64FsRedirection(ref oldValue);
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.FileName = nvidiaSmiExePath;
                        // nounits leaves a bare number of MB, such as 8192, which GetGpuInfo can
                        // parse as a long; like the driver query, only the first card's line is
                        // read.
                        startInfo.Arguments = "--query-gpu=memory.total --format=csv,noheader,nounits";
                        startInfo.RedirectStandardOutput = true;
                        startInfo.RedirectStandardError = true;
                        startInfo.UseShellExecute = false;
                        startInfo.CreateNoWindow = true;

                        using (Process process = Process.Start(startInfo))
                        {
                            using (StreamReader reader = process.StandardOutput)
                            {
                                vRAM = reader.ReadLine()?.Trim();
                            }
                            string error = process.StandardError.ReadToEnd();
                            if (!string.IsNullOrEmpty(error))
                            {
                                // Error text is logged, and whatever line was read from the output
                                // is still returned.
                                Logger.LogError($"", error);
                            }
                        }

                        // 恢复文件系统重定向
                        Wow64EnableWow64FsRedirection(ref oldValue);

                    }
                    else
                    {
                        Logger.LogError($"", "nvidia-smi.exe full path invalid or not exist");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("", ex.Message);
                }
                return vRAM;
            }

            /// <summary>
            /// 获取 nvidia-smi.exe 程序的路径,
            /// a 32-bit process on a 64-bit OS is redirected to SysWOW64 and can't directly capture System32 artifacts,
            /// so use cmd /c where nvidia-smi.exe to capture it.
            /// </summary>
            /// <returns></returns>
            private static string GetNvidiaSMIPath()
            {
                try
                {
                    // 禁用文件系统重定向
                    IntPtr oldValue = IntPtr.Zero;
                    Wow64DisableWow64FsRedirection(ref oldValue);

                    using (Process process = Process.Start(new ProcessStartInfo
                                        {
                                            FileName = @"C:\Windows\System32\cmd.exe",
                                            Arguments = "/c where nvidia-smi.exe",
                                            RedirectStandardOutput = true,
                                            RedirectStandardError = true,
                                            UseShellExecute = false,
                                            CreateNoWindow = true
                                        }))
                    {
                        // Both streams are read to the end before waiting. Redirection is restored
                        // after the process exits and before the output is inspected.
                        string output = process.StandardOutput.ReadToEnd();
                        string error = process.StandardError.ReadToEnd();
                        process.WaitForExit();

                        // 恢复文件系统重定向
                        Wow64EnableWow64FsRedirection(ref oldValue);

                        // where prints one full path per line, so splitting on newlines and taking
                        // the first entry gives a single path.
                        if (!string.IsNullOrEmpty(output))
                        {
                            Console.WriteLine(TAG + " GetNvidiaSMIPath, Get nvidia smi exe path: " + output);
                            // If multiple paths are found, return the first one
                            return output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)[0];
                        }
                        else if (!string.IsNullOrEmpty(error))
                        {
                            Console.WriteLine($"{TAG}{error}");
                            // where writes to standard error when nothing matches. This case and
                            // empty output both give null, which callers treat as nvidia-smi being
                            // absent.
                            return null;
                        }
                        Logger.LogError("", "nvidia-smi.exe not found.");
                        return null;
                    }
                }
                catch (Exception ex)
                { 
                    Logger.LogError("", "Exception occurred: " + ex.Message);
                    return null;
                }
            }

            /// <summary>
            /// 检查系统型号是否在白名单中
            /// </summary>
            /// <param name="systemModel"></param>
            /// <param name="whitelist"></param>
            /// <returns></returns>
            private static bool CheckWhiteList(string systemModel, List<string> whitelist)
            {
                // Compares trimmed values, ignoring case; an empty list gives false. A null
                // whitelist or entry throws inside the try and counts as not listed.
                try
                {
                    foreach (var white in whitelist)
                    {
                        if (string.Equals(systemModel.Trim(), white.Trim(), StringComparison.OrdinalIgnoreCase)) return true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("", ex.Message);
                }
                return false;
            }

            /// <summary>
            /// These three checks pass unconditionally; CheckSystemRequirement still combines their
            /// results with AND, so making one of them real changes the overall outcome.
            /// </summary>
            private static bool CheckCPU()
            {
                return true;
            }

            private static bool CheckRAM()
            {
                return true;
            }

            private static bool CheckStorage()
            {
                return true;
            }
        }

        /// <summary>
        /// kernel32 imports that turn WOW64 file-system redirection off and back on for the calling
        /// thread. They have an effect only in a 32-bit process on 64-bit Windows.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int Wow64EnableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int Wow64RevertWow64FsRedirection(ref IntPtr ptr);
    }
}
