/*
 * Naming and serialization helpers for alliance emblems. GetEmblemSpriteName joins an element
 * type's base name with an index, and GetEmblemFullSpritePath prefixes that name with the design
 * texture folder. Recipe holds the shape and design indexes and colours and converts to and from a
 * Hashtable keyed by short tags. Only the red, green and blue channels are stored, and a recipe
 * read back gets alpha 1.
 */
using System;
using System.Collections;
using EB.Sparx;

public class AllianceEmblemHelper
{
	public enum ElementType
	{
		BORDER = 0,
		SHAPE,
		GLASS,
		DESIGN
	}

    public const string EMBLEM_BORDER = "emblem_border";
    public const string EMBLEM_SHAPE = "emblem_shape";
    public const string EMBLEM_GLASS = "emblem_glass";
    public const string EMBLEM_DESIGN = "emblem_design";
	
	public const int INVALID_DIVISION = -1;

	public class Recipe
	{
		public const string SHAPE_INDEX_TAG					= "si";
		public const string SHAPE_COLOR_RED_TAG				= "scr";
		public const string SHAPE_COLOR_GREEN_TAG			= "scg";
		public const string SHAPE_COLOR_BLUE_TAG			= "scb";
		public const string DESIGN_INDEX_TAG				= "di";
		public const string DESIGN_COLOR_RED_TAG			= "dcr";
		public const string DESIGN_COLOR_GREEN_TAG			= "dcg";
		public const string DESIGN_COLOR_BLUE_TAG			= "dcb";
	
		/// <summary>
		/// Every constructor overwrites these -1 initializers.
		/// </summary>
		public int shapeIndex				= -1;
		public UnityEngine.Color shapeColor;
		public int designIndex				= -1;
		public UnityEngine.Color designColor;

		public Recipe()
		{
			shapeIndex	= 1;
			shapeColor 	= UnityEngine.Color.white;
			designIndex	= 1;
			designColor = UnityEngine.Color.white;
		}

		public Recipe(object obj)
		{
			// Any key missing from obj falls back to index 1 or channel 1. A table with none of
			// the keys therefore yields the same white recipe as the parameterless constructor.
			shapeIndex =  EB.Dot.Integer(Recipe.SHAPE_INDEX_TAG, obj, 1);
			shapeColor = new UnityEngine.Color(EB.Dot.Single(Recipe.SHAPE_COLOR_RED_TAG,   obj, 1f),
		                                       EB.Dot.Single(Recipe.SHAPE_COLOR_GREEN_TAG, obj, 1f),
		                                       EB.Dot.Single(Recipe.SHAPE_COLOR_BLUE_TAG,  obj, 1f));
			designIndex = EB.Dot.Integer(Recipe.DESIGN_INDEX_TAG,       obj, 1);
			designColor = new UnityEngine.Color(EB.Dot.Single(Recipe.DESIGN_COLOR_RED_TAG,   obj, 1f),
			                                    EB.Dot.Single(Recipe.DESIGN_COLOR_GREEN_TAG, obj, 1f),
			                                    EB.Dot.Single(Recipe.DESIGN_COLOR_BLUE_TAG,  obj, 1f));
		}

		public Recipe(Recipe lhs)
		{
			// Color is a struct, so the copy's colours are independent of lhs.
			shapeIndex = lhs.shapeIndex;
			shapeColor = lhs.shapeColor;
			designIndex = lhs.designIndex;
			designColor = lhs.designColor;
		}

		public override bool Equals (object obj)
		{
			Recipe rhs = obj as Recipe;
			// Two recipes are equal when all four fields match, and anything other than a Recipe
			// is never equal.
			if (rhs != null && 
			    shapeIndex      == rhs.shapeIndex		&&
			    shapeColor      == rhs.shapeColor		&&
			    designIndex     == rhs.designIndex		&&
			    designColor     == rhs.designColor)
			{
				return true;
			}

			return false;
		}

		public Hashtable ToHashtable()
		{
			Hashtable data = new Hashtable();
			
			// Alpha is not written, so any alpha other than 1 is lost in a round trip.
			data[Recipe.SHAPE_INDEX_TAG] 		= shapeIndex;
			data[Recipe.SHAPE_COLOR_RED_TAG] 	= shapeColor.r;
			data[Recipe.SHAPE_COLOR_GREEN_TAG] 	= shapeColor.g;
			data[Recipe.SHAPE_COLOR_BLUE_TAG] 	= shapeColor.b;
			data[Recipe.DESIGN_INDEX_TAG]	 	= designIndex;
			data[Recipe.DESIGN_COLOR_RED_TAG]  	= designColor.r;
			data[Recipe.DESIGN_COLOR_GREEN_TAG] = designColor.g;
			data[Recipe.DESIGN_COLOR_BLUE_TAG]  = designColor.b;
			
			return data;
		}

		public string ToJson()
		{
			return EB.JSON.Stringify(ToHashtable());
		}
	}

	public static string GetEmblemSpriteName(ElementType elementType, int index)
	{
        string baseName = string.Empty;
		switch (elementType)
		{
		case ElementType.BORDER:	baseName = EMBLEM_BORDER; break;
		case ElementType.SHAPE:		baseName = EMBLEM_SHAPE; break;
		case ElementType.GLASS:		baseName = EMBLEM_GLASS; break;
		case ElementType.DESIGN:	baseName = EMBLEM_DESIGN; break;
		default:
			UnityEngine.Debug.LogError("Unsupported element type");
			break;
		}
		// For example, SHAPE with 2 gives "emblem_shape2". An unsupported type logs an error and
		// returns just the number as text.
		return baseName + index;
	}

	public static string GetEmblemDesignBaseTexturePath()
	{
		return "Bundles/UITextures/CrewEmblemDesigns/";
	}

	public static string GetEmblemFullSpritePath(ElementType elementType, int index)
	{
		return GetEmblemDesignBaseTexturePath() + GetEmblemSpriteName(elementType, index);
	}
	
}
