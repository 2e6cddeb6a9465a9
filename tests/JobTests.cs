/*
 * Plays each job of the game through the Game harness. Every test starts a level, sets the player
 * with Place and the pursuer with PlaceOni, and feeds string commands such as walk, press, look,
 * type and wait to Run. It then checks objects, the save text, and the sounds and messages that
 * Run returns. A second Game given g.dir reads the first one's save folder.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>One test for each job of the game, played from the example's start.</summary>
public class JobTests
{
    /// <summary>
    /// The first subtitle shows at once and two clicks bring the later line, but the player can
    /// move only after the third click; a 0.5 s walk then reaches about z 1.51. A second start on
    /// the same folder skips the opening and keeps that position.
    /// </summary>
    [Fact]
    public void Opening_shows_each_message_a_click_each_then_saves_and_a_later_start_skips_it()
    {
        using var g = new Game(skipOpening: false);
        Assert.Equal("……ここはどこだ？", g.level.ui.subtitleText.text);
        Assert.Contains("何かの気配がする……", g.Run("click", "click"));
        Assert.False(g.player.CanMove);
        g.Run("click", "walk 0 1 0.5");
        Assert.Contains("\"openingEventFinished\": true", g.save);
        Assert.Equal(1.51f, g.pos.z, 0.02f);
        // Stores the walked position that the second start checks.
        GameDataManager.instance.SaveGame();

        using var again = new Game(g.dir, skipOpening: false);
        Assert.False(again.level.ui.subtitleText.gameObject.activeSelf);
        Assert.True(again.player.CanMove);
        Assert.Equal(1.51f, again.pos.z, 0.02f);
    }

    /// <summary>
    /// A 1 s walk ends near z 3.51 at footstep volume 1; a 0.8 s sprint raises the volume to 5 and
    /// drains stamina to 4.2. Looks turn 2 degrees per unit: 45 gives a yaw of 90, and 100 upward
    /// stops the pitch at 280, that is -80.
    /// </summary>
    [Fact]
    public void Walking_sprinting_crouching_falling_and_looking_move_the_player()
    {
        using var g = new Game();
        Assert.Contains("footsteps_walk", g.Run("walk 0 1 1"));
        Assert.Equal(1f, g.player.CurrentFootstepVolume);
        Assert.Equal(3.51f, g.pos.z, 0.02f);
        Assert.Contains("footsteps_dash", g.Run("walk 0 1 0.8 LeftShift"));
        Assert.Equal(5f, g.player.CurrentFootstepVolume);
        Assert.True(g.pos.z > 3.51f + 3.5f);
        Assert.Equal(4.2f, g.player.staminaSlider.value, 0.05f);

        g.Run("press Space", "wait 0.3");
        Assert.Equal(1.2f, g.player.GetComponent<CharacterController>().height);
        // The 1 m lift puts the player in the air, so the next wait shows the fall back to y 0.
        g.player.transform.position += Vector3.up;
        g.Run("wait 1", "look 45 0", "look 0 100");
        Assert.Equal(0f, g.pos.y, 0.01f);
        Assert.Equal(90f, g.player.transform.eulerAngles.y, 0.1f);
        Assert.Equal(280f, g.player.playerCamera.transform.localEulerAngles.x, 0.1f);
    }

    /// <summary>
    /// Facing 180 aims away from the note, so E shows no hint and opens nothing; at 90 the 0.02 s
    /// wait comes before E, which opens the note.
    /// </summary>
    [Fact]
    public void Aiming_at_something_within_reach_shows_the_E_hint_and_E_acts_on_it()
    {
        using var g = new Game();
        GameObject hint = g.level.ui.interactionHint_E;
        g.Place(0, 1.5f, 180);
        g.Run("press E");
        Assert.False(hint.activeSelf);
        Assert.False(g.level.notes[0].displayUIPanel.activeSelf);
        g.Place(0, 1.5f, 90);
        g.Run("wait 0.02", "press E");
        Assert.True(hint.activeSelf);
        Assert.True(g.level.notes[0].displayUIPanel.activeSelf);
    }

    /// <summary>
    /// Two quick presses give a single door_open, and the open door rests at x 2.6 with its
    /// NavMeshObstacle off. Closing turns the obstacle back on and returns x to 0, so a 1 s walk
    /// from z 12.3 halts at 12.5.
    /// </summary>
    [Fact]
    public void A_door_slides_open_and_shut_with_its_sound_and_blocks_when_shut()
    {
        using var g = new Game();
        DoorController door = g.level.doors[0];
        var obstacle = door.GetComponent<NavMeshObstacle>();
        g.Place(0, 12.3f, 0);
        string heard = g.Run("press E", "press E", "wait 1");
        Assert.Single(Regex.Matches(heard, "door_open"));
        Assert.False(obstacle.enabled);
        Assert.Equal(new Vector3(2.6f, 0, -0.45f), door.transform.position);

        g.Place(0, 12, 70);
        Assert.Contains("door_close", g.Run("press E", "wait 1"));
        Assert.True(obstacle.enabled);
        Assert.Equal(0f, door.transform.position.x, 0.001f);
        g.Place(0, 12.3f, 0);
        g.Run("walk 0 1 1");
        Assert.Equal(12.5f, g.pos.z, 0.01f);
    }

    /// <summary>
    /// The note's text holds 0417; while it is open a walk leaves z at 1.5, but a look of 5 still
    /// turns the body from 90 to 100 degrees.
    /// </summary>
    [Fact]
    public void A_note_shows_while_the_player_looks_but_does_not_move_and_Q_closes_it()
    {
        using var g = new Game();
        GameObject panel = g.level.notes[0].displayUIPanel;
        g.Place(0, 1.5f, 90);
        Assert.Contains("0417", g.Run("press E"));
        g.Run("walk 0 1 0.5", "look 5 0");
        Assert.Equal(1.5f, g.pos.z);
        Assert.Equal(100f, g.player.transform.eulerAngles.y, 0.1f);
        g.Run("press Q");
        Assert.False(panel.activeSelf);
        Assert.True(g.player.CanMove);
    }

    /// <summary>
    /// The 0417 from the note opens the first box, adds 星, records BoxA in the save and closes the
    /// panel; look 90 0 then turns 180 degrees to the second box, whose panel Q closes.
    /// </summary>
    [Fact]
    public void The_right_code_opens_the_box_with_its_reward_and_saves_and_Q_closes_a_panel()
    {
        using var g = new Game();
        RiddleBoxController box = g.level.boxes[0];
        g.Place(0, 5, 90);
        string shown = g.Run("press E", "type 0417", "wait 0.2");
        Assert.Contains("box_unlock", shown);
        Assert.Contains("「星」と書かれた紙片を手に入れた。", shown);
        Assert.True(box.GetComponent<Animator>().GetBool("IsOpen"));
        Assert.Contains("星", InventoryManager.instance.items);
        Assert.Contains("\"BoxA\"", g.save);
        Assert.False(box.passwordUIPanel.activeSelf);

        g.Run("look 90 0", "press E");
        Assert.True(g.level.boxes[1].passwordUIPanel.activeSelf);
        g.Run("press Q");
        Assert.False(g.level.boxes[1].passwordUIPanel.activeSelf);
        Assert.True(g.player.CanMove);
    }

    /// <summary>
    /// With no keywords the board opens with the cursor but no riddle and no cards. Holding 星 and
    /// 最後のメモ shows the riddle and exactly one card, for 星; a drag of 100 moves it 50, and reset
    /// returns it to 0.
    /// </summary>
    [Fact]
    public void The_blackboard_shows_the_riddle_with_the_item_and_a_card_for_each_keyword_held()
    {
        using var g = new Game();
        BlackboardController board = g.level.blackboard;
        g.Place(0, 8.5f, 270);
        g.Run("press E");
        Assert.True(Cursor.visible);
        Assert.False(board.riddleTextContainer.activeSelf);
        Assert.Equal(0, board.wordBankArea.childCount);
        g.Run("press Q");
        Assert.False(board.blackboardPanel.activeSelf);

        InventoryManager.instance.AddItem("星");
        InventoryManager.instance.AddItem("最後のメモ");
        g.Run("press E", "drag 星 100 40");
        Assert.True(board.riddleTextContainer.activeSelf);
        var card = (RectTransform)board.wordBankArea.GetChild(0);
        Assert.Equal(1, board.wordBankArea.childCount);
        Assert.Equal(50f, card.anchoredPosition.x);
        g.Run("reset");
        Assert.Equal(0f, card.anchoredPosition.x);
    }

    /// <summary>
    /// OnBeginDrag lifts the card from the bank to the canvas two levels up, as its last child, so
    /// it is drawn above the other UI. A delta of (100, 40) moves it (50, 20), and OnEndDrag
    /// returns it to the bank at that spot.
    /// </summary>
    [Fact]
    public void A_dragged_card_follows_the_pointer_over_the_canvas_scale_above_the_UI_and_stays_where_dropped()
    {
        using var g = new Game();
        InventoryManager.instance.AddItem("空");
        g.Place(0, 8.5f, 270);
        g.Run("press E", "wait 0.02");
        Transform bank = g.level.blackboard.wordBankArea;
        var card = bank.GetChild(0).GetComponent<DraggableWord>();
        Transform canvas = bank.parent.parent;
        var pointer = new PointerEventData { delta = new Vector2(100, 40) };
        card.OnBeginDrag(pointer);
        Assert.Same(canvas, card.transform.parent);
        Assert.Same(card.transform, canvas.GetChild(canvas.childCount - 1));
        card.OnDrag(pointer);
        card.OnEndDrag(pointer);
        Assert.Same(bank, card.transform.parent);
        Assert.Equal(new Vector2(50, 20), ((RectTransform)card.transform).anchoredPosition);
    }

    /// <summary>
    /// The loop waits at most 300 steps of 0.02 s for the agent to stop. YOZORA then disables the
    /// pursuer, opens the door and closes the panel; afterwards the player cannot walk off z 18,
    /// the pursuer stays put and the clear panel shows.
    /// </summary>
    [Fact]
    public void A_wrong_answer_is_refused_and_a_right_one_in_any_case_clears_the_game()
    {
        using var g = new Game();
        FinalDoorController door = g.level.finalDoor;
        InventoryManager.instance.AddItem("最後のメモ");
        g.Place(0, 18, 0);
        g.Run("press E", "type wrong", "submit");
        Assert.Equal("違うようだ...", door.feedbackText.text);
        Assert.Equal("", door.answerInputField.text);

        for (int i = 0; i < 300 && !g.agent.isStopped; i++) g.Run("wait 0.02");
        string shown = g.Run("type YOZORA", "submit");
        Vector3 oniAt = g.oni.transform.position;
        Assert.False(g.oni.enabled);
        Assert.True(g.agent.isStopped);
        Assert.True(door.GetComponent<Animator>().GetBool("Open"));
        Assert.Contains("final_door_unlock", shown);
        Assert.False(door.answerUIPanel.activeSelf);
        g.Run("press Q", "walk 0 -1 0.5", "wait 1");
        Assert.Equal(18f, g.pos.z);
        Assert.Equal(oniAt, g.oni.transform.position);
        Assert.True(g.level.ui.gameClearPanel.activeSelf);
    }

    /// <summary>
    /// Waits up to 1000 steps of 0.02 s for the agent to stop; E with the item then starts the
    /// chase music and leaves the pursuer between x 21.5 and 22. It reaches the summon point within
    /// 3 s, and this single catch already brings the game over panel.
    /// </summary>
    [Fact]
    public void Opening_the_final_door_with_the_item_summons_the_pursuer_to_its_point_and_its_catch_ends_the_game()
    {
        using var g = new Game();
        InventoryManager.instance.AddItem("最後のメモ");
        g.Place(0, 18, 0);
        for (int i = 0; i < 1000 && !g.agent.isStopped; i++) g.Run("wait 0.02");
        string shown = g.Run("wait 2", "press E");
        Assert.InRange(g.oni.transform.position.x, 21.5f, 22f);
        Assert.Contains("final_chase_music", shown);
        Assert.Contains("鬼に通知が届きました", g.level.finalDoor.feedbackText.text);

        g.Run("press Q");
        g.Place(0, 5, 0);
        g.Run("wait 3");
        Assert.True(Vector3.Distance(g.level.finalDoor.oniSummonPoint.position, g.oni.transform.position) < 1.5f);
        g.Run("wait 10", "click");
        Assert.Equal(1, GameDataManager.instance.GetTimesCaught());
        Assert.True(g.level.ui.gameOverPanel.activeSelf);
    }

    /// <summary>
    /// Speed 30 and a 0.1 s pause make the destination change often. Over 8 changes each one plays
    /// oni_patrol (loop) once, and the stops number one fewer or equal. A pursuer at z 25 facing a
    /// player at z 20 then chases at speed 7.35 in state 2.
    /// </summary>
    [Fact]
    public void The_pursuer_patrols_to_a_new_point_each_time_and_chases_a_player_it_sees()
    {
        using var g = new Game();
        g.oni.patrolSpeed = 30;
        g.oni.patrolWaitTime = 0.1f;
        int changes = 0;
        string heard = "";
        for (Vector3 last = g.agent.destination; changes < 8; last = g.agent.destination)
        {
            heard += g.Run("wait 0.02");
            if (!g.agent.destination.Equals(last)) changes++;
        }
        Assert.Equal(changes, Regex.Matches(heard, "oni_patrol \\(loop\\)").Count);
        Assert.InRange(Regex.Matches(heard, "oni_patrol stops").Count, changes - 1, changes);

        g.Place(20, 20, 0);
        g.PlaceOni(20, 0, 25, 180);
        Assert.Contains("oni_discovery", g.Run("wait 1"));
        Assert.Equal(2, g.oniState);
        Assert.Equal(7.35f, g.agent.speed, 0.01f);
    }

    /// <summary>
    /// A pursuer 4 units east at z 17, facing west, catches the player within 3 s: the panel
    /// closes, the save counts 1, and the player turns east and cannot walk. A click and 1.6 s
    /// later the pursuer is near (30, 0, 40) and control returns with the same pitch.
    /// </summary>
    [Fact]
    public void A_catch_turns_the_player_closes_the_answer_panel_counts_and_warps_the_pursuer_away()
    {
        using var g = new Game();
        g.Place(0, 18, 0);
        g.Run("press E");
        g.PlaceOni(4, 0, 17, 270);
        g.Run("wait 3");
        Assert.False(g.level.finalDoor.answerUIPanel.activeSelf);
        Assert.Equal("捕まった……！ まだ逃げられる。", g.level.ui.subtitleText.text);
        Assert.Contains("\"timesCaught\": 1", g.save);
        Assert.InRange(g.player.transform.eulerAngles.y, 45f, 135f);
        g.Run("walk 0 -1 0.5");
        Assert.Equal(18f, g.pos.z);
        Transform view = g.player.playerCamera.transform;
        float pitch = view.localEulerAngles.x;

        g.Run("click", "wait 1.6");
        Assert.True(Vector3.Distance(new Vector3(30, 0, 40), g.oni.transform.position) < 2);
        Assert.False(g.level.ui.fadeCanvasGroup.gameObject.activeSelf);
        Assert.True(g.player.CanMove);
        Assert.Equal(pitch, view.localEulerAngles.x, 0.01f);
    }

    /// <summary>
    /// With the AI stopped, only the pursuer's distance from a player at z 0 sets the heartbeat:
    /// silent at 21, volume 0.75 and pitch 1.5 at 12.5, 1 and 2 at 3, and stopped at 30.
    /// </summary>
    [Fact]
    public void The_heartbeat_plays_louder_and_faster_as_the_pursuer_nears_and_stops_out_of_range()
    {
        using var g = new Game();
        AudioSource heart = g.player.heartbeatAudioSource;
        g.oni.StopAI();
        g.PlaceOni(0, 0, 21, 0);
        g.Run("wait 0.02");
        Assert.False(heart.isPlaying);
        g.PlaceOni(0, 0, 12.5f, 0);
        g.Run("wait 0.02");
        Assert.True(heart.isPlaying);
        Assert.Equal((0.75f, 1.5f), (heart.volume, heart.pitch));
        g.PlaceOni(0, 0, 3, 0);
        g.Run("wait 0.02");
        Assert.Equal((1f, 2f), (heart.volume, heart.pitch));
        g.PlaceOni(0, 0, 30, 0);
        Assert.Contains("heartbeat stops", g.Run("wait 0.02"));
    }

    /// <summary>
    /// Inventory, hint flags, catch count, position and facing written by SaveGame come back in a
    /// later Game on the same folder; NewGame clears the opening flag and the inventory.
    /// </summary>
    [Fact]
    public void The_save_holds_the_game_and_a_start_loads_it()
    {
        using var g = new Game();
        GameDataManager data = GameDataManager.instance;
        InventoryManager.instance.AddItem("星");
        data.MarkHintAsTriggered("hint1");
        data.IncrementTimesCaught();
        g.Place(1, 2, 90);
        data.SaveGame();

        using var again = new Game(g.dir);
        data = GameDataManager.instance;
        Assert.Equal(new Vector3(1, 0, 2), again.pos);
        Assert.Equal(90f, again.player.transform.eulerAngles.y, 0.1f);
        Assert.Equal(new[] { "星" }, InventoryManager.instance.items);
        Assert.True(data.IsHintTriggered("hint1"));
        Assert.False(data.IsHintTriggered("hint2"));
        Assert.Equal(1, data.GetTimesCaught());
        data.ResetTimesCaught();
        Assert.Equal(0, data.GetTimesCaught());
        data.NewGame();
        Assert.False(data.IsOpeningEventFinished());
        Assert.Empty(data.LoadedGameData.inventoryItems);
    }
}
