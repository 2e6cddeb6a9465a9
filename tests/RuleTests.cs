/*
 * Checks the rules behind the jobs: wrong inputs and locked fields, reloads on the same save
 * folder, hearing, sight and catches, stamina, crouching, preferences, and older or demo setups.
 * Each test builds its own Game and drives it with Run commands.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Against 0417 the 5 is wrong in the second place, so Error shows and the following 4 is
    /// refused, leaving 05. After 0.5 s the field and text are wiped, and the right code then opens
    /// the box.
    /// </summary>
    [Fact]
    public void A_wrong_digit_shows_Error_and_locks_the_field_until_the_guess_is_wiped_half_a_second_later()
    {
        using var g = new Game();
        RiddleBoxController box = g.level.boxes[0];
        g.Place(0, 5, 90);
        g.Run("press E", "type 05", "type 4");
        Assert.Equal("Error", box.feedbackText.text);
        Assert.Equal("05", box.passwordInputField.text);
        g.Run("wait 0.5");
        Assert.Equal("", box.passwordInputField.text);
        Assert.Equal("", box.feedbackText.text);
        g.Run("type 0417");
        Assert.True(box.GetComponent<Animator>().GetBool("IsOpen"));
    }

    /// <summary>
    /// A second Game on the same folder keeps the box open with 星 held, and E no longer opens its
    /// code panel.
    /// </summary>
    [Fact]
    public void An_opened_box_stays_open_with_its_reward_when_the_level_is_built_again_on_the_same_save()
    {
        using var g = new Game();
        g.Place(0, 5, 90);
        g.Run("press E", "type 0417", "wait 0.2");

        using var again = new Game(g.dir);
        RiddleBoxController box = again.level.boxes[0];
        Assert.True(box.GetComponent<Animator>().GetBool("IsOpen"));
        Assert.Contains("星", InventoryManager.instance.items);
        again.Run("press E");
        Assert.False(box.passwordUIPanel.activeSelf);
    }

    /// <summary>
    /// Without the item the typing is wiped, the refusal shows and the pursuer stays beyond x 25.
    /// With the item, a submit during IME composition is ignored; once composition ends the answer
    /// clears the door, and a repeated onSubmit adds no second unlock.
    /// </summary>
    [Fact]
    public void The_final_door_locks_the_field_without_the_item_waits_out_the_IME_and_clears_only_once()
    {
        using var g = new Game();
        FinalDoorController door = g.level.finalDoor;
        g.Place(0, 18, 0);
        g.Run("press E", "type yozora");
        Assert.Equal("", door.answerInputField.text);
        Assert.Equal("暗号を解かなければ、答える資格が無いようだ……", door.feedbackText.text);
        Assert.True(g.oni.transform.position.x > 25);
        g.Run("press Q");
        Assert.False(door.answerUIPanel.activeSelf);

        InventoryManager.instance.AddItem("最後のメモ");
        g.Run("press E", "ime よぞ", "type よぞら", "submit");
        Assert.True(door.answerUIPanel.activeSelf);
        g.Run("ime", "submit");
        door.answerInputField.onSubmit.Invoke("よぞら");
        Assert.False(door.answerUIPanel.activeSelf);
        Assert.Single(Regex.Matches(g.shown, "final_door_unlock"));
    }

    /// <summary>
    /// Two earlier catches plus this one make three in the save, and the click brings the game over
    /// panel with movement locked.
    /// </summary>
    [Fact]
    public void The_third_catch_ends_in_the_game_over_screen()
    {
        using var g = new Game();
        GameDataManager.instance.IncrementTimesCaught();
        GameDataManager.instance.IncrementTimesCaught();
        g.Place(20, 20, 0);
        g.PlaceOni(20, 0, 25, 180);
        g.Run("wait 3", "click");
        Assert.Contains("\"timesCaught\": 3", g.save);
        Assert.True(g.level.ui.gameOverPanel.activeSelf);
        Assert.False(g.player.CanMove);
    }

    /// <summary>
    /// A player 3 units above the pursuer is not heard and hears no heartbeat; on the same floor a
    /// step brings state 1 and the heartbeat. Crouched steps go unheard at 7 units but are heard at
    /// 5.
    /// </summary>
    [Fact]
    public void Hearing_scales_with_loudness_and_hearing_and_heartbeat_shrink_to_a_quarter_across_floors()
    {
        using var g = new Game();
        AudioSource heart = g.player.heartbeatAudioSource;
        g.Place(20, 15, 90);
        g.PlaceOni(20, -3, 25, 0);
        g.Run("walk 0 1 0.3");
        Assert.Equal(0, g.oniState);
        Assert.False(heart.isPlaying);
        g.PlaceOni(20, 0, 25, 0);
        g.Run("walk 0 -1 0.3");
        Assert.Equal(1, g.oniState);
        Assert.True(heart.isPlaying);

        using var sneaking = new Game();
        sneaking.Place(20, 15, 90);
        sneaking.PlaceOni(20, 0, 22, 0);
        sneaking.Run("press Space", "wait 0.3", "walk 0 1 0.3");
        Assert.Equal(0, sneaking.oniState);
        sneaking.PlaceOni(20, 0, 20, 0);
        sneaking.Run("walk 0 -1 0.3");
        Assert.Equal(1, sneaking.oniState);
    }

    /// <summary>
    /// Moving the player out of sight drops the chase from state 2 to 1 within 0.2 s, with the
    /// agent bound for (0, 0, 5).
    /// </summary>
    [Fact]
    public void Losing_sight_turns_a_chase_into_a_search_where_the_player_was()
    {
        using var g = new Game();
        g.Place(20, 20, 0);
        g.PlaceOni(20, 0, 25, 180);
        g.Run("wait 1");
        Assert.Equal(2, g.oniState);
        g.Place(0, 5, 0);
        g.Run("wait 0.2");
        Assert.Equal(1, g.oniState);
        Assert.True(Vector3.Distance(new Vector3(0, 0, 5), g.agent.destination) < 0.01f);
    }

    /// <summary>
    /// A pursuer at z 16 facing away reacts to the sideways step from z 9, opens Door1 on its way
    /// and turns off its obstacle.
    /// </summary>
    [Fact]
    public void The_pursuer_opens_a_shut_door_on_its_path()
    {
        using var g = new Game();
        g.Place(0, 9, 180);
        g.PlaceOni(0, 0, 16, 180);
        Assert.Contains("Door1: door_open", g.Run("walk 1 0 0.2", "wait 3"));
        Assert.False(g.level.doors[0].GetComponent<NavMeshObstacle>().enabled);
    }

    /// <summary>
    /// A 5.2 s sprint empties stamina and ends the dash; stamina is still 0 after 1.6 s more and
    /// rising by 2 s.
    /// </summary>
    [Fact]
    public void Sprint_stops_at_zero_stamina_and_recovery_waits_for_the_delay()
    {
        using var g = new Game();
        g.oni.StopAI();
        g.Place(0, -1, 180);
        g.Run("walk 0 1 5.2 LeftShift");
        Assert.Equal(0f, g.player.CurrentStamina);
        Assert.False(g.player.IsDashing);
        g.Run("wait 1.6");
        Assert.Equal(0f, g.player.CurrentStamina);
        g.Run("wait 0.4");
        Assert.True(g.player.CurrentStamina > 0);
    }

    /// <summary>
    /// At z 10.5 the second Space leaves the height at 1.2; at z 12.3 standing restores 1.8.
    /// </summary>
    [Fact]
    public void Standing_up_is_blocked_under_a_low_ceiling()
    {
        using var g = new Game();
        var body = g.player.GetComponent<CharacterController>();
        g.Place(0, 10.5f, 0);
        g.Run("press Space", "wait 0.3", "press Space", "wait 0.3");
        Assert.Equal(1.2f, body.height);
        g.Place(0, 12.3f, 0);
        g.Run("press Space", "wait 0.3");
        Assert.Equal(1.8f, body.height);
    }

    /// <summary>
    /// Saved preferences apply at the next start: with sensitivity 4, look 10 5 gives a yaw of 40
    /// and, inverted, a downward pitch of 20, with a field of view of 70.
    /// </summary>
    [Fact]
    public void PlayerPrefs_set_the_sensitivity_the_inverted_pitch_and_the_field_of_view_at_start()
    {
        using var g = new Game();
        PlayerPrefs.SetFloat("MouseSensitivity", 4);
        PlayerPrefs.SetInt("InvertYAxis", 1);
        PlayerPrefs.SetFloat("FieldOfView", 70);
        PlayerPrefs.Save();

        using var again = new Game(g.dir);
        again.Run("look 10 5");
        Assert.Equal(70f, again.player.playerCamera.fieldOfView);
        Assert.Equal(40f, again.player.transform.eulerAngles.y, 0.1f);
        Assert.Equal(20f, again.player.playerCamera.transform.localEulerAngles.x, 0.1f);
    }

    /// <summary>
    /// With the typing flag set, neither the walk nor the crouch takes effect.
    /// </summary>
    [Fact]
    public void Typing_in_an_input_field_moves_nothing()
    {
        using var g = new Game();
        g.level.ui.IsTypingInInputField = true;
        g.Run("walk 0 1 0.5", "press Space", "wait 0.3");
        Assert.Equal(0f, g.pos.z);
        Assert.Equal(1.8f, g.player.GetComponent<CharacterController>().height);
    }

    /// <summary>
    /// A duplicate 星 yields one card; after 空 is added, reopening adds one card and keeps the first
    /// card object.
    /// </summary>
    [Fact]
    public void A_keyword_held_twice_gives_one_card_and_reopening_adds_cards_only_for_new_keywords()
    {
        using var g = new Game();
        Transform bank = g.level.blackboard.wordBankArea;
        InventoryManager.instance.AddItem("星");
        InventoryManager.instance.AddItem("星");
        g.Place(0, 8.5f, 270);
        g.Run("press E");
        Transform first = bank.GetChild(0);
        Assert.Equal(1, bank.childCount);
        g.Run("press Q");
        InventoryManager.instance.AddItem("空");
        g.Run("press E");
        Assert.Equal(2, bank.childCount);
        Assert.Same(first, bank.GetChild(0));
    }

    /// <summary>
    /// Opening the second note hides the first and keeps movement locked until Q.
    /// </summary>
    [Fact]
    public void Opening_a_second_note_closes_the_first()
    {
        using var g = new Game();
        g.Place(0, 1.5f, 90);
        g.Run("press E", "look 90 0", "press E");
        Assert.False(g.level.notes[0].displayUIPanel.activeSelf);
        Assert.True(g.level.notes[1].displayUIPanel.activeSelf);
        Assert.False(g.player.CanMove);
        g.Run("press Q");
        Assert.True(g.player.CanMove);
    }

    /// <summary>
    /// A save holding only position, opening flag and inventory loads the two lists empty, keeps z
    /// 3 and, since the opening is finished, lets the player move.
    /// </summary>
    [Fact]
    public void A_save_without_the_newer_lists_loads_them_empty_and_skips_the_finished_opening()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(dir, "savedata.json"),
            "{\"playerPosition\":{\"x\":0,\"y\":0,\"z\":3},\"openingEventFinished\":true,\"inventoryItems\":[\"星\"]}");
        using var g = new Game(dir, skipOpening: false);
        GameData data = GameDataManager.instance.LoadedGameData;
        Assert.Empty(data.openedPuzzleBoxIds);
        Assert.Empty(data.triggeredHintIds);
        Assert.Equal(3f, g.pos.z);
        Assert.True(g.player.CanMove);
    }

    /// <summary>
    /// Demo mode turns off the pursuer's mesh and collider, gives no detection at close range and
    /// skips the chase music at the final door.
    /// </summary>
    [Fact]
    public void In_demo_mode_the_pursuer_is_invisible_has_no_collider_never_detects_and_is_not_summoned()
    {
        using var g = new Game(demo: true);
        Assert.False(g.oni.GetComponent<MeshRenderer>().enabled);
        Assert.False(g.oni.GetComponent<Collider>().enabled);
        g.Place(20, 20, 0);
        g.PlaceOni(20, 0, 25, 180);
        g.Run("walk 0 1 0.3", "wait 1");
        Assert.Equal(0, g.oniState);
        InventoryManager.instance.AddItem("最後のメモ");
        g.Place(0, 18, 0);
        Assert.DoesNotContain("final_chase_music", g.Run("press E"));
    }
}
