/*
 * Area marker placed by attack components; opacity comes from the chain's root.
 */
using UnityEngine;

public class Splat : MonoBehaviour
{
	public float opacity;
}
