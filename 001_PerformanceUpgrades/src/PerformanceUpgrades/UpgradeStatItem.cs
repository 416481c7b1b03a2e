using UnityEngine;
using System;
using EB;

namespace PerformanceUpgrades {
	/// <summary>
	/// Draws one stat as a bar, previous value under an upgraded value, with labels for the start
	/// value and the change.
	/// </summary>
	public class UpgradeStatItem : MonoBehaviour {
		UISprite _background;
		UISprite _previousFill;
		UISprite _upgradedFill;

		UILabel _titleLabel;
		UILabel _previousStatLabel;
		UILabel _statDeltaLabel;

		AlignUIElements _statTextAlign;

		UpgradePartData.DisplayStatDelta _data;

		public UpgradePartData.DisplayStatDelta GetData() {
			return _data;
		}

		public void SetData(UpgradePartData.DisplayStat stat) {
			// A plain stat is shown as a delta whose start and end values are the same.
			SetData(new UpgradePartData.DisplayStatDelta(stat.Name, stat.Value, stat.Value));
		}

		public void SetData(UpgradePartData.DisplayStatDelta delta) {
			_data = delta;

			float rawStartValue = delta.StartValue;
			float rawEndValue = delta.EndValue;

			//get the raw and visual values
			//modifies any values needed to make the VU meter look correct
			//also return the max value needed to properly scale the visual sprites
			float visualStartValue, visualEndValue, maxValue;
			GetVisualStatValues(delta.Name, rawStartValue, rawEndValue, out visualStartValue, out visualEndValue, out maxValue);

			//figure out the delta for the label
			float statDelta = visualEndValue - visualStartValue;
			float sliderXPos = _previousFill.transform.localPosition.x;
			// The fill's x offset is taken as padding on both sides; e.g. background 300, x 10
			// gives a bar 280 wide.
			int barMaxPossibleWidth = _background.width - (Mathf.RoundToInt(sliderXPos * 2));
			float barWidth = barMaxPossibleWidth;

			_previousFill.width = Mathf.RoundToInt(barWidth * visualStartValue / maxValue);
			_upgradedFill.width = Mathf.RoundToInt(barWidth * visualEndValue / maxValue);

			//swap fills if the upgrade fill is smaller than the prevbar
			if (_upgradedFill.width < _previousFill.width) {
				int temp = _upgradedFill.width;
				_upgradedFill.width = _previousFill.width;
				_previousFill.width = temp;
			}

			//upposition the upgraded fill so it's on top of the prefill
			Vector3 pos = _upgradedFill.transform.localPosition;
			pos.x = sliderXPos;
			_upgradedFill.transform.localPosition = pos;

			//output the delta values
			if (statDelta > -0.1f && statDelta < 0.1f) {
				_previousStatLabel.text = string.Format("{0:0.00}", visualStartValue);
				// The empty third section makes an exact zero change print nothing.
				_statDeltaLabel.text = statDelta.ToString("+0.00;-0.00;");
			}
			else {
				_previousStatLabel.text = string.Format("{0:0.0}", visualStartValue);
				_statDeltaLabel.text = statDelta.ToString("+0.0;-0.0;");
			}

			// The label gets a localization key built from the stat name.
			_titleLabel.text = "ID_UI_PERF_STAT_" + delta.Name.ToUpper();

			//realign things
			_statTextAlign.Reposition();
		}

		/// <summary>
		/// Gets the visual stat values and returns the max value the bar should be shooting for
		/// Some, like weight, need to be inverted to be more meaningful (less is more)
		/// Others, like boost, need to be multiplied to be more meaningful
		/// Also, some need to have a bar that goes to more than one, such as boost
		/// That max value is returned in the maxValue param
		/// </summary>
		private void GetVisualStatValues(string statName, float rawStartVal, float rawEndVal, out float visualStartValue, out float visualEndValue, out float maxValue) {
			// Stats without an entry here keep raw values and scale against their own end value,
			// so the upgraded bar fills the whole width.
			var statData = Tuning.Instance.vuBarStatData.Find((item) => item.Name == statName);

			visualStartValue = rawStartVal;
			visualEndValue = rawEndVal;
			maxValue = visualEndValue;

			//upades if there's some settings for the stat
			if (statData != null) {

				//if this stat needs to be inverted EX's weight
				if (statData.Invert) {
					// Inversion assumes values in the range 0 to 1; e.g. 0.3 becomes 0.7.
					visualStartValue = 1 - visualStartValue;
					visualEndValue = 1 - visualEndValue;
				}

				//multiply to make the bars more dynamic/readable
				visualStartValue = visualStartValue * statData.Multiplier;
				visualEndValue = visualEndValue * statData.Multiplier;

				//overwrite this so we know where the bars top out at
				maxValue = statData.Max;
			}
		}

		void Awake() {
			CacheReferences();
		}

		void CacheReferences() {
			_previousFill = EB.Util.FindComponentUnder<UISprite>(gameObject, "PreviousFill");
			_upgradedFill = EB.Util.FindComponentUnder<UISprite>(gameObject, "UpgradedFill");
			_background = EB.Util.FindComponentUnder<UISprite>(gameObject, "Background");

			_titleLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "TitleLabel");
			_previousStatLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "PreviousStatLabel");
			_statDeltaLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "StatDeltaLabel");

			_statTextAlign = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "StatTextAlign");
		}
	}
}
