/*
 * While enabled, moves this object back by each player movement delta that Global reports.
 */
using UnityEngine;

public class Parallax : MonoBehaviour {

	void OnEnable() {
		if (Global.Instance) {
			Global.Instance.OnPlayerMove += Moved;
		}
	}
	
	void OnDisable() {
		if (Global.Instance) {
			Global.Instance.OnPlayerMove -= Moved;
		}
	}

	void Moved(Vector3 delta) {
		transform.position -= delta;
	}
}
