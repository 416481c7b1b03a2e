/*
 * Shows an upgrade-point budget as a label and a fill bar sized against a background sprite, and
 * previews a positive pending change with a delta bar and a signed label. SetUpgradePoints looks
 * up its child widgets on first use, then resizes and toggles them, plays a valid or invalid
 * transition, and realigns the text last.
 */
using UnityEngine;
using EB;

namespace PerformanceUpgrades {
	public class UpgradePointsDisplay : MonoBehaviour {
		bool _referencesCached = false;

		UISprite _deltaSprite;

		UISprite _fillSprite;
		UISprite _backgroundSprite;

		UILabel _deltaLabel, _pointsLabel;
		UITransition _uiTransition;

		AlignUIElements _textAlign;

		private void CacheReferences() {
			if (_referencesCached == true) {
				return;
			}

			_pointsLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "PointsLabel");
			_deltaLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "DeltaLabel");
			_backgroundSprite = EB.Util.FindComponentUnder<UISprite>(gameObject, "Background");
			_fillSprite = EB.Util.FindComponentUnder<UISprite>(gameObject, "Fill");
			_deltaSprite = EB.Util.FindComponentUnder<UISprite>(gameObject, "Delta");
			_uiTransition = EB.Util.FindComponent<UITransition>(gameObject);
			_textAlign = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "AlignText");

			_referencesCached = true;

		}

		public void SetUpgradePoints(int current, int max, int delta) {
			// A max below one is rejected before anything divides by it, and the widgets are left
			// unchanged.
			if (max < 1) {
				EB.Debug.LogError("{0} > UpdateUpgradePoints > max too low: {1}", GetType().Name, max);
				return;
			}

			CacheReferences();
			string pointText = FastUtils.ToCharacter(FastUtils.FastSpecialCharacters.UPGRADE) + Localizer.Format("ID_UI_COMMON_PROGRESS", new object[] { current, max } );
			_pointsLabel.text = pointText;

			// Multiplication comes before integer division, so a 200-wide background with 3 of 10
			// points gives 600 / 10 = 60 rather than 0.
			_fillSprite.width = _backgroundSprite.width * current / max;


			if (delta > 0) {
				_deltaLabel.gameObject.SetActive(true);
				_deltaLabel.text = delta.ToString("+#;-#");
				// The delta bar starts from the end of the fill: with 2 more points it is 60 + 200
				// * 2 / 10 = 100, which is still within 200.
				int deltaWidth = _fillSprite.width + _backgroundSprite.width * delta / max;

				//if it's gonna be longer than the background sprite, alert the user about being over budget
				if (deltaWidth > _backgroundSprite.width) {
					_deltaSprite.gameObject.SetActive(false);
					_uiTransition.PlayTransitionByName("UPGRADE_INVALID", null, false);
				}
				else {
					_deltaSprite.gameObject.SetActive(true);
					_deltaSprite.width = deltaWidth;
					_uiTransition.PlayTransitionByName("UPGRADE_VALID", null, false);
				}
			}
			else {
				// A zero or negative delta hides both delta widgets, so only the current fill is
				// shown.
				_deltaSprite.gameObject.SetActive(false);
				_deltaLabel.gameObject.SetActive(false);
				_deltaLabel.text = string.Empty;
			}

			//realign texts
			_textAlign.Reposition();
		}
	}
}
