/*
 * Plays the intro video from StreamingAssets, then shows the main menu. Start hides the menu and
 * gameplay and prepares the video. Once it is prepared, a coroutine plays it and checks each frame
 * until the video ends or a key or left click skips it. The coroutine then stops and hides the
 * player and calls MainMenuManager.StartMenuSequence.
 */
using UnityEngine;
using UnityEngine.Video;
using System.Collections;
using System.IO;

public class IntroController : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    public GameObject gameplayRoot;
    public GameObject mainMenuPanelObject;
    public MainMenuManager mainMenuManager;

    private bool introSkipped = false;
    private bool introFinished = false;

    void Start()
    {
        mainMenuPanelObject.SetActive(false);
        gameplayRoot.SetActive(false);

        videoPlayer.loopPointReached += OnIntroFinished;

        // Backslashes are replaced with forward slashes because this path is used as a URL.
        string url = Path.Combine(Application.streamingAssetsPath, "Intro.mp4").Replace("\\", "/");
        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = url;

        videoPlayer.prepareCompleted += OnVideoPrepared;
        // Preparation runs asynchronously, so playback starts only from OnVideoPrepared.
        videoPlayer.Prepare();
    }

    void OnIntroFinished(VideoPlayer vp)
    {
        Debug.Log("✅ Intro zakończone naturalnie");
        introFinished = true;
    }

    void OnVideoPrepared(VideoPlayer vp)
    {
        Debug.Log("🎬 Intro gotowe — start odtwarzania");
        StartCoroutine(PlayAndWaitForEnd());
    }

    IEnumerator PlayAndWaitForEnd()
    {
        Debug.Log("▶️ Rozpoczynam intro lub skip");
        videoPlayer.Play();

        while (!introSkipped && !introFinished)
        {
            if (Input.anyKeyDown || Input.GetMouseButtonDown(0))
            {
                Debug.Log("⏩ Intro pominięte");
                introSkipped = true;
                break;
            }

            yield return null;
        }

        Debug.Log("🛑 Intro zakończone lub pominięte");
        videoPlayer.Stop();
        videoPlayer.targetCamera = null;
        // Switching to APIOnly with no camera keeps the stopped video from drawing over the menu.
        videoPlayer.renderMode = VideoRenderMode.APIOnly;

        if (mainMenuPanelObject != null)
        {
            Debug.Log("✅ Aktywuję menu");
            mainMenuPanelObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning("⚠️ mainMenuPanelObject nieprzypisany!");
        }

        mainMenuManager.StartMenuSequence(); // animacja przycisków
        videoPlayer.gameObject.SetActive(false);
    }
}
