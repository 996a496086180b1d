/*
 * Plays the scene that the terminal start builds, frame by frame through Scene. Console output is
 * captured in a StringWriter so that sounds, label texts, ads and score reports can be checked as
 * printed lines. The constructor loads the scene on a platform, runs one frame and then takes
 * GameController's shared instance. Fly holds the bird in the next hurdle's gap and clears
 * power-ups each frame, so long runs score without crashing, and Touch puts one power-up on the
 * bird. At 60 frames a second, Fly(60) is one second of play.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays the start's own scene frame by frame, with taps and keys as a player gives them.
/// </summary>
public class GameTests
{
	StringWriter output = new();
	GameController game;

	public GameTests(){
		Console.SetOut(output);
		Load(RuntimePlatform.LinuxPlayer);
	}

	BirdController Bird => BirdController.SharedController();
	Vector3 BirdAt => Bird.transform.position;
	string Score => game.scoreLabel.GetComponent<tk2dTextMesh>().text;

	void Load(RuntimePlatform platform){
		Application.platform = platform;
		Scene.Load("Game", Program.BuildScene);
		Scene.Frame();
		game = GameController.SharedController();
	}

	void Frames(int count, params KeyCode[] keys){
		for (int i = 0; i < count; i++){
			Scene.Frame(keys);
		}
	}

	/// <summary>
	/// Keeps the bird in the gap of the hurdle it is passing, and no power-up in its way.
	/// </summary>
	void Fly(int frames){
		for (int i = 0; i < frames; i++){
			// The +1 keeps a hurdle as the target until the bird is a full unit past its centre.
			// Bird and part are each half a unit wide, so contact is possible until then.
			GameObject hurdle = game.hurdlePrefabs.Where(h => h.activeSelf && h.transform.position.x + 1 > BirdAt.x).MinBy(h => h.transform.position.x);
			// With no active hurdle ahead, the bird is held at its starting height.
			Bird.transform.position = new Vector3(BirdAt.x, hurdle == null ? -9.23f : hurdle.transform.position.y, 0);
			Rigidbody body = Bird.GetComponent<Rigidbody>();
			// Zeroing the vertical speed stops a previous flap or the downward force from carrying
			// the bird out of the gap during the frame.
			body.velocity = new Vector3(body.velocity.x, 0, 0);
			Scene.Frame();
			// Power-ups that the game spawned are switched off after each frame, so only Touch
			// ever gives one.
			foreach (GameObject powerup in game.powerupPrefabs){
				powerup.SetActive(false);
			}
		}
	}

	void Touch(GameController.PowerupType type){
		GameObject powerup = game.powerupPrefabs[(int)type];
		powerup.SetActive(true);
		// Put on the bird, the power-up overlaps it, so the next frame's contacts deliver
		// OnTriggerEnter.
		powerup.transform.position = BirdAt;
		Fly(1);
	}

	[Fact]
	public void NothingMovesBeforeTheFirstTapThenTapsFlap(){
		Vector3 start = BirdAt;
		Frames(120);
		// Time stands still until the first tap, so the bird keeps its place and no hurdle
		// appears.
		Assert.Equal(0, Time.timeScale);
		Assert.Equal(start, BirdAt);
		Assert.DoesNotContain(game.hurdlePrefabs, h => h.activeSelf);
		Frames(1, KeyCode.Space);
		Frames(3);
		Assert.Equal(1, Time.timeScale);
		Assert.True(BirdAt.y > start.y && BirdAt.x > start.x);
		Frames(20);
		float low = BirdAt.y;
		Frames(1, KeyCode.Space);
		Frames(3);
		Assert.True(BirdAt.y > low);
		Assert.Contains("sound: tap", output.ToString());
	}

	[Fact]
	public void PPausesAndResumes(){
		Frames(1, KeyCode.Space);
		Frames(1, KeyCode.P);
		Frames(10);
		Assert.Equal(0, Time.timeScale);
		Frames(1, KeyCode.P);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void HurdlesComeRoundRobinAheadAndScore(){
		Frames(1, KeyCode.Space);
		Fly(60);
		GameObject first = Assert.Single(game.hurdlePrefabs, h => h.activeSelf);
		// The first hurdle appears 20 units ahead of the bird.
		Assert.Equal(BirdAt.x + 20, first.transform.position.x, 0.1);
		Fly(60);
		Assert.True(game.hurdlePrefabs[(Array.IndexOf(game.hurdlePrefabs, first) + 1) % 10].activeSelf);
		Assert.Equal(2, game.hurdlePrefabs.Count(h => h.activeSelf));
		Fly(370);
		Assert.Equal("1", Score);
		// Gap heights are drawn within this band around the bird's starting height.
		Assert.All(game.hurdlePrefabs.Where(h => h.activeSelf), h => Assert.InRange(h.transform.position.y, -12.03418f, -6.431734f));
		game.ActivatePowerup(GameController.PowerupType.kPowerup2X);
		Fly(60);
		// The score rises from 1 to 3 within one hurdle spacing, so the hurdle passed under 2X
		// counts twice.
		Assert.Equal("3", Score);
		Fly(900);
		// Long after the boost, every lower part is back at its built offset of -17.5.
		Assert.All(game.hurdlePrefabs, h => Assert.Equal(-17.5f, h.transform.GetChild(0).position.y - h.transform.position.y, 3));
	}

	[Fact]
	public void PowerupsLastAFullBar(){
		Frames(1, KeyCode.Space);
		Fly(70);
		Touch(GameController.PowerupType.kPowerupBoost);
		Assert.Equal(GameController.PowerupType.kPowerupBoost, game.Powerup);
		Assert.InRange(game.progressBar.Value, 0.99f, 1);
		Assert.All(game.hurdlePrefabs.Where(h => h.activeSelf), h => Assert.True(h.transform.GetChild(0).gameObject.collider.isTrigger));
		float x = BirdAt.x;
		Fly(1);
		// At 60 fps a boosted step of 0.1 is 6 units a second, twice the normal 0.05 a step
		// checked later.
		Assert.Equal(0.1f, BirdAt.x - x, 3);
		Fly(395);
		Assert.Equal(GameController.PowerupType.kPowerupBoost, game.Powerup);
		Fly(10);
		// Counting from the frame of the touch, the boost lasts at least 396 frames and is gone
		// within 406, about 6.6 to 6.8 s.
		Assert.Equal(GameController.PowerupType.kPowerupNone, game.Powerup);
		Assert.False(game.progressBar.gameObject.activeSelf);
		x = BirdAt.x;
		Fly(1);
		Assert.Equal(0.05f, BirdAt.x - x, 3);
		Touch(GameController.PowerupType.kPowerupScaleDown);
		Assert.Equal(0.5f, Bird.transform.localScale.x);
		Fly(405);
		Assert.Equal(1f, Bird.transform.localScale.x);
		Touch(GameController.PowerupType.kPowerupBoost);
		Touch(GameController.PowerupType.kPowerupScaleDown);
		x = BirdAt.x;
		Fly(1);
		// A second power-up replaces the first: after ScaleDown, the boosted speed is gone.
		Assert.Equal(0.05f, BirdAt.x - x, 3);
		Touch(GameController.PowerupType.kPowerup2X);
		Assert.Equal(1f, Bird.transform.localScale.x);
	}

	[Fact]
	public void AHitEndsTheGameKeepsTheBestAndRStartsAgain(){
		// Resetting the best to 0 lets this run's score of 1 become the new best.
		PlayerPrefs.SetInt("HighestScore", 0);
		Frames(1, KeyCode.Space);
		Fly(490);
		// Without Fly holding it, the bird hits something within a second.
		Frames(60);
		Assert.Equal(BirdController.BirdState.kBirdHit, Bird.State);
		Assert.Contains("gameOverScoreLabel: Score: 1", output.ToString());
		Assert.Contains("gameOverHighScoreLabel: Highest Score: 1", output.ToString());
		Assert.Contains("sound: gameOver", output.ToString());
		Assert.Equal(1, PlayerPrefs.GetInt("HighestScore"));
		Vector3[] placed = game.hurdlePrefabs.Select(h => h.transform.position).ToArray();
		Frames(120);
		// After the hit, the hurdles stay where they are.
		Assert.Equal(placed, game.hurdlePrefabs.Select(h => h.transform.position));

		// With a best of 5 already stored, the next game's score of 1 must leave it unchanged.
		PlayerPrefs.SetInt("HighestScore", 5);
		Frames(1, KeyCode.R);
		Assert.NotSame(game, GameController.SharedController());
		game = GameController.SharedController();
		Frames(1, KeyCode.Space);
		Fly(490);
		Assert.Equal("1", Score);
		Frames(60);
		Assert.Contains("Highest Score: 5", output.ToString());
		Assert.Equal(5, PlayerPrefs.GetInt("HighestScore"));
	}

	[Fact]
	public void GroundTilesMoveAheadWhenTheyLeaveTheView(){
		Frames(1, KeyCode.Space);
		Fly(1850);
		Assert.Equal(game.ground2.transform.position.x + 100, game.ground1.transform.position.x);
		Assert.Equal(game.background2.transform.position.x + 100, game.background1.transform.position.x, 2);
	}

	[Theory]
	[InlineData(RuntimePlatform.Android, "Social: report score 1 to LEADERBOARD_HIGHEST_SCORE_ID", "score submitted= False")]
	[InlineData(RuntimePlatform.IPhonePlayer, "Game Center: submit 1 to com.example.flyingbird.highscores", "score submitted with id com.example.flyingbird.highscores and error= no player is signed in")]
	public void PhonesReportAchievementsAndScores(RuntimePlatform platform, string submitted, string answer){
		Load(platform);
		// Tapping on every frame drives the bird up into a crash before it scores, and that game
		// must not submit.
		Frames(30, KeyCode.Space);
		Assert.Contains("sound: tap", output.ToString());
		Frames(90);
		Assert.Equal(BirdController.BirdState.kBirdHit, Bird.State);
		Assert.DoesNotContain(answer, output.ToString());

		Frames(1, KeyCode.R);
		game = GameController.SharedController();
		Frames(1, KeyCode.Space);
		Fly(2);
		Touch(GameController.PowerupType.kPowerupNoHurdles);
		Fly(490);
		Frames(60);
		Assert.Contains(submitted, output.ToString());
		Assert.Contains(answer, output.ToString());
		// Achievements are reported only on Android.
		Assert.Equal(platform == RuntimePlatform.Android, output.ToString().Contains("Social: report progress 100 on ACHIEVEMENT_FIRST_GAME_ID"));
		Assert.Equal(platform == RuntimePlatform.Android, output.ToString().Contains("ACHIEVEMENT_NO_HURDLES_ID"));
	}

	[Fact]
	public void AdsShowOnARandomDrawAndLoadAgain(){
		for (int i = 0; i < 60; i++){
			AdManager.SharedController().ShowRandomAds();
		}
		// Sixty one-in-three draws average 20 shows, and the stubbed ad reloads at once. The wide
		// 5 to 40 range keeps a random run from failing the test.
		Assert.InRange(output.ToString().Split("shown").Length - 1, 5, 40);
	}
}
