/*
 * Forwards every OnGUI pass to the Reporter on this GameObject.
 */
using UnityEngine;

public class ReporterGUI : MonoBehaviour {

	private Reporter reporter;

	void Awake() {
		reporter = transform.gameObject.GetComponent<Reporter> ();
	}

	void OnGUI () {
		reporter.OnGUIDraw ();
	}
}
