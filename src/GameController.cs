/*
 * Wires the snake's events and the stick's direction output together, counts picked-up points as
 * the score, and keeps the best score in PlayerPrefs under "bestScore".
 */
using UnityEngine;

public class GameController : MonoBehaviour {

	public SnakeController snake;
	public Stick stick;

	public SceneAnimation sceneAnimation;

	public MainMenuUI mainMenuUI;

	int Score;


	// Use this for initialization
	void Start () 
	{
		snake.onDefeat += Defeat;
		snake.onPointPickedUp += PointPickedUp;
		stick.onAngleChanged += snake.SetDirection;

		if(PlayerPrefs.HasKey("bestScore"))
		{
			mainMenuUI.SetBestScoreText(PlayerPrefs.GetInt("bestScore").ToString());
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void InitializeGame()
	{
		// Clears the old snake before building the new one.
		ClearGame();
		snake.InitializeSnake();
		sceneAnimation.StartAnimation();
	}

	public void ClearGame()
	{
		snake.Clear();
		Score = 0;
	}

	public void Defeat()
	{
		sceneAnimation.ToMenuAnimation();
		
		if(PlayerPrefs.HasKey("bestScore"))
		{
			int bestScore = PlayerPrefs.GetInt("bestScore");
			if(bestScore < Score)
			{
				PlayerPrefs.SetInt("bestScore", Score);
				mainMenuUI.SetBestScoreText(Score.ToString());
			}
			else
			{
				// Shows the score against the record, for example score 5 with best 12 shows
				// "5/12".
				mainMenuUI.SetBestScoreText(Score.ToString()+"/"+bestScore);
			}
		}
		else
		{
			// The first recorded score is stored without updating the text.
			PlayerPrefs.SetInt("bestScore", Score);
		}
		
	}

	void PointPickedUp()
	{
		Score ++;
	}
}
