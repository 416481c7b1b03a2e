/*
 * Stores the positions of objects tagged "ShadowLight", which ShadowManager reads to build its
 * light quadtree.
 */
using UnityEngine;


namespace SOLTALIX.Rendering
{
	public class ShadowManagerData : MonoBehaviour
	{
		public Vector3[] ShadowLights;

		public void GatherShadowLights()
		{
			GameObject[] sl = GameObject.FindGameObjectsWithTag("ShadowLight");

			// With no tagged objects, the previous array is kept.
			if(sl.Length > 0)
			{
				if(ShadowLights == null || (ShadowLights.Length != sl.Length))
				{
					ShadowLights = new Vector3[sl.Length];
				}
				for(int i = 0; i < sl.Length; ++i)
				{
					GameObject shadowLight = sl[i];
					ShadowLights[i] = shadowLight.transform.position;
				}
			}
		}
	}
}
