/*
 * Drives the level from typed commands: each sets the input state (pressed or held keys, axes, a
 * click, the IME string) or raises UI events directly, advances whole frames of 0.02 s, clears
 * what it held, and returns the status line. The input field typing last went into is kept across
 * commands, so a later type deselects it and submit goes to it.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part: runs the frame loop at 0.02 s a frame and turns typed commands into the input
/// and UI events that a player, the EventSystem and the scene's wiring would make.
/// </summary>
public class Play
{
    public const float FrameTime = 0.02f;
    public const string Help = "commands: press KEY | walk H V SECONDS [KEY...] | look DX DY | click | type TEXT | ime [TEXT] | submit | drag WORD DX DY | reset | wait SECONDS";
    readonly Level level;
    /// <summary>
    /// Null when the field last typed into was not interactable.
    /// </summary>
    TMP_InputField selected;

    public Play(Level level)
    {
        this.level = level;
    }

    public void Frames(float seconds)
    {
        // At least one frame runs: 1 s gives 50 frames, and 0.005 s rounds to 0 and still gives
        // one.
        for (int i = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i > 0; i--) EngineHost.Frame(FrameTime);
    }

    /// <summary>Runs one command and returns the status line, or what was wrong with the command.</summary>
    public string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int space = line.Trim().IndexOf(' ');
        // The text after the first word, taken from the trimmed line: "type 7319" gives "7319",
        // and a lone "ime" gives "".
        string rest = space < 0 ? "" : line.Trim().Substring(space + 1);
        try
        {
            switch (words.FirstOrDefault())
            {
                case null: return Status();
                case "press":
                    // EngineHost clears pressed keys after each frame, so a press lasts exactly
                    // one frame.
                    Input.pressed.Add(Key(words[1]));
                    Frames(FrameTime);
                    break;
                case "walk":
                    float h = Number(words[1]), v = Number(words[2]), seconds = Number(words[3]);
                    // ToList parses every key before any is held, so an unknown key leaves none
                    // held.
                    Input.held.UnionWith(words.Skip(4).Select(Key).ToList());
                    Input.axes["Horizontal"] = h;
                    Input.axes["Vertical"] = v;
                    Frames(seconds);
                    // Axes and keys are cleared afterwards so the player stops when the walk ends.
                    Input.axes.Clear();
                    Input.held.Clear();
                    break;
                case "look":
                    float dx = Number(words[1]), dy = Number(words[2]);
                    Input.axes["Mouse X"] = dx;
                    Input.axes["Mouse Y"] = dy;
                    Frames(FrameTime);
                    Input.axes.Clear();
                    break;
                case "click":
                    Input.leftClick = true;
                    Frames(FrameTime);
                    break;
                case "type":
                    Type(rest);
                    break;
                case "ime":
                    // No frame runs; the composition string stays until the next ime command.
                    Input.compositionString = rest;
                    break;
                case "submit":
                    // Submitting needs the field to be still interactable and shown.
                    if (selected == null || !selected.interactable || !selected.gameObject.activeInHierarchy) return "no input field is selected";
                    selected.onSubmit.Invoke(selected.text);
                    Frames(FrameTime);
                    break;
                case "drag":
                    Drag(words[1], Number(words[2]), Number(words[3]));
                    break;
                case "reset":
                    if (!level.resetButton.gameObject.activeInHierarchy) return "the blackboard is not open";
                    level.resetButton.onClick.Invoke();
                    Frames(FrameTime);
                    break;
                case "wait":
                    Frames(Number(words[1]));
                    break;
                default:
                    return "unknown command: " + words[0] + "\n" + Help;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            // A missing word, a bad number or an unknown key name all end here with the help text.
            return "could not read that: " + line + "\n" + Help;
        }
        return Status();
    }

    /// <summary>
    /// Invariant culture, so "1.5" reads the same in every locale.
    /// </summary>
    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
    /// <summary>
    /// The key name matches without regard to case: "leftshift" gives LeftShift; no match throws
    /// ArgumentException.
    /// </summary>
    static KeyCode Key(string word) =>
        Enum.Parse<KeyCode>(Enum.GetNames<KeyCode>().FirstOrDefault(n => n.Equals(word, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException(word));

    /// <summary>Selects the shown field, as a click on it would, and types a character a frame.</summary>
    void Type(string text)
    {
        // Only active objects are searched, so a field on a hidden panel is not found.
        TMP_InputField field = Object.FindObjectsByType<TMP_InputField>(FindObjectsSortMode.None).FirstOrDefault();
        if (field == null) { Console.WriteLine("no input field is shown"); return; }
        // Moving to another field deselects the old one first, as a click elsewhere would.
        if (field != selected) selected?.onDeselect.Invoke(selected.text);
        selected = field.interactable ? field : null;
        selected?.onSelect.Invoke(field.text);
        foreach (char c in text)
        {
            if (field.interactable && field.gameObject.activeInHierarchy) field.text += c;
            else Console.WriteLine($"{field.name} takes nothing now");
            // Each character gets its own frame, so scripts update between characters.
            Frames(FrameTime);
        }
    }

    /// <summary>Begin, drag and end on the card showing the word, a frame apart, as the EventSystem would.</summary>
    void Drag(string word, float dx, float dy)
    {
        DraggableWord card = Cards().FirstOrDefault(c => Label(c) == word);
        if (card == null) { Console.WriteLine("no card shows " + word); return; }
        var pointer = new PointerEventData { delta = new Vector2(dx, dy) };
        // A frame runs before and after each drag event.
        Frames(FrameTime);
        card.OnBeginDrag(pointer);
        Frames(FrameTime);
        card.OnDrag(pointer);
        Frames(FrameTime);
        card.OnEndDrag(pointer);
        Frames(FrameTime);
    }

    /// <summary>
    /// Only cards under a canvas count, which leaves out the card template.
    /// </summary>
    static DraggableWord[] Cards() => Object.FindObjectsByType<DraggableWord>(FindObjectsSortMode.None).Where(c => c.GetComponentInParent<Canvas>() != null).ToArray();
    static string Label(DraggableWord card) => card.GetComponentInChildren<TMP_Text>().text;

    public string Status()
    {
        Transform p = level.player.transform;
        Camera eyes = level.player.playerCamera;
        // Maps the camera's 0 to 360 angle to -180 to 180: 350 gives 530 % 360 - 180 = -10.
        float pitch = (eyes.transform.localEulerAngles.x + 180) % 360 - 180;
        // Invariant formatting keeps decimal points as dots.
        string status = FormattableString.Invariant(
            $"t={Time.time:0.00}s player {p.position} facing {Math.Round(p.eulerAngles.y) % 360}° pitch {pitch:0}° fov {eyes.fieldOfView:0} height {p.GetComponent<CharacterController>().height:0.0} stamina {level.player.staminaSlider.value:0.0} | oni {level.oni.transform.position}");
        AudioSource heart = level.player.heartbeatAudioSource;
        if (heart.isPlaying) status += FormattableString.Invariant($" | heartbeat volume {heart.volume:0.00} pitch {heart.pitch:0.00}");
        // Cards are listed only while the blackboard panel is shown.
        if (level.blackboard.blackboardPanel.activeInHierarchy)
            status += " | cards " + string.Join(", ", Cards().Select(c => Label(c) + " " + ((RectTransform)c.transform).anchoredPosition));
        return status;
    }
}
