/*
 * Action components for the moving parts of a move: stepping along the facing, jumping, turning,
 * setting animation flags, granting invulnerability and choosing between two components when a
 * stage starts. Those with a timer reset it in Start, since one instance serves every activation.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Moves along the action's facing after the delay; with stopWhenStunned it halts while stunned,
/// without passThroughUnits it stops short of other units.
/// </summary>
public class MoveComponent : ActionComponent
{
	private const float bodyWidth = 1f;
	private readonly Transform transform;
	private readonly float speed;
	private readonly float time;
	private readonly float delay;
	private readonly bool stopWhenStunned;
	private readonly bool passThroughUnits;
	private float elapsed;

	public MoveComponent(Transform transform, float speed, float time, float delay, bool stopWhenStunned = true, bool passThroughUnits = true)
	{
		this.transform = transform;
		this.speed = speed;
		this.time = time;
		this.delay = delay;
		this.stopWhenStunned = stopWhenStunned;
		this.passThroughUnits = passThroughUnits;
	}

	public override void Start(Action action)
	{
		base.Start(action);
		elapsed = 0f;
	}

	public override void Update(float deltaTime)
	{
		// moving is how much of this frame falls in the window from delay to delay + time: with
		// delay 0.1, time 0.2, elapsed 0.29 and a 1/60 s frame it is 0.3 - 0.29 = 0.01; outside
		// the window it is zero or negative.
		float moving = Mathf.Min(elapsed + deltaTime, delay + time) - Mathf.Max(elapsed, delay);
		elapsed += deltaTime;
		// With passThroughUnits off or stopWhenStunned on, transform must carry a Unit.
		Unit unit = transform.GetComponent<Unit>();
		Vector3 position = transform.position;
		Vector3 next = position + action.facing * (speed * moving);
		// An enemy blocks when the step would end within body width of it, or, if it is already
		// nearer than that, closer than it is now.
		bool blocked = !passThroughUnits && unit.Enemies().Any(other => (other.transform.position - next).magnitude < Mathf.Min(bodyWidth, (other.transform.position - position).magnitude));
		if (moving > 0f && !blocked && !(stopWhenStunned && unit.stunTime > 0f))
		{
			transform.position = next;
		}
	}
}

public class ConditionalComponent : ActionComponent
{
	private readonly Unit unit;
	private readonly ActionComponent whenTrue;
	private readonly ActionComponent whenFalse;
	private readonly Func<Unit, bool> condition;
	private ActionComponent chosen;

	public ConditionalComponent(Unit unit, ActionComponent whenTrue, ActionComponent whenFalse, Func<Unit, bool> condition)
	{
		this.unit = unit;
		this.whenTrue = whenTrue;
		this.whenFalse = whenFalse;
		this.condition = condition;
	}

	public override void Start(Action action)
	{
		// The condition is asked again at each stage start; only Start, Update and End reach the
		// chosen component.
		chosen = condition(unit) ? whenTrue : whenFalse;
		chosen.Start(action);
	}

	public override void Update(float deltaTime)
	{
		chosen.Update(deltaTime);
	}

	public override void End()
	{
		chosen.End();
	}
}

/// <summary>
/// Sets the parameter to the value after the delay; with no value, true through the stage only.
/// </summary>
public class AnimationTriggerComponent : ActionComponent
{
	private readonly Unit unit;
	private readonly string name;
	private readonly bool? value;
	private readonly float delay;
	private float elapsed;
	private bool done;

	public AnimationTriggerComponent(Unit unit, string name, bool? value = null, float delay = 0f)
	{
		this.unit = unit;
		this.name = name;
		this.value = value;
		this.delay = delay;
	}

	public override void Start(Action action)
	{
		base.Start(action);
		elapsed = 0f;
		done = false;
		// A zero delay sets the parameter on the stage's first frame, before any Update.
		Update(0f);
	}

	public override void Update(float deltaTime)
	{
		elapsed += deltaTime;
		if (!done && elapsed >= delay)
		{
			done = true;
			unit.GetComponent<Animator>().SetBool(name, value ?? true);
		}
	}

	public override void End()
	{
		if (value == null)
		{
			unit.GetComponent<Animator>().SetBool(name, false);
		}
	}
}

public class AddInvulnerabilityComponent : ActionComponent
{
	private readonly Unit unit;
	private readonly float time;

	public AddInvulnerabilityComponent(Unit unit, float time)
	{
		this.unit = unit;
		this.time = time;
	}

	public override void Start(Action action)
	{
		// Keeps whichever invulnerability lasts longer; the unit counts it down.
		unit.invulnerableTime = Mathf.Max(unit.invulnerableTime, time);
	}
}

public class JumpComponent : ActionComponent
{
	private readonly Unit unit;
	private readonly float height;
	private float elapsed;

	public JumpComponent(Unit unit, float height)
	{
		this.unit = unit;
		this.height = height;
	}

	public override void Start(Action action)
	{
		base.Start(action);
		elapsed = 0f;
	}

	public override void Update(float deltaTime)
	{
		elapsed += deltaTime;
		float part = Mathf.Min(elapsed / action.StageTime(), 1f);
		// Height follows 4·h·p·(1 - p) over the stage: with height 2 it is 1.5 at a quarter and
		// peaks at 2 halfway.
		Lift(4f * height * part * (1f - part));
	}

	public override void End()
	{
		// Puts the unit back on y = 0 whatever height it started from.
		Lift(0f);
	}

	private void Lift(float y)
	{
		Vector3 position = unit.transform.position;
		position.y = y;
		unit.transform.position = position;
	}
}

/// <summary>
/// Turns the unit from the action's facing at the stage's start; unless keep, back at its end.
/// </summary>
public class SetFacingDirectionComponent : ActionComponent
{
	private readonly Unit unit;
	private readonly float degrees;
	private readonly bool keep;

	public SetFacingDirectionComponent(Unit unit, float degrees, bool keep = true)
	{
		this.unit = unit;
		this.degrees = degrees;
		this.keep = keep;
	}

	public override void Start(Action action)
	{
		base.Start(action);
		float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
		float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
		// Rotates the facing about the vertical: facing (0, 0, 1) and 90 degrees give (1, 0, 0).
		unit.transform.forward = new Vector3(action.facing.x * cos + action.facing.z * sin, 0f, action.facing.z * cos - action.facing.x * sin);
	}

	public override void End()
	{
		if (!keep)
		{
			unit.transform.forward = action.facing;
		}
	}
}
