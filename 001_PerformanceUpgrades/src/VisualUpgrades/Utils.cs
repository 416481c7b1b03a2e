/*
 * Maps each visual-upgrade screen category to a texture path in the category icon folder.
 * GetCategoryTexturePath is the base lookup. The sub-category and small-icon methods build their
 * results by adding suffixes to it, so changing a base path changes their results too. A category
 * with no case logs an error and yields an empty base, which the other methods still suffix.
 */
using System;
using UnityEngine;

namespace VisualUpgrades
{
    public static class Utils
    {
        /// <summary>
        /// Several categories share one base path, so the same icon can appear for related
        /// categories.
        /// </summary>
        public static string GetCategoryTexturePath(ScreenVUCategory.SCREEN_CATEGORY category)
        {
            // This stays empty when the default case runs, so callers get "" rather than null.
            string iconPath = string.Empty;

            switch (category)
            {
                case ScreenVUCategory.SCREEN_CATEGORY.BODYKIT:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_bodykit";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.BODY_PAINT:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_body";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.DECAL_BODY:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_decal_body";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.DECAL_HOOD:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_decal_hood";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.LENSFLARE:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_lensflare";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT:
                // Front and combined rims share the plain rim icon, while rear rims have their
                // own.
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_COMBINED:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_rim";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_REAR:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_rim_rear";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_FRONT:
                // The front, rear and combined material categories all resolve to one material
                // icon here.
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_REAR:
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_COMBINED:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_rim_material";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT_SIZE:
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_REAR_SIZE:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_rim_size";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.SPOILER:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_spoiler";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.SPOILER_MATERIAL:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_spoiler_material";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.TIRE_FRONT:
                case ScreenVUCategory.SCREEN_CATEGORY.TIRE_COMBINED:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_tire_front";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.TIRE_REAR:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_tire_rear";
                    break;
                case ScreenVUCategory.SCREEN_CATEGORY.VINYL:
                    iconPath = "Bundles/UITextures/VUIcons/categoryicons/vu_icon_vinyl";
                    break;
                default:
                    // The error is only logged, not thrown, so execution continues and returns the
                    // empty path.
                    EB.Debug.LogError("No iconPath defined for ScreenVUCategory.SCREEN_CATEGORY '{0}'", category);
                    break;
            }

            return iconPath;
        }

        public static string GetSubCategoryTexturePath(ScreenVUCategory.SCREEN_CATEGORY category, string subCategory)
        {
            // For example, BODYKIT with "Front" gives ".../vu_icon_bodykit_front". A null
            // subCategory throws on ToLower. An unmapped category gives just "_front".
            return GetCategoryTexturePath(category) + "_" + subCategory.ToLower();
        }

        public static string GetCategoryIconPath(ScreenVUCategory.SCREEN_CATEGORY category)
        {
            // Front and rear rim materials have their own small icons because their shared base
            // path cannot tell them apart. RIM_MATERIAL_COMBINED takes the default branch.
            switch (category)
            {
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_FRONT:
                    return "Bundles/UITextures/VUIcons/categoryicons/vu_icon_rim_front_material_sml";
                case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_REAR:
                    return "Bundles/UITextures/VUIcons/categoryicons/vu_icon_rim_rear_material_sml";
                default:
                    // For example, SPOILER gives ".../vu_icon_spoiler_sml", and
                    // RIM_MATERIAL_COMBINED gives ".../vu_icon_rim_material_sml".
                    return GetCategoryTexturePath(category) + "_sml";
            }
        }
    }
}
