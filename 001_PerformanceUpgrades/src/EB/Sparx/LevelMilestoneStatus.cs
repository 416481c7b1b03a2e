/*
 * Turns the server's list of milestone tables into LevelMilestone objects, kept in the order the
 * list gives them.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>Every level reward, by category and then level.</summary>
    public class LevelMilestoneStatus
    {
        public readonly List<LevelMilestone> milestones = new List<LevelMilestone>();

        public LevelMilestoneStatus(ArrayList data)
        {
            foreach (object milestone in data)
            {
                // An entry that is not a Hashtable is passed on to LevelMilestone as null.
                milestones.Add(new LevelMilestone(milestone as Hashtable));
            }
        }
    }
}
