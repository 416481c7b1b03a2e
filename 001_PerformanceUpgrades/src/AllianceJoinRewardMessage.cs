using System.Collections;

/// <summary>The message a player gets on joining a first crew, its gift the crews config's firstJoinRewards (prefab "AllianceJoinReward"): a basic message, shown by the top bar in AllianceJoinRewardPopup (a BasicMessagePopup).</summary>
public class AllianceJoinRewardMessage : BasicMessage
{
    public AllianceJoinRewardMessage(Hashtable data) : base(data)
    {
    }
}
