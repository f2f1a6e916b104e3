/*
 * Turns device state, or an AI's reading of the nearest enemy, into the movement, aim target and
 * primary and secondary flags a unit takes each frame. Read refills those fields, and
 * GetActionTarget returns the latest target. AIInput asks the enemy, through IGiveAIInfo, and its
 * own unit how soon each becomes dangerous, then parries, evades, attacks or keeps its range.
 * AppleAI and PearAI turn their enums into AIInput difficulties and reach ranges.
 */
using System.Linq;
using UnityEngine;

public abstract class UnitInput
{
	public Vector3 movement;
	public bool primary;
	public bool secondary;
	protected Vector3 target;

	public abstract void Read();

	public Vector3 GetActionTarget()
	{
		return target;
	}
}

/// <summary>
/// Reads the devices; the top-down camera maps the mouse's x and y to the ground's x and z.
/// </summary>
public class PlayerInput : UnitInput
{
	public override void Read()
	{
		movement = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
		target = new Vector3(Input.mousePosition.x, 0f, Input.mousePosition.y);
		primary = Input.GetButton("Fire1");
		secondary = Input.GetButton("Fire2");
	}
}

/// <summary>
/// From difficulty 1 it walks to the nearest enemy, attacks in reach and combos; from 2 it reads
/// the enemy's danger estimates to parry or else evade with its secondary action.
/// </summary>
public class AIInput : UnitInput
{
	private const float threatDistance = 6f;
	private readonly Unit unit;
	private readonly int difficulty;
	private readonly float minReach;
	private readonly float maxReach;
	private readonly bool evadeAway;
	private float lastDanger = Mathf.Infinity;

	public AIInput(Unit unit, int difficulty, float minReach, float maxReach, bool evadeAway)
	{
		this.unit = unit;
		this.difficulty = difficulty;
		this.minReach = minReach;
		this.maxReach = maxReach;
		this.evadeAway = evadeAway;
	}

	public override void Read()
	{
		Vector3 position = unit.transform.position;
		Unit enemy = unit.Enemies().OrderBy(each => (each.transform.position - position).magnitude).FirstOrDefault();
		movement = Vector3.zero;
		primary = secondary = false;
		// Difficulty 0 never moves or acts. This early return leaves target at its previous value.
		if (enemy == null || difficulty < 1)
		{
			return;
		}
		target = enemy.transform.position;
		Vector3 toEnemy = target - position;
		float distance = toEnemy.magnitude;
		IGiveAIInfo info = enemy;
		// Danger stays infinite unless the difficulty is at least 2 and the enemy is closer than
		// threatDistance.
		float danger = difficulty >= 2 && distance < threatDistance ? info.AdvancedTimeToDanger() : Mathf.Infinity;
		// An enemy whose danger falls below our own is attacking: wait to parry or evade.
		bool defending = danger < lastDanger && danger < unit.TimeToDanger();
		// Kept for the next read, so defending holds only while the enemy's danger is still
		// falling.
		lastDanger = danger;
		if (danger < unit.parryDuration / 2f)
		{
			primary = info.CanBeParried() && unit.CanParry();
			secondary = !primary;
			// Evading away aims at the enemy's position mirrored through the unit: from the origin
			// with the enemy at (3,0,0), the target becomes (-3,0,0).
			target = secondary && evadeAway ? position - toEnemy : target;
			return;
		}
		primary = !defending && distance >= minReach && distance <= maxReach && unit.PrimaryAction.Ready();
		secondary = unit.PrimaryAction.CheckStageType(ActionStage.Type.Execute);
		// This steers the distance back into the range from minReach to maxReach. Apple's minReach
		// of 0 means it never backs off.
		movement = distance > maxReach ? toEnemy.normalized : distance < minReach ? -toEnemy.normalized : Vector3.zero;
	}
}

public interface IGiveAIInfo
{
	float TimeToDanger();
	float AdvancedTimeToDanger();
	float FixedTimeToDanger();
	bool CanBeParried();
}

public interface ILevelLayerOptions
{
	string[] GetOptions();
	int GetCurrentOption();
	void ApplyOption(int option);
}

public static class AppleAI
{
	public enum Type { Training, Normal, Hard }

	public static UnitInput CreateAI(Unit unit, Type type)
	{
		return new AIInput(unit, GetDifficulty(type), 0f, Apple.primaryTravelDistance + 2.5f, true);
	}

	public static int GetDifficulty(Type type)
	{
		return (int)type;
	}

	public static Type GetAIByDifficulty(int difficulty)
	{
		return (Type)difficulty;
	}
}

public static class PearAI
{
	public enum Type { Normal, Hard }

	public static UnitInput CreateAI(Unit unit, Type type)
	{
		return new AIInput(unit, GetDifficulty(type), Pear.primaryTravelDistance + 1.6f, Pear.primaryTravelDistance + 3.8f, false);
	}

	public static int GetDifficulty(Type type)
	{
		// Normal maps to 1 and Hard to 2, so a Pear AI always at least approaches.
		// GetAIByDifficulty undoes this.
		return (int)type + 1;
	}

	public static Type GetAIByDifficulty(int difficulty)
	{
		return (Type)(difficulty - 1);
	}
}
