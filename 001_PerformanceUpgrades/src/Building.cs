using UnityEngine;

/// <summary>
/// Authoring data: a building prefab that road tools line up along a road segment by its width.
/// Its sign slots each hold alternative signs, one of which is shown.
/// </summary>
public class Building : MonoBehaviour
{
    public float width = 10.0f;

    /// <summary>
    /// Each slot's alternatives are the children of the slot object.
    /// </summary>
    public GameObject[] signSlots = new GameObject[0];

    public void PopulateSigns()
    {
        foreach (GameObject slot in signSlots)
        {
            if (slot == null || slot.transform.childCount == 0)
            {
                continue;
            }
            int shown = Random.Range(0, slot.transform.childCount);
            for (int i = 0; i < slot.transform.childCount; i++)
            {
                slot.transform.GetChild(i).gameObject.SetActive(i == shown);
            }
        }
    }
}
