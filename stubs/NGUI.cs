// Stand-in for the NGUI plug-in: the widgets the scripts set (labels, sprites, filled sprites,
// buttons, panels), NGUITools.AddChild/SetActive and TweenAlpha. Nothing is drawn; the host reads
// the widgets' state.
using UnityEngine;

public class UIPanel : MonoBehaviour { }

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;

	public float alpha {
		get { return color.a; }
		set { color.a = value; }
	}
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public string spriteName = "";
}

public class UIFilledSprite : UISprite
{
	public float fillAmount = 1f;
}

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
}

public static class NGUITools
{
	/// <summary>Clones prefab under parent at local position zero, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		return Engine.Clone(prefab, parent.transform, null);
	}

	public static void SetActive(GameObject go, bool state) {
		go.SetActive(state);
	}
}

/// <summary>Fades the widget on its object to an alpha over a duration.</summary>
public class TweenAlpha : MonoBehaviour
{
	float from;
	float to;
	float duration;
	float startTime;

	public static TweenAlpha Begin(GameObject go, float duration, float alpha) {
		TweenAlpha tween = go.GetComponent<TweenAlpha>();
		if (tween == null) tween = go.AddComponent<TweenAlpha>();
		UIWidget widget = go.GetComponent<UIWidget>();
		tween.from = widget == null ? 1f : widget.alpha;
		tween.to = alpha;
		tween.duration = duration;
		tween.startTime = Time.time;
		tween.enabled = true;
		return tween;
	}

	void Update() {
		float t = duration <= 0 ? 1f : Mathf.Min(1f, (Time.time - startTime) / duration);
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.alpha = from + (to - from) * t;
		if (t >= 1f) enabled = false;
	}
}
