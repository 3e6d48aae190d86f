using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Thin wrapper over the menu's best score label.
/// </summary>
public class MainMenuUI : MonoBehaviour {

	public Text BestScore;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetBestScoreText(string value)
	{
		BestScore.text = value;
	}
}
