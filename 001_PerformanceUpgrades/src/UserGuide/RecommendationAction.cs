namespace UserGuide
{
    /// <summary>What following a recommendation does (opens a screen, a popup …).</summary>
    public abstract class RecommendationAction
    {
        public abstract void Invoke();
    }
}
