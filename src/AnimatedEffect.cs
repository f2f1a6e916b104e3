/*
 * Deactivates the object once timeLeft seconds have passed, freeing it for its pool.
 */
using UnityEngine;

public class AnimatedEffect : MonoBehaviour
{
	public float timeLeft;

	private void Update()
	{
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0f)
		{
			gameObject.SetActive(false);
		}
	}
}
