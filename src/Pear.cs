/*
 * Builds a Pear unit whose two-part primary strike, backward-stepping missile shot, turnaround
 * sweep and leap slam are staged Action objects, assembled once from the timing fields and started
 * by the Activate overrides. The primary strike runs two rectangular searches, one per execute
 * stage, with a shared TargetTracker. OnLoadForPlay builds the AI input from AIType and scales
 * animations to the same timings. The option methods map 0 to the player and n to AI type n-1, and
 * the danger estimates follow the primary channel and the leap combo. This unit can neither parry
 * nor be parried.
 */
using System;
using UnityEngine;

public class Pear : Unit, ILevelLayerOptions
{
	private PearAI.Type AIType;

	private float primaryChannelTime = 0.5f;
	private float primaryExecuteTime = 0.2f;
	private static float primaryTravelTime = 0.08866667f;
	private static float primaryTravelSpeed = 10.5f;
	/// <summary>
	/// 0.08866667 * 10.5 ≈ 0.931 units. Static initializers run in declaration order, so this line
	/// must stay below the fields it reads.
	/// </summary>
	public static float primaryTravelDistance = primaryTravelTime * primaryTravelSpeed;

	public static float secondaryMoveDistance = 2.5f;
	private float secondaryMoveTime = 0.15f;
	private float secondaryDelay = 0.25f;

	public static float primaryComboMoveDistance = 3.125f;
	private float primaryComboMoveTime = 0.33f;
	private float primaryComboReadyTime = 0.25f;
	private float primaryComboSweepTime = 0.2f;
	private static float attackWidth = 1.66f;
	private static float attackLength = 2f;

	public static float secondaryComboJumpDistance = 4f;
	private float secondaryComboPrepareTime = 0.2f;
	private float secondaryComboJumpTime = 0.33f;
	private float secondaryComboExecuteTime = 0.1f;

	protected override void OnFirstTimeLoadForPlay()
	{
		base.OnFirstTimeLoadForPlay();

		// Primary Action
		ActionComponent primaryAttackTravel = new MoveComponent(transform, primaryTravelSpeed, primaryTravelTime, parryDuration);
		// The dark preview and the plain projection on 274 use the same 1.66 by 2 rectangle. Only
		// this one passes 0.2 as a further argument.
		SearchChannelComponent primaryPreProjectionStart = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplatDark", 5), new RectangularSearchArea(attackWidth, attackLength), 0.2f);
		SearchHoldComponent primaryPreProjectionHold = new SearchHoldComponent(primaryPreProjectionStart);
		TargetTracker tracker = new TargetTracker();
		// Both execute components get this same tracker instance. This one applies 1 damage and
		// the one on 276 applies 2.
		ActionComponent primaryAttackPreProjectionExecute = new SearchExecuteComponent(primaryPreProjectionHold, new DamageEffect(0f, 1, true), tracker, true);
		SearchChannelComponent primaryProjectionStart = new SearchChannelComponent(this, new ObjectPool<Splat>("RectangularAttackSplat", 5), new RectangularSearchArea(attackWidth, attackLength));
		SearchHoldComponent primaryProjectionHold = new SearchHoldComponent(primaryProjectionStart);
		ActionComponent primaryAttackProjectionExecute = new SearchExecuteComponent(primaryProjectionHold, new DamageEffect(0f, 2, true), tracker, true);
		AnimationTriggerComponent primaryPreAttack = new AnimationTriggerComponent(this, "Channel", true);
		AnimationTriggerComponent primaryTriggerWalk = new AnimationTriggerComponent(this, "Walk", false);
		AnimationTriggerComponent primaryTriggerIdle = new AnimationTriggerComponent(this, "Idle", false, primaryTravelTime);
		AnimationTriggerComponent primaryStartAttack = new AnimationTriggerComponent(this, "Attack", true);
		
		// Channel and execute are each split into two equal halves (0.25 s and 0.1 s). The first
		// half of each starts the first projection or hit, and the second half starts the second.
		// The hold of up to 0.5 s carries both projections, and cooldown is 0.85 s.
		PrimaryAction = new Action(this, new ActionStage[]{
			new ActionStage(ActionStage.Type.Channel, primaryChannelTime / 2f, primaryAttackTravel, primaryPreProjectionStart, primaryPreAttack, primaryTriggerWalk, primaryTriggerIdle),
			new ActionStage(ActionStage.Type.Channel, primaryChannelTime / 2f, primaryProjectionStart),
			new ActionStage(ActionStage.Type.Hold, 0.5f, primaryPreProjectionHold, primaryProjectionHold),
			new ActionStage(ActionStage.Type.Execute, primaryExecuteTime / 2f, primaryAttackPreProjectionExecute, primaryStartAttack),
			new ActionStage(ActionStage.Type.Execute, primaryExecuteTime / 2f, primaryAttackProjectionExecute),
			new ActionStage(ActionStage.Type.Cooldown, 0.85f)
		});

		// Secondary Action
		MissileComponent[] missiles = new MissileComponent[1];
		// A single missile component with a circular area of radius 1.5 and a pool of five impact
		// effects, handed to the launcher below.
		missiles[0] = new DelayedExplosionMissileComponent(new ObjectPool<AnimatedEffect>("PearSecondaryMissileImpact", 5), 0, 17f, 0.05f, new CircularSearchArea(1.5f));
		AnimationTriggerComponent launchTrigger = new AnimationTriggerComponent(this, "Missile");
		ActionComponent launchMissile = new LaunchMissileComponent(this, new ObjectPool<Missile>("PearSecondaryMissile", 5), missiles, 10f, 8f, 0f);
		// Negative speed -2.5 / 0.15 ≈ -16.67 moves the unit 2.5 units against the action
		// direction while the missile launches.
		ActionComponent movement = new MoveComponent(transform, -secondaryMoveDistance / secondaryMoveTime, secondaryMoveTime, 0f, true, false);

		// Stages: 0.25 s launch animation, then launch and retreat together for 0.15 s, then a 3 s
		// cooldown.
		SecondaryAction = new Action(this, new ActionStage[]{
			new ActionStage(ActionStage.Type.Execute, secondaryDelay, launchTrigger),
			new ActionStage(ActionStage.Type.Execute, secondaryMoveTime, launchMissile, movement),
			new ActionStage(ActionStage.Type.Cooldown, 3f)
		});

		// Primary Combo
		ActionComponent comboTravel = new MoveComponent(transform, primaryComboMoveDistance / primaryComboMoveTime, primaryComboMoveTime, 0f, false);
		// comboTravel moves 3.125 / 0.33 ≈ 9.47 units per second for 0.33 s, covering
		// primaryComboMoveDistance.
		AnimationTriggerComponent triggerBackRoll = new AnimationTriggerComponent(this, "BackAttack", true);
		AnimationTriggerComponent triggerBackRollStop = new AnimationTriggerComponent(this, "BackAttack");
		// A radius 3 half-circle (360 * 0.5 = 180 degrees) preview with no effects, Fixed. The
		// next line chains a 20-push, 1-damage hit from it.
		var sweepSearchExecute = new SearchExecuteComponent(this, new ObjectPool<Splat>("PearSweepSplat", 5), new SectorSearchArea(3f, 360f * Mathf.Deg2Rad * 0.5f), (ActionEffect[])null, null, 1f, true, false, false, SearchExecuteComponent.Type.Fixed);
		var sweepProjectionExecute = new SearchExecuteComponent(sweepSearchExecute, new DamageEffect(20f, 1, false), null, true, true);
		ActionComponent turnDuringComboTravel = new SetFacingDirectionComponent(this, 180f, false);
		ActionComponent turnForSweep = new SetFacingDirectionComponent(this, 180f);

		// The first stage moves and turns the unit, the second shows the sweep area for 0.25 s,
		// and the third hits during a 0.2 s second 180 degree turn.
		PrimaryCombo = new Action(this, new ActionStage[]{
			new ActionStage(ActionStage.Type.Execute, primaryComboMoveTime, comboTravel, triggerBackRoll, triggerBackRollStop, turnDuringComboTravel),
			new ActionStage(ActionStage.Type.Execute, primaryComboReadyTime, sweepSearchExecute),
			new ActionStage(ActionStage.Type.Execute, primaryComboSweepTime, sweepProjectionExecute, turnForSweep)
		});

		// Secondary Combo
		var search = new SearchChannelComponent(this, new ObjectPool<Splat>("PearLeapAttackSplat", 5), new CircularSearchArea(2f), 1f, false);
		// The radius 2 circle from the search above is hit with push 15 and damage 2 in the final
		// stage.
		ActionComponent projectionSecondary = new SearchExecuteComponent(search, new DamageEffect(15f, 2, true));
		// Speed is 4 / 0.33 ≈ 12.12 for 0.33 s, landing secondaryComboJumpDistance away. The
		// invulnerability below lasts the same 0.33 s.
		ActionComponent leapMove = new MoveComponent(transform, secondaryComboJumpDistance / secondaryComboJumpTime, secondaryComboJumpTime, 0f);
		ActionComponent leapJump = new JumpComponent(this, 3f);
		ActionComponent leapInvulnerability = new AddInvulnerabilityComponent(this, secondaryComboJumpTime);
		AnimationTriggerComponent jumpTrigger = new AnimationTriggerComponent(this, "Jump", true);
		AnimationTriggerComponent jumpResetTrigger = new AnimationTriggerComponent(this, "Jump", false);
		AnimationTriggerComponent finishJumpTrigger = new AnimationTriggerComponent(this, "FinishJump", true, secondaryComboExecuteTime - 0.01f); // We subtract 0.01 seconds as it helps the animation process.
		
		// Stages: 0.2 s prepare (Jump reset, then set), 0.33 s jump with move, JumpComponent,
		// invulnerability and area preview, then 0.1 s slam.
		SecondaryCombo = new Action(this, new ActionStage[]{
			new ActionStage(ActionStage.Type.Execute, secondaryComboPrepareTime, jumpResetTrigger, jumpTrigger),
			new ActionStage(ActionStage.Type.Execute, secondaryComboJumpTime, leapMove, leapJump, leapInvulnerability, search),
			new ActionStage(ActionStage.Type.Execute, secondaryComboExecuteTime, projectionSecondary, finishJumpTrigger)
		});

		usePrimaryCombo = true;
		useSecondaryCombo = true;
	}

	protected override void OnLoadForPlay()
	{
		// Assigned before the base call, so the base setup runs with the input for the current
		// AIType already in place.
		defaultInput = PearAI.CreateAI(this, AIType);
		base.OnLoadForPlay();

		animations.SetAnimationTime("ChannelSpeed", primaryChannelTime);
		animations.SetAnimationTime("AttackSpeed", primaryExecuteTime);
		animations.SetAnimationTime("MissileSpeed", secondaryDelay, false);
		// Both jump speeds use the average of jump and prepare time, (0.33 + 0.2) / 2 = 0.265 s.
		animations.SetAnimationTime("JumpSpeed", (secondaryComboJumpTime + secondaryComboPrepareTime) / 2f);
		animations.SetAnimationTime("JumpAttackSpeed", (secondaryComboJumpTime + secondaryComboPrepareTime) / 2f);
		animations.SetAnimationTime("JumpSpeed", secondaryComboPrepareTime, false);
		animations.SetAnimationTime("BackRollSpeed", primaryComboMoveTime);
		animations.SetAnimationTime("BackRollSpeed", primaryComboMoveTime, false);
		animations.SetAnimationTime("BackReadySpeed", primaryComboReadyTime);
		animations.SetAnimationTime("BackAttackSpeed", primaryComboSweepTime);
	}

	protected override void ActivatePrimaryAction()
	{
		base.ActivatePrimaryAction();
		Vector3 forward = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
		// The target offset lies 2.5 units along the aim.
		PrimaryAction.Activate(forward * 2.5f, forward);
	}

	protected override void ActivatePrimaryCombo()
	{
		base.ActivatePrimaryCombo();
		// Both offset and facing are negated, so the combo moves away from the stored facing
		// before the turns bring it back.
		PrimaryCombo.Activate(-actionFacing * 0.5f, -actionFacing);
	}

	protected override void ActivateSecondaryAction()
	{
		base.ActivateSecondaryAction();
		Vector3 forward = (CurrentInput.GetActionTarget() - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
		// The offset lies 0.9 along the aim, while the movement component drives the unit the
		// opposite way.
		SecondaryAction.Activate(forward * 0.9f, forward);
	}

	protected override void ActivateSecondaryCombo()
	{
		base.ActivateSecondaryCombo();
		// The slam's area sits where the 4 unit jump lands.
		SecondaryCombo.Activate(actionFacing * secondaryComboJumpDistance, actionFacing);
	}

	public string[] GetOptions()
	{
		// Result is "Player" followed by the AI type names in enum order.
		string[] AINames = System.Enum.GetNames(typeof(PearAI.Type));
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

		// Matches the GetOptions index only while PearAI.Type values run 0..n-1 in declaration
		// order.
		return (int)AIType + 1;
	}

	public void ApplyOption(int option)
	{
		// Choosing the player leaves AIType as it was.
		if (option == 0)
		{
			isPlayer = true;
		}
		else
		{
			isPlayer = false;
			AIType = (PearAI.Type)(option - 1);
		}
	}

	public override float TimeToDanger()
	{
		if (PrimaryAction.Ready())
		{
			return PrimaryAction.GetMaxTime(ActionStage.Type.Channel);
		}
		else if (PrimaryAction.ReadyOrChannel() || PrimaryAction.CheckStageType(ActionStage.Type.Hold))
		{
			return PrimaryAction.GetTime(ActionStage.Type.Channel);
		}
		else
		{
			// Execute and cooldown both fall here: cooldown time plus a full channel.
			return PrimaryAction.GetTime(ActionStage.Type.Cooldown) + PrimaryAction.GetMaxTime(ActionStage.Type.Channel);
		}
	}

	public override float AdvancedTimeToDanger()
	{
		// During any leap execute stage, the time is reduced by 0.2 and clamped at zero. Outside
		// execute it is infinity, so only TimeToDanger counts.
		float sTTD = SecondaryCombo.CheckStageType(ActionStage.Type.Execute) ? Mathf.Max(0f, SecondaryCombo.GetTime(ActionStage.Type.Execute) - 0.2f) : Mathf.Infinity;
		return Mathf.Min(TimeToDanger(), sTTD);
	}

	public override bool CanParry()
	{
		return false;
	}

	public override bool CanBeParried()
	{
		return false;
	}

	public override int GetAIDifficulty()
	{
		return PearAI.GetDifficulty(AIType);
	}

	public override void SetAI(int difficulty)
	{
		AIType = PearAI.GetAIByDifficulty(difficulty);
		defaultInput = PearAI.CreateAI(this, AIType);
	}
}
