/*
 * Keeps itself as the static instance, loads each active unit for play at Start, and tests for an
 * enemy within a cone, angle wide in radians, ahead of a unit.
 */
using System.Linq;
using UnityEngine;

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

	public bool UnitHasEnemyInFront(Unit caster, float distance, float angle)
	{
		SearchArea cone = new SectorSearchArea(distance, angle);
		return caster.Enemies().Any(enemy => cone.Contains(caster.transform.position, caster.transform.forward, enemy.transform.position));
	}
}
