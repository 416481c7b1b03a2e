using UnityEngine;

namespace MOTD
{
    /// <summary>
    /// The main menu's featured car: a click hands its call to action to CallToAction; a car shown
    /// with a full-screen picture tells OnFullScreenTextureActive.
    /// </summary>
    public class MotdFeaturedCar : MonoBehaviour
    {
        public EB.Action<string> CallToAction;
        public EB.Action OnFullScreenTextureActive;

        UI.MOTDFeaturedCarData _data;

        public void SetData(UI.MOTDFeaturedCarData data)
        {
            _data = data;
            if (data != null && !string.IsNullOrEmpty(data.FullScreenTexture) && OnFullScreenTextureActive != null)
            {
                OnFullScreenTextureActive();
            }
        }

        void OnClick()
        {
            if (_data != null && !string.IsNullOrEmpty(_data.CallToAction) && CallToAction != null)
            {
                CallToAction(_data.CallToAction);
            }
        }
    }
}
