/*
 * xUnit makes a new instance for each test, so every test gets a freshly built scene and its own
 * stored best score. The helpers drive that scene: Play starts a game and parks the point in the
 * corner so nothing is eaten by chance, Move runs frames until the head steps and returns that
 * step, and Eat puts the point in the head's path. The sound tests read AudioContainer's private
 * fields by name through Field, so they depend on those names. Started reads and empties the
 * stub's shared record of started clips, so each call sees only clips started since the last one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the game in the scene that the example builds, driven as the host drives it: frames, touches
/// on the stick and the Play tap.
/// </summary>
public class GameTests
{
	static readonly Vector3 corner = new Vector3(4, 0, 4);
	Host h;

	public GameTests()
	{
		// A new temp file per instance means no stored best score carries over between tests or
		// reaches the user's own prefs file.
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs"));
		h = Host.Build();
		h.Frame();
	}

	static T Field<T>(object o, string name)
	{
		// Only non-public instance fields are found, so a public or renamed field makes GetField
		// return null and the call throw.
		return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
	}

	Vector3 Head
	{
		get { return h.snake.Body[0].transform.localPosition; }
	}

	void Place(Vector3 cell)
	{
		// The game must already be running, because only then does PointsMap hold a point to move.
		h.snake.PointsMap[0].transform.localPosition = cell;
	}

	// The Play tap, the point out of the way, and the second of the camera's flight (one move).
	void Play()
	{
		h.game.InitializeGame();
		Place(corner);
		h.Wait(1);
	}

	// Frames until the head moves; returns the step it took.
	Vector3 Move()
	{
		Vector3 head = Head;
		for(int i = 0; i < 60 && Head == head; i++)
			h.Frame();
		// This is the head minus the next segment, e.g. body (0,0,0),(1,0,0) stepping to
		// (-1,0,0),(0,0,0) gives (-1,0,0); if the head does not move within 60 frames, the current
		// gap is returned.
		return Head - h.snake.Body[1].transform.localPosition;
	}

	void Eat()
	{
		// Direction puts the point one cell ahead so the next move eats it; parking it again keeps
		// later moves from eating.
		Place(Head + h.snake.Direction);
		Move();
		Place(corner);
	}

	// Plays, eats, and runs into the left wall with the point near the path, so that the drone sounds.
	void HitTheWall(int points)
	{
		Play();
		for(int i = 0; i < points; i++)
			Eat();
		Place(new Vector3(-4, 0, 1));
		// The loop stops once the head reaches x = -5, one cell past the grid's edge at -4, or
		// after 9 moves.
		for(int i = 0; i < 9 && Head.x > -5; i++)
			Move();
	}

	void Lose(int points)
	{
		HitTheWall(points);
		// This waits past the 3.55 s that the wall test shows the camera needs to get back to the
		// menu.
		h.Wait(3.6f);
	}

	List<int> Started()
	{
		// A clip not in the array gives index -1.
		List<int> ids = AudioSource.started.Select(c => Array.IndexOf(h.audio.clips, c)).ToList();
		AudioSource.started.Clear();
		return ids;
	}

	AudioSource Source(int id)
	{
		// Single throws unless exactly one active source holds that clip.
		return UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.clip == h.audio.clips[id]);
	}

	void Touches(params Touch[] fingers)
	{
		Input.touches = fingers;
		h.Frame();
	}

	static string Rows(IEnumerable<bool[]> rows)
	{
		return string.Join(" ", rows.Select(r => string.Concat(r.Select(on => on ? 'x' : '.'))));
	}

	[Fact]
	public void PlayStartsAGame()
	{
		h.game.InitializeGame();
		Assert.Equal(new[] { Vector3.zero, new Vector3(1, 0, 0), new Vector3(2, 0, 0) }, h.snake.Body.Select(s => s.transform.localPosition));
		h.Wait(1);
		Assert.Equal(h.sceneAnimation.cameraGamePos, h.camera.transform.localPosition);
		Assert.Equal(Vector3.zero, h.sceneAnimation.movingPart.transform.localEulerAngles);
		Assert.True(h.stick.gameObject.activeSelf);
		Vector3 point = Assert.Single(h.snake.PointsMap).transform.localPosition;
		Assert.True(Math.Abs(point.x) <= 4 && Math.Abs(point.z) <= 4 && point.y == 0);
		Assert.DoesNotContain(h.snake.Body, s => s.transform.localPosition == point);
	}

	[Fact]
	public void DragUpTurnsTheSnake()
	{
		Play();
		h.Drag("up");
		Assert.Equal(Vector3.forward, Move());
	}

	[Fact]
	public void TheStickFollowsTheFingerThatHoldsItAlongTheNearestAxis()
	{
		Play();
		// away lies 250 below the centre, outside the 150-unit collider; nearUp leans to the y
		// axis and nearRight to the x axis.
		Vector3 away = new Vector3(0, -250, 0), nearUp = new Vector3(20, 60, 0), nearRight = new Vector3(60, -20, 0);
		Touches(h.Finger(0, TouchPhase.Began, away));
		Touches(h.Finger(0, TouchPhase.Moved, away), h.Finger(1, TouchPhase.Began, nearUp));
		// The touches are set without a frame, so Move's frames see both fingers still held.
		Input.touches = new[] { h.Finger(0, TouchPhase.Moved, away), h.Finger(1, TouchPhase.Moved, nearUp) };
		Assert.Equal(Vector3.forward, Move());
		Touches(h.Finger(0, TouchPhase.Ended, away), h.Finger(1, TouchPhase.Moved, nearRight));
		Input.touches = new[] { h.Finger(1, TouchPhase.Moved, nearRight) };
		Assert.Equal(new Vector3(1, 0, 0), Move());
	}

	[Fact]
	public void EatingAPointGrowsTheSnakeAndGoesOn()
	{
		Play();
		Place(Head + h.snake.Direction);
		Move();
		Assert.Equal(4, h.snake.Body.Count);
		Vector3 point = Assert.Single(h.snake.PointsMap).transform.localPosition;
		Assert.DoesNotContain(h.snake.Body, s => s.transform.localPosition == point);
		Place(corner);
		Assert.Equal(new Vector3(-1, 0, 0), Move());
	}

	[Fact]
	public void LeavingTheGridFlingsTheHeadAndKeepsTheBestScore()
	{
		HitTheWall(1);
		Rigidbody flung = h.snake.Body[0].GetComponent<SegmentController>().cube.GetComponent<Rigidbody>();
		Assert.Equal(new Vector3(-100, 0, 0), flung.force);
		h.Wait(2.45f);
		Assert.Equal(h.sceneAnimation.cameraGamePos, h.camera.transform.localPosition);
		h.Wait(1.1f);
		Assert.Equal(h.sceneAnimation.cameraMenuPos, h.camera.transform.localPosition);
		Assert.Equal(1, PlayerPrefs.GetInt("bestScore"));
	}

	[Fact]
	public void StoredBestScoreIsOnTheMenuAtLaunch()
	{
		PlayerPrefs.SetInt("bestScore", 7);
		h = Host.Build();
		h.Frame();
		Assert.Equal("7", h.bestScore.text);
	}

	[Fact]
	public void MusicFollowsTheSnake()
	{
		Play();
		h.Wait(0.25f);
		Started();
		// The timer and the sequence row are read before the move, because the expected clips on
		// the next move are derived from them.
		int timer = Field<int>(h.audio, "timer_");
		bool[] row = Field<List<bool[]>>(h.audio, "sequence")[timer];
		Move();
		List<int> beat = new List<int>();
		if(Field<bool>(h.audio, "chinaEveryTime") || timer % 2 == 0)
			beat.Add(Field<int>(h.audio, "chinaTypeId"));
		if((timer + Field<int>(h.audio, "snareBias")) % 4 == 0)
			beat.Add(4);
		if(row[0])
			beat.Add(1);
		Assert.Equal(beat, Started());

		Eat();
		List<int> eaten = Started();
		Assert.True(eaten.Contains(19) != eaten.Contains(20));
		Assert.Contains(Field<int>(h.audio, "droneID"), eaten);

		// An up turn sends action 3: one clip, or a chord stepped on the first row's off sixteenths.
		int[][] chords = { new[] { 8 }, new[] { 3 }, new[] { 9, 10, 11 }, new[] { 2 }, new[] { 7, 8, 16, 17 } };
		int[] chord = chords[Field<int>(h.audio, "chordStyle")];
		bool[] first = Field<List<bool[]>>(h.audio, "sequence")[0];
		// For example, chord {9,10,11} with the first row false at 1 and 3 gives chord[1] and
		// chord[0], that is [10, 9].
		List<int> expected = chord.Length == 1 ? chord.ToList() : Enumerable.Range(0, 4).Where(i => !first[i]).Select(i => chord[i % chord.Length]).ToList();
		h.Drag("up");
		Move();
		h.Wait(0.6f);
		// Only chord clip ids are kept, so drums started in the same 0.6 s do not count.
		Assert.Equal(expected, Started().Where(id => new[] { 2, 3, 7, 8, 9, 10, 11, 16, 17, 18 }.Contains(id)));

		Place(Head + new Vector3(2, 0, 1));
		Move();
		float range = (Head - h.snake.PointsMap[0].transform.localPosition).magnitude;
		// Heading forward after the up turn, the offset (2,0,1) becomes (2,0,0), range 2, so the
		// expected volume is about 0.556.
		Assert.Equal(1 - range / 4.5f, Source(Field<int>(h.audio, "droneID")).volume, 4);
	}

	[Fact]
	public void TurnFlashesTheBackground()
	{
		Color own = h.camera.backgroundColor;
		Play();
		h.Drag("up");
		Move();
		Assert.Equal(new Color(77 / 255f, 82 / 255f, 90 / 255f), h.camera.backgroundColor);
		h.Wait(0.52f);
		Assert.Equal(own, h.camera.backgroundColor);
	}

	[Fact]
	public void PointSpins()
	{
		Play();
		Transform point = h.snake.PointsMap[0].transform;
		float before = point.localEulerAngles.y;
		h.Wait(0.5f);
		// The prefab spins at 90 degrees a second, so 0.5 s should add 45.
		Assert.Equal(before + point.gameObject.GetComponent<Rotation>().rotation.y * 0.5f, point.localEulerAngles.y, 2);
	}

	[Fact]
	public void MenuTextAfterDefeat()
	{
		Lose(0);
		Assert.Null(h.bestScore.text);
		Assert.Equal(0, PlayerPrefs.GetInt("bestScore"));
		Lose(1);
		Assert.Equal("1", h.bestScore.text);
		Lose(0);
		// After a game below the best, the text is score/best.
		Assert.Equal("0/1", h.bestScore.text);
		Assert.Equal(1, PlayerPrefs.GetInt("bestScore"));
	}

	[Fact]
	public void SteeringTakesOneTurnOnANewAxisBetweenMoves()
	{
		Play();
		h.Drag("right");
		h.Drag("left");
		// Right is on the axis of travel and left repeats it, so both are ignored and the snake
		// keeps going left.
		Assert.Equal(new Vector3(-1, 0, 0), Move());
		h.Drag("down");
		Assert.Equal(new Vector3(0, 0, -1), Move());
		h.Drag("right");
		h.Drag("up");
		// Right is taken as the one turn before this move, so up is dropped and works only after a
		// move.
		Assert.Equal(new Vector3(1, 0, 0), Move());
		Assert.Equal(new Vector3(1, 0, 0), Move());
		h.Drag("up");
		Assert.Equal(Vector3.forward, Move());
		h.Drag("left");
		Assert.Equal(new Vector3(-1, 0, 0), Move());
	}

	[Fact]
	public void RunningIntoItselfLoses()
	{
		Play();
		Eat();
		Eat();
		h.Drag("up");
		Move();
		h.Drag("right");
		Move();
		h.Drag("down");
		Move();
		// After two eats the head is at (-3,0,0); up, right and down take it back onto (-2,0,0), a
		// body cell.
		Assert.Equal(new Vector3(-2, 0, 0), Head);
		Assert.NotNull(h.snake.Body[0].GetComponent<SegmentController>().cube.GetComponent<Rigidbody>());
	}

	[Fact]
	public void NewPointNeverLandsUnderTheSnake()
	{
		for(int i = 0; i < 500; i++)
		{
			h.game.InitializeGame();
			Vector3 point = h.snake.PointsMap[0].transform.localPosition;
			Assert.DoesNotContain(h.snake.Body, s => s.transform.localPosition == point);
		}
	}

	[Fact]
	public void DefeatSilencesTheDronesAndTheKicksPlayTheNewPattern()
	{
		Lose(0);
		int[] drones = { 12, 13, 14 };
		Assert.All(drones, d => Assert.Equal(0, Source(d).volume));
		Assert.Single(drones, d => Source(d).isPlaying);
		List<bool[]> sequence = Field<List<bool[]>>(h.audio, "sequence");
		// The new pattern is taken to be the last lengthOfSquare rows of the sequence.
		List<bool[]> roll = sequence.Skip(sequence.Count - Field<int>(h.audio, "lengthOfSquare")).ToList();

		h.game.InitializeGame();
		Place(corner);
		List<bool[]> played = new List<bool[]>();
		float beat = 0;
		for(int i = 0; i < 300 && played.Count < 5; i++)
		{
			Vector3 head = Head;
			AudioSource.started.Clear();
			h.Frame();
			if(Head != head)
			{
				beat = Time.time;
				played.Add(new bool[4]);
			}
			if(AudioSource.started.Contains(h.audio.clips[1]))
				played[played.Count - 1][Mathf.RoundToInt((Time.time - beat) * 6)] = true;
		}
		Assert.Equal(Rows(roll.Take(4)), Rows(played.Take(4)));
	}
}
