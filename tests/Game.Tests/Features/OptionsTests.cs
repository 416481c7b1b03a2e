using System.IO;
using SystemsTests;
using UnityEngine;
using Xunit;
using static FeatureTests.SocialTopBar;

namespace FeatureTests
{
    /// <summary>The options popup as the player reaches it: the top bar's profile button, then the profile's options button.</summary>
    [Collection("FrameLoop")]
    public class OptionsTests : FeatureTest
    {
        /// <summary>The profile's options, opened again once the back button has closed them.</summary>
        static GameObject OptionsAgain(GameObject profile)
        {
            Back();
            Session.RunUntil(() => Window(FastWindowLayer.Popup, "Options_Popup") == null);
            return Options(profile);
        }

        [Fact]
        public void TheVolumeSlidersSetTheSoundLevelsThatTheNextRunOnTheSameDataStartsFrom()
        {
            ToGarage();
            GameObject profile = Profile();
            GameObject options = Options(profile);
            EB.Util.FindComponent<UISlider>(options, "MusicSlider").value = 0.25f;
            EB.Util.FindComponent<UISlider>(options, "SFXSlider").value = 0.5f;
            Assert.Equal(0.25f, AudioControl.MusicLevel);
            Assert.Equal(0.5f, AudioControl.SFXLevel);

            // Another data folder (another device) starts at full music; back on this one, the options read the level
            // slid before, as the next run on this data does.
            string data = Application.persistentDataPath;
            Application.persistentDataPath = Directory.CreateTempSubdirectory("Options-").FullName;
            Assert.Equal(1f, EB.Util.FindComponent<UISlider>(OptionsAgain(profile), "MusicSlider").value);
            Application.persistentDataPath = data;
            Assert.Equal(0.25f, EB.Util.FindComponent<UISlider>(OptionsAgain(profile), "MusicSlider").value);
            ClosePopups();
        }
    }
}
