// Stand-in for Unity's screen, cameras, colliders, renderers and raycasts. World units are screen
// pixels (720 x 1200), origin bottom left, and rays run along +z.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 720; } }
		public static int height { get { return 1200; } }
	}

	public class Camera : Behaviour
	{
		/// <summary>The scene's main camera: the first active one tagged "MainCamera".</summary>
		public static Camera main {
			get {
				foreach (Component c in Engine.FindAll(typeof(Camera)))
					if (c.gameObject.tag == "MainCamera") return (Camera)c;
				return null;
			}
		}
		public static Camera mainCamera { get { return main; } }

		public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, -10000f), new Vector3(0, 0, 1)); }
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1, 1, 1);
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
		public Vector3 extents { get { return size * 0.5f; } }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Bounds bounds;
		public Material material = new Material();
	}

	public class Material : Object
	{
		public int renderQueue;
	}

	public class Texture2D : Object { }

	public static class Physics
	{
		/// <summary>
		/// Enabled box colliders of objects active in the hierarchy, on a layer in the mask, whose box
		/// holds the ray's x and y (rays run along +z); the point is where the ray enters the box.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) {
			var hits = new List<RaycastHit>();
			foreach (Component c in Engine.FindAll(typeof(BoxCollider))) {
				var box = (BoxCollider)c;
				if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
				Vector3 centre = box.transform.position + box.center;
				Vector3 half = box.size * 0.5f;
				if (Mathf.Abs(ray.origin.x - centre.x) > half.x || Mathf.Abs(ray.origin.y - centre.y) > half.y) continue;
				var point = new Vector3(ray.origin.x, ray.origin.y, centre.z - half.z);
				float along = point.z - ray.origin.z;
				if (along < 0 || along > distance) continue;
				hits.Add(new RaycastHit { collider = box, point = point });
			}
			return hits.ToArray();
		}
	}
}
