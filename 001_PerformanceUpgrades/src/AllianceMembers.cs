/// <summary>The crew's member list screen.</summary>
public class AllianceMembers : Window
{
    /// <summary>Orders ranks highest first (by value), as the member lists show them.</summary>
    public static int SortRank(EB.Sparx.AllianceRank a, EB.Sparx.AllianceRank b)
    {
        return b.value.CompareTo(a.value);
    }
}
