// Stand-in for iTween, the tweening plugin: MoveTo slides an object to a point over the given seconds.
using UnityEngine;

public class iTween : MonoBehaviour
{
	Vector3 from, to;
	float time, elapsed;

	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.from = target.transform.position;
		tween.to = position;
		tween.time = time;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float done = System.Math.Min(elapsed / time, 1);
		transform.position = from + (to - from) * done;
		if (done == 1) Destroy(this);
	}
}
