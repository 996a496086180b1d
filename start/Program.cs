/*
 * Runs the game in a terminal. Main sets the platform from the first argument, if there is one,
 * and loads level "Game" with BuildScene as its builder. It then loops forever: it turns at most
 * one pressed console key into that frame's KeyCode array, advances one Scene frame and sleeps.
 * BuildScene makes the scene's objects and fills a new GameController's public fields with them,
 * and the tests load the scene through the same method. While time runs and the bird flies, every
 * sixth frame prints the bird's height and the nearest active hurdle ahead of it.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// Starts the game in a terminal: builds the scene as the Unity editor held it, loads it as level
/// "Game" and runs frames at Application.targetFrameRate. Space taps, P pauses, R restarts after a
/// crash. An optional argument names the platform (Android, IPhonePlayer).
/// </summary>
public static class Program
{
	/// <summary>
	/// The bird starts at this height, and waiting hurdles sit at it. Parts at ±17.5 with colliders
	/// 30 tall reach to 2.5 either side of a hurdle's y, which leaves a 5-unit gap centred on it.
	/// </summary>
	const float hurdleY = -9.23f;

	public static void Main(string[] args){
		if (args.Length > 0){
			// Enum.Parse throws on any name that is not a RuntimePlatform member, such as a
			// misspelt or lower-case platform.
			Application.platform = Enum.Parse<RuntimePlatform>(args[0]);
		}
		Scene.Load("Game", BuildScene);
		for (int frame = 1; ; frame++){
			// Only one key is read per frame, without echo; any key other than Space, P or R is
			// consumed and gives no input.
			KeyCode[] keys = [];
			if (Console.KeyAvailable){
				keys = Console.ReadKey(true).Key switch {
					ConsoleKey.Spacebar => [KeyCode.Space],
					ConsoleKey.P => [KeyCode.P],
					ConsoleKey.R => [KeyCode.R],
					_ => []
				};
			}
			Scene.Frame(keys);
			BirdController bird = BirdController.SharedController();
			// At 60 frames a second, a report every sixth frame comes ten times a second. A
			// timeScale of 0 skips reports while the game is paused or waiting for the first tap.
			if (frame % 6 == 0 && Time.timeScale != 0 && bird.State == BirdController.BirdState.kBirdFlying){
				Vector3 at = bird.transform.position;
				// For this reference type, MinBy over an empty sequence gives null, so the message
				// leaves out the gap part when no hurdle is ahead.
				GameObject next = GameController.SharedController().hurdlePrefabs.Where(h => h.activeSelf && h.transform.position.x > at.x).MinBy(h => h.transform.position.x);
				Console.WriteLine("bird y " + at.y.ToString("F1") + (next == null ? "" : ", next gap y " + next.transform.position.y.ToString("F1") + " in " + (next.transform.position.x - at.x).ToString("F1")));
			}
			// The division is integer: 1000 / 60 gives 16 ms, and each frame's own work adds to
			// that.
			Thread.Sleep(1000 / Application.targetFrameRate);
		}
	}

	/// <summary>
	/// Scene.Load calls this while loading is set, so no Awake runs until the whole scene exists,
	/// whatever order the objects are made in.
	/// </summary>
	public static void BuildScene(){
		GameController game = new GameObject("GameController").AddComponent<GameController>();
		game.scoreLabel = Label("scoreLabel");
		game.menuButton = new GameObject("menuButton");
		game.gameOverMenu = new GameObject("gameOverMenu");
		game.gameOverScoreLabel = Label("gameOverScoreLabel");
		game.gameOverHighScoreLabel = Label("gameOverHighScoreLabel");
		game.tutorialMenu = new GameObject("tutorialMenu");
		game.pauseMenu = new GameObject("pauseMenu");
		game.progressBar = new GameObject("progressBar").AddComponent<tk2dUIProgressBar>();
		// Tiles are 100 wide at x 0 and 100, so each pair lies end to end. Only the ground gets
		// colliders, so the bird can hit the ground but passes in front of the background.
		game.ground1 = Tile("ground1", 0, -15, true);
		game.ground2 = Tile("ground2", 100, -15, true);
		game.background1 = Tile("background1", 0, -5, false);
		game.background2 = Tile("background2", 100, -5, false);

		GameObject bird = new GameObject("bird");
		bird.transform.position = new Vector3(0, hurdleY, 0);
		// Scene divides each AddForce by this mass, so the upward and downward forces act a tenth
		// as strongly as on a unit mass.
		bird.AddComponent<Rigidbody>().mass = 10;
		bird.AddComponent<Collider>();
		bird.AddComponent<BirdController>();
		GameObject view = new GameObject("camera");
		// As a child of the bird, the camera follows it 5 units ahead and 10 back.
		view.transform.parent = bird.transform;
		view.transform.localPosition = new Vector3(5, 0, -10);
		view.AddComponent<Camera>().orthographicSize = 30;

		// Ten hurdles are made once and reused; the tests expect them to come in array order and
		// wrap at the end.
		game.hurdlePrefabs = new GameObject[10];
		for (int i = 0; i < game.hurdlePrefabs.Length; i++){
			GameObject hurdle = Place(new GameObject("hurdle" + i));
			Part(hurdle, -17.5f);
			Part(hurdle, 17.5f);
			game.hurdlePrefabs[i] = hurdle;
		}
		game.powerupPrefabs = Enum.GetValues<GameController.PowerupType>().Where(t => t != GameController.PowerupType.kPowerupNone).Select(Powerup).ToArray();

		SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
		sound.gameObject.AddComponent<AudioSource>();
		sound.tapSound = new AudioClip { name = "tap" };
		sound.gameOverSound = new AudioClip { name = "gameOver" };
		new GameObject("AdManager").AddComponent<AdManager>();
	}

	static GameObject Label(string name){
		GameObject label = new GameObject(name);
		label.AddComponent<tk2dTextMesh>();
		return label;
	}

	static GameObject Tile(string name, float x, float y, bool solid){
		GameObject tile = new GameObject(name);
		tile.transform.position = new Vector3(x, y, 8);
		tile.AddComponent<tk2dSprite>().size = new Vector3(100, 2, 1);
		tile.AddComponent<GroundScript>();
		if (solid){
			tile.AddComponent<Collider>().size = new Vector3(100, 2, 1);
		}
		return tile;
	}

	/// <summary>
	/// Hurdles and power-ups wait inactive at the height of the hurdles' band's middle.
	/// </summary>
	static GameObject Place(GameObject thing){
		thing.transform.position = new Vector3(0, hurdleY, 0);
		thing.AddComponent<ObjectScript>();
		thing.SetActive(false);
		return thing;
	}

	/// <summary>
	/// Child 0 is the lower part and child 1 the upper one, so AdjustHurdle widens the gap.
	/// </summary>
	static void Part(GameObject hurdle, float y){
		GameObject part = new GameObject("part");
		part.transform.parent = hurdle.transform;
		part.transform.localPosition = new Vector3(0, y, 0);
		part.AddComponent<Collider>().size = new Vector3(1, 30, 1);
	}

	/// <summary>
	/// The tag is the type's name so BirdController's Enum.TryParse recovers the type. The trigger
	/// flag makes touching it call OnTriggerEnter rather than OnCollisionEnter.
	/// </summary>
	static GameObject Powerup(GameController.PowerupType type){
		GameObject powerup = new GameObject(type.ToString());
		powerup.tag = type.ToString();
		Collider collider = powerup.AddComponent<Collider>();
		collider.isTrigger = true;
		collider.size = new Vector3(5, 5, 1);
		return Place(powerup);
	}
}
