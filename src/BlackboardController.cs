/*
 * Shows a blackboard panel where collected keyword items appear as draggable word tiles. Opening
 * it stores the player and switches them into UI mode. It then reveals the riddle text only if the
 * required item is held, sets the close hint and fills the word bank from the inventory. Pressing
 * Q or calling CloseBlackboard undoes the mode, hint and panel. Tiles are created once per keyword
 * and kept across openings, and ResetWordPositions sends each tracked tile back to where it
 * started.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlackboardController : MonoBehaviour
{
    [Header("UIオブジェクト")]
    public GameObject blackboardPanel;

    [Header("謎解き文章の設定")]
    [Tooltip("謎解きの文章が書かれたUIの親オブジェクト（Poem_Area）")]
    public GameObject riddleTextContainer;

    [Tooltip("謎解き文章を表示するために必要なアイテムの名前")]
    public string requiredItemForRiddle = "最後のメモ";

    [Header("動的生成の設定")]
    public GameObject wordPrefab;
    public Transform wordBankArea;
    [Header("単語リストの設定")]
    public List<string> allKeywords = new List<string>();

    private PlayerController playerController;

    /// <summary>
    /// These two lists track the tiles. generatedWords holds their DraggableWord components for
    /// resetting, and generatedWordNames holds the keywords already turned into tiles so a later
    /// opening does not create them again.
    /// </summary>
    private List<DraggableWord> generatedWords = new List<DraggableWord>();
    private List<string> generatedWordNames = new List<string>();

    private void Update()
    {
        // Q is polled only while the panel is visible, so the key does nothing when the blackboard
        // is closed.
        if (blackboardPanel != null && blackboardPanel.activeSelf && Input.GetKeyDown(KeyCode.Q))
        {
            CloseBlackboard();
        }
    }

    public void OpenBlackboard(PlayerController player)
    {
        playerController = player;
        if (playerController != null) { playerController.EnterUIMode(false); }
        
        // The riddle container is shown or hidden anew on each opening, so picking up the item
        // between visits makes the text appear on the next visit.
        if (riddleTextContainer != null && InventoryManager.instance != null)
        {
            bool hasItem = InventoryManager.instance.items.Contains(requiredItemForRiddle);
            riddleTextContainer.SetActive(hasItem);
            Debug.Log($"アイテム '{requiredItemForRiddle}' の所持チェック: {hasItem}");
        }

        if (UIManager.instance != null)
        {
            UIManager.instance.SetInteractionHint("Q : 閉じる", true);
        }
        if (blackboardPanel != null) { blackboardPanel.SetActive(true); }
        // This runs on every opening, and only keywords picked up since the last call produce new
        // tiles.
        UpdateDisplayedWords();
    }

    public void CloseBlackboard()
    {
        // Closing without a stored player logs a warning but still clears the hint and hides the
        // panel.
        if(playerController != null)
        {
            Debug.Log("Blackboard: プレイヤーの参照が有効です。UIモードを終了します。");
            playerController.ExitUIMode();
        }
        else
        {
            Debug.LogWarning("Blackboard: プレイヤーの参照がnullです！UIモードを終了できませんでした。");
        }
        
        if (UIManager.instance != null)
        {
            UIManager.instance.SetInteractionHint("", false);
        }
        if (blackboardPanel != null) { blackboardPanel.SetActive(false); }
    }
    private void UpdateDisplayedWords()
    {
        if (wordBankArea == null || wordPrefab == null) { return; }
        if (InventoryManager.instance == null) { return; }

        // Tiles are added in inventory order. An item qualifies only if it is also in allKeywords
        // and has no tile yet. For example, inventory {"A","X"} with allKeywords {"A"} gives one
        // tile for "A", and a second opening adds nothing.
        foreach (string itemName in InventoryManager.instance.items)
        {
            if (allKeywords.Contains(itemName) && !generatedWordNames.Contains(itemName))
            {
                GameObject newWordObject = Instantiate(wordPrefab, wordBankArea);
                TMPro.TMP_Text wordText = newWordObject.GetComponentInChildren<TMPro.TMP_Text>();
                if (wordText != null) { wordText.text = itemName; }
                // A keyword is recorded as generated only when the instantiated prefab carries a
                // DraggableWord component.
                DraggableWord draggable = newWordObject.GetComponent<DraggableWord>();
                if(draggable != null)
                {
                    generatedWords.Add(draggable);
                    generatedWordNames.Add(itemName);
                }
            }
        }
    }
    public void ResetWordPositions()
    {
        foreach (DraggableWord word in generatedWords)
        {
            word.ReturnToHome();
        }
    }
}
