using System.Collections;

/// <summary>The message a player gets on joining a first crew, its gift the crews config's firstJoinRewards (prefab "AllianceJoinReward").</summary>
public class AllianceJoinRewardMessage : EB.Sparx.MessengerMessage
{
    public AllianceJoinRewardMessage(Hashtable data) : base(data)
    {
    }
}
