// Stand-in for the FingerGestures plug-in's event types. Recognising gestures on a touch screen is
// the device's part: the host sends OnFingerDown/Move/Up/Tap to the game manager itself.
using UnityEngine;

namespace FingerGestures
{
	public static class Events
	{
		public class Tap { public Vector3 Position; }
		public class FingerDown { public Vector3 Position; }
		public class FingerMove { public Vector3 Position; }
		public class FingerUp { public Vector3 Position; }
	}
}
