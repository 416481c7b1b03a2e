using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Authoring data: the props that road and spline tools place along sidewalks, at fixed spacing
/// or at random spacing, from one prefab or a list of them.
/// </summary>
public class PropSet : MonoBehaviour
{
    /// <summary>
    /// Which of the spaced positions get a prop.
    /// </summary>
    public enum Frequency
    {
        UseAll,
        Alternate
    }

    /// <summary>
    /// How the next prefab is taken from a prefab list.
    /// </summary>
    public enum PopulationMethod
    {
        InOrder,
        Random,
        RandomRepeat
    }

    [System.Serializable]
    public class FixedSidewalkProp
    {
        public GameObject Prefab;
        public GameObject[] PrefabList = new GameObject[0];
        public PopulationMethod ListPopulationMethod = PopulationMethod.InOrder;
        public Frequency PlacementFrequency = Frequency.UseAll;
        public float AverageDistanceBetweenProps = 10.0f;
        public float DistanceFromEdgeOfSidewalk;
        public float HeightAdjustment;
        public bool OnlyRotateY;
        public float RotationOffsetForLeftSide;
        public float RotationOffsetForRightSide;
        public bool SkipLeftProps;
        public bool SkipRightProps;
    }

    [System.Serializable]
    public class RandomSidewalkProp
    {
        public GameObject Prefab;
        public GameObject[] PrefabList = new GameObject[0];
        public PopulationMethod ListPopulationMethod = PopulationMethod.Random;
        public float MinDistanceBetweenProps = 5.0f;
        public float MaxDistanceBetweenProps = 20.0f;
        public float MinDistanceFromEdgeOfSidewalk;
        public float MaxDistanceFromEdgeOfSidewalk;
        public float HeightAdjustment;
        public bool RandomRotation;
        public bool OnlyRotateY;
        public float MinRotationOffsetForLeftSide;
        public float MaxRotationOffsetForLeftSide;
        public float MinRotationOffsetForRightSide;
        public float MaxRotationOffsetForRightSide;
        public bool SkipLeftProps;
        public bool SkipRightProps;
    }

    public List<FixedSidewalkProp> FixedSidewalkProps = new List<FixedSidewalkProp>();
    public List<RandomSidewalkProp> RandomSidewalkProps = new List<RandomSidewalkProp>();
}
