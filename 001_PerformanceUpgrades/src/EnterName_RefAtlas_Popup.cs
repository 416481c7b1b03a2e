/*
 * Lets the player choose a display name. When the intro begins, the input is prefilled with
 * "Guest", or with a prefix of the Google account name or email when the player is signed in
 * through Google Play Games. The submit button and SubmitCurrentName both end in OnNameSubmit. It
 * strips square brackets, rejects blank input locally and otherwise sends the name to the login
 * manager. The shared submitted flag blocks repeat submits until the blank check or the server
 * reply clears it.
 */
using UnityEngine;
using EB.Sparx;

using System.Text.RegularExpressions;

public class EnterName_RefAtlas_Popup : Window
{
	/// <summary>
	/// Caps both the keyboard input length and the length of the prefilled platform name.
	/// </summary>
	public const int MaxChars = 12;

	private BoxCollider _closeButton;
	private UILabel nameTakenLabel;
	/// <summary>
	/// Set while a submit is in flight; cleared when the blank check fails or when the server
	/// replies.
	/// </summary>
	bool submitted = false;

	AutoKeyboardInput input;

	private NameType nameFilled = NameType.GuestName;

	private enum NameType
	{
		None,
		GuestName,
		SocialName,
		CustomName
	}

	private string playerName = "Guest";

	protected override void SetupWindow()
	{
		nameTakenLabel = EB.Util.GetObjectExactMatch(this.gameObject, "NameTakenLabel").GetComponent<UILabel>();
		_closeButton = EB.Util.FindComponent<BoxCollider>(gameObject, "InputHandler");
		UIEventListener.Get(_closeButton.gameObject).onClick += (EB.Action<GameObject>)delegate {
			UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
			CloseWindow();
		};

		input = EB.Util.FindComponent<AutoKeyboardInput>(gameObject);
		input.MaxChars = MaxChars;
		
		GameObject submitButton = EB.Util.GetObjectExactMatch(this.gameObject, "SubmitButton");
		if (submitButton != null)
		{
			GameObject button = EB.Util.FindComponent<BoxCollider>(submitButton).gameObject;
			UIEventListener.Get(button).onClick += (EB.Action<GameObject>) delegate (GameObject go)
			{
				string submitString = input.Value;
				OnNameSubmit(submitString);
			};
		}
	}

	/**
	 * Allow name entering via hot key press. 
	 **/
	public void SubmitCurrentName()
	{
		OnNameSubmit(input.Value);
	}

	protected override void OnIntroTransitionBegin()
	{
		SetLabelToPlatformName();

		base.OnIntroTransitionBegin();
	}

	void SetLabelToPlatformName()
	{
		nameFilled = NameType.GuestName;

		try
		{
			playerName = "Guest";

			if (Hub.Instance.GooglePlayGamesManager != null 
				&& Hub.Instance.GooglePlayGamesManager.IsLoggedIn)
			{
				string name = string.Empty;
				string authName = string.Empty;
				AuthData authData = Hub.Instance.LoginManager.AuthData;
				if (authData != null)
				{
					authName = authData.Authenticator.Name;
					if (authName == GoogleAuthenticator.AuthName)
					{
						Authenticator authenticator = Hub.Instance.LoginManager.GetAuthenticator(GoogleAuthenticator.AuthName);
						if (authenticator != null && authenticator.IsLoggedIn)
						{
							name = authData.Name;
						}
					}
				}
				else
				{
					name = Hub.Instance.GooglePlayGamesManager.GetEmail();
				}

				if (!string.IsNullOrEmpty(name))
				{
					int atSignIndex = name.IndexOf('@');
					if (atSignIndex < 0)
					{
						atSignIndex = name.Length;
					}

					atSignIndex = Mathf.Clamp(atSignIndex, 0, Mathf.Min(MaxChars, name.Length));

					if (atSignIndex > 2)
					{
						playerName = name.Substring(0, atSignIndex); // Name is the email up to the @ sign.
						nameFilled = NameType.SocialName;
					}
				}
			}

			input.DefaultText = playerName;

		}
		catch (System.Exception e)
		{
			input.DefaultText = string.Empty;
			EB.Debug.LogError("[SetLabelToPlatformName] something is wrong: " + e.ToString());
		}

	}

	void OnNameSubmit(string newName)
	{
		// Prevent double submits w/ hot keys
		if (submitted)
		{
			return;
		}

		submitted = true;

		if (playerName != newName)
		{
			nameFilled = NameType.CustomName;
		}

		// String cannot be empty

		EscapeTags(ref newName);
		// The localized placeholder text counts as blank, so submitting it unchanged shows the
		// blank-name message.
		if (string.IsNullOrEmpty(newName) || newName == EB.Localizer.GetString("ID_UI_ENTER_NAME_TEXT_BOX"))
		{
			nameTakenLabel.text = "ID_UI_ENTER_NAME_BLANK";
			nameTakenLabel.isRendering = true;
			input.ResetKeyboard(newName, true);
			submitted = false;
		}
		else
		{
			input.ToggleEnabled = false;
			// The input stays disabled during the server call. A non-empty reply string is shown
			// in upper case as an error, and an empty one closes the window.
			Hub.Instance.LoginManager.SetName(newName, true, BlockingUiAction.Wrap<string>(this, FastBlockerFlag.ServerTransaction, obj => {
				submitted = false;
				if (!string.IsNullOrEmpty(obj))
				{
					input.ToggleEnabled = true;
					nameTakenLabel.text = obj.ToUpper();
					nameTakenLabel.isRendering = true;
					input.ResetKeyboard(newName, true);
				}
				else
				{
					CloseWindow();
				}
			}));
		}
	}

	void EscapeTags(ref string name)
	{
		string origin = name;
		if (!string.IsNullOrEmpty(origin))
		{
			// The match is greedy, from the first '[' to the last ']'. So "[ab]" becomes "ab", and
			// "a[b]c[d]" becomes "ab]c[d".
			Regex r = new Regex("\\[(.*)\\]");
			name = r.Replace(name, "$1");
		}
	}
}
