/*
 * Plays a particle effect where a new touch lands, cycling through four pooled instances made
 * under TouchEffectLayer in Awake.
 */
using UnityEngine;

public class AS_TouchEffectClass : MonoBehaviour {

	
	GameObject[] ParticleObject = new GameObject[4];
	
	public GameObject TouchEffectLayer;
	
	public GameObject ParticlePrefab;
		
	bool touch = false;
	
	public tk2dCamera Cam;
	
	int ParticleCount =0;
	
	Vector3 PosBuf;
	
	void Awake()
	{
		for(var i=0;i<4;i++)
		{
			ParticleObject[i] = Instantiate(ParticlePrefab)as GameObject;
			ParticleObject[i].transform.parent = TouchEffectLayer.transform;
			ParticleObject[i].SetActive(false);
		}
	}
	
	void Start () {
	
	}
	
	void Update () {
	
		if(Input.touchCount == 0)
		{
	        touch = false;
	        return;
	    }
		
		// Only the first frame of a touch spawns an effect, and touch stays true until every
		// finger lifts.
		if(!touch){
		Ray r = Cam.ScreenCamera.ScreenPointToRay (Input.GetTouch(0).position);
		PosBuf = r.origin;
		PosBuf.z = 0;
		
		ParticleObject[ParticleCount].transform.localPosition = PosBuf;
		ParticleObject[ParticleCount].SetActive(false);
		// Turning the instance off and then on restarts one that is still playing.
		ParticleObject[ParticleCount].SetActive(true);
		
		ParticleCount ++;
		if(ParticleCount >= 4)
		{
			if(ParticleCount>=4)ParticleCount=0;
		}
		
		}
		
		touch = true;
	}
}
