using System.Collections.Generic;

/// <summary>
/// One race's progress (Progression): its result counts and its steps, each a list of challenges
/// raced one after another (linear) and beside them (parallel), each with the rewards it gives.
/// </summary>
public class Race
{
    public enum ChallengeType
    {
        PRIZE
    }

    public class Step
    {
        public string Id;
        public List<Challenge> LinearChallenges = new List<Challenge>();
        public List<Challenge> ParallelChallenges = new List<Challenge>();
    }

    public class Challenge
    {
        // Keys of one challenge entry in the step data sent with an admin "step" redeem.
        public const string ID_KEY = "id";
        public const string TYPE_KEY = "type";

        public class Reward
        {
            public string Category;
            public string Type;
            public string Data;
            public int Quantity;
        }

        public string Id;
        public List<Reward> Rewards = new List<Reward>();
    }

    public readonly string Id;
    public int Won;
    public int Lost;
    public List<Step> Steps = new List<Step>();

    public Race(string id)
    {
        Id = id;
    }

    public Step this[int index]
    {
        get { return Steps[index]; }
    }
}
