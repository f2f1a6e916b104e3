/*
 * A launch component takes a missile from its pool once per stage run, after delay, and fires it
 * along the action's facing. Missile components run each frame once the missile stops and return
 * true when done; the delayed explosion waits delay seconds, shows a short effect and damages
 * enemies in its area.
 */
using UnityEngine;

public class LaunchMissileComponent : ActionComponent
{
	private readonly Unit caster;
	private readonly ObjectPool<Missile> pool;
	private readonly MissileComponent[] components;
	private readonly float speed;
	private readonly float range;
	private readonly float delay;
	private float elapsed;
	private bool launched;

	public LaunchMissileComponent(Unit caster, ObjectPool<Missile> pool, MissileComponent[] components, float speed, float range, float delay)
	{
		this.caster = caster;
		this.pool = pool;
		this.components = components;
		this.speed = speed;
		this.range = range;
		this.delay = delay;
	}

	public override void Start(Action action)
	{
		base.Start(action);
		elapsed = 0f;
		launched = false;
		// A zero delay launches on the stage's first frame.
		Update(0f);
	}

	public override void Update(float deltaTime)
	{
		elapsed += deltaTime;
		if (!launched && elapsed >= delay)
		{
			launched = true;
			// Starts at the caster's current position plus the action's offset.
			pool.Get().Launch(caster, action.Position(true), action.facing, speed, range, components);
		}
	}
}

public abstract class MissileComponent
{
	public abstract bool Run(Missile missile);
}

public class DelayedExplosionMissileComponent : MissileComponent
{
	private const float effectTime = 0.5f;
	private readonly ObjectPool<AnimatedEffect> pool;
	private readonly int damage;
	private readonly float push;
	private readonly float delay;
	private readonly SearchArea area;

	public DelayedExplosionMissileComponent(ObjectPool<AnimatedEffect> pool, int damage, float push, float delay, SearchArea area)
	{
		this.pool = pool;
		this.damage = damage;
		this.push = push;
		this.delay = delay;
		this.area = area;
	}

	public override bool Run(Missile missile)
	{
		// stoppedTime is raised after this check, so a zero delay explodes on the frame the
		// missile stops.
		if (missile.stoppedTime < delay)
		{
			return false;
		}
		Vector3 position = missile.transform.position;
		AnimatedEffect effect = pool.Get();
		effect.transform.position = position;
		effect.timeLeft = effectTime;
		foreach (Unit enemy in missile.caster.Enemies())
		{
			if (area.Contains(position, missile.transform.forward, enemy.transform.position))
			{
				// Push points away from the explosion, and the area is turned to the missile's
				// forward.
				enemy.TakeDamage(missile.caster, position, damage, push, true);
			}
		}
		return true;
	}
}
