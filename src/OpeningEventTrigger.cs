/*
 * Starts the opening event the first time the player enters this trigger, if game data says the
 * event is unfinished; in either case the trigger's object is then deactivated so it cannot fire
 * again.
 */
using UnityEngine;

public class OpeningEventTrigger : MonoBehaviour
{
    private bool hasBeenTriggered = false;

    private void OnTriggerEnter(Collider other)
    {
        if (!hasBeenTriggered && other.CompareTag("Player"))
        {
            if (GameDataManager.instance != null && !GameDataManager.instance.IsOpeningEventFinished())
            {
                hasBeenTriggered = true;
                GameEventManager.instance.StartOpeningEvent();
                this.gameObject.SetActive(false);
            }
            else
            {
                Debug.LogWarning("イベントは完了済みのため、OpeningEventTriggerを無効化します。");
                this.gameObject.SetActive(false);
            }
        }
    }
}
