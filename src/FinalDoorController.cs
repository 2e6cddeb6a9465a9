/*
 * Runs the final door's password panel. Interact opens the panel, puts the player into UI mode and
 * registers it as the open UI, enables input only if the required item is held, and may start the
 * oni's final chase. CheckAnswer compares the entry to correctWords, ignoring case. A match marks
 * the door cleared, stops the AI, starts the clear sequence, plays the open animation and sound,
 * and disables player control. A miss shows a message and empties the field. CloseUI and
 * ForceClose hide the panel and return control only while the door is not cleared.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class FinalDoorController : MonoBehaviour, IInterruptibleUI
{
    [Header("最後の扉の設定")]
    [Tooltip("正解となる単語のリスト。漢字、ひらがな、ローマ字など複数設定可能。ローマ字は大文字・小文字を区別しません。")]
    public List<string> correctWords = new List<string>();

    [Header("クリア演出")]
    public AudioClip unlockSound;
    public string clearMessage = "脱出した！";

    [Header("関連付けるオブジェクト")]
    public GameObject answerUIPanel;
    public TMP_InputField answerInputField;
    public TMP_Text feedbackText;

    [Header("最終イベントの設定")]
    public bool summonOniOnInteract = true;
    public string requiredItemForEvent = "最後のメモ";
    [Tooltip("パスワードの入力を可能にするために必要なアイテム名")]
    public string requiredItemForInput = "最後のメモ";
    public string summonWarningMessage = "『鬼に通知が届きました。ただちにその場を離れてください』";

    [Header("連携するAI")]
    public OniAIController oniAI;
    public Transform[] oniWarpPoints;
    public Transform oniSummonPoint;  // 鬼を召喚する場所

    private Animator myAnimator;
    private AudioSource myAudioSource;
    /// <summary>
    /// Once this is true, Interact does nothing and CloseUI no longer returns the player from UI
    /// mode.
    /// </summary>
    private bool isCleared = false;
    private PlayerController playerController;

    void Start()
    {
        myAnimator = GetComponent<Animator>();
        myAudioSource = GetComponent<AudioSource>();
        if (answerUIPanel != null) { answerUIPanel.SetActive(false); }
    }

    void Update()
    {
        if (answerUIPanel != null && answerUIPanel.activeSelf && Input.GetKeyDown(KeyCode.Q))
        {
            CloseUI();
        }
    }

    public void Interact(PlayerController player)
    {
        // Returning early when the door is cleared or the panel is already showing keeps a
        // repeated interaction from re-running the setup or the summon.
        if (isCleared || answerUIPanel.activeSelf) { return; }
        playerController = player;
        
        answerUIPanel.SetActive(true);
        if (UIManager.instance != null)
        {
            UIManager.instance.SetInteractionHint("Q : Back", true);
        }
        // Field interactability is reassessed on every opening. Without the item, the player sees
        // the panel with a locked field and a red notice.
        if (InventoryManager.instance != null && answerInputField != null)
        {
            if (InventoryManager.instance.items.Contains(requiredItemForInput))
            {
                answerInputField.interactable = true;
                if (feedbackText != null) { feedbackText.text = ""; }
            }
            else
            {
                answerInputField.interactable = false;
                if (feedbackText != null)
                {
                    feedbackText.text = "暗号を解かなければ、答える資格が無いようだ……";
                    feedbackText.color = Color.red;
                }
            }
        }
        if (playerController != null)
        {
            playerController.EnterUIMode(false);
            playerController.RegisterInteractingUI(this);
        }

        // This is checked on each opening. While the event item is held and the AI is not in demo
        // mode, every interaction starts the chase again.
        if (summonOniOnInteract && InventoryManager.instance != null && InventoryManager.instance.items.Contains(requiredItemForEvent) && oniAI != null)
        {
            if (!oniAI.isDemoMode)
            {
                Transform warpPoint = null;
                if (oniWarpPoints != null && oniWarpPoints.Length > 0)
                {
                    // Random.Range with int arguments excludes the upper bound, so any index from
                    // 0 to Length-1 can be chosen. With no warp points, null is passed instead.
                    int randomIndex = UnityEngine.Random.Range(0, oniWarpPoints.Length);
                    warpPoint = oniWarpPoints[randomIndex];
                }

                oniAI.StartFinalEventChase(warpPoint, oniSummonPoint, player.transform);

                // The warning replaces only an empty message or the wrong-answer message, so the
                // locked-field notice set above stays visible.
                if (feedbackText != null && !string.IsNullOrEmpty(summonWarningMessage) && (feedbackText.text == "" || feedbackText.text == "違うようだ..."))
                {
                    feedbackText.text = summonWarningMessage;
                    feedbackText.color = Color.red;
                }
            }
            else
            {
                Debug.Log("デモモードのため、FinalDoorの鬼召喚イベントをスキップしました。");
            }
        }
        
    }

    public void CheckAnswer()
    {
        if (answerInputField == null) return;

        // IMEで変換中の文字がある間は、何もせずに処理を終了する
        if (Input.compositionString.Length > 0)
        {
            return;
        }

        string enteredText = answerInputField.text;
        bool isCorrect = false;

        // The comparison is ordinal and ignores case, so "Exit" matches a listed "exit". With an
        // empty list, no entry is ever correct.
        foreach (string correctWord in correctWords)
        {
            if (enteredText.Equals(correctWord, System.StringComparison.OrdinalIgnoreCase))
            {
                isCorrect = true;
                break;
            }
        }

        if (isCorrect)
        {
            // This blocks a second successful submission from repeating the clear steps.
            if (isCleared) return;
            // This is set before CloseUI so that CloseUI skips ExitUIMode and unregistering, which
            // leaves the player out of normal control for the clear sequence.
            isCleared = true;

            CloseUI();

            if (oniAI != null)
            {
                oniAI.StopAI();
            }
            if (UIManager.instance != null)
            {
                UIManager.instance.StartGameClearSequence();
            }
            if (myAnimator != null)
            {
                myAnimator.SetTrigger("Open");
            }
            if (unlockSound != null && myAudioSource != null)
            {
                myAudioSource.PlayOneShot(unlockSound);
            }
            if (playerController != null)
            {
                playerController.SetControlEnabled(false, false);
            }
        }
        else
        {
            if (feedbackText != null)
            {
                feedbackText.text = "違うようだ...";
                feedbackText.color = Color.red;
            }
            // The wrong entry is erased so the player types afresh, while the red message stays.
            answerInputField.text = "";
        }
    }

    public void CloseUI()
    {
        if (answerUIPanel != null && answerUIPanel.activeSelf)
        {
            answerUIPanel.SetActive(false);
            if (UIManager.instance != null)
            {
                UIManager.instance.SetInteractionHint("", false);
            }
            if (!isCleared && playerController != null)
            {
                if (UIManager.instance != null)
                {
                    // The typing flag is cleared here as well, so it cannot stay true after the
                    // panel closes.
                    UIManager.instance.IsTypingInInputField = false;
                }
                playerController.ExitUIMode();
                playerController.UnregisterInteractingUI(this);
            }
        }
    }

    /// <summary>
    /// This is the close entry point for IInterruptibleUI and performs the same close as the Q key.
    /// </summary>
    public void ForceClose()
    {
        CloseUI();
    }
    /// <summary>
    /// Together with OnInputFieldDeselect, this toggles UIManager's typing flag and does nothing
    /// else.
    /// </summary>
    public void OnInputFieldSelect()
    {
        if (UIManager.instance != null)
        {
            UIManager.instance.IsTypingInInputField = true;
        }
    }
    public void OnInputFieldDeselect()
    {
        if (UIManager.instance != null)
        {
            UIManager.instance.IsTypingInInputField = false;
        }
    }
}
