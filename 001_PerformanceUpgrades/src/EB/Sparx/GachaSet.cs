/*
 * Builds a named group of gacha boxes from a server array, passing itself to each box so the box's
 * Group reads this set's name.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>A named group of gacha boxes ("base", "events", …).</summary>
    public class GachaSet
    {
        public string Name { get; private set; }
        public List<GachaBox> Boxes { get; private set; }

        public GachaSet(string name, ArrayList boxes)
        {
            Name = name;
            Boxes = new List<GachaBox>();
            foreach (object box in boxes)
            {
                // Entries keep the array's order; an entry that is not a Hashtable is passed on as
                // null.
                Boxes.Add(new GachaBox(this, box as Hashtable));
            }
        }
    }
}
