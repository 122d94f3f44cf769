/*
 * Plays whole games in the scene that Host.Build makes. Each test builds a fresh scene in the
 * constructor and captures everything the stubs write to the console. It then presses buttons by
 * name and steps the engine in frames of 1/60 s. Assertions read the captured log lines, the state
 * of the components the host wired (alpha, activeSelf, sprites, texts) and the question file,
 * which tells a test which answer is correct for the question on screen. Each Run length sets how
 * far game time moves before the next check, so the assertions depend on the game's own timings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Game.Questions;
using TMPro;
using UnityEngine;
using Xunit;

// The engine and AudioManager.Instance are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the scene that example/ builds, stepping the engine by 1/60 s and pressing buttons by name.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// The same twelve prizes as in Host; Values[level] is the question value at that zero-based
    /// level.
    /// </summary>
    private static readonly int[] Values = { 500, 1000, 2000, 5000, 10000, 20000, 40000, 75000, 125000, 250000, 500000, 1000000 };
    /// <summary>
    /// Read once when the class loads, from Resources/questions.json beside the test binaries.
    /// Shown finds the on-screen question by its text, so the lookups assume each question text
    /// appears once; a text not in the file makes Shown null.
    /// </summary>
    private static readonly QuestionList QuestionsFile =
        JsonUtility.FromJson<QuestionList>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "questions.json")));

    private readonly TextWriter console = Console.Out;
    /// <summary>
    /// Every stub line ("♪ [source] clip", "[name] text", "[name] on" or "off") lands here for the
    /// test to search; Dispose puts the real console back.
    /// </summary>
    private readonly StringWriter log = new StringWriter();
    private readonly Host host;

    public GameTests()
    {
        Console.SetOut(log);
        // Cleared before Build so that a manager from an earlier test's scene is not left in the
        // static field.
        AudioManager.Instance = null;
        host = Host.Build();
    }

    public void Dispose() => Console.SetOut(console);

    private QuestionManager Game => host.game;
    private string Log => log.ToString();
    private Question Shown => QuestionsFile.questions.Find(q => q.questionText == Game.questionText.text);
    /// <summary>
    /// Answers may sit on any button, so the correct index is found by matching button texts
    /// against the correct answer's text; -1 means no button shows it.
    /// </summary>
    private int Correct => Array.FindIndex(Game.answerButtons, b => Text(b) == Shown.answers[Shown.correctIndex]);
    /// <summary>
    /// The 50:50 test counts two true entries here after using the lifeline, so hidden answers read
    /// as inactive.
    /// </summary>
    private bool[] ShownButtons => Game.answerButtons.Select(b => b.gameObject.activeSelf).ToArray();

    private static string Text(Component button) => button.GetComponentInChildren<TMP_Text>().text;
    private static string Letter(int button) => ((char)('A' + button)).ToString();
    /// <summary>
    /// Counts only whole lines equal to the given text.
    /// </summary>
    private int Count(string line) => Log.Split('\n').Count(l => l == line);

    private void Run(float seconds)
    {
        // Steps while i is below seconds × 60, so Run(1.5f) makes 90 steps, and a product that is
        // not whole rounds up by one step.
        for (int i = 0; i < seconds * 60; i++) Engine.Step(1f / 60f);
    }

    private void ToMenu()
    {
        // A short run starts the intro, any key skips it, and 1.5 s lets the menu come in.
        Run(0.1f);
        host.Press("spacja");
        Run(1.5f);
    }

    private void StartGame()
    {
        ToMenu();
        Assert.True(host.Press("Start"));
        // After 4.5 s the first question is shown and its answers accept presses.
        Run(4.5f);
    }

    private void AnswerRight()
    {
        Assert.True(host.Press(Letter(Correct)));
        // 18 s covers the reveal of a right answer and the arrival of the next question.
        Run(18f);
    }

    /// <summary>
    /// Presses the first visible wrong answer and runs no time, so each caller chooses how long to
    /// wait afterwards.
    /// </summary>
    private void AnswerWrong() => Assert.True(host.Press(Letter(Enumerable.Range(0, 4).First(i => i != Correct && ShownButtons[i]))));

    private void AssertMenuBack()
    {
        Assert.True(host.menu.mainMenuPanelObject.activeSelf);
        Assert.True(host.menu.mainMenuPanel.interactable);
        Assert.False(Game.gameplayRoot.activeSelf);
        Assert.True(host.audio.menuMusicSource.isPlaying);
    }

    [Fact]
    public void Intro_PlaysUntilAKey_ThenTheMenuFadesInWithItsMusic()
    {
        Run(0.1f);
        Assert.True(host.intro.videoPlayer.isPlaying);
        Assert.False(host.menu.mainMenuPanelObject.activeSelf);

        host.Press("spacja");
        Run(1.5f);

        Assert.False(host.intro.videoPlayer.isPlaying);
        Assert.Contains("⏩ Intro pominięte", Log);
        Assert.True(host.menu.mainMenuPanelObject.activeSelf);
        Assert.Contains("♪ [Muzyka menu] muzyka menu", Log);
        foreach (CanvasGroup group in new[] { host.menu.gameLogoGroup, host.menu.startButtonGroup, host.menu.exitButtonGroup })
        {
            Assert.True(group.gameObject.activeSelf);
            Assert.Equal(1f, group.alpha);
        }
    }

    [Fact]
    public void Start_HidesTheMenu_AndShowsTheFirstQuestionWithItsSounds()
    {
        StartGame();

        Assert.False(host.audio.menuMusicSource.isPlaying);
        Assert.Equal(0f, host.menu.mainMenuPanel.alpha);
        Assert.True(host.sidebar.gameObject.activeSelf);
        Assert.True(Game.gameplayRoot.activeSelf);
        Assert.Equal(500, Shown.value);
        Assert.Equal(Shown.answers.OrderBy(a => a), Game.answerButtons.Select(Text).OrderBy(a => a));
        Assert.True(Game.answersPanelGroup.interactable);
        Assert.Contains("♪ [Wstęp] 500 wstęp", Log);
        Assert.Contains("♪ [Muzyka] tło 500–1000", Log);
    }

    [Fact]
    public void RightAnswers_ClimbTheLadderToTheMillion_ThenTheMenuReturns()
    {
        StartGame();
        // Eleven right answers take the game from 500 to the last level; the million is answered
        // separately so its end screen can be checked.
        for (int level = 0; level < 11; level++)
        {
            Assert.Equal(Values[level], Shown.value);
            AnswerRight();
            Assert.Contains($"[Kwota] {Values[level]:n0} zł", Log);
        }
        Assert.Equal(1000000, Shown.value);
        Assert.True(host.Press(Letter(Correct)));
        Run(8.5f);
        Assert.Equal("1\u00a0000\u00a0000 zł", Game.endPanelText.text);
        Assert.Equal(1f, Game.endPanelGroup.alpha);

        Run(21f);
        AssertMenuBack();
        // Each question, and its intro, is shown once.
        Assert.All(Values.Where(v => v != 1000), v => Assert.Equal(1, Count($"♪ [Wstęp] {v} wstęp")));
    }

    [Fact]
    public void WrongAnswer_ShowsTheCorrectOne_AndPaysNothingAtTheFirstQuestion()
    {
        StartGame();
        int correct = Correct;
        AnswerWrong();
        Run(5.1f);

        Assert.Contains("♪ [Zła odpowiedź] 500 źle", Log);
        Assert.Same(Game.correctSprites[correct], Game.answerButtons[correct].image.sprite);
        Run(3f);
        Assert.Equal("0 zł", Game.endPanelText.text);
        Run(7f);
        AssertMenuBack();
    }

    [Theory]
    [InlineData(2, "1\u00a0000 zł")]
    [InlineData(7, "40\u00a0000 zł")]
    public void WrongAnswer_PaysTheLastGuaranteedLevelPassed(int rightAnswers, string paid)
    {
        StartGame();
        for (int i = 0; i < rightAnswers; i++) AnswerRight();
        AnswerWrong();
        Run(8.5f);

        Assert.Equal(paid, Game.endPanelText.text);
    }

    [Fact]
    public void WalkingAway_RevealsTheCurrentAnswer_AndPaysTheLastAnswered()
    {
        StartGame();
        AnswerRight();
        int correct = Correct;

        Assert.True(host.Press("Rezygnuję"));
        Run(0.1f);
        for (int i = 0; i < 4; i++)
            Assert.Equal(i == correct, Game.answerButtons[i].image.sprite == Game.correctSprites[i]);
        Run(3f);
        // One right answer was given, so walking away at 1000 pays 500.
        Assert.Equal("500 zł", Game.endPanelText.text);
        Run(7f);
        AssertMenuBack();
    }

    [Fact]
    public void WalkingAway_AtTheFirstQuestion_DoesNothing()
    {
        StartGame();
        Assert.True(host.Press("Rezygnuję"));
        Run(10f);

        // The end panel text was never set, so walking away at 500 neither ended the game nor
        // marked the lifeline used.
        Assert.Null(Game.endPanelText.text);
        Assert.Same(Game.lifelineExit.defaultSprite, Game.lifelineExit.buttonImage.sprite);
        Assert.True(Game.gameplayRoot.activeSelf);
        Assert.True(host.Press(Letter(Correct)));
    }

    [Fact]
    public void FiftyFifty_LeavesTheCorrectAnswerAndOneWrong()
    {
        StartGame();
        int correct = Correct;
        Assert.True(host.Press("50:50"));
        Run(1.1f);

        Assert.Equal(2, ShownButtons.Count(shown => shown));
        Assert.True(ShownButtons[correct]);
        Assert.Contains("♪ [Efekty] 50:50", Log);
        Assert.Same(Game.lifeline5050.usedSprite, Game.lifeline5050.buttonImage.sprite);
        // A used lifeline is no longer interactable, so Press finds no button and returns false.
        Assert.False(host.Press("50:50"));
    }

    [Fact]
    public void PhoneAFriend_ReadsTheButtons_NamesALetter_AndTheMusicReturnsAfterTheVideo()
    {
        StartGame();
        Assert.True(host.Press("Telefon"));
        Run(0.5f);
        Assert.True(Game.phoneVideoPlayer.isPlaying);
        Assert.False(host.audio.bgmSource.isPlaying);

        // 41 s after the press the friend has read every answer line and named a letter, while the
        // video keeps the music off.
        Run(40.5f);
        for (int i = 0; i < 4; i++)
            Assert.Contains($"\n{Letter(i)}: {Text(Game.answerButtons[i])}\n", Log);
        Assert.Matches("Tak, postawiłbym na [ABCD]\\.", Log);
        Assert.False(host.audio.bgmSource.isPlaying);

        // Five more seconds end the video, and only then does background music return.
        Run(5f);
        Assert.False(Game.phoneVideoPlayer.isPlaying);
        Assert.True(host.audio.bgmSource.isPlaying);
        Assert.Same(Game.lifelineCallFriend.usedSprite, Game.lifelineCallFriend.buttonImage.sprite);
    }

    [Fact]
    public void PhoneAFriend_AfterFiftyFifty_ReadsAndNamesOnlyTheShownLetters()
    {
        StartGame();
        host.Press("50:50");
        Run(1.1f);
        host.Press("Telefon");
        Run(41f);

        for (int i = 0; i < 4; i++)
            Assert.Equal(ShownButtons[i], Log.Contains($"\n{Letter(i)}: "));
        // The named letter must be one of the two answers 50:50 left visible.
        string named = Regex.Match(Log, "Tak, postawiłbym na ([ABCD])\\.").Groups[1].Value;
        Assert.True(ShownButtons[named[0] - 'A']);
    }

    [Fact]
    public void AskTheAudience_BarsSettleOnVotesThatFavourTheCorrectAnswer()
    {
        StartGame();
        int correct = Correct;
        Assert.True(host.Press("Publiczność"));
        Assert.Contains("♪ [Efekty] publiczność", Log);
        Assert.False(host.audio.bgmSource.isPlaying);

        Run(9.6f);
        // Each percentage text is parsed after dropping its % sign.
        int[] votes = Game.audiencePercentTexts.Select(t => int.Parse(t.text.TrimEnd('%'))).ToArray();
        Assert.InRange(votes[correct], 50, 69);
        // The votes may add up to less than 100, never more.
        Assert.True(votes.Sum() <= 100);
        for (int i = 0; i < 4; i++)
            Assert.Equal(votes[i] / 100f, Game.audienceBars[i].fillAmount, 3);
        Assert.Equal(1f, Game.audiencePanelGroup.alpha);

        Run(4.5f);
        Assert.Equal(0f, Game.audiencePanelGroup.alpha);
        Assert.Same(Game.lifelineAudience.usedSprite, Game.lifelineAudience.buttonImage.sprite);
        Assert.False(Game.lifelineAudience.button.interactable);
    }

    [Fact]
    public void AskTheAudience_AfterFiftyFifty_GivesNoVotesToTheHiddenAnswers()
    {
        StartGame();
        Assert.True(host.Press("50:50"));
        Run(1.1f);
        Assert.True(host.Press("Publiczność"));
        Run(9.6f);

        for (int i = 0; i < 4; i++)
            if (!ShownButtons[i]) Assert.Equal("0%", Game.audiencePercentTexts[i].text);
    }

    [Fact]
    public void Ladder_HighlightRisesALevel_PassedLevelsShowTheNormalDiamond()
    {
        StartGame();
        SidebarManager sidebar = host.sidebar;
        float start = sidebar.prizeHighlight.anchoredPosition.y;
        Assert.True(sidebar.diamondSpritesGlow[0].gameObject.activeSelf);

        AnswerRight();

        // One right answer moves the highlight up by exactly one highlightYOffset.
        Assert.Equal(start + sidebar.highlightYOffset, sidebar.prizeHighlight.anchoredPosition.y, 3);
        Assert.True(sidebar.diamondSpritesNormal[0].gameObject.activeSelf);
        Assert.False(sidebar.diamondSpritesGlow[0].gameObject.activeSelf);
        Assert.True(sidebar.diamondSpritesGlow[1].gameObject.activeSelf);
        Assert.False(sidebar.diamondSpritesNormal[1].gameObject.activeSelf);
    }

    [Fact]
    public void Sounds_FollowTheQuestionValue_AndAllStopAtTheEnd()
    {
        StartGame();
        Assert.Contains("♪ [Efekty] 500 pytanie", Log);
        AnswerRight();
        Assert.Contains("♪ [Odpowiedź] 500 blokada", Log);
        Assert.Contains("♪ [Efekty] 500 dobrze", Log);

        // The 1 000 level: no intro, no question clip; the 500 track plays on.
        Assert.Equal(1000, Shown.value);
        Assert.DoesNotContain("1000 wstęp", Log);
        Assert.DoesNotContain("1000 pytanie", Log);
        Assert.True(host.audio.bgmSource.isPlaying);
        Assert.Equal(1, Count("♪ [Muzyka] tło 500–1000"));
        AnswerRight();
        Assert.False(host.audio.bgmSource.isPlaying);
        Assert.Contains("♪ [Wstęp] 2000 wstęp", Log);
        Assert.Contains("♪ [Efekty] 2000 pytanie", Log);

        AnswerWrong();
        Run(5.1f);
        Assert.Contains("♪ [Zła odpowiedź] 2000 źle", Log);
        Run(10f);
        AudioManager audio = host.audio;
        Assert.All(new[] { audio.sfxSource, audio.bgmSource, audio.answerSource, audio.introSource, audio.wrongAnswerSource },
            source => Assert.False(source.isPlaying));
    }

    [Fact]
    public void AudioManager_LaterPackWins_UnknownValuesAnd1000QuestionAreSilent_TrackIsNotRestarted()
    {
        AudioManager audio = host.audio;
        // A second 500 pack added after the built one; PlayIntro(500) plays its clip, so the later
        // pack wins.
        audio.questionSoundPacks.Add(new AudioManager.QuestionSoundPack { value = 500, intro = new AudioClip { name = "inny wstęp" } });
        Run(0.1f);

        audio.PlayIntro(500);
        Assert.Contains("♪ [Wstęp] inny wstęp", Log);

        string before = Log;
        audio.PlayQuestion(1000);
        audio.PlayIntro(123);
        audio.PlayCorrectAnswer(123);
        // An unchanged log proves that nothing was played for the 1000 question or for the unknown
        // value 123.
        Assert.Equal(before, Log);

        audio.PlayBGM500();
        audio.PlayBGM500();
        // A second PlayBGM500 while the track plays does not start it again.
        Assert.Equal(1, Count("♪ [Muzyka] tło 500–1000"));

        audio.PlayWrongAnswer(2000);
        audio.StopWrongAnswer();
        Assert.Null(audio.wrongAnswerSource.clip);
        Assert.False(audio.wrongAnswerSource.isPlaying);
    }

    [Fact]
    public void LifelineHover_GrowsTheButtonUnderThePointer_AndShrinksItAfter()
    {
        StartGame();
        Transform fiftyFifty = Game.lifeline5050Button.transform;
        host.Press("50:50");
        Run(1f);
        Assert.InRange(fiftyFifty.localScale.x, 1.09f, 1.1f);

        // Pressing another button moves the pointer off 50:50, so its exit handler shrinks it
        // while the walk-away button grows.
        host.Press("Rezygnuję");
        Run(1f);
        Assert.InRange(fiftyFifty.localScale.x, 1f, 1.01f);
        Assert.InRange(Game.exitGameWithPrizeButton.transform.localScale.x, 1.09f, 1.1f);
    }

    [Fact]
    public void VersionLabel_ShowsTheBuildVersion()
    {
        Run(0.1f);
        // Host.Build takes this from the test assembly's informational version, so that attribute
        // must read 1.0.
        Assert.Equal("Wersja: 1.0", host.version.text);
    }

    [Fact]
    public void MenuExit_QuitsTheProgram()
    {
        ToMenu();
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        try
        {
            Assert.True(host.Press("Wyjście"));
            Assert.True(quit);
        }
        finally
        {
            // Application.quitting is static, so the handler is removed even when an assertion
            // fails, keeping it out of later tests.
            Application.quitting -= onQuit;
        }
    }

    [Fact]
    public void SecondGame_StartsWithEveryLifelineUnused_AndTheLadderAtItsFirstLevel()
    {
        StartGame();
        float start = host.sidebar.prizeHighlight.anchoredPosition.y;
        AnswerRight();
        host.Press("50:50");
        Run(1.1f);
        AnswerWrong();
        // 16 s after a wrong answer at the 1000 level is enough for the menu to return.
        Run(16f);
        AssertMenuBack();

        Assert.True(host.Press("Start"));
        Run(4.5f);
        Assert.Equal(500, Shown.value);
        Assert.All(ShownButtons, Assert.True);
        Assert.Same(Game.lifeline5050.defaultSprite, Game.lifeline5050.buttonImage.sprite);
        // Pressing 50:50 succeeds only because the lifeline is interactable again in the new game.
        Assert.True(host.Press("50:50"));
        Assert.Equal(start, host.sidebar.prizeHighlight.anchoredPosition.y, 3);
        Assert.True(host.sidebar.diamondSpritesGlow[0].gameObject.activeSelf);
        Assert.False(host.sidebar.diamondSpritesNormal[0].gameObject.activeSelf);
        Assert.False(host.sidebar.diamondSpritesGlow[1].gameObject.activeSelf);
    }
}
