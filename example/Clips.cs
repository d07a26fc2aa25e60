// Stand-ins for the animation clips, which are art that is not shipped: they send the clips'
// animation events with SendMessage some frames after the clip starts.
using UnityEngine;

/// <summary>
/// The attack clips: on the animator's StartAttack trigger, turns the hitbox on and sends the
/// sound, cancellable and end events of the attack.
/// </summary>
public class AttackClip : MonoBehaviour
{
    public Hitbox hitbox;
    Animator animator;
    PlayerAttacks attack;
    int frame = -1;

    void Start()
    {
        animator = GetComponent<Animator>();
    }

    void Update()
    {
        if (animator.GetBool("StartAttack"))
        {
            animator.ResetTrigger("StartAttack");
            attack = (PlayerAttacks)animator.GetInteger("CurrentAttack");
            frame = 0;
        }
        if (frame < 0 || !animator.GetBool("isAttacking"))
        {
            frame = -1;
            return;
        }
        frame++;
        if (frame == 2)
        {
            hitbox._active = true;
            SendMessage("soundEffectStartEvent", attack);
        }
        else if (frame == 6)
        {
            SendMessage("attackCancellableEvent", attack);
        }
        else if (frame == 12)
        {
            frame = -1;
            SendMessage("attackEndEvent", attack);
        }
    }
}

/// <summary>
/// An FX clip: its end event some frames after it starts playing.
/// </summary>
public class FXClip : MonoBehaviour
{
    public int length = 20;
    int frame;

    void Update()
    {
        if (++frame == length)
        {
            SendMessage("onAnimationEndEvent");
        }
    }
}
