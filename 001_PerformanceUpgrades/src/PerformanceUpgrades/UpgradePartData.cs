using System.Collections;
using System.Collections.Generic;

namespace PerformanceUpgrades
{
    /// <summary>
    /// One upgrade category of a car as the server reports it: the stage (0 is stock), the levels bought (counted
    /// over all stages; the current stage holds MinProgress to MaxProgress of them) and what the next purchase
    /// costs and brings. Once a stage's levels are full, the next purchase is the next stage, which takes a part of
    /// the next rank from the inventory.
    /// </summary>
    public class UpgradePartData
    {
        /// <summary>
        /// A stat the screens show, named after the upgrade attribute it follows (UpgradeAttributeData's names).
        /// </summary>
        public class DisplayStat
        {
            public DisplayStat(string name, float value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; private set; }
            public float Value { get; private set; }

            /// <summary>
            /// The stat's value for a car: the car's own value (0 for an attribute the car data has none of, or
            /// without car data) plus what its upgrades add.
            /// </summary>
            public static float GetStatValue(string name, CarDB.CarMetaData carMetaData, UpgradeAttributeData upgradeAttributeData)
            {
                float value = upgradeAttributeData != null ? upgradeAttributeData.GetValue(name) : 0f;
                if (carMetaData != null)
                {
                    switch (name)
                    {
                        case "torque_boost": value += carMetaData.maxTorque; break;
                        case "flywheel_delay": value += carMetaData.flywheelDelay; break;
                        case "nos_torque": value += carMetaData.nosTorque; break;
                        case "nos_duration": value += carMetaData.nosDuration; break;
                        case "redzone": value += carMetaData.redZone; break;
                        case "mass": value += carMetaData.mass; break;
                        case "launch_base_skid": value += carMetaData.baseSkidTime; break;
                    }
                }
                return value;
            }

            /// <summary>
            /// Each stat of an upgrade (its value being what the upgrade adds) from the car's value now to the
            /// value after it.
            /// </summary>
            public static List<DisplayStatDelta> CompareToExisting(CarDB.CarMetaData carMetaData, UpgradeAttributeData existing, List<DisplayStat> stats)
            {
                List<DisplayStatDelta> deltas = new List<DisplayStatDelta>();
                foreach (DisplayStat stat in stats)
                {
                    float startValue = GetStatValue(stat.Name, carMetaData, existing);
                    deltas.Add(new DisplayStatDelta(stat.Name, startValue, startValue + stat.Value));
                }
                return deltas;
            }
        }

        public class DisplayStatDelta
        {
            public DisplayStatDelta(string name, float startValue, float endValue)
            {
                Name = name;
                StartValue = startValue;
                EndValue = endValue;
            }

            public string Name { get; private set; }
            public float StartValue { get; private set; }
            public float EndValue { get; private set; }
        }

        public UpgradePartData(string carId, Hashtable data, PerformanceUpgradeManager.UPGRADE_CATEGORY category)
        {
            CarId = carId;
            Category = category;
            CurrentStage = EB.Dot.Integer("stage", data, 0);
            MaxStage = EB.Dot.Integer("maxStage", data, 0);
            CurrentProgress = EB.Dot.Integer("progress", data, 0);
            MinProgress = EB.Dot.Integer("minProgress", data, 0);
            MaxProgress = EB.Dot.Integer("maxProgress", data, 0);
            MaxLevels = EB.Dot.Integer("maxLevels", data, 0);
            SoftCurrencyCost = EB.Dot.Integer("sc", data, 0);
            UpgradePointCost = EB.Dot.Integer("up", data, 0);
            HardCurrencyCost = EB.Dot.Integer("hc", data, 0);
            UpgradeTime = EB.Dot.Integer("time", data, 0);
            PIIncrease = EB.Dot.Integer("pi", data, 0);
            PerformanceCost = EB.Dot.Integer("pc", data, 0);
            NextPerformanceCost = EB.Dot.Integer("npc", data, 0);
            NextStageLevelNeeded = EB.Dot.Integer("levelNeeded", data, 0);
            HasInventoryItemForNextStage = EB.Dot.Bool("hasItem", data, false);

            DisplayStats = new List<DisplayStat>();
            foreach (object stat in EB.Dot.Array("stats", data, new ArrayList()))
            {
                DisplayStats.Add(new DisplayStat(EB.Dot.String("n", stat, string.Empty), EB.Dot.Single("v", stat, 0f)));
            }
        }

        public string CarId { get; private set; }
        public PerformanceUpgradeManager.UPGRADE_CATEGORY Category { get; private set; }
        public EB.SafeInt CurrentStage { get; private set; }
        public EB.SafeInt MaxStage { get; private set; }
        public EB.SafeInt CurrentProgress { get; private set; }
        public EB.SafeInt MinProgress { get; private set; }
        public EB.SafeInt MaxProgress { get; private set; }
        public EB.SafeInt MaxLevels { get; private set; }
        public EB.SafeInt SoftCurrencyCost { get; private set; }
        public EB.SafeInt UpgradePointCost { get; private set; }
        public EB.SafeInt HardCurrencyCost { get; private set; }
        /// <summary>Seconds a mechanic works on the next purchase.</summary>
        public EB.SafeInt UpgradeTime { get; private set; }
        public EB.SafeInt PIIncrease { get; private set; }
        /// <summary>What the current stage takes of the car's stage budget (CarUpgradeState.MaxUpgradeStages).</summary>
        public EB.SafeInt PerformanceCost { get; private set; }
        public EB.SafeInt NextPerformanceCost { get; private set; }
        /// <summary>The user level the next stage needs.</summary>
        public EB.SafeInt NextStageLevelNeeded { get; private set; }
        public bool HasInventoryItemForNextStage { get; private set; }
        /// <summary>What the next purchase adds, per stat.</summary>
        public List<DisplayStat> DisplayStats { get; private set; }

        public bool NextStageExists
        {
            get { return CurrentStage < MaxStage; }
        }

        /// <summary>The current stage's levels are all bought, and a stage follows.</summary>
        public bool AtNextStage
        {
            get { return CurrentProgress >= MaxProgress && NextStageExists; }
        }

        /// <summary>At the next stage with its part in the inventory.</summary>
        public bool CanProgressToNextStage
        {
            get { return AtNextStage && HasInventoryItemForNextStage; }
        }
    }
}
