using System;
using System.IO;
using System.Threading.Tasks;
using SoldaFen.Updates;
using Xunit;

namespace SoldaFen.Tests
{
    public class UpdateTests
    {
        [Fact]
        public async Task TheNewestReleaseAboveTheRunningVersionIsFound()
        {
            var folder = TempFolder.Create();
            var factory = new UpdateManagerFactory((UpdateUriString)folder);

            File.WriteAllText(Path.Combine(folder, "RELEASES"), "A1 SoldaFen-0.0.0-full.nupkg 10\nB2 SoldaFen-999.1.0-full.nupkg 20\nC3 SoldaFen-999.0.0-full.nupkg 30\n");
            using (var updateManager = factory.CreateUpdateManager())
            {
                Assert.Equal(new Version(999, 1, 0), (await updateManager.UpdateApp()).Version);
            }

            File.WriteAllText(Path.Combine(folder, "RELEASES"), "A1 SoldaFen-0.0.0-full.nupkg 10\n");
            using (var updateManager = factory.CreateUpdateManager())
            {
                Assert.Null(await updateManager.UpdateApp());
            }
        }
    }
}
