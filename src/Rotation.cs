using UnityEngine;

/// <summary>
/// Spins its object at a constant Euler rate in degrees per second.
/// </summary>
public class Rotation : MonoBehaviour {

	public Vector3 rotation;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.localEulerAngles += rotation * Time.deltaTime;
	}
}
