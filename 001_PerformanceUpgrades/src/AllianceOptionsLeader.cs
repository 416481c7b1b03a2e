/// <summary>A crew leader's options screen: the member's (leaving the crew).</summary>
public class AllianceOptionsLeader : AllianceOptionsMember
{
    public new class InitInfo : AllianceOptionsMember.InitInfo
    {
    }
}
