/*
 * Builds size inactive copies of the prefab with T added; Get hands out the first inactive one, or
 * reuses the first when all are active, and callers free one by deactivating it.
 */
using System.Collections.Generic;
using UnityEngine;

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

	public T Get()
	{
		T item = objects.Find(each => !each.gameObject.activeSelf) ?? objects[0];
		item.gameObject.SetActive(true);
		return item;
	}
}
