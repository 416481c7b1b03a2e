using System;
using System.Collections;
using System.Collections.Generic;

namespace VisualUpgrades
{
    /// <summary>
    /// Wrapper around a 'VUScreenCategory' object that was serialize from Json. 
    /// Contains unique properties about the visual upgrade category to display 
    /// in the UI, and other useful information about the category.
    /// </summary>
    public class VisualUpgradeDisplayCategory
    {
        /// <summary>
        /// The visual upgrade category type, use to determine what other
        /// properties and information are relevant.
        /// </summary>
        public enum CategoryType
        {
            Category,       // type="category"
            CarDB,          // type="CarDB"
            Custom,         // type="Custom"
            SubCategory     // n/a
        }

        #region Properites

        //
        // Values that are associated with parent-child relationships.
        //
        public VisualUpgradeDisplayCategory Parent { get; private set; }
        // List of Child-categories under this category
        public List<VisualUpgradeDisplayCategory> ChildCategories { get; private set; }
        // List of categories that mutually depend on this category
        public List<VisualUpgradeDisplayCategory> Dependants { get; private set; }

        //
        // Values that come from the category Json.
        //
        public string Name { get; private set; }        // property = "name"
        public string Image { get; private set; }        // property = "image"
        public string Icon { get; private set; }        // property = "icon"
        /// <summary>
        /// Display categories have a type that correspond to the state machine
        /// this object will cause to be shown.
        /// </summary>
        public CategoryType CatType { get; private set; }     // property = "type"

        /// <summary>
        /// Display categories can depend on another visual upgrade category,
        /// named by the "requiresValid" value.
        /// </summary>
        public string RequiresValid { get; private set; }    // property = "requiresValid" 

        //
        // Flags for newness / sale items
        //
        public bool IsOnSale = false;
        public bool IsNew = false;

        /// <summary>
        /// Constructor to expose on 'Other' category.
        /// </summary>
        public VisualUpgradeDisplayCategory(string name, string image)
        {
            // Only used to make the fake subcategory tiles for a CarDB category; Parent is left
            // null, so GetVUCategory on this node falls back to BODYKIT.
            Name = name;
            Image = image;
            CatType = CategoryType.SubCategory;
            ChildCategories = new List<VisualUpgradeDisplayCategory>();
        }

        /// <summary>
        /// Constructor to expose on 'Other' category.
        /// </summary>
        public VisualUpgradeDisplayCategory(string name, string image, VisualUpgradeDisplayCategory parent)
        {
            Name = name;
            Image = image;
            CatType = CategoryType.SubCategory;
            ChildCategories = new List<VisualUpgradeDisplayCategory>();
            Parent = parent;
        }

        /// <summary>
        /// Constructor to expose the Visual Upgrades Json.
        /// </summary>
        public VisualUpgradeDisplayCategory(Hashtable jsonObject, VisualUpgradeDisplayCategory parent)
        {
            Parent = parent;
            Name = EB.Dot.String("name", jsonObject, String.Empty);
            Image = EB.Dot.String("image", jsonObject, String.Empty);
            Icon = EB.Dot.String("icon", jsonObject, String.Empty);

            // The Json type string must match a CategoryType member name; "SubCategory" is never
            // expected here, it is only set by the other constructors.
            string type = EB.Dot.String("type", jsonObject, String.Empty);
            CatType = EB.Util.GetEnumValueFromString<CategoryType>(type);

            RequiresValid = EB.Dot.String("requiresValid", jsonObject, String.Empty);
            ChildCategories = new List<VisualUpgradeDisplayCategory>();
            // Children are built depth first before this node's own fake subcategories, so Json
            // children always come before the fake ones in ChildCategories.
            ArrayList children = EB.Dot.Array("childCategories", jsonObject, null);
            if (children != null)
            {
                for (int index = 0; index < children.Count; index++)
                {
                    Hashtable child = children[index] as Hashtable;
                    // Entries in childCategories that are not Json objects are skipped silently.
                    if (child != null)
                    {
                        ChildCategories.Add(new VisualUpgradeDisplayCategory(child, this));
                    }
                }
            }

            // This runs after Name is set, because GetVUCategory parses Name into a
            // SCREEN_CATEGORY.
            if (CatType == CategoryType.CarDB)
            {
                // Do not build sub cateogries for TWEAK category if there are no subcategories in CarDB
                var subcategories = GetSubCategoryNames();
                // GetSubCategoryNames is non-null here because a CarDB type always passes
                // HasVUCategory. A single subcategory is treated as none, so e.g. 1 subcategory
                // adds no tiles while 3 add 3.
                if (subcategories.Count > 1)
                {
                    // Fake Child Categories
                    foreach (string subcategoryName in subcategories)
                    {
                        string subcategoryThumbnailPath = Utils.GetSubCategoryTexturePath(GetVUCategory(), subcategoryName);
                        ChildCategories.Add(new VisualUpgradeDisplayCategory(subcategoryName, subcategoryThumbnailPath, parent: this));
                    }
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[VisualUpgradeDisplayCategory: Parent='{0}', Name='{1}', Image='{2}', RequiresValid={3}, CatType={4}, Subcategories={5}, Dependants={6}]",
                Parent != null ? Parent.Name : "<null>", Name, Image, RequiresValid, CatType, ChildCategories != null ? ChildCategories.Count : 0, Dependants != null ? Dependants.Count : 0);
        }

        public bool HasVUCategoryDependency()
        {
            return !String.IsNullOrEmpty(RequiresValid);
        }

        /// <summary>
        /// Call HasVUCategoryDependency first; with no RequiresValid this logs an error and returns
        /// BODYKIT, which can match a real BODYKIT category.
        /// </summary>
        public ScreenVUCategory.SCREEN_CATEGORY GetRequiredVUCategory()
        {
            if (!String.IsNullOrEmpty(RequiresValid))
            {
                return EB.Util.GetEnumValueFromString<ScreenVUCategory.SCREEN_CATEGORY>(RequiresValid);
            }

            // Wrong practice here. Call HasVUCategoryDependency() first.
            EB.Debug.LogError("Cannot get required screen category from VisualUpgradeDisplayCategory {0}. Check HasRequiredVUCategory() first.", Name);
            return ScreenVUCategory.SCREEN_CATEGORY.BODYKIT;
        }

        public bool HasVUCategory()
        {
            return CatType == CategoryType.CarDB || CatType == CategoryType.Custom;
        }

        /// <summary>
        /// Only CarDB and Custom nodes parse Name; other nodes take the first ancestor that does.
        /// BODYKIT is returned when neither exists, so it also means "unknown".
        /// </summary>
        public ScreenVUCategory.SCREEN_CATEGORY GetVUCategory()
        {
            ScreenVUCategory.SCREEN_CATEGORY cat = ScreenVUCategory.SCREEN_CATEGORY.BODYKIT;

            if (HasVUCategory())
            {
                cat = EB.Util.GetEnumValueFromString<ScreenVUCategory.SCREEN_CATEGORY>(Name);
            }
            else
            {
                // Try to get it from a parent
                for (var anc = Parent; anc != null; anc = anc.Parent)
                {
                    if (anc.HasVUCategory())
                    {
                        cat = anc.GetVUCategory();
                        break;
                    }
                }
            }

            return cat;
        }

        /// <summary>
        /// Returns null, not an empty list, when this node has no VU category; callers must check
        /// before using Count.
        /// </summary>
        private List<string> GetSubCategoryNames()
        {
            List<string> subCategoryNames = null;
            if (HasVUCategory())
            {
                subCategoryNames = new List<string>();
                var subCategories = CarDB.GetVisualUpgradeSubCategories(ScreenVUCategory.ToCarDBCategory(GetVUCategory()));
                foreach (CarDB.VisualUpgradeSubcategoryData subCategory in subCategories.Values)
                {
                    subCategoryNames.Add(subCategory.SubCategoryName);
                }
            }
            return subCategoryNames;
        }

        #endregion


        #region Static Methods

        /// <summary>
        /// Visual upgrades have dependencies.  This method builds the dependants list
        /// of every node in the tree that has them.
        /// </summary>
        /// <param name="root">The root node of the tree.</param>
        public static void BuildDependantsList(VisualUpgradeDisplayCategory root)
        {
            BuildDependantsList(root, root);
        }

        /// <summary>
        /// This search depends heavily on each node not having duplicate vuScreenCategories
        /// among its ancestors and subsequent children...  This should be true, logically.
        /// </summary>
        /// <returns>The find category.</returns>
        public static VisualUpgradeDisplayCategory Find(VisualUpgradeDisplayCategory displayCategory, ScreenVUCategory.SCREEN_CATEGORY vuScreenCat)
        {
            // Depth-first; the first match in pre-order wins, so a duplicated category deeper in
            // the tree is never returned.
            if (displayCategory.HasVUCategory() &&
                displayCategory.GetVUCategory() == vuScreenCat)
            {
                return displayCategory;
            }

            foreach (VisualUpgradeDisplayCategory item in displayCategory.ChildCategories)
            {
                var result = Find(item, vuScreenCat);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// The root itself is never checked as a provider, only its descendants; for each provider
        /// the whole tree is scanned, so the cost grows with the square of the node count.
        /// </summary>
        private static void BuildDependantsList(VisualUpgradeDisplayCategory root, VisualUpgradeDisplayCategory node)
        {
            if (node.ChildCategories != null)
            {
                // Check my child nodes 
                foreach (VisualUpgradeDisplayCategory child in node.ChildCategories)
                {
                    if (child.HasVUCategory())
                    {
                        FindDependantsList(child, root);
                    }
                    BuildDependantsList(root, child);
                }
            }
        }

        /// <summary>
        /// Walks every node under node, adding each one whose requiresValid names displayCategory's
        /// VU category. Dependants stays null when none are found.
        /// </summary>
        private static void FindDependantsList(VisualUpgradeDisplayCategory displayCategory, VisualUpgradeDisplayCategory node)
        {
            ScreenVUCategory.SCREEN_CATEGORY screenCategory = displayCategory.GetVUCategory();

            // Determine whether this node requires the displayCategory
            if (node.HasVUCategoryDependency() &&
                node.GetRequiredVUCategory() == displayCategory.GetVUCategory())
            {
                // Created lazily, so Dependants is null rather than empty for categories nothing
                // depends on.
                if (displayCategory.Dependants == null)
                {
                    displayCategory.Dependants = new List<VisualUpgradeDisplayCategory>();
                }

                displayCategory.Dependants.Add(node);
            }

            if (node.ChildCategories != null)
            {
                // Check my child nodes 
                foreach (VisualUpgradeDisplayCategory child in node.ChildCategories)
                {
                    FindDependantsList(displayCategory, child);
                }
            }
        }

        #endregion
    }
}
