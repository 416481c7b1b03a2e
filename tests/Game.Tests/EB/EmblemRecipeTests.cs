/*
 * Checks that an emblem recipe's shape and design indices and colours come back equal after ToJson
 * and EB.JSON.Parse, and that a recipe read from an empty Hashtable or from null equals the
 * default recipe, comparing whole recipes with Assert.Equal.
 */
using System.Collections;
using UnityEngine;
using Xunit;

namespace EBTests
{
    /// <summary>A crew emblem recipe saved as JSON (EB.JSON) and read back along its keys (EB.Dot).</summary>
    public class EmblemRecipeTests
    {
        [Fact]
        public void RecipeRoundTripsThroughJson()
        {
            AllianceEmblemHelper.Recipe recipe = new AllianceEmblemHelper.Recipe();
            recipe.shapeIndex = 3;
            recipe.shapeColor = new Color(0.1f, 0.25f, 0.9f);
            recipe.designIndex = 12;
            // A channel such as 0.333 must compare equal after being written as text and parsed
            // back.
            recipe.designColor = new Color(1f, 0f, 0.333f);

            AllianceEmblemHelper.Recipe back = new AllianceEmblemHelper.Recipe(EB.JSON.Parse(recipe.ToJson()));

            Assert.Equal(recipe, back);
        }

        [Fact]
        public void MissingKeysGiveTheDefaultRecipe()
        {
            Assert.Equal(new AllianceEmblemHelper.Recipe(), new AllianceEmblemHelper.Recipe(new Hashtable()));
            Assert.Equal(new AllianceEmblemHelper.Recipe(), new AllianceEmblemHelper.Recipe((object)null));
        }
    }
}
