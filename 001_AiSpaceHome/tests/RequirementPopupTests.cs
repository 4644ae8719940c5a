using System.Collections.Generic;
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

            Assert.False(GpuHelper.CheckWhiteListIsVaild(requirement, out string text));
            Assert.Equal("Current device does not support", text);
        }
    }
}
