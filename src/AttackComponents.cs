/*
 * Attack components form a chain: the first, built with caster, pool and area, is the root, and
 * each later one is built from the one before and uses the root's area, follow setting and splat.
 * Channel and Hold components show the area and search it each frame. An Execute component takes
 * fresh or handed-down targets, filters them through a tracker and applies its effects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class AttackComponent : ActionComponent
{
	public List<Unit> targets = new List<Unit>();
	protected readonly AttackComponent previous;
	private readonly AttackComponent root;
	private readonly Unit caster;
	private readonly ObjectPool<Splat> pool;
	private readonly SearchArea area;
	private readonly float opacity;
	private readonly bool followCaster;
	private Splat splat;

	protected AttackComponent(AttackComponent previous)
	{
		this.previous = previous;
		// A chained component leaves caster, pool and area unset and reaches them only through
		// root.
		root = previous.root;
	}

	/// <summary>
	/// With followCaster the area moves with the caster, else it stays where the action started.
	/// </summary>
	protected AttackComponent(Unit caster, ObjectPool<Splat> pool, SearchArea area, float opacity, bool followCaster)
	{
		root = this;
		this.caster = caster;
		this.pool = pool;
		this.area = area;
		this.opacity = opacity;
		this.followCaster = followCaster;
	}

	protected void Show()
	{
		if (root.splat == null)
		{
			// One splat per chain, taken from the pool the first time any link shows it.
			root.splat = root.pool.Get();
			root.splat.opacity = root.opacity;
		}
		root.splat.transform.position = action.Position(root.followCaster);
		root.splat.transform.forward = action.facing;
	}

	protected void Hide()
	{
		// Deactivating the splat is what hands it back to the pool.
		root.splat?.gameObject.SetActive(false);
		root.splat = null;
	}

	protected List<Unit> Search()
	{
		Vector3 position = action.Position(root.followCaster);
		return root.caster.Enemies().Where(enemy => root.area.Contains(position, action.facing, enemy.transform.position)).ToList();
	}

	public override void Finish()
	{
		Hide();
	}
}

public class SearchChannelComponent : AttackComponent
{
	public SearchChannelComponent(Unit caster, ObjectPool<Splat> pool, SearchArea area, float opacity = 1f, bool followCaster = true) : base(caster, pool, area, opacity, followCaster)
	{
	}

	protected SearchChannelComponent(AttackComponent previous) : base(previous)
	{
	}

	public override void Start(Action action)
	{
		base.Start(action);
		// Searches at once so targets are set on the stage's first frame.
		Update(0f);
	}

	public override void Update(float deltaTime)
	{
		Show();
		targets = Search();
	}
}

public class SearchHoldComponent : SearchChannelComponent
{
	public SearchHoldComponent(SearchChannelComponent channel) : base(channel)
	{
	}
}

/// <summary>
/// With useTracker it skips targets the action hit already and marks those it hits; with hideArea
/// the area's splat goes back to its pool when the stage ends.
/// </summary>
public class SearchExecuteComponent : AttackComponent
{
	/// <summary>
	/// Search: searches anew. Fixed: keeps the chained search's targets. Reverse: keeps them and
	/// applies its effects at the stage's end instead of its start.
	/// </summary>
	public enum Type { Search, Fixed, Reverse }

	private ActionEffect[] effects;
	private TargetTracker tracker;
	private bool useTracker;
	private bool hideArea;
	private Type type;
	private List<Unit> hits;

	public SearchExecuteComponent(AttackComponent previous, ActionEffect[] effects, TargetTracker tracker = null, bool useTracker = true, bool hideArea = true, Type type = Type.Search) : base(previous)
	{
		Set(effects, tracker, useTracker, hideArea, type);
	}

	public SearchExecuteComponent(AttackComponent previous, ActionEffect effect, TargetTracker tracker = null, bool useTracker = true, bool hideArea = true, Type type = Type.Search) : this(previous, new[] { effect }, tracker, useTracker, hideArea, type)
	{
	}

	public SearchExecuteComponent(Unit caster, ObjectPool<Splat> pool, SearchArea area, ActionEffect[] effects, TargetTracker tracker, float opacity, bool followCaster, bool useTracker, bool hideArea, Type type) : base(caster, pool, area, opacity, followCaster)
	{
		Set(effects, tracker, useTracker, hideArea, type);
	}

	private void Set(ActionEffect[] effects, TargetTracker tracker, bool useTracker, bool hideArea, Type type)
	{
		this.effects = effects ?? new ActionEffect[0];
		this.tracker = tracker;
		this.useTracker = useTracker;
		this.hideArea = hideArea;
		this.type = type;
	}

	public override void Start(Action action)
	{
		base.Start(action);
		if (previous == null)
		{
			Show();
		}
		// A root has no handed-down targets, so it searches whatever its type; Fixed and Reverse
		// take the list the previous component holds at this moment.
		targets = type == Type.Search || previous == null ? Search() : previous.targets;
		TargetTracker used = tracker ?? action.tracker;
		// Targets are marked at Start even for Reverse; one already hit in this activation through
		// the same tracker gets no effects. With no effects the tracker is left untouched.
		hits = useTracker && effects.Length > 0 ? targets.Where(target => used.Hit(target, action)).ToList() : targets;
		if (type != Type.Reverse)
		{
			Apply();
		}
	}

	public override void Update(float deltaTime)
	{
		foreach (ActionEffect effect in effects)
		{
			hits.ForEach(target => effect.Update(action, target, deltaTime));
		}
	}

	public override void End()
	{
		if (type == Type.Reverse)
		{
			Apply();
		}
		foreach (ActionEffect effect in effects)
		{
			hits.ForEach(target => effect.Finish(action, target));
		}
		// Hiding here also clears the root's splat for later links; their next Show takes a new
		// one from the pool.
		if (hideArea)
		{
			Hide();
		}
	}

	private void Apply()
	{
		foreach (ActionEffect effect in effects)
		{
			hits.ForEach(target => effect.Apply(action, target));
		}
	}
}

public class TargetTracker
{
	/// <summary>
	/// Activation numbers differ across all actions, so one tracker can serve several actions
	/// without their hits colliding.
	/// </summary>
	private readonly HashSet<(Unit, int)> hit = new HashSet<(Unit, int)>();

	/// <summary>
	/// True the first time the target is hit within one activation of the action.
	/// </summary>
	public bool Hit(Unit target, Action action)
	{
		return hit.Add((target, action.activation));
	}
}
