using UnityEngine;

/// <summary>
/// Draws a crew emblem from its recipe: the shape's three atlas sprites "Border", "Shape" (in
/// the shape colour) and "Glass", and the design texture "Design" (in the design colour). The
/// callback given to Initialize runs once the design texture has loaded.
/// </summary>
public class AllianceEmblem : MonoBehaviour
{
    AllianceEmblemHelper.Recipe _recipe = new AllianceEmblemHelper.Recipe();
    EB.Action _onReady;

    /// <summary>A copy of the recipe shown; change it and hand it to Initialize to redraw.</summary>
    public AllianceEmblemHelper.Recipe Recipe
    {
        get { return new AllianceEmblemHelper.Recipe(_recipe); }
    }

    public void Initialize(AllianceEmblemHelper.Recipe recipe, int division = AllianceEmblemHelper.INVALID_DIVISION, EB.Action onReady = null)
    {
        _recipe = new AllianceEmblemHelper.Recipe(recipe);
        SetSprite("Border", AllianceEmblemHelper.ElementType.BORDER, null);
        SetSprite("Shape", AllianceEmblemHelper.ElementType.SHAPE, _recipe.shapeColor);
        SetSprite("Glass", AllianceEmblemHelper.ElementType.GLASS, null);

        _onReady = onReady;
        UITextureRef design = EB.Util.FindComponent<UITextureRef>(gameObject, "Design");
        if (design == null)
        {
            Ready();
            return;
        }
        design.color = _recipe.designColor;
        design.onLoaded -= Ready;
        design.onLoaded += Ready;
        design.baseTexturePath = AllianceEmblemHelper.GetEmblemFullSpritePath(AllianceEmblemHelper.ElementType.DESIGN, _recipe.designIndex);
    }

    void SetSprite(string child, AllianceEmblemHelper.ElementType type, Color? color)
    {
        UISprite sprite = EB.Util.FindComponent<UISprite>(gameObject, child);
        if (sprite != null)
        {
            sprite.spriteName = AllianceEmblemHelper.GetEmblemSpriteName(type, _recipe.shapeIndex);
            if (color.HasValue)
            {
                sprite.color = color.Value;
            }
        }
    }

    void Ready()
    {
        EB.Action onReady = _onReady;
        _onReady = null;
        if (onReady != null)
        {
            onReady();
        }
    }
}
