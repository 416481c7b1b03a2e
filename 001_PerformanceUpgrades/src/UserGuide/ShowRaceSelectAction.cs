namespace UserGuide
{
    /// <summary>Opens the race select screen, where the recommended race or mission is raced.</summary>
    public class ShowRaceSelectAction : RecommendationAction
    {
        public override void Invoke()
        {
            WindowManager.Instance.Open(FastWindowLayer.Screen, "RaceSelect_Screen");
        }
    }
}
