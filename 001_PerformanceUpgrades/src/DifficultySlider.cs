/*
 * Shows a 0–1 value as a pin swung across a half circle and tinted by blending colour stops.
 * SetValue calls Initialize on first use to find the pin and its tint widget by child name.
 */
using System;
using System.Collections.Generic;
using EB;
using SerializableAttribute = System.SerializableAttribute;

public class DifficultySlider : UnityEngine.MonoBehaviour
{
	[Serializable()]
	public class ColorLerpData
	{
		public UnityEngine.Color col;
		public float val;
	}

	public List<ColorLerpData> colorLerpData;

	public float value;

	UnityEngine.GameObject pin;
	UIWidget pinTint;
	UnityEngine.GameObject background;
	UnityEngine.GameObject gradient;

	public bool isInitialized { get; private set; }

	public void Initialize()
	{
		pin = EB.Util.GetObjectExactMatch (gameObject, "Pin");
		var pinBG = EB.Util.GetObjectExactMatch (gameObject, "PinBackground");
		pinTint = EB.Util.FindComponent<UIWidget> (pinBG);
		background = EB.Util.GetObjectExactMatch (gameObject, "ProgressBackground");

		isInitialized = true;
	}

	public void SetValue(float val)
	{
		if (!isInitialized) {
			Initialize();
		}

		val = UnityEngine.Mathf.Clamp (val, 0, 1f);
		value = val;

		// Maps 0 to 90 degrees, 0.5 to 0 and 1 to -90, so the pin sweeps 180 degrees.
		float angle = 90f - val * 180;
		UnityEngine.Vector3 angles = new UnityEngine.Vector3 (0, 0, angle);
		pin.transform.eulerAngles = angles;

		if (colorLerpData.Count > 1) {
			ColorLerpData a = null;
			ColorLerpData b = null;

			// Stops at the first neighbouring pair whose vals bracket val; if none does, a and b
			// stay on the last pair.
			for(int i=1;i<colorLerpData.Count;i++) {
				a = colorLerpData[i-1];
				b = colorLerpData[i];
				if (val >= a.val && val <= b.val) {
					break;
				}
			}

			float blendedLerpVal = b.val - a.val;
			// With stops at 0.5 and 1 and val 0.75, this gives 0.5, halfway between their colours.
			float tempVal = UnityEngine.Mathf.Clamp((val - a.val) / blendedLerpVal, 0, 1);

		    UnityEngine.Color c = UnityEngine.Color.Lerp(a.col, b.col, tempVal);
			pinTint.color = c;
		}
	}
}
