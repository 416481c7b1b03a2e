/*
 * Asks the player to confirm a cart of visual upgrades before purchase. SetupWindow reads an
 * InitInfo from the window's init data and shows the total for each currency only when that amount
 * is positive. It then calls Reposition on the "AlignTotals" row. Each button returned by
 * GetSortedChildren for "Button" closes the window and passes its index in that sorted list as the
 * close data. The separate close button closes the window without data. WindowReady rewinds the
 * intro transition and signals readiness one frame later.
 */
using System.Collections.Generic;
using UnityEngine;
using EB;

namespace VisualUpgrades
{
	public class VisualUpgradesPurchaseConfirmation_Popup : Window
	{
		/// <summary>
		/// Only the number of entries in vuTokens is shown; the strings themselves are not
		/// displayed.
		/// </summary>
		public class InitInfo
		{
			public int cartItemCount;
			public int softCurrencyCost;
			public int hardCurrencyCost;
			public List<string> vuTokens;
		}

		private EBGWidgetContainer _buttonContainer;
		private TweenAlpha _scrimTween;
		private GameObject _alignButtons;
		private UISprite _softCurrencyIcon;
		private UISprite _hardCurrencyIcon;
		private UISprite _vuTokensIcon;
		private UILabel _labelSoftCurrency;
		private UILabel _labelHardCurrency;
		private UILabel _labelVUTokens;

		protected override void SetupWindow()
		{
			base.SetupWindow();

			InitInfo initInfo = null;

			// Without an InitInfo the totals keep their prefab state, but the buttons below are
			// still wired.
			if(windowInfo != null && windowInfo.initData != null && windowInfo.initData.data != null)
			{
				initInfo = windowInfo.initData.data as InitInfo;
			}

			if(initInfo != null)
			{
				AlignUIElements alignTotals = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "AlignTotals");
				_softCurrencyIcon = EB.Util.FindComponentUnder<UISprite>(alignTotals.gameObject, "SoftCurrencyIcon");
				_hardCurrencyIcon = EB.Util.FindComponentUnder<UISprite>(alignTotals.gameObject, "HardCurrencyIcon");
				_vuTokensIcon = EB.Util.FindComponentUnder<UISprite>(alignTotals.gameObject, "VUTokensIcon");
				_labelSoftCurrency = EB.Util.FindComponentUnder<UILabel>(alignTotals.gameObject, "LabelSoftCurrency");
				_labelHardCurrency = EB.Util.FindComponentUnder<UILabel>(alignTotals.gameObject, "LabelHardCurrency");
				_labelVUTokens = EB.Util.FindComponentUnder<UILabel>(alignTotals.gameObject, "VUTokensLabel");

				EB.UIUtils.SetLabelContents(alignTotals.gameObject, "LabelCartItemCount", initInfo.cartItemCount.ToString(), true);

				// A zero or negative cost hides both the icon and the label; e.g. hard 0 with soft
				// 500 shows only the soft total.
				if(initInfo.hardCurrencyCost > 0)
				{
					_labelHardCurrency.gameObject.SetActive(true);
					_hardCurrencyIcon.gameObject.SetActive(true);
					_labelHardCurrency.text = initInfo.hardCurrencyCost.ToString();
				}
				else
				{
					_hardCurrencyIcon.gameObject.SetActive(false);
					_labelHardCurrency.gameObject.SetActive(false);
				}

				if(initInfo.softCurrencyCost > 0)
				{
					_softCurrencyIcon.gameObject.SetActive(true);
					_labelSoftCurrency.gameObject.SetActive(true);
					_labelSoftCurrency.text = initInfo.softCurrencyCost.ToString();
				}
				else
				{
					_softCurrencyIcon.gameObject.SetActive(false);
					_labelSoftCurrency.gameObject.SetActive(false);
				}

				// A null list is treated like an empty one.
				if(initInfo.vuTokens != null && initInfo.vuTokens.Count > 0)
				{
					_vuTokensIcon.gameObject.SetActive(true);
					_labelVUTokens.gameObject.SetActive(true);
					_labelVUTokens.text = initInfo.vuTokens.Count.ToString();
				}
				else
				{
					_vuTokensIcon.gameObject.SetActive(false);
					_labelVUTokens.gameObject.SetActive(false);
				}

				alignTotals.Reposition();
			}

			_alignButtons = EB.Util.GetObjectExactMatch(gameObject, "AlignButtons");
			List<GameObject> buttons = EB.Util.GetSortedChildren(_alignButtons, "Button");

			for(int i=0; i < buttons.Count; i++)
			{
				SharedComponentButtonInputHandler handler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(buttons[i]);
				handler.SetEnabled(true);
				// The index is copied into a per-iteration local so that each lambda captures its
				// own value. Capturing i directly would make every button report buttons.Count,
				// e.g. 3 instead of 0, 1, 2.
				int closeButtonIndex = i;
				handler.onClick += (GameObject go) => 
				{
					var closeInfo = new WindowManager.WindowInitInfo();
					closeInfo.sourceName = windowInfo.name;
					closeInfo.data = closeButtonIndex;
					CloseWindow(closeInfo);
				};
			}

			GameObject closeButton =  EB.Util.GetObjectExactMatch(this.gameObject, "CloseButton");
			var closeButtonCollider = EB.Util.FindComponent<BoxCollider>(closeButton).gameObject;
			// Closes with no init info, unlike the indexed buttons.
			UIEventListener.Get(closeButtonCollider).onClick += (GameObject go) => 
			{
				CloseWindow();
			};

			AlignUIElements alignButtons = EB.Util.FindComponent<AlignUIElements>(_alignButtons);
			if(alignButtons != null)
			{
				alignButtons.Reposition();
			}
		}

		protected override void WindowReady()
		{
			UITransition t = EB.Util.FindComponent<UITransition>(this.gameObject);
			// With no transition, or no In part, this returns before base.WindowReady is called.
			if(t == null || t.In == null)
			{
				return;
			}

			t.In.JumpToStart();
			// After the intro is rewound, readiness is deferred to the next frame, and
			// SafeAction.Wrap ties the callback to this window.
			Coroutines.NextFrame(SafeAction.Wrap(this, ()=> {base.WindowReady();}));
		}
	}
}
