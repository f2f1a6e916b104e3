using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A fighter: health, push, stun, invulnerability and the parry window. Each frame it walks and
/// starts its actions and queued combos from its current input.
/// </summary>
public abstract class Unit : MonoBehaviour, IGiveAIInfo
{
	public const int startHealth = 10;
	private const float walkSpeed = 5f;
	private const float pushTime = 0.1f;

	/// <summary>
	/// Called with the source, the target and the damage of every hit that lands.
	/// </summary>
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
		transform.position += push * pushStep;
		UnitInput input = CurrentInput;
		input.Read();
		Array.ForEach(Actions(), each => each.Update(deltaTime));
		bool free = stunTime <= 0f;
		if (primaryCombo && !SecondaryAction.CheckStageType(ActionStage.Type.Execute))
		{
			primaryCombo = false;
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
		return new[] { PrimaryAction, PrimaryCombo, SecondaryAction, SecondaryCombo };
	}

	/// <summary>
	/// Whether the input still holds the button that started the action.
	/// </summary>
	public bool Holds(Action action)
	{
		return action == PrimaryAction ? CurrentInput.primary : action == SecondaryAction && CurrentInput.secondary;
	}

	/// <summary>
	/// Every other unit still in play; dead units have left it.
	/// </summary>
	public IEnumerable<Unit> Enemies()
	{
		return FindObjectsOfType<Unit>().Where(unit => unit != this);
	}

	/// <summary>
	/// Damage and a push away from the point (along the source's facing where they meet), unless
	/// the unit is invulnerable or parries a source that can be parried.
	/// </summary>
	public void TakeDamage(Unit source, Vector3 from, int damage, float push, bool interrupt)
	{
		if (invulnerableTime > 0f || (parryTime > 0f && source.CanBeParried()))
		{
			return;
		}
		Vector3 away = transform.position - from;
		away.y = 0f;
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

	/// <summary>
	/// Seconds from the point where the attack can no longer be stopped until it hits.
	/// </summary>
	public virtual float FixedTimeToDanger()
	{
		return 0f;
	}
}

public static class AnimatorExtensions
{
	/// <summary>
	/// Sets the speed parameter (of the first or the second variant of the clip) so that the clip
	/// lasts the given seconds; the placeholder clips last one second.
	/// </summary>
	public static void SetAnimationTime(this Animator animator, string parameter, float seconds, bool firstVariant = true)
	{
		animator.SetFloat(firstVariant ? parameter : parameter + "2", 1f / seconds);
	}
}
