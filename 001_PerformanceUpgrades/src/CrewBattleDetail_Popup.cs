/*
 * Fills a crew-battle race detail popup from the race context passed in through its InitInfo, then
 * lets the close button dismiss it. SetupWindow does all the work in one pass: it wires the close
 * handler, reads the init data, and fills the class icon, the minimum-PI row and the race title
 * from the context's race data and race metadata.
 */
using UnityEngine;

public class CrewBattleDetail_Popup : Window 
{
    /// <summary>
    /// Init data for this popup; the window reads it back from windowInfo.initData in SetupWindow,
    /// so callers must open the window with this type.
    /// </summary>
    public class InitInfo : WindowManager.WindowInitInfo
    {
        public RaceSelect_CrewBattle.RaceContext _raceContext;
        public InitInfo( RaceSelect_CrewBattle.RaceContext raceContext ) : base()
        {
            _raceContext = raceContext;
        }
    }
    private InitInfo _initInfo;

    /// <summary>
    /// Joined with the car class name to form the sprite name shown in the class icon.
    /// </summary>
    private const string kClassSpritePrefix = "Class";
    private UISprite _classRequirementSprite;
    private int _requiredPI;


    protected override void SetupWindow () 
    {           
        // The click handler goes on the InputHandler child of CloseButton, so that child must be
        // what receives input.
        GameObject closeButton = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
        GameObject hitTest = EB.Util.GetObjectExactMatch(closeButton, "InputHandler");
        UIEventListener.Get(hitTest).onClick = delegate(GameObject go) 
        {
            UIAudioManager.Instance.PlayAudio ("ff7_ui_button_back");
            base.CloseWindow();
        };

        // Cast with "as", so init data of any other type leaves _initInfo null and the next line's
        // access throws.
        _initInfo = windowInfo.initData as InitInfo;
            EB.Debug.Log ("CrewBattleDetail_Popup: crew-battle race: " + _initInfo._raceContext._raceData.RaceID);

        GameObject classSpriteGO = EB.Util.GetObjectExactMatch(gameObject,"ClassIcon");
        // The class icon is optional; without a ClassIcon object the sprite stays null and the
        // class step below is skipped.
        if(classSpriteGO != null)
        {			
            _classRequirementSprite = EB.Util.FindComponent<UISprite>(classSpriteGO);	
        }

        GameObject RaceIconLabel = EB.Util.GetObjectExactMatch (gameObject, "RaceIconLabel");
        UILabel raceIconLabel = RaceIconLabel.GetComponent<UILabel> ();

        GameObject RaceTitleLabel = EB.Util.GetObjectExactMatch (gameObject, "RaceTitleLabel");
        UILabel raceTitleLabel = RaceTitleLabel.GetComponent<UILabel> ();

        RaceSelect_CrewBattle.RaceContext rc = _initInfo._raceContext;

        if(_classRequirementSprite != null)
        {				    
            string carClass = CarDB.GetCarClassName(rc._raceMetaData.ClassReq);
            // An empty class name leaves the sprite's existing name unchanged.
            if(!string.IsNullOrEmpty(carClass)){
                _classRequirementSprite.spriteName = kClassSpritePrefix + carClass;
            }				
        }		

        GameObject minPiReqGO = EB.Util.GetObjectExactMatch(gameObject, "PI_Req");
        if(minPiReqGO != null)
        {	
            // The minimum PI is the race's own PI requirement. A value of zero or below hides the PI
            // requirement row.
            _requiredPI = rc._raceData.PIRequirement;
            if(_requiredPI <= 0)
                minPiReqGO.SetActive(false);
            else
            {				
                string PIText = EB.Localizer.Format("ID_UI_RACE_SELECT_MINPI", new object[]{_requiredPI});
                EB.UIUtils.SetLabelContents(minPiReqGO, "MinPiReq", PIText);			
            }					
        }

        RaceDB.RaceData raceData = _initInfo._raceContext._raceData;
        raceIconLabel.text = FastUtils.RaceTypeIconFontChar (raceData.RaceType);
        string specialRaceName = string.Empty;
        // With a scene variant the title becomes the localized race type label, a colon, and the
        // variant's localized friendly name, e.g. label "Sprint" and variant name "Night" give
        // "Sprint: Night".
        if (!string.IsNullOrEmpty (raceData.SceneVariant)) 
        {
            string trackVariantName = UITuning.Instance.GetTrackVariantFriendlyName (raceData.SceneVariant);
            specialRaceName = ": " + EB.Localizer.Format (trackVariantName);
        }

        raceTitleLabel.text = EB.Localizer.Format (raceData.RaceTypeLabel) + specialRaceName;

    }
}
