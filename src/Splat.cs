using UnityEngine;

/// <summary>
/// The mark on the ground that shows an attack's area; its art is a blank placeholder.
/// </summary>
public class Splat : MonoBehaviour
{
	public float opacity;
}
