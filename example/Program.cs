// The start: does the host's part for the game's scripts. It builds the scene in code, runs frames of
// 1/60 s, turns typed commands into the Play button's tap and touches on the stick, and shows the game
// as text.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's objects with the fields the scripts read, and the host's frames, touches and tap.
/// </summary>
public class Host
{
	// Touch offsets from the stick's centre, a little off each axis into that side's quarter.
	public static Dictionary<string, Vector3> sides = new Dictionary<string, Vector3> {
		{"up", new Vector3(-20, 60, 0)}, {"left", new Vector3(-60, -20, 0)},
		{"down", new Vector3(20, -60, 0)}, {"right", new Vector3(60, 20, 0)}};

	public Camera camera;
	public GameController game;
	public SnakeController snake;
	public SceneAnimation sceneAnimation;
	public AudioContainer audio;
	public Stick stick;
	public Text bestScore;
	public bool show;

	public static Host Build()
	{
		Engine.NewScene();
		Screen.width = 1080;
		Host h = new Host();

		GameObject cam = new GameObject();
		h.camera = cam.AddComponent<Camera>();
		h.camera.backgroundColor = new Color(0.1f, 0.15f, 0.2f);
		cam.AddComponent<BackColorController>().camera = h.camera;

		// Prefabs wait under an inactive holder, out of the live scene.
		GameObject prefabs = new GameObject();
		prefabs.SetActive(false);
		GameObject segment = Child(prefabs);
		SegmentController segmentController = segment.AddComponent<SegmentController>();
		segmentController.segment = Child(segment);
		segmentController.cube = Child(segment);
		GameObject point = Child(prefabs);
		point.AddComponent<Rotation>().rotation = new Vector3(0, 90, 0);
		GameObject source = Child(prefabs);
		source.AddComponent<AudioSource>();

		GameObject root = new GameObject();
		h.sceneAnimation = root.AddComponent<SceneAnimation>();
		h.sceneAnimation.movingPart = Child(root);
		h.snake = Child(h.sceneAnimation.movingPart).AddComponent<SnakeController>();
		h.snake.Segment = segment;
		h.snake.Point = point;
		h.sceneAnimation.menu = Child(root);
		h.sceneAnimation.cameraMenuPos = cam.transform.localPosition = new Vector3(0, 5, -10);
		h.sceneAnimation.cameraGamePos = new Vector3(0, 12, 0);
		MainMenuUI menu = h.sceneAnimation.menu.AddComponent<MainMenuUI>();
		menu.BestScore = h.bestScore = Child(h.sceneAnimation.menu).AddComponent<Text>();

		// The stick waits hidden until the camera has arrived.
		GameObject stick = new GameObject();
		stick.SetActive(false);
		stick.transform.localPosition = new Vector3(540, 300, 0);
		stick.AddComponent<CircleCollider2D>().radius = 150;
		h.sceneAnimation.stick = h.stick = stick.AddComponent<Stick>();
		h.stick.front = Child(stick).AddComponent<Image>();

		h.audio = new GameObject().AddComponent<AudioContainer>();
		h.audio.snakeController = h.snake;
		h.audio.colorController = cam.GetComponent<BackColorController>();
		h.audio.clips = Enumerable.Range(0, 21).Select(i => new AudioClip()).ToArray();
		h.audio.sourcePrefab = source;

		h.game = new GameObject().AddComponent<GameController>();
		h.game.snake = h.snake;
		h.game.stick = h.stick;
		h.game.sceneAnimation = h.sceneAnimation;
		h.game.mainMenuUI = menu;
		return h;
	}

	static GameObject Child(GameObject parent)
	{
		GameObject g = new GameObject();
		g.transform.SetParent(parent.transform, false);
		return g;
	}

	Vector3 Head()
	{
		return snake.Body != null && snake.Body.Count > 0 ? snake.Body[0].transform.localPosition : Vector3.zero;
	}

	public void Frame()
	{
		Vector3 head = Head();
		Engine.Frame(1 / 60f);
		if(show && head != Head())
			Show();
	}

	public void Wait(float seconds)
	{
		for(int i = Mathf.RoundToInt(seconds * 60); i > 0; i--)
			Frame();
	}

	// A finger on the screen at an offset from the stick's centre.
	public Touch Finger(int id, TouchPhase phase, Vector3 offset)
	{
		Vector3 p = stick.transform.position + offset;
		return new Touch { fingerId = id, phase = phase, position = new Vector2(p.x, p.y) };
	}

	// A finger down on the stick for one frame, lifted on the next.
	public void Drag(string side)
	{
		Touch touch = Finger(0, TouchPhase.Began, sides[side]);
		Input.touches = new Touch[] { touch };
		Frame();
		touch.phase = TouchPhase.Ended;
		Input.touches = new Touch[] { touch };
		Frame();
		Input.touches = new Touch[0];
	}

	public void Show()
	{
		Color back = camera.backgroundColor;
		float spin = snake.PointsMap.Count > 0 ? snake.PointsMap[0].transform.localEulerAngles.y % 360 : 0;
		string started = string.Join(" ", AudioSource.started.Select(c => Array.IndexOf(audio.clips, c)));
		AudioSource.started.Clear();
		string playing = string.Join(" ", UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying)
			.Select(s => Array.IndexOf(audio.clips, s.clip) + "@" + s.volume.ToString("0.00")));
		Console.WriteLine("t={0:0.00} camera={1} back=({2:0.00}, {3:0.00}, {4:0.00}) menu=\"{5}\" spin={6:0} started=[{7}] playing=[{8}]",
			Time.time, Camera.main.transform.localPosition, back.r, back.g, back.b, bestScore.text, spin, started, playing);
		char[,] board = new char[9, 9];
		for(int z = 0; z < 9; z++)
			for(int x = 0; x < 9; x++)
				board[z, x] = '.';
		List<GameObject> marked = snake.PointsMap.Concat(Enumerable.Reverse(snake.Body)).ToList();
		foreach(GameObject g in marked)
		{
			Vector3 p = g.transform.localPosition;
			if(Math.Abs(p.x) <= 4 && Math.Abs(p.z) <= 4)
				board[4 - (int)p.z, (int)p.x + 4] = snake.PointsMap.Contains(g) ? '*' : g == snake.Body[0] ? 'H' : 'o';
		}
		for(int z = 0; z < 9; z++)
			Console.WriteLine("  " + string.Join(" ", Enumerable.Range(0, 9).Select(x => board[z, x])));
	}

	static void Main()
	{
		Host h = Build();
		h.show = true;
		h.Frame();
		h.Show();
		string line;
		while((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			float seconds = 0;
			if(words.Length == 1 && words[0] == "play")
				h.game.InitializeGame();
			else if(words.Length == 1 && sides.ContainsKey(words[0]))
				h.Drag(words[0]);
			else if(words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out seconds))
				h.Wait(seconds);
			else
			{
				Console.WriteLine("commands: play, up, down, left, right, wait S (seconds)");
				continue;
			}
			h.Show();
		}
	}
}
