/*
 * Flashes the camera background to one of two fixed colours, then fades it back over half a second
 * to the colour captured at Start.
 */
using UnityEngine;
using System.Collections;

public class BackColorController : MonoBehaviour {

	public Camera camera;
	Color defaultColor;
	// Use this for initialization
	void Start () {
		defaultColor = camera.backgroundColor;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void SetFadingColor_1()
	{
		SetFadingColor(new Color(71/255f, 41/255f, 65/255f));
	}

	public void SetFadingColor_2()
	{
		SetFadingColor(new Color(77/255f, 82/255f, 90/255f));
	}

	void SetFadingColor(Color color)
	{
		// A new flash cancels a fade in progress so two fades never write the colour at once.
		StopAllCoroutines();
		camera.backgroundColor = color;
		StartCoroutine(fadeColorToDefault());
	}

	IEnumerator fadeColorToDefault()
	{
		Color currentColor = camera.backgroundColor;
		float duration = 0.5f;
		float startTime = Time.time;
		float current = 0;
		while(current < duration)
		{
			float c = (current/duration);
			camera.backgroundColor = Color.Lerp(currentColor, defaultColor, c);
			yield return new WaitForEndOfFrame();
			current = Time.time - startTime;
		}
		// The last loop pass ends with a factor below 1, so the default is set exactly here.
		camera.backgroundColor = defaultColor;
	}
}
