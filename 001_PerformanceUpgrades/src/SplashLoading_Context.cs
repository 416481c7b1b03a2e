/*
 * Splash context that marks the first loading screen as displayed on Show. Hide with destroy also
 * destroys the splash and logo image objects before the base hide.
 */
using UnityEngine;

public class SplashLoading_Context : LoadingScreen_Context
{
    private UITextureRef _splashTexture;
    private UITextureRef _logoTexture;
    
    public override void SetupContext()
    {
		// Both images are optional, and a missing child leaves its reference null.
		GameObject tempObj = EB.Util.GetObjectExactMatch(gameObject, "SplashImage") as GameObject;
		if (tempObj != null) {
			_splashTexture = tempObj.GetComponent<UITextureRef>();
		}
		tempObj = EB.Util.GetObjectExactMatch(gameObject, "LogoImage") as GameObject;
		if (tempObj != null) {
			_logoTexture = tempObj.GetComponent<UITextureRef>();
		}
        base.SetupContext();
    }
    public override void Show()
    {
        if (!Setup.Instance.FirstLoadingScreenDisplayed)
        {
            Setup.Instance.FirstLoadingScreenDisplayed = true;
        }
        
        base.Show();
    }

    public override void Hide(bool destroy = true)
    {
        // The images are kept when hiding without destroy, so a later Show can display them again.
        if (destroy)
        {
            if (_splashTexture != null)
            {
                UnityEngine.Object.Destroy(_splashTexture.gameObject);
                _splashTexture = null;
            }
            if (_logoTexture != null)
            {
                UnityEngine.Object.Destroy(_logoTexture.gameObject);
                _logoTexture = null;
            }
        }

        base.Hide(destroy);
    }
}
