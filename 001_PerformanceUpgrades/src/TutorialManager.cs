/*
 * Keeps an in-memory catalogue of tutorial groups for two types, sequential and contextual, built
 * by merging JSON tutorial databases, and tracks a status for every group and every tutorial.
 * Awake registers the singleton and, in play mode, Initialize loads the base and then the extended
 * database and sorts everything by SortingIndex. Starting and completing tutorials goes through
 * EB.Sparx.TutorialManager server calls. Each call sets _waitingForServerResponse until its reply
 * arrives, and the reply then copies the server state into the local status. Completion is a chain
 * of callbacks, each step starting the next one in order: group list, then group, then that
 * group's tutorials, then each tutorial, then a check of whether the owning group is complete.
 * Sequential groups run one at a time, in sorted order, as branches of one shared server tutorial.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

[ExecuteInEditMode]
public partial class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Server tutorial id under which every sequential group is started as a branch. The same id is
    /// completed once, when the last sequential group is completed.
    /// </summary>
    public const string SPARX_SEQUENTIAL_TUTORIAL_ID = "FTE";
    /// <summary>
    /// SparxTutorialId prepends this to the numeric id, so TutorialId 7 gives "T7".
    /// </summary>
    public const string SPARX_TUTORIAL_ID_PREFIX = "T";
    /// <summary>
    /// Both Tutorial.SparxTutorialGroupId and TutorialGroup.SparxGroupId prepend this to the group
    /// id, so GroupId 3 gives "G3". A tutorial and the group that owns it therefore map to the same
    /// server key.
    /// </summary>
    public const string SPARX_TUTORIAL_GROUP_ID_PREFIX = "G";

    /// <summary>
    /// Keys read from the root object of each tutorial database in UpdateTutorialDB. The object
    /// under "data" maps type names to arrays of groups.
    /// </summary>
    public const string TUTORIAL_LARGEST_TUTORIAL_ID_TAG = "ltid";
    public const string TUTORIAL_LARGEST_TUTORIAL_GROUP_ID_TAG = "ltgid";
    public const string TUTORIAL_DB_HASH_TAG = "dbhash";
    public const string TUTORIAL_DATA_TAG = "data";
    /// <summary>
    /// Initialize loads the "db" assets under the base path first and the extended path second.
    /// Entries in the extended database are merged over base entries that have the same ids.
    /// </summary>
    public const string TUTORIAL_BASE_PATH = "Bundles/tutorials/base/";
    public const string TUTORIAL_EXTENDED_PATH = "Bundles/tutorials/extended/";

    /// <summary>
    /// Assigned in Awake, so the most recently awakened component wins.
    /// </summary>
    public static TutorialManager Instance { get; private set; }

    /// <summary>
    /// The names, through ToString, are the JSON keys ("SEQUENTIAL", "CONTEXTUAL") that
    /// UpdateTutorialDB reads. The declaration order decides search order in the id-only Find
    /// overloads, so sequential is searched first.
    /// </summary>
    public enum TUTORIAL_TYPE
    {
        SEQUENTIAL = 0,
        CONTEXTUAL
    };

    /// <summary>
    /// NOT_STARTED is zero, so a newly constructed group or tutorial starts out not started.
    /// </summary>
    public enum TUTORIAL_STATUS
    {
        NOT_STARTED = 0,
        RUNNING,
        COMPLETED
    };

    /// <summary>
    /// Persisted fields carry short serialization tags. Fields marked NoSerialize are filled at
    /// runtime: TutorialType by UpdateTutorialDB, and Status by server replies or local completion.
    /// </summary>
    [EB.SerializableAttribute(Tag="tut")]
    public class Tutorial
    {
        [EB.Serializable(Tag = "tn")]
        public string TutorialName;

        /// <summary>
        /// ResetTutorialGroupWithJumpToRaceId acts only on groups whose first tutorial has a
        /// non-empty value here. GetTutorialJumpRaceId returns it.
        /// </summary>
        [EB.Serializable(Tag = "jid")]
        public string JumpToRaceID;

        [EB.Serializable(Tag = "rist")]
        public string RaceIdToStartTutorial;
        
        /// <summary>
        /// Key used by FindTutorial and RemoveTutorial. During a merge, an incoming tutorial with
        /// an id already loaded updates the existing one instead of being added.
        /// </summary>
        [EB.Serializable(Tag = "ti")]
        [HideInInspector]
        public int TutorialId;

        /// <summary>
        /// CompleteTutorial finds the owning group through this value. If it differs from the
        /// GroupId of the group that lists the tutorial, a different group, or none, is checked for
        /// completion.
        /// </summary>
        [EB.Serializable(Tag = "tgi")]
        [HideInInspector]
        public int TutorialGroupId;

        /// <summary>
        /// Ascending order of tutorials inside their group, applied by SortTutorialsBySortingIndex.
        /// </summary>
        [EB.Serializable(Tag = "si")]
        [HideInInspector]
        public int SortingIndex;

        [EB.Serializable(Tag = "tsp")]
        public string TutorialSequencePath;

        /// <summary>
        /// Not serialized. CloneData copies it by reference, so clones share the same GameObject.
        /// </summary>
        [EB.NoSerialize]
        public GameObject TutorialSequence;

        [EB.NoSerialize]
        public TUTORIAL_TYPE TutorialType;

        [EB.NoSerialize]
        [HideInInspector]
        public TUTORIAL_STATUS Status;

        public bool ShowItem
        {
            get;
            set;
        }

        public Tutorial()
        {}

        public Tutorial(int tutorialId, int groupId)
        {
            TutorialId = tutorialId;
            TutorialGroupId = groupId;
        }

        /// <summary>
        /// Delegates to CloneData. Status and ShowItem are not copied, so a copy starts as
        /// NOT_STARTED with ShowItem false.
        /// </summary>
        public Tutorial(Tutorial tutorial)
        {
            CloneData(tutorial);
        }

        /// <summary>
        /// Copies every definition field but not Status or ShowItem. This lets UpdateTutorialDB
        /// overwrite a loaded tutorial's data while keeping its runtime status. TutorialSequence is
        /// assigned by reference.
        /// </summary>
        public void CloneData(Tutorial newTutorial)
        {
            TutorialName = newTutorial.TutorialName;
            JumpToRaceID = newTutorial.JumpToRaceID;
            RaceIdToStartTutorial = newTutorial.RaceIdToStartTutorial;
            TutorialId = newTutorial.TutorialId;
            TutorialGroupId = newTutorial.TutorialGroupId;
            SortingIndex = newTutorial.SortingIndex;
            TutorialType = newTutorial.TutorialType;
            TutorialSequencePath = newTutorial.TutorialSequencePath;
            TutorialSequence = newTutorial.TutorialSequence;
        }

        public string SparxTutorialId
        {
            get
            {
                return SPARX_TUTORIAL_ID_PREFIX + TutorialId.ToString();
            }
        }

        public string SparxTutorialGroupId
        {
            get
            {
                return SPARX_TUTORIAL_GROUP_ID_PREFIX + TutorialGroupId.ToString();
            }
        }

    };
    
    /// <summary>
    /// Ordered list of tutorials plus a group-level status. The group's status is tracked
    /// separately from its tutorials' statuses: the AllXCompleted properties and
    /// RunNextSequentialTutorialGroup read only the group status.
    /// </summary>
    [EB.SerializableAttribute(Tag="tutGroup")]
    public class TutorialGroup
    {
        [EB.Serializable(Tag="gn")]
        public string GroupName;
        
        [EB.Serializable(Tag="gi")]
        [HideInInspector]
        public int GroupId;

        [EB.Serializable(Tag="gsp")]
        public string GroupSequencePath;

        /// <summary>
        /// Starts as an empty list, so Count and the loops over Tutorials work on a freshly
        /// constructed group.
        /// </summary>
        [EB.Serializable(Tag="t")]
        public List<Tutorial> Tutorials = new List<Tutorial>();

        [EB.NoSerialize]
        public GameObject GroupSequence;

        [EB.NoSerialize]
        public TUTORIAL_TYPE TutorialType;

        [HideInInspector]
        [EB.NoSerialize]
        public TUTORIAL_STATUS Status;

        /// <summary>
        /// Ascending order of groups within a type. RunNextSequentialTutorialGroup picks the first
        /// non-completed group in this order.
        /// </summary>
        [HideInInspector]
        [EB.Serializable(Tag="si")]
        public int SortingIndex;

        [EB.NoSerialize]
        public bool ShowItem
        {
            get;
            set;
        }

        /// <summary>
        /// Used as the inner loop bound in FindTutorial.
        /// </summary>
        public int Count
        {
            get
            {
                return Tutorials.Count;
            }
        }

        public string SparxGroupId
        {
            get
            {
                return SPARX_TUTORIAL_GROUP_ID_PREFIX + GroupId.ToString();
            }
        }

        public TutorialGroup()
        {}

        public TutorialGroup(int id)
        {
            GroupId = id;
        }

        /// <summary>
        /// Builds a new list of new Tutorial objects, so changing the copy's list does not affect
        /// the source. Status and SortingIndex of the group are not copied, and the copied
        /// tutorials start NOT_STARTED.
        /// </summary>
        public TutorialGroup(TutorialGroup tutorialGroup)
        {
            Tutorials = new List<Tutorial>();

            foreach (Tutorial tutorial in tutorialGroup.Tutorials)
            {
                Tutorials.Add(new Tutorial(tutorial));
            }

            ShowItem = tutorialGroup.ShowItem;
            GroupName = tutorialGroup.GroupName;
            GroupId = tutorialGroup.GroupId;
            TutorialType = tutorialGroup.TutorialType;
            GroupSequence = tutorialGroup.GroupSequence;
            GroupSequencePath = tutorialGroup.GroupSequencePath;
        }

        public void AddTutorial(Tutorial newTutorial)
        {
            Tutorials.Add(newTutorial);
        }

        /// <summary>
        /// Removes only the first tutorial with a matching id and returns true. Returns false when
        /// no tutorial matches.
        /// </summary>
        public bool RemoveTutorial(int tutorialId)
        {
            for (int i = 0; i < Tutorials.Count; ++i)
            {
                if (Tutorials[i].TutorialId == tutorialId)
                {
                    Tutorials.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        [EB.SerializableAttribute]
        public void InsertNewTutorial(int index, Tutorial newTutorial)
        {
            // List.Insert throws ArgumentOutOfRangeException unless index is between 0 and Count
            // inclusive.
            Tutorials.Insert(index, newTutorial);
        }
    };

    /// <summary>
    /// True from the moment a Sparx start or complete request is issued until its reply clears it.
    /// OnLoggedIn also clears it.
    /// </summary>
    public bool WaitingForServerResponse
    {
        get
        {
            return _waitingForServerResponse;
        }
    }

    public bool UpdatingUserTutorialData
    {
        get
        {
            return _updatingUserTutorialData;
        }
    }

    /// <summary>
    /// Returns true when the type has no entry or no groups. Only group statuses are checked, so a
    /// completed group counts even if some of its tutorials are still marked otherwise.
    /// </summary>
    public bool AllSequentialTutorialsCompleted
    {
        get
        {
            List<TutorialGroup> tutorialGroups = null;

            if (!_tutorials.TryGetValue(TUTORIAL_TYPE.SEQUENTIAL, out tutorialGroups))
            {
                return true;
            }

            foreach (TutorialGroup tutorialGroup in tutorialGroups)
            {
                if (tutorialGroup.Status != TUTORIAL_STATUS.COMPLETED)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public bool AllContextualTutorialsCompleted
    {
        get
        {
            List<TutorialGroup> tutorialGroups = null;

            if (!_tutorials.TryGetValue(TUTORIAL_TYPE.CONTEXTUAL, out tutorialGroups))
            {
                return true;
            }

            foreach (TutorialGroup tutorialGroup in tutorialGroups)
            {
                if (tutorialGroup.Status != TUTORIAL_STATUS.COMPLETED)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Example: one sequential group COMPLETED and one contextual group NOT_STARTED gives false.
    /// </summary>
    public bool AllTutorialsCompleted
    {
        get
        {
             return AllSequentialTutorialsCompleted && AllContextualTutorialsCompleted;
        }
    }

    /// <summary>
    /// Only IncrementLargestTutorialId and UpdateTutorialDB change the backing field.
    /// UpdateTutorialDB only ever raises it.
    /// </summary>
    public int LargestTutorialId
    {
        get { return _largestTutorialId; }
        set { return; }
    }

    public int LargestTutorialGroupId
    {
        get { return _largestTutorialGroupId; }
        set { return; }
    }

    public string DBHash
    {
        get { return _dbHash; }
        set { return; }
    }

    /// <summary>
    /// Because merges keep the larger of the stored and loaded values, an increment is not lost
    /// when a database with a smaller value is merged later.
    /// </summary>
    public void IncrementLargestTutorialId()
    {
        _largestTutorialId++;
    }

    
    public void IncrementLargestTutorialGroupId()
    {
        _largestTutorialGroupId++;
    }

    /// <summary>
    /// Starts as "0". Each merged database whose root has a "dbhash" replaces it, so the last one
    /// loaded wins. A database without the key leaves it unchanged.
    /// </summary>
    private string _dbHash = "0";
    private int _largestTutorialId;
    private int _largestTutorialGroupId;
    private bool _waitingForServerResponse;
    private bool _updatingUserTutorialData;

    /// <summary>
    /// Maps each type to its groups, in SortingIndex order after Initialize. DeleteAllTutorials
    /// puts an empty list under every type, so after it TryGetValue succeeds for both types.
    /// </summary>
    public Dictionary<TUTORIAL_TYPE, List<TutorialGroup>> _tutorials = new Dictionary<TUTORIAL_TYPE, List<TutorialGroup>>();

    /// <summary>
    /// ExecuteInEditMode makes Awake run in the editor too. Instance is set there, but the
    /// databases are loaded automatically only while playing.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        if (Application.isPlaying)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Order matters. Clearing first leaves an empty list for each type, so every load takes the
    /// merge path. The base database goes before the extended one, so extended entries overwrite
    /// base ones. Sorting comes last, because merging appends groups and tutorials at the end of
    /// their lists.
    /// </summary>
    public void Initialize()
    {
        DeleteAllTutorials();
        LoadTutorialDB(TUTORIAL_BASE_PATH + "db");
        LoadTutorialDB(TUTORIAL_EXTENDED_PATH + "db");

        SortTutorialsBySortingIndex();
    }

    /// <summary>
    /// Clears the waiting flag before the user tutorial data refresh starts.
    /// </summary>
    public void OnLoggedIn()
    {
        _waitingForServerResponse = false;
        UpdateUserTutorialData();
    }

    /// <summary>
    /// StartCoroutine needs this component's GameObject to be active.
    /// </summary>
    public void UpdateUserTutorialData()
    {
        StartCoroutine(UpdateUserTutorialDataCoroutine());
    }

    /// <summary>
    /// Sums tutorials over all groups of the type. Example: groups holding 3 and 2 tutorials give
    /// 5. A type with no entry gives 0.
    /// </summary>
    public int GetTotalTutorials(TUTORIAL_TYPE tutorialType)
    {
        int count = 0;

        List<TutorialManager.TutorialGroup> tutorialGroupList = null;

        if (_tutorials.TryGetValue(tutorialType, out tutorialGroupList))
        {
            for (int i = 0; i < tutorialGroupList.Count; i++)
            {
                count += tutorialGroupList[i].Tutorials.Count;
            }
        }

        return count;
    }

    public int GetTotalTutorialGroups(TUTORIAL_TYPE tutorialType)
    {
        List<TutorialManager.TutorialGroup> tutorialGroupList = null;

        if (_tutorials.TryGetValue(tutorialType, out tutorialGroupList))
        {
            return tutorialGroupList.Count;
        }

        return 0;
    }

    /// <summary>
    /// In play mode the text assets come from EB.Assets, and in the editor from OfflineAssetLoader.
    /// Each asset's bytes are decoded, parsed as JSON and merged in the order returned. All assets
    /// are unloaded only after every one has been merged.
    /// </summary>
    void LoadTutorialDB(string path)
    {
        object[] result = null;

        if (Application.isPlaying)
        {
            result = EB.Assets.LoadAll<TextAsset>(path, true);
        }
        else
        {
            result = OfflineAssetLoader.LoadAll(path);
        }
        
        foreach (TextAsset textAsset in result)
        {
            MergeTutorialDB(EB.JSON.Parse(EB.Encoding.GetString(textAsset.bytes)));
        }

        for (int i = 0; i < result.Length; i++)
        {
            EB.Assets.Unload(result[i] as TextAsset);
        }
    }

    /// <summary>
    /// Looks only at the first RUNNING group. If none of that group's tutorials is RUNNING, it
    /// returns null without checking later groups.
    /// </summary>
    public Tutorial GetCurrentRunningTutorial(TUTORIAL_TYPE tutorialType)
    {
        List<TutorialGroup> tutorialGroups = null;

        if (!_tutorials.TryGetValue(tutorialType, out tutorialGroups))
        {
            return null;
        }

        foreach (TutorialGroup tutorialGroup in tutorialGroups)
        {
            if (tutorialGroup.Status == TUTORIAL_STATUS.RUNNING)
            {
                foreach (Tutorial tutorial in tutorialGroup.Tutorials)
                {
                    if (tutorial.Status == TUTORIAL_STATUS.RUNNING)
                    {
                        return tutorial;
                    }
                }

                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first group that is not COMPLETED, whether it is NOT_STARTED or RUNNING. Returns
    /// null when every group is completed or the type is absent.
    /// </summary>
    public TutorialGroup GetNextTutorialGroupToRun(TUTORIAL_TYPE tutorialType)
    {
        List<TutorialGroup> tutorialGroups = null;

        if (!_tutorials.TryGetValue(tutorialType, out tutorialGroups))
        {
            return null;
        }

        foreach (TutorialGroup tutorialGroup in tutorialGroups)
        {
            if (tutorialGroup.Status == TUTORIAL_STATUS.COMPLETED)
            {
                continue;
            }
            
            return tutorialGroup;
        }

        return null;
    }

    /// <summary>
    /// Skips groups that are not RUNNING. Inside running groups it returns the first tutorial that
    /// is not COMPLETED, so a NOT_STARTED tutorial can be returned. If every tutorial of one
    /// running group is completed, later running groups are searched.
    /// </summary>
    public Tutorial GetNextTutorialToRun(TUTORIAL_TYPE tutorialType)
    {
        List<TutorialGroup> tutorialGroups = null;

        if (!_tutorials.TryGetValue(tutorialType, out tutorialGroups))
        {
            return null;
        }

        foreach (TutorialGroup tutorialGroup in tutorialGroups)
        {
            if (tutorialGroup.Status != TUTORIAL_STATUS.RUNNING)
            {
                continue;
            }

            foreach (Tutorial tutorial in tutorialGroup.Tutorials)
            {
                if (tutorial.Status == TUTORIAL_STATUS.COMPLETED)
                {
                    continue;
                }

                return tutorial;
            }
        }

        return null;
    }

    /// <summary>
    /// Always returns a new list, empty for an absent type. Its elements are the stored Tutorial
    /// objects, so status changes made through them show up in the catalogue.
    /// </summary>
    public List<Tutorial> GetAllTutorials(TUTORIAL_TYPE tutorialType)
    {
        List<Tutorial> tutorials = new List<Tutorial>();
        List<TutorialGroup> tutorialGroups = null;

        if (!_tutorials.TryGetValue(tutorialType, out tutorialGroups))
        {
            return tutorials;
        }

        foreach (TutorialGroup tutorialGroup in tutorialGroups)
        {
            foreach (Tutorial tutorial in tutorialGroup.Tutorials)
            {
                tutorials.Add(tutorial);
            }
        }

        return tutorials;
    }

    /// <summary>
    /// Searches the types in declaration order. If both types held the same GroupId, the sequential
    /// group would be returned. Returns null when nothing matches.
    /// </summary>
    public TutorialGroup FindTutorialGroup(int groupId)
    {
        TutorialGroup tutorialGroup = null;
        foreach (TUTORIAL_TYPE tutorialType in System.Enum.GetValues(typeof(TUTORIAL_TYPE)))
        {
            tutorialGroup = FindTutorialGroup(groupId, tutorialType);
            if (tutorialGroup != null)
            {
                return tutorialGroup;
            }
        }

        return tutorialGroup;
    }

    public TutorialGroup FindTutorialGroup(int groupId, TUTORIAL_TYPE tutorialType)
    {
        List<TutorialGroup> tutorialGroupList = null;

        if (_tutorials.TryGetValue(tutorialType, out tutorialGroupList))
        {
            for (int i = 0; i < tutorialGroupList.Count; i++)
            {
                if (tutorialGroupList[i].GroupId == groupId)
                {
                    return tutorialGroupList[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same search order as FindTutorialGroup(int). UpdateTutorialDB relies on this overload to
    /// find a tutorial id anywhere in the catalogue.
    /// </summary>
    public Tutorial FindTutorial(int tutorialId)
    {
        Tutorial tutorial = null;
        
        foreach (TUTORIAL_TYPE tutorialType in System.Enum.GetValues(typeof(TUTORIAL_TYPE)))
        {
            tutorial = FindTutorial(tutorialId, tutorialType);
            if (tutorial != null)
            {
                return tutorial;
            }
        }

        return tutorial;
    }

    public Tutorial FindTutorial(int tutorialId, TUTORIAL_TYPE tutorialType)
    {
        List<TutorialGroup> tutorialGroups = null;

        if (!_tutorials.TryGetValue(tutorialType, out tutorialGroups))
        {
            return null;
        }

        for (int i = 0; i < tutorialGroups.Count; i++)
        {
            for (int j = 0; j < tutorialGroups[i].Count; j++)
            {
                if (tutorialGroups[i].Tutorials[j].TutorialId == tutorialId)
                {
                    return tutorialGroups[i].Tutorials[j];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A null tutorial reports false. A sequential tutorial is marked RUNNING locally with no
    /// server call, and the callback runs before this method returns. A contextual tutorial is
    /// started as a server branch: its group key is the tutorial id and its own key is the branch
    /// id. The reply sets the status.
    /// </summary>
    public void RunTutorial(Tutorial tutorial, EB.Action<bool> callback)
    {
        if (tutorial == null)
        {
            if (callback != null)
            {
                callback(false);
            }

            return;
        }

        if (tutorial.TutorialType == TUTORIAL_TYPE.SEQUENTIAL)
        {
            tutorial.Status = TUTORIAL_STATUS.RUNNING;

            if (callback != null)
            {
                callback(true);
            }
        }
        else
        {
            // The reply clears the flag on both the error path and the success path.
            _waitingForServerResponse = true;

            EB.Sparx.TutorialManager.Instance.StartBranch(tutorial.SparxTutorialGroupId, tutorial.SparxTutorialId, EB.SafeAction.Wrap(this,
                (string err, TutorialUserData tutorialData) =>
                {
                    _waitingForServerResponse = false;
                    bool success = true;

                    if (!string.IsNullOrEmpty(err))
                    {
                        EB.Debug.LogError(
                            "Could not start tutorial -  " +
                            "tutorial: " + tutorial.TutorialName +
                            " - tutorialId: " + tutorial.TutorialId +
                            " - error: " + err);
                        success = false;
                    }
                    else
                    {
                        // On success the local status is taken from the state in the server reply,
                        // not forced to RUNNING.
                        tutorial.Status = tutorialData.State;
                    }

                    if (callback != null)
                    {
                        callback(success);
                    }
                }
            ));
        }
    }

    /// <summary>
    /// Starts at most one sequential group per call. It reports false, null when the type is
    /// absent, when all groups are completed, or when a group is already RUNNING. Otherwise it
    /// starts the first not-started group and reports true with that group once the server
    /// confirms.
    /// </summary>
    public void RunNextSequentialTutorialGroup(EB.Action<bool, TutorialGroup> callback)
    {
        List<TutorialGroup> tutorialGroups = null;

        if (!_tutorials.TryGetValue(TUTORIAL_TYPE.SEQUENTIAL, out tutorialGroups))
        {
            if (callback != null)
            {
                callback(false, null);
            }

            return;
        }

        if (AllSequentialTutorialsCompleted)
        {
            // All tutorials have been completed
            if (callback != null)
            {
                callback(false, null);
            }

            return;
        }

        if (tutorialGroups.Count == 0)
        {
            if (callback != null)
            {
                callback(false, null);
            }

            return;
        }

        // startFTE stays true only if no COMPLETED group comes before the group being started,
        // that is, when that group is the first in sorted order. Example: statuses [COMPLETED,
        // NOT_STARTED] turn it false at index 0, so index 1 only starts its branch. Statuses
        // [NOT_STARTED, …] start the shared tutorial and then the branch.
        bool startFTE = true;

        foreach (TutorialGroup tutorialGroup in tutorialGroups)
        {
            if (tutorialGroup.Status == TUTORIAL_STATUS.COMPLETED)
            {
                startFTE = false;
                continue;
            }

            // A RUNNING group ahead of any not-started group blocks the call, so later groups
            // cannot start while an earlier one is active.
            if(tutorialGroup.Status == TUTORIAL_STATUS.RUNNING)
            {
                // Tutorial is running...wait for it to finish
                if (callback != null)
                {
                    callback(false, null);
                }

                return;
            }

            if (startFTE)
            {
                // The flag stays set across both requests. It is cleared on a StartTutorial error,
                // or otherwise only in the StartBranch reply.
                _waitingForServerResponse = true;

                EB.Sparx.TutorialManager.Instance.StartTutorial(SPARX_SEQUENTIAL_TUTORIAL_ID, EB.SafeAction.Wrap(this, (string error, TutorialUserData tutData) =>
                {
                    // If the shared tutorial cannot be started, the branch is not attempted and
                    // the callback gets false.
                    if (!string.IsNullOrEmpty(error))
                    {
                        _waitingForServerResponse = false;
                        EB.Debug.LogError("FTE tutorial could not be started - error: " + error);

                        if (callback != null)
                        {
                            callback(false, null);
                        }
                    }
                    else
                    {
                        EB.Sparx.TutorialManager.Instance.StartBranch(SPARX_SEQUENTIAL_TUTORIAL_ID, tutorialGroup.SparxGroupId, EB.SafeAction.Wrap(this, (string err, TutorialUserData tutorialData) =>
                        {
                            _waitingForServerResponse = false;

                            if (!string.IsNullOrEmpty(err))
                            {
                                EB.Debug.LogError("Tutorial " + tutorialGroup + " could not be started - error: " + err);

                                if (callback != null)
                                {
                                    callback(false, null);
                                }
                            }
                            else
                            {
                                // The group status comes from the server's branch state.
                                tutorialGroup.Status = tutorialData.State;

                                if (callback != null)
                                {
                                    callback(true, tutorialGroup);
                                }
                            }
                        }));
                    }
                }));
            }
            else
            {
                // Used for every group after the first completed one. The shared tutorial is
                // assumed to be started already, so only the branch is requested.
                _waitingForServerResponse = true;

                EB.Sparx.TutorialManager.Instance.StartBranch(SPARX_SEQUENTIAL_TUTORIAL_ID, tutorialGroup.SparxGroupId, EB.SafeAction.Wrap(this, (string err, TutorialUserData tutorialData) =>
                {
                    _waitingForServerResponse = false;

                    if (!string.IsNullOrEmpty(err))
                    {
                        EB.Debug.LogError("Tutorial group " + tutorialGroup + " could not be started - error: " + err);

                        if (callback != null)
                        {
                            callback(false, null);
                        }
                    }
                    else
                    {
                        tutorialGroup.Status = tutorialData.State;

                        if (callback != null)
                        {
                            callback(true, tutorialGroup);
                        }
                    }
                }));
            }

            // Only the first not-completed group is handled. The loop ends here whether or not the
            // server has replied yet.
            break;
        }
    }

    /// <summary>
    /// Looks the group up only among contextual groups, so a sequential group id reports false. If
    /// another contextual group is RUNNING the request is refused, but the group that is already
    /// running may be started again.
    /// </summary>
    public void RunContextualTutorial(int tutorialGroupId, EB.Action<bool> callback)
    {
        TutorialGroup tutorialGroup = FindTutorialGroup(tutorialGroupId, TUTORIAL_TYPE.CONTEXTUAL);

        if (tutorialGroup == null)
        {
            if (callback != null)
            {
                callback(false);
            }

            return;
        }

        // A contextual tutorial may begin only if no other contextual tutorial group is already running.

        TutorialGroup runningTutorialGroup = GetRunningTutorialGroup(TUTORIAL_TYPE.CONTEXTUAL);

        if (runningTutorialGroup != null && tutorialGroupId != runningTutorialGroup.GroupId)
        {
            if (callback != null)
            {
                callback(false);
            }

            return;
        }

        _waitingForServerResponse = true;

        // The group key itself is started as a server tutorial. On the reply the group is marked
        // RUNNING locally and the callback gets true.
        EB.Sparx.TutorialManager.Instance.StartTutorial(tutorialGroup.SparxGroupId, EB.SafeAction.Wrap(this, (string err, TutorialUserData tutorialData) =>
        {
            _waitingForServerResponse = false;
            tutorialGroup.Status = TUTORIAL_STATUS.RUNNING;

            if (callback != null)
            {
                callback(true);
            }
        }));
    }
    
    /// <summary>
    /// Returns the first RUNNING group in list order, or null. RunContextualTutorial uses it to
    /// allow one contextual group at a time.
    /// </summary>
    public TutorialGroup GetRunningTutorialGroup(TUTORIAL_TYPE tutorialType)
    {
        List<TutorialGroup> tutorialGroups = null;

        if (!_tutorials.TryGetValue(tutorialType, out tutorialGroups))
        {
            return null;
        }

        for (int i = 0; i < tutorialGroups.Count; i++)
        {
            if (tutorialGroups[i].Status == TUTORIAL_STATUS.RUNNING)
            {
                return tutorialGroups[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Clears every loaded group before merging, so only the given database remains.
    /// MergeTutorialDB keeps existing groups and their statuses.
    /// </summary>
    public void OverwriteTutorialDB(object obj)
    {
        UpdateTutorialDB(obj, true);
    }

    public void MergeTutorialDB(object obj)
    {
        UpdateTutorialDB(obj, false);
    }

    /// <summary>
    /// A null object is logged and ignored, leaving the catalogue untouched even when overwrite is
    /// requested.
    /// </summary>
    private void UpdateTutorialDB(object obj, bool overwrite)
    {
        if (obj == null)
        {
            EB.Debug.LogError("Error deserializing tutorial data");
            return;
        }

        if (overwrite)
        {
            DeleteAllTutorials();
        }

        // A missing key defaults to the current value, and only a larger value is kept. Example:
        // stored 40 and file 35 keeps 40; file 52 raises it to 52.
        int largestTutorialId = EB.Dot.Integer(TUTORIAL_LARGEST_TUTORIAL_ID_TAG, obj, _largestTutorialId);
        int largestTutorialGroupId = EB.Dot.Integer(TUTORIAL_LARGEST_TUTORIAL_GROUP_ID_TAG, obj, _largestTutorialGroupId);

        if (largestTutorialId > _largestTutorialId)
        {
            _largestTutorialId = largestTutorialId;
        }

        if (largestTutorialGroupId > _largestTutorialGroupId)
        {
            _largestTutorialGroupId = largestTutorialGroupId;
        }

        _dbHash = EB.Dot.String(TUTORIAL_DB_HASH_TAG, obj, _dbHash);

        // Each type's group array is read from this object under the type's name.
        Hashtable tutorialsJson = EB.Dot.Object(TUTORIAL_DATA_TAG, obj, (Hashtable)null);

        foreach (TUTORIAL_TYPE tutorialType in System.Enum.GetValues(typeof(TUTORIAL_TYPE)))
        {
            List<TutorialGroup> tutorialGroupList = null;

            // A type whose array is missing or fails to deserialize is skipped, and its existing
            // groups stay as they are.
            if(!EB.Serialization.Deserialize(EB.Dot.Array(tutorialType.ToString(), tutorialsJson, (ArrayList) null), ref tutorialGroupList))
            {
                continue;
            }

            List<TutorialGroup> currentTutorialGroupList = null;

            // Groups are matched by GroupId only within this type's list. A new group has its
            // tutorials tagged with the type and is appended unchanged. An existing group gets its
            // definition fields overwritten, while its Status and tutorial list are kept.
            if(_tutorials.TryGetValue(tutorialType, out currentTutorialGroupList))
            {
                foreach (TutorialGroup tutorialGroup in tutorialGroupList)
                {
                    tutorialGroup.TutorialType = tutorialType;

                    TutorialGroup existingTutorialGroup = FindTutorialGroup(currentTutorialGroupList, tutorialGroup.GroupId);

                    if(existingTutorialGroup == null)
                    {
                        foreach (Tutorial tutorial in tutorialGroup.Tutorials)
                        {
                            tutorial.TutorialType = tutorialType;
                        }

                        currentTutorialGroupList.Add(tutorialGroup);
                        continue;
                    }

                    existingTutorialGroup.GroupName = tutorialGroup.GroupName;
                    existingTutorialGroup.GroupId = tutorialGroup.GroupId;
                    existingTutorialGroup.GroupSequencePath = tutorialGroup.GroupSequencePath;
                    existingTutorialGroup.SortingIndex = tutorialGroup.SortingIndex;
                    existingTutorialGroup.TutorialType = tutorialGroup.TutorialType;

                    foreach (Tutorial tutorial in tutorialGroup.Tutorials)
                    {
                        tutorial.TutorialType = tutorialType;

                        // Looked up across all types and groups. An unknown id is appended to the
                        // existing group. A known id is updated through CloneData, keeping its
                        // status, only when it belongs to the same group id. Otherwise the loaded
                        // tutorial stays where it is and the incoming copy is dropped.
                        Tutorial existingTutorial = FindTutorial(tutorial.TutorialId);

                        if(existingTutorial == null)
                        {
                            existingTutorialGroup.AddTutorial(tutorial);
                            continue;
                        }

                        if (tutorial.TutorialGroupId == existingTutorial.TutorialGroupId)
                        {
                            existingTutorial.CloneData(tutorial);
                        }
                    }
                }
            }
            else
            {
                // Reached only when the type has no entry, which does not happen after
                // DeleteAllTutorials. The deserialized list is stored as is, without the
                // TutorialType assignments made in the merge branch.
                _tutorials[tutorialType] = tutorialGroupList;
            }
        }
    }

    /// <summary>
    /// Sorts groups and then each group's tutorials by ascending SortingIndex. List.Sort is not
    /// stable, so items with equal indices may end up in any relative order.
    /// </summary>
    private void SortTutorialsBySortingIndex()
    {
        foreach(TUTORIAL_TYPE tutorialType in System.Enum.GetValues(typeof(TUTORIAL_TYPE)))
        {
            List<TutorialGroup> tutorialGroupList = null;

            if (!_tutorials.TryGetValue(tutorialType, out tutorialGroupList))
            {
                continue;
            }

            tutorialGroupList.Sort((TutorialGroup tg1, TutorialGroup tg2) => { return tg1.SortingIndex.CompareTo(tg2.SortingIndex); });

            foreach(TutorialGroup tutorialGroup in tutorialGroupList)
            {
                tutorialGroup.Tutorials.Sort((Tutorial t1, Tutorial t2) => { return t1.SortingIndex.CompareTo(t2.SortingIndex); });
            }
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
    private static TutorialGroup FindTutorialGroup(List<TutorialGroup> tutorialGroupList, int groupId)
    {
        foreach(TutorialGroup tutorialGroup in tutorialGroupList)
        {
            if(tutorialGroup.GroupId == groupId)
            {
                return tutorialGroup;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a new list of groups whose status is exactly NOT_STARTED. RUNNING and COMPLETED
    /// groups are left out, and an absent type gives an empty list.
    /// </summary>
    public List<TutorialGroup> GetNotStartedTutorialGroups(TUTORIAL_TYPE tutorialType)
    {
        List<TutorialGroup> notStartedTutorialGroups = new List<TutorialGroup>();
        List<TutorialGroup> tutorialGroupList = null;

        if (!_tutorials.TryGetValue(tutorialType, out tutorialGroupList))
        {
            return notStartedTutorialGroups;
        }

        foreach (TutorialGroup tutorialGroup in tutorialGroupList)
        {
            if (tutorialGroup.Status == TUTORIAL_STATUS.NOT_STARTED)
            {
                notStartedTutorialGroups.Add(tutorialGroup);
            }
        }

        return notStartedTutorialGroups;
    }

    /// <summary>
    /// Reports false only when the type has no entry. Otherwise it completes every group in order
    /// and reports true once the chain ends, whatever each group's result was.
    /// </summary>
    public void CompleteAllTutorialGroups(TUTORIAL_TYPE tutorialType, EB.Action<bool> callback)
    {
        List<TutorialGroup> tutorialGroups = null;

        if (!_tutorials.TryGetValue(tutorialType, out tutorialGroups))
        {
            if (callback != null)
            {
                callback(false);
            }

            return;
        }

        CompleteTutorialGroups(tutorialGroups, 0, EB.SafeAction.Wrap(this, (bool tutorialGroupsCompleted) =>
        {
            if (callback != null)
            {
                callback(true);
            }
        }));
    }

    /// <summary>
    /// Completes one group at a time, moving to index + 1 only inside the previous group's
    /// callback, so the next group does not start before the previous one has finished. Example:
    /// with 3 groups it visits indices 0, 1 and 2, then index 3 reports true.
    /// </summary>
    public void CompleteTutorialGroups(List<TutorialGroup> tutorialGroups, int index, EB.Action<bool> callback)
    {
        if (index >= tutorialGroups.Count)
        {
            if (callback != null)
            {
                callback(true);
            }

            return;
        }

        CompleteTutorialGroup(tutorialGroups[index], EB.SafeAction.Wrap(this, (bool tutorialGroupCompleted) =>
        {
            CompleteTutorialGroups(tutorialGroups, index + 1, callback);
        }));
    }

    /// <summary>
    /// Completes every tutorial of the group in order. For a sequential group it then asks
    /// RunNextSequentialTutorialGroup to start the following group, and reports true whether or not
    /// one started.
    /// </summary>
    public void CompleteTutorialGroup(TutorialGroup tutorialGroup, EB.Action<bool> callback)
    {
        CompleteTutorials(tutorialGroup.Tutorials, EB.SafeAction.Wrap(this, (bool tutorialGroupCompleted) =>
        {
            if (tutorialGroup.TutorialType == TUTORIAL_TYPE.SEQUENTIAL)
            {
                RunNextSequentialTutorialGroup(EB.SafeAction.Wrap(this, (bool groupRunning, TutorialGroup nexRunningGroup) => 
                {
                    if (callback != null)
                    {
                        callback(true);
                    }
                }));
            }
            else
            {
                if (callback != null)
                {
                    callback(true);
                }
            }
        }));
    }

    /// <summary>
    /// Starts the per-index chain at the first tutorial and always reports true when it ends.
    /// </summary>
    private void CompleteTutorials(List<Tutorial> tutorials, EB.Action<bool> callback)
    {
        CompleteTutorials(tutorials, 0, EB.SafeAction.Wrap(this, (bool tutorialGroupCompleted) =>
        {
            if (callback != null)
            {
                callback(true);
            }
        }));
    }

    /// <summary>
    /// Same index-recursion pattern as CompleteTutorialGroups. Each tutorial is completed only
    /// after the previous one's callback has run.
    /// </summary>
    private void CompleteTutorials(List<Tutorial> tutorials, int index, EB.Action<bool> callback)
    {
        if (index >= tutorials.Count)
        {
            if (callback != null)
            {
                callback(true);
            }

            return;
        }

        CompleteTutorial(tutorials[index], EB.SafeAction.Wrap(this, (bool tutorialGroupCompleted) =>
        {
            CompleteTutorials(tutorials, index + 1, callback);
        }));
    }

    /// <summary>
    /// A null tutorial reports false. Otherwise the tutorial is marked COMPLETED locally before its
    /// group is checked, and the callback gets true even when the group is not complete yet.
    /// </summary>
    public void CompleteTutorial(Tutorial tutorial, EB.Action<bool> callback)
    {
        if (tutorial == null)
        {
            if (callback != null)
            {
                callback(false);
            }

            return;
        }

        tutorial.Status = TUTORIAL_STATUS.COMPLETED;

        CompleteTutorialGroupIfAllCompleted(tutorial.TutorialGroupId, EB.SafeAction.Wrap(this, (bool tutorialGroupCompleted) =>
        {
            if (callback != null)
            {
                callback(true);
            }
        }));
    }

    /// <summary>
    /// Reports false if the group is unknown or still has an uncompleted tutorial. Reports true at
    /// once if the group was already completed, with no server call. Example: in a group of three
    /// tutorials, completing the third is the first call that gets past the loop.
    /// </summary>
    private void CompleteTutorialGroupIfAllCompleted(int groupId, EB.Action<bool> callback)
    {
        TutorialGroup tutorialGroup = FindTutorialGroup(groupId);

        if (tutorialGroup == null)
        {
            if (callback != null)
            {
                callback(false);
            }

            return;
        }

        if (tutorialGroup.Status == TUTORIAL_STATUS.COMPLETED)
        {
            if (callback != null)
            {
                callback(true);
            }

            return;
        }

        foreach (Tutorial tutorial in tutorialGroup.Tutorials)
        {
            if (tutorial.Status != TUTORIAL_STATUS.COMPLETED)
            {
                if (callback != null)
                {
                    callback(false);
                }

                return;
            }
        }

        // A sequential group is completed only locally, and no per-group server call is made. Its
        // status must be set before AllSequentialTutorialsCompleted is read, since that property
        // checks group statuses. Otherwise the last group would never trigger completion of the
        // shared tutorial.
        if (tutorialGroup.TutorialType == TUTORIAL_TYPE.SEQUENTIAL)
        {
            tutorialGroup.Status = TUTORIAL_STATUS.COMPLETED;

            if (AllSequentialTutorialsCompleted)
            {
                // if this is the last tutorial group, then complete the main FTE tutorial
                _waitingForServerResponse = true;

                EB.Sparx.TutorialManager.Instance.CompleteTutorial(SPARX_SEQUENTIAL_TUTORIAL_ID, EB.SafeAction.Wrap(this, (string err, TutorialUserData tutorialData) =>
                {
                    _waitingForServerResponse = false;
                    bool success = true;

                    if (!string.IsNullOrEmpty(err))
                    {
                        success = false;
                    }

                    _waitingForServerResponse = false;

                    if (callback != null)
                    {
                        callback(true);
                    }
                }));
            }
            else
            {
                // Not all sequential tutorials are completed so just call the callback
                if (callback != null)
                {
                    callback(true);
                }
            }
        }
        else
        {
            // A contextual group is completed on the server under its own group key. The reply's
            // state becomes the group status, and a server error reports false.
            _waitingForServerResponse = true;

            EB.Sparx.TutorialManager.Instance.CompleteTutorial(tutorialGroup.SparxGroupId, EB.SafeAction.Wrap(this, (string err, TutorialUserData tutorialData) =>
            {
                bool success = true;
                _waitingForServerResponse = false;

                if (!string.IsNullOrEmpty(err))
                {
                    EB.Debug.LogError(
                        "Contextual tutorialGroup could not be completed - tutorialGroup: " + tutorialGroup.GroupName + 
                        "  GroupId: " + tutorialGroup.GroupId + 
                        "  error: " + err);

                    success = false;
                }
                else
                {
                    tutorialGroup.Status = tutorialData.State;
                }

                if (callback != null)
                {
                    callback(success);
                }
            }));
        }
    }

    /// <summary>
    /// Reports false and does nothing unless three things hold: sequential groups exist, the server
    /// user data has a started entry for the first group's key, and it has no entry for the shared
    /// sequential id. Otherwise it starts the next sequential group. It then locally completes, one
    /// after another, every sequential group whose server entry is Completed.
    /// </summary>
    void ConvertOldSequentialTutorialData(EB.Action<bool> callback)
    {
        List<TutorialGroup> seqTutorialGroups = null;

        if (!_tutorials.TryGetValue(TUTORIAL_TYPE.SEQUENTIAL, out seqTutorialGroups) ||
            seqTutorialGroups.Count == 0)
        {
            if (callback != null)
            {
                callback(false);
            }

            return;
        }

        TutorialGroup tutGroup = seqTutorialGroups[0];

        EB.Sparx.TutorialUserData firstTutorialUserData = null;

        if (!EB.Sparx.TutorialManager.Instance.UserData.TryGetValue(tutGroup.SparxGroupId, out firstTutorialUserData) ||
            firstTutorialUserData.State == EB.Sparx.TutorialState.NotStarted)
        {
            // First sequential tutorial was not started by the old tutorial service. We don't need to convert any data.
            if (callback != null)
            {
                callback(false);
            }

            return;
        }

        EB.Sparx.TutorialUserData sequentialFTEUserData = null;

        if (EB.Sparx.TutorialManager.Instance.UserData.TryGetValue(SPARX_SEQUENTIAL_TUTORIAL_ID, out sequentialFTEUserData))
        {
            // The old FTE has already been converted to sequential tutorials so we don't have to convert it
            if (callback != null)
            {
                callback(false);
            }

            return;
        }

        // The started flag and group passed to this callback are not used. The local catch-up with
        // the server entries runs in either case.
        RunNextSequentialTutorialGroup(EB.SafeAction.Wrap(this, (bool groupRunning, TutorialGroup nexRunningGroup) => 
        {
            // Sync old entry to new tutorial system
            List<TutorialGroup> tutorialGroupsToComplete = new List<TutorialGroup>();
            
            foreach (TutorialGroup tutorialGroup in seqTutorialGroups)
            {
                TutorialUserData userData = null;

                if (!EB.Sparx.TutorialManager.Instance.UserData.TryGetValue(tutorialGroup.SparxGroupId, out userData))
                {
                    continue;
                }

                if (userData.State == EB.Sparx.TutorialState.Completed)
                {
                    tutorialGroupsToComplete.Add(tutorialGroup);
                }
            }

            // Each sequential group completed here calls RunNextSequentialTutorialGroup again, so
            // following groups get started as the chain advances. The final callback reports true
            // regardless.
            CompleteTutorialGroups(tutorialGroupsToComplete, 0, EB.SafeAction.Wrap(this, (bool tutorialGroupsCompleted) =>
            {
                if (callback != null)
                {
                    callback(true);
                }
            }));
        }));
    }

    /// <summary>
    /// Normalizes local statuses. A completed group forces all its tutorials to COMPLETED. A
    /// not-started group forces them to NOT_STARTED. A running group is reset, along with its
    /// tutorials, to NOT_STARTED.
    /// </summary>
    void CleanupUserTutorialData()
    {
        foreach(TUTORIAL_TYPE tutorialType in System.Enum.GetValues(typeof(TUTORIAL_TYPE)))
        {
            List<TutorialGroup> tutorialGroupList = null;

            if (!_tutorials.TryGetValue(tutorialType, out tutorialGroupList))
            {
                continue;
            }

            int lastCompletedIndex = -1;

            for (int i = 0; i < tutorialGroupList.Count; ++i)
            {
                TutorialGroup tutorialGroup = tutorialGroupList[i];

                switch(tutorialGroup.Status)
                {
                    case TUTORIAL_STATUS.COMPLETED:
                    {
                        foreach (Tutorial tutorial in tutorialGroup.Tutorials)
                        {
                            tutorial.Status = TUTORIAL_STATUS.COMPLETED;
                        }

                        lastCompletedIndex = i;
                        break;
                    }
                    case TUTORIAL_STATUS.NOT_STARTED:
                    {
                        foreach (Tutorial tutorial in tutorialGroup.Tutorials)
                        {
                            tutorial.Status = TUTORIAL_STATUS.NOT_STARTED;
                        }
                        break;
                    }
                    case TUTORIAL_STATUS.RUNNING:
                    {
                        tutorialGroup.Status = TUTORIAL_STATUS.NOT_STARTED;
                        foreach (Tutorial tutorial in tutorialGroup.Tutorials)
                        {
                            tutorial.Status = TUTORIAL_STATUS.NOT_STARTED;
                        }
                        break;
                    }
                }
            }

            // For sequential groups, every group before the last completed one is also forced to
            // COMPLETED. Example: [COMPLETED, NOT_STARTED, COMPLETED, RUNNING] gives
            // lastCompletedIndex 2, so index 1 becomes COMPLETED and index 3 was already reset,
            // ending as [C, C, C, N]. With no completed group the index stays -1 and nothing
            // changes.
            if (tutorialType == TUTORIAL_TYPE.SEQUENTIAL)
            {
                for (int i = 0; i < lastCompletedIndex; ++i)
                {
                    tutorialGroupList[i].Status = TUTORIAL_STATUS.COMPLETED;

                    foreach(Tutorial tutorial in tutorialGroupList[i].Tutorials)
                    {
                        tutorial.Status = TUTORIAL_STATUS.COMPLETED;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Resets every group and tutorial of every type to NOT_STARTED locally. No server call is
    /// made.
    /// </summary>
    public void ResetAllTutorials()
    {
        foreach (TUTORIAL_TYPE tutorialType in System.Enum.GetValues(typeof(TUTORIAL_TYPE)))
        {
            List<TutorialGroup> tutorialGroupList = null;

            if (!_tutorials.TryGetValue(tutorialType, out tutorialGroupList))
            {
                continue;
            }

            foreach (TutorialGroup tutorialGroup in tutorialGroupList)
            {
                foreach (Tutorial tutorial in tutorialGroup.Tutorials)
                {
                    tutorial.Status = TUTORIAL_STATUS.NOT_STARTED;
                }

                tutorialGroup.Status = TUTORIAL_STATUS.NOT_STARTED;
            }
        }
    }

    // Resets a tutorial group if it has a jump to race id
    // Making that race id available for a user to play
    public bool ResetTutorialGroupWithJumpToRaceId(int tutorialGroupId)
    {
        // Reports false for an unknown group, a completed group, an empty group, or a group whose
        // first tutorial has no jump race id. Otherwise the first tutorial becomes RUNNING and the
        // rest NOT_STARTED. The group's own status is left unchanged.
        TutorialGroup tutorialGroup = FindTutorialGroup(tutorialGroupId);

        if (tutorialGroup == null || tutorialGroup.Status == TUTORIAL_STATUS.COMPLETED)
        {
            return false;
        }

        if (tutorialGroup.Tutorials.Count == 0)
        {
            return false;
        }

        if(string.IsNullOrEmpty(tutorialGroup.Tutorials[0].JumpToRaceID))
        {
            return false;
        }

        tutorialGroup.Tutorials[0].Status = TUTORIAL_STATUS.RUNNING;

        for (int i = 1; i < tutorialGroup.Tutorials.Count; ++i)
        {
            tutorialGroup.Tutorials[i].Status = TUTORIAL_STATUS.NOT_STARTED;
        }

        return true;
    }

    /// <summary>
    /// Returns an empty string for an unknown id, which callers cannot tell apart from a tutorial
    /// that has an empty jump race id.
    /// </summary>
    public string GetTutorialJumpRaceId(int tutorialID)
    {
        Tutorial tutorial = FindTutorial(tutorialID);
        if (tutorial != null)
        {
            return tutorial.JumpToRaceID;
        }

        return string.Empty;
    }

    /// <summary>
    /// Replaces the dictionary instead of clearing it, so lists returned earlier still hold the old
    /// groups. The largest-id counters and the hash are not reset.
    /// </summary>
    void DeleteAllTutorials()
    {
        _tutorials = new Dictionary<TUTORIAL_TYPE, List<TutorialGroup>>();

        foreach (TUTORIAL_TYPE tutorialType in System.Enum.GetValues(typeof(TUTORIAL_TYPE)))
        {
            _tutorials[tutorialType] = new List<TutorialGroup>();    
        }
    }

    /// <summary>
    /// Builds a multi-line debug text with counts and the waiting flag. Details of the current
    /// tutorial and its group are added only when a RUNNING tutorial is found in the first running
    /// group of the type.
    /// </summary>
    private string GetTutorialGUIString(TUTORIAL_TYPE tutorialType)
    {
        string guiString = tutorialType.ToString() + "\n\n";

        guiString += tutorialType.ToString() + " - Total Groups: " + GetTotalTutorialGroups(tutorialType) + "  Total Tutorials: " + GetTotalTutorials(tutorialType) + "\n\n";
        guiString += "\nWaiting For Server Response: " + _waitingForServerResponse;

        Tutorial currentTutorial = GetCurrentRunningTutorial(tutorialType);

        if (currentTutorial != null)
        {
            TutorialGroup tutorialGroup = FindTutorialGroup(currentTutorial.TutorialGroupId);

            if (tutorialGroup != null)
            {
                guiString += "\n\nCurrent Tutorial Group Id: " + tutorialGroup.GroupId;
                guiString += "\nTutorial Group Name: " + tutorialGroup.GroupName;
                guiString += "\nTutorial Group Status: " + tutorialGroup.Status.ToString();
            }

            guiString += "\n\nCurrent Tutorial Id: " + currentTutorial.TutorialId;
            guiString += "\nTutorial Name: " + currentTutorial.TutorialName;
            guiString += "\nTutorial Sequence: " + currentTutorial.TutorialSequencePath;
            guiString += "\nTutorial RaceId to Start Tutorial: " + currentTutorial.RaceIdToStartTutorial;
            guiString += "\nTutorial Jump to RaceID: " + currentTutorial.JumpToRaceID;
            guiString += "\nTutorial Status: " + currentTutorial.Status.ToString();
        }

        return guiString;
    }
}
