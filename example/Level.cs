/*
 * Builds the level in code as a scene would hold it: box colliders for floor and walls, one canvas
 * of hidden UI, the managers, the player, the pursuer, two doors, two notes, three code boxes, the
 * blackboard and the final door. Each script's public fields are filled and each UI event is wired
 * to its handler, as the inspector would do. The constructor's order matters: the canvas exists
 * before any panel, the player before BuildOni reads it, and the pursuer before the final door is
 * given it. The puzzle data chains together: the notes give the boxes' codes, and two boxes give
 * the words the blackboard sorts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// The level as a Unity scene would hold it, built in code with every reference the scripts read.
/// North is +z and east is +x; the player starts at the origin facing north.
/// </summary>
public class Level
{
    public PlayerController player;
    public OniAIController oni;
    public UIManager ui;
    public DoorController[] doors;
    public ReadableObjectController[] notes;
    public RiddleBoxController[] boxes;
    public BlackboardController blackboard;
    public FinalDoorController finalDoor;
    /// <summary>
    /// Kept so Play can press the blackboard's reset; Play only does so while the button's panel is
    /// shown.
    /// </summary>
    public Button resetButton;
    /// <summary>
    /// The parent of every panel and loose label; Text hides any label placed directly on it.
    /// </summary>
    Transform canvas;

    /// <summary>
    /// The demo flag reaches only the pursuer, as its isDemoMode.
    /// </summary>
    public static Level Build(bool demo) => new Level(demo);

    Level(bool demo)
    {
        // Floor, walls and a low beam to crouch under (y 1.5 to 3, z 10 to 11).
        Solid("Floor", new Vector3(15, -0.5f, 20), new Vector3(60, 1, 60));
        // The corridor walls cover x -3.5 to -3 and 3 to 3.5; the west one runs z -2 to 20, the
        // east one only to z 14, so the corridor's east side is open from z 14 up to the final
        // wall at z 20.2.
        Solid("CorridorWestWall", new Vector3(-3.25f, 1.5f, 9), new Vector3(0.5f, 3, 22));
        Solid("CorridorEastWall", new Vector3(3.25f, 1.5f, 6), new Vector3(0.5f, 3, 16));
        Solid("SouthWall", new Vector3(0, 1.5f, -2.25f), new Vector3(7, 3, 0.5f));
        Solid("LowBeam", new Vector3(0, 2.25f, 10.5f), new Vector3(6, 1.5f, 1));
        // Each piece is 1.5 wide at x ±2.25, so they cover x -3 to -1.5 and 1.5 to 3, leaving a
        // 3-unit gap at x 0 that Door1 (3 wide, centred at x 0) fills.
        Solid("Door1WallWest", new Vector3(-2.25f, 1.5f, 13.2f), new Vector3(1.5f, 3, 0.4f));
        Solid("Door1WallEast", new Vector3(2.25f, 1.5f, 13.2f), new Vector3(1.5f, 3, 0.4f));
        Solid("FinalWallWest", new Vector3(-2.25f, 1.5f, 20.2f), new Vector3(1.5f, 3, 0.4f));
        // The final wall leaves the gap x -1.5 to 1.5 for the final door; its east piece reaches x
        // 10.5, where the hall's west wall begins at z 20.2.
        Solid("FinalWallEast", new Vector3(6, 1.5f, 20.2f), new Vector3(9, 3, 0.4f));
        // The hall's walls enclose roughly x 3.5 to 45 and z 13.8 to 45; the pursuer starts inside
        // at (30, 18).
        Solid("HallSouthWall", new Vector3(24.25f, 1.5f, 13.8f), new Vector3(41.5f, 3, 0.4f));
        Solid("HallWestWall", new Vector3(10.75f, 1.5f, 32.6f), new Vector3(0.5f, 3, 24.8f));
        Solid("HallNorthWall", new Vector3(27.75f, 1.5f, 45.25f), new Vector3(34.5f, 3, 0.5f));
        Solid("HallEastWall", new Vector3(45.25f, 1.5f, 29.5f), new Vector3(0.5f, 3, 31));
        // These pieces cover x 10.5 to 28.5 and 31.5 to 45 at z 30.2, so the only way north is the
        // 3-wide gap at x 30 that Door2 fills, which lies on the pursuer's patrol line.
        Solid("Door2WallWest", new Vector3(19.5f, 1.5f, 30.2f), new Vector3(18, 3, 0.4f));
        Solid("Door2WallEast", new Vector3(38.25f, 1.5f, 30.2f), new Vector3(13.5f, 3, 0.4f));

        var canvasObject = new GameObject("Canvas", typeof(RectTransform));
        canvasObject.AddComponent<Canvas>().scaleFactor = 2f;
        canvas = canvasObject.transform;

        ui = new GameObject("UIManager").AddComponent<UIManager>();
        // Labels parented straight to the canvas start hidden (see Text), so the hint, subtitle
        // and both end screens stay off until UIManager shows them.
        ui.interactionHint_E = Text("HintE", canvas, "E : 調べる").gameObject;
        ui.interactionHintText = Text("HintText", canvas, "");
        ui.subtitleText = Text("Subtitle", canvas, "");
        // Panel hides the fade object and it starts transparent; UIManager.FadeScreen activates it
        // when it runs.
        ui.fadeCanvasGroup = Panel("Fade", canvas).AddComponent<CanvasGroup>();
        ui.fadeCanvasGroup.alpha = 0f;
        ui.gameOverPanel = Text("GameOverScreen", canvas, "GAME OVER").gameObject;
        ui.gameClearPanel = Text("GameClearScreen", canvas, "GAME CLEAR").gameObject;
        // InventoryManager shares this object with GameDataManager and, in its Start, copies the
        // items from GameDataManager's loaded save.
        var data = new GameObject("GameDataManager");
        data.AddComponent<GameDataManager>();
        data.AddComponent<InventoryManager>();

        // The player, inside the opening trigger.
        var playerObject = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        // Play.Status prints this controller's height, so crouching shows there.
        playerObject.AddComponent<CharacterController>();
        player = playerObject.AddComponent<PlayerController>();
        player.playerCamera = new GameObject("PlayerCamera").AddComponent<Camera>();
        // Footsteps loop from the player object itself; walkSound and dashSound are the clips for
        // the two paces.
        player.footstepAudioSource = playerObject.AddComponent<AudioSource>();
        player.footstepAudioSource.loop = true;
        player.walkSound = new AudioClip("footsteps_walk");
        player.dashSound = new AudioClip("footsteps_dash");
        player.heartbeatAudioSource = new GameObject("Heartbeat").AddComponent<AudioSource>();
        // Parented to the player so the heartbeat sound moves with it; Play.Status reports its
        // volume and pitch while it plays.
        player.heartbeatAudioSource.transform.SetParent(playerObject.transform);
        player.heartbeatAudioSource.clip = new AudioClip("heartbeat");
        player.heartbeatAudioSource.loop = true;
        player.staminaSlider = new GameObject("StaminaSlider", typeof(RectTransform)).AddComponent<Slider>();
        // The slider sits on the canvas without being hidden; Play.Status prints its value as
        // stamina.
        player.staminaSlider.transform.SetParent(canvas);
        // The 4 by 2 by 4 trigger is centred on the origin, so the player, who starts at the
        // origin, is already inside it.
        var opening = Box(new GameObject("OpeningTrigger"), Vector3.zero, new Vector3(4, 2, 4), true);
        opening.gameObject.AddComponent<OpeningEventTrigger>();
        var events = new GameObject("GameEventManager").AddComponent<GameEventManager>();
        events.playerController = player;
        // GameEventManager shows these one per left click while the player is locked, then saves
        // the opening as finished.
        events.openingMessages = new[] { "……ここはどこだ？", "出口を探さないと。", "何かの気配がする……" };

        doors = new[]
        {
            Door("Door1", new Vector3(0, 1.25f, 13.2f)),
            Door("Door2", new Vector3(30, 1.25f, 30.2f)),
        };
        // Note1 gives the codes of BoxA and BoxB, and Note2 the code of BoxC.
        notes = new[]
        {
            Note("Note1", new Vector3(2.5f, 0.5f, 1.5f), "東の小箱の番号: 0417\n西の小箱の番号: 2580"),
            Note("Note2", new Vector3(-2.5f, 0.5f, 1.5f), "一番奥の箱は 7319。\n走ると足音が響く。鬼に気をつけろ。"),
        };
        // The rewards 星 and 空 are the two keywords the blackboard is given; BoxC rewards a note
        // rather than a keyword.
        boxes = new[]
        {
            CodeBox("BoxA", new Vector3(2.5f, 0.5f, 5), "0417", "星", "「星」と書かれた紙片を手に入れた。"),
            CodeBox("BoxB", new Vector3(-2.5f, 0.5f, 5), "2580", "空", "「空」と書かれた紙片を手に入れた。"),
            CodeBox("BoxC", new Vector3(2.5f, 0.5f, 8.5f), "7319", "最後のメモ", "これが最後のメモだ……。黒板に貼ってじっくり考えてみよう……"),
        };
        BuildBlackboard();

        // BuildOni reads player for the pursuer's playerController, so the player must be built
        // first; the player and the final door are then each given the pursuer.
        oni = BuildOni(demo);
        player.oniAI = oni;

        var finalDoorObject = new GameObject("FinalDoor") { tag = "FinalDoor" };
        // Same size as the other doors, but it gets no NavMeshObstacle, so an agent's path is not
        // cut short at it.
        Box(finalDoorObject, new Vector3(0, 1.25f, 20.2f), new Vector3(3, 2.5f, 0.4f), false);
        finalDoorObject.AddComponent<Animator>();
        finalDoorObject.AddComponent<AudioSource>();
        finalDoor = finalDoorObject.AddComponent<FinalDoorController>();
        // Either word is accepted; the list is added to, not replaced.
        finalDoor.correctWords.AddRange(new[] { "よぞら", "yozora" });
        finalDoor.unlockSound = new AudioClip("final_door_unlock");
        finalDoor.answerUIPanel = Panel("FinalDoorPanel", canvas);
        Text("FinalDoorQuestion", finalDoor.answerUIPanel.transform, "扉には「合言葉を告げよ」と刻まれている。");
        finalDoor.answerInputField = Field("AnswerField", finalDoor.answerUIPanel.transform);
        finalDoor.feedbackText = Text("AnswerFeedback", finalDoor.answerUIPanel.transform, "");
        // Play raises these same events itself when it types into and submits the field.
        finalDoor.answerInputField.onSelect.AddListener(_ => finalDoor.OnInputFieldSelect());
        finalDoor.answerInputField.onDeselect.AddListener(_ => finalDoor.OnInputFieldDeselect());
        finalDoor.answerInputField.onSubmit.AddListener(_ => finalDoor.CheckAnswer());
        finalDoor.oniAI = oni;
        // The warp points (22, 16) and (22, 19) and the summon point (6, 17) all lie between the
        // hall's south wall at z 13.8 and z 20.2, on the floor the corridor's open east side leads
        // into.
        finalDoor.oniWarpPoints = new[] { Point("OniWarpPoint1", 22, 16), Point("OniWarpPoint2", 22, 19) };
        finalDoor.oniSummonPoint = Point("OniSummonPoint", 6, 17);
    }

    OniAIController BuildOni(bool demo)
    {
        var oniObject = new GameObject("Oni") { layer = LayerMask.NameToLayer("OniBody") };
        oniObject.transform.position = new Vector3(30, 0, 18);
        // The transform is placed first, so Box stores the centre relative to it: (30, 1, 18)
        // minus (30, 0, 18) gives (0, 1, 0), one unit above the pursuer's feet.
        Box(oniObject, new Vector3(30, 1, 18), new Vector3(1, 2, 1), false);
        oniObject.AddComponent<MeshRenderer>();
        var oniAI = oniObject.AddComponent<OniAIController>();
        // The agent halts once within 1 unit of its path's end.
        oniObject.GetComponent<NavMeshAgent>().stoppingDistance = 1f;
        var catchObject = new GameObject("CatchTrigger") { layer = oniObject.layer };
        catchObject.transform.SetParent(oniObject.transform, false);
        // The child is placed with its parent's position, so the same world point again gives a
        // centre of (0, 1, 0); at 3 by 2 by 3 this box is wider than the 1 by 2 by 1 body and
        // reaches the player first.
        Box(catchObject, new Vector3(30, 1, 18), new Vector3(3, 2, 3), true);
        // A trigger contact in Unity needs a Rigidbody on one of the two colliders.
        catchObject.AddComponent<Rigidbody>();
        catchObject.AddComponent<CatchTrigger>();
        oniAI.playerController = player;
        oniAI.isDemoMode = demo;
        // The patrol starts at the spawn point, goes north through Door2's gap to z 40, then back
        // to z 25.
        oniAI.patrolPoints = new[] { Point("PatrolPoint1", 30, 18), Point("PatrolPoint2", 30, 40), Point("PatrolPoint3", 30, 25) };
        // Three messages, one for each catch.
        oniAI.caughtMessages = new[] { "捕まった……！ まだ逃げられる。", "また捕まった……次はない。", "もう逃げられない……" };
        oniAI.patrolSound = new AudioClip("oni_patrol");
        oniAI.chaseSound = new AudioClip("oni_chase");
        oniAI.discoverySound = new AudioClip("oni_discovery");
        oniAI.finalChaseMusic = new AudioClip("final_chase_music");
        return oniAI;
    }

    void BuildBlackboard()
    {
        var boardObject = new GameObject("Blackboard") { tag = "Blackboard" };
        // The board covers x -3 to -2.6, flush against the corridor's west wall, level with BoxC
        // at z 8.5.
        Box(boardObject, new Vector3(-2.8f, 1.25f, 8.5f), new Vector3(0.4f, 2.5f, 2), false);
        blackboard = boardObject.AddComponent<BlackboardController>();
        blackboard.blackboardPanel = Panel("BlackboardPanel", canvas);
        Transform panel = blackboard.blackboardPanel.transform;
        blackboard.riddleTextContainer = new GameObject("Poem_Area", typeof(RectTransform));
        blackboard.riddleTextContainer.transform.SetParent(panel);
        Text("PoemText", blackboard.riddleTextContainer.transform, "『星』が瞬く夜の『空』——二つの言葉を一つにして、その名を扉に告げよ。");
        blackboard.wordBankArea = new GameObject("WordBank", typeof(RectTransform)).transform;
        blackboard.wordBankArea.SetParent(panel);
        ((RectTransform)blackboard.wordBankArea).anchoredPosition = new Vector2(0, -100);
        resetButton = new GameObject("ResetButton", typeof(RectTransform)).AddComponent<Button>();
        resetButton.transform.SetParent(panel);
        // The reset button calls ResetWordPositions directly, with no UI of its own.
        resetButton.onClick.AddListener(blackboard.ResetWordPositions);
        // The card template is not under the canvas, which is how Play.Cards leaves it out of the
        // cards on the board.
        blackboard.wordPrefab = new GameObject("WordCard", typeof(RectTransform), typeof(DraggableWord));
        // Play reads a card's word from its first text child, which is this label.
        Text("Label", blackboard.wordPrefab.transform, "");
        // The keywords match the rewards of BoxA and BoxB.
        blackboard.allKeywords.AddRange(new[] { "星", "空" });
    }

    DoorController Door(string name, Vector3 center)
    {
        var go = new GameObject(name) { tag = "Door" };
        Box(go, center, new Vector3(3, 2.5f, 0.4f), false);
        // With the obstacle enabled, an agent's straight path through the door ends 0.1 short of
        // its collider.
        go.AddComponent<NavMeshObstacle>();
        var door = go.AddComponent<DoorController>();
        // The offset moves the door 2.6 east and 0.45 south when opened.
        door.openOffset = new Vector3(2.6f, 0, -0.45f);
        door.openSound = new AudioClip("door_open");
        door.closeSound = new AudioClip("door_close");
        return door;
    }

    ReadableObjectController Note(string name, Vector3 center, string text)
    {
        // Notes and code boxes share the PuzzleObject tag.
        var go = new GameObject(name) { tag = "PuzzleObject" };
        Box(go, center, new Vector3(1, 1, 1.6f), false);
        var note = go.AddComponent<ReadableObjectController>();
        // Each note gets its own hidden panel on the canvas, holding the note's text.
        note.displayUIPanel = Panel(name + "Panel", canvas);
        Text(name + "Text", note.displayUIPanel.transform, text);
        return note;
    }

    RiddleBoxController CodeBox(string name, Vector3 center, string code, string reward, string subtitle)
    {
        var go = new GameObject(name) { tag = "PuzzleObject" };
        Box(go, center, new Vector3(1, 1, 1.6f), false);
        var box = go.AddComponent<RiddleBoxController>();
        // The object's name doubles as the box's uniqueId, so BoxA, BoxB and BoxC differ.
        box.uniqueId = name;
        box.correctPassword = code;
        box.rewardPoemItemName = reward;
        box.subtitleMessage = subtitle;
        box.unlockSound = new AudioClip("box_unlock");
        box.correctDigitSound = new AudioClip("digit_correct");
        box.wrongDigitSound = new AudioClip("digit_wrong");
        box.passwordUIPanel = Panel(name + "Panel", canvas);
        Text(name + "Label", box.passwordUIPanel.transform, "4桁の番号を入力してください");
        box.passwordInputField = Field(name + "Field", box.passwordUIPanel.transform);
        box.feedbackText = Text(name + "Feedback", box.passwordUIPanel.transform, "");
        // onValueChanged fires as digits are entered, and the box checks its input each time.
        box.passwordInputField.onValueChanged.AddListener(_ => box.OnInputChanged());
        box.passwordInputField.onSelect.AddListener(_ => box.OnInputFieldSelect());
        box.passwordInputField.onDeselect.AddListener(_ => box.OnInputFieldDeselect());
        return box;
    }

    /// <summary>A world object whose box collider is centred on the given point.</summary>
    static Collider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
    {
        var box = go.AddComponent<Collider>();
        // The centre is stored relative to the object; for objects left at the origin it equals
        // the world point given.
        box.center = center - go.transform.position;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static void Solid(string name, Vector3 center, Vector3 size) => Box(new GameObject(name), center, size, false);

    static Transform Point(string name, float x, float z)
    {
        var point = new GameObject(name).transform;
        // Points sit at y 0, the top of the floor (centre -0.5, height 1).
        point.position = new Vector3(x, 0, z);
        return point;
    }

    /// <summary>A hidden UI panel, shown by the script that owns it.</summary>
    static GameObject Panel(string name, Transform parent)
    {
        var panel = new GameObject(name, typeof(RectTransform));
        panel.transform.SetParent(parent);
        // Panels start inactive; their owning script activates them.
        panel.SetActive(false);
        return panel;
    }

    static TMP_Text Text(string name, Transform parent, string text)
    {
        var label = new GameObject(name, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        label.transform.SetParent(parent);
        label.text = text;
        // Only a label directly on a canvas starts hidden; a label inside a panel stays active and
        // shows with its panel.
        if (parent.GetComponent<Canvas>() != null) label.gameObject.SetActive(false);
        return label;
    }

    static TMP_InputField Field(string name, Transform parent)
    {
        var field = new GameObject(name, typeof(RectTransform)).AddComponent<TMP_InputField>();
        field.transform.SetParent(parent);
        return field;
    }
}
