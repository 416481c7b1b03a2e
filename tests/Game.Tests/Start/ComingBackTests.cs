using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

namespace StartTests
{
    /// <summary>Coming back to a saved game: what a run leaves in its data folder.</summary>
    [Collection("FrameLoop")]
    public class ComingBackTests
    {
        [Fact]
        public void TheDeviceIdIsSavedWhenThePlayerQuits()
        {
            string device = Directory.CreateTempSubdirectory("ComingBack-").FullName;
            Application.persistentDataPath = device;
            string id = Device.UniqueIdentifier;
            Application.Exit();

            // Another data folder is another device; back in the first, the id is read from what the quit saved.
            Application.persistentDataPath = Directory.CreateTempSubdirectory("ComingBack-").FullName;
            Assert.NotEqual(id, Device.UniqueIdentifier);
            Application.persistentDataPath = device;
            Assert.Equal(id, Device.UniqueIdentifier);
        }
    }
}
