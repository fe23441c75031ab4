/*
 * Keeps prefab instances inactive under this object and hands them out for reuse, matching pools
 * to prefabs by name. Awake fills every inspector-configured pool and PoolObject registers more at
 * runtime. GetObject returns a free inactive instance that the caller must activate, and Release
 * deactivates it and parents it back here for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPoolManager : MonoBehaviour {
	
	public List<ObjectPool> objectPools;

	public static ObjectPoolManager Instance {
		get; private set;
	}

	void Awake() {
		Instance = this;
		
		foreach (ObjectPool p in objectPools) {
			FillPool(p);
		}
	}
	
	// Use this for initialization
	void Start () {
	}
	
	#region Public Methods
	public T GetObject<T>(T prefab) where T : Component {
		return GetObject(prefab.gameObject).GetComponent<T>();
	}
	
	public T GetObject<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component {
		return GetObject(prefab.gameObject, position, rotation).GetComponent<T>();
	}
	
	public GameObject GetObject(GameObject prefab) {
		return GetObject(prefab, Vector3.zero, Quaternion.identity);
	}
	
	/// <summary>
	/// Returned objects stay inactive, so a second call made before the first object is activated
	/// returns the same instance. A full pool that cannot grow returns null, and an unpooled prefab
	/// gets a fresh copy that no pool tracks.
	/// </summary>
	public GameObject GetObject(GameObject prefab, Vector3 position, Quaternion rotation) {
		ObjectPool pool = GetPool(prefab);
		
		if (pool != null) {
			
			for (int i = 0; i < pool.pool.Count; i++) {
				if (!pool.pool[i].activeInHierarchy) {
					GameObject obj = pool.pool[i];
					obj.transform.position = position;
					obj.transform.rotation = rotation;
					return obj;
				}
			}
			
			if (pool.canGrow) {
				GameObject obj = Instantiate(pool.pooledObject) as GameObject;
				obj.transform.position = position;
				obj.transform.rotation = rotation;
				obj.transform.parent = transform;
				obj.SetActive(false);
				pool.pool.Add(obj);
				return obj;
			}
			
			return null;
		}
		else {
			GameObject obj = Instantiate(prefab) as GameObject;
			obj.transform.position = position;
			obj.transform.rotation = rotation;
			obj.SetActive(false);
			return obj;
		}
	}
	
	public void Release(GameObject obj) {
		obj.SetActive(false);
		obj.transform.parent = transform;
	}
	
	/// <summary>
	/// New pools take the ObjectPool defaults of 20 instances with growth allowed; a prefab whose
	/// name is already pooled is ignored.
	/// </summary>
	public void PoolObject(GameObject prefab) {
		if (GetPool(prefab) != null) {
			return;
		}
		
		ObjectPool p = new ObjectPool();
		p.pooledObject = prefab;
		p.pool = new List<GameObject>();
		objectPools.Add(p);
		FillPool(p);
	}
	#endregion
	
	#region Private Methods
	/// <summary>
	/// Returns the first pool whose prefab name equals the given name, or null.
	/// </summary>
	public ObjectPool GetPool(GameObject prefab) {
		foreach (ObjectPool p in objectPools) {
			if (p.pooledObject.name == prefab.name) {
				return p;
			}
		}
		return null;
	}
	
	private void FillPool(ObjectPool objectPool) {
		for (int i = 0; i < objectPool.pooledAmount; i++) {
			GameObject obj = Instantiate(objectPool.pooledObject) as GameObject;
			obj.transform.parent = transform;
			obj.SetActive(false);
			objectPool.pool.Add(obj);
		}
	}
	#endregion
}
