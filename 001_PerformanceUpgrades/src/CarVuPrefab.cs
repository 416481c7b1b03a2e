/*
 * Tags a prefab with a visual upgrade category and an OEM flag.
 */
using EB;
using UnityEngine;

public class CarVuPrefab : MonoBehaviour
{
    public CarDB.VISUAL_UPGRADE_CATEGORY _visualUpgradeCategory;
    public bool _oem;
}
