// Stand-in for the 2D Toolkit plug-in: a sprite is its sprite id and tint; nothing is drawn.
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
	public int spriteId;
	public Color color = Color.white;
}

public class tk2dSpriteCollectionData : MonoBehaviour { }
