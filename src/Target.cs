/*
 * Target that either disappears for good or, in training with invincible targets, hides for two
 * seconds and reappears; a death effect spawns in both cases.
 */
using UnityEngine;

public class Target : MonoBehaviour
{
    public GameObject deathFX;

    public float trainingDeathTimer;

    // Start is called before the first frame update
    void Start()
    {
    }

    void toggleDisplay(bool value)
    {
        // enable / disable cross rendering
        transform.GetChild(0)?.gameObject?.SetActive(value);
        // disable / enable collider
        GetComponent<CapsuleCollider2D>().enabled = value;
    }

    // Update is called once per frame
    void Update()
    {
        // Counts down to zero; once it gets there the cross and collider are shown again every
        // frame.
        if (trainingDeathTimer > 0)
        {
            trainingDeathTimer -= Time.deltaTime;
        }
        if (trainingDeathTimer <= 0)
        {
            toggleDisplay(true);
        }
    }

    public void DestroyTarget()
    {
        if (!Singleton<Globals>.Instance.isTraining || !Singleton<Globals>.Instance.invincibleTargets)
        {
            Destroy(gameObject);
            // Destroy takes effect at the end of the frame, so the controller still receives a
            // live reference.
            GameController.instance.OnTargetDestroy(this);
        }
        else
        {
            toggleDisplay(false);
            trainingDeathTimer = 2;
        }
        Instantiate(deathFX, transform.position, Quaternion.Euler(0f, 0f, 0f));
    }
}
