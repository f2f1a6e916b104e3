/*
 * Builds an Apple unit whose primary attack, dodge roll and two combos are staged Action objects,
 * assembled once from the timing fields and started by the Activate overrides.
 * OnFirstTimeLoadForPlay chains components so each later search stage is built from the one before
 * it, carrying one search area from preview through damage. OnLoadForPlay builds the AI input from
 * AIType and sets animation speeds from the same constants, so editing a timing field changes both
 * movement and animation. The option methods map index 0 to player control and index n to AI type
 * n-1, and the danger methods read the primary action's current stage.
 */
using UnityEngine;

public class Apple : Unit, ILevelLayerOptions, IGiveAIInfo
{
	/// <summary>
	/// Radius and angle in degrees of the primary attack's sector search; degs is converted to
	/// radians where the sector is built.
	/// </summary>
	private float attackRadius = 3f;
	private float degs = 136f;
	private AppleAI.Type AIType = AppleAI.Type.Training;

	public static float primaryChannelTime = 0.3f;
	private static float primaryTravelTime = 0.0665f;
	private static float primaryTravelSpeed = 25f;
	private static float primaryReadyTime = 0.25f;
	private static float primaryAttackTime = 0.2f;
	/// <summary>
	/// 0.0665 * 25 = 1.6625 units. Static initializers run in declaration order, so this line must
	/// stay below the two fields it reads or it would see zeros.
	/// </summary>
	public static float primaryTravelDistance = primaryTravelTime * primaryTravelSpeed;

	private static int attackDamage = 1;
	private static float attackPush = 15f;
	public static float secondaryTravelDistance = 4f;
	private static float secondaryMoveTime = 0.2f;
	private static float secondaryComboExecuteSubTime = 0.125f;
	private static float secondaryComboWaitTime = 0.33f;
	private static float secondaryComboLength = 3f;
	private static float secondaryComboTravelSpeed = 35f;
	private static float secondaryComboTravelTime = 0.0875f;

	protected override void OnFirstTimeLoadForPlay()
	{
		base.OnFirstTimeLoadForPlay();

		ActionComponent primaryAttackForwardTravel = new MoveComponent(transform, primaryTravelSpeed, primaryTravelTime, parryDuration);
		ActionComponent primaryAttackBackwardTravel = new MoveComponent(transform, -primaryTravelSpeed / 3f, primaryTravelTime, parryDuration);
		// Chooses between the backward step (speed -25 / 3, about -8.33) and the forward lunge
		// using a predicate that calls Main.instance.UnitHasEnemyInFront with range 1.75 and angle
		// 360 / 6 = 60 degrees, converted to radians.
		ActionComponent primaryAttackTravel = new ConditionalComponent(this, primaryAttackBackwardTravel, primaryAttackForwardTravel, (Unit caster) =>
		{
			return Main.instance.UnitHasEnemyInFront(caster, 1.75f, 360f / 6f * Mathf.Deg2Rad);
		});
		ActionComponent primaryAttackWalk = new AnimationTriggerComponent(this, "Walk", false);
		ActionComponent primaryAttackIdle = new AnimationTriggerComponent(this, "Idle", false, primaryTravelTime);
		// The sector preview comes from a pool of five splats. The hold, the effect-less Fixed
		// execute and the damaging execute are each constructed from this one in turn, so all four
		// share one search.
		SearchChannelComponent primaryPreAttackProjectionStart = new SearchChannelComponent(this, new ObjectPool<Splat>("AppleAttackSplat", 5), new SectorSearchArea(attackRadius, degs * Mathf.Deg2Rad), 1f);
		SearchHoldComponent primaryPreAttackProjectionHold = new SearchHoldComponent(primaryPreAttackProjectionStart);
		SearchExecuteComponent primaryPreAttackProjectionExecute = new SearchExecuteComponent(primaryPreAttackProjectionHold, (ActionEffect[])null, null, true, false, SearchExecuteComponent.Type.Fixed);
		ActionComponent primaryPreAttackStart = new AnimationTriggerComponent(this, "Ready", true);
		// Applies DamageEffect with push 15 and damage 1, chained from the effect-less execute
		// that runs in the ready stage.
		ActionComponent primaryAttackProjectionExecute = new SearchExecuteComponent(primaryPreAttackProjectionExecute, new DamageEffect(attackPush, attackDamage), null, true, true);

		// Stage timings: channel 0.3 s, hold up to 0.75 s, ready 0.25 s, attack 0.2 s, cooldown
		// 0.75 s. Without the hold, that is 1.5 s from start to ready again.
		PrimaryAction = new Action(this, new ActionStage[]{
			new ActionStage(ActionStage.Type.Channel, primaryChannelTime, primaryAttackTravel, primaryPreAttackProjectionStart, primaryAttackWalk, primaryAttackIdle),
			new ActionStage(ActionStage.Type.Hold, 0.75f, primaryPreAttackProjectionHold),
			new ActionStage(ActionStage.Type.Execute, primaryReadyTime, primaryPreAttackProjectionExecute, primaryPreAttackStart),
			new ActionStage(ActionStage.Type.Execute, primaryAttackTime, primaryAttackProjectionExecute),
			new ActionStage(ActionStage.Type.Cooldown, 0.75f)
		});
		// Reuses the same ready and attack component objects, so the combo skips channel, hold and
		// cooldown and strikes after 0.25 s.
		PrimaryCombo = new Action(this, new ActionStage[]{
			new ActionStage(ActionStage.Type.Execute, primaryReadyTime, primaryPreAttackProjectionExecute, primaryPreAttackStart),
			new ActionStage(ActionStage.Type.Execute, primaryAttackTime, primaryAttackProjectionExecute)
		});

		// Speed is 4 / 0.2 = 20 units per second for 0.2 s, which covers exactly
		// secondaryTravelDistance. The invulnerability on the next line lasts the same 0.2 s.
		ActionComponent secondaryMove = new MoveComponent(transform, secondaryTravelDistance / secondaryMoveTime, secondaryMoveTime, 0f);
		ActionComponent secondaryInvulnerability = new AddInvulnerabilityComponent(this, secondaryMoveTime);
		ActionComponent startSecondaryRoll = new AnimationTriggerComponent(this, "Roll", true);
		ActionComponent endSecondaryRoll = new AnimationTriggerComponent(this, "Roll");

		SecondaryAction = new Action(this, new ActionStage[]{
			new ActionStage(ActionStage.Type.Execute, secondaryMoveTime, secondaryMove, secondaryInvulnerability, startSecondaryRoll, endSecondaryRoll),
			new ActionStage(ActionStage.Type.Cooldown, 6f)
		});

		// The thrust area is 0.9 wide and secondaryComboLength (3) long. Its preview splat comes
		// from a pool of five.
		var line = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(0.9f, secondaryComboLength));
		ActionEffect magnetEffect = new PersistentMagnetEffect(1f, transform, transform, new Vector3(1f, 0f, 0f));
		ActionEffect dmgEffect = new DamageEffect(0f, 1);
		// Push speed is 3 / 0.125 * 0.5 = 12 along local z, and the next line uses -12 for the
		// pull back.
		ActionEffect pushEffect = new PersistentPushEffect(secondaryComboLength / secondaryComboExecuteSubTime * 0.5f, new Vector3(0f, 0f, 1f), transform);
		ActionEffect pushBackEffect = new PersistentPushEffect(-secondaryComboLength / secondaryComboExecuteSubTime * 0.5f, new Vector3(0f, 0f, 1f), transform);
		ActionEffect stunEffect = new StunOnFinish(0.75f);
		// Three chained executes share the line area. Forward1 adds magnet, push and 1 damage.
		// Forward2 keeps only the magnet (Fixed). Backward2, of Type.Reverse, adds the reverse
		// push, a 0.75 s stun and another 1 damage.
		var secondaryComboForward1 = new SearchExecuteComponent(line, new ActionEffect[]{magnetEffect, pushEffect, dmgEffect});
		var secondaryComboForward2 = new SearchExecuteComponent(secondaryComboForward1, magnetEffect, null, false, false, SearchExecuteComponent.Type.Fixed);
		var secondaryComboBackward2 = new SearchExecuteComponent(secondaryComboForward2, new ActionEffect[]{magnetEffect, pushBackEffect, stunEffect, dmgEffect}, null, false, true, SearchExecuteComponent.Type.Reverse);
		ActionComponent startSecondaryStab = new AnimationTriggerComponent(this, "Stab", true);
		ActionComponent secondaryComboMove = new MoveComponent(transform, secondaryComboTravelSpeed, secondaryComboTravelTime, parryDuration);

		// Stages run 0.33 s wind-up (preview, a 35 * 0.0875 ≈ 3.06 unit lunge, stab animation),
		// then 0.125 s out, 0.33 s hold and 0.125 s back. The walk and idle triggers are the same
		// objects the primary action uses.
		SecondaryCombo = new Action(this, new ActionStage[]{
			new ActionStage(ActionStage.Type.Execute, secondaryComboWaitTime, line, secondaryComboMove, startSecondaryStab, primaryAttackWalk, primaryAttackIdle),
			new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteSubTime, secondaryComboForward1),
			new ActionStage(ActionStage.Type.Execute, secondaryComboWaitTime, secondaryComboForward2),
			new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteSubTime, secondaryComboBackward2)
		});

		usePrimaryCombo = true;
		useSecondaryCombo = true;
	}

	protected override void OnLoadForPlay()
	{
		// Assigned before the base call, so the base setup runs with the input built for the
		// current AIType already in place.
		defaultInput = AppleAI.CreateAI(this, AIType);
		base.OnLoadForPlay();

		// Each animation speed is set from the constant that times the matching stage, so
		// animations stay in step with the gameplay.
		animations.SetAnimationTime("GuardSpeed", parryDuration);
		animations.SetAnimationTime("ChannelSpeed", primaryChannelTime);
		animations.SetAnimationTime("ReadySpeed", primaryReadyTime);
		animations.SetAnimationTime("AttackSpeed", primaryAttackTime);
		animations.SetAnimationTime("RollSpeed", secondaryMoveTime);
		animations.SetAnimationTime("RollSpeed", secondaryMoveTime, false);
		animations.SetAnimationTime("StabChannelSpeed", secondaryComboWaitTime);
		animations.SetAnimationTime("StabOutSpeed", secondaryComboExecuteSubTime);
		animations.SetAnimationTime("StabStaySpeed", secondaryComboWaitTime);
		animations.SetAnimationTime("StabInSpeed", secondaryComboExecuteSubTime);
	}

	protected override void ActivatePrimaryAction()
	{
		base.ActivatePrimaryAction();
		// Direction from the unit's position, with y dropped, to the action target. Unity's
		// normalized returns a zero vector when the difference is nearly zero.
		Vector3 forward = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
		PrimaryAction.Activate(forward * 0.25f, forward);
	}

	protected override void ActivatePrimaryCombo()
	{
		base.ActivatePrimaryCombo();
		// Combos reuse the stored actionFacing rather than reading fresh input, so they follow the
		// facing already stored in actionFacing.
		PrimaryCombo.Activate(actionFacing * 0.25f, actionFacing);
	}

	protected override void ActivateSecondaryAction()
	{
		base.ActivateSecondaryAction();
		Vector3 forward = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
		// Unlike the other moves, this passes the unit's world position rather than a
		// facing-scaled offset.
		SecondaryAction.Activate(transform.position, forward);
	}

	protected override void ActivateSecondaryCombo()
	{
		base.ActivateSecondaryCombo();
		SecondaryCombo.Activate(actionFacing * 0.66f, actionFacing);
	}

	public string[] GetOptions()
	{
		// Result is "Player" followed by the AI type names in enum order; for example, three AI
		// types give four entries.
		string[] AINames = System.Enum.GetNames(typeof(AppleAI.Type));
		string[] res = new string[AINames.Length + 1];
		res[0] = "Player";
		for (int idx = 0; idx < AINames.Length; ++idx)
		{
			res[idx + 1] = AINames[idx];
		}
		return res;
	}

	public int GetCurrentOption()
	{
		if (isPlayer)
		{
			return 0;
		}

		// Matches the GetOptions index only while AppleAI.Type values run 0..n-1 in declaration
		// order.
		return (int)AIType + 1;
	}

	public void ApplyOption(int option)
	{
		// Choosing the player leaves AIType unchanged, so switching back to an AI keeps the last
		// selection until another is applied.
		if (option == 0)
		{
			isPlayer = true;
		}
		else
		{
			isPlayer = false;
			AIType = (AppleAI.Type)(option - 1);
		}
	}

	public override float TimeToDanger()
	{
		// Ready: full channel plus ready time, for example 0.3 + 0.25 = 0.55 s.
		if (PrimaryAction.Ready())
		{
			return PrimaryAction.GetMaxTime(ActionStage.Type.Channel) + primaryReadyTime;
		}
		else if (PrimaryAction.ReadyOrChannel())
		{
			return PrimaryAction.GetTime(ActionStage.Type.Channel) + primaryReadyTime;
		}
		else if (PrimaryAction.CheckStageType(ActionStage.Type.Hold))
		{
			// Max clamps at zero. For example, with a 0.75 hold max and GetTime at 0.7, the result
			// is 0.25 - 0.05 = 0.2. Once max minus time reaches 0.25, it stays 0.
			return Mathf.Max(0f, primaryReadyTime - (PrimaryAction.GetMaxTime(ActionStage.Type.Hold) - PrimaryAction.GetTime(ActionStage.Type.Hold)));
		}
		else if (PrimaryAction.CheckStageType(ActionStage.Type.Execute))
		{
			// Inside the first execute stage the time left before the attack stage counts; in the
			// second, damage is already live, so zero.
			if (PrimaryAction.GetStageIndexWithinType() != 0)
			{
				return 0f;
			}
			else
			{
				// Execute time minus the 0.2 s attack stage leaves the part of the ready stage
				// still to run.
				return PrimaryAction.GetTime(ActionStage.Type.Execute) - primaryAttackTime;
			}
		}
		else
		{
			// Remaining branch, reached in cooldown: cooldown time plus a full channel and ready
			// wind-up.
			return PrimaryAction.GetTime(ActionStage.Type.Cooldown) + PrimaryAction.GetMaxTime(ActionStage.Type.Channel) + primaryReadyTime;
		}
	}

	public override float AdvancedTimeToDanger()
	{
		// The secondary combo counts as 0 once past its first execute stage and as its execute
		// time in the first. Outside execute it is infinity, which Min ignores.
		float sTTD = SecondaryCombo.CheckStageType(ActionStage.Type.Execute) ? (SecondaryCombo.GetStageIndexWithinType() > 0 ? 0f : SecondaryCombo.GetTime(ActionStage.Type.Execute)) : Mathf.Infinity;
		float aComboTTD = primaryCombo ? SecondaryAction.GetTime(ActionStage.Type.Execute) : Mathf.Infinity;
		// The soonest of the three estimates wins; infinite entries never win unless all three are
		// infinite.
		return Mathf.Min(new float[]{TimeToDanger(), aComboTTD, sTTD});
	}

	public override float FixedTimeToDanger()
	{
		return primaryReadyTime;
	}

	public override bool CanParry()
	{
		// Parrying is possible only while the primary action is in its Ready state.
		return PrimaryAction.Ready();
	}

	public override bool CanBeParried()
	{
		return true;
	}

	public override int GetAIDifficulty()
	{
		return AppleAI.GetDifficulty(AIType);
	}

	public override void SetAI(int difficulty)
	{
		AIType = AppleAI.GetAIByDifficulty(difficulty);
		defaultInput = AppleAI.CreateAI(this, AIType);
	}
}
