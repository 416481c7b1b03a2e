/*
 * Shows a difficulty value from 0 to 1 three ways: the pointer's position along a colored bar, a
 * label key, and a color, each chosen by ascending thresholds. Awake measures the bar so the
 * pointer's center stays inside it, then draws the default value of 0. Setting Value clamps it and
 * redraws all three. SetDifficulty maps an enum to a value inside its band, raised to an optional
 * minimum.
 */
using UnityEngine;

public class DifficultyGauge : MonoBehaviour
{
	private const string kEasyString = "ID_UI_DIFFICULTY_EASY";
	private const string kMediumString = "ID_UI_DIFFICULTY_MEDIUM";
	private const string kHardString = "ID_UI_DIFFICULTY_HARD";
	private const string kImpossibleString = "ID_UI_DIFFICULTY_LOCKED";
	private const string kVeryHardString = "ID_UI_DIFFICULTY_VERYHARD";
	
	public Color EasyColor;
	public Color MediumColor;
	public Color HardColor;
	public Color VeryHardColor;
	public Color ImpossibleColor;
	
	public float EasyThreshold = 0.3f;
	public float HardThreshold = 0.6f;
	public float VeryHardThreshold = 0.8f;
	/// <summary>
	/// These are upper bounds checked in ascending order. Because Value is clamped to 1, the
	/// default ImpossibleThreshold of 1 is reached only by exactly 1.
	/// </summary>
	public float ImpossibleThreshold = 1f;


	private float _easiestPos;
	/// <summary>
	/// Horizontal distance the pointer's center can travel.
	/// </summary>
	private float _range;


	public enum Difficulty
	{
		EASY,
		NORMAL,
		HARD,
		IMPOSSIBLE,
		VERYHARD
	}
	
	public float Value
	{
		get 
		{
			return mValue;
		}
		set
		{
			mValue = Mathf.Clamp(value, 0, 1);
			SetGaugePosition();
			SetDifficultyLabel();
			SetGaugeColor();
		}
	}
	private float mValue;
	
	private float mGaugePosition;
	
	private GameObject pointer;
	private GameObject difficultyBar;
	private GameObject colorBar;
	private UILabel difficultyLabel;
	
	
	void Awake()
	{
		CacheReferences();
		SetGaugePosition();
		SetDifficultyLabel();
		SetGaugeColor();
	}
	
	void CacheReferences()
	{
		pointer = EB.Util.GetObjectExactMatch(gameObject, "Pointer");
		colorBar = EB.Util.GetObjectExactMatch(gameObject, "DifficultyColor");
		difficultyBar = EB.Util.GetObjectExactMatch(gameObject, "DifficultyBar");
		
		GameObject difficultyLabelGO = EB.Util.GetObjectExactMatch(gameObject, "Label");
		if (difficultyLabelGO != null)
			difficultyLabel = EB.Util.FindComponent<UILabel>(difficultyLabelGO);
		
		// The pointer's bounds are taken relative to the color bar, so its width is in the bar's
		// local units.
		Bounds pointerRect = NGUIMath.CalculateRelativeWidgetBounds(colorBar.transform, pointer.transform, false, false);
		Bounds difficultyColorRect = NGUIMath.CalculateRelativeWidgetBounds(colorBar.transform);

		float pointerWidth = (pointerRect.max.x - pointerRect.min.x);
		float rightMost = difficultyColorRect.max.x - pointerWidth / 2;
		_easiestPos = difficultyColorRect.min.x + pointerWidth / 2;

		// For example, a bar from -100 to 100 with a pointer 10 wide gives _easiestPos -95,
		// rightMost 95 and _range 190.
		_range = Mathf.Abs(_easiestPos) + rightMost;
	}
	
	void SetGaugePosition()
	{
		Vector3 oldPos = pointer.transform.localPosition;
		// With the example numbers, a value of 0 maps to -95, 0.5 maps to 0, and 1 maps to 95.
		float newX = _range * mValue - Mathf.Abs(_easiestPos);
		pointer.transform.localPosition = new Vector3(newX, oldPos.y, oldPos.z);
	}
	
	void SetGaugeColor()
	{
		// Sprites are looked up on every call rather than cached.
		UISprite PointerSprite = EB.Util.FindComponent<UISprite>(pointer);
		UISprite ColorBarSprite = EB.Util.FindComponent<UISprite>(colorBar);

		// Uses the same bands as SetDifficultyLabel, so the color and label always agree.
		if (mValue < EasyThreshold)
		{
			PointerSprite.color = ColorBarSprite.color = EasyColor;
		}
		else if (mValue < HardThreshold)
		{
			PointerSprite.color = ColorBarSprite.color = MediumColor;
		}
		else if (mValue < VeryHardThreshold)
		{
			PointerSprite.color = ColorBarSprite.color = HardColor;
		}
		else if (mValue < ImpossibleThreshold)
		{
			PointerSprite.color = ColorBarSprite.color = VeryHardColor;
		}
		else
		{
			PointerSprite.color = ColorBarSprite.color = ImpossibleColor;
		}
	}
	
	void SetDifficultyLabel()
	{
		if (mValue < EasyThreshold)
		{
			// The label receives the key string itself.
			difficultyLabel.text = kEasyString;
		}
		else if (mValue < HardThreshold)
		{
			difficultyLabel.text = kMediumString;
		}
		else if (mValue < VeryHardThreshold)
		{
			difficultyLabel.text = kHardString;
		}
		else if (mValue < ImpossibleThreshold)
		{
			difficultyLabel.text = kVeryHardString;
		}
		else 
		{
			difficultyLabel.text = kImpossibleString;
		}
	}

	/// <summary>
	/// With the default thresholds, NORMAL gives 0.45, HARD 0.7, VERYHARD 0.9 and IMPOSSIBLE 1. The
	/// minimum is clamped to 0–1 first, so EASY with a minimum of 0.35 yields 0.35, which falls in
	/// the medium band.
	/// </summary>
	public void SetDifficulty(Difficulty difficulty, float minimumValue = 0)
	{
		float newValue = 0;
		float minValue = Mathf.Clamp01(minimumValue);

		switch (difficulty)
		{
		case Difficulty.EASY:
		{
			newValue = 0;
			break;
		}
		case Difficulty.NORMAL:
		{
			newValue = (HardThreshold + EasyThreshold) / 2;
			break;
		}
		case Difficulty.HARD:
		{
			newValue = (HardThreshold + VeryHardThreshold) / 2;
			break;
		}
		case Difficulty.VERYHARD:
		{
			newValue = (VeryHardThreshold + ImpossibleThreshold) / 2;
			break;
		}
		case Difficulty.IMPOSSIBLE:
		{
			newValue = ImpossibleThreshold;
			break;
		}
		}

		// Assigning through Value clamps the result and redraws the pointer, label and color.
		Value = Mathf.Max(minValue, newValue);
	}
}
