// Stand-in for the iTween plug-in: each tween is an iTween component on the tweened object while it
// runs. After delay + time a move ends on its last point and sends oncomplete with oncompleteparams
// to oncompletetarget (else to the object); punch and shake end where they began; looping tweens
// run until stopped or destroyed. Easing is linear.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum LoopType { none, loop, pingPong }

	enum Kind { Move, ScaleBy, ScaleTo, Punch, Shake }

	Kind kind;
	Vector3[] points;
	Vector3 amount;
	bool isLocal;
	float time = 1f;
	float delay;
	LoopType loopType;
	string onComplete;
	GameObject onCompleteTarget;
	object onCompleteParams;
	float startTime;
	bool begun;
	bool done;
	bool fromCurrent;
	Vector3 from;

	public static Hashtable Hash(params object[] args) {
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Vector3 position, float time) {
		MoveTo(target, Hash("position", position, "time", time));
	}

	public static void MoveTo(GameObject target, Hashtable args) {
		// A new move takes over from one still running on the object.
		foreach (iTween running in target.GetComponents<iTween>())
			if (running.kind == Kind.Move) running.Finish(false);
		iTween tween = Launch(target, Kind.Move, args);
		if (args.Contains("path")) tween.points = (Vector3[])args["path"];
		else tween.points = new[] { Vector3.zero, (Vector3)args["position"] };
		tween.fromCurrent = !args.Contains("path");
	}

	public static void ScaleBy(GameObject target, Hashtable args) {
		Launch(target, Kind.ScaleBy, args).amount = (Vector3)args["amount"];
	}

	public static void ScaleTo(GameObject target, Hashtable args) {
		Launch(target, Kind.ScaleTo, args).amount = (Vector3)args["scale"];
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time) {
		PunchScale(target, Hash("amount", amount, "time", time));
	}

	public static void PunchScale(GameObject target, Hashtable args) {
		Vector3 amount = args.Contains("amount") ? (Vector3)args["amount"] : new Vector3(Float(args, "x", 0), Float(args, "y", 0), Float(args, "z", 0));
		Launch(target, Kind.Punch, args).amount = amount;
	}

	public static void ShakeScale(GameObject target, Vector3 amount, float time) {
		Launch(target, Kind.Shake, Hash("amount", amount, "time", time)).amount = amount;
	}

	/// <summary>Stops every tween on the object without completing it.</summary>
	public static void Stop(GameObject target) {
		foreach (iTween running in target.GetComponents<iTween>()) running.Finish(false);
	}

	static float Float(Hashtable args, string key, float defaultValue) {
		return args.Contains(key) ? System.Convert.ToSingle(args[key]) : defaultValue;
	}

	static iTween Launch(GameObject target, Kind kind, Hashtable args) {
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.time = Float(args, "time", 1f);
		tween.delay = Float(args, "delay", 0f);
		tween.isLocal = args.Contains("islocal") && (bool)args["islocal"];
		if (args.Contains("looptype")) tween.loopType = args["looptype"] is LoopType ? (LoopType)args["looptype"] : (LoopType)System.Enum.Parse(typeof(LoopType), (string)args["looptype"]);
		tween.onComplete = args["oncomplete"] as string;
		tween.onCompleteTarget = args["oncompletetarget"] as GameObject;
		tween.onCompleteParams = args["oncompleteparams"];
		tween.startTime = Time.time;
		return tween;
	}

	void Update() {
		if (done) return;
		float elapsed = Time.time - startTime - delay;
		if (elapsed < 0) return;
		if (!begun) {
			begun = true;
			from = kind == Kind.Move ? (isLocal ? transform.localPosition : transform.position) : transform.localScale;
			// A move to a position starts where the object is; a path starts at its first point.
			if (fromCurrent) points[0] = from;
		}
		float t = time <= 0 ? 1f : elapsed / time;
		if (loopType == LoopType.loop) t %= 1f;
		else if (loopType == LoopType.pingPong) t = t % 2f > 1f ? 2f - t % 2f : t % 2f;
		else if (t >= 1f) {
			Apply(1f);
			Finish(true);
			return;
		}
		Apply(t);
	}

	void Apply(float t) {
		switch (kind) {
		case Kind.Move:
			float along = t * (points.Length - 1);
			int i = Mathf.Min((int)along, points.Length - 2);
			Vector3 p = Vector3.Lerp(points[i], points[i + 1], along - i);
			if (isLocal) transform.localPosition = p;
			else transform.position = p;
			break;
		case Kind.ScaleBy:
			transform.localScale = Vector3.Lerp(from, Vector3.Scale(from, amount), t);
			break;
		case Kind.ScaleTo:
			transform.localScale = Vector3.Lerp(from, amount, t);
			break;
		case Kind.Punch:
			transform.localScale = from + amount * (Mathf.Sin(t * Mathf.PI * 4f) * (1f - t));
			break;
		case Kind.Shake:
			transform.localScale = from + amount * (Random.Range(-1f, 1f) * (1f - t));
			break;
		}
	}

	void Finish(bool complete) {
		if (done) return;
		done = true;
		Destroy(this);
		if (complete && onComplete != null) (onCompleteTarget != null ? onCompleteTarget : gameObject).SendMessage(onComplete, onCompleteParams);
	}
}

