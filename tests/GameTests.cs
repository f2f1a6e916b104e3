/*
 * Tests for a small fighting simulation. Scene clears static engine state, spawns Main, a Pear or
 * Apple fighter and Apple enemies, then steps EngineLoop in fixed 1/60 s frames. Tests press
 * buttons through the static Input fields, run frames, and check health, positions, animator
 * values and danger timings. Parallel tests are disabled because every scene shares static state:
 * EngineLoop, Unit.onHit, Input and the redirected Console.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Scene
{
	public readonly Unit fighter;
	public readonly Unit enemy;

	/// <summary>
	/// The enemies array is a flat list of x,z pairs. For example, (5, 0, 4.5, 3) spawns Apples at
	/// (5,0,0) and (4.5,0,3). An odd count makes enemies[index + 1] go out of range, and an empty
	/// list makes First throw. The fighter is set to option 0, "Player", and one frame runs so that
	/// every component has started.
	/// </summary>
	public Scene(bool pear, params float[] enemies)
	{
		// Clearing the loop and the hit handler first keeps objects and handlers from an earlier
		// test out of this scene.
		EngineLoop.Clear();
		Unit.onHit = null;
		new GameObject("Main").AddComponent<Main>();
		fighter = pear ? new GameObject("Pear").AddComponent<Pear>() : new GameObject("Apple").AddComponent<Apple>();
		for (int index = 0; index < enemies.Length; index += 2)
		{
			new GameObject("Enemy").AddComponent<Apple>().transform.position = new Vector3(enemies[index], 0f, enemies[index + 1]);
		}
		enemy = fighter.Enemies().First();
		((ILevelLayerOptions)fighter).ApplyOption(0);
		Run(0f);
	}

	public float X(Unit unit) => unit.transform.position.x;

	/// <summary>
	/// Only the x of the mouse position sets the aim. The button is held for exactly one frame and
	/// then released, so each Press counts as a single frame of input.
	/// </summary>
	public void Press(string button, float x)
	{
		Input.mousePosition = new Vector3(x, 0f, 0f);
		Input.values[button] = 1f;
		Run(0f);
		Input.values[button] = 0f;
	}

	public void Run(float seconds)
	{
		// The loop uses <=, so it runs (int)(seconds * 60) + 1 frames. Run(0) runs one frame and
		// Run(0.5f) runs 31.
		for (int frame = 0; frame <= (int)(seconds * 60f); ++frame)
		{
			EngineLoop.Frame(1f / 60f);
		}
	}
}

public class GameTests
{
	[Fact]
	public void OptionsAndDifficultiesChooseWhoDrivesTheUnit()
	{
		Scene scene = new Scene(true, 8f, 0f);
		ILevelLayerOptions pear = (ILevelLayerOptions)scene.fighter;
		// Only Apple offers Training, so the same index means different things per class: 2 is
		// Normal for Pear but Training for Apple.
		Assert.Equal(new[] { "Player", "Training", "Normal", "Hard" }, ((ILevelLayerOptions)scene.enemy).GetOptions());
		Assert.Equal(new[] { "Player", "Normal", "Hard" }, pear.GetOptions());
		pear.ApplyOption(2);
		Assert.Equal(2, pear.GetCurrentOption());
		Assert.Equal(2, scene.fighter.GetAIDifficulty());
		scene.fighter.SetAI(1);
		Assert.Equal(1, scene.fighter.GetAIDifficulty());
		// The enemy has had no option or difficulty applied, so it stays put for half a second.
		// After SetAI(2), a single frame moves it toward lower x.
		scene.Run(0.5f);
		Assert.Equal(8f, scene.X(scene.enemy));
		scene.enemy.SetAI(2);
		Assert.Equal(2, scene.enemy.GetAIDifficulty());
		scene.Run(0f);
		Assert.True(scene.X(scene.enemy) < 8f);
	}

	[Fact]
	public void LoadingSetsTheAnimationSpeeds()
	{
		Scene scene = new Scene(true, 8f, 0f);
		Animator apple = scene.enemy.GetComponent<Animator>();
		Animator pear = scene.fighter.GetComponent<Animator>();
		// Each expected speed is the reciprocal of a duration in seconds. For example, 1 / 0.3 ≈
		// 3.333, which is compared to three decimals.
		Assert.Equal(1f / 0.3f, apple.GetFloat("ChannelSpeed"), 3);
		Assert.Equal(1f / 0.2f, apple.GetFloat("RollSpeed2"), 3);
		Assert.Equal(1f / 0.5f, pear.GetFloat("ChannelSpeed"), 3);
		Assert.Equal(1f / 0.2f, pear.GetFloat("JumpSpeed2"), 3);
	}

	[Fact]
	public void DangerEstimatesFollowTheSlash()
	{
		Scene scene = new Scene(false, 10f, 0f);
		// Idle estimates are checked first. The Apple's slash lowers TimeToDanger to about 0.433
		// after 0.1 s, and the value rises again once the slash is over.
		Assert.Equal(0.55f, scene.fighter.TimeToDanger(), 3);
		Assert.Equal(0.25f, scene.fighter.FixedTimeToDanger(), 3);
		scene.Press("Fire1", 10f);
		scene.Run(0.1f);
		Assert.Equal(0.433f, scene.fighter.TimeToDanger(), 2);
		scene.Run(1f);
		Assert.InRange(scene.fighter.TimeToDanger(), 0.56f, 1.3f);
		Assert.Equal(0.5f, new Scene(true, 10f, 0f).fighter.TimeToDanger(), 3);
	}

	[Theory]
	[InlineData(false, 10)]
	[InlineData(true, 9)]
	public void ASlashStartedJustBeforeAHitParriesOnlyApples(bool pear, int health)
	{
		Scene scene = new Scene(pear, 3f, 0f);
		scene.Press("Fire1", 3f);
		// After 0.45 s the enemy is switched to Player control, so the next Press drives the
		// enemy's own slash, aimed back toward x = 0.
		scene.Run(0.45f);
		((ILevelLayerOptions)scene.enemy).ApplyOption(0);
		scene.Press("Fire1", 0f);
		scene.Run(0.5f);
		Assert.Equal(health, scene.enemy.health);
	}

	[Theory]
	[InlineData(2f, 9, 1.66f)]
	[InlineData(-2f, 10, 1.66f)]
	[InlineData(5f, 10, 1.66f)]
	[InlineData(1.5f, 9, -0.55f)]
	public void AppleSlashHitsTheSectorInFrontAfterItsStep(float enemyX, int health, float appleX)
	{
		Scene scene = new Scene(false, enemyX, 0f);
		scene.Press("Fire1", 10f);
		scene.Run(1f);
		Assert.Equal(health, scene.enemy.health);
		// A hit also knocks the enemy more than one unit along +x, so knockback happens exactly
		// when health drops.
		Assert.Equal(health < 10, scene.X(scene.enemy) > enemyX + 1f);
		Assert.Equal(appleX, scene.X(scene.fighter), 1);
	}

	[Fact]
	public void AppleRollsFourUnitsInvulnerablyThenCoolsDown()
	{
		// The enemy is placed at z = 8, out of the roll's path. The second roll, pressed inside
		// the cooldown, leaves the fighter at 4. After six more seconds another roll reaches 8.
		Scene scene = new Scene(false, 0f, 8f);
		scene.Press("Fire2", 10f);
		scene.Run(0.1f);
		Assert.True(scene.fighter.invulnerableTime > 0f && scene.fighter.GetComponent<Animator>().GetBool("Roll"));
		scene.Run(0.1f);
		Assert.Equal(4f, scene.X(scene.fighter), 3);
		Assert.False(scene.fighter.GetComponent<Animator>().GetBool("Roll"));
		scene.Press("Fire2", 10f);
		scene.Run(0.5f);
		Assert.Equal(4f, scene.X(scene.fighter), 3);
		scene.Run(6f);
		scene.Press("Fire2", 10f);
		scene.Run(0.5f);
		Assert.Equal(8f, scene.X(scene.fighter), 3);
	}

	[Fact]
	public void ApplePrimaryDuringARollSlashesWithoutChannel()
	{
		Scene scene = new Scene(false, 6f, 0f);
		scene.Press("Fire2", 10f);
		// Fire1 arrives on the frame right after the roll starts.
		scene.Press("Fire1", 10f);
		scene.Run(0.45f);
		Assert.Equal(9, scene.enemy.health);
		Assert.True(scene.fighter.PrimaryAction.Ready());
	}

	[Fact]
	public void AppleStabHoldsPushesPullsBackAndStuns()
	{
		// The enemy starts slightly off the lane at z = 0.3, and the stab drags it back to z = 0.
		Scene scene = new Scene(false, 6f, 0.3f);
		scene.Press("Fire1", 10f);
		scene.Run(0.4f);
		scene.Press("Fire2", 10f);
		scene.Run(0.9f);
		float pushedTo = scene.X(scene.enemy);
		Assert.Equal(9, scene.enemy.health);
		Assert.Equal(0f, scene.enemy.transform.position.z, 3);
		scene.Run(0.5f);
		Assert.Equal(8, scene.enemy.health);
		Assert.True(scene.X(scene.enemy) < pushedTo - 1f);
		((ILevelLayerOptions)scene.fighter).ApplyOption(1);
		((ILevelLayerOptions)scene.enemy).ApplyOption(0);
		scene.Press("Fire1", 0f);
		Assert.True(scene.enemy.PrimaryAction.Ready());
	}

	[Fact]
	public void PearSlashShowsTheWarningFirstAndHitsOnce()
	{
		Scene scene = new Scene(true, 3f, 0f);
		scene.Press("Fire1", 10f);
		// On the first frame a single Splat appears at opacity 0.2 as the warning. A second Splat
		// follows within 0.3 s, and all of them are gone after the hit.
		Assert.Equal(new[] { 0.2f }, Object.FindObjectsOfType<Splat>().Select(splat => splat.opacity));
		scene.Run(0.3f);
		Assert.Equal(2, Object.FindObjectsOfType<Splat>().Length);
		scene.Run(1f);
		Assert.Equal(9, scene.enemy.health);
		Assert.Empty(Object.FindObjectsOfType<Splat>());
	}

	[Theory]
	[InlineData(-7.5f, 9)]
	[InlineData(-4f, 10)]
	public void PearBackRollsThenSweepsOnlyBehind(float enemyX, int health)
	{
		Scene scene = new Scene(true, enemyX, 0f);
		scene.Press("Fire2", 10f);
		scene.Press("Fire1", 10f);
		scene.Run(0.5f);
		// While rolling back, the Pear keeps facing +x. It turns to -x for the sweep and then
		// faces +x again, ending at x = -5.625.
		Assert.Equal(1f, scene.fighter.transform.forward.x, 3);
		scene.Run(0.35f);
		Assert.Equal(-1f, scene.fighter.transform.forward.x, 3);
		scene.Run(0.5f);
		Assert.Equal(1f, scene.fighter.transform.forward.x, 3);
		Assert.Equal(-5.625f, scene.X(scene.fighter), 3);
		Assert.Equal(health, scene.enemy.health);
		Assert.Equal(health < 10, scene.X(scene.enemy) < enemyX - 1.5f);
	}

	[Fact]
	public void PearLeapsFourUnitsOnAnArcAndSlamsWhereItLands()
	{
		Scene scene = new Scene(true, 5f, 0f);
		scene.Press("Fire1", 10f);
		scene.Run(0.55f);
		scene.Press("Fire2", 10f);
		scene.Run(0.5f);
		Assert.True(scene.fighter.transform.position.y > 2.5f && scene.fighter.invulnerableTime > 0f);
		Assert.True(scene.fighter.GetComponent<Animator>().GetBool("Jump"));
		scene.Run(0.3f);
		// The landing point is the slash's travel plus four units of leap.
		Assert.Equal(Pear.primaryTravelDistance + 4f, scene.X(scene.fighter), 3);
		Assert.Equal(0f, scene.fighter.transform.position.y);
		Assert.Equal(8, scene.enemy.health);
		Assert.True(scene.X(scene.enemy) > 6f);
	}

	[Fact]
	public void PearMissileStopsAtTheFirstEnemyOrItsRange()
	{
		Scene scene = new Scene(true, 5f, 0f, 4.5f, 3f);
		// Enemies() returns the (5,0) Apple first and the one at (4.5,0,3) last. That Apple must
		// stay exactly where it was spawned.
		Unit aside = scene.fighter.Enemies().Last();
		scene.Press("Fire2", 5f);
		scene.Run(0.4f);
		Assert.Equal(-2.5f, scene.X(scene.fighter), 3);
		scene.Run(0.6f);
		// This press comes one second after the first, and the fighter does not move again.
		scene.Press("Fire2", 5f);
		Assert.Equal(10, scene.enemy.health);
		Assert.True(scene.X(scene.enemy) > 6f);
		Assert.Equal(new Vector3(4.5f, 0f, 3f), aside.transform.position);
		Assert.Equal(-2.5f, scene.X(scene.fighter), 3);
		scene.Run(2.5f);
		scene.Press("Fire2", -10f);
		scene.Run(1.2f);
		// Aimed at -10 from x = -2.5, the single effect stops at -11.4.
		Assert.Equal(-11.4f, Object.FindObjectsOfType<AnimatedEffect>().Single().transform.position.x, 3);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void HardAppleParriesAnAppleAndRollsAwayFromAPear(bool pear)
	{
		Scene scene = new Scene(pear, 2.5f, 0f);
		scene.Press("Fire1", 10f);
		scene.enemy.SetAI(2);
		scene.Run(1f);
		Assert.Equal(10, scene.enemy.health);
		Assert.Equal(pear, scene.X(scene.enemy) > 5f);
	}

	[Theory]
	[InlineData("2 1", "", "Apple hits Pear", "Pear hits Apple")]
	[InlineData("0 1", "\nbad line\n0 0 6 0 1 0", "Apple hits Pear")]
	public void ExampleRunsTheFightFromItsCommandLine(string args, string input, params string[] expected)
	{
		StringWriter output = new StringWriter();
		// The program's output and input are redirected through the Console. The entry point is
		// then invoked with the space-split args, and the output must contain each expected line
		// plus " is down after ".
		System.Console.SetOut(output);
		System.Console.SetIn(new StringReader(input));
		EngineLoop.Clear();
		Unit.onHit = null;
		typeof(Main).Assembly.EntryPoint.Invoke(null, new object[] { args.Split(' ') });
		Assert.All(expected.Append(" is down after "), line => Assert.Contains(line, output.ToString()));
	}
}
