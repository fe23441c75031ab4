/*
 * Settings for one prefab pool: pre-created count, growth flag and instance list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ObjectPool {
	public GameObject pooledObject;
	public int pooledAmount = 20;
	public bool canGrow = true;

	[HideInInspector]
	public List<GameObject> pool;

}
