/*
 * Fits a 3D camera's viewport to the screen and shakes it on request. FixedUpdate reruns
 * AdjustScale whenever Screen's size differs from the stored values. The viewport always spans the
 * full width from the vertical midpoint. Shake restarts a jitter around the position captured in
 * Start, which Update applies each frame. Once shakeTime passes MAX_SHAKE_TIME, Update puts the
 * camera back at that position.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AS_3DCameraClass : MonoBehaviour {
	
	public Rect rect;
	private Camera camera;
	public float lastScreenWidth;
	public float lastScreenHeight;
	
    readonly float MAX_SHAKE_TIME = 1.0f; // max 1 second
    float shakeAmount = 1f;
    float shakeDecay = 0.002f;
    float shakeTime = 1.0f;

    Vector3 originalPos;
    bool isShaking = false;
	
	void Start() {      
        // Every shake centres on and ends at this Start-time position, so any later move of the
        // camera is overwritten by the next shake.
        originalPos = transform.position;
		AdjustScale();
    }
	
	void Update() {
        if (isShaking)
        {
            shakeTime += Time.deltaTime;
            if (shakeTime > MAX_SHAKE_TIME)
            {
                isShaking = false;
                gameObject.transform.position = originalPos;
                return;
            }
            gameObject.transform.position = originalPos + Random.insideUnitSphere * shakeAmount;
            // With the decay set in Shake, the radius falls linearly and reaches half its starting
            // value after the one-second shake.
            shakeAmount -= shakeDecay * Time.deltaTime;
        }
    }

	void FixedUpdate()
	{
		if (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height)
			AdjustScale();
	}

    public void Shake(float amount)
    {
		shakeAmount = amount;
		shakeDecay = shakeAmount * 0.5f; // max 1 second, so half the shake amount for smooth fade out
        isShaking = true;
        shakeTime = 0;
    }
	
	void AdjustScale()
	{
		lastScreenWidth = Screen.width;
		lastScreenHeight = Screen.height;
		
		float sAspect = 2f/3f; //2:3 ratio
		float sAspect2 = 9f/16f;//9:16 ratio
		float sTargetAspect = (float)Screen.width/(float)Screen.height;
		
		float scaleAspect = sTargetAspect/sAspect;
		
		camera = GetComponent<Camera>();
		
		// A screen narrower than 2:3 gets a shorter viewport. For example, 1080x1920 gives aspect
		// 0.5625 and scale 0.84375, so height is 0.421875 + 0.04 = 0.461875.
		if (scaleAspect < 1)
		{
			rect = camera.rect;
			rect.width = 1f;
			rect.x = 0f;
			rect.y = 0.5f;
			rect.height = scaleAspect/2 + 0.04f;
			camera.rect = rect;
		} else {
			float screenAspect1 = 1/scaleAspect;
			
			rect = camera.rect;
			
			rect.width = 1f;
			rect.height = 0.5f;
			
			rect.x = 0;
			rect.y = 0.5f;
			camera.rect = rect;
		}
	}
}
