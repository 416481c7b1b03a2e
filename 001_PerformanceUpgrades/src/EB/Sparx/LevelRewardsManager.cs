using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The player's levels in the levelled resources ("xp", "rp"), the rewards of each level
    /// (milestones) and the level-ups not yet shown. The login data ("levelrewards") holds them;
    /// when a levelled resource changes the manager asks the server again (GET
    /// /levelrewards/status), whose answer also brings the levels reached since, with their rewards.
    /// </summary>
    public class LevelRewardsManager : SubSystem
    {
        public LevelRewardsStatus Status { get; private set; }
        public LevelMilestoneStatus MilestoneStatus { get; private set; }
        public List<LevelUpNode> LevelUpQueue { get; private set; }

        public override void Initialize(Config config)
        {
            Status = new LevelRewardsStatus(new ArrayList());
            MilestoneStatus = new LevelMilestoneStatus(new ArrayList());
            LevelUpQueue = new List<LevelUpNode>();
            Hub.ResourcesManager.OnResourceChange += OnResourceChange;
        }

        public override void Connect()
        {
            Apply(Dot.Object("levelrewards", Hub.LoginManager.LoginData, new Hashtable()));
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
            if (isLogout)
            {
                LevelUpQueue.Clear();
            }
        }

        public override void Async(string message, object payload)
        {
        }

        /// <summary>Takes the first level-up of the category off the queue; null when there is none.</summary>
        public LevelUpNode GetNextLevelUp(string category)
        {
            LevelUpNode node = LevelUpQueue.Find(n => n.Category == category);
            if (node != null)
            {
                LevelUpQueue.Remove(node);
            }
            return node;
        }

        /// <summary>0 for a resource that has no levels.</summary>
        public int GetLevel(string name)
        {
            LevelRewardsType type = Status.Types.Find(t => t.Name == name);
            return type != null ? type.Level : 0;
        }

        void OnResourceChange(ResourcesStatus changed)
        {
            if (State != SubSystemState.Connected || !changed.Types.Exists(r => Status.Types.Exists(t => t.Name == r.Name)))
            {
                return;
            }
            Hub.ApiEndPoint.Service(Hub.ApiEndPoint.Get("/levelrewards/status"), response =>
            {
                if (response.sucessful)
                {
                    Apply(response.hashtable);
                }
                else
                {
                    EB.Debug.LogWarning("Level rewards refresh failed: " + response.error);
                }
            });
        }

        void Apply(Hashtable data)
        {
            Status = new LevelRewardsStatus(Dot.Array("types", data, new ArrayList()));
            MilestoneStatus = new LevelMilestoneStatus(Dot.Array("milestones", data, new ArrayList()));
            foreach (object levelUp in Dot.Array("levelups", data, new ArrayList()))
            {
                LevelUpQueue.Add(new LevelUpNode(levelUp as Hashtable));
            }
        }
    }
}
