// Stand-in for the Vectrosity plug-in: a line is its points, width and end cap; Draw records it as
// drawn instead of building a mesh. VectrosityEndcap stands in for Vectrosity's demo helper that
// registers the "RoundEnd" cap.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType { Continuous }
	public enum Joins { Weld }
	public enum EndCap { Mirror, None }

	public class VectorLine
	{
		static readonly HashSet<string> endCaps = new HashSet<string>();
		/// <summary>Lines drawn and not yet destroyed.</summary>
		public static readonly List<VectorLine> drawnLines = new List<VectorLine>();

		public string name;
		public Vector3[] points;
		public Color color;
		public Material material;
		public float lineWidth;
		public bool continuousTexture;
		string cap;

		public VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType, Joins joins) {
			this.name = name;
			this.points = (Vector3[])points.Clone();
			this.color = color;
			this.material = material;
			lineWidth = width;
		}

		public string endCap {
			get { return cap; }
			set {
				if (value != null && !endCaps.Contains(value)) Debug.LogError("end cap \"" + value + "\" is not set up");
				cap = value;
			}
		}

		public void Draw() {
			if (!drawnLines.Contains(this)) drawnLines.Add(this);
		}

		public void Resize(Vector3[] newPoints) { points = (Vector3[])newPoints.Clone(); }

		public static void Destroy(ref VectorLine line) {
			if (line != null) drawnLines.Remove(line);
			line = null;
		}

		/// <summary>Registers an end cap by name; EndCap.None removes it.</summary>
		public static void SetEndCap(string name, EndCap type) {
			if (type == EndCap.None) endCaps.Remove(name);
			else endCaps.Add(name);
		}
	}
}

namespace VectrosityDemos { }

public static class VectrosityEndcap
{
	public static void InitializeEndcap() { Vectrosity.VectorLine.SetEndCap("RoundEnd", Vectrosity.EndCap.Mirror); }
	public static void RemoveEndcap() { Vectrosity.VectorLine.SetEndCap("RoundEnd", Vectrosity.EndCap.None); }
}
