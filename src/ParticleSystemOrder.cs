using UnityEngine;

public class ParticleSystemOrder : MonoBehaviour {

	public ParticleSystem system;
	public int zOrder;
    // Update is called once per frame
	void Update () {
		// The sorting order is written again every frame, so changes to zOrder take effect while
		// running.
		system.GetComponent<Renderer>().sortingOrder = zOrder;
	}
}
