using System.Linq;
using UnityEngine;

/// <summary>
/// What drives a unit: movement, the primary and secondary buttons and the ground point aimed at.
/// </summary>
public abstract class UnitInput
{
	public Vector3 movement;
	public bool primary;
	public bool secondary;
	protected Vector3 target;

	/// <summary>
	/// Refreshes the input once a frame, before the unit reads it.
	/// </summary>
	public abstract void Read();

	public Vector3 GetActionTarget()
	{
		return target;
	}
}

/// <summary>
/// Reads the devices. The camera looks straight down, one screen unit to one ground unit, so the
/// mouse's x and y are the ground's x and z.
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
/// The computer opponent of both fighters. From difficulty 1 it walks to the nearest enemy,
/// attacks within reach and follows up with the secondary combo; from difficulty 2 it also reads
/// the enemy's danger estimates to parry or, when it cannot, to evade with its secondary action.
/// </summary>
public class AIInput : UnitInput
{
	private const float threatDistance = 6f;
	private readonly Unit unit;
	private readonly int difficulty;
	private readonly float minReach;
	private readonly float maxReach;
	private readonly bool evadeAway;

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
		if (enemy == null || difficulty < 1)
		{
			return;
		}
		target = enemy.transform.position;
		Vector3 toEnemy = target - position;
		float distance = toEnemy.magnitude;
		IGiveAIInfo info = enemy;
		if (difficulty >= 2 && distance < threatDistance && info.AdvancedTimeToDanger() < unit.parryDuration / 2f)
		{
			primary = info.CanBeParried() && unit.CanParry();
			secondary = !primary;
			target = secondary && evadeAway ? position - toEnemy : target;
			return;
		}
		primary = distance >= minReach && distance <= maxReach && unit.PrimaryAction.Ready();
		secondary = unit.PrimaryAction.CheckStageType(ActionStage.Type.Execute);
		movement = distance > maxReach ? toEnemy.normalized : distance < minReach ? -toEnemy.normalized : Vector3.zero;
	}
}

/// <summary>
/// The danger estimates that a computer opponent reads from the unit it fights.
/// </summary>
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
		return (int)type + 1;
	}

	public static Type GetAIByDifficulty(int difficulty)
	{
		return (Type)(difficulty - 1);
	}
}
