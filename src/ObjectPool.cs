using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A number of instances of a prefab, made at once; an instance is free again once deactivated.
/// </summary>
public class ObjectPool<T> where T : Component, new()
{
	private readonly List<T> objects = new List<T>();

	public ObjectPool(string prefabName, int size)
	{
		GameObject prefab = Resources.Load<GameObject>(prefabName);
		for (int index = 0; index < size; ++index)
		{
			GameObject instance = Object.Instantiate(prefab);
			instance.SetActive(false);
			objects.Add(instance.AddComponent<T>());
		}
	}

	/// <summary>
	/// The first free instance, activated; when none is free, the first one is taken back.
	/// </summary>
	public T Get()
	{
		T item = objects.Find(each => !each.gameObject.activeSelf) ?? objects[0];
		item.gameObject.SetActive(true);
		return item;
	}
}
