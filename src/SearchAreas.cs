/*
 * Shapes that test whether a point lies in an area placed at a position and turned to a facing,
 * which is taken as a unit vector on the ground.
 */
using UnityEngine;

public abstract class SearchArea
{
	public abstract bool Contains(Vector3 position, Vector3 facing, Vector3 point);
}

public class SectorSearchArea : SearchArea
{
	private readonly float radius;
	private readonly float angle;

	public SectorSearchArea(float radius, float angle)
	{
		this.radius = radius;
		this.angle = angle;
	}

	public override bool Contains(Vector3 position, Vector3 facing, Vector3 point)
	{
		Vector3 offset = point - position;
		offset.y = 0f;
		// angle is the full width in radians; a point within half of it from facing passes.
		return offset.magnitude <= radius && Vector3.Dot(offset.normalized, facing) >= Mathf.Cos(angle / 2f);
	}
}

/// <summary>
/// Centred on the position, its length along the facing.
/// </summary>
public class RectangularSearchArea : SearchArea
{
	private readonly float width;
	private readonly float length;

	public RectangularSearchArea(float width, float length)
	{
		this.width = width;
		this.length = length;
	}

	public override bool Contains(Vector3 position, Vector3 facing, Vector3 point)
	{
		Vector3 offset = point - position;
		float along = Vector3.Dot(offset, facing);
		float across = Vector3.Dot(offset, new Vector3(facing.z, 0f, -facing.x));
		// Compares squares against half sizes: width 2 and length 4 take a point 1.5 ahead and 0.8
		// aside, as 2.25 ≤ 4 and 0.64 ≤ 1.
		return along * along <= length * length / 4f && across * across <= width * width / 4f;
	}
}

public class CircularSearchArea : SearchArea
{
	private readonly float radius;

	public CircularSearchArea(float radius)
	{
		this.radius = radius;
	}

	public override bool Contains(Vector3 position, Vector3 facing, Vector3 point)
	{
		Vector3 offset = point - position;
		offset.y = 0f;
		// Ignores facing and height.
		return offset.magnitude <= radius;
	}
}
