using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts the reasons (flags) the UI is busy. While a flag that blocks input is up, the back button
/// does nothing. Each AddBlocker is undone by one RemoveBlocker of the same flag.
/// </summary>
public class BusyBlockerManager : MonoBehaviour
{
    public class BlockerFlag
    {
        public readonly string name;
        public readonly bool blocksInput;

        public BlockerFlag(string name, bool blocksInput)
        {
            this.name = name;
            this.blocksInput = blocksInput;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public static BusyBlockerManager Instance { get; private set; }

    readonly Dictionary<BlockerFlag, int> _counts = new Dictionary<BlockerFlag, int>();

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // owner: the object the blocker is for; the callers pass none, and blockers are counted per flag.
    public void AddBlocker(BlockerFlag flag, object owner = null)
    {
        int count;
        _counts.TryGetValue(flag, out count);
        _counts[flag] = count + 1;
    }

    public void RemoveBlocker(BlockerFlag flag, object owner = null)
    {
        int count;
        if (!_counts.TryGetValue(flag, out count))
        {
            EB.Debug.LogWarning("BusyBlockerManager: removing blocker {0} that is not up", flag);
            return;
        }
        if (count <= 1)
        {
            _counts.Remove(flag);
        }
        else
        {
            _counts[flag] = count - 1;
        }
    }

    /// <summary>
    /// True while the flag is up.
    /// </summary>
    public bool CheckBlocker(BlockerFlag flag)
    {
        return _counts.ContainsKey(flag);
    }

    internal bool IsBlockingInput
    {
        get
        {
            foreach (BlockerFlag flag in _counts.Keys)
            {
                if (flag.blocksInput)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
