/*
 * A gacha reveal window in which the player drags to pick a container before the prize car is
 * shown. On setup it checks the init data, asks the garage to respawn the won car, and skins the
 * box textures and big card. Any missing data triggers an emergency exit back to the gacha screen.
 * Two flags gate the reveal: the car-respawn broadcast sets one, and the selection's
 * preload-then-center animation sets the other. Update opens the reveal screen once both hold, and
 * this window closes when the reveal reports ready.
 */
using EB.Sparx;
using System;
using UnityEngine;

namespace Gacha
{
public class GachaRevealDrag_Screen : Window
{
	/// <summary>
	/// Passed in through windowInfo.initData. box drives the textures and card, result supplies the
	/// car id, and all three fields are forwarded to the reveal screen.
	/// </summary>
	public class InitInfo
	{
		public GachaBox box;

		public GachaPickResult result;

		public bool gotNewSticker;
	}

	public DragSelection dragSelection;

	private GachaRevealDrag_Screen.InitInfo _initInfo;

	private UIPanel _scrimPanel;

	private UITransition _scrimTransition;

	private GameObject _selectedContainer;

	/// <summary>
	/// Set by the GarageRespawnCarComplete broadcast.
	/// </summary>
	private bool _carReady;

	/// <summary>
	/// Set when the chosen container finishes its Center transition, after the reveal screen has
	/// preloaded.
	/// </summary>
	private bool _nextScreenReady;

	/// <summary>
	/// Keeps BeginReveal to a single call even though Update keeps polling.
	/// </summary>
	private bool _revealing;

	/// <summary>
	/// Set by EmergencyExit so SetupWindow skips the setup that would dereference missing init
	/// data.
	/// </summary>
	private bool _exited;

	private UIPanel _bigCard;

	/// <summary>
	/// Net count of hovered drag targets. IN events raise it and OUT events lower it.
	/// </summary>
	private int _overCount;

	private void Awake()
	{
		GameObject @object = EB.Util.GetObjectExactMatch(base.gameObject, "ScrimContainer");
		this._scrimPanel = EB.Util.FindComponent<UIPanel>(@object);
		this._scrimTransition = EB.Util.FindComponent<UITransition>(@object);
		this._carReady = false;
		this._nextScreenReady = false;
		this._revealing = false;
		this._bigCard = EB.Util.FindComponent<UIPanel>(base.gameObject, "BigCard");
	}

	private void Update()
	{
		// Either flag may be set last, so polling here catches both orders.
		if (this._carReady && this._nextScreenReady && !this._revealing)
		{
			this._revealing = true;
			this.BeginReveal();
		}
	}

	protected override void SetupWindow()
	{
		this._initInfo = base.windowInfo.initData.data as GachaRevealDrag_Screen.InitInfo;
		base.SetupWindow();
		this.dragSelection.DropCallback += EB.SafeAction.Wrap<int>(this, new EB.Action<int>(this.OnSelection));
		this.dragSelection.OverCallback += EB.SafeAction.Wrap<int, bool>(this, new EB.Action<int, bool>(this.OnRollOver));
		// Runs before the texture and card setup, which read _initInfo.box without null checks, so
		// an exit here skips those calls.
		this.LoadPrizeCar();
		if (!this._exited)
		{
			this.SetupBoxTextures();
			this.SetupCards();
		}
		FullScreenBlocker.Hide(0.1f, null);
	}

	private void EmergencyExit()
	{
		// Fires the garage-start and finished game events before handing control back to
		// Gacha_Screen.
		EB.Sequence.Component.Activate(base.gameObject, "OnFeGarageStart", new Type[]
		{
			typeof(SequenceEvent_GameEvent)
		});
		EB.Sequence.Component.Activate(base.gameObject, "GachaRevealState_Finished", new Type[]
		{
			typeof(SequenceEvent_GameEvent)
		});
		this._exited = true;
		// Only the sticker flag is forwarded, and it is null-guarded because this path can run
		// when _initInfo itself is null.
		GachaReveal_Screen.InitInfo initData = new GachaReveal_Screen.InitInfo
		{
			gotNewSticker = this._initInfo != null && this._initInfo.gotNewSticker
		};
		WindowManager.WindowInitInfo initData2 = new WindowManager.WindowInitInfo
		{
			data = initData,
			sourceName = "GachaRevealDrag_Screen"
		};
		WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen", initData2, null, false);
		base.CloseWindow();
	}

	private void LoadPrizeCar()
	{
		EB.Debug.LogWarning("LoadPrizeCar", new object[0]);
		// Checks run in order so each one can safely dereference what the previous one verified.
		// The first failure exits.
		if (this._initInfo == null)
		{
			EB.Debug.LogError("init info is null", new object[0]);
			this.EmergencyExit();
			return;
		}
		if (this._initInfo.result == null)
		{
			EB.Debug.LogError("init info result is null", new object[0]);
			this.EmergencyExit();
			return;
		}
		if (this._initInfo.result.Items == null)
		{
			EB.Debug.LogError("items list is null", new object[0]);
			this.EmergencyExit();
			return;
		}
		if (this._initInfo.result.Items.Count < 1)
		{
			EB.Debug.LogError("No cars in the gacha result!!! Did you win one?", new object[0]);
			this.EmergencyExit();
			return;
		}
		// A null or empty id also exits. A valid id sends GarageRespawnCar, and its completion
		// returns as a broadcast to HandleBroadcastEvent.
		string carIdFromResult = Gacha.Util.GetCarIdFromResult(this._initInfo.result);
		if (!string.IsNullOrEmpty(carIdFromResult))
		{
			SequenceEvent_GenericGameEvent.GenericGameEventTarget value = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("GarageRespawnCar", carIdFromResult);
			EB.Sequence.Runtime.Event.Activate(base.gameObject, value, typeof(SequenceEvent_GenericGameEvent));
		}
		else
		{
			EB.Debug.LogError("Invalid carId! " + ((carIdFromResult != null) ? carIdFromResult : string.Empty), new object[0]);
			this.EmergencyExit();
		}
	}

	private void SetupBoxTextures()
	{
		GameObject[] objectsExactMatch = EB.Util.GetObjectsExactMatch(base.gameObject, "BoxTexture");
		string gachaContainerTexturePath = Gacha.Util.GetGachaContainerTexturePath(this._initInfo.box, string.Empty);
		for (int i = 0; i < objectsExactMatch.Length; i++)
		{
			GameObject target = objectsExactMatch[i];
			EB.UIUtils.SetTextureRef(target, gachaContainerTexturePath);
		}
		int key = 0;
		// BackgroundImage doubles as a numeric colour key. For example, "3" tints every CardSmall
		// with colour 3 and hides it with alpha 0. A non-numeric value leaves the small cards
		// untouched.
		if (int.TryParse(this._initInfo.box.BackgroundImage, out key))
		{
			GameObject[] objectsExactMatch2 = EB.Util.GetObjectsExactMatch(base.gameObject, "CardSmall");
			for (int j = 0; j < objectsExactMatch2.Length; j++)
			{
				GameObject gameObject = objectsExactMatch2[j];
				UIWidget uIWidget = EB.Util.FindComponent<UIWidget>(gameObject);
				uIWidget.color = UITuning.Instance.GetGachaSmallCardColor(key);
				uIWidget.alpha = 0f;
			}
		}
	}

	private void SetupCards()
	{
		int num = 0;
		int.TryParse(this._initInfo.box.BackgroundImage, out num);
		GachaScrollItem gachaScrollItem = EB.Util.FindComponent<GachaScrollItem>(base.gameObject, "BigCard");
		if (gachaScrollItem != null)
		{
			GachaScrollItem.ItemData data = new GachaScrollItem.ItemData(this._initInfo.box, false, false, false);
			if (data != null)
			{
				gachaScrollItem.SetData(data);
				gachaScrollItem.HideTokenCount();
			}
		}
	}

	private void OnSelection(int index)
	{
		// Out-of-range indices from the drag selection are ignored.
		if (index >= 0 && index < this.dragSelection.dragTargetData.Count)
		{
			this._selectedContainer = this.dragSelection.dragTargetData[index].container;
			if (this._scrimPanel != null)
			{
				// Example: a scrim depth of 10 becomes 15 and the selected panel gets 16. This
				// draws the chosen container above the darkened scrim while the others stay
				// beneath it.
				this._scrimPanel.depth += 5;
				UIPanel uIPanel = EB.Util.FindComponent<UIPanel>(this._selectedContainer);
				if (uIPanel != null)
				{
					uIPanel.depth = this._scrimPanel.depth + 1;
				}
			}
			this._scrimTransition.PlayTransitionByName("Darken", null, false);
			// The container only moves to center after the reveal screen has loaded, so
			// _nextScreenReady implies the next window can open at once.
			WindowManager.Instance.PreloadWindow(FastWindowLayer.Screen, "GachaReveal_Screen", EB.SafeAction.Wrap(this, delegate
			{
				UITransition uITransition = EB.Util.FindComponent<UITransition>(this._selectedContainer);
				UIAudioManager.Instance.PlayAudio("ff7_ui_gacha_container_move", AudioEmitter.PlayMode.PlayOnePerGroup);
				uITransition.PlayTransitionByName("Center", EB.SafeAction.Wrap(this, delegate
				{
					this._nextScreenReady = true;
				}), false);
			}));
		}
	}

	private void BeginReveal()
	{
		// Forwards the init data unchanged to the reveal screen.
		GachaReveal_Screen.InitInfo initData = new GachaReveal_Screen.InitInfo
		{
			box = this._initInfo.box,
			result = this._initInfo.result,
			gotNewSticker = this._initInfo.gotNewSticker
		};
		WindowManager.WindowInitInfo initData2 = new WindowManager.WindowInitInfo
		{
			data = initData,
			sourceName = "GachaRevealDrag_Screen"
		};
		WindowManager.WindowInfo windowInfo = WindowManager.Instance.Open(FastWindowLayer.Screen, "GachaReveal_Screen", initData2, null, false);
	}

	public override void HandleBroadcastEvent(string eventName, object parameter)
	{
		base.HandleBroadcastEvent(eventName, parameter);
		if (eventName == "GarageRespawnCarComplete")
		{
			// The lensflare is switched off as soon as the car has respawned.
			this._carReady = true;
			Gacha.Util.ToggleCarLensflare(false);
		}
		else if (eventName == "GachaRevealReady")
		{
			// The reveal screen signals that it is ready, and this window then closes itself.
			this.OnRevealReady();
		}
	}

	private void OnRevealReady()
	{
		base.CloseWindow();
	}

	private void OnRollOver(int index, bool over)
	{
		if (index >= 0 && index < this.dragSelection.dragTargetData.Count)
		{
			GameObject gameObject = this.dragSelection.dragTargetData[index].container;
			UITransition uITransition = EB.Util.FindComponent<UITransition>(gameObject);
			uITransition.PlayTransitionByName((!over) ? "OUT" : "IN", null, false);
			// Example: hovering A gives 1, hovering B gives 2, and leaving A gives 1. The big card
			// stays disabled until the count falls back to 0.
			this._overCount = ((!over) ? (this._overCount - 1) : (this._overCount + 1));
			this._bigCard.enabled = (this._overCount <= 0);
			if (over)
			{
				UIAudioManager.Instance.PlayAudio("ff7_ui_gacha_hover", AudioEmitter.PlayMode.PlayOnePerGroup);
			}
		}
	}
}
}
