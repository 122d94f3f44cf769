/*
 * Runs the main menu and the switch into gameplay. StartMenuSequence starts the menu music and
 * makes the panel visible and interactive. It then fades in the logo, start button and exit button
 * one after another, 0.4 s each. StartGame stops the music and hides the panel through alpha and
 * raycasts without deactivating it. It then shows the sidebar and gameplay and calls
 * QuestionManager.StartGame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MainMenuManager : MonoBehaviour
{
    public CanvasGroup mainMenuPanel;
    public GameObject gameplayRoot;
    public Game.Questions.QuestionManager questionManager;
    public GameObject sidebarPanelObject;
    public GameObject mainMenuPanelObject;

    public CanvasGroup gameLogoGroup;
    public CanvasGroup startButtonGroup;
    public CanvasGroup exitButtonGroup;

    private IEnumerator AnimateMenuButtons()
    {
        gameLogoGroup.gameObject.SetActive(true);
        yield return FadeInGroup(gameLogoGroup, 0.4f);

        startButtonGroup.gameObject.SetActive(true);
        yield return FadeInGroup(startButtonGroup, 0.4f);

        exitButtonGroup.gameObject.SetActive(true);
        yield return FadeInGroup(exitButtonGroup, 0.4f);
    }

    /// <summary>
    /// Mathf.Lerp clamps, so alpha stays within 0–1 even when t passes duration. The final
    /// assignment sets it to exactly 1.
    /// </summary>
    private IEnumerator FadeInGroup(CanvasGroup group, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            group.alpha = Mathf.Lerp(0f, 1f, t / duration);
            yield return null;
        }
        group.alpha = 1f;
    }

    public void StartMenuSequence()
    {
        AudioManager.Instance.PlayMenuMusic();

        mainMenuPanelObject.SetActive(true);  
        mainMenuPanel.alpha = 1f;
        mainMenuPanel.interactable = true;
        mainMenuPanel.blocksRaycasts = true;

        // These are set to zero before the coroutine starts, so no group shows at full alpha for a
        // frame.
        startButtonGroup.alpha = 0f;
        exitButtonGroup.alpha = 0f;
        gameLogoGroup.alpha = 0f;

        StartCoroutine(AnimateMenuButtons());
    }

    public void StartGame()
    {
        AudioManager.Instance.StopMenuMusic();

        mainMenuPanel.alpha = 0f;
        mainMenuPanel.interactable = false;
        mainMenuPanel.blocksRaycasts = false;
        sidebarPanelObject.SetActive(true);

        gameplayRoot.SetActive(true);
        questionManager.StartGame();
    }

    public void ExitGame()
    {
        Application.Quit();
        Debug.Log("Zamknięcie gry.");
    }
}
