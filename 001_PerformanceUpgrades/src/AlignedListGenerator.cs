/*
 * Clones the template under this object numberToGenerate times and records the clones in
 * generatedItems. Each clone with an EBGWidgetContainer is also entered in the AlignUIElements on
 * this object, which then lays out only its alignedObjects instead of its active children.
 * DestroyInstances removes both the entries and the clones, keeping the two lists in step.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes numberToGenerate copies of its template under itself and lines them up with the
/// AlignUIElements on this object.
/// </summary>
public class AlignedListGenerator : MonoBehaviour
{
    public GameObject template;
    public int numberToGenerate;
    public List<GameObject> generatedItems = new List<GameObject>();

    public void Generate(EB.Action onGenerated)
    {
        AlignUIElements align = GetComponent<AlignUIElements>();
        for (int i = 0; i < numberToGenerate; i++)
        {
            GameObject item = NGUITools.AddChild(gameObject, template);
            // AlignUIElements skips inactive objects, so each clone is switched on whatever the
            // template's state.
            item.SetActive(true);
            generatedItems.Add(item);
            if (align != null)
            {
                EBGWidgetContainer container = item.GetComponent<EBGWidgetContainer>();
                if (container != null)
                {
                    AlignUIElements.AlignedObject aligned = new AlignUIElements.AlignedObject();
                    aligned.widgetHolder = container;
                    align.alignedObjects.Add(aligned);
                }
            }
        }
        if (align != null)
        {
            // Laid out once, after every clone is registered; calling Generate again without
            // DestroyInstances appends more clones after the existing ones.
            align.Reposition();
        }
        if (onGenerated != null)
        {
            onGenerated();
        }
    }

    public void DestroyInstances()
    {
        AlignUIElements align = GetComponent<AlignUIElements>();
        foreach (GameObject item in generatedItems)
        {
            if (align != null)
            {
                align.alignedObjects.RemoveAll(a => a.widgetHolder != null && a.widgetHolder.gameObject == item);
            }
            Destroy(item);
        }
        generatedItems.Clear();
    }
}
