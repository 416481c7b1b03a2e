/*
 * Destroys its GameObject once its ParticleSystem has finished and is no longer alive.
 */
using UnityEngine;

public class ParticleKiller : MonoBehaviour 
{
	void LateUpdate () 
	{
		if(GetComponent<ParticleSystem>() != null && !GetComponent<ParticleSystem>().IsAlive())
		{
			GameObject.Destroy(this.gameObject);
		}
	}
}
