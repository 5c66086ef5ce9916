/*
 * Spawns NGUI label popups on the foreground panel. Large ones announce a round or a bonus round,
 * and small ones stack up to show match text. Small labels are tracked in a queue: each new label
 * moves the older ones down 70 units and destroys the oldest once three are shown. When a small
 * label finishes fading, one entry is removed from the queue.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Tracks a match label and its local target y, which is stepped down as newer labels arrive.
/// </summary>
public class NumberAnimation {
    public GameObject gameobject;
    public float yoffset;
    public NumberAnimation(GameObject textObject)
    {
        gameobject = textObject;
        yoffset = textObject.transform.localPosition.y;
    }
}

public class TextFactory : MonoBehaviour
{
    /// <summary>
    /// The 3 is only the queue's starting capacity; the limit of three on screen comes from
    /// AddTextToQueue.
    /// </summary>
    private System.Collections.Generic.Queue<NumberAnimation> textObjsOnScreen = new System.Collections.Generic.Queue<NumberAnimation>(3);
    private Object threadLock = new Object();

    public UIPanel NGUIForegroundPanel;
    public GameObject NGUIChainLabel;

    public void PunchRoundText(int round)
    {
        StartCoroutine(animateAndDestroy("ROUND " + round.ToString(), true));
    }

    public void PunchBonusRoundText()
    {
        StartCoroutine(animateAndDestroy("BONUS ROUND", true));
    }

    public void PunchMatchText(string text)
    {
        StartCoroutine(animateAndDestroy(text, false));
    }

    /// <summary>
    /// Large punches are shifted up 85 units, fade out and are destroyed; small ones stack in the
    /// queue.
    /// </summary>
    private IEnumerator animateAndDestroy(string text, bool largePunch)
    {
        GameObject testText = NGUITools.AddChild(NGUIForegroundPanel.gameObject, NGUIChainLabel);
        var lblComponent = testText.GetComponentInChildren<UILabel>();
        lblComponent.text = text;
        var lengthOfAnimation = 1.1f;
        if(largePunch) {
            // Large popups punch outward with strength 1 on every axis for 1.1 s.
            iTween.PunchScale(testText, new Vector3(1.0f, 1.0f, 1.0f), lengthOfAnimation);
            testText.transform.localPosition = 
                new Vector3(testText.transform.localPosition.x, testText.transform.localPosition.y + 85.0f);
        }
        else
        {
            var numToAnimate = new NumberAnimation(testText);
            AddTextToQueue(numToAnimate);
            // Small popups punch with negative x and y strength, a short squash before they settle
            // back.
            iTween.PunchScale(testText, new Vector3(-0.3f, -0.3f, 1.0f), lengthOfAnimation);
        }

        yield return new WaitForSeconds(lengthOfAnimation);
        
        // Unity reports a destroyed object as null, so a small label that AddTextToQueue already
        // evicted skips the fade and the dequeue.
        if (testText != null)
        {
            var fadeTime = 0.5f;
            TweenAlpha.Begin(testText, fadeTime, 0.0f);
            yield return new WaitForSeconds(fadeTime);

            if (!largePunch && testText != null)
            {
                // Dequeue removes the oldest entry rather than this label's own entry. This
                // matches because every small label lives the same 1.6 s, so they finish in the
                // order they were added.
                textObjsOnScreen.Dequeue();
                Destroy(testText);
            }
            else if (largePunch)
            {
                Destroy(testText);
            }
        }
    }

    private void AddTextToQueue(NumberAnimation txt)
    {
        lock (threadLock)
        {
            // A fourth label removes and destroys the oldest label before the others are shifted,
            // so no more than three remain.
            if (textObjsOnScreen.Count >= 3)
            {
                NumberAnimation temp = textObjsOnScreen.Dequeue();
                Destroy(temp.gameobject);
                temp = null;
            }
            foreach (NumberAnimation ob in textObjsOnScreen)
            {
                // Each remaining label's target drops 70 from its own running offset. A label that
                // has seen two newer arrivals ends up 140 below its start. The 0.5 s move is in
                // local space.
                ob.yoffset -= 70.0f;
                iTween.MoveTo(ob.gameobject, 
                    iTween.Hash("position", new Vector3(ob.gameobject.transform.localPosition.x, ob.yoffset), 
                    "time", 0.5f, 
                    "islocal", true));
            }
            // The new label is added after the shift, so it stays at its spawn position.
            textObjsOnScreen.Enqueue(txt);
        }
    }
}
