/*
 * Slides a door between its starting local position and that position plus openOffset, playing a
 * separate clip for each direction. OperateDoor flips the state and toggles the NavMeshObstacle so
 * agents can path through only while the door is open. It then starts a coroutine that
 * interpolates the move, and further calls are ignored until that coroutine finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(AudioSource))]
public class DoorController : MonoBehaviour
{
    [Header("ドアの動きの設定")]
    public Vector3 openOffset;
    public float moveDuration = 1f;
    [Header("ドアの音の設定")]
    public AudioClip openSound;
    public AudioClip closeSound;
    /// <summary>
    /// This is captured once in Start, and the open position is always computed from it, so
    /// repeated toggles never drift.
    /// </summary>
    private Vector3 closedPosition;
    private bool isOpen = false;
    private bool isBusy = false;
    private AudioSource audioSource;
    private NavMeshObstacle navMeshObstacle;

    void Start()
    {
        closedPosition = transform.localPosition;
        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.loop = false;

        navMeshObstacle = GetComponent<NavMeshObstacle>();
        if (navMeshObstacle != null)
        {
            // ゲーム開始時には、ドアは閉じているので、障害物として機能させる
            navMeshObstacle.enabled = true;
        }
    }

    // ドアの開閉を切り替えるメインの操作メソッド
    public void OperateDoor()
    {
        if (isBusy) { return; }

        isOpen = !isOpen;
        Vector3 targetPosition = isOpen ? closedPosition + openOffset : closedPosition;
        AudioClip soundToPlay = isOpen ? openSound : closeSound;

        if (navMeshObstacle != null)
        {
            // ドアが開いている(isOpen = true)なら障害物は「無効」
            // ドアが閉じている(isOpen = false)なら障害物は「有効」
            navMeshObstacle.enabled = !isOpen;
        }

        if (soundToPlay != null)
        {
            audioSource.PlayOneShot(soundToPlay);
        }

        // StartCoroutine runs MoveDoor up to its first yield immediately, so isBusy is already
        // true when this call returns and a second press in the same frame is rejected.
        StartCoroutine(MoveDoor(targetPosition));
    }

    private IEnumerator MoveDoor(Vector3 targetPosition)
    {
        isBusy = true;
        float time = 0f;
        Vector3 startPosition = transform.localPosition;

        // Progress is time/moveDuration, running from 0 toward 1. For example, a 1 s duration with
        // 0.25 s elapsed puts the door a quarter of the way. If moveDuration is 0 or less, the
        // loop is skipped and the door snaps to the target.
        while (time < moveDuration)
        {
            transform.localPosition = Vector3.Lerp(startPosition, targetPosition, time / moveDuration);
            time += Time.deltaTime;
            yield return null;
        }
        // The last loop step stops short of 1, so the exact target is set here.
        transform.localPosition = targetPosition;

        isBusy = false;
    }
}
