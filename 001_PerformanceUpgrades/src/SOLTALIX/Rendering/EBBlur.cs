using UnityEngine;

namespace SOLTALIX.Rendering
{
    /// <summary>
    /// Blurs one render target into another (nothing is drawn here).
    /// </summary>
    public static class EBBlur
    {
        public enum eBLUR_DIRECTION
        {
            HORIZONTAL,
            VERTICAL,
            BOTH
        }

        public enum eBLUR_MODE
        {
            BOX,
            GAUSSIAN
        }

        public static void Apply(eBLUR_DIRECTION direction, eBLUR_MODE mode, RenderTexture source, RenderTexture destination, float horizontalSpread, float verticalSpread)
        {
        }
    }
}
