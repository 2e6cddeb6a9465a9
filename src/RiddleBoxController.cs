/*
 * A password box. Interact opens the panel; each edit of the input field is checked as a prefix of
 * the code, and a full match unlocks the box once. Unlocking records the box as opened under
 * uniqueId, plays the open animation and sound, grants a reward item with a subtitle, closes the
 * panel and saves shortly after. Start restores boxes already recorded as open. Q closes the
 * panel, and the field's select and deselect handlers set UIManager's typing flag, which pauses
 * player movement.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AudioSource))]
public class RiddleBoxController : MonoBehaviour
{
    [Header("セーブデータ設定")]
    public string uniqueId;

    [Header("キーボックスの設定")]
    public string correctPassword = "1234";
    [Header("開錠後の報酬")]
    public string rewardPoemItemName = "最後のメモ";
    public string subtitleMessage = "これが最後のメモだ……。黒板に貼ってじっくり考えてみよう……";

    [Header("効果音")]
    public AudioClip unlockSound;
    public AudioClip correctDigitSound;
    public AudioClip wrongDigitSound;

    [Header("関連付けるオブジェクト")]
    public GameObject passwordUIPanel;
    public TMP_InputField passwordInputField;
    public TMP_Text feedbackText;

    private Animator myAnimator;
    private AudioSource myAudioSource;
    private bool isAlreadyOpen;
    private PlayerController playerController;

    void Start()
    {
        myAnimator = GetComponent<Animator>();
        myAudioSource = GetComponent<AudioSource>();
        if (passwordUIPanel != null) passwordUIPanel.SetActive(false);
        // Restoring needs both a GameDataManager and a non-empty uniqueId; without an id, the open
        // state is never saved or restored.
        if (GameDataManager.instance != null && !string.IsNullOrEmpty(uniqueId))
        {
            if (GameDataManager.instance.IsPuzzleBoxOpened(uniqueId))
            {
                isAlreadyOpen = true;
                if (myAnimator != null) myAnimator.SetBool("IsOpen", true);
            }
        }
    }

    void Update()
    {
        if (passwordUIPanel != null && passwordUIPanel.activeSelf)
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                CloseUI();
            }
        }
    }

    public void Interact(PlayerController player)
    {
        // Opens only when the panel is closed and the box is still locked; an opened box ignores
        // interaction.
        if (!(passwordUIPanel.activeSelf || isAlreadyOpen))
        {
            playerController = player;
            if (passwordInputField != null) passwordInputField.text = "";
            ClearFeedback();
            passwordUIPanel.SetActive(true);
            // Cursor mode also disables look, which hides the E hint and frees the mouse to click
            // the input field.
            if (UIManager.instance != null) UIManager.instance.SetInteractionHint("Q : Back", true);

            if (playerController != null) playerController.EnterUIMode(false);// ここからカーソル操作
        }
    }

    public void OnInputChanged()
    {
        if (isAlreadyOpen) return;
        // With "1234", typing "1" then "12" plays the correct sound each time; "13" plays the
        // wrong sound and shows Error; "1234" unlocks.
        string currentGuess = passwordInputField.text;
        if (string.IsNullOrEmpty(currentGuess)) return;
        // The whole guess must begin the code, so text that enters several characters at once is
        // checked in full, and a guess longer than the code is wrong.
        if (correctPassword.StartsWith(currentGuess, System.StringComparison.Ordinal))
        {
            if (correctDigitSound != null) myAudioSource.PlayOneShot(correctDigitSound);
            ClearFeedback();
            if (currentGuess.Length == correctPassword.Length)// 保険
            {
                UnlockBox();
            }
        }
        else
        {
            if (wrongDigitSound != null) myAudioSource.PlayOneShot(wrongDigitSound);
            if (feedbackText != null)
            {
                feedbackText.text = "Error";
                feedbackText.color = Color.red;
            }
            // The field is disabled for 0.5 s, then cleared, re-enabled and refocused.
            StartCoroutine(ResetInputFieldAfterDelay(0.5f));
        }
    }

    private IEnumerator ResetInputFieldAfterDelay(float delay)
    {
        passwordInputField.interactable = false;
        yield return new WaitForSeconds(delay);
        // If OnInputChanged is bound to the field's change event, this clear lands in its
        // empty-string early return.
        passwordInputField.text = "";
        ClearFeedback();
        passwordInputField.interactable = true;
        passwordInputField.ActivateInputField();
    }

    private void UnlockBox()
    {
        // Set first so later input changes return early.
        isAlreadyOpen = true;
        if (GameDataManager.instance != null && !string.IsNullOrEmpty(uniqueId))
        {
            GameDataManager.instance.MarkPuzzleBoxAsOpened(uniqueId);
        }
        if (myAnimator != null)
        {
            myAnimator.SetBool("IsOpen", true);
        }
        if (unlockSound != null)
        {
            myAudioSource.PlayOneShot(unlockSound);
        }
        if (InventoryManager.instance != null && !string.IsNullOrEmpty(rewardPoemItemName))
        {
            InventoryManager.instance.AddItem(rewardPoemItemName);
            // The subtitle is shown only when the item was granted.
            if (UIManager.instance != null && !string.IsNullOrEmpty(subtitleMessage))
            {
                UIManager.instance.ShowSubtitle(subtitleMessage, 4.0f);
            }
        }
        CloseUI();
        if (GameDataManager.instance != null)
        {
            // The save runs 0.1 s later, after the panel has closed and the open state is
            // recorded.
            StartCoroutine(SaveGameWithDelay(0.1f));
        }
    }

    private IEnumerator SaveGameWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        GameDataManager.instance.SaveGame();
    }

    public void CloseUI()
    {
        if (passwordUIPanel != null && passwordUIPanel.activeSelf)
        {
            passwordUIPanel.SetActive(false);
            if (UIManager.instance != null)
            {
                UIManager.instance.SetInteractionHint("", false);
            }
            if (playerController != null)
            {
                // The typing flag is cleared before control returns, so movement resumes with
                // ExitUIMode.
                if (UIManager.instance != null) UIManager.instance.IsTypingInInputField = false;

                playerController.ExitUIMode();
            }
        }
    }

    public void ClearFeedback()
    {
        // Writes only when there is text to clear.
        if (feedbackText != null && feedbackText.text != "")
        {
            feedbackText.text = "";
        }
    }

    public void OnInputFieldSelect()
    {
        // True while the field has focus; PlayerController skips movement, gravity and crouch
        // while it is set.
        if (UIManager.instance != null) UIManager.instance.IsTypingInInputField = true;
    }

    public void OnInputFieldDeselect()
    {
        if (UIManager.instance != null) UIManager.instance.IsTypingInInputField = false;
    }
}
