using UnityEngine;

/// <summary>
/// Plays the game's sounds on its AudioSource. Other scripts reach it through SharedController.
/// </summary>
public class SoundManager : MonoBehaviour
{
	public AudioClip tapSound;
	public AudioClip gameOverSound;
	static SoundManager sharedInstance;

	void Awake() {
		if (sharedInstance == null){
			sharedInstance = this;
		}
	}

	public static SoundManager SharedController(){
		return sharedInstance;
	}

	public void PlayTapSound(){
		GetComponent<AudioSource>().PlayOneShot(tapSound);
	}

	public void PlayGameOverSound(){
		GetComponent<AudioSource>().PlayOneShot(gameOverSound);
	}
}
