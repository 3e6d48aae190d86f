using UnityEngine;

/// <summary>
/// One snake segment: a scaled visual plus a cube that becomes physical on defeat.
/// </summary>
public class SegmentController : MonoBehaviour {

	public GameObject segment;
	public GameObject cube;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void setHeight(float value)
	{
		segment.transform.localScale = new Vector3(1, value, 1);
	}

	public void AttachColliderWithForce(Vector3 force)
	{

		// Adding collider and rigidbody turns the cube into a loose physics body; calling twice
		// adds duplicate components.
		cube.AddComponent<BoxCollider>();
		cube.AddComponent<Rigidbody>();
		cube.GetComponent<Rigidbody>().AddForce(force);

	}
}
