/*
 * Shows short floating time popups on an NGUI foreground panel: a green label with a sprite
 * reading the bonus seconds, or a red "-1" label with the sprite removed. Each popup starts at the
 * screen position of a world point and tweens toward the upper right of the foreground camera's
 * view. It is destroyed one second after it appears.
 */
using UnityEngine;
using System;
using System.Collections;

public class PlusTimeText : MonoBehaviour
{
    public UIPanel NGUIForegroundPanel;
    public GameObject NGUIPlusTextObj;
    public Camera NGUIForegroundCamera;
    
    /// <summary>
    /// Set when the component is created, so a popup requested within 0.4 s of that moment also
    /// waits.
    /// </summary>
    private DateTime lastAnimation = DateTime.Now;

    public void CreateAndAnimateBonusTime(int secs, Vector3 pos)
    {
        StartCoroutine(animateAndDestroyTime(secs, pos));
    }

    private IEnumerator animateAndDestroyTime(int secs, Vector3 pos)
    {
        var WAIT_TIME = 0.4f;
        // Popups are spaced at least 0.4 s apart: a call 0.1 s after the last one waits 0.3 s
        // first. Both popup kinds share lastAnimation, which is set to this popup's time before
        // the wait so that a popup asked for meanwhile waits for the next slot.
        var timeDifference = (float)(DateTime.Now - lastAnimation).TotalSeconds;
        // The Max keeps the stored time from moving back when enough time has passed. With a 1.0 s
        // gap, 0.4 - 1.0 is negative, so lastAnimation becomes now and there is no wait.
        lastAnimation = DateTime.Now.AddSeconds(Mathf.Max(0f, WAIT_TIME - timeDifference));
        if(timeDifference < WAIT_TIME) {
            yield return new WaitForSeconds(WAIT_TIME - timeDifference);
        }
        
        GameObject bonusTime = NGUITools.AddChild(NGUIForegroundPanel.gameObject, NGUIPlusTextObj);

        // The world point is projected through the main camera to screen pixels, then back into
        // the foreground camera's world space. z is zeroed so the popup sits in the panel's plane.
        var screenPos = Camera.mainCamera.WorldToScreenPoint(pos);
        var worldSpaceForGUI = NGUIForegroundCamera.ScreenToWorldPoint(screenPos);
        worldSpaceForGUI.z = 0;
        bonusTime.transform.position = worldSpaceForGUI;

        var lblComponent = bonusTime.GetComponentInChildren<UILabel>();
        lblComponent.text = secs.ToString();
        lblComponent.color = Color.green;
        lblComponent.alpha = 0.9f;

        var spriteComponent = bonusTime.GetComponentInChildren<UISprite>();
        spriteComponent.color = Color.green;
        spriteComponent.alpha = 0.9f;

        // The target is 75% across and 90% up the foreground viewport. The object is destroyed
        // after 1.0 s, while the move is set to take 1.2 s.
        iTween.MoveTo(bonusTime, NGUIForegroundCamera.ViewportToWorldPoint(new Vector3(0.75f, 0.9f, 1)), 1.2f);
        yield return new WaitForSeconds(1.0f);
        Destroy(bonusTime);
    }

    public void CreateAndAnimateNegativeTime(Vector3 pos)
    {
        StartCoroutine(animateAndDestroyNegativeTime(pos));
    }

    private IEnumerator animateAndDestroyNegativeTime(Vector3 pos)
    {
        var WAIT_TIME = 0.4f;
        var timeDifference = (float)(DateTime.Now - lastAnimation).TotalSeconds;
        lastAnimation = DateTime.Now.AddSeconds(Mathf.Max(0f, WAIT_TIME - timeDifference));
        if (timeDifference < WAIT_TIME)
        {
            yield return new WaitForSeconds(WAIT_TIME - timeDifference);
        }

        GameObject negativeTimeObj = NGUITools.AddChild(NGUIForegroundPanel.gameObject, NGUIPlusTextObj);
        // The popup uses the same prefab as the bonus popup, but without its sprite, so only the
        // red label shows.
        Destroy(negativeTimeObj.GetComponentInChildren<UISprite>());

        var screenPos = Camera.mainCamera.WorldToScreenPoint(pos);
        var worldSpaceForGUI = NGUIForegroundCamera.ScreenToWorldPoint(screenPos);
        worldSpaceForGUI.z = 0;
        negativeTimeObj.transform.position = worldSpaceForGUI;

        var lblComponent = negativeTimeObj.GetComponentInChildren<UILabel>();
        lblComponent.text = "-1";
        lblComponent.color = Color.red;
        lblComponent.alpha = 0.9f;

        iTween.MoveTo(negativeTimeObj, NGUIForegroundCamera.ViewportToWorldPoint(new Vector3(0.75f, 0.9f, 1)), 1.2f);
        yield return new WaitForSeconds(1.0f);
        Destroy(negativeTimeObj);
    }
}
