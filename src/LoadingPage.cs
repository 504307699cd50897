/*
 * Keeps the loading page visible while a count of pending show requests is positive, showing the
 * latest description in a bounce tag and a progress slider. Each AddShow raises the count and each
 * AddHide lowers it, so two AddShow calls followed by one AddHide leave the page shown. Each time
 * the page is enabled, a ten-second timer starts that then hides the page and resets the count,
 * whatever requests are still pending.
 */
using System.Collections;
using System.Collections.Generic;
using Content.Scritps;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPage : MonoBehaviour
{
    public TMP_Text desc_text;

    private int showCount = 0;

    public Slider _slider;

    public void SetDesc(string desc)
    {
        desc_text.text = $"<bounce>{desc}</bounce>";
    }

    private void OnEnable()
    {
        StartCoroutine(TimeOutHide());
    }

    private IEnumerator TimeOutHide()
    {
        yield return new WaitForSeconds(10);
        UIPageCtrl.Instance.HidePage(nameof(LoadingPage));
        showCount = 0;
    }

    public void AddShow(string desc)
    {
        showCount++;
        ShowHide();
        SetDesc(desc);
    }

    /// <summary>
    /// A count at or below zero hides the page and is clamped back to zero, so extra AddHide calls
    /// do not pile up.
    /// </summary>
    private void ShowHide()
    {
        if (showCount > 0)
        {
            UIPageCtrl.Instance.ShowPage(nameof(LoadingPage));
        }
        else
        {
            showCount = 0;
            UIPageCtrl.Instance.HidePage("LoadingPage");
        }
    }


    public void AddHide()
    {
        showCount--;
        ShowHide();
    }

    public void ShowProgress(float progress)
    {
        _slider.value = progress;
    }
}
