/*
 * Signed directions: Reverse is -1, Forward is +1, Toggle is zero.
 */
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Toggle = 0, Forward = 1, }
}
