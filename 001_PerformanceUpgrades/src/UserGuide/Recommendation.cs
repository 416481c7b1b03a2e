namespace UserGuide
{
    /// <summary>
    /// What the user guide suggests the player do next: the data its toast shows (a
    /// FastRecommendationData, GachaRecommendationData or CurrencyStoreRecommendationData) and the
    /// action that takes the player there.
    /// </summary>
    public class Recommendation
    {
        public object RecommendationData;
        public RecommendationAction Action;

        public Recommendation(object recommendationData, RecommendationAction action)
        {
            RecommendationData = recommendationData;
            Action = action;
        }

        public void InvokeAction()
        {
            if (Action != null)
            {
                Action.Invoke();
            }
        }
    }
}
