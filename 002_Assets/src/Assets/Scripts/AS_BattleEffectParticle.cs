/*
 * Shows and hides a ParticleSystem on the same GameObject and keeps isActive in step with whether
 * the object is active. Awake deactivates the object, so nothing shows until Play, StartLoop or
 * StartEffect turns it on. StartLoop and Play leave the effect running until Stop is called, while
 * StartEffect hides it again by itself. Every method does nothing when no ParticleSystem is found,
 * and SetSide mirrors the effect by flipping the x scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_BattleEffectParticle : MonoBehaviour
{
	
	public bool isActive;

	void Awake()
	{
		gameObject.SetActive(false);
	}

	void Start()
	{
	}


	////////////////////EMIT/////////////////////
	public void Emit(int count)
	{
		ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();
		if (particle)
		{
			particle.Emit(count);
		}
	}
	
	
	///////////////////PLAY/////////////////////
	public void Play()
	{
		ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();
		if (particle)
		{
			gameObject.SetActive(true);
			isActive = true;
			particle.Play();
		}
	}
	
	
	/////////////////START///////////////////
	public void StartEffect(bool _isScaleUpStart)
	{
		ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();
		if (particle)
		{
			gameObject.SetActive(true);
			isActive = true;
			particle.Play();
			// The effect is hidden once every particle could have finished, which is the emission
			// duration plus the particle lifetime; for example, a 2 s duration and a 0.5 s
			// lifetime hide it after 2.5 s.
			StartCoroutine(WaitLength(particle.duration + particle.startLifetime));
		}
	}

	private IEnumerator WaitLength(float length)
	{		
		yield return new WaitForSeconds(length);		
		isActive = false;	
		gameObject.SetActive(false);		
	}

	/////////////////START//////////////////
	public void StartLoop(bool _isScaleUpStart)
	{
		ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();
		if (particle)
		{
			gameObject.SetActive(true);
			isActive = true;
			particle.Play();
		}
	}

	///////////////////STOP//////////////////
	public void Stop()
	{
		ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();
		if (particle)
		{
			
			// Deactivating the object also halts any pending WaitLength coroutine that StartEffect
			// started.
			gameObject.SetActive(false);
			isActive = false;
			particle.Stop();
		}
	}

	/////////////////SET SIDE////////////////
	public void SetSide(AS_Side side)
	{
		if (side == AS_Side.LEFT)
		{
			transform.localScale = new Vector3(1, 1, 1);
		}
		else
		{
			transform.localScale = new Vector3(-1, 1, 1);
		}
	}

}
