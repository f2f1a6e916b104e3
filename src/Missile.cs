/*
 * A pooled projectile that Launch must set up first: it flies along its forward until its range is
 * spent or an enemy is within hitRadius. It then stays put, runs its pending components each
 * frame, drops those that report done and counts stoppedTime after each run; with none left it
 * deactivates, freeing it for the pool.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Missile : MonoBehaviour
{
	private const float hitRadius = 0.5f;
	public Unit caster;
	public float stoppedTime;
	private float speed;
	private float rangeLeft;
	private List<MissileComponent> pending;

	public void Launch(Unit caster, Vector3 position, Vector3 facing, float speed, float range, MissileComponent[] components)
	{
		this.caster = caster;
		this.speed = speed;
		rangeLeft = range;
		stoppedTime = 0f;
		pending = components.ToList();
		transform.position = position;
		transform.forward = facing;
	}

	private void Update()
	{
		if (rangeLeft > 0f && !caster.Enemies().Any(enemy => (enemy.transform.position - transform.position).magnitude <= hitRadius))
		{
			float step = Mathf.Min(rangeLeft, speed * Time.deltaTime);
			rangeLeft -= step;
			transform.position += transform.forward * step;
			return;
		}
		rangeLeft = 0f;
		pending.RemoveAll(component => component.Run(this));
		stoppedTime += Time.deltaTime;
		if (pending.Count == 0)
		{
			gameObject.SetActive(false);
		}
	}
}
