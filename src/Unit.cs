/*
 * Base of each fighter. A frame counts its timers down, slides out any push, reads input, advances
 * all four actions and releases combos queued during the other action's Execute. Then, if the unit
 * is not stunned and no action runs outside cooldown, it starts the primary or else the secondary
 * action, or walks. Subclasses supply the actions and what activating them does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Each frame a unit walks and starts its actions and queued combos from its input.
/// </summary>
public abstract class Unit : MonoBehaviour, IGiveAIInfo
{
	public const int startHealth = 10;
	private const float walkSpeed = 5f;
	private const float pushTime = 0.1f;

	public static System.Action<Unit, Unit, int> onHit;

	public int health;
	public float parryDuration = 0.15f;
	public float stunTime;
	public float invulnerableTime;
	public bool isPlayer;
	public Vector3 actionFacing;
	public Action PrimaryAction, PrimaryCombo, SecondaryAction, SecondaryCombo;
	protected bool usePrimaryCombo, useSecondaryCombo, primaryCombo, secondaryCombo;
	protected UnitInput defaultInput;
	protected Animator animations;
	private readonly UnitInput playerInput = new PlayerInput();
	private bool loaded;
	private float parryTime;
	private float pushLeft;
	private Vector3 push;

	public UnitInput CurrentInput => isPlayer ? playerInput : defaultInput;

	private void Awake()
	{
		animations = gameObject.AddComponent<Animator>();
	}

	public void LoadForPlay()
	{
		if (!loaded)
		{
			loaded = true;
			OnFirstTimeLoadForPlay();
		}
		OnLoadForPlay();
	}

	protected virtual void OnFirstTimeLoadForPlay()
	{
	}

	protected virtual void OnLoadForPlay()
	{
		health = startHealth;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		stunTime -= deltaTime;
		invulnerableTime -= deltaTime;
		parryTime -= deltaTime;
		float pushStep = Mathf.Max(0f, Mathf.Min(pushLeft, deltaTime));
		pushLeft -= pushStep;
		// push is a velocity kept for pushTime seconds: a push of 10 moves the unit 1 unit over
		// six frames at 1/60 s.
		transform.position += push * pushStep;
		UnitInput input = CurrentInput;
		// Read before the actions update, so Hold stages see this frame's buttons.
		input.Read();
		Array.ForEach(Actions(), each => each.Update(deltaTime));
		bool free = stunTime <= 0f;
		if (primaryCombo && !SecondaryAction.CheckStageType(ActionStage.Type.Execute))
		{
			primaryCombo = false;
			// The queued flag clears even when stunned, so a stun drops the combo.
			if (free)
			{
				ActivatePrimaryCombo();
			}
		}
		if (secondaryCombo && !PrimaryAction.CheckStageType(ActionStage.Type.Execute))
		{
			secondaryCombo = false;
			if (free)
			{
				ActivateSecondaryCombo();
			}
		}
		if (!free)
		{
			return;
		}
		primaryCombo |= input.primary && usePrimaryCombo && SecondaryAction.CheckStageType(ActionStage.Type.Execute);
		secondaryCombo |= input.secondary && useSecondaryCombo && PrimaryAction.CheckStageType(ActionStage.Type.Execute);
		// Any action in a non-cooldown stage blocks starting actions and walking; primary wins
		// over secondary.
		if (Actions().Any(each => !each.Ready() && !each.CheckStageType(ActionStage.Type.Cooldown)))
		{
			return;
		}
		if (input.primary && PrimaryAction.Ready())
		{
			ActivatePrimaryAction();
		}
		else if (input.secondary && SecondaryAction.Ready())
		{
			ActivateSecondaryAction();
		}
		else
		{
			transform.position += input.movement * (walkSpeed * deltaTime);
		}
	}

	private Action[] Actions()
	{
		// All four actions must be set, since Update and TakeDamage call into each.
		return new[] { PrimaryAction, PrimaryCombo, SecondaryAction, SecondaryCombo };
	}

	public bool Holds(Action action)
	{
		// Only PrimaryAction and SecondaryAction map to buttons, so a Hold stage in any other
		// action is passed through at once.
		return action == PrimaryAction ? CurrentInput.primary : action == SecondaryAction && CurrentInput.secondary;
	}

	public IEnumerable<Unit> Enemies()
	{
		return FindObjectsOfType<Unit>().Where(unit => unit != this);
	}

	public void TakeDamage(Unit source, Vector3 from, int damage, float push, bool interrupt)
	{
		// An invulnerable unit, or one parrying a source that can be parried, takes no damage,
		// push or interrupt and raises no onHit.
		if (invulnerableTime > 0f || (parryTime > 0f && source.CanBeParried()))
		{
			return;
		}
		Vector3 away = transform.position - from;
		away.y = 0f;
		// Push points from the hit's origin to the unit on the ground; when they overlap, the
		// source's action facing is used.
		this.push = (away.magnitude > 0.001f ? away : source.actionFacing).normalized * push;
		health -= damage;
		pushLeft = pushTime;
		if (interrupt)
		{
			Array.ForEach(Actions(), each => each.Interrupt());
			primaryCombo = secondaryCombo = false;
		}
		onHit?.Invoke(source, this, damage);
		if (health <= 0)
		{
			gameObject.SetActive(false);
		}
	}

	protected virtual void ActivatePrimaryAction()
	{
		if (CanParry())
		{
			// The parry window opens only here, so an override that skips base gives no parry.
			parryTime = parryDuration;
		}
	}

	protected virtual void ActivatePrimaryCombo()
	{
	}

	protected virtual void ActivateSecondaryAction()
	{
	}

	protected virtual void ActivateSecondaryCombo()
	{
	}

	public abstract float TimeToDanger();
	public abstract float AdvancedTimeToDanger();
	public abstract bool CanParry();
	public abstract bool CanBeParried();
	public abstract int GetAIDifficulty();
	public abstract void SetAI(int difficulty);

	public virtual float FixedTimeToDanger()
	{
		return 0f;
	}
}

public static class AnimatorExtensions
{
	/// <summary>
	/// Sets the speed of the clip's first or second variant so that the clip, 1 s long, lasts seconds.
	/// </summary>
	public static void SetAnimationTime(this Animator animator, string parameter, float seconds, bool firstVariant = true)
	{
		// Example: seconds 0.5 gives a speed of 2.
		animator.SetFloat(firstVariant ? parameter : parameter + "2", 1f / seconds);
	}
}
