/*
 * Drives one dialog speaker's box: portrait and shadow, name, text and an optional map image and
 * name, all found by child name in Awake. InitDialog must run first, since it stores the texture
 * lookup and finds the alignment components that ShowNext uses. When the speaker is already
 * ACTIVE, ShowNext fades the old text out and back in and moves the background by the change in
 * text height. Otherwise it sets the text at once, measures the start size the first time, and
 * plays ShowDialog. State becomes ACTIVE or BACKGROUND when the matching transition finishes, and
 * HideDialog removes this component after its transition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogCharacter : MonoBehaviour
{
	public enum DialogState
	{
		HIDDEN,
		ACTIVE,
		BACKGROUND,
	}
	
	//these are managed in the editor
	public float ResizeYOffset;
	
	private Dialog_Popup.DialogItem _dialogItem;
	private Dictionary<string, Texture2D> _requiredTextures;
	/// <summary>
	/// Only InitDialog sets HIDDEN. It becomes ACTIVE when ShowDialog completes and BACKGROUND when
	/// SendToBG completes.
	/// </summary>
	private DialogState _currentState;
	public DialogState State { get { return _currentState; } }
	
	//private references
	private UIPanel _transitionPanel;
	private UITransition _transitions;
	private UITransition.Transition _moveBG;
	private AlignUIElements _alignWidgets;
	private EBGWidgetContainer _alignWidgetContainer;
	private bool _tweenInDialog;
	/// <summary>
	/// Last measured height of the aligned text block. A value of 0 means it hasn't been measured
	/// yet, which makes ShowNext run the one-time start-size setup.
	/// </summary>
	private float _alignObjectsHeight;
	private GameObject _alignGroup;
	private GameObject _resizeGroup;
	
	//team values
	public Dialog_Popup.DialogItem.DialogSide Side { get { return _dialogItem.Side; } }
	
	//character info
	private UISprite BGRect;
	private UITexture BGSplatter;
	private UITexture CharacterTexture;
	private UITexture CharacterShadow;
	private UITexture MapTexture;
	private UILabel CharacterName;
	private UILabel DialogLabel;
	private UILabel MapName;	
	
	void Awake()
	{
		CacheReferences();
	}

	/// <summary>
	/// Call this before ShowNext, because ShowNext uses the alignment components found here and the
	/// reqTextures entries keyed by texture name.
	/// </summary>
	public void InitDialog(Dialog_Popup.DialogItem dialog, Dictionary<string, Texture2D> reqTextures)
	{
		_currentState = DialogState.HIDDEN;
		_dialogItem = dialog;
		_requiredTextures = reqTextures;
		
		if (_alignGroup != null)
		{
			_alignWidgets = EB.Util.FindComponent<AlignUIElements>(_alignGroup);
			_alignWidgetContainer = EB.Util.FindComponent<EBGWidgetContainer>(_alignGroup);
		}		
	}
	
	public void ShowNext(Dialog_Popup.DialogItem dialog)
	{
		_dialogItem = dialog;
		ShowCharacterTexture();
		ShowCurrentCharMap();
		_dialogItem.ParseDialogVars();
		
		// A speaker already on screen keeps its box and only swaps text through the coroutine. Any
		// other state sets the text at once.
		if (_currentState == DialogState.ACTIVE)
		{
			_tweenInDialog = true;
			StartCoroutine(ShowTweenInDialog());
		}
		else
		{
			CharacterName.text = _dialogItem.CharacterName.ToUpper();
			DialogLabel.text = _dialogItem.DialogText;
			
			_alignWidgets.Reposition();
			if (_alignObjectsHeight == 0)
			{
				//do this once to set up the start size
				_alignWidgetContainer.ForceFullUpdate();
				_alignObjectsHeight = _alignWidgetContainer.height;
				// Deferred to the next frame so that SetInitBGHeight measures the widget bounds
				// after this frame's layout changes.
				EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, SetInitBGHeight));
			}
			
			_transitions.GetTransition("ShowDialog").Play(EB.SafeAction.Wrap(this, delegate
			{
				// The state turns ACTIVE only when the transition completes, so a ShowNext call
				// during ShowDialog takes this non-tween path again.
				_currentState = DialogState.ACTIVE;
			}));
		}
	}
	
	/// <summary>
	/// Fades the text out, swaps it, waits two frames for the labels and layout to settle, and then
	/// measures the new height.
	/// </summary>
	IEnumerator ShowTweenInDialog()
	{
		//grab original dialog height
		_alignObjectsHeight = _alignWidgetContainer.height;
		
		//move out text
		_transitions.GetTransition("TextAlphaOut").Play(null);
		float transDuration = _transitions.GetTransition("TextAlphaOut").GetTrackWithName("FadeOut").Duration;
		// The wait uses only the FadeOut track's duration from TextAlphaOut.
		yield return new WaitForSeconds(transDuration);
		
		//set new text
		CharacterName.text = _dialogItem.CharacterName.ToUpper();
		DialogLabel.text = _dialogItem.DialogText;
		
		yield return 0;
		
		_alignWidgets.Reposition();
		_alignWidgetContainer.ForceFullUpdate();
		_alignWidgetContainer.CalculateSize();
		
		yield return 0;
		
		float newHeight = _alignWidgetContainer.height;
		
		//move the BG
		_moveBG.GetTrackWithName("Resize").StartVector3 = _resizeGroup.transform.localPosition;
		// The offset is the height change. For example, an old height of 40 and a new height of 70
		// move DialogBarGroup up 30 local units, and 70 to 40 moves it down 30.
		_moveBG.GetTrackWithName("Resize").EndVector3 = _resizeGroup.transform.localPosition + new Vector3(0, (newHeight - _alignObjectsHeight), 0);
		
		_moveBG.Play(EB.SafeAction.Wrap(this, delegate
		{
			//bring text back in
			_transitions.GetTransition("TextAlphaIn").Play(null);
			
			// Stored so that the next tween measures its difference from this height.
			_alignObjectsHeight = _alignWidgetContainer.height;
		}));
	}
	
	public void HideDialog()
	{
		_transitions.GetTransition("Hide").Play(EB.SafeAction.Wrap(this, delegate
		{
			// Destroys only this component, not its GameObject.
			Destroy(this);
		}));
	}
	
	public void SendToBG()
	{
		// Each call lowers the panel depth by one more step.
		_transitionPanel.depth -= 1;
		
		_transitions.GetTransition("SendToBG").Play(delegate
		{
			_currentState = DialogState.BACKGROUND;
		});
	}
			
	/// <summary>
	/// Children are found by exact name. The UI fields stay null when a child is missing, but
	/// ShowNext and the helpers use them without checks, so the prefab needs each named child.
	/// </summary>
	void CacheReferences()
	{
		_transitionPanel = EB.Util.GetObjectExactMatch(gameObject, "TransitionObj").GetComponent<UIPanel>();
		_transitions = EB.Util.FindComponent<UITransition>(gameObject);
		// This ResizeBG transition is cached, and each tween rewrites its Resize track start and
		// end points.
		_moveBG = _transitions.GetTransition("ResizeBG");
		_resizeGroup = EB.Util.GetObjectExactMatch(gameObject, "DialogBarGroup");
		_alignGroup = EB.Util.GetObjectExactMatch(gameObject, "AlignGroup");
		
		
		GameObject charTextGo = EB.Util.GetObjectExactMatch(gameObject, "CharacterImage");
		if (charTextGo != null)
			CharacterTexture = charTextGo.GetComponent<UITexture>();
		
		GameObject charShadowGo = EB.Util.GetObjectExactMatch(gameObject, "CharacterShadow");
		if (charShadowGo != null)
			CharacterShadow = charShadowGo.GetComponent<UITexture>();
		
		GameObject chNameGo = EB.Util.GetObjectExactMatch(gameObject, "CharacterName");
		if (chNameGo != null)
			CharacterName = chNameGo.GetComponent<UILabel>();
		
		GameObject mapGo = EB.Util.GetObjectExactMatch(gameObject, "Map");
		if (mapGo != null)		
			MapTexture = mapGo.GetComponent<UITexture>();
		
		GameObject mapNameGo = EB.Util.GetObjectExactMatch(gameObject, "MapName");
		if (mapNameGo != null)			
			MapName = mapNameGo.GetComponent<UILabel>();
		
		GameObject dialTextGo = EB.Util.GetObjectExactMatch(gameObject, "DialogLabel");
		if (dialTextGo != null)			
			DialogLabel = dialTextGo.GetComponent<UILabel>();
		
		GameObject barGo = EB.Util.GetObjectExactMatch(gameObject, "Bar");
		if (barGo != null)			
			BGRect = barGo.GetComponent<UISprite>();
		
		GameObject splatGo = EB.Util.GetObjectExactMatch(gameObject, "Splatter");
		if (splatGo != null)
			BGSplatter= splatGo.GetComponent<UITexture>();
	}
	
	/*chances are we will have a different narator with multi-line dialog and another 
	 * who only accepts single line - in order to accomodate this we need to set an initial size 
	 * in the first frame, to make sure that there is room enough to house all of the anchored items
	 */
	void SetInitBGHeight()
	{
		// Moves DialogBarGroup down by how far its top sits above the aligned text's top plus
		// ResizeYOffset. It then moves it back up by how far BarShadow's top extends above
		// DialogBar's top. For example, with a gap of 20 and a shadow overhang of 4, the world y
		// changes by -16.
		Bounds pt1Rect = NGUIMath.CalculateRelativeWidgetBounds(_alignGroup.transform);
		Bounds pt2Rect = NGUIMath.CalculateRelativeWidgetBounds(_resizeGroup.transform);

		Vector3 pt1Pos = _alignGroup.transform.TransformPoint(new Vector3(0, pt1Rect.center.y + pt1Rect.extents.y + ResizeYOffset, 0));
		Vector3 pt2Pos = _resizeGroup.transform.TransformPoint(new Vector3(0, pt2Rect.center.y + pt2Rect.extents.y, 0));
		
		Vector3 diffPt = pt2Pos - pt1Pos;
		
		Bounds pt1AbsRect = NGUIMath.CalculateAbsoluteWidgetBounds(EB.Util.GetObjectExactMatch(_resizeGroup, "DialogBar").transform);
		Bounds pt2AbsRect = NGUIMath.CalculateAbsoluteWidgetBounds(EB.Util.GetObjectExactMatch(_resizeGroup, "BarShadow").transform);
		
		float barXtraHeight = (pt2AbsRect.center.y + pt2AbsRect.extents.y) - (pt1AbsRect.center.y + pt1AbsRect.extents.y);

		Vector3 resizeGroupPos = _resizeGroup.transform.position;
		_resizeGroup.transform.position = new Vector3(resizeGroupPos.x, resizeGroupPos.y - diffPt.y + barXtraHeight, resizeGroupPos.z);
	}
	
	void ShowCharacterTexture()
	{
		// The portrait is swapped only when the current texture's name differs from the requested
		// key. A key missing from the dictionary throws.
		if (CharacterTexture.mainTexture == null || CharacterTexture.mainTexture.name != _dialogItem.CharacterTexture)
		{
			CharacterTexture.mainTexture = _requiredTextures[_dialogItem.CharacterTexture];
			// The shadow reuses the portrait texture.
			CharacterShadow.mainTexture = _requiredTextures[_dialogItem.CharacterTexture];
		}	
	}
	
	void ShowCurrentCharMap()
	{
		// The map is hidden when the name or texture is empty, or when the name is "NONE".
		bool showMap = !string.IsNullOrEmpty(_dialogItem.MapName) && !string.IsNullOrEmpty(_dialogItem.MapTexture) && _dialogItem.MapName != "NONE";
		NGUITools.SetActive(MapTexture.gameObject, showMap);
		NGUITools.SetActive(MapName.gameObject, showMap);
		
		if (showMap)
		{
			MapTexture.mainTexture = _requiredTextures[_dialogItem.MapTexture];
			MapName.text = _dialogItem.MapName;
		}
	}
}
