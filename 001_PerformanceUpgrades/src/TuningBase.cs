using UnityEngine;

using EB.Sparx;

/// <summary>
/// Base for tuning holders; LoadTuningData reads field names by reflection on the runtime type, so
/// subclass fields are included.
/// </summary>
public class TuningBase : MonoBehaviour
{
    public void LoadTuningData()
    {
        TuningManager tuningManager = Hub.Instance.TuningManager;

        // apply tuning to every public instance field of a primitive, string or enum type
        foreach (System.Reflection.FieldInfo field in GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
        {
            // Arrays, lists and nested objects are skipped; only primitives, strings and enums get
            // server values.
            if ((field.FieldType.IsPrimitive == true) || (field.FieldType == typeof(string)) || (field.FieldType.IsEnum == true))
            {
                // Key is "tuning." plus the field name passed through SafeKey.
                string name = "tuning." + EB.StringUtil.SafeKey(field.Name);
                tuningManager.Apply(this, field, name);
            }
        }
    }
}
