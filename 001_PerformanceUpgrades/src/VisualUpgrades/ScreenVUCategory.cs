namespace VisualUpgrades
{
    /// <summary>
    /// The categories the visual upgrades screen lists. The first ones are the CarDB categories
    /// under the same names and values; the rest are screen-only: a rim size choice per axle, and
    /// rims, rim materials and tires shown once for both axles.
    /// </summary>
    public static class ScreenVUCategory
    {
        public enum SCREEN_CATEGORY
        {
            BODY_PAINT = (int)CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT,
            DECAL_BODY = (int)CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY,
            DECAL_HOOD = (int)CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD,
            VINYL = (int)CarDB.VISUAL_UPGRADE_CATEGORY.VINYL,
            UNDERGLOW = (int)CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW,
            SPOILER = (int)CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER,
            SPOILER_MATERIAL = (int)CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL,
            RIM_FRONT = (int)CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT,
            RIM_MATERIAL_FRONT = (int)CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT,
            RIM_REAR = (int)CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR,
            RIM_MATERIAL_REAR = (int)CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR,
            TIRE_FRONT = (int)CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT,
            TIRE_REAR = (int)CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR,
            LENSFLARE = (int)CarDB.VISUAL_UPGRADE_CATEGORY.LENSFLARE,
            BODYKIT = (int)CarDB.VISUAL_UPGRADE_CATEGORY.BODYKIT,
            RIM_FRONT_SIZE,
            RIM_REAR_SIZE,
            RIM_COMBINED,
            RIM_MATERIAL_COMBINED,
            TIRE_COMBINED
        }

        /// <summary>
        /// True when the screen category is a CarDB category itself, false for the screen-only ones.
        /// </summary>
        public static bool IsCarDBCategory(SCREEN_CATEGORY category)
        {
            switch (category)
            {
                case SCREEN_CATEGORY.RIM_FRONT_SIZE:
                case SCREEN_CATEGORY.RIM_REAR_SIZE:
                case SCREEN_CATEGORY.RIM_COMBINED:
                case SCREEN_CATEGORY.RIM_MATERIAL_COMBINED:
                case SCREEN_CATEGORY.TIRE_COMBINED:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The CarDB category that holds the screen category's parts. A size choice holds rims of
        /// its axle; a category shown once for both axles reads from the front one.
        /// </summary>
        public static CarDB.VISUAL_UPGRADE_CATEGORY ToCarDBCategory(SCREEN_CATEGORY category)
        {
            switch (category)
            {
                case SCREEN_CATEGORY.RIM_FRONT_SIZE:
                case SCREEN_CATEGORY.RIM_COMBINED:
                    return CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT;
                case SCREEN_CATEGORY.RIM_REAR_SIZE:
                    return CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR;
                case SCREEN_CATEGORY.RIM_MATERIAL_COMBINED:
                    return CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT;
                case SCREEN_CATEGORY.TIRE_COMBINED:
                    return CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT;
                default:
                    return (CarDB.VISUAL_UPGRADE_CATEGORY)category;
            }
        }

        /// <summary>
        /// Every CarDB category a part picked in the screen category goes to: both axles for the
        /// categories shown once for both, otherwise the one from ToCarDBCategory.
        /// </summary>
        public static CarDB.VISUAL_UPGRADE_CATEGORY[] GetMultipleCarDBCategories(SCREEN_CATEGORY category)
        {
            switch (category)
            {
                case SCREEN_CATEGORY.RIM_COMBINED:
                    return new CarDB.VISUAL_UPGRADE_CATEGORY[] { CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT, CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR };
                case SCREEN_CATEGORY.RIM_MATERIAL_COMBINED:
                    return new CarDB.VISUAL_UPGRADE_CATEGORY[] { CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT, CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR };
                case SCREEN_CATEGORY.TIRE_COMBINED:
                    return new CarDB.VISUAL_UPGRADE_CATEGORY[] { CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT, CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR };
                default:
                    return new CarDB.VISUAL_UPGRADE_CATEGORY[] { ToCarDBCategory(category) };
            }
        }

        /// <summary>
        /// The screen category of the same name as the CarDB category.
        /// </summary>
        public static SCREEN_CATEGORY ToScreenCategory(CarDB.VISUAL_UPGRADE_CATEGORY category)
        {
            return (SCREEN_CATEGORY)category;
        }
    }
}
