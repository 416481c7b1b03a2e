/*
 * Searches players by name. Submitting the search field or clicking the search button runs Search,
 * which checks the minimum length and then asks the user profile manager for at most a tuned
 * number of matches. A successful result is stored and rebuilt into rows of a dynamic scroll view.
 * Tapping a row opens the player action tooltip for that profile. The button is wired only once
 * the UI dependencies are ready, and Initialize just records the parent and hides the empty label.
 */
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

namespace Chat
{
	public class Chat_Search : MonoBehaviour
	{
		DynamicScrollView			_dynamicScrollView;
		Chat_Popup					_parent;
		/// <summary>
		/// Null until the first successful search, and then GetSearchData yields no rows. Results
		/// are kept across calls to Initialize.
		/// </summary>
		List<UserProfile>			_searchResults;
		AutoKeyboardInput			_searchField;
		SharedComponentButtonInputHandler _searchBtn;
		GameObject					_emptyLabel;
		List<UIDependency>			_dependencies;
		
		////////////////////////////////////////////////
		// MonoBehaviour methods
		////////////////////////////////////////////////

		void Awake()
		{
			GameObject dynamicScrollView = EB.Util.GetObjectExactMatch(gameObject, "DynamicScrollView");
			_dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(dynamicScrollView);
			// _searchResults is still null in Awake, so the list starts empty.
			_dynamicScrollView.itemData = GetSearchData();
			_dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleItemDataAssignment);
			GameObject field = EB.Util.GetObjectExactMatch(gameObject, "SearchField");
			_searchField = EB.Util.FindComponent<AutoKeyboardInput>(field);
			if (_searchField != null)
			{
				// Both submitting the field and clicking the button route to Search.
				_searchField.OnSubmit += (string input) => {
					Search();
				};
			}

			_dependencies = EB.UIUtils.GetUIDependencies(this);
			// The button lookup waits until the dependencies are reported ready.
			EB.UIUtils.WaitForUIDependencies(EB.SafeAction.Wrap(this, OnUIDependenciesReady), _dependencies);

			_emptyLabel = EB.Util.GetObjectExactMatch(gameObject, "SearchLabel");
		}

		private void OnUIDependenciesReady()
		{
			GameObject go = EB.Util.GetObjectExactMatch(gameObject, "Search_Button");
			_searchBtn = EB.Util.FindComponent<SharedComponentButtonInputHandler>(go);
			
			GameObject buttonColl = EB.Util.FindComponent<BoxCollider>(go).gameObject;
			UIEventListener.Get(buttonColl).onClick += (GameObject g) => { 
				Search();
			};

			UIWidget[] widgets = EB.Util.FindAllComponents<UIWidget>(go);
			foreach (UIWidget w in widgets)
			{
				// Raises each widget under the button by 10 depth units; for example, depth 3
				// becomes 13.
				w.depth += 10;
			}
		}

		void Search()
		{
			if (_searchField != null)
			{
				int minSearchLen = UserProfileManager.name_min_search_len;
				// Example: with a minimum of 3, "ab" shows the error formatted with 3, while "abc"
				// sends the request.
				if (_searchField.Value.Length >= minSearchLen)
				{
					Hub.Instance.UserProfileManager.FindProfiles(_searchField.Value, UITuning.Instance.PlayerSearchResultsMax, OnSearchResults);
				}
				else
				{
					WindowManager.Instance.ShowError(EB.Localizer.Format("ID_ERROR_NAME_SEARCH_MIN_LEN", minSearchLen), null);
				}
			}
			else
			{
				Debug.LogError("Cannot find search field");
			}
		}
		
		void OnSearchResults(string err, List<UserProfile> profiles)
		{
			// On an error, the localized message is shown and the previous results and rows stay
			// as they were.
			if(string.IsNullOrEmpty(err))
			{
				_searchResults = profiles;
				Refresh();
			}
			else
			{
				WindowManager.Instance.ShowError(FastUtils.LocalizeServerError(err), null);
			}
		}
		
		////////////////////////////////////////////////
		// Public methods
		////////////////////////////////////////////////
		
		public void Initialize(Chat_Popup parent)
		{
			_parent = parent;
			if (_emptyLabel != null)
			{
				// Hidden when the tab opens; Refresh shows it again only when a search returns
				// zero profiles.
				NGUITools.SetActive(_emptyLabel, false);
			}
		}
		
		List<SearchItem.ItemData> GetSearchData()
		{
			List<SearchItem.ItemData> itemData = new List<SearchItem.ItemData>();
			if (_searchResults != null)
			{
				foreach (UserProfile profile in _searchResults)
				{
					SearchItem.ItemData item = new SearchItem.ItemData();
					item.Profile = profile;
					itemData.Add(item);
				}
			}
			return itemData;
		}
		
		void HandleItemDataAssignment(GameObjectItemPool.Item item) 
		{
				SearchItem searchItem = EB.Util.FindComponent<SearchItem>(item.gameObject);
				SearchItem.ItemData itemData = item.data as SearchItem.ItemData;
				searchItem.SetData(itemData);
				searchItem.OnClickCallback = OnProfileClicked;
		}
		
		void OnProfileClicked(UserProfile profile, Transform trans)
		{
			// The tooltip is opened by the profile's uid, with the stored parent popup.
			ChatPlayerActions.Open(profile.uid, trans,_parent);
		}
		
		void Refresh()
		{
			List<SearchItem.ItemData> itemData = GetSearchData();
			_dynamicScrollView.itemData = itemData;
			// The scroll view is initialized again with the new rows each time results arrive.
			_dynamicScrollView.Initialize();
			if (_emptyLabel != null)
			{
				NGUITools.SetActive(_emptyLabel, _dynamicScrollView.itemData.Count == 0);
			}
		}
	}
}
