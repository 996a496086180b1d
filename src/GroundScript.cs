/*
 * Keeps a scrolling ground or background piece at z 8 with a z scale of 30. Once no camera renders
 * it, it asks GameController to move it ahead of its partner piece.
 */
using UnityEngine;

public class GroundScript : MonoBehaviour {

	void Start () {
		transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 30);
	}
	
	void Update () {
		transform.position = new Vector3(transform.position.x, transform.position.y, 8);
	}
	
	void OnBecameInvisible(){
		if (gameObject != null){
			if (gameObject == GameController.SharedController().background1 || gameObject == GameController.SharedController().background2){
				GameController.SharedController().RepositionBackground(gameObject);
			} else {
				GameController.SharedController().RepositionGround(gameObject);
			}
		}
	}
	
}
