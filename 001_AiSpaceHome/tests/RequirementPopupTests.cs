using System.Collections.Generic;
using System.Reflection;
using AiSpaceHome.Utilities;
using Xunit;
using static AiSpaceHome.Utilities.SystemRequirementHelper;

namespace AiSpaceHome.Tests
{
    /// <summary>
    /// The texts that the requirement popup shows for a product's system requirement.
    /// </summary>
    public class RequirementPopupTests
    {
        /// <summary>
        /// Runs one of GpuHelper's private comparisons, which CheckGPU applies to each adapter.
        /// </summary>
        private static bool Compare(string rule, params object[] args) =>
            (bool)typeof(GpuHelper).GetMethod(rule, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public void AModelBelowTheMinimumSeriesFails()
        {
            Assert.False(Compare("CompareModel", "NVIDIA GeForce RTX 2060", "RTX", "RTX30xx"));
            Assert.True(Compare("CompareModel", "NVIDIA GeForce RTX 3060", "RTX", "RTX30xx"));
            Assert.False(Compare("CompareModel", "AMD Radeon RX 5700 XT", "RX", "RX6000"));
        }

        [Fact]
        public void DriverVersionsCompareByNumber()
        {
            Assert.True(Compare("CompareDriverVersion", "10.0.1", "9.5"));
            Assert.False(Compare("CompareDriverVersion", "9.5", "10.0.1"));
        }

        [Fact]
        public void GpuMinimumNamesEachVendorWithAMinimumSeries()
        {
            var gpu = new GPU
            {
                NVIDIA = new VendorDetails { Vendor = "NVIDIA", Model = "RTX", MinSeries = "RTX20xx" },
                AMD = new VendorDetails { Vendor = "AMD", Model = "RX", MinSeries = "RX6000" },
                Intel = new VendorDetails { Vendor = "Intel", Model = "Arc" },
            };

            GpuHelper.CheckGPUIsValid(gpu, out string minimum);

            Assert.Equal("NVIDIA RTX20xx / AMD RX6000", minimum);
        }

        [Fact]
        public void AModelOutsideTheWhitelistGetsTheLocalizedNotSupportedText()
        {
            var requirement = new SystemRequirement { Whitelist = new List<string> { "Predator PH16-72" } };

            Assert.False(GpuHelper.CheckWhiteListIsValid(requirement, out string text));
            Assert.Equal("Current device does not support", text);
        }
    }
}
