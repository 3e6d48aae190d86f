/*
 * Implements an on-screen joystick. A touch that begins over a 2D collider claims the stick, and
 * that finger's position drives the thumb image, which is clamped to a radius. While the stick is
 * held, the finger's angle is snapped to one of four grid directions and raised through
 * onAngleChanged every frame. Lifting that finger releases the stick and recentres the thumb.
 */
using UnityEngine;
using UnityEngine.UI;

public class Stick : MonoBehaviour
{

	public delegate void MethodContainer(Vector3 a);
	public event MethodContainer onAngleChanged;

	public Image front;

	bool touch;

	// The finger that holds the stick, and where it is.
	int fingerId;
	Vector3 pointer;

	float radius;

	int lastDirection_id = -1;

	// Use this for initialization
	void Start () {
		touch = false;
		
		// The radius scales with screen width.
		radius = Screen.width*0.10443864f;
	}

	public void ResetTouch()
	{
		touch = false;
		front.transform.localPosition = Vector3.zero;
	}

	// Update is called once per frame
	void Update ()
	{

		if(Input.touchCount > 0)
		{
			for(int touchid = 0; touchid < Input.touchCount; touchid ++)
			{
				Touch currentTouch = Input.GetTouch(touchid);
				if(currentTouch.phase == TouchPhase.Began)
				{
					Vector2 touchPos = new Vector2(Input.GetTouch(touchid).position.x, Input.GetTouch(touchid).position.y);
					// A raycast with a zero direction acts as a point test at the touch position.
					RaycastHit2D hitInformation = Physics2D.Raycast(touchPos, Vector2.zero);
					
					if (hitInformation.collider != null)
					{
						touch = true;
						fingerId = currentTouch.fingerId;
					}
					
				}
				else if((currentTouch.phase == TouchPhase.Ended || currentTouch.phase == TouchPhase.Canceled) && currentTouch.fingerId == fingerId)
				{
					touch = false;
					front.transform.localPosition = Vector3.zero;
				}
				// The tracked finger's position is kept in every phase.
				if(currentTouch.fingerId == fingerId)
					pointer = currentTouch.position;

			}
		}
		else
			touch = false;

		if (touch)
		{
			// x and y are the offset to the finger rescaled to radius length.
			float distance = Vector3.Distance (pointer, front.transform.parent.position);
			float y = radius * (pointer.y - front.transform.parent.position.y) / distance;
			float x = radius * (pointer.x - front.transform.parent.position.x) / distance;
			float angle;

			// Vector2.Angle is unsigned, 0 to 180, so the lower half is mirrored to give 0 to 360
			// counterclockwise from +x.
			if (y > 0) {
				angle = Vector2.Angle (Vector2.right, new Vector2 (x, y));
			} else
				angle = 360 - Vector2.Angle (Vector2.right, new Vector2 (x, y));

			// Shifted by 45 so each direction takes the 90 degrees centred on its axis: 45-135 gives 0;
			// below 45 gives -1 and from 315 gives 3, both mapped to +x by the fallback.
			int dir_id = Mathf.FloorToInt ((angle - 45) / 90);

			// Sent every frame while held; SetDirection drops repeats and turns along the current
			// axis.
			onAngleChanged (idToDirection (dir_id));

			lastDirection_id = dir_id;

			// The thumb follows the finger inside the radius and sits on the circle's edge beyond
			// it.
			if (Vector3.Distance (pointer, front.transform.parent.position) < radius)
			{
				front.transform.position = pointer;
			} else
				front.transform.position = new Vector3 (x, y, 0) + front.transform.parent.position;
		}

	}

	/// <summary>
	/// 0 (up) gives +z, 1 (left) gives -x, 2 (down) gives -z, and any other value gives +x.
	/// </summary>
	Vector3 idToDirection(int dir_id)
	{
		Vector3 ret = Vector3.zero;
		if(dir_id == 0)
			ret = new Vector3(0,0,1);
		else if(dir_id == 1)
			ret = new Vector3(-1,0,0);
		else if(dir_id == 2)
			ret = new Vector3(0,0,-1);
		else ret = new Vector3(1,0,0);

		return ret;
	}
}
