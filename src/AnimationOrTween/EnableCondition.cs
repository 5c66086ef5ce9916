/*
 * Two implicit values: DoNothing is 0 and EnableThenPlay is 1.
 */
using UnityEngine;

namespace AnimationOrTween
{
	public enum EnableCondition { DoNothing, EnableThenPlay, }
}
