/*
 * Shows a prize box's redeemable items in two PackageDetail slots, paged with left and right
 * arrows, plus an expiry label and a claim button. Awake clones the redeemer prefab into the
 * Redeemer1 and Redeemer2 slots and waits for UI dependencies. OnMainUIDependenciesReady then
 * wires the clicks, raises widget depths and calls Refresh. SetData stores the box, resets to the
 * first page and refreshes. Refresh fills the slots for the current page and enables each arrow
 * only when it can move.
 */
using UnityEngine;
using System.Collections.Generic;

public class StashItem : MonoBehaviour {
  public class ItemData {
    public EB.Sparx.PrizeBox       PrizeBox;
  }
  public GameObject   RedeemerPrefab;

  private ItemData    _itemData = null;
  /// <summary>
  /// One entry per cloned slot, in Redeemer1 then Redeemer2 order. Its count is the page size used
  /// by Refresh and CanGoRight.
  /// </summary>
  private List<PackageDetail> _packageDetails = new List<PackageDetail>();

  /// <summary>
  /// Zero-based page. Page p shows redeemers from p times the slot count onward, so with two slots
  /// page 1 shows redeemers 2 and 3.
  /// </summary>
  private int         _pageIndex = 0;
  private SharedComponentButtonInputHandler _leftArrow  = null;
  private SharedComponentButtonInputHandler _rightArrow = null;

  private List<UIDependency> _dependencies = null;
  private bool      _initialized = false;

  /// <summary>
  /// Records widgets already shifted, so a widget's depth is raised only once even when
  /// UpdateWidgetDepth runs again on the same objects.
  /// </summary>
  private List<UIWidget> _depthAdjustedWidgets = new List<UIWidget>();

  void Awake() {
    _initialized = false;
    if (RedeemerPrefab != null) {
      GameObject giftsRoot = EB.Util.GetObjectExactMatch(gameObject, "Gifts");
      GameObject parentRootGO = EB.Util.GetObjectExactMatch(giftsRoot, "Redeemer1");
      GameObject cloneGO = NGUITools.AddChild(parentRootGO, RedeemerPrefab);
      PackageDetail pDetail = EB.Util.FindComponent<PackageDetail>(cloneGO);
      if (pDetail != null) {
        _packageDetails.Add(pDetail);
      }
      parentRootGO = EB.Util.GetObjectExactMatch(giftsRoot, "Redeemer2");
      cloneGO = NGUITools.AddChild(parentRootGO, RedeemerPrefab);
      pDetail = EB.Util.FindComponent<PackageDetail>(cloneGO);
      if (pDetail != null) {
        _packageDetails.Add(pDetail);
      }
    } else {
      EB.Debug.LogError("Missing redeemer prefab");
    }
    _dependencies = EB.UIUtils.GetUIDependencies(this);
    // The arrows and claim button are only wired once the dependencies report ready.
    EB.UIUtils.WaitForUIDependencies(EB.SafeAction.Wrap(this, OnMainUIDependenciesReady), _dependencies);
  }

  private void OnMainUIDependenciesReady() {
    // Arrow Left
    GameObject arrowLeftGO = EB.Util.GetObjectExactMatch(gameObject, "ArrowLeft");
    _leftArrow  = EB.Util.FindComponent<SharedComponentButtonInputHandler>(arrowLeftGO, "ArrowLeft");
    // The click handler goes on the object holding the BoxCollider, since that is where NGUI
    // delivers the click.
    GameObject collider = EB.Util.FindComponent<BoxCollider>(arrowLeftGO).gameObject;
    UIEventListener.Get(collider).onClick += delegate(GameObject go) {
      OnLeftArrow();
    };
    UpdateWidgetDepth(arrowLeftGO, 10);

    // Arrow Right
    GameObject arrowRightGO = EB.Util.GetObjectExactMatch(gameObject, "ArrowRight");
    _rightArrow = EB.Util.FindComponent<SharedComponentButtonInputHandler>(arrowRightGO, "ArrowRight");
    collider = EB.Util.FindComponent<BoxCollider>(arrowRightGO).gameObject;
    UIEventListener.Get(collider).onClick += delegate(GameObject go) {
      OnRightArrow();
    };
    UpdateWidgetDepth(arrowRightGO, 10);

    // Claim
    GameObject claimGO = EB.Util.GetObjectExactMatch(gameObject, "ClaimButton");
    collider = EB.Util.FindComponent<BoxCollider>(claimGO).gameObject;
    UIEventListener.Get(collider).onClick += delegate(GameObject go) {
      OnClaim();
    };
    UpdateWidgetDepth(claimGO, 5);

    SharedComponentButtonInputHandler claimButton =  EB.Util.FindComponent<SharedComponentButtonInputHandler>(claimGO, "ClaimButton");
    if (claimButton != null) {
      claimButton.SetEnabled(true);
    }
    _initialized = true;
    // Runs now in case SetData was called before the dependencies were ready; Refresh only
    // populates after SetData.
    Refresh();
  }

  private void OnSubUIDependencyReady() {
    for (int i = 0; i < _packageDetails.Count; ++i) {
      UpdateWidgetDepth(_packageDetails[i].gameObject, 5);
    }
  }
  
  private void UpdateWidgetDepth(GameObject parent, int depthDelta) {
    UIWidget[] widgets = EB.Util.FindAllComponents<UIWidget>(parent);
    if (widgets != null) {
      for (int i = 0; i < widgets.Length; ++i) {
        UIWidget widget = widgets[i];
        // Skipping widgets already adjusted keeps repeated calls from stacking depth offsets.
        if (! _depthAdjustedWidgets.Contains(widget)) {
          widget.depth += depthDelta;
          _depthAdjustedWidgets.Add(widget);
        }
      }
    }
  }

  public void SetData(ItemData data) {
    _itemData = data;
    _pageIndex = 0;
    string durationStr = EB.Localizer.FormatDuration(
        _itemData.PrizeBox.SecondsRemainingUntilExpiry);
    string expireStr = EB.Localizer.Format("ID_UI_ANNOUNCEMENT_EXPIRY", durationStr);
    EB.UIUtils.SetLabelContents(gameObject, "ExpireLabel", expireStr);
    Refresh();
  }

  private List<EB.Sparx.RedeemerItem> _boxRedeemers;
  private void Refresh() {
    if (_itemData == null) {
      return;
    }

    _boxRedeemers = PackageDetail.FilterRedeemers(_itemData.PrizeBox.Items);
    int index = 0;
    // For example, with 5 redeemers, 2 slots and page 2, i starts at 4. Slot 0 gets redeemer 4,
    // and the loop stops at slot 1 because 4 + 1 is not below 5.
    for (int i = _packageDetails.Count * _pageIndex; index < _packageDetails.Count && (i + index) < _boxRedeemers.Count; ++index) {
      NGUITools.SetActive(_packageDetails[index].gameObject, true);
      PackageDetail.ItemData data = new PackageDetail.ItemData(_boxRedeemers[i + index]);
      _packageDetails[index].SetData(data, true);
    }
    // Deactivate leftover
    for (; index < _packageDetails.Count; ++index) {
      NGUITools.SetActive(_packageDetails[index].gameObject, false);
    }

    if (! CheckForDependencies()) {
      EB.Debug.LogWarning("Waiting for UI Dependencies!");
      // Raises slot widget depths once the dependencies become ready.
      EB.UIUtils.WaitForUIDependencies(EB.SafeAction.Wrap(this, OnSubUIDependencyReady), _dependencies);
    }

    if (_leftArrow != null) {
      _leftArrow.SetEnabled(CanGoLeft());
    }

    if (_rightArrow != null) {
      _rightArrow.SetEnabled(CanGoRight());
    }
  }

  private bool CheckForDependencies() {
    // Reloads the dependency list so that the wait in Refresh uses the current set.
    _dependencies = EB.UIUtils.GetUIDependencies(this);
    foreach (UIDependency dependency in _dependencies) {
      if (! dependency.IsReady()) {
        return false;
      }
    }
    return true;
  }

  private bool CanGoLeft() {
    return (_pageIndex > 0);
  }

  private bool CanGoRight() {
    // True while a later page has items. With 2 slots and 5 redeemers, page 1 gives 4 < 5, which
    // is true, while page 2 gives 6 < 5, which is false.
    return ((_pageIndex + 1) * _packageDetails.Count < _boxRedeemers.Count);
  }

  private void OnLeftArrow() {
    if (CanGoLeft()) {
      // Mathf.Max also clamps the page so it cannot go below zero.
      _pageIndex = Mathf.Max(0, _pageIndex - 1);
    }
    Refresh();
  }

  private void OnRightArrow() {
    if (CanGoRight()) {
      _pageIndex = _pageIndex + 1;
    }
    Refresh();
  }

  private void OnClaim() {
    EB.Sparx.Hub.Instance.PrizesManager.ClaimBox(_itemData.PrizeBox,
        BlockingUiAction.Wrap(this, FastBlockerFlag.ServerTransaction, 
        delegate(List<EB.Sparx.Prize> prizes) {
    }));
  }
}
