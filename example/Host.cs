// The start: builds the game's scene as a Unity scene file would and plays the engine's part in the console,
// about 60 steps a second. Each typed line is a key press; a line naming an active, interactable button clicks it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Game.Questions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Typed lines reach the scene only through Press, and Build's names are what a line must match, so
/// renaming a button changes what has to be typed.
/// </summary>
public class Host
{
    /// <summary>
    /// Twelve prize amounts, lowest first. Index i is ladder level i + 1, and both the sound packs
    /// and the sidebar texts below are built from this array, so adding or removing an entry
    /// changes both.
    /// </summary>
    private static readonly int[] Values = { 500, 1000, 2000, 5000, 10000, 20000, 40000, 75000, 125000, 250000, 500000, 1000000 };

    public IntroController intro;
    public MainMenuManager menu;
    public QuestionManager game;
    public SidebarManager sidebar;
    public AudioManager audio;
    public TextMeshProUGUI version;

    /// <summary>
    /// Every button made through MakeButton, in the order it was made. Press searches this list by
    /// name and takes the first match, so a second button with the same name could never be
    /// pressed.
    /// </summary>
    private readonly List<Button> buttons = new List<Button>();
    /// <summary>
    /// The object the simulated pointer is over. It stays set between presses, so enter and exit
    /// events fire only when a press lands on a different button.
    /// </summary>
    private GameObject hovered;

    public static int Main()
    {
        Host host = Build();
        bool quit = false;
        // Application.Quit raises this event, so the loop stops at its next check, after the
        // current step has finished.
        Application.quitting += () => quit = true;

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so it runs on its own thread and hands lines over through the
        // concurrent queue, and the frame loop never waits for input. Marking the thread as
        // background lets the process end when Main returns, even while ReadLine is still waiting.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
        }) { IsBackground = true }.Start();

        while (!quit)
        {
            // At most one line is pressed per frame, so lines typed together take effect on
            // consecutive frames.
            if (lines.TryDequeue(out string line)) host.Press(line);
            // Game time moves a fixed 1/60 s per step, whatever the real elapsed time; the 16 ms
            // sleep only keeps it near real time.
            Engine.Step(1f / 60f);
            Thread.Sleep(16);
        }
        return 0;
    }

    /// <summary>
    /// A key press; where the line names an active, interactable button, the pointer moves onto it and clicks it.
    /// Returns whether a button was clicked.
    /// </summary>
    public bool Press(string line)
    {
        // Every line counts as a key press, even one that names no button, so any line (such as
        // the tests' "spacja") can skip the intro. The stub holds the press for the next Step.
        Input.PressKey();
        // Names match after trimming and ignoring case, so "a" presses answer A. A button that is
        // inactive, or blocked by a non-interactable CanvasGroup on it or above it, cannot be
        // pressed, and Press then returns false.
        Button button = buttons.Find(b => string.Equals(b.name, line.Trim(), StringComparison.OrdinalIgnoreCase)
            && b.gameObject.activeInHierarchy && b.IsInteractable());
        if (button == null) return false;

        if (hovered != button.gameObject)
        {
            // The pointer leaves the previous button before entering the new one. Handlers are
            // looked up on the button's own object, such as the LifelineHoverEffect that Lifeline
            // adds.
            hovered?.GetComponent<IPointerExitHandler>()?.OnPointerExit(new PointerEventData());
            hovered = button.gameObject;
            hovered.GetComponent<IPointerEnterHandler>()?.OnPointerEnter(new PointerEventData());
        }
        // Input.Click only flags a mouse-down for the next frame, while the listeners run right
        // away, inside Press, before that frame is stepped.
        Input.Click();
        button.onClick.Invoke();
        return true;
    }

    /// <summary>
    /// Loads the scene anew: its objects, their components and every field that the inspector sets.
    /// </summary>
    public static Host Build()
    {
        // Clears the registered behaviours, video players and coroutines, so each Build (one per
        // test) starts from an empty scene. Time and the static fields of game classes are not
        // reset here.
        Engine.Reset();
        // Both the current and the default thread culture are Polish, so numbers formatted with n0
        // use its group separator. For example, 40000 becomes "40 000 zł" with a non-breaking
        // space, as the tests expect.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
        // The text comes from the assembly's informational version attribute; the version label
        // test expects "Wersja: 1.0".
        Application.version = typeof(Host).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
        Host host = new Host();

        GameObject introObject = Make("Intro");
        VideoPlayer introPlayer = introObject.AddComponent<VideoPlayer>();
        introPlayer.targetCamera = Make("Kamera").AddComponent<Camera>();
        introPlayer.renderMode = VideoRenderMode.CameraNearPlane;
        IntroController intro = host.intro = introObject.AddComponent<IntroController>();
        intro.videoPlayer = introPlayer;

        GameObject soundObject = Make("Dźwięk");
        AudioManager audio = host.audio = soundObject.AddComponent<AudioManager>();
        // Each source sits on its own child object. The stub logs a play as "♪ [object name] clip
        // name", and the tests search the log for exactly these lines.
        AudioSource Source(string name) => Make(name, soundObject).AddComponent<AudioSource>();
        audio.sfxSource = Source("Efekty");
        audio.bgmSource = Source("Muzyka");
        audio.answerSource = Source("Odpowiedź");
        audio.introSource = Source("Wstęp");
        audio.menuMusicSource = Source("Muzyka menu");
        audio.wrongAnswerSource = Source("Zła odpowiedź");
        audio.questionSoundPacks = new List<AudioManager.QuestionSoundPack>();
        // One pack per prize value, each clip named after the value and its moment. For example,
        // 500 gives "500 wstęp", "500 pytanie", "500 blokada", "500 dobrze" and "500 źle".
        foreach (int value in Values)
            audio.questionSoundPacks.Add(new AudioManager.QuestionSoundPack
            {
                value = value,
                intro = Clip($"{value} wstęp"),
                question = Clip($"{value} pytanie"),
                answerLock = Clip($"{value} blokada"),
                correct = Clip($"{value} dobrze"),
                wrong = Clip($"{value} źle"),
            });
        audio.bgm500_1000 = Clip("tło 500–1000");
        audio.menuMusic = Clip("muzyka menu");
        audio.lifeline5050Sound = Clip("50:50");
        audio.audienceLifelineSound = Clip("publiczność");

        GameObject menuObject = Make("Menu główne");
        MainMenuManager menu = host.menu = menuObject.AddComponent<MainMenuManager>();
        // The menu's own object is the panel for both the menu and the intro, and the CanvasGroup
        // added next is the panel that the question manager also receives.
        menu.mainMenuPanelObject = intro.mainMenuPanelObject = menuObject;
        menu.mainMenuPanel = menuObject.AddComponent<CanvasGroup>();
        menu.gameLogoGroup = Group("Logo", menuObject);
        Button start = host.MakeButton("Start", menuObject);
        start.onClick.AddListener(menu.StartGame);
        menu.startButtonGroup = start.gameObject.AddComponent<CanvasGroup>();
        Button exit = host.MakeButton("Wyjście", menuObject);
        exit.onClick.AddListener(menu.ExitGame);
        menu.exitButtonGroup = exit.gameObject.AddComponent<CanvasGroup>();
        // The logo and both buttons start inactive; after the intro the tests find them active at
        // full alpha, so they are shown at run time.
        foreach (CanvasGroup group in new[] { menu.gameLogoGroup, menu.startButtonGroup, menu.exitButtonGroup })
            group.gameObject.SetActive(false);
        host.version = Make("Wersja", menuObject).AddComponent<TextMeshProUGUI>();
        host.version.gameObject.AddComponent<VersionDisplay>();
        intro.mainMenuManager = menu;

        GameObject sidebarObject = Make("Panel boczny");
        // The sidebar starts hidden. The engine sends Awake and Start only to behaviours on active
        // objects, so SidebarManager starts on the first step after the sidebar is shown.
        sidebarObject.SetActive(false);
        SidebarManager sidebar = host.sidebar = sidebarObject.AddComponent<SidebarManager>();
        menu.sidebarPanelObject = sidebarObject;
        // The cast holds because every GameObject gets a RectTransform as its transform; the same
        // applies at titlePanelRect and answersPanelRect.
        sidebar.prizeHighlight = (RectTransform)Make("Podświetlenie", sidebarObject).transform;
        sidebar.prizeTexts = new TextMeshProUGUI[Values.Length];
        sidebar.diamondSpritesNormal = new Image[Values.Length];
        sidebar.diamondSpritesGlow = new Image[Values.Length];
        // Entry i of each array belongs to level i + 1. For example, i = 6 makes "Poziom 7" with
        // the text "40 000 zł" and the diamonds "Diament 7" and "Diament 7 blask".
        for (int i = 0; i < Values.Length; i++)
        {
            sidebar.prizeTexts[i] = Make($"Poziom {i + 1}", sidebarObject).AddComponent<TextMeshProUGUI>();
            sidebar.prizeTexts[i].text = $"{Values[i]:n0} zł";
            sidebar.diamondSpritesNormal[i] = Make($"Diament {i + 1}", sidebarObject).AddComponent<Image>();
            sidebar.diamondSpritesGlow[i] = Make($"Diament {i + 1} blask", sidebarObject).AddComponent<Image>();
        }

        GameObject root = Make("Rozgrywka");
        QuestionManager game = host.game = root.AddComponent<QuestionManager>();
        // One gameplay root is shared by the question manager, the menu and the intro.
        game.gameplayRoot = menu.gameplayRoot = intro.gameplayRoot = root;
        game.mainMenuPanel = menu.mainMenuPanel;
        game.mainMenuManager = menu;
        menu.questionManager = game;
        game.sidebarManager = sidebar;
        game.SidebarPanel = sidebarObject;

        game.questionPanelGroup = Group("Panel pytania", root);
        game.titlePanelGroup = Group("Tytuł", root);
        game.titlePanelRect = (RectTransform)game.titlePanelGroup.transform;
        game.questionImageGroup = Group("Obraz pytania", game.titlePanelGroup.gameObject);
        game.questionTextGroup = Group("Pytanie", game.titlePanelGroup.gameObject);
        game.questionText = game.questionTextGroup.gameObject.AddComponent<TextMeshProUGUI>();
        game.answersPanelGroup = Group("Odpowiedzi", root);
        game.answersPanelRect = (RectTransform)game.answersPanelGroup.transform;
        game.audiencePanelGroup = Group("Wyniki publiczności", root);

        // Four answers, indices 0 to 3 for the letters A to D; every per-answer array below has
        // that length.
        game.answerButtons = new Button[4];
        game.answerGroups = new CanvasGroup[4];
        game.defaultSprites = new Sprite[4];
        game.selectedSprites = new Sprite[4];
        game.correctSprites = new Sprite[4];
        game.audienceBars = new Image[4];
        game.audiencePercentTexts = new TMP_Text[4];
        for (int i = 0; i < 4; i++)
        {
            string letter = ((char)('A' + i)).ToString();
            // Each answer button is named by its letter, so typing the letter presses it. The
            // answer text lives on a child with the same name, which the tests reach with
            // GetComponentInChildren; the button's own object carries no text.
            Button answer = game.answerButtons[i] = host.MakeButton(letter, game.answersPanelGroup.gameObject);
            game.answerGroups[i] = answer.gameObject.AddComponent<CanvasGroup>();
            Make(letter, answer.gameObject).AddComponent<TextMeshProUGUI>();
            game.defaultSprites[i] = Art(letter);
            game.selectedSprites[i] = Art(letter + " wybrana");
            game.correctSprites[i] = Art(letter + " poprawna");
            game.audienceBars[i] = Make("Słupek " + letter, game.audiencePanelGroup.gameObject).AddComponent<Image>();
            game.audiencePercentTexts[i] = Make("Głosy " + letter, game.audiencePanelGroup.gameObject).AddComponent<TextMeshProUGUI>();
        }

        game.statusPanelGroup = Group("Panel statusu", root);
        game.statusPanelText = Make("Kwota", game.statusPanelGroup.gameObject).AddComponent<TextMeshProUGUI>();
        game.endPanelGroup = Group("Panel końcowy", root);
        game.endPanelText = Make("Wygrana", game.endPanelGroup.gameObject).AddComponent<TextMeshProUGUI>();
        game.phoneDialogGroup = Group("Rozmowa", root);
        game.phoneDialogText = game.phoneDialogGroup.gameObject.AddComponent<TextMeshProUGUI>();
        game.phoneVideoGroup = Group("Wideo telefonu", root);
        game.phoneVideoPlayer = game.phoneVideoGroup.gameObject.AddComponent<VideoPlayer>();
        game.phoneVideoPlayer.source = VideoSource.Url;
        game.phoneVideoRawImage = game.phoneVideoGroup.gameObject.AddComponent<RawImage>();

        game.lifeline5050 = host.Lifeline("50:50", root, game.UseLifeline5050);
        game.lifelineCallFriend = host.Lifeline("Telefon", root, game.UseLifelineCallFriend);
        game.lifelineAudience = host.Lifeline("Publiczność", root, game.UseLifelineAudience);
        // The walk-away button gets no click listener here, because Lifeline skips AddListener
        // when given null.
        game.lifelineExit = host.Lifeline("Rezygnuję", root, null);
        game.lifeline5050Button = game.lifeline5050.button;
        game.lifelineCallFriendButton = game.lifelineCallFriend.button;
        game.lifelineAudienceButton = game.lifelineAudience.button;
        game.exitGameWithPrizeButton = game.lifelineExit.button;
        return host;
    }

    /// <summary>
    /// A null parent leaves the object at the scene root.
    /// </summary>
    private static GameObject Make(string name, GameObject parent = null)
    {
        GameObject made = new GameObject(name);
        made.transform.SetParent(parent?.transform);
        return made;
    }

    private static CanvasGroup Group(string name, GameObject parent) => Make(name, parent).AddComponent<CanvasGroup>();

    private static Sprite Art(string name) => new Sprite { name = name };

    private static AudioClip Clip(string name) => new AudioClip { name = name };

    private Button MakeButton(string name, GameObject parent)
    {
        Button button = Make(name, parent).AddComponent<Button>();
        button.image = button.gameObject.AddComponent<Image>();
        buttons.Add(button);
        return button;
    }

    private LifelineButton Lifeline(string name, GameObject parent, Action onClick)
    {
        Button button = MakeButton(name, parent);
        if (onClick != null) button.onClick.AddListener(onClick);
        // Each lifeline button's hover effect targets that button's own transform.
        button.gameObject.AddComponent<LifelineHoverEffect>().target = (RectTransform)button.transform;
        // The three sprites are named after the lifeline, e.g. "50:50", "50:50 wybrane" and "50:50
        // użyte". The tests compare the button image against these same objects.
        return new LifelineButton
        {
            button = button,
            buttonImage = button.image,
            defaultSprite = Art(name),
            chooseSprite = Art(name + " wybrane"),
            usedSprite = Art(name + " użyte"),
        };
    }
}
