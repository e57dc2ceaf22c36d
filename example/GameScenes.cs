// The scenes of the game, built in code as Unity's scene files would hold them: the objects, the project's components,
// their inspector values and blank placeholder art. Also the player's input as Unity would deliver it (pointer on a
// UI object, mouse on a board cell). Used by the start (Program) and by the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Static state shared by the scene builders and the input and output helpers. Register stores the
/// mode flags and installs the four builders by build index; only BuildBoot reads the flags, so
/// they must be passed before scene 0 is built. Input goes through Find, which counts only shown
/// objects, and Screen and Board turn what is visible into text lines.
/// </summary>
public static class GameScenes
{
    /// <summary>
    /// Copied one by one onto the GameManager's fields of the same names in BuildBoot; a new Modes
    /// has every flag false.
    /// </summary>
    public class Modes { public bool MonoPlayer, IABehaviour, spectateMode, autoBattle; }

    /// <summary>
    /// The board has 7 x 6 = 42 cells with id r * Columns + c, from 0 to 41; BuildBattle, Side and
    /// Board all count cells this way, so changing either constant also moves the start cells.
    /// </summary>
    const int Columns = 7, Rows = 6;
    static Modes modes = new Modes();
    /// <summary>
    /// The cell collider the simulated mouse is over, kept between ClickCell calls so that moving
    /// to a new cell first sends OnMouseExit to the old one; Register clears it.
    /// </summary>
    static GameObject hovered;

    public static void Register(Modes flags = null)
    {
        // A null argument means every mode off, and the flags of an earlier Register are dropped.
        modes = flags ?? new Modes();
        hovered = null;
        SceneManager.AddScene(0, "Boot", BuildBoot);
        SceneManager.AddScene(1, "Login", BuildLogin);
        SceneManager.AddScene(2, "Hub", BuildHub);
        SceneManager.AddScene(3, "Battle", BuildBattle);
    }

    #region Building blocks
    /// <summary>
    /// Every UI object gets a RectTransform; Show lists only objects whose transform is a
    /// RectTransform, so anything made with a plain new GameObject, and everything under it, never
    /// appears in Screen.
    /// </summary>
    static GameObject Ui(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        // With worldPositionStays false the object keeps its local values instead of being moved
        // to hold its world position.
        if (parent != null) go.transform.SetParent(parent, false);
        // An object built inactive fails activeInHierarchy, so Find and Screen skip it and its
        // children until it is activated.
        go.SetActive(active);
        return go;
    }

    static T Ui<T>(string name, Transform parent) where T : Component => Ui(name, parent).AddComponent<T>();

    static Text Label(string name, Transform parent, string text = "")
    {
        Text t = Ui<Text>(name, parent);
        t.text = text;
        return t;
    }

    static Image Img(string name, Transform parent) { Image i = Ui<Image>(name, parent); i.sprite = new Sprite(name); return i; }

    /// <summary>
    /// Wires a button: the click listener if given, a child Text named Caption, and, for a
    /// lockGroup of 0 or more, a ButtonsInteractiveContent holding the group and lock time. Screen
    /// then lists it as its bracketed name followed by the caption, for example [PlayButton] and
    /// then PLAY.
    /// </summary>
    static Button Btn(string name, Transform parent, UnityAction click, string caption = null, int lockGroup = -1, float lockTime = 0f)
    {
        Button b = Ui<Button>(name, parent);
        if (click != null) b.onClick.AddListener(click);
        if (caption != null) Label("Caption", b.transform, caption);
        if (lockGroup >= 0)
        {
            ButtonsInteractiveContent c = b.gameObject.AddComponent<ButtonsInteractiveContent>();
            c.group = lockGroup;
            c.timer = lockTime;
        }
        return b;
    }

    /// <summary>
    /// Every Animator gets a new empty controller. A startTrigger of "disable" is how the screens
    /// below start out hidden, since Shown treats an object as hidden while the latest enable or
    /// disable in an Animator above it is disable.
    /// </summary>
    static Animator Anim(GameObject go, string startTrigger = null)
    {
        Animator a = go.AddComponent<Animator>();
        a.runtimeAnimatorController = new RuntimeAnimatorController();
        if (startTrigger != null) a.SetTrigger(startTrigger);
        return a;
    }

    // Prefabs are assets, not live objects: they sit under an inactive holder.
    static Transform Holder(string name, bool keep)
    {
        GameObject go = new GameObject(name);
        // Children of an inactive holder fail activeInHierarchy, so Find and Screen never return
        // these templates.
        go.SetActive(false);
        // A kept holder stays, with its children, across scene loads; the holders made with keep
        // false belong to the scene that built them.
        if (keep) UnityEngine.Object.DontDestroyOnLoad(go);
        return go.transform;
    }

    static T Keep<T>(string name, bool ui = false) where T : Component
    {
        // Built as a root object, with a RectTransform when ui is true so that its children can be
        // listed by Screen; ImmortalScript is added before the requested component on every
        // manager made this way.
        GameObject go = ui ? Ui(name, null) : new GameObject(name);
        go.AddComponent<ImmortalScript>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// n colours shading from green towards red with blue fixed at 0.5: Colors(2) gives (0, 1, 0.5)
    /// and (0.5, 0.5, 0.5); i / n never reaches 1, so the last colour stops short of full red.
    /// </summary>
    static List<Color> Colors(int n) => Enumerable.Range(0, n).Select(i => new Color(i / (float)n, 1f - i / (float)n, 0.5f)).ToList();

    /// <summary>
    /// Sprites named by index: Sprites("Rank", 3) gives Rank0, Rank1 and Rank2.
    /// </summary>
    static List<Sprite> Sprites(string name, int n) => Enumerable.Range(0, n).Select(i => new Sprite(name + i)).ToList();

    // The ids the shipped tables name (heroes, skills and the effects their actions spawn).
    static GameData data;
    /// <summary>
    /// On first use loads the GameData resource and passes it, with the text of the Characters
    /// table, to JsonReader.ReaderCharacterData; the object is cached in data, so later scene
    /// builds reuse it and the table is parsed once per run.
    /// </summary>
    static GameData Data
    {
        get
        {
            if (data == null)
            {
                data = Resources.Load<GameData>("GameData");
                JsonReader.ReaderCharacterData(Resources.Load<TextAsset>("Tables/Characters").text, data);
            }
            return data;
        }
    }
    #endregion

    #region Scene 0: the persistent objects
    /// <summary>
    /// Fills the GameManager's view content from Data: a package per table character, whose model
    /// is built under the kept Prefabs holder and whose sprites carry the character id, an icon per
    /// skill id and ten empty content objects. Then the persistent GUI, sound, Fx and the button
    /// and matchmaking managers are created as root objects with ImmortalScript.
    /// </summary>
    static void BuildBoot()
    {
        GameManager game = new GameObject("GameManager").AddComponent<GameManager>();
        // The flags stored by Register reach the game here, so a later Register call affects only
        // the next build of this scene.
        game.MonoPlayer = modes.MonoPlayer;
        game.IABehaviour = modes.IABehaviour;
        game.spectateMode = modes.spectateMode;
        game.autoBattle = modes.autoBattle;
        // Kept across loads, so the hero models, content objects and Fx templates parented here
        // stay available to the scenes built later.
        Transform prefabs = Holder("Prefabs", true);
        foreach (Character c in Data.characters)
        {
            // fxBasicAttackId 1 is the id that BuildFx always gives an FxStatic template.
            game.content.characters.Add(new CharacterViewPackage
            {
                id = c.id, model = Model("Hero" + c.id, prefabs), fxBasicAttackId = 1,
                iconFaceEnable = new Sprite("Face" + c.id), iconFullEnable = new Sprite("Full" + c.id),
                iconFaceGameplayLife = new Sprite("Life" + c.id), iconFaceGameplayDie = new Sprite("Die" + c.id),
                iconFaceEndGameWon = new Sprite("Won" + c.id), iconFaceEndGameDie = new Sprite("Lost" + c.id)
            });
        }
        // Icon id 0 is added before the table's skills; if the table also had a skill 0, the list
        // would hold two entries for that id.
        game.content.skills.Add(new SkillViewPackage { id = 0, icon = new Sprite("Skill0") });
        foreach (Skills s in Data.skills) game.content.skills.Add(new SkillViewPackage { id = s.id, icon = new Sprite("Skill" + s.id) });
        // Content0 to Content9 are empty objects; under the inactive holder they stay out of Find
        // and Screen.
        for (int i = 0; i < 10; i++)
        {
            GameObject content = new GameObject("Content" + i);
            content.transform.SetParent(prefabs, false);
            game.content.contents.Add(content);
        }

        BuildPersistentGui();
        BuildSound();
        BuildFx(prefabs);
        Keep<ButtonsInteractiveManager>("ButtonsInteractiveManager");
        MatchmakingController match = Keep<MatchmakingController>("Matchmaking");
        // The matchmaking controller, the network manager and the client message controller share
        // this one object.
        match.gameObject.AddComponent<EvrolinNetworkManager>();
        match.gameObject.AddComponent<NetworkingClientMessageController>();
    }

    // A placeholder hero: no mesh, an Animator with no clips (so no animation is waited for).
    static CharacterBehaviour Model(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        CharacterBehaviour c = go.AddComponent<CharacterBehaviour>();
        c.walkSpeed = 4f;
        c.rotateSpeed = 10f;
        GameObject body = new GameObject("Body");
        body.transform.SetParent(go.transform, false);
        // The CharacterAnimator and the Animator it drives sit together on the Body child, not on
        // the root that carries CharacterBehaviour.
        c.anim = body.AddComponent<CharacterAnimator>();
        c.anim.anim = Anim(body);
        c.socketSkill = new GameObject("Socket").transform;
        c.socketSkill.SetParent(go.transform, false);
        // The skill socket sits one unit above the model's origin, in local space.
        c.socketSkill.localPosition = new Vector3(0, 1, 0);
        return c;
    }

    static void BuildPersistentGui()
    {
        // The persistent GUI root has a RectTransform, so its screens can be listed by Screen
        // while they are shown.
        GuiPersistentManager gui = Keep<GuiPersistentManager>("GuiPersistent", true);
        Transform root = gui.transform;
        gui.transitionsAnimator = Anim(Ui("Transitions", root));
        gui.transitionTime = 0.3f;
        gui.enableCount = 1;
        gui.emptyCharacterFull = new Sprite("EmptyCharacter");
        // The loading and matchmaking screens start hidden through their "disable" trigger; the
        // transitions object gets no trigger and so counts as shown.
        gui.loadingAnimator = Anim(Ui("Loading", root), "disable");
        Label("LoadingText", gui.loadingAnimator.transform, "LOADING...");
        Ui<RotateFromParent>("Spinner", gui.loadingAnimator.transform).speed = new Vector3(0, 0, -180);

        GameObject screen = Ui("MatchmakingScreen", root);
        gui.matchmakingScreen = Anim(screen, "disable");
        gui.localContent = MatchContent("LocalPlayer", screen.transform);
        gui.otherContent = MatchContent("OtherPlayer", screen.transform);
        gui.statusText = Label("Status", screen.transform);
        gui.disconnectButton = Btn("CancelButton", screen.transform, gui.ButtonDisconnectToMatch, "CANCEL");
        // Built inactive, unlike the screens above: it shows only once activated, not through an
        // Animator trigger.
        gui.timedOutPopup = Ui("TimedOutPopup", screen.transform, false);
        Label("Message", gui.timedOutPopup.transform, "NO OPPONENT FOUND");
        Btn("TimedOutButton", gui.timedOutPopup.transform, gui.ButtonTimeOutMatch, "OK");
    }

    static GUiMatchmakingPlayerContent MatchContent(string name, Transform parent)
    {
        // Both sides of the matchmaking screen, and every card in them, use the same child names
        // such as Name and Level, so Find reaches a later one only by its #n count in search
        // order.
        Transform t = Ui(name, parent).transform;
        GUiMatchmakingPlayerContent c = new GUiMatchmakingPlayerContent
        {
            playerName = Label("Name", t), playerLevel = Label("Level", t), playerElo = Label("Elo", t),
            playerRankIcon = Img("RankIcon", t), characters = new List<GuiHubCharacterSelect>(),
            searchHolder = Ui("Searching", t)
        };
        Label("Text", c.searchHolder.transform, "SEARCHING...");
        // Three hero cards per side, named Hero0 to Hero2.
        for (int i = 0; i < 3; i++) c.characters.Add(Card("Hero" + i, t));
        return c;
    }

    // A hero card as the hub and the matchmaking screen show it.
    static GuiHubCharacterSelect Card(string name, Transform parent)
    {
        // The card object carries GuiHubCharacterSelect and no Button; callers that need clicks
        // add one, as BuildHub does.
        GuiHubCharacterSelect card = Ui<GuiHubCharacterSelect>(name, parent);
        Transform t = card.transform;
        card.background = Img("Background", t);
        card.icon = Img("Icon", t);
        card.iconFull = Img("IconFull", t);
        card.characterName = Label("Name", t);
        card.level = Label("Level", t);
        card.cardsCount = Label("Cards", t);
        card.cardsBar = Img("CardsBar", t);
        return card;
    }

    static void BuildSound()
    {
        // One music source per NavigationMusicType value, named after it, plus the Click and
        // Effect sources.
        SoundManager sound = Keep<SoundManager>("SoundManager");
        foreach (NavigationMusicType music in Enum.GetValues(typeof(NavigationMusicType)))
            sound.musicsSource.Add(Source(sound.transform, music.ToString()));
        sound.buttonsSource.Add(Source(sound.transform, "Click"));
        sound.effectsSource.Add(Source(sound.transform, "Effect"));
        // Ids up to 105 play on the Click source in the BUTTONS group, 106 to 108 (SoundUi's
        // END_TIMER, GAME_WIN and GAME_OVER) on the Effect source in the EFFECTS group: 104 maps
        // to Click, 107 to Effect. They are listed right after the manager is added, so
        // SoundController.SetController can index them when the manager starts.
        for (int id = 101; id <= 108; id++)
            sound.reference.Add(new SoundReference { id = id, source = id <= 105 ? "Click" : "Effect", type = id <= 105 ? SoundType.BUTTONS : SoundType.EFFECTS });
    }

    static AudioSource Source(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        AudioSource s = go.AddComponent<AudioSource>();
        // Each source gets its own clip named like the source object.
        s.clip = new AudioClip(name);
        return s;
    }

    // Effect prefabs: the status effects (94-99), the empty cell (20), reflect (39), death (100), the basic attack (1)
    // and every effect a skill of the tables spawns, of the kind its action asks for.
    static void BuildFx(Transform prefabs)
    {
        FxManager fx = Keep<FxManager>("FxManager");
        // Template kinds keyed by prefab id. The loop below writes into the same dictionary, so a
        // table effect naming 1, 20, 39, 100 or 94 to 99 replaces the kind set here, and of
        // several effects naming one id the last wins.
        Dictionary<int, Type> kinds = new Dictionary<int, Type> { { 1, typeof(FxStatic) }, { 20, typeof(FxBoardPart) }, { 39, typeof(FxStatic) }, { 100, typeof(FxStatic) } };
        for (int id = 94; id <= 99; id++) kinds[id] = typeof(FxStatusEffect);
        foreach (ActionEffect e in Data.skills.SelectMany(s => s.effects))
        {
            // SpellLine and SpellParable become projectiles, SpellLocal a board part effect, the
            // three static kinds FxStatic; any other action type gives null and adds no template.
            Type kind = e.effect == ActionType.SpellLine || e.effect == ActionType.SpellParable ? typeof(FxProjectile)
                : e.effect == ActionType.SpellLocal ? typeof(FxBoardPart)
                : e.effect == ActionType.SpellStatic || e.effect == ActionType.SpellStaticToTarget || e.effect == ActionType.MultipleSpellStatic ? typeof(FxStatic) : null;
            int id;
            // The prefab id is the first entry of the effect's indexs; a value that does not parse
            // as an int adds nothing.
            if (kind != null && int.TryParse(e.indexs[0], out id)) kinds[id] = kind;
        }
        foreach (var k in kinds)
        {
            GameObject go = new GameObject("Fx" + k.Key);
            go.transform.SetParent(prefabs, false);
            // Each template gets a component of its kind, added by Type and used through the
            // FxContent base, whose Id is set to the key.
            FxContent content = (FxContent)go.AddComponent(k.Value);
            content.Id = k.Key;
            // Only FxStatic templates get a particleTime, 0.5.
            if (content is FxStatic s) s.particleTime = 0.5f;
        }
        // includeInactive true is needed because the Prefabs holder is inactive; without it no
        // template would be found. The hero models and content objects under the same holder carry
        // no FxContent and are not picked up.
        fx.prefabs.AddRange(prefabs.GetComponentsInChildren<FxContent>(true));
    }
    #endregion

    #region Scene 1: login
    static void BuildLogin()
    {
        // Unlike the Boot managers, the login root gets no ImmortalScript.
        GuiLoginManager login = Ui<GuiLoginManager>("Login", null);
        Transform root = login.transform;
        login.versionName = Label("Version", root);
        login.loginScreen = Ui("LoginScreen", root);
        login.loginContent = Ui("LoginContent", login.loginScreen.transform);
        Transform content = login.loginContent.transform;
        Label("Title", content, "CHOOSE A NAME (3-20 LETTERS OR DIGITS)");
        login.loginUsername = Ui<InputField>("UsernameInput", content);
        // Built with no click listener here.
        login.loginConnect = Btn("LoginButton", content, null, "LOGIN");
        login.loginTrouble = Label("LoginTrouble", content);
        login.gameModeToggle = Ui<Toggle>("GameModeToggle", login.loginScreen.transform);
        Btn("CleanDataButton", login.loginScreen.transform, login.ButtonCleanUsersData, "CLEAN USERS DATA");
    }
    #endregion

    #region Scene 2: hub
    static void BuildHub()
    {
        GuiHubManager hub = Ui<GuiHubManager>("Hub", null);
        // Both screens are built inactive, so Find and Screen see neither until one is activated;
        // their order in hub.screens is the index SetScreen takes, and the Back button passes 0
        // for HomeScreen.
        Transform home = Ui("HomeScreen", hub.transform, false).transform;
        Transform team = Ui("TeamScreen", hub.transform, false).transform;
        hub.screens.Add(home.gameObject);
        hub.screens.Add(team.gameObject);

        hub.playerName = Label("PlayerName", home);
        hub.playerRank = Label("PlayerRank", home);
        hub.playerGold = Label("PlayerGold", home);
        // Each team card gets a Button calling its own ButtonOpenCharacterList and a lock in group
        // 1 with a 0.5 timer, the group the Play and Logout buttons use with a 1 second timer.
        for (int i = 0; i < 3; i++)
        {
            GuiHubCharacterSelect card = Card("TeamCard" + i, home);
            hub.teamCards.Add(card);
            Button b = card.gameObject.AddComponent<Button>();
            b.onClick.AddListener(card.ButtonOpenCharacterList);
            ButtonsInteractiveContent lockIt = card.gameObject.AddComponent<ButtonsInteractiveContent>();
            lockIt.group = 1;
            lockIt.timer = 0.5f;
        }
        // The lambda looks up GuiPersistentManager.Instance at click time, so it reaches the
        // persistent GUI built in Boot.
        Btn("PlayButton", home, () => GuiPersistentManager.Instance.ConnectToMatch(), "PLAY", 1, 1f);
        Btn("LogoutButton", home, GuiLoginManager.DisconnectPlayer, "LOG OUT", 1, 1f);
        SoundToggle("MusicMuteToggle", home, false);
        SoundToggle("EffectsMuteToggle", home, true);

        Label("Title", team, "CHOOSE A HERO FOR THE SLOT");
        hub.characterHolder = Ui("HeroList", team).transform;
        Btn("BackButton", team, () => hub.StartCoroutine(hub.SetScreen(0)), "BACK");
        // The hero-list template lives under a holder that is inactive and not kept, so it stays
        // out of Find and Screen; it gets a Button but no listener here.
        hub.characterCard = Card("HeroCard", Holder("HubPrefabs", false));
        hub.characterCard.gameObject.AddComponent<Button>();
    }

    // A settings toggle: on mutes the group, off unmutes it (ToggleChangeUtil's two events).
    static void SoundToggle(string name, Transform parent, bool effects)
    {
        Toggle toggle = Ui<Toggle>(name, parent);
        Label("Caption", toggle.transform, effects ? "MUTE EFFECTS" : "MUTE MUSIC");
        // isOn is set from the current mute flag before any listener is attached (the
        // onValueChanged line comes last), so building the toggle calls neither MuteSound nor
        // UnmuteSound.
        toggle.isOn = effects ? SoundManager.effectsMuted : SoundManager.musicMuted;
        ToggleChangeUtil change = toggle.gameObject.AddComponent<ToggleChangeUtil>();
        // SoundManager.Instance is read when the toggle changes, not when the hub is built.
        change.ChangeOn.AddListener(() => SoundManager.Instance.MuteSound(effects));
        change.ChangeOff.AddListener(() => SoundManager.Instance.UnmuteSound(effects));
        toggle.onValueChanged.AddListener(change.ToggleChange);
    }
    #endregion

    #region Scene 3: battle
    static void BuildBattle()
    {
        GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        // Above the middle of the board, x = Columns / 2 = 3.5 between columns 0 and 6, and
        // pitched 60 degrees down.
        cam.transform.position = new Vector3(Columns / 2f, 9f, -3f);
        cam.transform.rotation = Quaternion.Euler(60f, 0f, 0f);

        HexagonTableManager table = new GameObject("Board").AddComponent<HexagonTableManager>();
        table.diffSize = Vector3.one;
        table.automaticLenght = 1.1f;
        table.partsPallet = Colors(20);
        table.tableBackground = new GameObject("Background").transform;
        table.tableBackground.SetParent(table.transform, false);
        table.gameCameraAnimator = Anim(cam);
        // Cells are added row by row, so parts[id] is the cell with that id, which Side relies on.
        // Odd rows shift half a cell in x and rows lie 0.866 apart in z, about the square root of
        // 3 over 2, the row spacing of touching unit hexagons: cell 8 (row 1, column 1) sits at
        // (1.5, 0, 0.866).
        for (int r = 0; r < Rows; r++)
            for (int c = 0; c < Columns; c++)
                table.parts.Add(Cell(table.transform, r * Columns + c, new Vector3(c + (r % 2) * 0.5f, 0f, r * 0.866f)));

        BattleManager battle = new GameObject("Battle").AddComponent<BattleManager>();
        battle.currentCharacter = 0;
        // PlayerOne starts on cells 2, 3 and 4 of the bottom row, PlayerTwo on (6 - 1) * 7 + 2 =
        // 37, 38 and 39 of the top row.
        battle.playerOne = Side("PlayerOne", battle.transform, table.parts, 2);
        battle.playerTwo = Side("PlayerTwo", battle.transform, table.parts, (Rows - 1) * Columns + 2);

        BuildBattleGui();
    }

    static HexagonTablePart Cell(Transform parent, int id, Vector3 position)
    {
        GameObject go = new GameObject("Hexagon" + id) { tag = "BattleBoard" };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        HexagonTablePart part = go.AddComponent<HexagonTablePart>();
        part.animController = Anim(go);
        // Each sprite layer of the cell is its own child object made by this local function.
        SpriteRenderer Mesh(string name) { GameObject m = new GameObject(name); m.transform.SetParent(go.transform, false); return m.AddComponent<SpriteRenderer>(); }
        part.baseMesh = Mesh("Base");
        part.glowMesh = Mesh("Glow");
        part.internalOutline = Mesh("InternalOutline");
        part.externalOutline = Mesh("ExternalOutline");
        part.characterOutline = Mesh("CharacterOutline");
        part.arrowMesh = Mesh("Arrow");
        part.arrowPivot = part.arrowMesh.transform;
        part.checkMesh = Mesh("Check");
        // The Collider and HexagoTableCollider sit on a child, which ClickCell finds with
        // GetComponentInChildren and sends the mouse messages to.
        GameObject collider = new GameObject("Collider");
        collider.transform.SetParent(go.transform, false);
        collider.AddComponent<Collider>();
        collider.AddComponent<HexagoTableCollider>();
        return part;
    }

    static PlayerController Side(string name, Transform parent, List<HexagonTablePart> parts, int firstCell)
    {
        PlayerController p = new GameObject(name).AddComponent<PlayerController>();
        p.transform.SetParent(parent, false);
        // Takes three consecutive parts from firstCell; with firstCell 2 or 37 all three stay in
        // one row of seven.
        for (int i = 0; i < 3; i++) p.startTablesParts.Add(parts[firstCell + i]);
        return p;
    }

    static void BuildBattleGui()
    {
        GuiGameplayManager gui = Ui<GuiGameplayManager>("GameplayGui", null);
        Transform root = gui.transform;
        Transform prefabs = Holder("GuiPrefabs", false);
        // The turn Animator sits on the GUI root itself with no start trigger, so the root counts
        // as shown; the in-game and game-over screens start hidden through "disable".
        gui.turnController = Anim(gui.gameObject);

        GameObject inGame = Ui("InGameScreen", root);
        gui.inGameAnimator = Anim(inGame, "disable");
        Transform t = inGame.transform;
        gui.localPlayerName = Label("LocalName", t);
        gui.localPlayerRank = Label("LocalRank", t);
        gui.otherPlayerName = Label("OtherName", t);
        gui.otherPlayerRank = Label("OtherRank", t);
        gui.autoBattleToggle = Ui<Toggle>("AutoBattleToggle", t);
        Label("Caption", gui.autoBattleToggle.transform, "AUTO");
        // Four skill slots, Skill0 to Skill3, and PassTurn below, each built inactive by Action.
        for (int i = 0; i < 4; i++) gui.actionList.Add(Action("Skill" + i, t));
        gui.passTurnAction = Action("PassTurn", t);
        gui.passTurnRestText = Label("RestText", gui.passTurnAction.transform);
        gui.skillPallet = Colors(2);
        // The tooltip's Animator gets no trigger, so Shown decides by its Active bool alone.
        gui.toolTipContent = Anim(Ui("ToolTip", t));
        gui.toolTipText = Label("Text", gui.toolTipContent.transform);
        gui.characterQueue = new List<GuiGameplayCharacter>();
        // Six queue slots, Queue0 to Queue5.
        for (int i = 0; i < 6; i++) gui.characterQueue.Add(QueueSlot("Queue" + i, t));
        gui.effectsSprite = Sprites("Effect", 3);
        gui.allyColorUp = gui.allyColorDown = Color.blue;
        gui.enemyColorUp = gui.enemyColorDown = Color.red;
        gui.lifePallet = Colors(2);
        gui.lifeEffectHolder = Ui("LifeBars", t).transform;
        // The life bar template sits under GuiPrefabs, an inactive holder made with keep false.
        gui.lifeEffect = Ui<GUIGameplayLifeEffect>("LifeBar", prefabs);
        gui.lifeEffect.lifeBar = Img("Bar", gui.lifeEffect.transform);

        GUIGameplayValueEffect value = Ui<GUIGameplayValueEffect>("ValueEffect", prefabs);
        value.anim = Anim(value.gameObject);
        value.content = value.gameObject.AddComponent<GUIGameplayValueEffectContent>();
        value.content.text = Label("Value", value.transform);
        // Each time the floating number is enabled, this sends DesableFromAnim to the object's
        // components 0.5 seconds later.
        ClipEvent end = value.gameObject.AddComponent<ClipEvent>();
        end.time = 0.5f;
        end.message = "DesableFromAnim";
        gui.valueEffect = value;
        // Five colour packages, all at their defaults: white numbers and no outline or shadow
        // colours.
        gui.valueEffectColorPallet = Enumerable.Range(0, 5).Select(i => new ValueEffectCollorPackage()).ToList();

        gui.timerContent = Anim(Ui("Timer", t), "disable");
        gui.timeBar = Img("TimeBar", gui.timerContent.transform);
        gui.timerAdjusted = 1f;
        // Colour points from full (1, green) through half (0.5, yellow) to empty (0, red).
        gui.timeColors = new List<GuiGameplayManager.TimeColorPoints>
        {
            new GuiGameplayManager.TimeColorPoints { valor = 1f, color = Color.green },
            new GuiGameplayManager.TimeColorPoints { valor = 0.5f, color = Color.yellow },
            new GuiGameplayManager.TimeColorPoints { valor = 0f, color = Color.red }
        };

        GameObject over = Ui("GameOverScreen", root);
        gui.gameOverAnimator = Anim(over, "disable");
        t = over.transform;
        gui.endGameLabelState = Label("Result", t);
        gui.endGameLabelColors = Colors(3);
        // The win and lose backgrounds start inactive.
        gui.endGameLocal = new EndGamePlayer { name = Label("PlayerName", t), loseBackground = Ui("LoseBackground", t, false), winBackground = Ui("WinBackground", t, false) };
        gui.endGameMedals = Label("RankChange", t);
        gui.endGamePositionLayout = Ui<HorizontalLayoutGroup>("Position", t);
        gui.endGamePosition = Label("Text", gui.endGamePositionLayout.transform);
        gui.endGameRankIcon = Img("RankIcon", gui.endGamePositionLayout.transform);
        gui.rankIconContent = Sprites("Rank", 3);
        gui.endGameCharacterStates = Sprites("EndState", 3);
        Btn("HomeButton", t, gui.ButtonGoToHome, "HOME");
    }

    static GuiGameplayAction Action(string name, Transform parent)
    {
        GuiGameplayAction a = Ui<GuiGameplayAction>(name, parent);
        Transform t = a.transform;
        a.icon = Img("Icon", t);
        a.backgroundColor = Img("Background", t);
        a.actionName = Label("Name", t);
        // The blocked overlay starts inactive while the Charge holder with its text stays active.
        a.blockContent = Ui("Blocked", t, false);
        a.blockTextHolder = Ui("Charge", t);
        a.blockText = Label("Text", a.blockTextHolder.transform);
        // The button sits on the action object itself; PointerDown and PointerUp call
        // SelectBehaviour on the action instead of pressing it.
        a.selectButton = a.gameObject.AddComponent<Button>();
        a.animController = Anim(a.gameObject);
        // Deactivated last, after every child exists, so each slot stays out of Find and Screen
        // until it is turned on.
        a.gameObject.SetActive(false);
        return a;
    }

    static GuiGameplayCharacter QueueSlot(string name, Transform parent)
    {
        GuiGameplayCharacter s = Ui<GuiGameplayCharacter>(name, parent);
        Transform t = s.transform;
        s.icon = Img("Icon", t);
        s.backgroundTeamColor = Img("Team", t);
        s.frameUp = Img("FrameUp", t);
        s.frameDown = Img("FrameDown", t);
        s.animController = Anim(s.gameObject);
        s.lifeBar = Img("Life", t);
        s.effectHolder = Ui("Effects", t).transform;
        // Each queue slot has its own effect icon template under a separate inactive holder named
        // SlotPrefab.
        s.effectContent = Img("Effect", Holder("SlotPrefab", false));
        // The DEAD marker starts inactive.
        s.stateHolderDie = Ui("Dead", t, false);
        Label("Text", s.stateHolderDie.transform, "DEAD");
        return s;
    }
    #endregion

    #region Input
    // The n-th (from 0) active object with this name, written "Name" or "Name#n".
    public static GameObject Find(string name)
    {
        // Splits an optional #n count off the end: "Hero0#1" gives n = 1 and the name Hero0. hash
        // > 0 leaves a name that starts with '#' whole, and a suffix that is not a number leaves
        // the name as it is with n = 0.
        int n = 0, hash = name.LastIndexOf('#');
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash);
        // Searched root by root, each tree parent before children, counting only shown objects;
        // the result is null when fewer than n + 1 match. With Hero0 shown on both matchmaking
        // sides, "Hero0#1" skips the first match in this order.
        return Roots().SelectMany(Tree).Where(go => go.name == name && Shown(go)).Skip(n).FirstOrDefault();
    }

    // Active and not on a screen that its Animator hid ("disable" after "enable"; the tooltip by its "Active" bool).
    static bool Shown(GameObject go)
    {
        // Walks from the object up through every parent; any Animator on the way can hide the
        // whole branch.
        if (!go.activeInHierarchy) return false;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            Animator anim = t.GetComponent<Animator>();
            // Only the latest "enable" or "disable" in the history counts and other entries are
            // ignored: a history of disable, enable, Hit leaves the object shown, and an empty
            // history gives null, which also counts as shown.
            if (anim != null && (anim.history.LastOrDefault(h => h == "enable" || h == "disable") == "disable" || (t.name == "ToolTip" && !anim.GetBool("Active"))))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Roots are every found Transform with no parent, in the order FindObjectsOfType returns them.
    /// </summary>
    static IEnumerable<GameObject> Roots() => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);

    /// <summary>
    /// Depth-first, each object before its children, inactive ones included; callers filter by
    /// Shown.
    /// </summary>
    static IEnumerable<GameObject> Tree(GameObject go) => new[] { go }.Concat(go.transform.Cast<Transform>().SelectMany(c => Tree(c.gameObject)));

    public static bool Type(string name, string text)
    {
        InputField field = Find(name)?.GetComponent<InputField>();
        // Only a found, shown and interactable InputField takes the text; the return says whether
        // it did.
        if (field == null || !field.interactable) return false;
        field.text = text;
        return true;
    }

    // Pointer down on a UI object. A skill button (GuiGameplayAction) takes its pointer events itself.
    public static bool PointerDown(string name)
    {
        // Without a GuiGameplayAction the pointer down does nothing and only reports whether the
        // object was found; on an action it calls SelectBehaviour(0).
        GameObject go = Find(name);
        GuiGameplayAction action = go?.GetComponent<GuiGameplayAction>();
        if (action == null) return go != null;
        action.SelectBehaviour(0);
        return true;
    }

    // Pointer up: a click on a button or toggle; a skill button is released (3) and left (1), staying selected.
    public static bool PointerUp(string name)
    {
        GameObject go = Find(name);
        if (go == null) return false;
        GuiGameplayAction action = go.GetComponent<GuiGameplayAction>();
        if (action != null)
        {
            action.SelectBehaviour(3);
            action.SelectBehaviour(1);
            return true;
        }
        Toggle toggle = go.GetComponent<Toggle>();
        // A toggle is checked before a button, so an object with both is pressed as a toggle; an
        // object with neither, or whose Press reports false, gives false.
        if (toggle != null) return toggle.Press();
        Button button = go.GetComponent<Button>();
        return button != null && button.Press();
    }

    /// <summary>
    /// PointerUp runs only if PointerDown found the object, and it calls Find again, so the #n
    /// count applies to what is shown at that moment.
    /// </summary>
    public static bool Press(string name) => PointerDown(name) && PointerUp(name);

    // The mouse enters a board cell and clicks it (HexagoTableCollider's OnMouseEnter and OnMouseUpAsButton).
    public static bool ClickCell(int id)
    {
        // Gives false when there is no board or GetPart finds no cell for the id.
        HexagonTablePart part = HexagonTableManager.Instance == null ? null : HexagonTableManager.Instance.GetPart(id);
        if (part == null) return false;
        GameObject collider = part.GetComponentInChildren<HexagoTableCollider>().gameObject;
        // Moving to a new cell sends OnMouseExit to the previous collider and OnMouseEnter to this
        // one; clicking the same cell again skips both, so ClickCell(8) twice enters once and
        // clicks twice.
        if (hovered != null && hovered != collider) hovered.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
        if (hovered != collider) collider.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
        hovered = collider;
        // The click is sent on every call; DontRequireReceiver lets the message pass when no
        // component handles it.
        collider.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
        return true;
    }
    #endregion

    #region Output
    // What the screen shows: the texts of the shown UI objects, with the buttons, toggles and fields one can use.
    public static List<string> Screen()
    {
        // Lines come root by root in search order, then one line per music source that is playing
        // and not muted, and none of those without a SoundManager.
        List<string> lines = new List<string>();
        foreach (GameObject root in Roots()) Show(root, lines);
        foreach (AudioSource music in SoundManager.Instance == null ? new List<AudioSource>() : SoundManager.Instance.musicsSource)
            if (music.isPlaying && !music.mute) lines.Add("(music: " + music.name + ")");
        return lines;
    }

    static void Show(GameObject go, List<string> lines)
    {
        // A hidden or non-UI object ends the walk for its whole branch, since this returns before
        // visiting the children.
        if (!(go.transform is RectTransform) || !Shown(go)) return;
        Selectable sel = go.GetComponent<Selectable>();
        Text text = go.GetComponent<Text>();
        // An input field shows as [UsernameInput: "abc"], a toggle as [MusicMuteToggle on] or off,
        // any other Selectable as [Name], and those two add " (off)" when not interactable. A Text
        // on a Selectable's own object is not listed, but children still are, so a button's
        // Caption follows it; empty texts are skipped.
        if (sel is InputField field) lines.Add(string.Format("[{0}: \"{1}\"]", go.name, field.text));
        else if (sel != null) lines.Add(string.Format("[{0}{1}{2}]", go.name, sel is Toggle toggle ? (toggle.isOn ? " on" : " off") : "", sel.interactable ? "" : " (off)"));
        else if (text != null && text.text != "") lines.Add(text.text);
        foreach (Transform child in go.transform) Show(child.gameObject, lines);
    }

    // The board as rows of cells: id, * a walk or target cell, + in a skill's area, the unit (side A/B, hero id, health).
    public static List<string> Board()
    {
        List<string> lines = new List<string>();
        HexagonTableManager table = HexagonTableManager.Instance;
        BattleManager battle = BattleManager.Instance;
        // An empty list until the board and battle exist and the first side has its user.
        if (table == null || battle == null || battle.playerOne.user == null) return lines;
        // The top row is printed first, so row 0, PlayerOne's start row, is the last line; odd
        // rows are indented four spaces to match their half-cell shift.
        for (int r = Rows - 1; r >= 0; r--)
        {
            string row = r % 2 == 1 ? "    " : "";
            for (int c = 0; c < Columns; c++)
            {
                HexagonTablePart p = table.GetPart(r * Columns + c);
                CharacterBehaviour u = p.content;
                // Side A for the first side's user, B for any other, then hero id and health: hero
                // 5 of PlayerOne at 100 health is A5:100.
                string unit = u == null ? "" : string.Format("{0}{1}:{2}", u.userId == battle.playerOne.user.id ? "A" : "B", u.characterId, u.status.health);
                // The id in two characters, a marker and the unit padded to seven: * for a nonzero
                // basicBehaviour or skillBehaviour 2 or 4, + for any other nonzero skillBehaviour,
                // else a space. Cell 2 holding A5:100 with no marks gives " 2 A5:100 ".
                row += string.Format("{0,2}{1}{2,-7}", p.id, p.basicBehaviour != 0 || p.skillBehaviour == 2 || p.skillBehaviour == 4 ? "*" : p.skillBehaviour != 0 ? "+" : " ", unit);
            }
            lines.Add(row);
        }
        if (battle.battleState == BattleState.OnBattle)
        {
            // Only during OnBattle: the current unit's hero name from the GameManager data, its
            // owner's name and its cell id.
            CharacterBehaviour now = battle.GetCurrentCharacter();
            lines.Add(string.Format("Turn: {0} of {1} (cell {2})", GameManager.Instance.data.GetCharacter(now.characterId).name, battle.GetPlayer(now.userId).user.name, now.tablePart.id));
        }
        return lines;
    }
    #endregion
}

// Placeholder for an animation clip's event: fires the message a time after the object is shown.
public class ClipEvent : MonoBehaviour
{
    /// <summary>
    /// Seconds from enabling to the message; each OnEnable schedules one call.
    /// </summary>
    public float time;
    /// <summary>
    /// Sent with SendMessage to the components of this same object; with DontRequireReceiver a name
    /// nobody handles does nothing.
    /// </summary>
    public string message;

    void OnEnable() { Invoke("Fire", time); }

    void Fire() { SendMessage(message, SendMessageOptions.DontRequireReceiver); }
}
