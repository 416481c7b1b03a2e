using UnityEngine;

/// <summary>
/// A member's crew options screen: its leave button takes the player out of the crew, then runs the
/// leaveCallback (a refusal is shown as an error).
/// </summary>
public class AllianceOptionsMember : Window
{
    public class InitInfo
    {
        /// <summary>Run once the player has left the crew.</summary>
        public EB.Action leaveCallback;
    }

    protected override void SetupWindow()
    {
        InitInfo initInfo = windowInfo.initData.data as InitInfo;
        GameObject leaveButton = EB.Util.FindComponent<BoxCollider>(EB.Util.GetObjectExactMatch(gameObject, "Leave_Button")).gameObject;
        UIEventListener.Get(leaveButton).onClick += go =>
        {
            EB.Sparx.Hub.Instance.AlliancesManager.LeaveAlliance(EB.SafeAction.Wrap<string, EB.Sparx.AlliancesDB>(this, (err, db) =>
            {
                if (string.IsNullOrEmpty(err))
                {
                    initInfo.leaveCallback();
                }
                else
                {
                    WindowManager.Instance.ShowError(FastUtils.LocalizeServerError(err));
                }
            }));
        };
    }

    /// <summary>Back is the crew screen's tabs' (to the crew info), as AllianceInfo's is.</summary>
    public override void OnBackClicked()
    {
        WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "Alliance_Member_Overlay").window.OnBackClicked();
    }
}
