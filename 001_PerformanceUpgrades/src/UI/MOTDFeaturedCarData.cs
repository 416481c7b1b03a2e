using System.Collections;

namespace UI
{
    /// <summary>The message of the day that features a car: what its button leads to and its full-screen picture, if any.</summary>
    public class MOTDFeaturedCarData
    {
        public readonly string CarId;
        public readonly string CallToAction;
        public readonly string FullScreenTexture;

        public MOTDFeaturedCarData(Hashtable message)
        {
            CarId = EB.Dot.String("car", message, string.Empty);
            CallToAction = EB.Dot.String("cta", message, string.Empty);
            FullScreenTexture = EB.Dot.String("image", message, string.Empty);
        }
    }
}
