using UnityEngine;

public class Rotate : MonoBehaviour {
	Vector3 angle;
	void Start(){
		angle = transform.eulerAngles;
	}
	
	// Update is called once per frame
	void Update () {
		// Spins 100 degrees per second about Y; at 50 fps that is 2 degrees a frame.
		angle.y += Time.deltaTime*100;
		transform.eulerAngles = angle;
	}
}
