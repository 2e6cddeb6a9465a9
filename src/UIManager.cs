using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Screen-wide UI: the interaction hints, subtitles, the fade, and the game-over and game-clear
/// panels; it also keeps the one note that may be open and whether an input field is being typed in.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager instance;

    [Header("インタラクトヒント")]
    public GameObject interactionHint_E;
    public TMP_Text interactionHintText;

    [Header("字幕")]
    public TMP_Text subtitleText;

    [Header("フェード")]
    [Tooltip("画面全体を覆う黒い画像のCanvasGroup")]
    public CanvasGroup fadeCanvasGroup;

    [Header("ゲームオーバー・クリア画面")]
    public GameObject gameOverPanel;
    public GameObject gameClearPanel;

    /// <summary>
    /// Set by the input fields' select and deselect events; PlayerController ignores movement keys
    /// while it is true.
    /// </summary>
    public bool IsTypingInInputField { get; set; }

    private ReadableObjectController openReadable;
    private Coroutine subtitleCoroutine;

    void Awake()
    {
        instance = this;
    }

    public void SetInteractionHint(string text, bool show)
    {
        if (interactionHintText == null) return;
        interactionHintText.text = text;
        interactionHintText.gameObject.SetActive(show);
    }

    public void SetInteractionHint_E_Active(bool active)
    {
        if (interactionHint_E != null) interactionHint_E.SetActive(active);
    }

    /// <summary>
    /// Only one note is open at a time: registering a note closes the one registered before it.
    /// </summary>
    public void RegisterOpenReadable(ReadableObjectController readable)
    {
        if (openReadable != null && openReadable != readable)
        {
            openReadable.CloseUI();
        }
        openReadable = readable;
    }

    public void UnregisterOpenReadable(ReadableObjectController readable)
    {
        if (openReadable == readable) openReadable = null;
    }

    /// <summary>
    /// A newer subtitle replaces an older one together with its timer.
    /// </summary>
    public void ShowSubtitle(string message, float seconds)
    {
        if (subtitleText == null) return;
        if (subtitleCoroutine != null) StopCoroutine(subtitleCoroutine);
        subtitleCoroutine = StartCoroutine(SubtitleCoroutine(message, seconds));
    }

    private IEnumerator SubtitleCoroutine(string message, float seconds)
    {
        subtitleText.text = message;
        subtitleText.gameObject.SetActive(true);
        yield return new WaitForSeconds(seconds);
        subtitleText.gameObject.SetActive(false);
        subtitleCoroutine = null;
    }

    /// <summary>
    /// Yielded by the caller: the subtitle stays until the left mouse button is clicked.
    /// </summary>
    public IEnumerator ShowSubtitleAndWaitForClick(string message)
    {
        if (subtitleCoroutine != null) StopCoroutine(subtitleCoroutine);
        subtitleCoroutine = null;
        subtitleText.text = message;
        subtitleText.gameObject.SetActive(true);
        // A frame passes first, so the click that led here does not close the subtitle.
        yield return null;
        while (!Input.GetMouseButtonDown(0))
        {
            yield return null;
        }
        subtitleText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fades the black screen: alpha goes 1 to 0 when fadeIn, 0 to 1 otherwise.
    /// </summary>
    public IEnumerator FadeScreen(bool fadeIn, float seconds)
    {
        if (fadeCanvasGroup == null) yield break;
        float from = fadeIn ? 1f : 0f;
        float to = fadeIn ? 0f : 1f;
        fadeCanvasGroup.gameObject.SetActive(true);
        float elapsedTime = 0f;
        while (elapsedTime < seconds)
        {
            fadeCanvasGroup.alpha = Mathf.Lerp(from, to, elapsedTime / seconds);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        fadeCanvasGroup.alpha = to;
        // Hidden once clear again, so it no longer covers the screen.
        if (fadeIn) fadeCanvasGroup.gameObject.SetActive(false);
    }

    public void ShowGameOverScreen()
    {
        Debug.Log("ゲームオーバー");
        if (gameOverPanel != null) gameOverPanel.SetActive(true);
    }

    public void StartGameClearSequence()
    {
        StartCoroutine(GameClearCoroutine());
    }

    private IEnumerator GameClearCoroutine()
    {
        yield return FadeScreen(false, 1.0f);
        Debug.Log("ゲームクリア");
        if (gameClearPanel != null) gameClearPanel.SetActive(true);
    }
}
