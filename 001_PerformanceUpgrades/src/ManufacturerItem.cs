/*
 * Opens the performance list screen on click, passing this item's logoSpriteName as the window's
 * init data.
 */
using UnityEngine;

public class ManufacturerItem : MonoBehaviour 
{
	public UITextureRef texture;
	public string logoSpriteName;
	public string carType;

	void Start()
	{
		UIEventListener.Get(gameObject).onClick = ClickedLogo;
	}
	
	public void ClickedLogo(GameObject obj)
	{
        WindowManager.Instance.Open(FastWindowLayer.Screen, "CollectionsPerformanceListScreen", new WindowManager.WindowInitInfo() { data = logoSpriteName });
	}
}
