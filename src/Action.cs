/*
 * Runs one unit's move as a timed chain of stages, with stage -1 meaning idle. Activate records
 * the start position and facing and enters stage 0. Update runs the current stage's components and
 * steps on when its time is spent or a Hold is released. Interrupt jumps to the next cooldown.
 * Components get Start on entering a stage and End on leaving it.
 */
using System;
using UnityEngine;

public class ActionStage
{
	public enum Type { Channel, Hold, Execute, Cooldown }

	public readonly Type type;
	public readonly float time;
	public readonly ActionComponent[] components;

	public ActionStage(Type type, float time, params ActionComponent[] components)
	{
		this.type = type;
		this.time = time;
		this.components = components;
	}
}

public abstract class ActionComponent
{
	protected Action action;

	public virtual void Start(Action action)
	{
		this.action = action;
	}

	public virtual void Update(float deltaTime)
	{
	}

	public virtual void End()
	{
	}

	public virtual void Finish()
	{
	}
}

public class Action
{
	/// <summary>
	/// Shared by all actions, so each activation of any action gets a distinct number, which
	/// trackers key their hits on.
	/// </summary>
	private static int activations;

	public readonly Unit caster;
	public readonly TargetTracker tracker = new TargetTracker();
	public int activation;
	public Vector3 facing;
	private readonly ActionStage[] stages;
	private int stage = -1;
	private float timeLeft;
	private Vector3 origin;
	private Vector3 offset;

	public Action(Unit caster, ActionStage[] stages)
	{
		this.caster = caster;
		this.stages = stages;
	}

	public Vector3 Position(bool followCaster)
	{
		return (followCaster ? caster.transform.position : origin) + offset;
	}

	public float StageTime()
	{
		return stages[stage].time;
	}

	public void Activate(Vector3 offset, Vector3 facing)
	{
		this.offset = offset;
		this.facing = facing;
		origin = caster.transform.position;
		activation = ++activations;
		caster.actionFacing = facing;
		caster.transform.forward = facing;
		Enter(0);
	}

	public void Update(float deltaTime)
	{
		if (Ready())
		{
			return;
		}
		foreach (ActionComponent component in stages[stage].components)
		{
			component.Update(deltaTime);
		}
		timeLeft -= deltaTime;
		// The tolerance lets a stage end on the frame its time runs out despite float rounding, as
		// with 0.1 s in 1/60 s steps; any rest is dropped, not carried into the next stage.
		if (timeLeft <= 0.0001f || (CheckStageType(ActionStage.Type.Hold) && !caster.Holds(this)))
		{
			Enter(stage + 1);
		}
	}

	public void Interrupt()
	{
		if (!Ready() && !CheckStageType(ActionStage.Type.Cooldown))
		{
			int cooldown = Array.FindIndex(stages, stage, s => s.type == ActionStage.Type.Cooldown);
			Enter(cooldown < 0 ? stages.Length : cooldown);
		}
	}

	private void Enter(int next)
	{
		if (!Ready())
		{
			foreach (ActionComponent component in stages[stage].components)
			{
				component.End();
			}
		}
		bool running = !Ready() && !CheckStageType(ActionStage.Type.Cooldown);
		stage = next < stages.Length ? next : -1;
		// True only when stepping from a running non-cooldown stage into cooldown or idle, the one
		// point where Finish goes to every component of every stage.
		if (running && (Ready() || CheckStageType(ActionStage.Type.Cooldown)))
		{
			foreach (ActionStage each in stages)
			{
				Array.ForEach(each.components, component => component.Finish());
			}
		}
		if (!Ready())
		{
			timeLeft = stages[stage].time;
			foreach (ActionComponent component in stages[stage].components)
			{
				component.Start(this);
			}
			// A Hold stage whose button is already released is passed through in this same call,
			// right after its components started.
			if (CheckStageType(ActionStage.Type.Hold) && !caster.Holds(this))
			{
				Enter(stage + 1);
			}
		}
	}

	public bool Ready()
	{
		return stage < 0;
	}

	public bool ReadyOrChannel()
	{
		return Ready() || CheckStageType(ActionStage.Type.Channel);
	}

	public bool CheckStageType(ActionStage.Type type)
	{
		return !Ready() && stages[stage].type == type;
	}

	public float GetMaxTime(ActionStage.Type type)
	{
		float sum = 0f;
		foreach (ActionStage each in stages)
		{
			sum += each.type == type ? each.time : 0f;
		}
		return sum;
	}

	public float GetTime(ActionStage.Type type)
	{
		float sum = 0f;
		for (int index = stage; index >= 0 && index < stages.Length; ++index)
		{
			// The current stage adds its time left and later stages of the type their full time:
			// in Execute 0.1, Execute 0.1, Cooldown 0.3 with 0.04 left in the first, Execute gives
			// 0.14.
			sum += stages[index].type != type ? 0f : index == stage ? timeLeft : stages[index].time;
		}
		return sum;
	}

	public int GetStageIndexWithinType()
	{
		return Array.FindAll(stages[..stage], s => s.type == stages[stage].type).Length;
	}
}
