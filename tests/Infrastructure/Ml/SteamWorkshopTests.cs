/*
 * Builds the Steam services the way start-up chains them, an auth cache feeding the platform
 * service that the workshop wraps, and checks the answers they give when ownership is unconfirmed.
 * Each workshop call should come back with an empty, false, null or zero result, and the GPU
 * add-on install should return rather than hang.
 */
using System.Threading.Tasks;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure;
using Xunit;

namespace VoiceChanger.Tests.Infrastructure
{
    public class SteamWorkshopTests
    {
        [Fact]
        public async Task WorkshopRefusesWhileSteamOwnershipIsNotConfirmed()
        {
            // As App builds it: the platform service has not passed Steam's ownership check.
            var workshop = new SteamWorkshopService(new SteamPlatformService(new SteamAuthCacheService()));

            Assert.Empty((await workshop.QueryItemsAsync()).Items);
            Assert.False(await workshop.SubscribeItemAsync(1));
            Assert.False(await workshop.DownloadAsync(1));
            Assert.Null(await workshop.GetItemStateAsync(1));
            Assert.Equal(0UL, await workshop.PublishItemAsync(new VoicePackSubmission()));
        }

        [Fact]
        public void GpuAddOnInstallEndsWhenSteamRunsNoDownload()
        {
            var platform = new SteamPlatformService(new SteamAuthCacheService());
            // Running InstallCuda on the pool with a 5000 ms Wait turns a hang into a failed
            // assertion instead of a stuck test run.
            Assert.True(Task.Run(platform.InstallCuda).Wait(5000));
            Assert.False(platform.CheckCudaInstalled());
        }
    }
}
