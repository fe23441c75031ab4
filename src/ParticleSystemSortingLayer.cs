/*
 * At Start, gives every particle renderer on this object and its children the configured sorting
 * layer and order.
 */
using UnityEngine;

public class ParticleSystemSortingLayer : MonoBehaviour {

	public string sortingLayerName;
	public int orderInLayer;

	void Start () {
		var ps = GetComponentsInChildren<ParticleSystem>();
		foreach (var p in ps) {
			p.renderer.sortingLayerName = sortingLayerName;
			p.renderer.sortingOrder = orderInLayer;
		}
	}
}
