using System.Linq;
using UnityEngine;

/// <summary>
/// The start: at Start it loads every unit in the scene for play.
/// </summary>
public class Main : MonoBehaviour
{
	public static Main instance;

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		foreach (Unit unit in FindObjectsOfType<Unit>())
		{
			unit.LoadForPlay();
		}
	}

	/// <summary>
	/// True when a living enemy is within distance and inside the cone of full width angle (radians)
	/// around the caster's facing.
	/// </summary>
	public bool UnitHasEnemyInFront(Unit caster, float distance, float angle)
	{
		SearchArea cone = new SectorSearchArea(distance, angle);
		return caster.Enemies().Any(enemy => cone.Contains(caster.transform.position, caster.transform.forward, enemy.transform.position));
	}
}
