/*
 * Runs one quiz game: it loads every question from a JSON text asset, picks one random question
 * per prize level, and plays each question through a chain of coroutines that animate panels, lock
 * an answer, reveal the result and move to a status screen, the next question or an end screen.
 * The shared state is gameQuestions, currentQuestionIndex, lastSafePrize and
 * availableAnswerIndices. Each answer either advances the index or ends the game, and ShowEndPanel
 * always hands control back to the main menu. The 50:50, phone and audience lifelines and the
 * exit-with-prize button read the same state and timing, and AudioManager.Instance is switched at
 * each step.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Video;

namespace Game.Questions
{
    /// <summary>
    /// StartGame must be called to begin a game. Most other entry points are the lifeline and
    /// answer button handlers, which assume a question is currently shown at currentQuestionIndex.
    /// </summary>
    public class QuestionManager : MonoBehaviour
    {
        /// <summary>
        /// Every question parsed from the JSON asset, across all prize values. It is replaced on
        /// each successful load.
        /// </summary>
        private List<Question> questions = new List<Question>();
        /// <summary>
        /// One question per prize level that had a match, in valueLevels order. A level with no
        /// matching question is skipped, so this list can be shorter than valueLevels, and the
        /// last-question and exit-prize logic then follow the shortened list.
        /// </summary>
        private List<Question> gameQuestions = new List<Question>();
        public GameObject gameplayRoot;
        public CanvasGroup mainMenuPanel;
        public CanvasGroup questionPanelGroup;
        public CanvasGroup questionImageGroup;
        public CanvasGroup questionTextGroup;
        public CanvasGroup[] answerGroups;
        public RectTransform titlePanelRect;
        public RectTransform answersPanelRect;
        public CanvasGroup titlePanelGroup;
        public CanvasGroup answersPanelGroup;
        public GameObject SidebarPanel;
        public MainMenuManager mainMenuManager;
        public SidebarManager sidebarManager;
        private Vector2 titleBasePosition;
        /// <summary>
        /// Prize levels in ascending order. Question i of a full game is worth valueLevels[i], and
        /// each level is matched exactly against Question.value.
        /// </summary>
        private int[] valueLevels = new int[] { 500, 1000, 2000, 5000, 10000, 20000, 40000, 75000, 125000, 250000, 500000, 1000000 };
        /// <summary>
        /// A correct answer to a question whose value equals this or guaranteed2 stores that value
        /// in lastSafePrize. Both numbers only take effect while they also appear in valueLevels.
        /// </summary>
        private int guaranteed1 = 1000;
        private int guaranteed2 = 40000;
        /// <summary>
        /// Button indices still shown for the current question: all four after ShowQuestion, or the
        /// correct one plus one wrong one after a 50:50. The phone and audience lifelines only
        /// consider these.
        /// </summary>
        private List<int> availableAnswerIndices = new List<int>();

        public CanvasGroup statusPanelGroup;
        public TMP_Text statusPanelText;
        public CanvasGroup endPanelGroup;
        public TMP_Text endPanelText;

        public TMP_Text questionText;
        public Button[] answerButtons;
        public Sprite[] defaultSprites;
        public Sprite[] selectedSprites;
        public Sprite[] correctSprites;

        /// <summary>
        /// Index into gameQuestions, not into valueLevels. It is advanced only after the status
        /// panel has finished.
        /// </summary>
        private int currentQuestionIndex = 0;
        /// <summary>
        /// What a wrong answer pays out: 0 until a guaranteed level is answered correctly, then
        /// that level's value.
        /// </summary>
        private int lastSafePrize = 0;

        public Button lifeline5050Button;
        public Button lifelineCallFriendButton;
        public Button lifelineAudienceButton;
        public CanvasGroup phoneDialogGroup;
        public TMP_Text phoneDialogText;

        public CanvasGroup audiencePanelGroup;
        public Image[] audienceBars;
        public TMP_Text[] audiencePercentTexts;

        public LifelineButton lifeline5050;
        public LifelineButton lifelineCallFriend;
        public LifelineButton lifelineAudience;
        public LifelineButton lifelineExit;
        public Button exitGameWithPrizeButton;

        public VideoPlayer phoneVideoPlayer;
        public RawImage phoneVideoRawImage;
        public CanvasGroup phoneVideoGroup;

        /// <summary>
        /// Read by the phone lifeline to choose how many answers the host says will be read out.
        /// </summary>
        public bool fiftyFiftyUsed = false;

        /// <summary>
        /// Resets all per-game state and hides every overlay before any question is loaded.
        /// Loading, selection and the first question must run in that order, because selection
        /// reads the loaded list and ShowQuestion reads the selection.
        /// </summary>
        public void StartGame()
        {
            currentQuestionIndex = 0;
            lastSafePrize = 0;
            fiftyFiftyUsed = false;

            endPanelGroup.alpha = 0f;
            endPanelGroup.interactable = false;
            endPanelGroup.blocksRaycasts = false;
            statusPanelGroup.alpha = 0f;
            statusPanelGroup.interactable = false;
            statusPanelGroup.blocksRaycasts = false;
            questionPanelGroup.alpha = 0f;
            questionPanelGroup.interactable = false;
            questionPanelGroup.blocksRaycasts = false;
            titlePanelGroup.alpha = 0f;
            titlePanelGroup.interactable = false;
            titlePanelGroup.blocksRaycasts = false;
            audiencePanelGroup.alpha = 0f;
            audiencePanelGroup.interactable = false;
            audiencePanelGroup.blocksRaycasts = false;
            phoneDialogGroup.alpha = 0f;
            phoneDialogGroup.interactable = false;
            phoneDialogGroup.blocksRaycasts = false;

            // Puts the title back at its base position in case the previous game ended while it
            // was slid up or down.
            titlePanelRect.anchoredPosition = titleBasePosition;

            lifeline5050Button.interactable = true;
            lifelineCallFriendButton.interactable = true;
            lifelineAudienceButton.interactable = true;

            // Clears four bars and their texts. This assumes audienceBars has at least four
            // entries, while the percent texts are checked against their array length.
            for (int i = 0; i < 4; i++)
            {
                audienceBars[i].fillAmount = 0f;
                if (audiencePercentTexts != null && i < audiencePercentTexts.Length)
                    audiencePercentTexts[i].text = "";
            }

            // Restores all four lifelines, including the exit one, to their default sprite,
            // interactable state and unit scale.
            ResetLifeline(lifeline5050);
            ResetLifeline(lifelineCallFriend);
            ResetLifeline(lifelineAudience);
            ResetLifeline(lifelineExit);

            exitGameWithPrizeButton.gameObject.SetActive(true);
            // Removing existing listeners first keeps repeated StartGame calls from stacking
            // OnExitWithPrize handlers on the same button.
            exitGameWithPrizeButton.onClick.RemoveAllListeners();
            exitGameWithPrizeButton.onClick.AddListener(OnExitWithPrize);

            // The phone video object is only activated again by PlayPhoneVideoBackground.
            phoneVideoGroup.gameObject.SetActive(false);

            LoadQuestionsFromJSON();
            SelectRandomQuestionsForGame();
            StartCoroutine(DelayAndShowFirstQuestion());
        }

        /// <summary>
        /// Loads "questions" from a Resources folder, with no file extension in the path, and
        /// parses it with JsonUtility. The JSON must match QuestionList's questions field.
        /// </summary>
        private void LoadQuestionsFromJSON()
        {
            TextAsset jsonText = Resources.Load<TextAsset>("questions");
            // On a missing asset only an error is logged, and questions keeps whatever it held
            // before, an empty list in a first game.
            if (jsonText != null)
            {
                QuestionList data = JsonUtility.FromJson<QuestionList>(jsonText.text);
                questions = data.questions;
            }
            else
            {
                Debug.LogError("❌ Nie znaleziono pliku questions.json w Resources/");
            }
        }

        /// <summary>
        /// Builds gameQuestions by walking valueLevels in order and drawing one question uniformly
        /// from those with exactly that value.
        /// </summary>
        private void SelectRandomQuestionsForGame()
        {
            gameQuestions.Clear();
            foreach (int val in valueLevels)
            {
                List<Question> matching = questions.FindAll(q => q.value == val);
                if (matching.Count > 0)
                {
                    // The int overload of Random.Range excludes the upper bound. With three
                    // questions worth 2000, rnd is 0, 1 or 2.
                    int rnd = Random.Range(0, matching.Count);
                    gameQuestions.Add(matching[rnd]);
                }
                else
                {
                    Debug.LogWarning($"⚠️ Brak pytań dla wartości {val}");
                }
            }
        }

        /// <summary>
        /// Sets up the question at currentQuestionIndex: audio, shuffled answers, button sprites
        /// and listeners, then starts the entry animation. It reassigns the question's answers and
        /// correctIndex in place, so every later reader sees button order.
        /// </summary>
        private void ShowQuestion()
        {
            // Stops any intro still playing from the previous question before a new one may start.
            AudioManager.Instance.introSource.Stop();

            Question q = gameQuestions[currentQuestionIndex];

            // Every level except 1000 gets its own intro. The level-500 background music keeps
            // running through the 1000 question, and a correct answer there stops it.
            if (q.value != 1000)
                AudioManager.Instance.PlayIntro(q.value);

            if (q.value == 500)
            {
                AudioManager.Instance.PlayBGM500();
            }

            // Re-shows all buttons, since a 50:50 on the previous question deactivated two of
            // them.
            foreach (var btn in answerButtons)
                btn.gameObject.SetActive(true);

            if (currentQuestionIndex >= gameQuestions.Count)
                return;

            q = gameQuestions[currentQuestionIndex];
            questionText.text = q.questionText;

            // Pairs each answer text with a flag marking the correct one, so the correct answer
            // can be found again after the shuffle.
            List<ShuffledAnswer> shuffled = new List<ShuffledAnswer>();
            for (int i = 0; i < q.answers.Length; i++)
            {
                shuffled.Add(new ShuffledAnswer
                {
                    text = q.answers[i],
                    isCorrect = (i == q.correctIndex)
                });
            }

            // Fisher–Yates shuffle: position i swaps with a random position from i to the end.
            // With four answers, i = 0 draws from 0..3, i = 1 from 1..3, and so on, so every order
            // is equally likely.
            for (int i = 0; i < shuffled.Count; i++)
            {
                ShuffledAnswer temp = shuffled[i];
                int rnd = Random.Range(i, shuffled.Count);
                shuffled[i] = shuffled[rnd];
                shuffled[rnd] = temp;
            }

            // correctIndex and answers are overwritten with the shuffled order, so from here on they
            // follow button order, not JSON order. The Question objects are re-read from JSON in every
            // StartGame, so the original order is back for the next game.
            q.correctIndex = shuffled.FindIndex(a => a.isCorrect);

            // Reads shuffled[i] and writes q.answers[i] for each button, so the question needs at
            // least as many answers as there are buttons. The sprite arrays are indexed by button,
            // too.
            for (int i = 0; i < answerButtons.Length; i++)
            {
                var textComp = answerButtons[i].GetComponentInChildren<TMP_Text>();
                textComp.text = shuffled[i].text;
                q.answers[i] = shuffled[i].text;
                textComp.color = Color.white;

                answerButtons[i].image.sprite = defaultSprites[i];
                answerButtons[i].interactable = true;

                // Each listener captures its own copy of the loop value. Capturing i directly
                // would make every button report the value i has after the loop ends.
                int index = i;
                answerButtons[i].onClick.RemoveAllListeners();
                answerButtons[i].onClick.AddListener(() => OnAnswerSelected(index));
            }

            // A new question starts with all four buttons available, clearing any 50:50
            // restriction from the previous one.
            availableAnswerIndices = new List<int> { 0, 1, 2, 3 };

            // Highlights the sidebar level for the question now being shown.
            sidebarManager.HighlightPrizeLevel(currentQuestionIndex);

            StartCoroutine(AnimatePanelsSequentially());
        }

        /// <summary>
        /// Title entry sequence. The title starts 300 units below titleBasePosition at 0.8 scale,
        /// eases up to the base in 0.5 s, then the image and text fade in. After a 2 s pause the
        /// title moves 140 units above the base, and only then does the answers panel appear.
        /// </summary>
        private IEnumerator AnimatePanelsSequentially()
        {

            Vector2 titleMiddlePos = titleBasePosition;
            Vector2 titleStartPos = titleMiddlePos - new Vector2(0f, 300f);
            Vector2 titleEndPos = titleMiddlePos + new Vector2(0f, 140f);

            // The answers panel is hidden and not clickable until the title has made room for it.
            titlePanelRect.anchoredPosition = titleStartPos;
            titlePanelRect.localScale = new Vector3(0.8f, 0.8f, 1f);

            titlePanelGroup.alpha = 1f;
            questionImageGroup.alpha = 0f;
            questionTextGroup.alpha = 0f;
            answersPanelGroup.alpha = 0f;
            answersPanelGroup.interactable = false;
            answersPanelGroup.blocksRaycasts = false;
            titlePanelRect.anchoredPosition = titleStartPos;

            // Each frame adds deltaTime and eases through SmoothStep. SmoothStep clamps, so an
            // overshoot on the last frame still lands exactly on the target.
            yield return new WaitForSeconds(0.5f);

            float t = 0f;
            float duration = 0.5f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float progress = Mathf.SmoothStep(0f, 1f, t / duration);
                titlePanelRect.anchoredPosition = Vector2.Lerp(titleStartPos, titleMiddlePos, progress);
                titlePanelRect.localScale = Vector3.Lerp(new Vector3(0.8f, 0.8f, 1), Vector3.one, progress);
                yield return null;
            }

            yield return FadeInGroup(questionImageGroup, 0.2f);

            yield return new WaitForSeconds(0.1f);
            yield return FadeInGroup(questionTextGroup, 0.2f);

            // Leaves the question on screen for 2 s before the answers are revealed.
            yield return new WaitForSeconds(2f);

            t = 0f;
            while (t < 0.3f)
            {
                t += Time.deltaTime;
                float progress = Mathf.SmoothStep(0f, 1f, t / 0.3f);
                titlePanelRect.anchoredPosition = Vector2.Lerp(titleMiddlePos, titleEndPos, progress);
                yield return null;
            }

            // The panel becomes clickable while every answer group is still at alpha 0. The groups
            // then fade in one by one in PlaySequentialIntro.
            answersPanelGroup.alpha = 1f;
            answersPanelGroup.interactable = true;
            answersPanelGroup.blocksRaycasts = true;
            foreach (var ag in answerGroups) ag.alpha = 0f;

            // Question music starts only for 500 and for values of 2000 and up. The 1000 question
            // relies on the background music already running.
            Question q = gameQuestions[currentQuestionIndex];
            if (q.value == 500 || q.value >= 2000)
            {
                AudioManager.Instance.PlayQuestion(q.value);
            }

            // The true argument skips the image and text fades already done above. Only the answer
            // groups fade, each taking 0.2 s followed by a 0.5 s gap.
            StartCoroutine(PlaySequentialIntro(true));
        }

        /// <summary>
        /// Fades the question, title and answers panels out together while sliding them down by
        /// slideDistance. It then puts back their original positions and scale and disables
        /// interaction, so the next AnimatePanelsSequentially starts from the layout positions.
        /// </summary>
        private IEnumerator AnimatePanelOut(float duration = 0.5f, float slideDistance = 300f)
        {
            RectTransform panelRT = questionPanelGroup.GetComponent<RectTransform>();

            Vector2 panelStartPos = panelRT.anchoredPosition;
            Vector2 panelEndPos = panelStartPos - new Vector2(0f, slideDistance);

            Vector2 titleStartPos = titlePanelRect.anchoredPosition;
            Vector2 titleEndPos = titleStartPos - new Vector2(0f, slideDistance);

            Vector2 answersStartPos = answersPanelRect.anchoredPosition;
            Vector2 answersEndPos = answersStartPos - new Vector2(0f, slideDistance);

            Vector3 startScale = Vector3.one;
            Vector3 endScale = Vector3.one;

            float startAlpha = 1f;
            float endAlpha = 0f;

            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float progress = Mathf.SmoothStep(0f, 1f, t / duration);

                float currentAlpha = Mathf.Lerp(startAlpha, endAlpha, progress);
                Vector3 currentScale = Vector3.Lerp(startScale, endScale, progress);

                questionPanelGroup.alpha = currentAlpha;
                titlePanelGroup.alpha = currentAlpha;
                answersPanelGroup.alpha = currentAlpha;

                titlePanelRect.localScale = currentScale;
                answersPanelRect.localScale = currentScale;

                panelRT.anchoredPosition = Vector2.Lerp(panelStartPos, panelEndPos, progress);
                titlePanelRect.anchoredPosition = Vector2.Lerp(titleStartPos, titleEndPos, progress);
                answersPanelRect.anchoredPosition = Vector2.Lerp(answersStartPos, answersEndPos, progress);

                yield return null;
            }

            // The alphas are forced to 0 after the loop, and the positions are restored only once
            // the panels are invisible, so the jump back is never seen.
            questionPanelGroup.alpha = 0f;
            titlePanelGroup.alpha = 0f;
            answersPanelGroup.alpha = 0f;

            panelRT.anchoredPosition = panelStartPos;
            titlePanelRect.anchoredPosition = titleStartPos;
            answersPanelRect.anchoredPosition = answersStartPos;

            titlePanelRect.localScale = startScale;
            answersPanelRect.localScale = startScale;

            questionPanelGroup.interactable = false;
            questionPanelGroup.blocksRaycasts = false;
            titlePanelGroup.interactable = false;
            titlePanelGroup.blocksRaycasts = false;
            answersPanelGroup.interactable = false;
            answersPanelGroup.blocksRaycasts = false;

            foreach (var ag in answerGroups)
                ag.alpha = 0f;
        }

        /// <summary>
        /// With skipText false, fades image and text first. Then it fades each answer group in
        /// array order with 0.2 s fades and 0.5 s gaps. Four groups take about 2.8 s.
        /// </summary>
        private IEnumerator PlaySequentialIntro(bool skipText = false)
        {
            if (!skipText)
            {
                yield return FadeInGroup(questionImageGroup, 0.2f);
                yield return new WaitForSeconds(0.1f);
                yield return FadeInGroup(questionTextGroup, 0.2f);
                yield return new WaitForSeconds(0.1f);
            }

            for (int i = 0; i < answerGroups.Length; i++)
            {
                yield return FadeInGroup(answerGroups[i], 0.2f);
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Linear fade from 0 to 1 over duration seconds of frame time.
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
            // With a zero or negative duration the loop is skipped and the group jumps straight to
            // fully visible.
            group.alpha = 1f;
        }

        /// <summary>
        /// Locks the chosen answer. All buttons are disabled at once, so a second click cannot
        /// start another reveal, and the result is shown after 5 s.
        /// </summary>
        private void OnAnswerSelected(int selectedIndex)
        {
            AudioManager.Instance.StopQuestionAudio();

            foreach (var btn in answerButtons)
                btn.interactable = false;

            answerButtons[selectedIndex].image.sprite = selectedSprites[selectedIndex];
            answerButtons[selectedIndex].GetComponentInChildren<TMP_Text>().color = Color.black;

            Question q = gameQuestions[currentQuestionIndex];
            AudioManager.Instance.PlayAnswerLock(q.value);

            // selectedIndex is a button index, and it matches q.correctIndex because ShowQuestion
            // rewrote correctIndex to button order.
            StartCoroutine(ShowCorrectAnswerAfterDelay(gameQuestions[currentQuestionIndex], selectedIndex, 5f));
        }

        /// <summary>
        /// Waits out the lock-in delay, then either advances to the next question or ends the game.
        /// The question is re-read from gameQuestions after the wait, so the argument is only used
        /// until then.
        /// </summary>
        private IEnumerator ShowCorrectAnswerAfterDelay(Question q, int selectedIndex, float delay)
        {
            AudioManager.Instance.StopQuestionAudio();
            yield return new WaitForSeconds(delay);

            q = gameQuestions[currentQuestionIndex];
            bool correct = (selectedIndex == q.correctIndex);
            // With 12 questions, only index 11 counts as last. A correct answer there goes
            // straight to the end panel instead of the status panel.
            bool isLastQuestion = (currentQuestionIndex >= gameQuestions.Count - 1);
            if (correct)
            {
                // Worked example: a correct 1000 sets lastSafePrize to 1000. A later correct 40000
                // raises it to 40000.
                if (q.value == guaranteed1 || q.value == guaranteed2)
                    lastSafePrize = q.value;

                // Ends the background music started at the 500 question, which ran through the
                // first two levels.
                if (q.value == 1000)
                {
                    AudioManager.Instance.StopBGM();
                }

                AudioManager.Instance.PlayCorrectAnswer(q.value);
                answerButtons[selectedIndex].image.sprite = correctSprites[selectedIndex];
                answerButtons[selectedIndex].GetComponentInChildren<TMP_Text>().color = Color.white;
                Debug.Log("✅ Poprawna odpowiedź!");

                yield return new WaitForSeconds(2f);

                // The panels are fully faded out before either the status panel or the end panel
                // appears.
                yield return StartCoroutine(AnimatePanelOut());

                if (isLastQuestion)
                {
                    yield return StartCoroutine(ShowEndPanel(q.value));
                }
                else
                {
                    // The index is advanced only after the status panel finishes, because
                    // ShowStatusPanel passes currentQuestionIndex to the sidebar and expects the
                    // answered question's index.
                    yield return StartCoroutine(ShowStatusPanel(q.value));
                    currentQuestionIndex++;
                    ShowQuestion();
                }
            }
            else
            {
                AudioManager.Instance.StopBGM();
                AudioManager.Instance.PlayWrongAnswer(q.value);

                // The correct button is shown in its correct sprite, so the player sees the right
                // answer next to the locked wrong one.
                answerButtons[q.correctIndex].image.sprite = correctSprites[q.correctIndex];
                answerButtons[q.correctIndex].GetComponentInChildren<TMP_Text>().color = Color.white;
                Debug.Log("❌ Zła odpowiedź!");

                yield return new WaitForSeconds(2f);
                // Wrong answers pay the last guaranteed level. For example, missing the 20000
                // question after passing 1000 pays 1000, and missing before 1000 pays 0.
                int earned = lastSafePrize;

                yield return StartCoroutine(AnimatePanelOut());

                yield return StartCoroutine(ShowEndPanel(earned));
                Debug.Log("🏁 KONIEC GRY – zakończono po błędzie.");
            }
        }

        /// <summary>
        /// Shows the amount just won: it rises 100 units into place while fading in over 0.5 s,
        /// holds for 4 s and fades out over 0.5 s. After 1 s more it updates the sidebar. The
        /// caller waits for all of this.
        /// </summary>
        private IEnumerator ShowStatusPanel(int amount)
        {
            RectTransform rt = statusPanelGroup.GetComponent<RectTransform>();

            // The layout position is the end point, and the panel starts 100 units below it.
            Vector2 endPos = rt.anchoredPosition;
            Vector2 startPos = endPos - new Vector2(0f, 100f);

            Vector3 startScale = Vector3.one;
            Vector3 endScale = Vector3.one;

            statusPanelGroup.alpha = 0f;
            rt.anchoredPosition = startPos;
            rt.localScale = startScale;
            statusPanelGroup.interactable = true;
            statusPanelGroup.blocksRaycasts = true;

            // n0 prints the integer with the current culture's group separators and no decimals,
            // followed by the currency suffix.
            statusPanelText.text = $"{amount:n0} zł";

            float t = 0f;
            float duration = 0.5f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float progress = Mathf.SmoothStep(0f, 1f, t / duration);
                statusPanelGroup.alpha = progress;
                rt.anchoredPosition = Vector2.Lerp(startPos, endPos, progress);
                rt.localScale = Vector3.Lerp(startScale, endScale, progress);
                yield return null;
            }

            statusPanelGroup.alpha = 1f;

            yield return new WaitForSeconds(4f);

            float ts = 0f;
            float fadeDuration = 0.5f;
            while (ts < fadeDuration)
            {
                ts += Time.deltaTime;
                statusPanelGroup.alpha = Mathf.Lerp(1f, 0f, ts / fadeDuration);
                yield return null;
            }
            statusPanelGroup.alpha = 0f;
            statusPanelGroup.interactable = false;
            statusPanelGroup.blocksRaycasts = false;

            yield return new WaitForSeconds(1f);
            // Runs before the caller increments currentQuestionIndex, so the diamond is placed for
            // the question just answered.
            sidebarManager.ShowDiamond(currentQuestionIndex);

            if (currentQuestionIndex < gameQuestions.Count)
            {
                sidebarManager.HighlightPrizeLevel(currentQuestionIndex);
            }
            else
            {
                Debug.Log("🏁 Ostatnie pytanie – pokazuję ekran końcowy");
                yield return StartCoroutine(ShowEndPanel(amount));
            }
        }

        /// <summary>
        /// Shows the final amount, holds it, fades out and then tears the game view down and
        /// reopens the main menu. Every way of ending a game passes through here.
        /// </summary>
        private IEnumerator ShowEndPanel(int earned)
        {
            RectTransform rt = endPanelGroup.GetComponent<RectTransform>();

            Vector2 endPos = rt.anchoredPosition;
            Vector2 startPos = endPos - new Vector2(0f, 100f);

            Vector3 startScale = Vector3.one;
            Vector3 endScale = Vector3.one;

            endPanelGroup.alpha = 0f;
            rt.anchoredPosition = startPos;
            rt.localScale = startScale;
            endPanelGroup.interactable = true;
            endPanelGroup.blocksRaycasts = true;

            // earned comes from the caller: the top question's value, lastSafePrize after a wrong
            // answer, or the previous level's value on exit.
            endPanelText.text = $"{earned:n0} zł";

            float t = 0f;
            float duration = 0.5f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float progress = Mathf.SmoothStep(0f, 1f, t / duration);
                endPanelGroup.alpha = progress;
                rt.anchoredPosition = Vector2.Lerp(startPos, endPos, progress);
                rt.localScale = Vector3.Lerp(startScale, endScale, progress);
                yield return null;
            }

            endPanelGroup.alpha = 1f;
            rt.anchoredPosition = endPos;
            rt.localScale = endScale;
            endPanelGroup.alpha = 1f;

            // The hold is chosen by the value of the question at currentQuestionIndex, not by
            // earned. Any game ending on the 1000000 question holds 19 s, and every other game
            // holds 5 s.
            if (gameQuestions[currentQuestionIndex].value == 1000000)
                yield return new WaitForSeconds(19f);
            else
                yield return new WaitForSeconds(5f);

            float fadeDuration = 0.5f;
            float ts = 0f;
            float startAlpha = 1f;
            while (ts < fadeDuration)
            {
                ts += Time.deltaTime;
                endPanelGroup.alpha = Mathf.Lerp(startAlpha, 0f, ts / fadeDuration);
                yield return null;
            }

            endPanelGroup.alpha = 0f;
            endPanelGroup.interactable = false;
            endPanelGroup.blocksRaycasts = false;

            yield return new WaitForSeconds(1f);
            // Sound effects are stopped only after the end panel has faded.
            AudioManager.Instance.StopAllSFX();
            exitGameWithPrizeButton.gameObject.SetActive(false);
            SidebarPanel.SetActive(false);

            // Hides the gameplay and hands control to the main menu, whose own sequence is started
            // here.
            gameplayRoot.SetActive(false);
            mainMenuManager.mainMenuPanelObject.SetActive(true);
            mainMenuManager.StartMenuSequence();

            mainMenuPanel.alpha = 1f;
            mainMenuPanel.interactable = true;
            mainMenuPanel.blocksRaycasts = true;
            mainMenuPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Defers the first ShowQuestion to the end of the current frame, after StartGame has
        /// returned.
        /// </summary>
        private IEnumerator DelayAndShowFirstQuestion()
        {
            yield return new WaitForEndOfFrame();
            ShowQuestion();
        }

        /// <summary>
        /// The 50:50 button handler. It returns without effect when no question is loaded.
        /// </summary>
        public void UseLifeline5050()
        {
            if (currentQuestionIndex >= gameQuestions.Count) return;
            StartCoroutine(Use5050WithVisual());
        }

        /// <summary>
        /// After a 1 s delay, hides two wrong answers, keeping the correct one and one random wrong
        /// one. Worked example: correct = 2 leaves wrong {0, 1, 3}; if 3 is drawn,
        /// availableAnswerIndices becomes {2, 3} and buttons 0 and 1 are deactivated.
        /// </summary>
        private IEnumerator Use5050WithVisual()
        {
            if (currentQuestionIndex >= gameQuestions.Count) yield break;

            // The button is disabled before the delay, so the lifeline cannot be triggered twice
            // while it waits.
            lifeline5050.buttonImage.sprite = lifeline5050.chooseSprite;
            lifeline5050.button.interactable = false;

            yield return new WaitForSeconds(1f);

            Question q = gameQuestions[currentQuestionIndex];
            int correct = q.correctIndex;

            List<int> incorrectIndices = new List<int>();
            for (int i = 0; i < q.answers.Length; i++)
            {
                if (i != correct)
                    incorrectIndices.Add(i);
            }

            // The correct index is stored first, so after a 50:50 availableAnswerIndices[0] is
            // always the correct answer. The phone lifeline's guess line reads the letters in that
            // order.
            int keptIncorrect = incorrectIndices[Random.Range(0, incorrectIndices.Count)];
            availableAnswerIndices = new List<int> { correct, keptIncorrect };

            // Loops over four buttons, so answerButtons needs at least four entries here.
            for (int i = 0; i < 4; i++)
                if (!availableAnswerIndices.Contains(i))
                    answerButtons[i].gameObject.SetActive(false);

            AudioManager.Instance.Play5050Sound();

            lifeline5050.buttonImage.sprite = lifeline5050.usedSprite;
            // From now on, for the rest of this game, the phone dialogue says fewer answers will
            // be read out.
            fiftyFiftyUsed = true;
        }

        /// <summary>
        /// Stops the question audio, starts the phone timer video and picks the friend's suggestion
        /// before the dialogue starts. The dialogue coroutine shows the suggestion at its end.
        /// </summary>
        public void UseLifelineCallFriend()
        {
            if (currentQuestionIndex >= gameQuestions.Count) return;

            AudioManager.Instance.StopBGM();
            AudioManager.Instance.StopQuestionAudio();

            lifelineCallFriend.buttonImage.sprite = lifelineCallFriend.chooseSprite;
            lifelineCallFriend.button.interactable = false;

            PlayPhoneVideoBackground();

            Question q = gameQuestions[currentQuestionIndex];
            int suggestedIndex;

            // Random.value below 0.8 gives the correct answer about 80% of the time. Otherwise the
            // friend names a random wrong answer that is still shown.
            if (Random.value < 0.8f && availableAnswerIndices.Contains(q.correctIndex))
            {
                suggestedIndex = q.correctIndex;
            }
            else
            {
                List<int> badChoices = new List<int>();
                foreach (int idx in availableAnswerIndices)
                {
                    if (idx != q.correctIndex)
                    {
                        badChoices.Add(idx);
                    }
                }
                // If no wrong answer is still available, the friend falls back to the correct one.
                suggestedIndex = badChoices.Count > 0
                    ? badChoices[Random.Range(0, badChoices.Count)]
                    : q.correctIndex;
            }

            // Converts a button index to its letter: 0 is 'A' and 2 is 'C'. Letters follow button
            // order because the shuffle remapped correctIndex.
            char suggestedLetter = (char)('A' + suggestedIndex);

            StartCoroutine(HandleCallFriendSequence(q, suggestedLetter));
        }

        /// <summary>
        /// Plays the scripted call in timed steps: three opening lines of 4 s each, the question
        /// with the shown answers for 6 s, four thinking lines of 4 s each and two final lines of 3
        /// s each, about 40 s in all. It then waits for the video to stop before resuming music and
        /// hiding the overlays.
        /// </summary>
        private IEnumerator HandleCallFriendSequence(Question question, char suggestedLetter)
        {
            // Which count phrase the host uses depends only on whether the 50:50 has been used.
            string introFriendPhrase = fiftyFiftyUsed ? "dwie" : "cztery";
            string[] dialogs = new string[]
            {
                "Halo, tu prowadzący. Słyszysz mnie?",
                "Za chwilę usłyszysz pytanie oraz " + introFriendPhrase + " możliwe odpowiedzi.",
                "Masz 30 sekund na udzielenie odpowiedzi. Gotowy? Zaczynamy!"
            };

            phoneDialogGroup.alpha = 1;
            phoneDialogGroup.interactable = true;
            phoneDialogGroup.blocksRaycasts = true;

            foreach (string line in dialogs)
            {
                phoneDialogText.text = "";
                phoneDialogText.text = line;
                yield return new WaitForSeconds(4f);
            }

            phoneDialogText.text = "";
            phoneDialogText.text = question.questionText + "\n\n";
            // Only answers still shown are read out, so answers removed by a 50:50 are not heard.
            // Blank answer texts are skipped as well.
            foreach (int i in availableAnswerIndices)
            {
                if (!string.IsNullOrWhiteSpace(question.answers[i]))
                {
                    phoneDialogText.text += $"{(char)('A' + i)}: {question.answers[i]}\n";
                }
            }

            yield return new WaitForSeconds(6f);

            // The middle line names the first two available letters. After a 50:50 the first of
            // them is the correct one.
            string[] thoughtLines = new string[]
            {
                "Hmm... trudne pytanie.",
                "Zastanówmy się...",
                (availableAnswerIndices.Count >= 2
                    ? $"To może być {(char)('A' + availableAnswerIndices[0])}... albo {(char)('A' + availableAnswerIndices[1])}?"
                    : availableAnswerIndices.Count == 1
                        ? $"Nie jestem pewien, ale może {(char)('A' + availableAnswerIndices[0])}?"
                        : "Trudno powiedzieć..."),
                "Mam przeczucie, ale nie jestem pewien..."
            };

            foreach (string line in thoughtLines)
            {
                phoneDialogText.text = "";
                phoneDialogText.text += "\n" + line;
                yield return new WaitForSeconds(4f);
            }

            // Both final lines name the letter chosen in UseLifelineCallFriend. They show only
            // after every earlier line has run.
            string[] finalLines = new string[]
            {
                $"Na koniec... myślę, że to odpowiedź {suggestedLetter}.",
                $"Tak, postawiłbym na {suggestedLetter}."
            };

            foreach (string line in finalLines)
            {
                phoneDialogText.text = "";
                phoneDialogText.text += "\n" + line;
                yield return new WaitForSeconds(3f);
            }

            // The video does not loop, so isPlaying turns false when it ends. The call screen
            // stays up until the video is over, even after the text has finished.
            yield return new WaitUntil(() => !phoneVideoPlayer.isPlaying);
            Question q = gameQuestions[currentQuestionIndex];

            // Values 500 and 1000 have no separate question track, so the background music is
            // restarted. Other levels resume their question audio.
            if (q.value == 500 || q.value == 1000)
                AudioManager.Instance.PlayBGM500();
            else
                AudioManager.Instance.PlayQuestion(gameQuestions[currentQuestionIndex].value);

            phoneDialogGroup.alpha = 0;
            phoneDialogGroup.interactable = false;
            phoneDialogGroup.blocksRaycasts = false;
            phoneVideoGroup.alpha = 0;
            phoneVideoGroup.gameObject.SetActive(false);
            lifelineCallFriend.buttonImage.sprite = lifelineCallFriend.usedSprite;
        }

        private int GetRandomIncorrectIndex(Question q)
        {
            List<int> candidates = new List<int>();
            for (int i = 0; i < 4; i++)
                if (i != q.correctIndex)
                    candidates.Add(i);

            return candidates[Random.Range(0, candidates.Count)];
        }

        /// <summary>
        /// Builds one vote split that totals 100, then starts the sound, the bar animation and the
        /// panel display in the same frame.
        /// </summary>
        public void UseLifelineAudience()
        {
            if (currentQuestionIndex >= gameQuestions.Count) return;
            AudioManager.Instance.StopBGM();
            AudioManager.Instance.StopQuestionAudio();

            int correct = gameQuestions[currentQuestionIndex].correctIndex;
            int[] votes = new int[4];
            int remaining = 100;

            // The int Random.Range excludes 70, so the correct answer gets 50–69. That leaves
            // 31–50 for the rest. For example, 60 leaves 40; after a 50:50 the single wrong answer
            // takes all 40, and removed answers stay at 0.
            votes[correct] = Random.Range(50, 70);
            remaining -= votes[correct];
            // Only the wrong answers still shown (after a 50:50, one) get votes.
            List<int> incorrect = new List<int>();
            foreach (int i in availableAnswerIndices)
                if (i != correct) incorrect.Add(i);

            foreach (int i in incorrect)
            {
                // Each wrong answer takes 0..remaining, and remaining shrinks each time, so the
                // total never goes above 100; the last takes what is left, so it comes to 100.
                // With 40 left, the first might take 15, leaving 25 for the next.
                int share = i == incorrect[incorrect.Count - 1] ? remaining : remaining > 0 ? Random.Range(0, remaining + 1) : 0;
                votes[i] = share;
                remaining -= share;
            }
            AudioManager.Instance.PlayAudienceSound();
            StartCoroutine(AnimateAudienceBars(votes));
            // The panel is held for 14 s: 9 s of wave animation plus 0.5 s settling leaves about
            // 4.5 s to read the final result.
            StartCoroutine(HandleLifelineVisual(lifelineAudience, audiencePanelGroup));
        }

        /// <summary>
        /// Shows a 9 s wave on four bars, then eases each bar to its vote share and restores the
        /// question music. The percentages are written when the easing starts.
        /// </summary>
        private IEnumerator AnimateAudienceBars(int[] targetVotes)
        {
            float animationTime = 9f;
            float elapsed = 0f;
            float waveFrequency = 4f;
            float maxHeight = 0.8f;

            for (int i = 0; i < 4; i++)
            {
                audienceBars[i].fillAmount = 0f;
                if (audiencePercentTexts[i] != null)
                    audiencePercentTexts[i].text = "";
            }

            while (elapsed < animationTime)
            {
                elapsed += Time.deltaTime;
                for (int i = 0; i < 4; i++)
                {
                    // Each bar follows |sin((elapsed + i) × 4)| × 0.8, so it stays at or below
                    // 0.8, and the per-bar offset i keeps the bars out of step.
                    float value = Mathf.Abs(Mathf.Sin((elapsed + i) * waveFrequency)) * maxHeight;
                    audienceBars[i].fillAmount = value;
                }
                yield return null;
            }

            for (int i = 0; i < 4; i++)
            {
                // Each bar eases in its own coroutine, all in parallel. 35 votes become a fill of
                // 0.35.
                StartCoroutine(AnimateAudienceBar(audienceBars[i], targetVotes[i] / 100f));
                if (audiencePercentTexts[i] != null)
                    audiencePercentTexts[i].text = $"{targetVotes[i]}%";
            }
            // Restores music the same way as after the phone call: background music for 500 and
            // 1000, question audio otherwise.
            Question q = gameQuestions[currentQuestionIndex];

            if (q.value == 500 || q.value == 1000)
                AudioManager.Instance.PlayBGM500();
            else
                AudioManager.Instance.PlayQuestion(gameQuestions[currentQuestionIndex].value);
        }

        private IEnumerator ShowDialog(CanvasGroup group)
        {
            group.alpha = 1;
            group.interactable = true;
            group.blocksRaycasts = true;
            yield return new WaitForSeconds(5f);
            group.alpha = 0;
            group.interactable = false;
            group.blocksRaycasts = false;
        }

        /// <summary>
        /// Eases one bar from its current fill to targetFill over 0.5 s, starting from wherever the
        /// wave left it, and ends exactly on the target.
        /// </summary>
        private IEnumerator AnimateAudienceBar(Image bar, float targetFill)
        {
            float startFill = bar.fillAmount;
            float t = 0f;
            float duration = 0.5f;

            while (t < duration)
            {
                t += Time.deltaTime;
                float progress = Mathf.SmoothStep(0f, 1f, t / duration);
                bar.fillAmount = Mathf.Lerp(startFill, targetFill, progress);
                yield return null;
            }

            bar.fillAmount = targetFill;
        }

        /// <summary>
        /// Shows a lifeline's dialog group for a fixed time while the button shows its chosen
        /// sprite and stays disabled. At the end the used sprite is set.
        /// </summary>
        private IEnumerator HandleLifelineVisual(LifelineButton lifeline, CanvasGroup dialogGroup)
        {
            lifeline.buttonImage.sprite = lifeline.chooseSprite;
            lifeline.button.interactable = false;

            dialogGroup.alpha = 1;
            dialogGroup.interactable = true;
            dialogGroup.blocksRaycasts = true;
            if (lifeline == lifelineAudience)
                yield return new WaitForSeconds(14f);
            else
                yield return new WaitForSeconds(5f);

            dialogGroup.alpha = 0;
            dialogGroup.interactable = false;
            dialogGroup.blocksRaycasts = false;

            lifeline.buttonImage.sprite = lifeline.usedSprite;
        }

        /// <summary>
        /// Restores a lifeline button to its default look, interactable state and unit scale.
        /// </summary>
        private void ResetLifeline(LifelineButton lifeline)
        {
            lifeline.buttonImage.sprite = lifeline.defaultSprite;
            lifeline.button.interactable = true;
            lifeline.button.transform.localScale = Vector3.one;
        }
        /// <summary>
        /// Lets the player leave with the value of the last question answered correctly, after the
        /// correct answer is revealed.
        /// </summary>
        private void OnExitWithPrize()
        {
            // On the first question nothing has been won, so the click does nothing.
            if (currentQuestionIndex == 0)
                return;

            // This pays the previous question's value, not lastSafePrize. With all 12 levels
            // present, leaving at index 4 (10000) pays gameQuestions[3].value, 5000.
            int earned = gameQuestions[currentQuestionIndex - 1].value;
            Question q = gameQuestions[currentQuestionIndex];

            lifelineExit.buttonImage.sprite = lifelineExit.chooseSprite;

            StartCoroutine(ExitSequenceWithAnswerReveal(q, earned));
        }

        /// <summary>
        /// Reveals the correct answer of the question being left, then runs the same panel-out and
        /// end-panel steps as the other endings.
        /// </summary>
        private IEnumerator ExitSequenceWithAnswerReveal(Question question, int earned)
        {
            int correct = question.correctIndex;

            // The range check skips the reveal when correctIndex is not a valid button index, for
            // example −1 when no answer was flagged correct.
            if (correct >= 0 && correct < answerButtons.Length)
            {
                answerButtons[correct].image.sprite = correctSprites[correct];
                answerButtons[correct].GetComponentInChildren<TMP_Text>().color = Color.white;
            }
            yield return new WaitForSeconds(2f);
            yield return StartCoroutine(AnimatePanelOut());

            yield return StartCoroutine(ShowEndPanel(earned));
        }

        /// <summary>
        /// Starts the phone timer video from StreamingAssets. Playback waits for preparation in
        /// WaitAndPlayPhoneVideo.
        /// </summary>
        public void PlayPhoneVideoBackground()
        {
            string videoPath = Path.Combine(Application.streamingAssetsPath, "FriendTimer.mp4");
            // Converts any backslashes from Path.Combine into forward slashes before the path is
            // used as the player's url.
            videoPath = videoPath.Replace("\\", "/");

            phoneVideoPlayer.url = videoPath;
            // Non-looping playback is what lets HandleCallFriendSequence's wait on isPlaying end.
            phoneVideoPlayer.isLooping = false;
            phoneVideoGroup.gameObject.SetActive(true);
            phoneVideoGroup.alpha = 1;
            phoneVideoPlayer.Prepare();

            StartCoroutine(WaitAndPlayPhoneVideo());
        }

        /// <summary>
        /// Polls each frame until the player is prepared, then shows its target texture and plays
        /// the video. It hides the video after its length, which VideoPlayer gives in seconds.
        /// </summary>
        private IEnumerator WaitAndPlayPhoneVideo()
        {
            while (!phoneVideoPlayer.isPrepared)
                yield return null;

            // The raw image displays the player's render texture, so a target texture must be
            // assigned on the player.
            phoneVideoRawImage.texture = phoneVideoPlayer.targetTexture;
            phoneVideoGroup.alpha = 1;
            phoneVideoGroup.gameObject.SetActive(true);
            phoneVideoPlayer.Play();
            yield return new WaitForSeconds((float)phoneVideoPlayer.length);

            phoneVideoGroup.alpha = 0;
            phoneVideoGroup.gameObject.SetActive(false);
        }
    }
}
