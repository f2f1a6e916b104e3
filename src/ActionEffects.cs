/*
 * Effects that an execute component applies to each unit it hits: Apply once, Update each frame of
 * the stage, Finish when the stage ends; the base hooks do nothing.
 */
using UnityEngine;

public abstract class ActionEffect
{
	public virtual void Apply(Action action, Unit target)
	{
	}

	public virtual void Update(Action action, Unit target, float deltaTime)
	{
	}

	public virtual void Finish(Action action, Unit target)
	{
	}
}

public class DamageEffect : ActionEffect
{
	private readonly float push;
	private readonly int damage;
	private readonly bool interrupt;

	public DamageEffect(float push, int damage, bool interrupt = true)
	{
		this.push = push;
		this.damage = damage;
		this.interrupt = interrupt;
	}

	public override void Apply(Action action, Unit target)
	{
		// The push points away from the caster's current position, not from the area.
		target.TakeDamage(action.caster, action.caster.transform.position, damage, push, interrupt);
	}
}

/// <summary>
/// Each frame takes the given share of the targets' offset from center along axes' local axis.
/// </summary>
public class PersistentMagnetEffect : ActionEffect
{
	private readonly float strength;
	private readonly Transform center;
	private readonly Transform axes;
	private readonly Vector3 axis;

	public PersistentMagnetEffect(float strength, Transform center, Transform axes, Vector3 axis)
	{
		this.strength = strength;
		this.center = center;
		this.axes = axes;
		this.axis = axis;
	}

	public override void Update(Action action, Unit target, float deltaTime)
	{
		Vector3 direction = axes.TransformDirection(axis);
		// Example: strength 0.5 and a target 4 units from center along the axis moves it 2 units
		// toward center; the share is per frame, not per second.
		target.transform.position -= direction * (Vector3.Dot(target.transform.position - center.position, direction) * strength);
	}
}

public class PersistentPushEffect : ActionEffect
{
	private readonly float speed;
	private readonly Vector3 direction;
	private readonly Transform transform;

	public PersistentPushEffect(float speed, Vector3 direction, Transform transform)
	{
		this.speed = speed;
		this.direction = direction;
		this.transform = transform;
	}

	public override void Update(Action action, Unit target, float deltaTime)
	{
		// The direction is turned into that transform's frame each frame, so it follows the
		// transform as it turns; speed is in units per second.
		target.transform.position += transform.TransformDirection(direction) * (speed * deltaTime);
	}
}

public class StunOnFinish : ActionEffect
{
	private readonly float time;

	public StunOnFinish(float time)
	{
		this.time = time;
	}

	public override void Finish(Action action, Unit target)
	{
		// A target invulnerable at that moment gets no stun; otherwise the longer of its stun and
		// time stays.
		if (target.invulnerableTime <= 0f)
		{
			target.stunTime = Mathf.Max(target.stunTime, time);
		}
	}
}
