using UnityEngine;
using System.Collections;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class AiSpline : MonoBehaviour
{
    [System.Serializable]
    public class Lane
    {
        public float Length;
        public float Offset;
        public Color LaneColor;
        public CBSpline Spline;
        public AiSpline ParentAiSpline;
        public bool Draw = true;

        public float SetOffset
        {
            get
            {
                return Offset;
            }

            set
            {
                float previousValue = Offset;
                Offset = value;

                if (Offset != previousValue)
                {
                    ParentAiSpline.FixSpline();
                }
            }
        }
    }

    [System.Serializable]
    public class Exit
    {
        public bool affectRacers;
        public bool affectTraffic;

        public int fromLane;
        public float fromTime;
        public AiSpline fromSpline;

        public bool setAllLanes;
        public int toLane;
        public float toTime;
        public AiSpline toSpline;

        public int laneOffset;
        public bool lastTrafficSpline;

        public SetSplineLaneTime.Type type;
    }
    public enum TYPE { STREET, DRAG, DRIFT }

    [HideInInspector]
    public float _time;
    public bool _drawDebugInfo;

    public Lane MainLane;
    public Lane[] Lanes;

    public List<Exit> _exits = new List<Exit>();

    public TYPE _splineType = TYPE.STREET;

    [HideInInspector]
    public GameObject _testObject;
    [HideInInspector]
    public float _testObjectTime;

    [HideInInspector]
    public GameObject[] _roadNodeList;
    public float _tangentOffsetMultiplier = 1.4f;
    [HideInInspector]
    public bool _updateLive = true;
    [HideInInspector]
    public Color[] _laneColorList = new Color[] { Color.red, Color.blue, Color.green, Color.magenta, Color.cyan, Color.white, Color.grey };
    private float _timeIncrement;

    [HideInInspector]
    public GameObject _propsParentObject;
    [HideInInspector]
    public PropSet _nodePropSet;
    [HideInInspector]
    public PropSet _splinePropSet;

    public List<AiCubicBezSplineNode> _cubicBezNodes;

    private float _distancePerPoint = 1.0f;
    private float[] _distancePerPointByType = { 2.0f, 2.0f, 1.0f};
    private bool _createdSplines = false;

    [SerializeField] private int _id;
    public float[] _laneLengths;

    public int _opponentStartLane = 1;
    public int _playerStartLane = 2;
    public int[] _trafficLanes = { 0, 1, 2, 3 };
    private bool _splinesNormalized = false;
    private bool _initialized = false;

    public float[] DistancePerPointByType
    {
        get { return _distancePerPointByType; }
    }

    public int Id
    {
        get { return _id; }
    }

    public bool Initialized
    {
        get { return _initialized; }
    }

    void Awake()
    {
        MainLane.LaneColor = Color.yellow;
    }

    public void NormalizeSplinesAsync()
    {
        if (!_splinesNormalized)
        {
            StartCoroutine(NormalizeSplinesCoroutine());
	    _splinesNormalized = true;
        }
    }

    void Start()
    {
        Initialize();

        EB.Debug.LogWarning("Looking for RaceDB entry: " + Profile.Instance.CurrentRaceId);
        RaceDB.RaceData raceData = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);
        _timeIncrement = 1.0f / SplineLength;
        if (raceData == null)
        {
            EB.Debug.LogError("CAN NOT FIND RACEDB ENTRY");
        }
        if (raceData != null)
        {
            RaceDB.RACE_TYPE currentRace = raceData.RaceType;
            switch (currentRace)
            {
                case RaceDB.RACE_TYPE.STATHAM:
                    _timeIncrement = 0.25f / SplineLength;
                    break;
            }
        }
    }

    public float TimeToDistance(float time)
    {
        return time * SplineLength;
    }

    public float DistanceToTime(float distance)
    {
        return DistanceToTime(distance, -1);
    }

    public float DistanceToTime(float distance, int lane)
    {
        float timeInSpline = distance / SplineLength;

        return timeInSpline;
    }

    public float TimeIncrement
    {
        get
        {
            if (_timeIncrement == Mathf.Infinity)
            {
                Debug.LogError("TIME INCREMENT IS INFINITY!!");
                _timeIncrement = 0.5f / SplineLength;
            }
            return _timeIncrement;
        }

        set
        {
            _timeIncrement = value;
        }
    }

    public Vector3 GetExactPosition(float time)
    {
        return GetExactPosition(time, -1);

    }
    public Vector3 GetExactPosition(float time, int lane)
    {
        if (lane == -1)//not lane 
        {
            return MainLane.Spline.ExpensiveInterp(Mathf.Clamp01(time));
        }
        else
        {
            if (Lanes[lane].Spline != null)
            {
                return Lanes[lane].Spline.ExpensiveInterp(Mathf.Clamp01(time));
            }
            else
            {
                return Vector3.zero;
            }
        }
    }

    public Vector3 GetPosition(float time)
    {
        return GetPosition(time, -1);

    }

    public Vector3 GetPosition(float time, int lane)
    {
        if (lane > Lanes.Length - 1) lane = Lanes.Length - 1;
        if (lane == -1)//not lane 
        {
            if (time <= 1.0f)
            {
                return MainLane.Spline.Interp(Mathf.Clamp01(time));
            }
            else
            {
                return MainLane.Spline.Interp(1.0f) + GetForward(1.0f) * MainLane.Spline.length * (time - 1.0f);
            }
        }
        else
        {
            if (lane > Lanes.Length - 1)
            {
                lane = Lanes.Length - 1;
            }
            if (Lanes[lane] == null)
            {
                Debug.LogError("LANE DOES NOT EXIST!");
                return Vector3.zero;
            }
            if (Lanes[lane].Spline != null)
            {
                if (time <= 1.0f)
                {
                    return Lanes[lane].Spline.Interp(Mathf.Clamp01(time));
                }
                else
                {
                    return Lanes[lane].Spline.Interp(1.0f) + GetForward(1.0f) * Lanes[lane].Spline.length * (time - 1.0f);
                }
            }
            else
            {
                EB.Debug.LogWarning("Lane: " + lane + " of spline: " + name + " doesn't exist!");
                return Vector3.zero;
            }
        }
    }

    public Vector3 GetForward(float time)
    {
        return GetForward(time, -1);

    }
    public Vector3 GetForward(float time, int lane)
    {
        if (lane == -1) // not lane
        {
            return MainLane.Spline.Forward(time);
        }
        else
        {
            lane = Mathf.Clamp(lane, 0, Lanes.Length - 1);
            return Lanes[lane].Spline.Forward(time);
        }
    }

    private void RepopulateSplineList()
    {
        if (MainLane == null)
        {
            MainLane = new Lane();
        }
        MainLane.LaneColor = Color.yellow;
        MainLane.Spline = new CBSpline();
        MainLane.Spline.sections = new List<CubicBez>();
        for (int i = 0; i < Lanes.Length; i++)
        {
            if (Lanes[i].Spline == null)
            {
                Lanes[i].Spline = new CBSpline();
            }
            Lanes[i].Spline.sections = new List<CubicBez>();
        }
    }

    #region PROPS
    public void PopulateProps()
    {
        if (Lanes.Length == 0)
        {
            return;
        }
        if (_propsParentObject != null)
        {
            DestroyImmediate(_propsParentObject);
        }
        _propsParentObject = new GameObject("SplineProps");
        Transform parentTransform = EB.Util.GetObjectExactMatch(transform.parent.gameObject, "z_unmerged").transform;

        _propsParentObject.transform.parent = parentTransform;
        _propsParentObject.transform.localPosition = Vector3.zero;
        _propsParentObject.transform.localEulerAngles = Vector3.zero;

        int iteratorCount = 0;
        if (MainLane.Spline.length == 0)
        {
            EB.Debug.LogWarning("Cannot populate props on spline: " + name + " with length 0.0f");
            return;
        }

        GameObject transformToUse = _propsParentObject;

        float lengthOfLeftSpline = Lanes[0].Spline.length;
        float lengthOfRightSpline = Lanes[Lanes.Length - 1].Spline.length;

	    foreach (PropSet.FixedSidewalkProp sidewalkProp in _splinePropSet.FixedSidewalkProps)
        {

            iteratorCount = 0;
            int distanceBetweenProps = (int)(((lengthOfLeftSpline + lengthOfRightSpline) / 2) / sidewalkProp.AverageDistanceBetweenProps);
            distanceBetweenProps = Mathf.Clamp(distanceBetweenProps, 0, 1000);
            float distancePerIteration = lengthOfLeftSpline / (float)distanceBetweenProps;
            GameObject prefabToUse = sidewalkProp.Prefab;

            if (!sidewalkProp.SkipLeftProps)
            {
                for (int i = 1; i < distanceBetweenProps; i++)
                {
                    bool allowed = true;
                    switch (sidewalkProp.PlacementFrequency)
                    {
                        case PropSet.Frequency.UseAll:
                            //leave as is!
                            break;
                        case PropSet.Frequency.Alternate:
                            if (i % 2 == 0)
                            {
                                allowed = false;
                            }
                            break;
                    }
                    if (allowed)
                    {
                        if (sidewalkProp.PrefabList != null && sidewalkProp.PrefabList.Length > 0)
                        {
                            prefabToUse = GetNextPrefabFromList(sidewalkProp.PrefabList, sidewalkProp.ListPopulationMethod, ref iteratorCount);
                        }

                        if (prefabToUse == null)
                        {
                            continue;
                        }
                        GameObject prop = (GameObject)Instantiate(prefabToUse);
                        prop.transform.parent = transformToUse.transform;
                        float timeInSplineForProp = i * distancePerIteration / lengthOfLeftSpline;

                        prop.transform.position = GetPosition(timeInSplineForProp, 0);
                        prop.transform.forward = GetForward(timeInSplineForProp, 0);
                        prop.transform.position = prop.transform.TransformPoint(new Vector3(-sidewalkProp.DistanceFromEdgeOfSidewalk, 0, 0));

                        if (sidewalkProp.OnlyRotateY)
                        {
                            prop.transform.eulerAngles = new Vector3(0, prop.transform.eulerAngles.y, 0);
                        }

                        prop.transform.RotateAround(prop.transform.position, prop.transform.up, sidewalkProp.RotationOffsetForLeftSide);

                        RaycastHit hit;

                        if (Physics.Raycast(prop.transform.position + new Vector3(0, 2, 0), Vector3.down, out hit, 3.0f))
                        {
                            prop.transform.position = hit.point;
                            Vector3 normal = hit.normal;

                            Quaternion rot = Quaternion.FromToRotation(Vector3.up, normal);
                            prop.transform.rotation = rot * Quaternion.Euler(0, prop.transform.eulerAngles.y, 0);
                        }

                        prop.transform.position += new Vector3(0, sidewalkProp.HeightAdjustment, 0);
                    }
                }
            }

            distancePerIteration = lengthOfRightSpline / (float)distanceBetweenProps;
            // Right sidewalkPolys
            if (!sidewalkProp.SkipRightProps)
            {
                for (int i = 1; i < distanceBetweenProps; i++)
                {
                    bool allowed = true;
                    switch (sidewalkProp.PlacementFrequency)
                    {
                        case PropSet.Frequency.UseAll:
                            //leave as is!
                            break;
                        case PropSet.Frequency.Alternate:
                            if (i % 2 == 1)
                            {
                                allowed = false;
                            }
                            break;
                    }
                    if (allowed)
                    {
                        if (sidewalkProp.PrefabList != null && sidewalkProp.PrefabList.Length > 0)
                        {
                            prefabToUse = GetNextPrefabFromList(sidewalkProp.PrefabList, sidewalkProp.ListPopulationMethod, ref iteratorCount);
                        }

                        if (prefabToUse == null)
                        {
                            continue;
                        }

                        GameObject prop = (GameObject)Instantiate(prefabToUse);
                        prop.transform.parent = transformToUse.transform;
                        float timeInSplineForProp = i * distancePerIteration / lengthOfRightSpline;
                        prop.transform.position = GetPosition(timeInSplineForProp, Lanes.Length - 1);
                        prop.transform.forward = GetForward(timeInSplineForProp, Lanes.Length - 1);
                        prop.transform.position = prop.transform.TransformPoint(new Vector3(sidewalkProp.DistanceFromEdgeOfSidewalk, 0, 0));

                        if (sidewalkProp.OnlyRotateY)
                        {
                            prop.transform.eulerAngles = new Vector3(0, prop.transform.eulerAngles.y, 0);
                        }

                        prop.transform.RotateAround(prop.transform.position, prop.transform.up, -sidewalkProp.RotationOffsetForRightSide);

                        RaycastHit hit;

                        if (Physics.Raycast(prop.transform.position + new Vector3(0, 2, 0), Vector3.down, out hit, 3.0f))
                        {
                            prop.transform.position = hit.point;
                            Vector3 normal = hit.normal;

                            Quaternion rot = Quaternion.FromToRotation(Vector3.up, normal);
                            prop.transform.rotation = rot * Quaternion.Euler(0, prop.transform.eulerAngles.y, 0);
                        }

                        prop.transform.position += new Vector3(0, sidewalkProp.HeightAdjustment, 0);
                    }
                }
            }
        }
        #region RANDOMS
        foreach (PropSet.RandomSidewalkProp randomProp in _splinePropSet.RandomSidewalkProps)
        {
            iteratorCount = 0;
            GameObject prefabToUse = randomProp.Prefab;

            if (!randomProp.SkipLeftProps)
            {
                float distanceGathered = 0;
                while (distanceGathered < lengthOfLeftSpline)
                {
                    float distanceForProp = Random.Range(randomProp.MinDistanceBetweenProps, randomProp.MaxDistanceBetweenProps);
                    distanceGathered += distanceForProp;

                    if (distanceGathered <= lengthOfLeftSpline)
                    {
                        if (randomProp.PrefabList.Length > 0)
                        {
                            prefabToUse = GetNextPrefabFromList(randomProp.PrefabList, randomProp.ListPopulationMethod, ref iteratorCount);
                        }

                        if (prefabToUse == null)
                        {
                            continue;
                        }
                        GameObject prop = (GameObject)Instantiate(prefabToUse);
                        prop.transform.parent = transformToUse.transform;
                        float timeInSplineForProp = distanceGathered / lengthOfLeftSpline;

                        prop.transform.position = GetPosition(timeInSplineForProp, 0);
                        prop.transform.forward = GetForward(timeInSplineForProp, 0);
                        prop.transform.position = prop.transform.TransformPoint(new Vector3(-Random.Range(randomProp.MinDistanceFromEdgeOfSidewalk, randomProp.MaxDistanceFromEdgeOfSidewalk), 0, 0));

                        if (randomProp.RandomRotation)
                        {
                            if (randomProp.OnlyRotateY)
                            {
                                prop.transform.eulerAngles = new Vector3(0, Random.Range(0, 360), 0);
                            }
                            else
                            {
                                prop.transform.RotateAround(prop.transform.position, prop.transform.up, Random.Range(0, 360));
                            }
                        }

                        prop.transform.RotateAround(prop.transform.position, prop.transform.up, Random.Range(randomProp.MinRotationOffsetForLeftSide, randomProp.MaxRotationOffsetForLeftSide));
                        prop.transform.position += new Vector3(0, randomProp.HeightAdjustment, 0);
                    }
                }
            }

            if (!randomProp.SkipRightProps)
            {
                // Right sidewalkPolys
                float distanceGathered = 0;
                while (distanceGathered < lengthOfRightSpline)
                {

                    float distanceForProp = Random.Range(randomProp.MinDistanceBetweenProps, randomProp.MaxDistanceBetweenProps);
                    distanceGathered += distanceForProp;

                    if (distanceGathered <= lengthOfRightSpline)
                    {

                        if (randomProp.PrefabList.Length > 0)
                        {
                            prefabToUse = GetNextPrefabFromList(randomProp.PrefabList, randomProp.ListPopulationMethod, ref iteratorCount);
                        }

                        if (prefabToUse == null)
                        {

                            continue;
                        }
                        GameObject prop = (GameObject)Instantiate(prefabToUse);
                        prop.transform.parent = transformToUse.transform;
                        float timeInSplineForProp = distanceGathered / lengthOfRightSpline;
                        prop.transform.position = GetPosition(timeInSplineForProp, Lanes.Length - 1);
                        prop.transform.forward = GetForward(timeInSplineForProp, Lanes.Length - 1);
                        prop.transform.position = prop.transform.TransformPoint(new Vector3(Random.Range(randomProp.MinDistanceFromEdgeOfSidewalk, randomProp.MaxDistanceFromEdgeOfSidewalk), 0, 0));

                        if (randomProp.RandomRotation)
                        {
                            if (randomProp.OnlyRotateY)
                            {
                                prop.transform.eulerAngles = new Vector3(0, Random.Range(0, 360), 0);

                            }
                            else
                            {
                                prop.transform.RotateAround(prop.transform.position, prop.transform.up, Random.Range(0, 360));

                            }
                        }

                        prop.transform.RotateAround(prop.transform.position, prop.transform.up, Random.Range(randomProp.MinRotationOffsetForRightSide, randomProp.MaxRotationOffsetForRightSide));
                        prop.transform.position += new Vector3(0, randomProp.HeightAdjustment, 0);
                    }
                }
            }
        }
        #endregion


    }

    public GameObject GetNextPrefabFromList(GameObject[] list, PropSet.PopulationMethod method, ref int lastIndex)
    {
        GameObject prefab = null;
        switch (method)
        {
            case PropSet.PopulationMethod.InOrder:
                if (lastIndex == list.Length)
                {
                    lastIndex = 0;
                }
                prefab = list[lastIndex];
                lastIndex++;
                break;
            case PropSet.PopulationMethod.Random:
                prefab = list[Random.Range(0, list.Length)];
                break;
            case PropSet.PopulationMethod.RandomRepeat:
                if (lastIndex == list.Length)
                {
                    lastIndex = 0;
                }
                if (lastIndex == 0)
                {
                    randomRepeatSet = UniqueRandomSet(list.Length);
                }
                prefab = list[randomRepeatSet[lastIndex]];
                lastIndex++;
                break;
        }

        return prefab;
    }

    private int[] randomRepeatSet;

    public int[] UniqueRandomSet(int length)
    {
        List<int> fullList = new List<int>();
        List<int> returnList = new List<int>();

        for (int i = 0; i < length; i++)
        {
            fullList.Add(i);
        }
        while (fullList.Count > 0)
        {
            int index = Random.Range(0, fullList.Count);
            returnList.Add(fullList[index]);
            fullList.RemoveAt(index);
        }
        return returnList.ToArray();
    }
    #endregion

    void Initialize()
    {
    }

    public float GetTimeAtPointWithThreshold(Vector3 point, float threshold, bool respectHeight = false)
    {
        return GetTimeAtPointWithThreshold(point, -1, 0.0f, threshold, respectHeight);
    }

    public float GetTimeAtPointWithThreshold(Vector3 point, int lane, float threshold, bool respectHeight = false)
    {
        return GetTimeAtPointWithThreshold(point, lane, 0.0f, threshold, respectHeight);
    }

    public float GetTimeAtPointWithThreshold(Vector3 point, float time, float threshold, bool respectHeight = false)
    {
        return GetTimeAtPointWithThreshold(point, -1, time, threshold, respectHeight);
    }
    public float GetTimeAtPointWithThreshold(Vector3 point, int lane, float time, float threshold, bool respectHeight = false)
    {
        float currentDistance = Vector3.Magnitude(GetPosition(time, lane) - point);

        bool closer = true;
        bool finished = false;

        float timeOfBest = 0.0f;
        float bestDistance = 1000;
        time += 0.001f;
        while (time <= 1.0f && finished == false)
        {
            Vector3 potentialBetter = GetPosition(time, lane);
            currentDistance = Vector3.Magnitude(potentialBetter - point);
            closer = (currentDistance < threshold && (respectHeight ? Mathf.Abs(potentialBetter.y - point.y) < 5 : true));
            if (closer)
            {
                if (currentDistance < bestDistance)
                {
                    bestDistance = currentDistance;
                    timeOfBest = time;
                }
                else
                {
                    finished = true;
                }
            }
            else if (bestDistance < 1000)
            {
                finished = true;
            }
            time += 0.001f;
        }

        if (time >= 1.0f)
        {
            if (Vector3.Magnitude(point - GetPosition(0.0f)) < Vector3.Magnitude(point - GetPosition(1.0f)))
            {
                return 0.0f;
            }
            else
            {
                return 1.0f;
            }
        }
        return timeOfBest;
    }

    public float GetTimeAtPoint(Vector3 point)
    {
        return GetTimeAtPoint(point, -1, 0.0f);
    }

    public float GetTimeAtPoint(Vector3 point, int lane)
    {
        return GetTimeAtPoint(point, lane, 0.0f);
    }
    public float GetTimeAtPoint(Vector3 point, float time)
    {
        return GetTimeAtPoint(point, -1, time);
    }
    public float GetTimeAtPoint(Vector3 point, int lane, float time)
    {
        float currentDistance = Vector3.Magnitude(GetPosition(time, lane) - point);
        float nextDistance = Vector3.Magnitude(GetPosition(time + 0.0001f, lane) - point);
        while (nextDistance < currentDistance)
        { //its getting closer to the point we are guestimating... check farther
            time += 0.0001f;
            currentDistance = nextDistance;
            nextDistance = Vector3.Magnitude(GetPosition(time + 0.0001f, lane) - point);
        }
        return time;
    }

    public float SplineLength
    {
        get
        {
            if (MainLane == null || MainLane.Spline == null)
            {
                EB.Debug.LogError("MainLane is NULL, returning SplineLength = 1.0");
                return 1.0f;
            }
            float length = MainLane.Spline.length;
            if (length == 0.0f)
            {
                length = MainLane.Spline.CalculateLength();
            }
            return length;
        }
    }

    public void FixAllNodes()
    {
        for (int i = 0; i < _cubicBezNodes.Count; i++)
        {
            if (_cubicBezNodes[i] == null)
            {
                _cubicBezNodes.RemoveAt(i);
                FixAllNodes();
                return;
            }
        }
        _timeIncrement = 1 / SplineLength;
    }

    public AiCubicBezSplineNode AddNode(int index)
    {
        if (_cubicBezNodes == null)
        {
            _cubicBezNodes = new List<AiCubicBezSplineNode>();
        }

        GameObject nObj = new GameObject();
        nObj.transform.parent = transform;

        AiCubicBezSplineNode node = nObj.AddComponent<AiCubicBezSplineNode>();
        node.gameObject.name = "AiWaypoint_" + (index + 1).ToString("00");
        node.index = index + 1;
        if (index == 0)
        {
            node.transform.position = transform.position;
            node.transform.eulerAngles = transform.eulerAngles;
        }
        else if (index == _cubicBezNodes.Count - 1)
        {
            node.transform.position = _cubicBezNodes[_cubicBezNodes.Count - 1].transform.position + _cubicBezNodes[_cubicBezNodes.Count - 1].transform.forward * 20;
            node.transform.forward = _cubicBezNodes[_cubicBezNodes.Count - 1].transform.forward;
        }
        else
        {
            node.transform.position = (_cubicBezNodes[index + 1].transform.position + _cubicBezNodes[index].transform.position) * 0.5f;
            node.transform.forward = (_cubicBezNodes[index + 1].transform.position - _cubicBezNodes[index].transform.position);
        }

        GameObject nObjOne = new GameObject("Front");
        nObjOne.transform.parent = nObj.transform;
        nObjOne.transform.localPosition = new Vector3(0, 0, 10);
        nObjOne.transform.localEulerAngles = Vector3.zero;
        node.forwardTangent = nObjOne;

        GameObject nObjTwo = new GameObject("Back");
        nObjTwo.transform.parent = nObj.transform;
        nObjTwo.transform.localPosition = new Vector3(0, 0, -10);
        nObjTwo.transform.localEulerAngles = Vector3.zero;
        node.backTangent = nObjTwo;

        if (index + 1 >= _cubicBezNodes.Count)
        {
            _cubicBezNodes.Add(node);
        }
        else
        {
            _cubicBezNodes.Insert(index + 1, node);
            for (int i = index + 2; i < _cubicBezNodes.Count; i++)
            {
                _cubicBezNodes[i].index = _cubicBezNodes[i].index + 1;
                _cubicBezNodes[i].name = "AiWaypoint_" + _cubicBezNodes[i].index.ToString("00");
            }
        }
        if (_cubicBezNodes.Count > 2)
        {
            FixSpline();
        }

        return node;
    }

    public void RemoveNode(int index)
    {
        FixSpline();
    }

    void CleanUpNames()
    {
        if (_cubicBezNodes == null)
        {
            return;
        }
        if (_cubicBezNodes.Count == 0)
        {
            return;
        }
        for (int i = 0; i < _cubicBezNodes.Count; i++)
        {
            if (_cubicBezNodes[i].name != "AiWaypoint_" + i.ToString("00"))
            {
                _cubicBezNodes[i].name = "AiWaypoint_" + i.ToString("00");
            }
            _cubicBezNodes[i].index = i;
        }
    }

    public void ReplaceNodes()
    {
        ReplaceNodes(_roadNodeList);
    }

    public void ReplaceNodes(GameObject[] newNodes)
    {
        _roadNodeList = newNodes;
        _cubicBezNodes = new List<AiCubicBezSplineNode>();
        for (int i = 0; i < newNodes.Length; i++)
        {
            GameObject nNod = newNodes[i];
            GameObject nObj = new GameObject();
            nObj.transform.parent = transform;
            nObj.transform.position = nNod.transform.position;
            nObj.transform.rotation = nNod.transform.rotation;
            AiCubicBezSplineNode node = nObj.AddComponent<AiCubicBezSplineNode>();
            node.gameObject.name = "AiWaypoint_" + _cubicBezNodes.Count.ToString("00");
            RoadNode nNodeComponent = nNod.GetComponent<RoadNode>();
            if (nNodeComponent != null)
            {
                Transform tangentFront;
                Transform tangentBack;
                if (i < newNodes.Length - 1)
                {
                    float distOne = Vector3.Magnitude(nNodeComponent.TangentPointOne.transform.position - newNodes[i + 1].transform.position);
                    float distTwo = Vector3.Magnitude(nNodeComponent.TangentPointTwo.transform.position - newNodes[i + 1].transform.position);
                    if (distOne <= distTwo)
                    {
                        tangentFront = nNodeComponent.TangentPointOne.transform;
                        tangentBack = nNodeComponent.TangentPointTwo.transform;
                        node.Reversed = true;
                    }
                    else
                    {
                        tangentFront = nNodeComponent.TangentPointTwo.transform;
                        tangentBack = nNodeComponent.TangentPointOne.transform;
                    }
                }
                else
                {
                    float distOne = Vector3.Magnitude(nNodeComponent.TangentPointOne.transform.position - newNodes[i - 1].transform.position);
                    float distTwo = Vector3.Magnitude(nNodeComponent.TangentPointTwo.transform.position - newNodes[i - 1].transform.position);
                    if (distOne <= distTwo)
                    {
                        tangentBack = nNodeComponent.TangentPointOne.transform;
                        tangentFront = nNodeComponent.TangentPointTwo.transform;
                    }
                    else
                    {
                        tangentBack = nNodeComponent.TangentPointTwo.transform;
                        tangentFront = nNodeComponent.TangentPointOne.transform;
                        node.Reversed = true;
                    }
                }
                GameObject nObjOne = new GameObject("Front");
                nObjOne.transform.parent = nObj.transform;
                if (tangentFront != null)
                {
                    nObjOne.transform.position = tangentFront.position;
                    nObjOne.transform.rotation = tangentFront.rotation;
                }
                node.forwardTangent = nObjOne;
                GameObject nObjTwo = new GameObject("Back");
                nObjTwo.transform.parent = nObj.transform;
                if (tangentBack)
                {
                    nObjTwo.transform.position = tangentBack.position;
                    nObjTwo.transform.rotation = tangentBack.rotation;
                }
                node.backTangent = nObjTwo;
            }
            else
            {
                GameObject nObjOne = new GameObject("Front");
                nObjOne.transform.parent = nObj.transform;
                nObjOne.transform.localEulerAngles = Vector3.zero;
                nObjOne.transform.localPosition = new Vector3(0, 0, 10);
                node.forwardTangent = nObjOne;
                GameObject nObjTwo = new GameObject("Back");
                nObjTwo.transform.parent = nObj.transform;
                nObjTwo.transform.localEulerAngles = Vector3.zero;
                nObjTwo.transform.localPosition = new Vector3(0, 0, -10);
                node.backTangent = nObjTwo;
            }
            _cubicBezNodes.Add(node);

            if (i == 0)
            {
                BoxCollider coll = nObj.GetComponent<BoxCollider>();
                if (coll == null)
                {
                    coll = nObj.gameObject.AddComponent<BoxCollider>();
                    coll.size = new Vector3(25, 10, 1);
                    coll.isTrigger = true;
                }
                SetupSpline spline = nObj.gameObject.GetComponent<SetupSpline>();
                if (spline == null)
                {
                    spline = nObj.gameObject.AddComponent<SetupSpline>();
                }
            }
        }
        CreateSplines();
        FixSpline();
    }

    public void ReplaceNodesExact(AiCubicBezSplineNode[] nodes)
    {
        int counter = 0;
        _cubicBezNodes = new List<AiCubicBezSplineNode>();
        foreach (AiCubicBezSplineNode nNod in nodes)
        {
            GameObject nObj = new GameObject();
            nObj.transform.parent = transform;
            nObj.transform.position = nNod.transform.position;
            nObj.transform.rotation = nNod.transform.rotation;
            AiCubicBezSplineNode node = nObj.AddComponent<AiCubicBezSplineNode>();
            node.gameObject.name = "AiWaypoint_" + _cubicBezNodes.Count.ToString("00");

            GameObject nObjOne = new GameObject("Front");
            nObjOne.transform.parent = nObj.transform;
            nObjOne.transform.position = nNod.forwardTangent.transform.position;
            nObjOne.transform.rotation = nNod.forwardTangent.transform.rotation;

            GameObject nObjTwo = new GameObject("Back");
            nObjTwo.transform.parent = nObj.transform;
            nObjTwo.transform.position = nNod.backTangent.transform.position;
            nObjTwo.transform.rotation = nNod.backTangent.transform.rotation;

            node.forwardTangent = nObjOne;
            node.backTangent = nObjTwo;

            _cubicBezNodes.Add(node);
            counter++;
        }
        RepopulateSplineList();
        CreateSplines();
    }

    void OnDrawGizmos()
    {
    }

    void CreateSplines()
    {
        if (MainLane == null)
        {
            MainLane = new Lane();
        }
        if (MainLane.Spline == null)
        {
            MainLane.Spline = new CBSpline();
        }
        MainLane.Spline.sections = new List<CubicBez>();
        for (int i = 0; i < _cubicBezNodes.Count - 1; i++)
        {
            int directionOne = 1;
            int directionTwo = 1;
            if (_cubicBezNodes[i].Reversed)
            {
                directionOne = -1;
            }

            if (_cubicBezNodes[i + 1] == null)
            {
                continue;
            }

            if (_cubicBezNodes[i + 1].Reversed)
            {
                directionTwo = -1;
            }

            Vector3 dffOne = Vector3.zero;
            Vector3 dffTwo = Vector3.zero;
            Vector3 dbfOne = Vector3.zero;
            Vector3 dbfTwo = Vector3.zero;

            if (MainLane == null)
            {
                MainLane = new Lane();
            }
            if (MainLane.Spline == null)
            {
                MainLane.Spline = new CBSpline();
            }
            if (MainLane.Spline.sections == null)
            {
                MainLane.Spline.sections = new List<CubicBez>();
            }

            MainLane.Spline.sections.Add(new CubicBez(
            _cubicBezNodes[i].transform.position, _cubicBezNodes[i + 1].transform.position,
            _cubicBezNodes[i].forwardTangent.transform.position, _cubicBezNodes[i + 1].backTangent.transform.position));


            Vector3 previousScale = Vector3.zero;
            for (int j = 0; j < Lanes.Length; j++)
            {
                float offsetOne = Lanes[j].Offset;
                dffOne = _cubicBezNodes[i].transform.TransformPoint(new Vector3(offsetOne * directionOne, 0, 0)) - _cubicBezNodes[i].transform.position;
                dffTwo = _cubicBezNodes[i + 1].transform.TransformPoint(new Vector3(offsetOne * directionTwo, 0, 0)) - _cubicBezNodes[i + 1].transform.position;

                float offsetTFOne = 0.0f;
                float offsetTFTwo = 0.0f;

                float angleBetweenSplineNodes = Vector3.Angle(_cubicBezNodes[i].transform.forward, _cubicBezNodes[i + 1].transform.forward);
                float tangentAmount = Mathf.Clamp01(angleBetweenSplineNodes / 180.0f);

                if (_cubicBezNodes[i].transform.InverseTransformPoint(_cubicBezNodes[i + 1].transform.position).x > 0) //I can see the next point to my right!
                {
                    if (offsetOne > 0) //right, right
                    {
                        offsetTFOne = -offsetOne * _tangentOffsetMultiplier * tangentAmount;
                        offsetTFTwo = offsetOne * _tangentOffsetMultiplier * tangentAmount;
                    }
                    else //left, right
                    {
                        offsetTFOne = -offsetOne * _tangentOffsetMultiplier * tangentAmount;
                        offsetTFTwo = offsetOne * _tangentOffsetMultiplier * tangentAmount;
                    }
                }
                else //I can see the next point to my left!
                {
                    if (offsetOne > 0) //right, left
                    {
                        offsetTFOne = offsetOne * _tangentOffsetMultiplier * tangentAmount;
                        offsetTFTwo = -offsetOne * _tangentOffsetMultiplier * tangentAmount;
                    }
                    else //left, left
                    {
                        offsetTFOne = offsetOne * _tangentOffsetMultiplier * tangentAmount;
                        offsetTFTwo = -offsetOne * _tangentOffsetMultiplier * tangentAmount;
                    }
                }

                dbfOne = _cubicBezNodes[i].transform.TransformPoint(new Vector3(offsetOne * directionOne, 0, offsetTFOne)) - _cubicBezNodes[i].transform.position;
                dbfTwo = _cubicBezNodes[i + 1].transform.TransformPoint(new Vector3(offsetOne * directionTwo, 0, offsetTFTwo)) - _cubicBezNodes[i + 1].transform.position;

                CubicBez temporaryCubic = new CubicBez(_cubicBezNodes[i].transform.position + dffOne,
                    _cubicBezNodes[i + 1].transform.position + dffTwo,
                    _cubicBezNodes[i].forwardTangent.transform.position + dbfOne,
                    _cubicBezNodes[i + 1].backTangent.transform.position + dbfTwo);
                temporaryCubic.CalculateLength();
                float length = temporaryCubic.Length;

                int countBreakdown = (int)length * 3;
                if (countBreakdown < 21)
                {
                    countBreakdown = 21;
                }
                Vector3 v1 = _cubicBezNodes[i].transform.position;
                Vector3 v2 = _cubicBezNodes[i].transform.eulerAngles;
                _cubicBezNodes[i].transform.position = v1;
                _cubicBezNodes[i].transform.eulerAngles = v2;

                if (Lanes[j] == null)
                {
                    Lanes[j] = new Lane();
                }
                if (Lanes[j].Spline == null)
                {
                    Lanes[j].Spline = new CBSpline();
                }
                if (Lanes[j].Spline.sections == null)
                {
                    Lanes[j].Spline.sections = new List<CubicBez>();
                }
                Lanes[j].Spline.sections.Add(temporaryCubic);
            }
        }
        _createdSplines = true;
    }

    public void FixSpline()
    {
        if (Lanes == null) return;

        if (_laneLengths == null)
        {
            _laneLengths = new float[Lanes.Length + 1];
        }
        else if (_laneLengths.Length != Lanes.Length + 1)
        {
            _laneLengths = new float[Lanes.Length + 1];
        }

        RepopulateSplineList();
        FixAllNodes();
        CreateSplines();

        _laneLengths[0] = MainLane.Spline.CalculateLength();
        for (int i = 0; i < Lanes.Length; i++)
        {
            _laneLengths[1 + i] = Lanes[i].Spline.CalculateLength();
        }
        _updateLive = true;
        CleanUpNames();
    }

    public void ResetSpline()
    {
        ClearPoints();
        FixSpline();
        NormalizeSplines(false);
        ClearPoints();
    }

    public void NormalizeSplines(bool raycast = false)
    {
        if(_splinesNormalized){ return;}
        _distancePerPoint = _distancePerPointByType[(int)_splineType];
        MainLane.Spline.Normalize(_distancePerPoint, raycast);

        if (Application.isPlaying && RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
        {
            //do nothing... drift races don't normalize the lanes
        }
        else
        {
            for (int i = 0; i < Lanes.Length; i++)
            {
                Lanes[i].Spline.Normalize(_distancePerPoint, raycast);
            }        
        }
        
    }

    public IEnumerator NormalizeSplinesCoroutine()
    {
        while (!TrackGenerator.Instance.LevelFinishedLoading)
        {
            yield return new WaitForEndOfFrame();
        }
        int originalNumberOfFrames = Time.frameCount;
        float originalTime = Time.time;
        bool raycast = (bool)DebugSettings.RaycastSplinePoints;
        _distancePerPoint = _distancePerPointByType[(int)_splineType];
        MainLane.Spline.Normalize(_distancePerPoint, false);
        if (RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT)
        {
            for (int i = 0; i < Lanes.Length; i++)
            {
                Lanes[i].Spline.Normalize(_distancePerPoint, false);
            }
        }
	    _initialized = true;
	    float endTime = Time.time;
        int finalNumberOfFrames = Time.frameCount - originalNumberOfFrames;

        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
        {
            DriftSpline _driftSpline = this.gameObject.GetComponent<DriftSpline>();
            if (_driftSpline != null)
            {
                _driftSpline.SetupDriftSpline();
            }
            
        }
        _splinesNormalized = true;
        yield return 0;
    }

    public void ClearPoints()
    {
        MainLane.Spline.ClearPoints();
        for (int i = 0; i < Lanes.Length; i++)
        {
            Lanes[i].Spline.ClearPoints();
        }
    }
}
