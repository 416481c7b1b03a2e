/*
 * Shows a player's name, tag and title on a chat row and turns a click on the name's collider into
 * a callback. Awake picks the tooltip anchor, falling back to this object's own transform, so
 * owners can position a tooltip relative to the name.
 */
using UnityEngine;

public class ChatPlayerInfo : MonoBehaviour 
{
	private GameObject _dotDivider = null;
	private Transform _tooltipLocation;
	public Transform	TooltipLocation { get { return _tooltipLocation; } }
	
	void Awake()
	{
		_dotDivider = EB.Util.GetObjectExactMatch(gameObject, "dot_divider");

		_tooltipLocation = transform;
		GameObject toolTipAnchor = EB.Util.GetObjectExactMatch(gameObject, "TooltipAnchor");
		if(toolTipAnchor != null)
		{
			_tooltipLocation = toolTipAnchor.transform;
		}
	}
	
	public void SetData(string name, string tag, string userTitle, bool ignoreInput = false, EB.Action onClick = null)
	{
		EB.UIUtils.SetLabelContents(gameObject, "name", name, true);
		
		EB.UIUtils.SetLabelContents(gameObject, "tag", tag, true);
		
		if(_dotDivider != null)
		{
			NGUITools.SetActive(_dotDivider, !string.IsNullOrEmpty(tag));
		}
		
		GameObject nameObj = EB.Util.GetObjectExactMatch(gameObject, "InputHandler");
		if(nameObj != null)
		{
			BoxCollider nameBox = EB.Util.FindComponent<BoxCollider>(nameObj);
			
			if(nameBox != null)
			{
				// The collider is only enabled when a callback exists; with ignoreInput true it
				// stays enabled, but a click neither plays the sound nor calls back.
				nameBox.enabled = onClick != null;
				
				UIEventListener.Get(nameBox.gameObject).onClick = (go) =>
				{
					if(!ignoreInput && onClick != null)
					{
						UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
						onClick();
					}
				};
			}
		}
		
		// set player title if there is one
		GameObject title = EB.Util.GetObjectExactMatch(gameObject, "Title");
		// The title is hidden when userTitle is null or empty, and its layout is refreshed after
		// the text changes.
		if(title != null)
		{
			NGUITools.SetActive(title, !string.IsNullOrEmpty(userTitle));
			EB.UIUtils.SetLabelContents(title, "TitleLable", userTitle, true);
			AlignUIElements align = EB.Util.FindComponent<AlignUIElements>(title);
			if(align != null)
			{
				align.Reposition();
			}
		}
	}

	/// <summary>
	/// Changes only the tag and its divider, leaving the name, title and click wiring as they were.
	/// </summary>
	public void UpdateTag(string tag)
	{
		EB.UIUtils.SetLabelContents(gameObject, "tag", tag, true);
		
		if(_dotDivider != null)
		{
			NGUITools.SetActive(_dotDivider, !string.IsNullOrEmpty(tag));
		}
	}
}
