/*
 * Uses Direction's -1/0/1 scheme, with zero meaning no disabling.
 */
using UnityEngine;

namespace AnimationOrTween
{
	public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable = 0, DisableAfterForward = 1, }
}
