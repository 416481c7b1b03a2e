/*
 * Parses race and chapter definitions from hashtable-style data read through EB.Dot, and keeps
 * static lookup tables of the results for the rest of the game. RaceData, ChapterData and
 * ChapterRaceInfo each loop over an enum of fields in their constructor, read each field under a
 * short tag from the matching tag dictionary, convert it, and store it boxed in a per-instance
 * dictionary that typed properties cast back out. CompletedRace, RaceParams and SimRaceSettings
 * parse smaller pieces: a win flag, a comma-separated parameter string, and reward multipliers.
 * Parsed RaceData is registered by RaceID in the next-available, original or debug dictionaries,
 * and GetRaceData searches them in an order that depends on whether Setup is restarting. Reset
 * empties the next-available races, the completed-race results and the chapter list, but leaves
 * the other tables alone.
 */
using EB.Sparx;
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

public class RaceDB
{
    /// <summary>
    /// Maps each race field to its key in the flat race object. The RaceData constructor indexes
    /// this dictionary directly for every field it reads from data, so a field read that way with
    /// no entry here throws KeyNotFoundException. PLAYER_PI has no entry because it is only ever
    /// read from the nested player car object.
    /// </summary>
    static readonly Dictionary<RACE_FIELD, string> GENERIC_RACE_FIELD_TAGS = new Dictionary<RACE_FIELD, string>()
    {
        { RACE_FIELD.RACE_ID, "ri"},
        { RACE_FIELD.RACE_CATEGORY, "rc" },
        { RACE_FIELD.RACE_TYPE, "rt" },
        { RACE_FIELD.PI_REQUIREMENT, "pr"},        
        { RACE_FIELD.CLASS_REQUIREMENT, "clr" },
        { RACE_FIELD.CLASS_MAX, "clm" },        
        { RACE_FIELD.CAN_SIM, "sim"},
        { RACE_FIELD.DISABLED, "dis" },
        { RACE_FIELD.TITLE, "ti" },
        { RACE_FIELD.DESCRIPTION, "de" },
        { RACE_FIELD.RACE_ICON, "ric" },
        { RACE_FIELD.RACE_CITY, "rci" },
        { RACE_FIELD.RACE_DESCRIPTION, "rde" },
        { RACE_FIELD.RACE_DAMAGE, "brd" },
        { RACE_FIELD.OBJECTIVE, "obj" },        
        { RACE_FIELD.SCENE_NAME, "sn" },
        { RACE_FIELD.SCENE_VARIANT, "sv" },
        { RACE_FIELD.TRAFFIC_LEVEL, "tl" },
        { RACE_FIELD.OPPONENT_SKILL_LEVEL, "okl" },
        { RACE_FIELD.OPPONENT_CAR, "oc" },        	
        { RACE_FIELD.OPPONENT_VISUALS, "ov" },
        { RACE_FIELD.OPPONENT_NAME, "on" },		
        { RACE_FIELD.OPPONENT_HEALTH, "oph" },        
        { RACE_FIELD.OPPONENT_MAX_TORQUE, "opmt" },
        { RACE_FIELD.OPPONENT_PI, "opi" },
        { RACE_FIELD.OPPONENT_PERFORMANCE_UPGRADE, "opu" },
        { RACE_FIELD.OPPONENT_UPGRADE_PARTS, "oup" },
        { RACE_FIELD.TEXTURE_MAPPING, "tm" },
        { RACE_FIELD.PREV_STORY_POST_DIALOGUE, "pspd" },
        { RACE_FIELD.CUR_STORY_PRE_DIALOGUE, "cspd" },
        { RACE_FIELD.MISC_DIALOGUE, "md" },
        { RACE_FIELD.XP_WIN, "xw" },
        { RACE_FIELD.XP_GLODEN_TIME_WIN, "xgtw" },
        { RACE_FIELD.XP_LOSE, "xl" },
        { RACE_FIELD.UPGRADE_POINTS_WIN, "upw" },
        { RACE_FIELD.UPGRADE_POINTS_GOLDEN_TIME_WIN, "upgw" },
        { RACE_FIELD.UPGRADE_POINTS_LOSE, "upl" },
        { RACE_FIELD.HARD_CURRENCY, "hc" },        
        { RACE_FIELD.PARTS_PRIZE_TABLE_ID, "ppti" },                
        { RACE_FIELD.CAR_REWARD, "cr" },
        { RACE_FIELD.GACHA_TOKEN_REWARD, "gt" },
        { RACE_FIELD.GACHA_TOKEN_BOX, "gb" },
        { RACE_FIELD.SOFT_CURRENCY_WIN, "scw" },
        { RACE_FIELD.SOFT_CURRENCY_LOSE, "scl" },
        { RACE_FIELD.PLAYER_CAR, "pc" },        
        { RACE_FIELD.PLAYER_VISUALS, "pv" },              
        { RACE_FIELD.PLAYER_PERFORMANCE_UPGRADE, "ppu" },           
        { RACE_FIELD.PLAYER_UPGRADE_PARTS, "pup" },       
        { RACE_FIELD.PARAMETER, "pra" },
        { RACE_FIELD.WIN_REDEEMERS, "wr" },
        { RACE_FIELD.BONUS_CLASS_1, "br1" },
        { RACE_FIELD.BONUS_CLASS_2, "br2" },
        { RACE_FIELD.BONUS_CLASS_3, "br3" },
        { RACE_FIELD.BONUS_CLASS_4, "br4" },
        { RACE_FIELD.BONUS_CLASS_5, "br5" },
        { RACE_FIELD.BONUS_CLASS_6, "br6" },
    };

    /// <summary>
    /// Keys for the nested car layout: the race object holds "cars", which holds "player" and
    /// "opponent" objects, and each of those carries the n, pi, pu, vu and up keys. Car PI,
    /// performance upgrades and upgrade parts always come from this layout; car name and visuals
    /// come from it only while the application is playing.
    /// </summary>
    static readonly Dictionary<CAR_RACE_FIELD, string> CAR_RACE_FIELD_TAGS = new Dictionary<CAR_RACE_FIELD, string>()
    {        
        { CAR_RACE_FIELD.CARS, "cars" },
        { CAR_RACE_FIELD.PLAYER, "player" },
        { CAR_RACE_FIELD.OPPONENT, "opponent" },
        { CAR_RACE_FIELD.CAR_NAME, "n" },        
        { CAR_RACE_FIELD.PI, "pi" },        
        { CAR_RACE_FIELD.PERFORMANCE_UPGRADE, "pu" },
        { CAR_RACE_FIELD.VISUAL_UPGRADE, "vu" },
        { CAR_RACE_FIELD.UPGRADE_PARTS, "up" },
    };

    /// <summary>
    /// Keys for ChapterData. The value under "name" is also split by GetChapterNumber, which takes
    /// the number after its first underscore.
    /// </summary>
    public static readonly Dictionary<CHAPTER_FIELD, string> CHAPTER_FIELD_TAGS = new Dictionary<CHAPTER_FIELD, string>()
    {
        { CHAPTER_FIELD.CHAPTER_NAME, "name" },
        { CHAPTER_FIELD.CHAPTER_CITY, "city" },
        { CHAPTER_FIELD.CHAPTER_STATUS, "status" },
        { CHAPTER_FIELD.CHAPTER_COUNT, "count" },
        { CHAPTER_FIELD.CHAPTER_RACE_INDEX, "num" },
        { CHAPTER_FIELD.CHAPTER_RACE_INFOS, "raceInfos" },        
        { CHAPTER_FIELD.CHAPTER_CLASS_REQ, "class" },        
        { CHAPTER_FIELD.CHAPTER_REWARDS, "redeemers" },
        { CHAPTER_FIELD.CHAPTER_BANNER, "icon" },
        { CHAPTER_FIELD.CHAPTER_GACHA_REWARD, "gachaToken" },
    };

    /// <summary>
    /// Keys for one element of a chapter's "raceInfos" array. The "type" text goes through
    /// RaceData.GetRaceType, so it accepts the same aliases as races do.
    /// </summary>
    public static readonly Dictionary<CHAPTER_RACE_INFO_FIELDS, string> CHAPTER_RACE_INFO_FIELD_TAGS = new Dictionary<CHAPTER_RACE_INFO_FIELDS, string>()
    {
        { CHAPTER_RACE_INFO_FIELDS.RACE_NAME, "name" },        
        { CHAPTER_RACE_INFO_FIELDS.RACE_TYPE, "type" },                        
    };

    /// <summary>
    /// Keys written into each dialog Hashtable by GetDialogData. A DIALOG_FIELD value is cast from
    /// the position of a '|'-separated part, so this table and the enum order together decide which
    /// part is stored under which key.
    /// </summary>
    public static readonly Dictionary<DIALOG_FIELD, string> DIALOG_DATA_FIELD_TAGS = new Dictionary<DIALOG_FIELD, string>()
    {        
        { DIALOG_FIELD.DISPLAY_OPTIONS, "dispOptions" },        
        { DIALOG_FIELD.HEIGHT, "height" },
        { DIALOG_FIELD.CHARACTER_NAME, "characterName" },                
        { DIALOG_FIELD.DIALOG, "dialog" },         
        { DIALOG_FIELD.MAP_NAME, "mapName" },       
        { DIALOG_FIELD.DIALOG_SHOW_TYPE, "showType" },
        { DIALOG_FIELD.SHOW_POPUP, "showPopup" }
    };

    /// <summary>
    /// Keys for sim multipliers. They are read from a separate settings object, so "hc" and "up"
    /// here do not clash with the same strings in the race and car tag tables.
    /// </summary>
    public static readonly Dictionary<SIM_FIELDS, string> SIM_SETTINGS_TAGS = new Dictionary<SIM_FIELDS, string>()
    {
        { SIM_FIELDS.HARD_CURRENCY, "hc" },
        { SIM_FIELDS.SOFT_CURRENCY, "sc" },
        { SIM_FIELDS.UPGRADE_POINTS, "up" },
        { SIM_FIELDS.XP, "xp" },
    };

    /// <summary>
    /// The RaceData constructor loops over every value of this enum. A new value with no case in
    /// that switch is never stored, so GetValue returns null for it, and a typed property that
    /// casts it to int, float or an enum throws.
    /// </summary>
    public enum RACE_FIELD
    {
        RACE_ID = 0,
        RACE_CATEGORY,
        RACE_TYPE,
        PI_REQUIREMENT,        
        CLASS_REQUIREMENT,   
        CLASS_MAX,
        CAN_SIM,
        DISABLED,
        TITLE,
        DESCRIPTION,
        RACE_ICON,
        RACE_CITY,
        RACE_DESCRIPTION,
        RACE_DAMAGE,
        OBJECTIVE,        
        SCENE_NAME,
        SCENE_VARIANT,
        TRAFFIC_LEVEL,
        OPPONENT_SKILL_LEVEL,
        OPPONENT_CAR,        
        OPPONENT_VISUALS,
        OPPONENT_NAME,        
        OPPONENT_HEALTH,
        OPPONENT_MAX_TORQUE,
        OPPONENT_PI,
        OPPONENT_PERFORMANCE_UPGRADE,
        OPPONENT_UPGRADE_PARTS,
        TEXTURE_MAPPING,
        PREV_STORY_POST_DIALOGUE,
        CUR_STORY_PRE_DIALOGUE,
        MISC_DIALOGUE,
        XP_WIN,
        XP_GLODEN_TIME_WIN,
        XP_LOSE,
        UPGRADE_POINTS_WIN,
        UPGRADE_POINTS_GOLDEN_TIME_WIN,
        UPGRADE_POINTS_LOSE,
        HARD_CURRENCY,
        PARTS_PRIZE_TABLE_ID,        
        CAR_REWARD,        
        GACHA_TOKEN_REWARD,
        GACHA_TOKEN_BOX,
        SOFT_CURRENCY_WIN,
        SOFT_CURRENCY_LOSE,
        PLAYER_CAR,        
        PLAYER_PI,
        PLAYER_VISUALS,        
        PLAYER_PERFORMANCE_UPGRADE,        
        PLAYER_UPGRADE_PARTS,
        PARAMETER,
        WIN_REDEEMERS,
        BONUS_CLASS_1,
        BONUS_CLASS_2,
        BONUS_CLASS_3,
        BONUS_CLASS_4,
        BONUS_CLASS_5,
        BONUS_CLASS_6
    }
    
    /// <summary>
    /// GetRaceCategory only produces STORY through RANDOM_GRIND, or UNKNOWN for text it does not
    /// recognise, so DAILY never comes out of parsing in this class. GetRaceMatchType has no case
    /// for UNKNOWN or DAILY and sends both to its default branch.
    /// </summary>
    public enum RACE_CATEGORY 
    {
        STORY = 0,
        GRIND,
        LADDER,
        PVP,
        CREW_BATTLE,
        RANDOM_GRIND,        
        UNKNOWN,
        DAILY
    }

    /// <summary>
    /// The value names are used to build UI keys in RaceTypeLabel and RaceTypeIcon, so renaming a
    /// value changes which localisation key and which icon are looked up.
    /// </summary>
    public enum RACE_TYPE
    {
        DRAG = 0,
        DRIFT,
        STREET,
        TAKEDOWN,
        GETAWAY,
        STATHAM,
        STREET_TO_GETAWAY
    }

    /// <summary>
    /// CompletedRace maps a true "won" flag to WON. Everything else, including a missing flag,
    /// becomes LOST.
    /// </summary>
    public enum COMPLETED_RACE_STATUS
    {
        WON = 0,
        LOST,
    }

    public enum CAR_TYPE
    {
        NONE = 0,
        SPECIFIED,
        RANDOM_MATCHING_CLASS,
        RANDOM_MATCHING_PLAYER_CLASS,
        RANDOM
    }

    public enum CAR_RACE_FIELD
    {
        CARS = 0,
        PLAYER,
        OPPONENT,
        CAR_NAME,
        PI,        
        PERFORMANCE_UPGRADE,        
        VISUAL_UPGRADE,
        UPGRADE_PARTS
    }

    public enum CHAPTER_FIELD
    {
        CHAPTER_NAME = 0,
        CHAPTER_CITY,
        CHAPTER_STATUS,
        CHAPTER_COUNT,
        CHAPTER_RACE_INDEX,
        CHAPTER_RACE_INFOS,        
        CHAPTER_CLASS_REQ,        
        CHAPTER_REWARDS,
        CHAPTER_BANNER,
        CHAPTER_GACHA_REWARD
    }

    /// <summary>
    /// Parsed from the strings "completed", "started" and "locked". GetActiveChaperData searches
    /// for ACTIVE.
    /// </summary>
    public enum CHAPTER_STATUS
    {
        COMPLETE = 0,
        ACTIVE,
        LOCKED
    }

    public enum CHAPTER_RACE_INFO_FIELDS
    {
        RACE_NAME = 0,        
        RACE_TYPE        
    }

    /// <summary>
    /// The order is positional: part i of a '|'-separated dialog line is stored under the tag of
    /// field i. Because there are seven values, a line can have at most seven parts.
    /// </summary>
    public enum DIALOG_FIELD
    {        
        DISPLAY_OPTIONS = 0,
        HEIGHT,
        CHARACTER_NAME,        
        DIALOG,
        MAP_NAME,
        DIALOG_SHOW_TYPE,
        SHOW_POPUP
    }

    /// <summary>
    /// SimRaceSettings reads one multiplier for each value and falls back to 1.0 when the key is
    /// missing.
    /// </summary>
    public enum SIM_FIELDS
    {
        HARD_CURRENCY = 0,
        SOFT_CURRENCY,
        UPGRADE_POINTS,
        XP
    }

    public enum POPUP_FIELDS
    {
        TAG = 0,
        SIZE,
        NAME,
        MESSAGE,
        COUNT
    }

    public enum STORY_POPUP_TYPES
    {
        SA = 0,
        SUF,
        WSA,
        WSO,
        LSA,
        LSO,
        LSG,
    }

    /// <summary>
    /// One race definition. The ID, category and type are copied into cached fields at the end of
    /// the constructor, and all other values are read back from _raceDataList on every property
    /// access.
    /// </summary>
    public class RaceData
    {
        private string _cachedRaceID;
        private RACE_CATEGORY _cachedRaceCategory;
        private RACE_TYPE _cachedRaceType;
        /// <summary>
        /// Holds one boxed value for each handled RACE_FIELD. The properties cast straight from it,
        /// so the stored type must match each cast: int for the integer and flag fields, float for
        /// skill level, enums for category, type and traffic, and the collection or helper types
        /// for the rest.
        /// </summary>
        private Dictionary<RACE_FIELD, object> _raceDataList = new Dictionary<RACE_FIELD, object>();

        /// <summary>
        /// data may use the flat layout, the nested "cars" layout, or both. When "cars" or one of
        /// its children is missing, the lookups fall back to empty Hashtables, so nested reads
        /// return their defaults (empty string, 0 or an empty collection) instead of failing.
        /// </summary>
        public RaceData(object data)
        {            
            object playerAndOpponent = EB.Dot.Object(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.CARS], data, new Hashtable());
            object opponentOject = EB.Dot.Object(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.OPPONENT], playerAndOpponent, new Hashtable());
            object playerOject = EB.Dot.Object(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.PLAYER], playerAndOpponent, new Hashtable());
            // Every field is parsed independently. The only ordering that matters is that RACE_ID,
            // RACE_CATEGORY and RACE_TYPE are stored before the caching step after the loop reads
            // them.
            foreach (RACE_FIELD field in Enum.GetValues(typeof(RACE_FIELD)))
            {
                switch (field)
                {
                    // Strings
                    case RACE_FIELD.RACE_ID:                        
                    case RACE_FIELD.RACE_ICON:                        
                    case RACE_FIELD.RACE_CITY:
                    case RACE_FIELD.SCENE_NAME:                                              
                    case RACE_FIELD.SCENE_VARIANT:                                                                              
                    case RACE_FIELD.OPPONENT_NAME:                                        
                    case RACE_FIELD.PARTS_PRIZE_TABLE_ID:                        
                    case RACE_FIELD.CAR_REWARD:                        
                    case RACE_FIELD.GACHA_TOKEN_REWARD:
                    case RACE_FIELD.GACHA_TOKEN_BOX:
						// A missing string key becomes string.Empty rather than null, so string
						// properties such as RaceID or CarReward return "" for absent data.
						_raceDataList[field] = EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty);                                                                                                                                                               
                        break;
                    case RACE_FIELD.TITLE:
                    case RACE_FIELD.DESCRIPTION:
                    case RACE_FIELD.RACE_DESCRIPTION:
                        _raceDataList[field] = EB.Dot.Loc(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty);                        
                        break;

                    // Integers
                    case RACE_FIELD.PI_REQUIREMENT:
                    case RACE_FIELD.CAN_SIM:                        
                    case RACE_FIELD.RACE_DAMAGE:               
                    case RACE_FIELD.OPPONENT_HEALTH:
                    case RACE_FIELD.OPPONENT_MAX_TORQUE:           		                                
                    case RACE_FIELD.XP_WIN:
                    case RACE_FIELD.XP_GLODEN_TIME_WIN:
                    case RACE_FIELD.XP_LOSE:
                    case RACE_FIELD.UPGRADE_POINTS_WIN:
                    case RACE_FIELD.UPGRADE_POINTS_GOLDEN_TIME_WIN:
                    case RACE_FIELD.UPGRADE_POINTS_LOSE:
                    case RACE_FIELD.HARD_CURRENCY:                                                        
                    case RACE_FIELD.SOFT_CURRENCY_WIN:
                    case RACE_FIELD.SOFT_CURRENCY_LOSE:
                        // A missing integer key becomes 0, so a race with no reward keys grants 0
                        // of each reward.
                        _raceDataList[field] = EB.Dot.Integer(GENERIC_RACE_FIELD_TAGS[field], data, 0);
                        break;

                    // Booleans                    
                    case RACE_FIELD.DISABLED:                        
                        // The flag is stored as an int, and IsDisabled is true only when the value
                        // is exactly 1. For example, 2 counts as not disabled, and so does a
                        // missing key (0). CAN_SIM follows the same rule.
                        _raceDataList[field] = EB.Dot.Integer(GENERIC_RACE_FIELD_TAGS[field], data, 0);                        
                        break;

                    // Floats                    
                    case RACE_FIELD.OPPONENT_SKILL_LEVEL:						
                        // Skill is forced into the 0 to 1 range: 1.4 becomes 1, -0.2 becomes 0,
                        // and a missing key becomes 0.
                        _raceDataList[field] = Mathf.Clamp01(EB.Dot.Single(GENERIC_RACE_FIELD_TAGS[field], data, 0f));
                        break;

                    case RACE_FIELD.TRAFFIC_LEVEL:                        
                        // Stored as a boxed TrafficManager.TrafficLevel. A missing key gives an
                        // empty string, which GetTrafficLevel turns into LIGHT.
                        _raceDataList[field] = GetTrafficLevel(EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty));                       
                        break;

                    case RACE_FIELD.RACE_CATEGORY:                        
                        // Stored as a boxed RACE_CATEGORY. A missing key logs an error and becomes
                        // UNKNOWN.
                        _raceDataList[field] = GetRaceCategory(EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty));                       
                        break;
                    case RACE_FIELD.RACE_TYPE:                        
                        _raceDataList[field] = GetRaceType(EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty));                       
                        break;
                    case RACE_FIELD.OBJECTIVE:                        
                        // Stored as a List<float>. The list is empty when the key is missing or
                        // none of its parts parse.
                        _raceDataList[field] = GetRaceObjective(EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty));						
                        break;
                    case RACE_FIELD.PLAYER_CAR:
                        // Application.isPlaying chooses the layout. In play mode the name comes
                        // from cars.player.n; otherwise it comes from the flat "pc" key. Either
                        // way it passes through GetCarName, which adds the car_attribute_ prefix.
                        if (Application.isPlaying)
                        {
                            _raceDataList[field] = GetCarName(EB.Dot.String(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.CAR_NAME], playerOject, string.Empty));
                        }
                        else
                        {
                            _raceDataList[field] = GetCarName(EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty));
                        }
                        break;                        
                    case RACE_FIELD.OPPONENT_CAR:
                        if (Application.isPlaying)
                        {
                            _raceDataList[field] = GetCarName(EB.Dot.String(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.CAR_NAME], opponentOject, string.Empty));
                        }
                        else
                        {
                            _raceDataList[field] = GetCarName(EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty));
                        }
                        break;                                                
                    // PI has no flat fallback, so flat-only data gives 0 for both player and
                    // opponent PI, whether or not the application is playing.
                    case RACE_FIELD.PLAYER_PI:
                        _raceDataList[field] = EB.Dot.Integer(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.PI], playerOject, 0);
                        break;                        
                    case RACE_FIELD.OPPONENT_PI:
                        _raceDataList[field] = EB.Dot.Integer(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.PI], opponentOject, 0);
                        break;                        
                    case RACE_FIELD.PLAYER_VISUALS:
						// Visuals are stored as the raw string. Unlike car names, they get no
						// prefix.
						if(Application.isPlaying)
						{
                        	_raceDataList[field] = EB.Dot.String(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.VISUAL_UPGRADE], playerOject, string.Empty);
						}
						else 
						{
							_raceDataList[field] = EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty);
						}
                        break;
                    case RACE_FIELD.OPPONENT_VISUALS:
						if(Application.isPlaying)
						{
                        	_raceDataList[field] = EB.Dot.String(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.VISUAL_UPGRADE], opponentOject, string.Empty);
						}
						else 
						{
							_raceDataList[field] = EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty);
						}
						
                        break;
                    case RACE_FIELD.PLAYER_PERFORMANCE_UPGRADE:                  		                                                
                        // When "pu" is missing, UpgradeAttributeData is built from an empty
                        // Hashtable rather than being left null.
                        _raceDataList[field] = new PerformanceUpgrades.UpgradeAttributeData(EB.Dot.Object(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.PERFORMANCE_UPGRADE], playerOject, new Hashtable()));
                        break;
                    case RACE_FIELD.OPPONENT_PERFORMANCE_UPGRADE:                  		                                                
                        _raceDataList[field] = new PerformanceUpgrades.UpgradeAttributeData(EB.Dot.Object(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.PERFORMANCE_UPGRADE], opponentOject, new Hashtable()));
                        break;
                    case RACE_FIELD.PLAYER_UPGRADE_PARTS:
                        // GetUpgradeParts stores an entry for every upgrade category, with an
                        // empty string where the data has none.
                        _raceDataList[field] = GetUpgradeParts(EB.Dot.Object(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.UPGRADE_PARTS], playerOject, new Hashtable()));
                        break;
                    case RACE_FIELD.OPPONENT_UPGRADE_PARTS:
                        _raceDataList[field] = GetUpgradeParts(EB.Dot.Object(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.UPGRADE_PARTS], opponentOject, new Hashtable()));
                        break;   
                    case RACE_FIELD.TEXTURE_MAPPING:
                        // A missing key gives an empty mapping rather than null.
                        _raceDataList[field] = GetTextureMapping(EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty));                   
                        break;  
                    case RACE_FIELD.PARAMETER:
                        // Always builds a RaceParams. An empty string still produces one entry;
                        // see RaceParams.
                        _raceDataList[field] = GetRaceParameters(EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty));
                        break;
                    case RACE_FIELD.PREV_STORY_POST_DIALOGUE:
                    case RACE_FIELD.CUR_STORY_PRE_DIALOGUE:
                    case RACE_FIELD.MISC_DIALOGUE:
                        // GetDialogData returns null for a missing or empty key, so the dialogue
                        // properties can return null.
                        _raceDataList[field] = GetDialogData(EB.Dot.String(GENERIC_RACE_FIELD_TAGS[field], data, string.Empty));
                        break;
                    case RACE_FIELD.CLASS_REQUIREMENT:
                        // The defaults of 1 here and 6 for CLASS_MAX mean a race without class
                        // keys allows classes 1 through 6.
                        _raceDataList[field] = EB.Dot.Integer(GENERIC_RACE_FIELD_TAGS[field], data, 1);
                        break;
                    case RACE_FIELD.CLASS_MAX:
                        _raceDataList[field] = EB.Dot.Integer(GENERIC_RACE_FIELD_TAGS[field], data, 6);
                        break;
                    case RACE_FIELD.WIN_REDEEMERS:
                        // A missing key gives a new empty list.
                        List<RedeemerItem> winRedeemers = EB.Dot.List(GENERIC_RACE_FIELD_TAGS[field], data, new List<RedeemerItem>());
                        _raceDataList[field] = winRedeemers;
                        break;
                    case RACE_FIELD.BONUS_CLASS_1:
                    case RACE_FIELD.BONUS_CLASS_2:
                    case RACE_FIELD.BONUS_CLASS_3:
                    case RACE_FIELD.BONUS_CLASS_4:
                    case RACE_FIELD.BONUS_CLASS_5:
                    case RACE_FIELD.BONUS_CLASS_6:
                        // The six bonus lists are read the same way. GetClassBonusRedeemers picks
                        // one of them by car class.
                        _raceDataList[field] = EB.Dot.List(GENERIC_RACE_FIELD_TAGS[field], data, new List<RedeemerItem>());
                        break;
                }
            }

            // cache the important fields from above
            _cachedRaceID = (string)GetValue(RACE_FIELD.RACE_ID);
            // Each double cast unboxes the stored enum as its underlying int and converts it back.
            // The Update methods never change these three cached values.
            _cachedRaceCategory = (RACE_CATEGORY)(int)GetValue(RACE_FIELD.RACE_CATEGORY);
            _cachedRaceType = (RACE_TYPE)(int)GetValue(RACE_FIELD.RACE_TYPE);
        }

        /// <summary>
        /// Replaces the objective list only when data carries a non-empty objective string.
        /// Otherwise the previously parsed list stays as it is.
        /// </summary>
        public void UpdateObjective(Hashtable data)
        {
            string objectiveString = EB.Dot.String(GENERIC_RACE_FIELD_TAGS[RACE_FIELD.OBJECTIVE], data, string.Empty);
            if (!string.IsNullOrEmpty(objectiveString))
            {
                _raceDataList[RACE_FIELD.OBJECTIVE] = GetRaceObjective(objectiveString);

            }
        }

        /// <summary>
        /// Unlike the other Update methods, this one overwrites without checking. Missing keys set
        /// the car to an empty string, the PI to 0 and the upgrade to one built from an empty
        /// Hashtable. Visuals, name and upgrade parts are not touched here.
        /// </summary>
        public void UpdateOpponent(Hashtable opponentCarData)
        {
            _raceDataList[RACE_FIELD.OPPONENT_CAR] = GetCarName(EB.Dot.String(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.CAR_NAME], opponentCarData, string.Empty));
            _raceDataList[RACE_FIELD.OPPONENT_PI] = EB.Dot.Integer(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.PI], opponentCarData, 0);            
            _raceDataList[RACE_FIELD.OPPONENT_PERFORMANCE_UPGRADE] = new PerformanceUpgrades.UpgradeAttributeData(EB.Dot.Object(CAR_RACE_FIELD_TAGS[CAR_RACE_FIELD.PERFORMANCE_UPGRADE], opponentCarData, new Hashtable()));
        }

        /// <summary>
        /// Null or empty input keeps the existing value. UpdateOpponentName and UpdateRaceIcon
        /// below follow the same rule.
        /// </summary>
        public void UpdateOpponentVisualUpgrades(string visualUpgrade)
        {
            if (!string.IsNullOrEmpty(visualUpgrade))
            {
                _raceDataList[RACE_FIELD.OPPONENT_VISUALS] = visualUpgrade;
            }
        }

        public void UpdateOpponentName(string opponentName)
        {
            if (!string.IsNullOrEmpty(opponentName))
            {
                _raceDataList[RACE_FIELD.OPPONENT_NAME] = opponentName;
            }
        }

        public void UpdateRaceIcon(string raceIcon)
        {
            if (!string.IsNullOrEmpty(raceIcon))
            {
                _raceDataList[RACE_FIELD.RACE_ICON] = raceIcon;
            }
        }

        /// <summary>
        /// Replaces the whole mapping rather than merging into it, and does so only for non-empty
        /// input.
        /// </summary>
        public void UpdateTextureMapping(string inputData)
        {
            if (!string.IsNullOrEmpty(inputData))
            {
                _raceDataList[RACE_FIELD.TEXTURE_MAPPING] = GetTextureMapping(inputData);                
            }
        }
        
        /// <summary>
        /// Returns null for a field that was never stored. The typed properties rely on the
        /// constructor having stored every field they read.
        /// </summary>
        public object GetValue(RACE_FIELD raceField)
        {
            object value = null;
            _raceDataList.TryGetValue(raceField, out value);
            return value;
        }

        public string RaceID { get { return _cachedRaceID; } }
        public RACE_CATEGORY RaceCategory { get { return _cachedRaceCategory; } }
        public RACE_TYPE RaceType { get { return _cachedRaceType; } }

        public string RaceTypeLabel
        {
            // For example, TAKEDOWN becomes "ID_UI_RACE_SELECT_TAKEDOWN", and RaceTypeIcon gives
            // "Icon_RaceType_takedown".
            get { return "ID_UI_RACE_SELECT_" + RaceType.ToString().ToUpper(); }
        }

        public string RaceTypeIcon
        {
            get { return "Icon_RaceType_" + RaceType.ToString().ToLower(); }
        }
        public int PIRequirement { get { return (int)GetValue(RACE_FIELD.PI_REQUIREMENT); } }        
        public int ClassRequirement { get { return (int)GetValue(RACE_FIELD.CLASS_REQUIREMENT); } }
        public int ClassMax { get { return (int)GetValue(RACE_FIELD.CLASS_MAX); } }
        /// <summary>
        /// True only when the stored int is exactly 1.
        /// </summary>
        public bool CanSim { get { return ((int)GetValue(RACE_FIELD.CAN_SIM)) == 1; } }
        public bool IsDisabled { get { return ((int)GetValue(RACE_FIELD.DISABLED)) == 1; } }
        public string Title { get { return (string)GetValue(RACE_FIELD.TITLE); } }
        public string Description { get { return (string)GetValue(RACE_FIELD.DESCRIPTION); } }
        
        public string RaceIcon { get { return (string)GetValue(RACE_FIELD.RACE_ICON); } }
        public string RaceCity { get { return (string)GetValue(RACE_FIELD.RACE_CITY); } }
        /// <summary>
        /// Builds the city keys through the static helpers. For a city "docks" this gives
        /// "ID_LOCATION_DOCKS" and "Bundles/UITextures/RaceSelect/map_docks_shape".
        /// </summary>
        public string RaceCityLabel { get { return GetCityLabel(RaceCity); } }
        public string RaceCityTexturePath { get { return GetCityTexturePath(RaceCity); } }

        public string RaceDescription { get { return (string)GetValue(RACE_FIELD.RACE_DESCRIPTION); } }

        /// <summary>
        /// Values keep the order they had in the '&amp;'-separated string, with unparsable parts
        /// removed.
        /// </summary>
        public List<float> ObjectiveList { get { return (List<float>)GetValue(RACE_FIELD.OBJECTIVE); } }        
        public string SceneName { get { return (string)GetValue(RACE_FIELD.SCENE_NAME); } }
        public string SceneVariant { get { return (string)GetValue(RACE_FIELD.SCENE_VARIANT); } }
        /// <summary>
        /// The stored value is a boxed TrafficLevel, unboxed through int and converted back.
        /// </summary>
        public TrafficManager.TrafficLevel TrafficLevel { get { return (TrafficManager.TrafficLevel)(int)GetValue(RACE_FIELD.TRAFFIC_LEVEL); } }
        public float SkillLevel { get { return (float)GetValue(RACE_FIELD.OPPONENT_SKILL_LEVEL); } }                
        public string OpponentCar { get { return (string)GetValue(RACE_FIELD.OPPONENT_CAR); } }        
        public string OpponentVisuals { get { return (string)GetValue(RACE_FIELD.OPPONENT_VISUALS); } }
        public string OpponentName { get { return (string)GetValue(RACE_FIELD.OPPONENT_NAME); } }                
        public int OpponentHealth { get { return (int)GetValue(RACE_FIELD.OPPONENT_HEALTH); } }
        public int OpponentMaxTorque { get { return (int)GetValue(RACE_FIELD.OPPONENT_MAX_TORQUE); }        }
        public int OpponentPI { get { return (int)GetValue(RACE_FIELD.OPPONENT_PI); }        }
        public PerformanceUpgrades.UpgradeAttributeData OpponentPerformanceUpgrade { get { return (PerformanceUpgrades.UpgradeAttributeData)GetValue(RACE_FIELD.OPPONENT_PERFORMANCE_UPGRADE); } }
        /// <summary>
        /// Has an entry for every UPGRADE_CATEGORY. GetOpponentUpgradePart reads from it.
        /// </summary>
        public Dictionary<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY, string> OpponentUpgradeParts { get { return (Dictionary<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY, string>)GetValue(RACE_FIELD.OPPONENT_UPGRADE_PARTS); } }
        public Dictionary<string, string> TextureMapping { get { return (Dictionary<string, string>)GetValue(RACE_FIELD.TEXTURE_MAPPING); } }
        public DialogData PrevStoryPostDialogue { get { return (DialogData)GetValue(RACE_FIELD.PREV_STORY_POST_DIALOGUE); } }
        public DialogData CurStoryPreDialogue { get { return (DialogData)GetValue(RACE_FIELD.CUR_STORY_PRE_DIALOGUE); } }
        public DialogData MiscDialogue { get { return (DialogData)GetValue(RACE_FIELD.MISC_DIALOGUE); } }
        public int XpWin { get { return (int)GetValue(RACE_FIELD.XP_WIN); } }
        public int XpLose { get { return (int)GetValue(RACE_FIELD.XP_LOSE); } }
        public int XpGoldenTimeWin { get { return (int)GetValue(RACE_FIELD.XP_GLODEN_TIME_WIN); } }
        public int UpgradePointsWin { get { return (int)GetValue(RACE_FIELD.UPGRADE_POINTS_WIN); } }
        public int UpgradePointsLose { get { return (int)GetValue(RACE_FIELD.UPGRADE_POINTS_LOSE); } }
        public int UpgradePointsGoldenTimeWin { get { return (int)GetValue(RACE_FIELD.UPGRADE_POINTS_GOLDEN_TIME_WIN); } }
        public int HardCurrency { get { return (int)GetValue(RACE_FIELD.HARD_CURRENCY); } }
        public string PartsPrizeTableId { get { return (string)GetValue(RACE_FIELD.PARTS_PRIZE_TABLE_ID); } }
        public string CarReward { get { return (string)GetValue(RACE_FIELD.CAR_REWARD); } }
        public string GachaTokenReward { get { return (string)GetValue(RACE_FIELD.GACHA_TOKEN_REWARD); } }
        public string GachaTokenBox { get { return (string)GetValue(RACE_FIELD.GACHA_TOKEN_BOX); } }
        public int SoftCurrencyWin { get { return (int)GetValue(RACE_FIELD.SOFT_CURRENCY_WIN); } }
        public int SoftCurrencyLose { get { return (int)GetValue(RACE_FIELD.SOFT_CURRENCY_LOSE); } } 
        public string PlayerCar { get { return (string)GetValue(RACE_FIELD.PLAYER_CAR); } }
        public string PlayerVisuals { get { return (string)GetValue(RACE_FIELD.PLAYER_VISUALS); } }                
        public int PlayerPI { get { return (int)GetValue(RACE_FIELD.PLAYER_PI); } }
        public PerformanceUpgrades.UpgradeAttributeData PlayerPerformanceUpgrade { get { return (PerformanceUpgrades.UpgradeAttributeData)GetValue(RACE_FIELD.PLAYER_PERFORMANCE_UPGRADE); }}
        public Dictionary<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY, string> PlayerUpgradeParts { get { return (Dictionary<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY, string>)GetValue(RACE_FIELD.PLAYER_UPGRADE_PARTS); } }
        public RaceParams RaceParameters { get { return (RaceParams)GetValue(RACE_FIELD.PARAMETER); } }
        public int BaseRaceDamage { get { return (int)GetValue(RACE_FIELD.RACE_DAMAGE); } }

        public List<RedeemerItem> GetWinRedeemers()
        {
            return (List<RedeemerItem>)GetValue(RACE_FIELD.WIN_REDEEMERS);
        }
        
        /// <summary>
        /// Classes ONE to SIX map to BONUS_CLASS_1 to BONUS_CLASS_6. Any other class value returns
        /// a new empty list rather than null.
        /// </summary>
        public List<RedeemerItem> GetClassBonusRedeemers(CarDB.CAR_CLASS carClass)
        {
            switch (carClass)
            {
                case CarDB.CAR_CLASS.ONE:
                    return (List<RedeemerItem>)GetValue(RACE_FIELD.BONUS_CLASS_1);
                case CarDB.CAR_CLASS.TWO:
                    return (List<RedeemerItem>)GetValue(RACE_FIELD.BONUS_CLASS_2);
                case CarDB.CAR_CLASS.THREE:
                    return (List<RedeemerItem>)GetValue(RACE_FIELD.BONUS_CLASS_3);
                case CarDB.CAR_CLASS.FOUR:
                    return (List<RedeemerItem>)GetValue(RACE_FIELD.BONUS_CLASS_4);
                case CarDB.CAR_CLASS.FIVE:
                    return (List<RedeemerItem>)GetValue(RACE_FIELD.BONUS_CLASS_5);
                case CarDB.CAR_CLASS.SIX:
                    return (List<RedeemerItem>)GetValue(RACE_FIELD.BONUS_CLASS_6);                    
            }
            return new List<RedeemerItem>();
        }
        
        /// <summary>
        /// GetUpgradeParts filled every category, so a defined category returns its stored string,
        /// which is "" when the data had none. Null comes back only for a value outside the enum.
        /// GetPlayerUpgradePart behaves the same.
        /// </summary>
        public string GetOpponentUpgradePart(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY upgradeCategory)
        {
            string opponentUpgradePart;
            OpponentUpgradeParts.TryGetValue(upgradeCategory, out opponentUpgradePart);
            return opponentUpgradePart;
        }

        public string GetPlayerUpgradePart(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY upgradeCategory)
        {
            string playerUpgradePart;
            PlayerUpgradeParts.TryGetValue(upgradeCategory, out playerUpgradePart);
            return playerUpgradePart;
        }

        /// <summary>
        /// STORY, GRIND and RANDOM_GRIND give "pve_race"; LADDER and PVP give "pvp_race";
        /// CREW_BATTLE gives "crew_battle_race". UNKNOWN and DAILY go to the default branch, which
        /// logs an error and returns "pve_race".
        /// </summary>
        public string GetRaceMatchType()
        {
            switch (RaceCategory)
            {
                case RACE_CATEGORY.STORY:
                case RACE_CATEGORY.GRIND:
                    return "pve_race";                    
                case RACE_CATEGORY.LADDER:
                case RACE_CATEGORY.PVP:
                    return "pvp_race";
                case RACE_CATEGORY.CREW_BATTLE:
                    return "crew_battle_race";
                case RACE_CATEGORY.RANDOM_GRIND:
                    return "pve_race";
                default:
                    EB.Debug.LogError("Invalid race category {0} defaulting to machtype pve_race");
                    return "pve_race";              
            }
        }

        /// <summary>
        /// Matches whole strings with no case sensitivity, so "Story" gives STORY. There is no
        /// trimming, so "story " is not matched; like an empty string from a missing key, it logs
        /// an error and returns UNKNOWN.
        /// </summary>
        private RACE_CATEGORY GetRaceCategory(string raceCategory)
        {
            string categoryLower = raceCategory.ToLower();
            if (categoryLower.Equals("story"))
            {
                return RACE_CATEGORY.STORY;
            }
            else if (categoryLower.Equals("grind"))
            {
                return RACE_CATEGORY.GRIND;
            }
            else if (categoryLower.Equals("ladder"))
            {
                return RACE_CATEGORY.LADDER;
            }
            else if (categoryLower.Equals("pvp"))
            {
                return RACE_CATEGORY.PVP;
            }
            else if (categoryLower.Equals("crew_battle"))
            {
                return RACE_CATEGORY.CREW_BATTLE;
            }
            else if (categoryLower.Equals("random_grind"))
            {
                return RACE_CATEGORY.RANDOM_GRIND;
            }

            EB.Debug.LogError("Race category is not recognized - raceCategory: " + raceCategory);
            return RACE_CATEGORY.UNKNOWN;
        }

        /// <summary>
        /// Public and static because ChapterRaceInfo also uses it. "chase" is accepted as an alias
        /// for TAKEDOWN and "be_chased" as an alias for GETAWAY. Unrecognised or empty text logs an
        /// error and returns STREET.
        /// </summary>
        public static RACE_TYPE GetRaceType(string raceType)
        {
            string typeLower = raceType.ToLower();
            if (typeLower.Equals("drag"))
            {
                return RACE_TYPE.DRAG;
            }
            else if (typeLower.Equals("drift"))
            {
                return RACE_TYPE.DRIFT;
            }
            else if (typeLower.Equals("street"))
            {
                return RACE_TYPE.STREET;
            }
            else if (typeLower.Equals("chase") || typeLower.Equals("takedown"))
            {
                return RACE_TYPE.TAKEDOWN;
            }
            else if (typeLower.Equals("be_chased") || typeLower.Equals("getaway"))
            {
                return RACE_TYPE.GETAWAY;
            }
            else if (typeLower.Equals("street_to_getaway"))
            {
                return RACE_TYPE.STREET_TO_GETAWAY;
            }
            else if (typeLower.Equals("statham"))
            {
                return RACE_TYPE.STATHAM;
            }
            
            EB.Debug.LogError("Race Type is not recognized - raceType: " + raceType);
            return RACE_TYPE.STREET;
        }


        /// <summary>
        /// Splits on '&amp;' and parses each non-empty part as a float. For example,
        /// "10.5&amp;&amp;1,000" gives [10.5, 1000], because AllowThousands accepts the comma. A
        /// part such as "abc" is dropped, and an error is logged only in play mode. An empty string
        /// gives an empty list.
        /// </summary>
        private List<float> GetRaceObjective(string raceObjectiveString)
        {
            List<float> objectiveList = new List<float>();

            string[] objectives = raceObjectiveString.Split('&');
            int len = objectives.Length;
            for (int index = 0; index < len; ++index)
            {
                if (string.IsNullOrEmpty(objectives[index]))
                {
                    continue;
                }

                float objectiveValue;
                // float.TryParse uses the invariant culture, so the dot decimal separator the
                // server sends parses the same on every device locale.
                if (float.TryParse(objectives[index], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out objectiveValue))
                {
                    objectiveList.Add(objectiveValue);
                }
                else
                {
                    if (Application.isPlaying)
                    {
                        EB.Debug.LogError("Could not parse race objective value: " + objectives[index]);
                    }
                }
            }


            return objectiveList;
        }

        /// <summary>
        /// Reads one string per UPGRADE_CATEGORY, using keys from
        /// PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS. That table must cover every category,
        /// or the indexer throws.
        /// </summary>
        private Dictionary<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY, string> GetUpgradeParts(object upgradePartObj)
        {
            Dictionary<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY, string> upgradeParts = new Dictionary<PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY, string>();
            foreach (PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY upgradeCategory in Enum.GetValues(typeof(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY)))
            {
                upgradeParts[upgradeCategory] = EB.Dot.String(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS[upgradeCategory], upgradePartObj, string.Empty);
            }

            return upgradeParts;
        }

        /// <summary>
        /// Empty input stays empty. "car_attribute_x" is returned unchanged, and "x" becomes
        /// "car_attribute_x". Because an existing prefix is kept as is, running a name through this
        /// twice never doubles the prefix.
        /// </summary>
        private string GetCarName(string carName)
        {
            if (string.IsNullOrEmpty(carName))
            {
                return string.Empty;
            }

            if (carName.StartsWith("car_attribute_"))
            {
                return carName;
            }

            // names without the prefix get it added
            return "car_attribute_" + carName;
        }

        /// <summary>
        /// Always returns a RaceParams instance. No null or empty check happens here.
        /// </summary>
        private RaceParams GetRaceParameters(string parameters)
        {            
            return new RaceParams(parameters);
        }

        /// <summary>
        /// Matches without case sensitivity. Unknown text, empty text and the word "light" itself
        /// all fall through to LIGHT.
        /// </summary>
        private TrafficManager.TrafficLevel GetTrafficLevel(string trafficLevel)
        {
            string trafficLevelLower = trafficLevel.ToLower();
            if (trafficLevelLower.Equals("none"))
            {
                return TrafficManager.TrafficLevel.NONE;
            }
            else if (trafficLevelLower.Equals("medium"))
            {
                return TrafficManager.TrafficLevel.MEDIUM;
            }
            else if (trafficLevelLower.Equals("heavy"))
            {
                return TrafficManager.TrafficLevel.HEAVY;
            }
            else if (trafficLevelLower.Equals("gridlock"))
            {
                return TrafficManager.TrafficLevel.GRIDLOCK;
            }

            // default is to return light traffic
            return TrafficManager.TrafficLevel.LIGHT;
        }

        /// <summary>
        /// Splits on '&amp;' into pairs and each pair on '|'. For example,
        /// "a|b&amp;c|d&amp;e&amp;x|y|z" gives {a: b, c: d}. "e" (one part) and "x|y|z" (three
        /// parts) are skipped, and a repeated key keeps its last value.
        /// </summary>
        private Dictionary<string, string> GetTextureMapping(string inputData)
        {
            Dictionary<string, string> textureMap = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(inputData))
            {
                string[] maps = inputData.Split('&');
                foreach (string map in maps)
                {
                    string[] splitMap = map.Split('|');
                    if (splitMap.Length != 2)
                    {
                        continue;
                    }

                    textureMap[splitMap[0]] = splitMap[1];
                }
            }

            return textureMap;
        }

        /// <summary>
        /// Each '&amp;'-separated segment becomes one Hashtable with an optional "id:" prefix and
        /// '|'-separated parts. For example, "intro:top|200|Guide|Hello" gives dialogID "intro",
        /// dispOptions "top", height "200", characterName "Guide" and dialog "Hello". Every value
        /// is stored as a string.
        /// </summary>
        private DialogData GetDialogData(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            DialogData dialogData = new DialogData();
            string[] dialogs = input.Split('&');
            foreach (string dialog in dialogs)
            {
                string[] dialogArray;
                string[] characterArray = dialog.Split(':');
                Hashtable table = new Hashtable();
                // The segment is split on every colon, so only the text between the first and
                // second colon is used as the dialog parts. A segment with no colon has no
                // dialogID key.
                if(characterArray.Length > 1)
                {
                    table["dialogID"] = characterArray[0];
                    dialogArray = characterArray[1].Split('|');
                }
                else
                {
                    dialogArray = dialog.Split('|');
                }

                // Parts are mapped by position to DIALOG_FIELD. With fewer than seven parts, the
                // later keys are absent from the table. An eighth part has no tag for index 7 and
                // throws KeyNotFoundException.
                for (int i = 0; i < dialogArray.Length; i++)
                {
                    DIALOG_FIELD field = (DIALOG_FIELD)i;                    
                    table[DIALOG_DATA_FIELD_TAGS[field]] = dialogArray[i];
                }
                
                dialogData.AddItem(table);
            }

            return dialogData;
        }
        
        /// <summary>
        /// Holds the parsed dialog lines as Hashtables, in the order they appeared. AddItem uses
        /// "as", so anything that is not a Hashtable is added as a null entry.
        /// </summary>
        public class DialogData
        {
            public DialogData()
            {
                Dialogs = new List<Hashtable>();
            }

            public List<Hashtable> Dialogs { get; private set; }
            
            public void AddItem(object data)
            {
                Dialogs.Add(data as Hashtable);
            }            
        }
    }

    /// <summary>
    /// One finished race as reported in data: its ID under the same "ri" key races use, and whether
    /// it was won.
    /// </summary>
    public class CompletedRace
    {
        public string raceId;        
        public COMPLETED_RACE_STATUS raceStatus;
        
        public CompletedRace(object data)
        {            
            raceId = EB.Dot.String(GENERIC_RACE_FIELD_TAGS[RACE_FIELD.RACE_ID], data, string.Empty);
            raceStatus = EB.Dot.Bool("won", data, false) ? COMPLETED_RACE_STATUS.WON : COMPLETED_RACE_STATUS.LOST;            
        }
    }

    /// <summary>
    /// Holds race parameters parsed from a comma-separated string. Each value is either the string
    /// after the colon or bool true for a bare flag.
    /// </summary>
    public class RaceParams
    {
        readonly Dictionary<string, object> _raceParams;

        public RaceParams(string data)
        {
            _raceParams = new Dictionary<string, object>();
            // For example, "laps:3,night,mode:a:b" gives {laps: "3", night: true, mode: "a"}. An
            // empty string gives one entry with key "" set to true, and a repeated key keeps its
            // last value.
            string[] raceParams = data.Split(',');
            foreach (string param in raceParams)
            {
                string[] paramData = param.Split(':');
                if (paramData.Length > 1)
                {
                    _raceParams[paramData[0]] = paramData[1];
                }
                else
                {
                    _raceParams[paramData[0]] = true;
                }
            }
        }

        public bool HasRaceParam(string paramName)
        {
            // True for bare flags and key:value entries alike.
            return _raceParams.ContainsKey(paramName);
        }

        /// <summary>
        /// A direct cast with no conversion. Because the stored values are strings or bool true, T
        /// must be string for key:value entries and bool for bare flags;
        /// GetRaceParam&lt;int&gt;("laps") throws InvalidCastException. A missing name logs a
        /// warning and returns default(T), which is null for string and false for bool.
        /// </summary>
        public T GetRaceParam<T>(string paramName)
        {
            if (_raceParams.ContainsKey(paramName))
            {
                return (T)_raceParams[paramName];
            }

            EB.Debug.LogWarning("Could not find race param {0}", paramName);
            return default(T);
        }
    }

    /// <summary>
    /// One chapter definition, parsed field by field like RaceData, with values kept boxed in
    /// _chapterDataList.
    /// </summary>
    public class ChapterData
    {
        private Dictionary<CHAPTER_FIELD, object> _chapterDataList = new Dictionary<CHAPTER_FIELD, object>();

        public ChapterData(object data)
        {
            foreach (CHAPTER_FIELD field in Enum.GetValues(typeof(CHAPTER_FIELD)))
            {
                switch (field)
                {
                    case CHAPTER_FIELD.CHAPTER_NAME:
                    case CHAPTER_FIELD.CHAPTER_CITY:
                        _chapterDataList[field] = EB.Dot.String(CHAPTER_FIELD_TAGS[field], data, string.Empty);
                        break;                                                                        
                    case CHAPTER_FIELD.CHAPTER_STATUS:						
                        // An unrecognised status logs an error and becomes LOCKED.
                        _chapterDataList[field] = GetChapterStatus(EB.Dot.String(CHAPTER_FIELD_TAGS[field], data, string.Empty));                    
                        break;                    
                    case CHAPTER_FIELD.CHAPTER_COUNT:
                    case CHAPTER_FIELD.CHAPTER_RACE_INDEX:
                        _chapterDataList[field] = EB.Dot.Integer(CHAPTER_FIELD_TAGS[field], data, 0);
                        break;                    
                    case CHAPTER_FIELD.CHAPTER_RACE_INFOS:
                        // A missing array defaults to an empty ArrayList, which gives an empty
                        // race-info list.
                        _chapterDataList[field] = GetChapterRaceInfo(EB.Dot.Array(CHAPTER_FIELD_TAGS[field], data, new ArrayList()));                    
                        break;
                    case CHAPTER_FIELD.CHAPTER_CLASS_REQ:
                        // Defaults to class 1 when the key is missing.
                        _chapterDataList[field] = EB.Dot.Integer(CHAPTER_FIELD_TAGS[field], data, 1);
                        break;                                                           
                    case CHAPTER_FIELD.CHAPTER_REWARDS:                        
                        List<RedeemerItem> redeemers = EB.Dot.List(CHAPTER_FIELD_TAGS[field], data, new List<RedeemerItem>());
                        _chapterDataList[field] = redeemers;
                        break;
                    case CHAPTER_FIELD.CHAPTER_BANNER:
                        _chapterDataList[field] = EB.Dot.String(CHAPTER_FIELD_TAGS[field], data, string.Empty);
                        break;
                    case CHAPTER_FIELD.CHAPTER_GACHA_REWARD:
                        _chapterDataList[field] = EB.Dot.String(CHAPTER_FIELD_TAGS[field], data, string.Empty);
                        break;
                }
            }
        }

        public object GetValue(CHAPTER_FIELD chapterField)
        {
            object value = null;
            _chapterDataList.TryGetValue(chapterField, out value);
            return value;
        }

        /// <summary>
        /// Splits the chapter name on '_' and parses the second part. "chapter_3" gives 3, "a_2_b"
        /// gives 2, and "chapter" or "chapter_x" gives 0, since TryParse leaves 0 on failure.
        /// </summary>
        private int GetChapterNumber()
        {
            int chapterIndex = 0;
            object chapterName = GetValue(CHAPTER_FIELD.CHAPTER_NAME);
            if (chapterName != null)
            {
                string name = (string)chapterName;
                if (!string.IsNullOrEmpty(name))
                {
                    string[] nameData = name.Split('_');
                    if (nameData.Length >= 2)
                    {
                        int.TryParse(nameData[1], out chapterIndex); 
                    }
                }       
            }
            
            return chapterIndex;
        }

        /// <summary>
        /// ChapterTitleNumber and ChapterNum both recompute GetChapterNumber on every access.
        /// </summary>
        public int ChapterTitleNumber { get { return GetChapterNumber(); } }
        public string ChapterName { get { return (string)GetValue(CHAPTER_FIELD.CHAPTER_NAME); } }
        public string ChapterCity { get { return (string)GetValue(CHAPTER_FIELD.CHAPTER_CITY); } }
        public CHAPTER_STATUS ChapterStatus { get { return (CHAPTER_STATUS)GetValue(CHAPTER_FIELD.CHAPTER_STATUS); } }
        public int ChapterCount { get { return (int)GetValue(CHAPTER_FIELD.CHAPTER_COUNT); } }
        public int ChapterRaceIndex { get { return (int)GetValue(CHAPTER_FIELD.CHAPTER_RACE_INDEX); } }
        public int ChapterNum { get { return GetChapterNumber(); }        }
        public string ChapterCityLabel { get { return GetCityLabel(ChapterCity); } }
        public string ChapterCityTexturePath { get { return GetCityTexturePath(ChapterCity); } }        
        public List<ChapterRaceInfo> ChapterRaceInfos { get { return (List<ChapterRaceInfo>)GetValue(CHAPTER_FIELD.CHAPTER_RACE_INFOS); } }
        public int ChapterClassRequirement { get { return (int)GetValue(CHAPTER_FIELD.CHAPTER_CLASS_REQ); } }
        public List<RedeemerItem> ChapterRewards { get { return (List<RedeemerItem>)GetValue(CHAPTER_FIELD.CHAPTER_REWARDS); } }
        public string ChapterBannerPath { get { return (string)GetValue(CHAPTER_FIELD.CHAPTER_BANNER); } }
        public string ChapterGachaReward { get { return (string)GetValue(CHAPTER_FIELD.CHAPTER_GACHA_REWARD); } }

        /// <summary>
        /// Matches without case sensitivity: "started" gives ACTIVE and "completed" gives COMPLETE.
        /// Anything else, including an empty string, is logged through UnityEngine.Debug and
        /// treated as LOCKED.
        /// </summary>
        private CHAPTER_STATUS GetChapterStatus(string chapterStatus)
        {
            string statusLower = chapterStatus.ToLower();
            if (statusLower.Equals("locked"))
            {
                return CHAPTER_STATUS.LOCKED;
            }
            else if (statusLower.Equals("started"))
            {
                return CHAPTER_STATUS.ACTIVE;
            }
            else if (statusLower.Equals("completed"))
            {
                return CHAPTER_STATUS.COMPLETE;
            }

            Debug.LogError("Chapter status is not recognized - chapterStatus: " + chapterStatus);
            return CHAPTER_STATUS.LOCKED;
        }
        
        /// <summary>
        /// Input that is not an ArrayList, or an empty one, gives an empty list. Otherwise each
        /// element becomes one ChapterRaceInfo, in the same order.
        /// </summary>
        private List<ChapterRaceInfo> GetChapterRaceInfo(object raceInfos)
        {
            List<ChapterRaceInfo> chapterRaceInfos = new List<ChapterRaceInfo>();
            ArrayList raceInfoItems = raceInfos as ArrayList;
            if (raceInfoItems != null && raceInfoItems.Count > 0)
            {                
                foreach (object raceInfo in raceInfoItems)
                {                    
                    chapterRaceInfos.Add(new ChapterRaceInfo(raceInfo));
                }                
            }
            
            return chapterRaceInfos;
        }

        /// <summary>
        /// A race's name and type as listed inside a chapter. The name is the raw string; the type
        /// is parsed with RaceData.GetRaceType.
        /// </summary>
        public class ChapterRaceInfo
        {
            private Dictionary<CHAPTER_RACE_INFO_FIELDS, object> _chapterRaceInfoList = new Dictionary<CHAPTER_RACE_INFO_FIELDS, object>();

            public ChapterRaceInfo(object data)
            {
                foreach (CHAPTER_RACE_INFO_FIELDS field in Enum.GetValues(typeof(CHAPTER_RACE_INFO_FIELDS)))
                {
                    switch (field)
                    {
                        case CHAPTER_RACE_INFO_FIELDS.RACE_NAME:                            
                            _chapterRaceInfoList[field] = EB.Dot.String(CHAPTER_RACE_INFO_FIELD_TAGS[field], data, string.Empty);
                            break;
                        case CHAPTER_RACE_INFO_FIELDS.RACE_TYPE:                            
                            _chapterRaceInfoList[field] = RaceData.GetRaceType(EB.Dot.String(CHAPTER_RACE_INFO_FIELD_TAGS[field], data, string.Empty));
                            break;
                    }
                }
            }

            public string RaceName { get { return (string)GetValue(CHAPTER_RACE_INFO_FIELDS.RACE_NAME); } }
            public RACE_TYPE RaceType { get { return (RACE_TYPE)GetValue(CHAPTER_RACE_INFO_FIELDS.RACE_TYPE); } }

            public object GetValue(CHAPTER_RACE_INFO_FIELDS chapterRaceInfoField)
            {
                object value = null;
                _chapterRaceInfoList.TryGetValue(chapterRaceInfoField, out value);
                return value;
            }
        }
    }

    /// <summary>
    /// Multipliers applied to simulated race rewards. A key missing from settings gives 1.0, which
    /// leaves that reward unchanged.
    /// </summary>
    public class SimRaceSettings
    {
        public SimRaceSettings(object settings)
        {
            foreach (SIM_FIELDS field in Enum.GetValues(typeof(SIM_FIELDS)))
            {
                _simRaceMultipliers[field] = EB.Dot.Single(SIM_SETTINGS_TAGS[field], settings, 1.0f);
            }
        }

        /// <summary>
        /// Static, so every instance shares this dictionary. Constructing a new SimRaceSettings
        /// overwrites the values that all existing instances return.
        /// </summary>
        static readonly Dictionary<SIM_FIELDS, float> _simRaceMultipliers = new Dictionary<SIM_FIELDS, float>();
        
        private float GetValue(SIM_FIELDS resource)
        {
            float retVal = 1.0f;
            _simRaceMultipliers.TryGetValue(resource, out retVal);
            return retVal;
        }

        public float HCMultiplier { get { return GetValue(SIM_FIELDS.HARD_CURRENCY); } }
        public float SCMultiplier { get { return GetValue(SIM_FIELDS.SOFT_CURRENCY); } }
        public float UPMultiplier { get { return GetValue(SIM_FIELDS.UPGRADE_POINTS); } }
        public float XPMultiplier { get { return GetValue(SIM_FIELDS.XP); } }        
    }

    /// <summary>
    /// Clears the next-available races, completed results and chapters. It does not touch the
    /// original or debug race tables, or the sim settings.
    /// </summary>
    public static void Reset()
    {       
        ClearNextAvailableRaceDB(null);
        _completedRaces.Clear();
        _chapterData.Clear();        
    }

    /// <summary>
    /// Appends without checking for duplicates. SetChapterData copies the caller's list, so later
    /// changes to that list do not reach the stored chapters.
    /// </summary>
    public static void AddChapterData(ChapterData chapterData)
    {
        _chapterData.Add(chapterData);
    }

    public static void SetChapterData(List<ChapterData> chapterData)
    {
        _chapterData = new List<ChapterData>(chapterData);
    }

    /// <summary>
    /// Returns a copy of the list, so callers can reorder or remove entries without changing the
    /// stored list. The ChapterData objects themselves are shared.
    /// </summary>
    public static List<ChapterData> GetChapterData()
    {
        return new List<ChapterData>(_chapterData);
    }

    public static void SetSimRaceSettings(SimRaceSettings simRaceData)
    {
        _simRaceSettings = simRaceData;
    }

    public static SimRaceSettings GetSimRaceSettings()
    {
        return _simRaceSettings;
    }
    
    /// <summary>
    /// Returns the first ACTIVE chapter in list order, or null if there is none.
    /// </summary>
    public static ChapterData GetActiveChaperData()
    {
        List<ChapterData> chapterDataList = GetChapterData();
        ChapterData activeChapter = null;
        foreach (ChapterData chapter in chapterDataList)
        {
            if (chapter.ChapterStatus == CHAPTER_STATUS.ACTIVE)
            {
                activeChapter = chapter;
                break;
            }
        }

        return activeChapter;
    }

    /// <summary>
    /// Copies the keys into a new list, so callers can change the race table while walking the
    /// result without an enumeration error. The overload below keeps only races whose cached
    /// category matches.
    /// </summary>
    public static List<string> GetNextAvailableRaceIDList()
    {
        List<string> raceIDList = new List<string>();
        foreach (string id in _nextAvailableRaceDataDictionary.Keys)
        {
            raceIDList.Add(id);
        }

        return raceIDList;
    }
    
    public static List<string> GetNextAvailableRaceIDList(RACE_CATEGORY category)
    {
        List<string> raceIDList = new List<string>();
        foreach (string id in _nextAvailableRaceDataDictionary.Keys)
        {
            if (_nextAvailableRaceDataDictionary[id].RaceCategory == category)
            {
                raceIDList.Add(id);
            }
        }

        return raceIDList;
    }

    /// <summary>
    /// Removes only trailing carriage returns and line feeds. For example, "race1\r\n" becomes
    /// "race1", while leading or inner whitespace stays. Null or empty input gives "".
    /// </summary>
    public static string SanitizeString(string raceId)
    {
        char[] trimChars = new[] { '\r', '\n' };
        if (!string.IsNullOrEmpty(raceId))
        {
            return raceId.TrimEnd(trimChars);
        }

        return string.Empty;
    }

    /// <summary>
    /// A null argument clears everything. Otherwise wipeCategories is checked with ContainsKey, so
    /// its keys must be boxed RACE_CATEGORY values; a plain int or a string with the same meaning
    /// does not match. IDs are collected first and removed afterwards, because removing from a
    /// Dictionary while enumerating it throws.
    /// </summary>
    public static void ClearNextAvailableRaceDB(Hashtable wipeCategories = null)
    {
        if (wipeCategories == null)
        {
            _nextAvailableRaceDataDictionary.Clear();
        }
        else
        {
            List<string> removeIDs = new List<string>();            
            foreach (KeyValuePair<string, RaceData> pair in _nextAvailableRaceDataDictionary)
            {
                RaceData data = pair.Value;
                string id = pair.Key;
                RACE_CATEGORY category = data.RaceCategory;
                if (wipeCategories.ContainsKey(category))
                {
                    removeIDs.Add(id);
                }
            }

            foreach (string removeId in removeIDs)
            {
                _nextAvailableRaceDataDictionary.Remove(removeId);
            }
        }
    }

    public static void DebugClearCompleteRaceDB()
    {
        _debugEntireRaceDataDictionary.Clear();
    }

    /// <summary>
    /// Keyed by the cached RaceID, so adding a race again replaces the earlier entry. Races whose
    /// ID was missing all share the key "".
    /// </summary>
    public static void AddRaceDataToNextAvailableRaceDB(RaceData raceData)
    {                
        _nextAvailableRaceDataDictionary[raceData.RaceID] = raceData;        
    }
    
    /// <summary>
    /// The first race stored for an ID is kept unless forceUpdate is true.
    /// </summary>
    public static void AddRaceDataToOriginalRaceDB(RaceData raceData, bool forceUpdate)
    {
        if(!_originalRaceDataDictionary.ContainsKey(raceData.RaceID) || forceUpdate)
        {
            _originalRaceDataDictionary[raceData.RaceID] = raceData;
        }
    }

    /// <summary>
    /// Merges into the existing results rather than replacing them. A later entry for the same
    /// raceId overwrites an earlier one, even within one call.
    /// </summary>
    public static void UpdateCompletedRaceList(List<CompletedRace> completedRaceList)
    {
        for (int i = 0; i < completedRaceList.Count; ++i)
        {          
            _completedRaces[completedRaceList[i].raceId] = completedRaceList[i].raceStatus;
        }
    }

    /// <summary>
    /// Null or empty IDs return null. While Setup reports restarting, the original table is checked
    /// first; after that come the next-available table and then the debug table. The result is null
    /// if no table has the ID.
    /// </summary>
    public static RaceData GetRaceData(string raceId)
    {
        if(string.IsNullOrEmpty(raceId))
        {
            return null;
        }
        
        RaceData raceData = null;

        // while restarting, prefer the originally stored race data
        if(Setup.Instance != null && Setup.Instance.Restarting)
        {
            _originalRaceDataDictionary.TryGetValue(raceId, out raceData);
            if(raceData != null)
            {
                return raceData;                
            }
        }

        _nextAvailableRaceDataDictionary.TryGetValue(raceId, out raceData);
        if(raceData == null)
        {
            _debugEntireRaceDataDictionary.TryGetValue(raceId, out raceData);
        }

        return raceData;
    }

    /// <summary>
    /// For example, "docks" gives "ID_LOCATION_DOCKS". A null city throws; races and chapters store
    /// "" for a missing city, which gives "ID_LOCATION_".
    /// </summary>
    public static string GetCityLabel(string city)
    {
        return "ID_LOCATION_" + city.ToUpper();
    }

    /// <summary>
    /// For example, "Docks" gives "Bundles/UITextures/RaceSelect/map_docks_shape".
    /// </summary>
    public static string GetCityTexturePath(string city)
    {
        return "Bundles/UITextures/RaceSelect/map_" + city.ToLower() + "_shape";
    }
    
    /// <summary>
    /// Prints one line per RACE_FIELD in enum order. Values go through ToString, so collections and
    /// helper objects show their type name rather than their contents.
    /// </summary>
    public static string GetRaceInfoDebugString(RaceData raceData)
    {
        string raceInfo = string.Empty;
        foreach (RACE_FIELD field in Enum.GetValues(typeof(RACE_FIELD)))
        {
            // A null field value, such as a missing dialogue, shows as empty.
            raceInfo += field + ": " + raceData.GetValue(field) + "\n";
        }

        return raceInfo;
    }

    public static List<string> DebugGetEntireRaceIDList()
    {
        List<string> raceIDList = new List<string>();
        foreach (string id in _debugEntireRaceDataDictionary.Keys)
        {
            raceIDList.Add(id);
        }

        return raceIDList;
    }

    public static void DebugAddRaceDataToEntireRaceDB(RaceData raceData)
    {                
        // Same replace-by-RaceID rule as the next-available table. This table is emptied only by
        // DebugClearCompleteRaceDB.
        _debugEntireRaceDataDictionary[raceData.RaceID] = raceData;
    }

    /// <summary>
    /// Prints each next-available race as its ID, a divider line, then one line per RACE_FIELD in
    /// the same format as GetRaceInfoDebugString.
    /// </summary>
    public static string DebugGetNextAvailableRaceDBString()
    {
        StringBuilder raceDBInfo = new StringBuilder();
        foreach (KeyValuePair<string, RaceData> pair in _nextAvailableRaceDataDictionary)
        {
            RaceData data = pair.Value;
            raceDBInfo.Append(pair.Key);
            raceDBInfo.Append("\n-------------------\n");
            foreach (RACE_FIELD field in Enum.GetValues(typeof(RACE_FIELD)))
            {
                // Fields with a null value, such as missing dialogue, show as empty.
                raceDBInfo.Append(field.ToString() + ": " + data.GetValue(field) + "\n");
            }

            raceDBInfo.Append("\n\n\n");
        }

        return raceDBInfo.ToString();
    }

    /// <summary>
    /// Races currently offered, keyed by RaceID. Filled by AddRaceDataToNextAvailableRaceDB,
    /// filtered by ClearNextAvailableRaceDB and emptied by Reset.
    /// </summary>
    static Dictionary<string, RaceData> _nextAvailableRaceDataDictionary = new Dictionary<string, RaceData>();
    /// <summary>
    /// Every race passed to DebugAddRaceDataToEntireRaceDB. It is the last fallback in GetRaceData,
    /// and Reset does not clear it.
    /// </summary>
    static Dictionary<string, RaceData> _debugEntireRaceDataDictionary = new Dictionary<string, RaceData>();
    /// <summary>
    /// The first copy of each race unless replaced with forceUpdate. GetRaceData prefers it while
    /// restarting, and nothing in this class clears it.
    /// </summary>
    static Dictionary<string, RaceData> _originalRaceDataDictionary = new Dictionary<string, RaceData>();
    /// <summary>
    /// Win or loss result per race ID, merged by UpdateCompletedRaceList and cleared by Reset.
    /// </summary>
    static Dictionary<string, COMPLETED_RACE_STATUS> _completedRaces = new Dictionary<string, COMPLETED_RACE_STATUS>();
    /// <summary>
    /// Null until SetSimRaceSettings is called. GetSimRaceSettings returns it as is.
    /// </summary>
    static SimRaceSettings _simRaceSettings = null;
    
    /// <summary>
    /// Chapters in the order they were added or set. GetActiveChaperData relies on this order to
    /// pick the first active chapter.
    /// </summary>
    static List<ChapterData> _chapterData = new List<ChapterData>();
}
