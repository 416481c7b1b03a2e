/*
 * Keeps, for each material type, a pair of default and blur materials for a car in a serialized
 * list. AddMaterial fills the list and GetMaterial searches it front to back.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarMaterial : CarVuPrefab
{
    [System.Serializable]
    public class BodyPartMaterial
    {
        public CarMaterial.CAR_MATERIAL_TYPE _materialType;
        public Material _defaultMaterial;
        public Material _blurMaterial;
    }

    public enum CAR_MATERIAL_TYPE
    {
        GENERIC = 0,
        BODY,
        HOOD,
        RIM,
        RIM_BLUR,
		RIM_MATERIAL,
		SPOILER_MATERIAL,
		// please add additional materials above this line
    }
	
	public List<BodyPartMaterial> _materials = new List<BodyPartMaterial>();

    /// <summary>
    /// Returns the first entry whose type matches, or null when none has been added for that type.
    /// </summary>
    public BodyPartMaterial GetMaterial(CAR_MATERIAL_TYPE materialType)
    {
        foreach (BodyPartMaterial mat in _materials)
        {
            if (mat._materialType == materialType)
            {
                return mat;
            }
        }
        return null;
    }

    /// <summary>
    /// If an entry for the type already exists, only the slot chosen by isBlur is overwritten. For
    /// example, adding RIM with material a and then RIM blur with b gives one entry holding both.
    /// </summary>
    public void AddMaterial(CAR_MATERIAL_TYPE materialType, Material material, bool isBlur)
    {
		foreach( BodyPartMaterial mat in _materials )
		{
			if( mat._materialType == materialType )
			{
				if( isBlur )
				{
					mat._blurMaterial = material;
                }
                else
                {
					mat._defaultMaterial = material;
				}
				return;
			}
		}
		
		BodyPartMaterial bodyPart = new BodyPartMaterial();
		bodyPart._materialType = materialType;
		if( isBlur ){
			bodyPart._blurMaterial = material;
		}else{
			bodyPart._defaultMaterial = material;
		}
		
		_materials.Add( bodyPart );
    }
}
