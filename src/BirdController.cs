using UnityEngine;
using System;

/// <summary>
/// Flies the bird: flaps on taps, moves forward under GameController's forces, takes power-ups and
/// ends the game on a hit. Other scripts reach it through SharedController.
/// </summary>
public class BirdController : MonoBehaviour
{
	public enum BirdState
	{
		kBirdIdle,
		kBirdFlying,
		kBirdHit
	}
	static BirdController sharedInstance;
	BirdState state;
	bool isBoosted;
	Vector3 normalScale;
	Rigidbody body;

	void Awake() {
		if (sharedInstance == null){
			sharedInstance = this;
		}
		body = GetComponent<Rigidbody>();
		normalScale = transform.localScale;
	}

	void Update () {
		if (state == BirdState.kBirdFlying){
			GameController controller = GameController.SharedController();
			float speed = controller.birdSpeed;
			if (isBoosted){
				speed *= 2;
			}
			body.velocity = new Vector3(speed, body.velocity.y, 0);
			body.AddForce(new Vector3(0, -controller.downwardForce, 0));
		}
	}

	public static BirdController SharedController(){
		return sharedInstance;
	}

	public BirdState State {
		get {
			return state;
		}
	}

	public void FirstJumpBird(){
		state = BirdState.kBirdFlying;
		JumpBird();
	}

	/// <summary>
	/// Stops the fall and flaps up with GameController's upwardForce.
	/// </summary>
	public void JumpBird(){
		if (state == BirdState.kBirdFlying){
			body.velocity = new Vector3(body.velocity.x, 0, 0);
			body.AddForce(new Vector3(0, GameController.SharedController().upwardForce, 0));
		}
	}

	public void ActivateBoost(){
		isBoosted = true;
	}

	public void DeactivateBoost(){
		isBoosted = false;
	}

	public void RestoreScale(){
		transform.localScale = normalScale;
	}

	/// <summary>
	/// Power-ups are tagged with their PowerupType's name; hurdle parts that a boost made triggers
	/// are flown through.
	/// </summary>
	void OnTriggerEnter(Collider other){
		GameController.PowerupType pType;
		if (state == BirdState.kBirdFlying && Enum.TryParse(other.gameObject.tag, out pType)){
			other.gameObject.SetActive(false);
			GameController.SharedController().ActivatePowerup(pType);
			if (pType == GameController.PowerupType.kPowerupScaleDown){
				transform.localScale = normalScale * 0.5f;
			}
		}
	}

	/// <summary>
	/// A hurdle part or the ground ends the flight.
	/// </summary>
	void OnCollisionEnter(Collision collision){
		if (state != BirdState.kBirdHit){
			state = BirdState.kBirdHit;
			body.velocity = new Vector3(0, 0, 0);
			GameController controller = GameController.SharedController();
			controller.HideMenuButton();
			controller.DisableScripts();
			StartCoroutine(controller.ShowGameOver());
		}
	}
}
