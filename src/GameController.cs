/*
 * Runs an endless side-scroller. Time is frozen at start until the first click. Hurdles are
 * spawned on a timer by recycling prefab objects ahead of the bird. A point is counted each time a
 * hurdle's x falls behind the bird. Timed power-ups are tracked with a progress bar. On game over
 * the high score is saved and submitted. Other scripts reach this controller through the static
 * SharedController, which is set by the first instance to wake. Update, CreateHurdle and
 * ActivatePowerup share the hurdles list and the current powerup state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;

public class GameController : MonoBehaviour
{
	public GameObject scoreLabel;
	public GameObject menuButton;
	public GameObject gameOverMenu;
	public GameObject gameOverScoreLabel;
	public GameObject gameOverHighScoreLabel;
	public GameObject tutorialMenu; 
	public GameObject pauseMenu;
	public GameObject ground1;
	public GameObject ground2;
	public GameObject background1;
	public GameObject background2;
	public tk2dUIProgressBar progressBar;
	public GameObject[] hurdlePrefabs;
	public GameObject[] powerupPrefabs;
	public enum PowerupType
	{
		kPowerupBoost,
		kPowerupNoHurdles,
		kPowerup2X,
		kPowerupScaleDown,
		kPowerupNone
	}
	public float birdSpeed = 3.0f;
	public float backgroundMoveFactor = 0.1f;
	public float downwardForce = 500f;
	public float upwardForce = 4500;
	public float hurdleAddInterval = 1.0f;
	public float distanceToAddHurdle = 20.0f;
	/// <summary>
	/// Set only by the first instance to run Awake; later instances leave it unchanged.
	/// </summary>
	static GameController sharedInstance;
	/// <summary>
	/// Hurdles that have spawned but not yet been passed; Update removes at most one per frame once
	/// it is behind the bird, and AdjustHurdles walks the rest.
	/// </summary>
	List<GameObject> hurdles = new List<GameObject>();
	int score;
	/// <summary>
	/// Y offset of the previous hurdle, kept so CreateHurdle can alter a repeated offset.
	/// </summary>
	float lastYFactor;
	bool canCreatePowerup;
	PowerupType powerup;
	/// <summary>
	/// Index of the last power-up prefab used; the next spawn takes the following index, wrapping
	/// to 0, and lastHurdleValue does the same for hurdles.
	/// </summary>
	int lastPowerup;
	bool hasGameStarted;
	float hurdleYPosition;
	float powerupYPosition;
	int lastHurdleValue;
	
	void Awake() {
		if (sharedInstance == null){
			sharedInstance = this;	
		}
	}
	void Start () {
		Application.targetFrameRate = 60;
		hasGameStarted = false;
		gameOverMenu.SetActive(false);
		pauseMenu.SetActive(false);
		// Freezes scaled time so nothing moves until the first click in Update sets it back to 1.
		Time.timeScale = 0;
		// Spawn heights come from the first prefab in each array, so both arrays must be
		// non-empty.
		hurdleYPosition = hurdlePrefabs[0].transform.position.y;
		powerupYPosition = powerupPrefabs[0].transform.position.y;
		// Scales the inspector value down, e.g. 0.1 becomes 0.01 units moved per frame; a negative
		// result is clamped to 0.
		backgroundMoveFactor /= 10;
		if (backgroundMoveFactor < 0.0f){
			backgroundMoveFactor = 0.0f;	
		}
		canCreatePowerup = true;
		score = 0;
		lastYFactor = 0.0f;
		HideMenuButton();
		powerup = PowerupType.kPowerupNone;
		progressBar.Value = 1.0f;
		// Random starting points for the round-robin order used in CreatePowerup and CreateHurdle.
		lastPowerup = Random.Range(0, powerupPrefabs.Length);
		lastHurdleValue = Random.Range(0, hurdlePrefabs.Length);
		progressBar.gameObject.SetActive(false);
		// Spawns a hurdle every hurdleAddInterval seconds until CancelInvoke in ShowGameOver stops
		// it.
		InvokeRepeating("CreateHurdle", hurdleAddInterval, hurdleAddInterval);
		if (Application.platform == RuntimePlatform.Android) {
			Social.ReportProgress("ACHIEVEMENT_FIRST_GAME_ID", 100.0f, (bool success) => {
				print("first game achievment completed= " + success);
			});

		}

	}
	
	
	void Update () {
		if (Time.timeScale != 0){
			// Scrolling and flap input stop once the bird is hit; after that, R reloads the
			// current scene.
			if (BirdController.SharedController().State != BirdController.BirdState.kBirdHit){
				background1.transform.position = new Vector3(background1.transform.position.x - backgroundMoveFactor, background2.transform.position.y, background1.transform.position.z);
				background2.transform.position = new Vector3(background2.transform.position.x - backgroundMoveFactor, background2.transform.position.y, background2.transform.position.z);
				ControlInput();
			} else {
				if (Input.GetKeyDown(KeyCode.R)){
					Application.LoadLevel(Application.loadedLevelName);	
				}
			}
			// The list is changed inside the loop, so the break leaves it before the enumerator is
			// used again; this scores at most one hurdle per frame.
			foreach(GameObject hurdle in hurdles){
				// Under Boost or NoHurdles, hurdles within 14 units of the bird open their gap;
				// AdjustHurdle acts only once per hurdle until it is reset.
				if (powerup == PowerupType.kPowerupBoost || powerup == PowerupType.kPowerupNoHurdles){
					float dist = Vector3.Distance(hurdle.transform.position, BirdController.SharedController().transform.position);
					if (dist <= 14){
						bool isBoost = true;
						if (powerup == PowerupType.kPowerupNoHurdles){
							isBoost = false;	
						}
						hurdle.GetComponent<ObjectScript>().AdjustHurdle(isBoost);
					}
				}
				if (hurdle.transform.position.x < BirdController.SharedController().transform.position.x){
					hurdles.Remove(hurdle);
					score++;
					// Under 2X, each passed hurdle counts twice.
					if (powerup == PowerupType.kPowerup2X){
						score++;
					}
					scoreLabel.GetComponent<tk2dTextMesh>().text = "" + score;
					break;
				}
			}
			if (progressBar.gameObject.activeSelf){
				UpdateProgressBar();
			}
		} else {
			// With time frozen, the first click starts the round. After that, P is passed to
			// ControlInput, which toggles pause on non-mobile platforms.
			if (!hasGameStarted && Input.GetMouseButtonDown(0)){
				hasGameStarted = true;
				tutorialMenu.SetActive(false);
				Time.timeScale = 1.0f;
				menuButton.SetActive(true);
				// The first jump waits one short scaled-time delay, so it happens after time is
				// running again.
				StartCoroutine(FlapWithDelay());
			} else if (hasGameStarted && Input.GetKeyDown(KeyCode.P)){
				ControlInput();
			}
		}
	}

	/// <summary>
	/// Drains 0.0025 per frame while the bar is shown, so a full bar lasts 400 frames, about 6.7
	/// seconds at the 60 fps target. When it empties, the bird's Boost or ScaleDown effect is
	/// undone and the power-up is cleared.
	/// </summary>
	void UpdateProgressBar(){
		progressBar.Value -= 0.0025f;
		if (progressBar.Value <= 0){
			if (powerup == PowerupType.kPowerupBoost){
				BirdController.SharedController().DeactivateBoost();
			} else if (powerup == PowerupType.kPowerupScaleDown){
				BirdController.SharedController().RestoreScale();
			}
			powerup = PowerupType.kPowerupNone;
			progressBar.gameObject.SetActive(false);
		}
	}

	IEnumerator FlapWithDelay(){
		yield return new WaitForSeconds(0.01f);
		BirdController.SharedController().FirstJumpBird();
	}




	
	
	public static GameController SharedController(){
		return sharedInstance;
	}
	
	/// <summary>
	/// Called when a ground piece goes off screen. The piece is moved to the other piece's x plus
	/// its own width, so the two leapfrog; e.g. ground2 at x 10 with width 20 puts ground1 at 30.
	/// </summary>
	public void RepositionGround(GameObject ground){
		Bounds bounds = ground.GetComponent<tk2dSprite>().GetBounds();
		float actualWidth = bounds.size.x;
		if (ground == ground1){
			ground.transform.position = new Vector3(ground2.transform.position.x + actualWidth, ground.transform.position.y, ground.transform.position.z);
		} else {
			ground.transform.position = new Vector3(ground1.transform.position.x + actualWidth, ground.transform.position.y, ground.transform.position.z);
		}
	}	
	
	/// <summary>
	/// Same leapfrog as RepositionGround, for the two background pieces.
	/// </summary>
	public void RepositionBackground(GameObject bg){
		Bounds bounds = bg.GetComponent<tk2dSprite>().GetBounds();
		float actualWidth = bounds.size.x;
		if (bg == background1){
			bg.transform.position = new Vector3(background2.transform.position.x + actualWidth, bg.transform.position.y, bg.transform.position.z);
		} else {
			bg.transform.position = new Vector3(background1.transform.position.x + actualWidth, bg.transform.position.y, bg.transform.position.z);
		}
	}
	
	public IEnumerator ShowGameOver(){
		yield return new WaitForSeconds(0.5f);
		progressBar.gameObject.SetActive(false);
		// GetInt returns 0 when no high score is stored yet.
		int highestScore = PlayerPrefs.GetInt("HighestScore");
		if (score > highestScore){
			highestScore = score;
			PlayerPrefs.SetInt("HighestScore", score);
			PlayerPrefs.Save();
		}
		gameOverScoreLabel.GetComponent<tk2dTextMesh>().text = "Score: " + score;
		gameOverHighScoreLabel.GetComponent<tk2dTextMesh>().text = "Highest Score: " + highestScore;
		gameOverMenu.SetActive(true);
		// A score of 0 is not submitted on either platform.
		if (Application.platform == RuntimePlatform.IPhonePlayer && score > 0){
			KTGameCenter.SharedCenter().SubmitScore(score, "com.example.flyingbird.highscores");
		} else if (Application.platform == RuntimePlatform.Android && score > 0){
				Social.ReportScore(score, "LEADERBOARD_HIGHEST_SCORE_ID", (bool success) => {
					print("score submitted= " + success);
				});
		}
		// Stops the repeating CreateHurdle spawns.
		CancelInvoke();
		
		AdManager.SharedController().ShowRandomAds();
		SoundManager.SharedController().PlayGameOverSound();
	}
	
	public void HideMenuButton(){
		menuButton.SetActive(false);
	}
	
	/// <summary>
	/// Removes GroundScript from all four scrolling pieces, which stops their z pinning and their
	/// off-screen repositioning.
	/// </summary>
	public void DisableScripts(){
		Destroy(ground1.GetComponent<GroundScript>());
		Destroy(ground2.GetComponent<GroundScript>());
		Destroy(background1.GetComponent<GroundScript>());
		Destroy(background2.GetComponent<GroundScript>());
	}
	
	/// <summary>
	/// A new power-up ends the current one's effect, replaces it and refills the bar to full.
	/// </summary>
	public void ActivatePowerup(GameController.PowerupType pType){
		progressBar.Value = 1.0f;
		progressBar.gameObject.SetActive(true);
		// The old effect is undone before powerup is overwritten, because these checks read the
		// old type.
		if (powerup == PowerupType.kPowerupBoost){
			BirdController.SharedController().DeactivateBoost();
		} else if (powerup == PowerupType.kPowerupScaleDown){
			BirdController.SharedController().RestoreScale();
		}
		powerup = pType;
	
		string id = null;
		string msg = null;
		if (pType == PowerupType.kPowerupBoost){
			msg = "boost";
			id = "ACHIEVEMENT_BOOST_ID";	
			BirdController.SharedController().ActivateBoost();	
			// Runs after the assignment above because AdjustHurdles reads powerup to choose
			// between boost and no-hurdles.
			AdjustHurdles();
		} else if (pType == PowerupType.kPowerupNoHurdles){
			msg = "NoHurdles";
			id = "ACHIEVEMENT_NO_HURDLES_ID";	
			AdjustHurdles();
		} else if (pType == PowerupType.kPowerup2X){
			msg = "2X Powerup";
			id = "ACHIEVEMENT_2X_SCORE_ID";
		} else if (pType == PowerupType.kPowerupScaleDown){
			msg = "Shrink Powerup";
			id = "ACHIEVEMENT_SHRINK_ID";
		}
		if (Application.platform == RuntimePlatform.Android) {
			Social.ReportProgress(id, 100.0f, (bool success) => {
				print(msg + " achievment completed= " + success);
			});

		}
	}

	public PowerupType Powerup {
		get {
			return powerup;
		}
	}
	
	/// <summary>
	/// Opens the gap of every current hurdle at once, by 2.5 for Boost and 1.5 for NoHurdles;
	/// hurdles already moved are left as they are.
	/// </summary>
	void AdjustHurdles(){
		bool isBoost = true;
		if (powerup == PowerupType.kPowerupNoHurdles){
			isBoost = false;
		}
		foreach(GameObject hurdle in hurdles){
			hurdle.GetComponent<ObjectScript>().AdjustHurdle(isBoost);
		}
	}
	
	/// <summary>
	/// On Android and iPhone, only a single touch in its Began phase flaps. Elsewhere, P toggles
	/// pause and a left click flaps.
	/// </summary>
	void ControlInput(){
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer){
			if (Input.touchCount == 1){
				foreach(Touch touch in Input.touches){
					if (touch.phase == TouchPhase.Began){
						FlapBird();
					}
				}
			}
		} else {
			if (Input.GetKeyDown(KeyCode.P)){
				if (Time.timeScale == 0){
					Time.timeScale = 1.0f;
				} else {
					Time.timeScale = 0.0f;
				}
			}
			if (Input.GetMouseButtonDown(0)){
				FlapBird();
			}
		}
	}

	void FlapBird(){
		BirdController.SharedController().JumpBird();
		SoundManager.SharedController().PlayTapSound();
	}
	
	/// <summary>
	/// Picks a vertical spawn offset from a band that grows with score: up to 50 it is 0, 0.45 or
	/// 0.9, and past 150 it is 0 to 2.8 in steps of 0.7. Random.Range with ints excludes the upper
	/// bound, and the values 6 to 9 out of 0 to 9 make the offset negative, a 40% chance.
	/// </summary>
	float GetYDiff(){
		float yDiff = 0;
		
		if (score <= 50){
			yDiff = Random.Range(0, 3);	
			yDiff *= 0.45f;
		} else if (score <= 100){
			yDiff = Random.Range(0, 3);	
			yDiff *= 0.6f;
		} else if (score <= 150){
			yDiff = Random.Range(0, 5);	
			yDiff *= 0.6f;
		} else {
			yDiff = Random.Range(0, 5);
			yDiff *= 0.7f;
		}
		
		int value = Random.Range(0, 10);
		if (value > 5){
			yDiff *= -1f;	
		}	
		return yDiff;
	}
	
	void CreateHurdle(){
		float yDiff = GetYDiff();
		// A repeat of the last offset is pushed 80% further out or 80% toward zero, e.g. 0.9
		// becomes 1.62 or 0.18; a zero offset stays zero.
		if (lastYFactor == yDiff){
			int value = Random.Range(0, 10);
			if (value > 5){
				yDiff += yDiff * 0.8f;
			} else {
				yDiff -= yDiff * 0.8f;
			}
		}
		// Hurdles are scene objects cycled in order rather than instantiated, so each spawn reuses
		// the next one in the array.
		int hurdleValue = lastHurdleValue + 1;
		if (hurdleValue >= hurdlePrefabs.Length){
			hurdleValue = 0;	
		}
		GameObject hurdle = hurdlePrefabs[hurdleValue];
		float actualYPosition = hurdleYPosition + yDiff;
		
		// Clamps the final height to a fixed range, however large the offset.
		if (actualYPosition < -12.03418f){
			actualYPosition = -12.03418f;
		} else if (actualYPosition > -6.431734f){
			actualYPosition = -6.431734f;
		}
		
		hurdle.SetActive(true);
		// Reset restores the child positions and solid colliders left over from an earlier
		// power-up.
		hurdle.GetComponent<ObjectScript>().Reset();
		
		hurdle.transform.position = new Vector3(BirdController.SharedController().transform.position.x + distanceToAddHurdle, actualYPosition, hurdle.transform.position.z);
		hurdles.Add(hurdle);
		lastYFactor = yDiff;
		lastHurdleValue = hurdleValue;
		// Six of the values 0 to 19 pass, a 30% chance per hurdle, and only while the cooldown is
		// not running.
		hurdleValue = Random.Range(0, 20);
		if (hurdleValue <= 5){
			if (canCreatePowerup){
				CreatePowerup();
			}
		}
	}
	
	void CreatePowerup(){
		float yDiff = GetYDiff();

		// Blocks further power-ups until ToggleCreatePowerup re-enables them 8 scaled seconds
		// later.
		canCreatePowerup = false;
		StartCoroutine(ToggleCreatePowerup());
		
		int powerupValue = lastPowerup + 1;
		if (powerupValue >= powerupPrefabs.Length){
			powerupValue = 0;	
		}
		GameObject powerup = powerupPrefabs[powerupValue];
		float actualYPosition = powerupYPosition + yDiff;
		
		// Placed 3.5 units beyond the hurdle spawn point; unlike a hurdle, its height is not
		// clamped.
		powerup.transform.position = new Vector3(BirdController.SharedController().transform.position.x + distanceToAddHurdle + 3.5f, actualYPosition, powerup.transform.position.z);
		powerup.transform.localScale = new Vector3(0.3f, 0.3f, 20.0f);
		powerup.SetActive(true);
		lastPowerup = powerupValue;
	}
	
	IEnumerator ToggleCreatePowerup(){
		yield return new WaitForSeconds(8);
		canCreatePowerup = true;
	}
	
	/// <summary>
	/// Subscribes to score-submitted events after half a second and unsubscribes when disabled.
	/// </summary>
	void OnEnable(){
		StartCoroutine(RegisterForGameCenter());	
	}
	
	void OnDisable(){
		KTGameCenter.SharedCenter().GCScoreSubmitted -= ScoreSubmitted;
	}
	
	IEnumerator RegisterForGameCenter(){
		yield return new WaitForSeconds(0.5f);
		KTGameCenter.SharedCenter().GCScoreSubmitted += ScoreSubmitted;
	}
	
	void ScoreSubmitted(string leaderboardId, string error){
		print("score submitted with id " + leaderboardId + " and error= " + error);
	}
}
