/*
 * Relays three attack events (sound start, cancellable point, end), each carrying a PlayerAttacks
 * value, to whatever handlers are subscribed to the matching delegate field. The null checks turn
 * an event with no subscribers into a no-op instead of throwing.
 */
using UnityEngine;

public class AttackEventHandler : MonoBehaviour
{
    public delegate void AttackActions(PlayerAttacks attackType);
    public AttackActions endActions;
    public AttackActions cancellableActions;
    public AttackActions soundStartActions;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void soundEffectStartEvent(PlayerAttacks attackType) {
        if (soundStartActions != null) {
            soundStartActions(attackType);
        }
    }

    void attackCancellableEvent(PlayerAttacks attackType) {
        if (cancellableActions != null) {
            cancellableActions(attackType);
        }
    }

    void attackEndEvent(PlayerAttacks attackType) {
        if (endActions != null) {
            endActions(attackType);
        }
    }
}
