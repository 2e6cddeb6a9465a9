/*
 * Shows a UI panel for an inspected object and hides it on Q. Interact opens the panel, registers
 * it with UIManager, sets a close hint and puts the player in a look-enabled UI mode; CloseUI
 * undoes each of these steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReadableObjectController : MonoBehaviour
{
    [Header("表示するUIの設定")]
    [Tooltip("インタラクトした際に表示されるUIパネル")]
    public GameObject displayUIPanel;
    private PlayerController playerController;

    void Start()
    {

        if (displayUIPanel != null) displayUIPanel.SetActive(false);

    }

    void Update()
    {

        if (displayUIPanel != null && displayUIPanel.activeSelf)
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                CloseUI();
            }
        }
    }

    public void Interact(PlayerController player)
    {
        // Repeated presses while the panel is open are ignored; the view stays free in this mode,
        // so the player can still aim at the object.
        if (displayUIPanel.activeSelf)
        {
            return;
        }
        // Stored so CloseUI can hand control back to this player.
        playerController = player;
        if (UIManager.instance != null)
        {
            UIManager.instance.RegisterOpenReadable(this);
        }
        displayUIPanel.SetActive(true);
        if (UIManager.instance != null)
        {
            UIManager.instance.SetInteractionHint("Q : 閉じる", true);
        }
        if (playerController != null)
        {
            playerController.EnterUIMode(true);
        }
    }

    public void CloseUI()
    {
        // Calling it when already closed has no effect.
        if (displayUIPanel != null && displayUIPanel.activeSelf)
        {
            if (UIManager.instance != null)
            {
                UIManager.instance.UnregisterOpenReadable(this);
            }
            displayUIPanel.SetActive(false);
            if (UIManager.instance != null)
            {
                UIManager.instance.SetInteractionHint("", false);
            }
            if (playerController != null)
            {
                playerController.ExitUIMode();
            }
        }
    }
}
