/*
 * Prefills a name box from the Google sign-in email or "Guest", then sends the entered name to
 * LoginManager.SetName. A blank or rejected name shows an error label and keeps the entry view. An
 * accepted name swaps to a yes/no confirm panel: yes closes the window, and no returns to entry.
 * The submitted flag blocks repeat submits until the server callback arrives or the blank check
 * fails.
 */
using System.Text.RegularExpressions;
using EB.Sparx;
using UnityEngine;

public class EnterName_Popup : Window
{
	public const int MaxChars = 12;

	UILabel nameTakenLabel;
	UILabel _nameConfirmText;
	
	GameObject _labels;

	GameObject _btnSubmit;
	GameObject _nameConfirm;

	GameObject _yesButton;
	GameObject _noButton;

	bool submitted;

	AutoKeyboardInput input;

	enum NameType
	{
		None,
		GuestName,
		SocialName,
		CustomName
	}

	/// <summary>
	/// Records where the final name came from; it is sent as an int in the "prefill_name" telemetry
	/// event, so the enum's order sets the reported values.
	/// </summary>
	NameType nameFilled = NameType.GuestName;

	string playerName = "Guest";
	
	protected override void SetupWindow()
	{
		nameTakenLabel = EB.Util.GetObjectExactMatch(gameObject, "NameTakenLabel").GetComponent<UILabel>();
		_nameConfirmText = EB.Util.FindComponent<UILabel>(gameObject, "NameConfirmText");
		_labels = EB.Util.GetObjectExactMatch(gameObject, "Labels");

		_nameConfirm = EB.Util.GetObjectExactMatch(gameObject, "NameConfirm");
		_yesButton = EB.Util.GetObjectExactMatch(_nameConfirm, "YesButton");
		_noButton = EB.Util.GetObjectExactMatch(_nameConfirm, "NoButton");

		input = EB.Util.FindComponent<AutoKeyboardInput>(gameObject);
		input.MaxChars = MaxChars;
		_btnSubmit = EB.Util.GetObjectExactMatch(gameObject, "SubmitButton");
		if (_btnSubmit != null)
		{
			GameObject collider = EB.Util.FindComponent<BoxCollider>(_btnSubmit).gameObject;

			UIEventListener.Get(collider).onClick += (go) =>
			{
				var newName = input.Value;

				OnNameSubmit(newName);
			};
		}

		if (_yesButton != null)
		{
			GameObject yesButton = EB.Util.FindComponent<BoxCollider>(_yesButton).gameObject;
			
			UIEventListener.Get(yesButton).onClick += (go) =>
			{
				CloseWindow();
			};
			
		}

		if (_noButton != null)
		{
			GameObject noButton = EB.Util.FindComponent<BoxCollider>(_noButton).gameObject;
			
			UIEventListener.Get(noButton).onClick += (go) =>
			{
				NameConfirmElements(true);
				input.ToggleEnabled = true;
			};			
		}
		
		
		if (nameTakenLabel != null)
			nameTakenLabel.isRendering = false;
		
		// Start in entry mode: the submit button and labels are shown and the confirm panel is
		// hidden.
		NameConfirmElements(true);
	}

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

			if (Hub.Instance.GooglePlayGamesManager != null && Hub.Instance.GooglePlayGamesManager.IsLoggedIn)
			{
				string email = string.Empty;
				//If we have an auth, ready to go (even if we are doing something with it laster)
				AuthData data = Hub.Instance.LoginManager.AuthData;

				if(data != null)
				{
					if(data.Authenticator.Name == GoogleAuthenticator.AuthName)
					{
						Authenticator a =  Hub.Instance.LoginManager.GetAuthenticator(GoogleAuthenticator.AuthName);
						if (a != null && a.IsLoggedIn)
						{
							email = data.Name;
						}
					}
				}
				else
				{
					email = Hub.Instance.GooglePlayGamesManager.GetEmail();
				}

				if (!string.IsNullOrEmpty(email))
				{
					int c = email.IndexOf('@');
					if (c < 0) 
						c = email.Length;
					c = Mathf.Clamp(c, 0, Mathf.Min(MaxChars, email.Length));
					
					if (c > 2)
					{
						playerName = email.Substring(0, c);
						nameFilled = NameType.SocialName;
					}
				}
			}

			input.DefaultText = playerName;
			input.Value = playerName;
		}
		catch (System.Exception ex)
		{
			// On any exception only the default text is cleared; Value keeps whatever was last
			// set.
			input.DefaultText = string.Empty;
			EB.Debug.LogError("[SetLabelToPlatformName] something is wrong: " + ex.ToString());
		}
	}

	void OnNameSubmit(string newName)
	{
		if(submitted)
		{
			return;
		}
		
		submitted = true;

		// Any edit of the prefilled text counts as a custom name for telemetry.
		if (playerName != newName)
		{
			nameFilled = NameType.CustomName;
		}

		Telemetry.Event("prefill_name", (int)nameFilled, null);
		EscapeTags(ref newName);
		
		// An empty name or the localized placeholder text is refused locally. submitted is reset
		// so the user can try again without a server call.
		if (string.IsNullOrEmpty(newName) ||
			newName == EB.Localizer.GetString("ID_UI_ENTER_NAME_TEXT_BOX"))
		{
			nameTakenLabel.text = "ID_UI_ENTER_NAME_BLANK";
			nameTakenLabel.isRendering = true;
			input.ResetKeyboard(newName);
			submitted = false;
			return;
		}
		
		input.ToggleEnabled = false;

		Hub.Instance.LoginManager.SetName(newName, true, 
		                                  BlockingUiAction.Wrap<string>(this, FastBlockerFlag.ServerTransaction,  (obj) => 
		         {
			submitted = false;
			// An empty callback string means the name was accepted. Any other string is error
			// text, shown upper-cased with the keyboard re-enabled.
			if(string.IsNullOrEmpty(obj))
			{
				if(_nameConfirmText != null)
				{
					_nameConfirmText.text = EB.Localizer.Format("ID_UI_NAMECONFIRM", input.Value);
				}
				NameConfirmElements(false);
				return;
			}

			input.ToggleEnabled = true;
			
			nameTakenLabel.text = obj.ToUpper();
			nameTakenLabel.isRendering = true;
			input.ResetKeyboard(newName);
		}));
	}

	/// <summary>
	/// true shows the entry controls, and false shows only the confirm panel.
	/// </summary>
	void NameConfirmElements(bool b)
	{
		if(_btnSubmit != null)
		{
			_btnSubmit.SetActive(b);
		}
		
		if(_labels != null)
		{
			_labels.SetActive(b);
		}
		
		if(_nameConfirm != null)
		{
			_nameConfirm.SetActive(!b);
		}
	}

	void EscapeTags(ref string name)
	{
		string result = name;

		if (!string.IsNullOrEmpty(result))
		{
			// Greedy match strips only the outermost bracket pair: "[a]b[c]" becomes "a]b[c".
			var rg = new Regex(@"\[(.*)\]");
			name = rg.Replace(name, "$1");
		}
	}
}
