/*
 * Drives a recycled hurdle or power-up object. An object tagged Untagged is treated as a hurdle
 * with two child parts whose start positions are recorded in Awake, so Reset can restore them and
 * AdjustHurdle can tween them apart once per use. Every object has its z pinned each frame. Once a
 * second it checks its distance, and it hides itself when it is 13 or more units from the bird and
 * behind it.
 */
using UnityEngine;

public class ObjectScript : MonoBehaviour {

	bool hasMoved;
	float hurdle1YPos, hurdle2YPos;
	float hurdleParentYPos;
	float zPosition;
	float hurdle1ZPos;
	float hurdle2ZPos;
	Transform hurdle1, hurdle2;
	
	void Start () {
		hasMoved = false;
		InvokeRepeating("CheckAndRemoveHurdle", 1.0f, 1.0f);
	}
	
	void Awake(){
		if (gameObject.tag == "Untagged"){
			hurdle1 = transform.GetChild(0);
			hurdle2 = transform.GetChild(1);
			hurdle1YPos = hurdle1.position.y;
			hurdle2YPos = hurdle2.position.y;
			hurdleParentYPos = transform.position.y;
			
			hurdle1ZPos = hurdle1.position.z;
			hurdle2ZPos = hurdle2.position.z;
		}
		zPosition = transform.position.z;
	}
	
	void Update () {
		if (gameObject.tag == "Untagged"){
			hurdle1.position = new Vector3(hurdle1.position.x, hurdle1.position.y, hurdle1ZPos);
			hurdle2.position = new Vector3(hurdle2.position.x, hurdle2.position.y, hurdle2ZPos);
		}
		transform.position = new Vector3(transform.position.x, transform.position.y, zPosition);
	}
	
	void CheckAndRemoveHurdle(){
		float dist = Vector3.Distance(transform.position, BirdController.SharedController().transform.position);
		if (dist >= 13){
			if (BirdController.SharedController().transform.position.x > transform.position.x){
				CancelInvoke();
				gameObject.SetActive(false);
			}
		}		
	}
	
	public void Reset(){
		transform.position = new Vector3(transform.position.x, hurdleParentYPos, transform.position.z);
		hurdle1.position = new Vector3(hurdle1.position.x, hurdle1YPos, hurdle1.position.z);
		hurdle2.position = new Vector3(hurdle2.position.x, hurdle2YPos, hurdle2.position.z);
		hurdle1.gameObject.collider.isTrigger = false;
		hurdle2.gameObject.collider.isTrigger = false;
		hasMoved = false;
	}
	
	/// <summary>
	/// Boost moves each part 2.5 away from the gap and makes both triggers, so the bird passes
	/// through. NoHurdles moves each part 1.5 and leaves them solid. hasMoved turns repeated calls
	/// from GameController.Update into no-ops until Reset.
	/// </summary>
	public void AdjustHurdle(bool isBoost){
		if (!hasMoved){
			hasMoved = true;	
			float diff = 2.5f;
			if (!isBoost){
				diff = 1.5f;
			} else {
				hurdle1.gameObject.collider.isTrigger = true;
				hurdle2.gameObject.collider.isTrigger = true;
			}
			iTween.MoveTo(hurdle1.gameObject, new Vector3(hurdle1.position.x, hurdle1.position.y - diff, hurdle1.position.z), 0.5f);
			iTween.MoveTo(hurdle2.gameObject, new Vector3(hurdle2.position.x, hurdle2.position.y + diff, hurdle2.position.z), 0.5f);
		}
	}
}
