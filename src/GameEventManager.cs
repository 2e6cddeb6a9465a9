using System.Collections;
using UnityEngine;

/// <summary>
/// Runs the opening event: the player is locked while the opening messages are shown one click at
/// a time, then the save records the opening as finished and control returns.
/// </summary>
public class GameEventManager : MonoBehaviour
{
    public static GameEventManager instance;

    [Header("オープニングイベントの設定")]
    public PlayerController playerController;
    [TextArea(2, 4)]
    public string[] openingMessages;

    void Awake()
    {
        instance = this;
    }

    public void StartOpeningEvent()
    {
        StartCoroutine(OpeningEventCoroutine());
    }

    private IEnumerator OpeningEventCoroutine()
    {
        Debug.Log("オープニングイベントを開始します。");
        if (playerController != null) playerController.SetControlEnabled(false, false);
        foreach (string message in openingMessages)
        {
            if (UIManager.instance != null)
            {
                yield return UIManager.instance.ShowSubtitleAndWaitForClick(message);
            }
        }
        // Saved before control returns, so a restart never replays a finished opening.
        GameDataManager.instance.MarkOpeningEventAsFinished();
        GameDataManager.instance.SaveGame();
        if (playerController != null) playerController.SetControlEnabled(true, true);
    }
}
