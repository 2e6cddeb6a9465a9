/*
 * Relays a player entering or leaving this trigger volume to the OniAIController on this object or
 * a parent, which tracks whether the player is in catching range. Enter sets that flag and exit
 * clears it, while objects not tagged Player are ignored.
 */
using UnityEngine;

/// <summary>
/// Unity raises trigger callbacks only when one side of the pair has a Rigidbody, so both
/// components are forced onto this object.
/// </summary>
[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Rigidbody))]

public class CatchTrigger : MonoBehaviour
{
    private OniAIController oniController; // OniAIControllerへの参照

    void Start()
    {
        // 親オブジェクトからOniAIControllerを探す
        oniController = GetComponentInParent<OniAIController>();
        if (oniController == null)
        {
            Debug.LogError("親オブジェクトにOniAIControllerが見つかりません。", gameObject);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && oniController != null)
        {
            oniController.SetPlayerInCatchRange(true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && oniController != null)
        {
            oniController.SetPlayerInCatchRange(false);
        }
    }
}
