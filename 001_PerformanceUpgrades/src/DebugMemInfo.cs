/*
 * Shows memory diagnostics as text in an immediate-mode GUI panel. DrawGeneralMemInfo reads Unity
 * profiler counters, keeps a running peak of Mono heap use, and adds texture-pool figures when a
 * pool instance exists. DrawMemCheckerData offers a start/stop toggle for EB.MemChecker collection
 * and lists the names of its live nodes. Both pass their text to DrawDataBox, which draws it in a
 * scrollable box over a shared semi-transparent black texture.
 */
using UnityEngine;
using System;

public class DebugMemInfo : MonoBehaviour
{
    public bool Show { get; set; }
    private const float _hiResButtonSize = 70;
    private const float _lowResButtonSize = 35;
    /// <summary>
    /// Turns byte counts into megabytes, e.g. 3,145,728 bytes / 1,048,576 shows as 3.0000.
    /// </summary>
    private const float TO_MB = 1024f * 1024f;
    private Texture2D _uiBlackBgTexture;
    private float _buttonSize;

    private void Awake()
    {
        Show = false;
    }

    private Vector2 _generalMemScrollPos = new Vector2();
    /// <summary>
    /// Highest Mono used size seen since the last reset; it starts at 0 and is set back to 0 by the
    /// reset button.
    /// </summary>
    private uint _peakHeap;
    private void DrawGeneralMemInfo()
    {
        if (GUILayout.Button("Reset Peak Heap", GUILayout.MinHeight(_buttonSize)))
        {
            _peakHeap = 0;
        }

        // The peak is sampled only when this method draws, so a spike that falls between draws is
        // not recorded.
        if (UnityEngine.Profiler.GetMonoUsedSize() > _peakHeap)
        {
            _peakHeap = UnityEngine.Profiler.GetMonoUsedSize();
        }

        string data = string.Empty;
        data += "\nMono Heap Used: " + ((float)UnityEngine.Profiler.GetMonoUsedSize() / TO_MB).ToString("0.0000");
        data += "\t\t\tPeak Heap Used: " + ((float)_peakHeap / TO_MB).ToString("0.0000");          
        data += "\nMono Heap Size: " + ((float)UnityEngine.Profiler.GetMonoHeapSize() / TO_MB).ToString("0.0000");
        data += "\nTotal Allocated Mem: " + ((float)UnityEngine.Profiler.GetTotalAllocatedMemory() / TO_MB).ToString("0.0000");
        data += "\nTotal Reserved Mem: " + ((float)UnityEngine.Profiler.GetTotalReservedMemory() / TO_MB).ToString("0.0000");
        data += "\nTotal Unused Reserved Mem: " + ((float)UnityEngine.Profiler.GetTotalUnusedReservedMemory() / TO_MB).ToString("0.0000");

        // The texture-pool lines are added only while the pool singleton exists.
        if (TexturePoolManager.Instance != null)
        {
            data += "\n\n\nDeadTexturePoolMemoryUsed: " + ((float)(TexturePoolManager.Instance.DeadTexturePoolMemoryUsed) / TO_MB).ToString("0.0000");
            data += "\nTotalTexturePoolMemoryUsed: " + ((float)(TexturePoolManager.Instance.TexturePoolMemoryUsed) / TO_MB).ToString("0.0000");
            data += "\nDeadTexturePoolSize: " + ((float)(TexturePoolManager.kDeadTexturePoolSize) / TO_MB).ToString("0.0000");
        }

        GUI.color = Color.green;
        DrawDataBox(data, ref _generalMemScrollPos);
        GUI.color = Color.white;
    }

    private Vector2 _memCheckerScrollPos = new Vector2();
    
    private void DrawMemCheckerData()
    {
        // The toggle appears only when the node list exists, but the data box is always drawn and
        // shows an empty string when the list is null.
        if(EB.MemChecker.nodes != null)
        {
            bool isEnabled = EB.MemChecker.IsCollecting();
            if (GUILayout.Button(isEnabled ? "Stop Collecting" : "Start Collecting", GUILayout.MinHeight(_buttonSize)))
            {
                EB.MemChecker.EnableCollecting(!isEnabled);
            }
        }

        DrawDataBox(GetMemCheckerNodes(), ref _memCheckerScrollPos);
    }

    private void DrawDataBox(string data, ref Vector2 scrollPos) 
    {
        float scrollbarMaxHeight = 200;

        GUIStyle blackBackgroundStyle = new GUIStyle();
        // The background texture is made once and reused on every call, while the GUIStyle objects
        // are rebuilt each call.
        if (_uiBlackBgTexture == null)
        {
            _uiBlackBgTexture = DebugMenu.MakeTex(1, 1, new Color(0f, 0f, 0f, 0.8f));
        }
        blackBackgroundStyle.normal.background = _uiBlackBgTexture;

        GUILayout.BeginVertical(blackBackgroundStyle);

        GUIStyle scrollbarStyle = new GUIStyle(GUI.skin.verticalScrollbar);
        // Outside the editor the scrollbar scales with _buttonSize; for 70 the padding is
        // (int)70/4 = 17 and the width is 35.
        if (!Application.isEditor)
        {
            scrollbarStyle.padding = new RectOffset((int)_buttonSize/4, 0, 0, 0);
            scrollbarStyle.fixedWidth = _buttonSize / 2;
            scrollbarStyle.fixedHeight = scrollbarMaxHeight;
        }

        // Each caller passes its own scroll field by ref, so every box keeps its own position
        // between frames.
        scrollPos = GUILayout.BeginScrollView(scrollPos, GUI.skin.verticalScrollbar, scrollbarStyle);
        GUILayout.Label(data);            
        GUILayout.EndScrollView();
        
        GUILayout.EndVertical();
    }

    string GetMemCheckerNodes()
    {
        if (EB.MemChecker.nodes == null)
            return string.Empty;


        // Stale nodes are pruned before Total is read. The loop still checks IsAlive for each
        // node, so it names only targets that are still reachable at that moment.
        EB.MemChecker.RemoveStale();

        string data = "Total: " + EB.MemChecker.nodes.Count;
        data += "\nRemaining Objects in Memory:\n\n";

        for (int i = 0; i < EB.MemChecker.nodes.Count; ++i)
        {
            if(EB.MemChecker.nodes[i].weak.IsAlive)
            {
                data += EB.MemChecker.nodes[i].name + "\n";
            }
        }
        return data;
    }
}
