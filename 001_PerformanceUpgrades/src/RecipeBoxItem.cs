/*
 * Drives one recipe slot. Public flags record purchase, availability and whether the fill
 * animation has finished, and each setter looks up its child widget by name when called.
 * AnimateRecipeBox restores full saturation, plays the fill transition and sets doneAnimating when
 * it ends. Purchased jumps the same transition to its end and turns off input.
 */
using UnityEngine;
using System;
using EB;

public class RecipeBoxItem : MonoBehaviour
{
    public bool doneAnimating = false;
    public bool isPurchased = false;
    public bool isAvailable = false;
    public bool jumpToEnd = false;

    UISprite _checkMark = null;
    UISprite _carClassSprite = null;
    UITransition _uiTransition = null;
    GameObject _highlight = null;
    GameObject _checkBox = null;
    BoxCollider _collider = null;
    UIWidget _widget = null;

    void Start()
    {
        _uiTransition = Util.FindComponent<UITransition>(this.gameObject);
    }
  

    /// <summary>
    /// Uses _uiTransition found in Start, so Start must have run first.
    /// </summary>
    public void AnimateRecipeBox()
    {
        UIScalingTextureRef _textureRef = Util.FindComponent<UIScalingTextureRef>(this.gameObject);
        _textureRef.material.SetFloat("_Saturation", 1f);
        _uiTransition.PlayTransitionByName("RecipeBoxFilled", new EB.Action( ()=>
        {
            EB.Debug.Log("FINISHED ANIMATING NOW CHECK IF RECIPE IS FULL");
            this.doneAnimating = true;
        }), false);
    }

    public void SetAlpha(float n)
    {
        _widget = Util.FindComponent<UIWidget>(this.gameObject, "Frame");
        _widget.alpha = n;
    }

    /// <summary>
    /// Checkbox rules: if purchased, it is always hidden; if unhighlighted but available, it is
    /// shown; otherwise it follows b. Example: b false and unavailable hides it, and the frame
    /// drops to half alpha.
    /// </summary>
    public void SetHighlight(bool b)
    {
        _highlight = Util.GetObjectExactMatch(this.gameObject, "Highlight");
        _checkBox = Util.GetObjectExactMatch(this.gameObject, "Checkbox");
        if (_highlight != null)
            _highlight.SetActive(b);
        
        if (_checkBox != null)
        {
            if (isPurchased)
                _checkBox.SetActive(false);
            else if (b == false && isAvailable)
                _checkBox.SetActive(!b);
            else
                _checkBox.SetActive(b);
        }
 
        if (isPurchased || isAvailable)
            SetAlpha(1f);
        else
            SetAlpha(.5f);
    }

    public void Purchased()
    {
        _uiTransition = Util.FindComponent<UITransition>(this.gameObject);
        UITransition.Transition _open = _uiTransition.GetTransition("RecipeBoxFilled");
        _open.JumpToEnd(false);
        SetAlpha(1f);
        DisableCollider();
    }

    public void DisableCollider()
    {
        _collider = Util.FindComponent<BoxCollider>(this.gameObject);
        _collider.enabled = false;
    }

    /// <summary>
    /// isPurchased is set before SetHighlight so that the checkbox is hidden and the frame stays
    /// fully opaque.
    /// </summary>
    public void SetAsPurchased()
    {
        this.isPurchased = true;
        DisableCollider();
        SetHighlight(false);
    }

    public void SetCheckMark(bool b)
    {
        _checkMark = Util.FindComponent<UISprite>(this.gameObject, "CheckMark");
        if(b)
            _checkMark.alpha = 255f;
        else
            _checkMark.alpha = 0f;
    }

    public void SetupArtForCarClass(CarDB.CarMetaData _metaData)
    {
        _carClassSprite = Util.FindComponent<UISprite>(this.gameObject, "CarClassSprite");
        string carClassName = CarDB.GetCarClassName(_metaData.CarClass);

        _carClassSprite.spriteName = "Class"+carClassName;

        // The enum name is upper-cased and PERFORMANCE is mapped to STOCK, so a performance car
        // uses the label key ID_UI_PERF_CAR_QUALITY_STOCK.
        string carType = _metaData.carType.ToString().ToUpper();
        if (carType == "PERFORMANCE") carType = "STOCK";
        EB.UIUtils.SetLabelContents(this.gameObject, "VehicleQualityLabel", "ID_UI_PERF_CAR_QUALITY_"+carType);

    }

}
