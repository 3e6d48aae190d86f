/*
 * Runs a grid snake on the 9 by 9 cells from -4 to 4 in the x-z plane, with Body[0] as the head.
 * Step repeats a fixed order: check self-collision, eat points, report the distance to the point,
 * check bounds, wait 1/Speed, shift the body and move the head. It then raises onAction: 0 or 5
 * for a move, 1 for a pick-up, 2 or 3 for a turn, and 4 when defeat starts. SetDirection accepts
 * at most one perpendicular turn per step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SnakeController : MonoBehaviour {

	public float Speed = 1.5f;
	int Length = 3;

	public GameObject Segment;
	public GameObject Point;

	public List<GameObject> Body;

	public List<GameObject> UselessParts;

	public List<GameObject> PointsMap;

	public Vector3 Direction;


	public delegate void void_();
	public event void_ onDefeat;
	public event void_ onPointPickedUp;

	public delegate void act(int id);
	public event act onAction;

	public delegate void rangeToPoint(float r);
	public event rangeToPoint onRangeToPointChanged;

	// Use this for initialization
	void Start () {
		PointsMap = new List<GameObject> ();
		Body = new List<GameObject> ();
		UselessParts = new List<GameObject> ();
	}

	// Update is called once per frame
	void Update () {
	}

	public void Clear()
	{
		StopAllCoroutines ();
		// Every segment except the head is destroyed; after a defeat the head has been moved under
		// the SceneAnimation object and listed in UselessParts.
		Body.ForEach (seg => {if(seg != Body[0])Destroy(seg);});
		PointsMap.ForEach (p => {Destroy(p);});
		PointsMap.Clear ();

		Body.Clear ();

		Direction = new Vector3(-1,0,0);
	}

	public void InitializeSnake ()
	{
		PointsMap = new List<GameObject> ();
		Body = new List<GameObject> ();

		for(int id = 0; id <Length ; id++)
		{
			GameObject t = Instantiate(Segment);
			t.transform.SetParent(this.transform, false);
			// The head is at x 0 with the body trailing along +x, so the starting direction of -x
			// leads away from it.
			t.transform.localPosition = new Vector3(id,0,0);
			Body.Add(t);
		}

		Direction = new Vector3(-1,0,0);

		StartCoroutine (Step ());
		SpawnPoint ();
	}

	public void SpawnPoint()
	{
		List<Vector3> freePositions = new List<Vector3> ();
		for (int x = -4; x < 5; x++)
		{
			for (int y = -4; y < 5; y++)
			{
				Vector3 temp = new Vector3 (x, 0, y);
				if(!isBodyOnThisPosition(temp, true))
					freePositions.Add(temp);
			}
		}

		GameObject p = Instantiate(Point);
		p.transform.SetParent(this.transform, false);
		p.transform.localPosition = freePositions[Random.Range(0, freePositions.Count)];

		PointsMap.Add (p);
	}

	IEnumerator Step()
	{

		Vector3 headPos;

		Vector3 pointPos = new Vector3 ();

		while (true) {
			headPos = Body [0].transform.localPosition;

			//check
			if(isBodyOnThisPosition(headPos, false))
			{
				//defeat
				StopAllCoroutines();
				startDefeatAnimation();
			}

			// A new segment starts on the tail cell and separates on the next move.
			// Iterates a copy, since the eaten point leaves PointsMap and the next one joins it.
			new List<GameObject>(PointsMap).ForEach(point => {
				if(point.transform.localPosition == headPos)
				{
					//collected
					Destroy(point);
					onPointPickedUp();
					PointsMap.Remove(point);
					SpawnPoint();
					onAction(1);
					//add body part
					GameObject s = Instantiate(Segment);
					s.transform.SetParent(this.transform, false);
					// The new segment starts on the tail cell and separates on the next move.
					s.transform.localPosition = Body[Body.Count-1].transform.localPosition;
					Body.Add(s);
				}
			});

			// Ends with the last point's position; after a pick-up that is the newly spawned
			// point.
			PointsMap.ForEach(point => {pointPos = point.transform.localPosition;});


			// Feeds the drone volume in AudioContainer.
			onRangeToPointChanged((headPos-pointPos).magnitude);

			//Если кто-то выходит за границы
			if (headPos.x < -4 || headPos.x > 4 || headPos.z < -4 || headPos.z > 4)
			{
				startDefeatAnimation();
			}
			
			// With Speed 1.5 a step takes about 0.67 seconds.
			yield return new WaitForSeconds(1/Speed);
			//main step
			
			for(int id = Body.Count-1; id > 0; id--)
			{
				Body[id].transform.localPosition = Body[id-1].transform.localPosition;
			}
			
			Body[0].transform.localPosition += Direction;

			Vector3 pos = Body [0].transform.localPosition;
			// The +100 keeps the sum positive, so % 2 gives 0 or 1; for example, x -3 gives 97,
			// which is odd, and raises 5. Moves along z keep the same parity.
			if((pos.x + pos.y + 100)%2 == 0)
				onAction(0);
			else
				onAction(5);


			// Re-enables SetDirection so only one turn is taken per step, and its turn event
			// follows this step's move event.
			stepOnDirectionPassed = true;
			if(justRotated != 0)
			{
				onAction(justRotated);
				justRotated = 0;
			}
		}
	}

	/// <summary>
	/// Each cycle lerps every segment toward its predecessor's start position and the head one cell
	/// along Direction over 0.5 seconds.
	/// </summary>
	IEnumerator Step_continious()
	{
		float duration = 0.5f;
		while(true)
		{
			float startTime = Time.time;
			float current = 0;
			List<Vector3> original = new List<Vector3>();
			Body.ForEach(seg => {original.Add(seg.transform.localPosition);});
			
			while(current < duration)
			{
				float c = (current/duration);
				
				for(int id = Body.Count-1; id > 0; id--)
				{
					Body[id].transform.localPosition = Vector3.Lerp(original[id], original[id-1], c);
				}
				Body[0].transform.localPosition = Vector3.Lerp(original[0], original[0]+Direction, c);
				yield return new WaitForEndOfFrame();
				current = Time.time - startTime;
			}
		}
	}

	void startDefeatAnimation()
	{
		onAction (4);
		StopAllCoroutines ();
		StartCoroutine (DefeatAnimation ());
	}

	IEnumerator DefeatAnimation()
	{
		//init

		Vector3 headPos = Body [0].transform.localPosition;

		// Throws the head along its last heading, head minus neck, scaled by 100; the body always
		// has at least three segments.
		Body [0].GetComponent<SegmentController> ().AttachColliderWithForce ((headPos - Body [1].transform.localPosition) * 100);
		UselessParts.Add (Body [0]);
		Transform prnt = Body [0].transform.parent;
		// Climbs the parents until it finds the object carrying SceneAnimation.
		while (prnt.gameObject.GetComponent<SceneAnimation> () == null)
		{
			prnt = prnt.parent;
		}
		Body [0].transform.SetParent (prnt, false);
		yield return new WaitForSeconds (2.5f);

		// The 2.5 second wait lets the head fly before listeners reset the game and the music.
		onDefeat ();
	}

	public void SetDirection(Vector3 dir)
	{
		if(stepOnDirectionPassed == true)
		{
			// Angle to forward modulo 180 is 0 for ±z and 90 for ±x, so input on the current axis
			// is ignored. For example, while moving -x, +x is rejected and +z is accepted, which
			// rules out reversing.
			if(Vector3.Angle(dir, Vector3.forward)%180 != Vector3.Angle(Direction, Vector3.forward)%180)
			{
				Direction = dir;
				stepOnDirectionPassed = false;
				float axisAngle = Vector3.Angle(dir, Vector3.forward)%180;
				// Rounding absorbs float error in the angle; 2 marks a turn onto the x axis and 3
				// a turn onto the z axis.
				if(Mathf.RoundToInt(axisAngle) == 90)
					justRotated = 2;
				else justRotated = 3;
			}
		}
	}

	/// <summary>
	/// Stays false until the first step completes, so no turn is taken before the snake has moved.
	/// </summary>
	bool stepOnDirectionPassed = false;

	int justRotated = 0;

	bool isBodyOnThisPosition(Vector3 pos, bool includeHead)
	{
		for (int id = includeHead ? 0 : 1; id < Body.Count; id++) {
			if(Body[id].transform.localPosition == pos)
				return true;
		}

		return false;
	}
}
