/*
 * Drives procedural music from snake events: Start creates one AudioSource per clip under this
 * object and subscribes to the snake, and Generate rolls a random pattern. Generate picks a row
 * count of 8 or 16, four booleans per row, a hat or china choice, a snare offset, a drone source
 * and a chord style. Each move event plays hat, snare and the kicks of the current row. Turn
 * events play chords and flash the background. A pick-up event plays one of two clips and restarts
 * the drone, and a defeat silences the drones and rolls a new pattern.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioContainer : MonoBehaviour {

	public SnakeController snakeController;
	public BackColorController colorController;

	/// <summary>
	/// Indices up to 20 are used below, so at least 21 clips are needed; each clip's AudioSource
	/// sits at the same index in sources.
	/// </summary>
	public AudioClip[] clips;

	public GameObject sourcePrefab;

	List<AudioSource> sources;

	int lengthOfSquare;
	/// <summary>
	/// Counts pattern steps; it advances once per move event and wraps to 0 on reaching
	/// lengthOfSquare.
	/// </summary>
	int timer_ = 0;

	float bpm_delay;

	List<bool[]> sequence;



	int chinaTypeId = 0;
	bool chinaEveryTime = false;
	int snareBias = 0;

	int droneID = 0;
	int chordStyle = 0;
	// Use this for initialization
	
	void Start () 
	{
		sequence = new List<bool[]>();

		sources = new List<AudioSource>();

		for(int i = 0; i < clips.Length; i ++)
		{
			GameObject new_src = Instantiate(sourcePrefab);
			new_src.transform.SetParent(this.transform, false);
			AudioSource source = new_src.GetComponent<AudioSource>();
			source.clip = clips[i];

			sources.Add(source);
		}

		snakeController.onAction += onAction_;
		snakeController.onRangeToPointChanged += onRangeToPointChanged;
		snakeController.onDefeat += ()=>
		{
			// Sources 12 to 14 are the drone candidates that Generate picks from, so all three are
			// silenced before a new one is rolled.
			sources[12].volume = 0;
			sources[12].Stop();
			sources[13].volume = 0;
			sources[13].Stop();
			sources[14].volume = 0;
			sources[14].Stop();
			Generate();
		};

		Generate();
	}

	public void Generate()
	{
		// One pattern row spans one snake step of 1/Speed seconds; Speed is read only here, so a
		// later change takes effect at the next Generate.
		bpm_delay = 1f/snakeController.Speed;
		if(UnityEngine.Random.Range(0, 2) == 0)
			lengthOfSquare = 8;
		else
			lengthOfSquare = 16;
		
		// Each roll replaces the pattern, and the step counter starts again at its first row.
		sequence.Clear();
		timer_ = 0;
		for(int i = 0; i < lengthOfSquare; i ++)
		{
			bool[] row = {false, false, false, false};
			for(int j = 0; j < 4; j ++)
			{
				// The inner roll gives 2 or 3, so a cell is true with chance 1/2 or 1/3; true
				// cells fire kicks and false cells carry chord notes.
				row[j] = UnityEngine.Random.Range(0, UnityEngine.Random.Range(2, 4)) == 0 ? true : false;
			}
			sequence.Add(row);
		}

		if(UnityEngine.Random.value < 0.4f)
		{
			chinaTypeId = 0;
			chinaEveryTime = UnityEngine.Random.Range(0, 3) == 0 ? false:true;
		}
		else
		{
			if(UnityEngine.Random.value > 0.5f)
				chinaTypeId = 5;
			else
				chinaTypeId = 6;
			chinaEveryTime = false;
		}

		snareBias = UnityEngine.Random.Range(0, 4);

		// Picks 12, 13 or 14; the drone starts muted and onRangeToPointChanged raises its volume.
		droneID = UnityEngine.Random.Range(12, 15);
		sources[droneID].volume = 0;
		sources[droneID].Play();

		chordStyle = UnityEngine.Random.Range(0, 5);
	}



	void onAction_(int id)
	{
		//hat/china
		if(id == 0 || id == 5)
		{
			if(chinaEveryTime)
			{
				playClip(chinaTypeId);
			}
			else
			{
				if(timer_%2 == 0)
					playClip(chinaTypeId);
			}

			// Snare on every fourth step; with snareBias 1 it hits at timer_ 3, 7 and 11.
			if((timer_+ snareBias)%4 == 0)
				playClip(4);


			// The coroutine reads its row before the increment below, so the kicks follow the
			// current step.
			StartCoroutine(playKicksSeq());

			timer_++;
		}

		if(id == 1)
		{
			if(UnityEngine.Random.value > 0.5f)
				playClipScheduledEnd(19);
			else
				playClipScheduledEnd(20);
			
			sources[droneID].Stop();
			sources[droneID].Play();
		}

		if(id == 2)
		{
			colorController.SetFadingColor_1();
			if(chordStyle == 0)
				playClipScheduledEnd(7);
			else if(chordStyle == 1)
				playClipScheduledEnd(2);
			else if(chordStyle == 2)
				playClipScheduledEnd(8);
			else if(chordStyle == 3)
			{
				int[] chord = {8, 17};
				StartCoroutine(playChordSeq(chord));
			}
			else if(chordStyle == 4)
				playClipScheduledEnd(18);
			
		}
		else if(id == 3)
		{
			colorController.SetFadingColor_2();
			if(chordStyle == 0)
				playClipScheduledEnd(8);
			else if(chordStyle == 1)
				playClipScheduledEnd(3);
			else if(chordStyle == 2)
			{
				int[] chord = {9, 10, 11};
				StartCoroutine(playChordSeq(chord));
			}
			else if(chordStyle == 3)
				playClipScheduledEnd(2);
			else if(chordStyle == 4)
			{
				int[] chord = {7, 8, 16, 17};
				StartCoroutine(playChordSeq(chord));
			}

		}

		if(timer_ >= lengthOfSquare)
			timer_ = 0;
	}
	
	IEnumerator playChordSeq(int[] ids)
	{
		// Always uses the first row, sounding on its false cells and cycling through ids; with {9,
		// 10, 11} the fourth sub-step wraps back to 9.
		bool[] row = sequence[0];
		for (int i = 0; i < row.Length; ++i)
		{
			int v = i%ids.Length;
			if (!row[i])
			{
				sources[ids[v]].Stop();
				sources[ids[v]].Play();
			}
			// Four quarter waits fill one step.
			yield return new WaitForSeconds(bpm_delay/4);
			if (!row[i])
				sources[ids[v]].Stop();
			
		}
	}

	IEnumerator playKicksSeq()
	{
		bool[] row = sequence[timer_];
		for (int i = 0; i < row.Length; ++i)
		{
			if (row[i])
				playClip(1);
			yield return new WaitForSeconds(bpm_delay/4);
		}
	}

	void playClipScheduledEnd(int id)
	{
		sources[id].Stop();
		sources[id].Play();
		// Holds for a full step when timer_ is even and for half a step when it is odd.
		StartCoroutine(stopAfterSeconds(id, bpm_delay/(timer_%2+1)));
	}

	IEnumerator stopAfterSeconds(int id, float sec)
	{
		yield return new WaitForSeconds(sec);
		sources[id].Stop();
	}

	void playClip(int id)
	{
		sources[id].PlayOneShot(clips[id]);
	}

	void onRangeToPointChanged(float range)
	{
		// Volume falls linearly with distance: 0 gives 1, 2.25 gives 0.5, and 4.5 or more gives 0.
		if(droneID != 0)
			sources[droneID].volume = Mathf.Clamp01(1-range/(4.5f));
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
