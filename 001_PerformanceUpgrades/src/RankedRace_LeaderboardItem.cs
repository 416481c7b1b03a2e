/*
 * Renders one leaderboard row. The row is made of rank and name labels and three background
 * containers, found in Awake. SetData stores the row data and, once those references are cached,
 * hides all three containers. It then shows the one matching the row and fills the labels.
 */
using UnityEngine;
using EB.Sparx;

public class RankedRace_LeaderboardItem : MonoBehaviour
{
    public class ItemData
    {
        public int rank;
        public string tag;
        public string playerName;
        public bool isCurrentPlayer;
        public int index;
        
        /// <summary>
        /// Never read by the code here.
        /// </summary>
        private bool _enabled;

        public ItemData(int rank, string tag, string playerName, bool isCurrentPlayer, int index)
        {
            this.tag = tag;
            this.rank = rank;
            this.playerName = playerName;
            this.isCurrentPlayer = isCurrentPlayer;
            this.index = index;
        }
    }

    /// <summary>
    /// Set at the end of CacheReferences. Before that, SetData only stores its data.
    /// </summary>
    private bool _referencesCached = false;
    private UILabel _rankLabel;
    private UILabel _playerNameLabel;
    private GameObject _completeState;
    private GameObject _liteState;
    private GameObject _darkState;
    public ItemData itemData { get; private set; }
    private bool _isEnabled = true;

    /// <summary>
    /// No input is handled, so it always returns false.
    /// </summary>
    public bool HandleInput(FocusManager.UIInput input)
    {
        //add any input handling here
        return false;
    }

    //setup public functions
    public bool IsEnabled()
    {
        return _isEnabled;
    }

    public void SetEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
    }
    public void SetData(ItemData data)
    {

        itemData = data;
        // Before Awake has cached the references, the data is kept in itemData but nothing is
        // drawn.
        if (!_referencesCached)
        {
            return;
        }

        DisableStates();

        SetState();

        if (_rankLabel != null)
        {
            // A rank of zero or below shows "-". For example, rank 0 shows "-" and rank 3 shows
            // "3".
            if (data.rank > 0)
            {
                _rankLabel.text = data.rank.ToString();
            }
            else 
            {
                _rankLabel.text = "-";
            }
        }

        string tag = string.Empty;
        if (!string.IsNullOrEmpty(data.tag))
        {
            // Tag "AB" becomes "AB.". An empty or null tag adds nothing, leaving only empty colour
            // markup before the name.
            tag = data.tag + ".";
        }
        if (_playerNameLabel != null)
        {
            // The tag sits inside NGUI colour markup, and the name is shortened by
            // LoginManager.GetShortName.
            _playerNameLabel.text = "[D7E300]" + tag + "[-]" + Hub.Instance.LoginManager.GetShortName (data.playerName);
        }
    }

    void SetState()
    {
        // The current player's row always uses the complete container, whatever its index.
        if (itemData.isCurrentPlayer)
        {
            NGUITools.SetActive(_completeState, true);
        }
        else
        {
            // Other rows alternate backgrounds by index: 0 and 2 use the lite container, and 1 and
            // 3 use the dark one.
            if (itemData.index % 2 == 0)
            {
                NGUITools.SetActive(_liteState, true);
            }
            else 
            {
                NGUITools.SetActive(_darkState, true);
            }
        }
    }

    void DisableStates()
    {
        NGUITools.SetActive(_completeState, false);
        NGUITools.SetActive(_liteState, false);
        NGUITools.SetActive(_darkState, false);
    }

    void CacheReferences()
    {
        _completeState = EB.Util.GetObjectExactMatch(gameObject, "ContainerDone");
        _liteState = EB.Util.GetObjectExactMatch(gameObject, "ContainerLite");
        _darkState = EB.Util.GetObjectExactMatch(gameObject, "ContainerDark");
        // All containers start hidden until SetData picks one.
        DisableStates();
        _rankLabel = EB.Util.FindComponent<UILabel>(gameObject, "PlayerRank");
        _playerNameLabel = EB.Util.FindComponent<UILabel>(gameObject, "PlayerName");
        _referencesCached = true;
    }

    private void Awake()
    {
        CacheReferences();
    }
}
