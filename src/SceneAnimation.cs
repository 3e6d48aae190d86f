/*
 * Moves the scene between menu and game poses over one second. Each move lerps the camera, rotates
 * movingPart and swings the menu. Entering the game enables the stick only when the animation
 * ends, and returning to the menu disables it first, so steering is off during either transition.
 */
using UnityEngine;
using System.Collections;

public class SceneAnimation : MonoBehaviour {

	public GameObject movingPart;
	public GameObject menu;

	public Vector3 cameraMenuPos;
	public Vector3 cameraGamePos;

	public Stick stick;

	// Use this for initialization
	void Start () 
	{
		// Starts in the menu pose, a quarter turn back from the game pose.
		movingPart.transform.localEulerAngles = new Vector3(0,0, -90);
	}

	// Update is called once per frame
	void Update () {
	
	}

	public void StartAnimation()
	{
		StartCoroutine(startAnim());
	}

	public void ToMenuAnimation()
	{
		StartCoroutine(toMenuAnim());
	}

	IEnumerator startAnim()
	{
		Vector3 euler = movingPart.transform.localEulerAngles;

		float startTime = Time.time;
		float current = 0;
		float duration = 1;

		while(current < duration)
		{
			float c = (current/duration);

			Camera.main.gameObject.transform.localPosition = Vector3.Lerp(cameraMenuPos, cameraGamePos, c);
			// Easing by c to the power 3.5 keeps most of the turn for the end: at c = 0.5 it has
			// covered about 8 of the 90 degrees.
			movingPart.transform.localEulerAngles = euler + Vector3.forward*Mathf.Pow(c, 3.5f)*90;
			// The menu yaw goes from 45 to 0 as the game view comes in.
			menu.transform.localEulerAngles = new Vector3(90, (1-c)*45, 0);

			yield return new WaitForEndOfFrame();
			current = Time.time - startTime;
		}

		// The final frame ends with c below 1, so every pose is snapped to its end value.
		Camera.main.gameObject.transform.localPosition = cameraGamePos;

		movingPart.transform.localEulerAngles = Vector3.zero;
		menu.transform.localEulerAngles = new Vector3(90, 0, 0);
		stick.gameObject.SetActive(true);
	}

	IEnumerator toMenuAnim()
	{
		// Disabled before moving so no input reaches the snake during the transition.
		stick.gameObject.SetActive(false);
		Vector3 euler = movingPart.transform.localEulerAngles;
		
		float startTime = Time.time;
		float current = 0;
		float duration = 1;

		while(current < duration)
		{
			float c = (current/duration);
			
			Camera.main.gameObject.transform.localPosition = Vector3.Lerp(cameraGamePos, cameraMenuPos, c);
			movingPart.transform.localEulerAngles = euler - Vector3.forward*Mathf.Pow(c, 3.5f)*90;
			menu.transform.localEulerAngles = new Vector3(90, c*45, 0);
			yield return new WaitForEndOfFrame();
			current = Time.time - startTime;
		}
		
		Camera.main.gameObject.transform.localPosition = cameraMenuPos;
		
		movingPart.transform.localEulerAngles =  new Vector3(0,0, -90);
		menu.transform.localEulerAngles = new Vector3(90, 45, 0);
	}
}
