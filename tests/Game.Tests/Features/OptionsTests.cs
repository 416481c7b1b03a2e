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
        [Fact]
        public void MovingTheVolumeSlidersSetsTheSoundLevels()
        {
            Tap("ProfilePic");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "UserProfile_Popup")));
            Click(Window(FastWindowLayer.Popup, "UserProfile_Popup").screenObject, "ButtonOptions");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "Options_Popup")));
            GameObject options = Window(FastWindowLayer.Popup, "Options_Popup").screenObject;
            try
            {
                EB.Util.FindComponent<UISlider>(options, "MusicSlider").value = 0.25f;
                EB.Util.FindComponent<UISlider>(options, "SFXSlider").value = 0.5f;

                Assert.Equal(0.25f, AudioControl.MusicLevel);
                Assert.Equal(0.5f, AudioControl.SFXLevel);
            }
            finally
            {
                AudioControl.MusicLevel = 1f;
                AudioControl.SFXLevel = 1f;
            }
        }
    }
}
