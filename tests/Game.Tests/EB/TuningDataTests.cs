/*
 * Feeds the game's tuning deserializers one record parsed from JSON and some hand-built
 * Hashtables. The tests check which short keys fill which fields, and that a wrong value type or
 * null input gives no record at all.
 */
using System.Collections;
using Xunit;

namespace EBTests
{
    /// <summary>The server's tuning records, read through EB.JSON and EB.Serialization by the game's API classes.</summary>
    public class TuningDataTests
    {
        [Fact]
        public void VisualUpgradeRecordFillsTheTaggedFields()
        {
            // The keys map to the fields asserted below: id to name, vuc to category, l to locked,
            // sb to style bonus and so to screen order. "extra" fills nothing, and with no texture
            // key the path stays null.
            object data = EB.JSON.Parse("{\"id\":\"spoiler_3\",\"vuc\":4,\"l\":true,\"sb\":2.5,\"so\":7,\"extra\":1}");

            VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes vu = VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes.DeserializeData(data);

            Assert.Equal("spoiler_3", vu.visualUpgradeName);
            Assert.Equal(4, vu.visualUpgradeCategory);
            Assert.True(vu.visualUpgradeLocked);
            Assert.Equal(2.5f, vu.visualUpgradeStyleBonus);
            Assert.Equal(7, vu.visualUpgradeUIScreenOrder);
            Assert.Null(vu.visualUpgradeTexturePath);
        }

        [Fact]
        public void CarRecordWithAWrongValueGivesNoRecord()
        {
            Assert.NotNull(CarTuningSparxAPI.CarTuningAttributes.DeserializeData(new Hashtable { { "id", "car_a" }, { "pi", 410L } }));
            // The same pi key that is accepted as a long makes the whole record null when it holds
            // a string.
            Assert.Null(CarTuningSparxAPI.CarTuningAttributes.DeserializeData(new Hashtable { { "id", "car_a" }, { "pi", "fast" } }));
            Assert.Null(CarTuningSparxAPI.CarTuningAttributes.DeserializeData(null));
        }
    }
}
