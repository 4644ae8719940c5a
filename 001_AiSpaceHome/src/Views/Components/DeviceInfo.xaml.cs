/*
 * Fills the control's CPU, RAM, HDD and GPU text blocks with details read from the local machine.
 * The processor name comes from the registry, installed memory and video adapter names come from
 * WMI queries, and disk space comes from DriveInfo. LoadDeviceInfo calls each getter in turn and
 * assigns its string. FormatDriveInfo turns raw byte counts into a readable free-of-total line.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace AiSpaceHome.Views.Components
{
    /// <summary>
    /// Interaction logic for DeviceInfo.xaml
    /// </summary>
    public partial class DeviceInfo : UserControl
    {
        public DeviceInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs every hardware lookup synchronously on the thread that raises Loaded.
        /// </summary>
        private void DeviceInfoLoaded(object sender, RoutedEventArgs e)
        {
            LoadDeviceInfo();
        }

        private void LoadDeviceInfo()
        {
            CPU.Text = GetCPUInfo();
            RAM.Text = GetRAMInfo();
            // Only drive C is reported here, so the output is a single formatted line.
            HDD.Text = GetHDDInfo("C");
            // GetGPUInfo yields one entry per adapter, shown one per line.
            GPU.Text = string.Join("\n", GetGPUInfo());
        }

        private string GetCPUInfo()
        {
            // Reads the first processor's key; "Unknown CPU" is returned only when the key is
            // missing, while a missing value yields null.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0"))
            {
                if (key != null)
                {
                    return key.GetValue("ProcessorNameString") as string;
                }
            }
            return "Unknown CPU";
        }

        private string GetRAMInfo()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
            using (var modules = searcher.Get())
            {
                // Capacity is in bytes and is summed over all modules; integer division truncates,
                // so two 8 GiB modules (17179869184 bytes) show "16 GB" and 12.5 GiB would show
                // "12 GB".
                ulong totalMemory = 0;
                foreach (ManagementObject obj in modules)
                {
                    using (obj) totalMemory += (ulong)obj["Capacity"];
                }
                return $"{totalMemory / (1024 * 1024 * 1024)} GB";
            }
        }
        /// <summary>
        /// A null or empty letter lists every ready drive, one per line; otherwise only the named
        /// drive is formatted. Any exception becomes an error string instead of propagating.
        /// </summary>
        private string GetHDDInfo(string driveLetter = null)
        {
            try
            {
                if (string.IsNullOrEmpty(driveLetter))
                {
                    DriveInfo[] drives = DriveInfo.GetDrives();
                    string result = "";
                    foreach (var drive in drives)
                    {
                        if (drive.IsReady)
                        {
                            result += $"{FormatDriveInfo(drive)}\n";
                        }
                    }
                    return result.TrimEnd('\n');
                }
                else
                {
                    DriveInfo drive = new DriveInfo(driveLetter);
                    return FormatDriveInfo(drive);
                }
            }
            catch (Exception ex)
            {
                return $"Error getting HDD info: {ex.Message}";
            }
        }
        private string FormatDriveInfo(DriveInfo drive)
        {
            string[] unit = new string[] { "B", "KB", "MB", "GB", "TB" };
            int index = 0;
            double freeSpace = drive.AvailableFreeSpace;
            double totalSize = drive.TotalSize;

            // Both sizes take the unit chosen for free space, capped at TB. Example: 512 MiB free
            // of 1 TiB gives "512.00 MB free of 1048576.00 MB".
            while (freeSpace >= 1024 && index < unit.Length - 1)
            {
                freeSpace /= 1024;
                totalSize /= 1024;
                index++;
            }

            return $"{freeSpace:F2} {unit[index]} free of {totalSize:F2} {unit[index]}";
        }
        private List<string> GetGPUInfo()
        {
            List<string> gpuList = new List<string>();
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
            using (var adapters = searcher.Get())
            {
                foreach (ManagementObject obj in adapters)
                {
                    using (obj)
                    {
                        // A null Name is added to the list as is.
                        string gpuName = obj["Name"] as string;
                        gpuList.Add(gpuName);
                    }
                }
            }
            return gpuList;
        }
    }
}
