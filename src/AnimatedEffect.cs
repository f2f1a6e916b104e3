using UnityEngine;

/// <summary>
/// A one-shot effect that plays for its time and goes back to its pool; its art is a blank
/// placeholder.
/// </summary>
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
