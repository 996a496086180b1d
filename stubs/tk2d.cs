// Stand-in for 2D Toolkit (tk2d), the sprite and UI plugin: a text mesh that prints what it shows, a progress bar, a sprite's bounds.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	string shown;
	public string text
	{
		get => shown;
		set { shown = value; print(gameObject.name + ": " + value); }
	}
}

public class tk2dUIProgressBar : MonoBehaviour
{
	public float Value;
}

public class tk2dSprite : Renderer
{
	public Bounds GetBounds() => new Bounds { size = size };
}
