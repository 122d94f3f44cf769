/*
 * Drives the prize-ladder sidebar: a highlight bar that slides between levels and diamond images
 * that mark levels. Start records the highlight's scene position as the base and hides all
 * diamonds. HighlightPrizeLevel places the highlight highlightYOffset units per level above that
 * base. It shows normal diamonds below the level and the glow diamond at it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class SidebarManager : MonoBehaviour
{
    [Header("Poziomy")]
    public TextMeshProUGUI[] prizeTexts;

    [Header("Diamenty")]
    public Image[] diamondSpritesNormal;
    public Image[] diamondSpritesGlow;

    [Header("Podświetlenie")]
    public RectTransform prizeHighlight;
    public Vector2 highlightStartPosition;
    
    
    public float highlightMoveDuration = 0.4f;

    [Header("Przesuwanie highlighta")]
    public float highlightYOffset = 55.7092f; 

    private int currentIndex = -1;

    void Start()
    {
        if (prizeHighlight != null)
        {
            // Replaces any Inspector value, so level offsets are measured from the highlight's
            // starting scene position.
            highlightStartPosition = prizeHighlight.anchoredPosition;
            prizeHighlight.anchoredPosition = highlightStartPosition;
            prizeHighlight.gameObject.SetActive(true);
        }

        // diamondSpritesGlow uses the same index, so it needs at least as many entries as
        // diamondSpritesNormal.
        for (int i = 0; i < diamondSpritesNormal.Length; i++)
        {
            if (diamondSpritesNormal[i] != null) diamondSpritesNormal[i].gameObject.SetActive(false);
            if (diamondSpritesGlow[i] != null) diamondSpritesGlow[i].gameObject.SetActive(false);
        }
    }

    public void HighlightPrizeLevel(int levelIndex)
    {
        currentIndex = levelIndex;

        if (prizeHighlight != null)
        {
            // With the default offset, levelIndex 3 gives the start y plus 167.1276.
            Vector2 targetPos = highlightStartPosition + new Vector2(0f, highlightYOffset * levelIndex);
            StartCoroutine(MoveHighlightTo(targetPos));
        }

        // For levelIndex 2, diamonds 0 and 1 show normal, 2 shows glow, and the rest stay hidden.
        for (int i = 0; i < diamondSpritesNormal.Length; i++)
        {
            if (diamondSpritesNormal[i] != null) diamondSpritesNormal[i].gameObject.SetActive(false);
            if (diamondSpritesGlow[i] != null) diamondSpritesGlow[i].gameObject.SetActive(false);

            if (i == levelIndex)
            {
                if (diamondSpritesGlow[i] != null)
                    diamondSpritesGlow[i].gameObject.SetActive(true);
            }
            else if (i < levelIndex)
            {
                if (diamondSpritesNormal[i] != null)
                    diamondSpritesNormal[i].gameObject.SetActive(true);
            }
        }
    }

    public void ShowDiamond(int index)
    {
        if (index >= 0 && index < diamondSpritesNormal.Length && diamondSpritesNormal[index] != null)
        {
            diamondSpritesNormal[index].gameObject.SetActive(true);
        }
    }

    private IEnumerator MoveHighlightTo(Vector2 targetPosition)
    {
        if (!prizeHighlight.gameObject.activeSelf)
            prizeHighlight.gameObject.SetActive(true);

        // The move starts from the current position and eases with SmoothStep. The last line lands
        // exactly on the target.
        Vector2 start = prizeHighlight.anchoredPosition;
        float t = 0f;

        while (t < highlightMoveDuration)
        {
            t += Time.deltaTime;
            float lerped = Mathf.SmoothStep(0f, 1f, t / highlightMoveDuration);
            prizeHighlight.anchoredPosition = Vector2.Lerp(start, targetPosition, lerped);
            yield return null;
        }

        prizeHighlight.anchoredPosition = targetPosition;
    }
}
