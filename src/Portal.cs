/*
 * Teleports a player between paired portals as a timed run of fixed steps. Entering the trigger
 * checks the target and direction, maps the player's velocity onto the target portal's facing,
 * freezes the player and starts a counter. FixedUpdate then fades the sprite out, moves the body
 * to the target, sets up a camera pan, releases the player and fades back in. The counter and
 * stored player are the state shared by both methods, with -1 marking an idle portal.
 */
using UnityEngine;

public class Portal : MonoBehaviour
{
    public Portal targetPortal;
    private BoxCollider2D boxCollider;

    void Awake() {
		boxCollider = GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// Phase lengths in fixed steps; together 10 + 12 + 7 = 29 steps from entry to reset.
    /// </summary>
    public readonly float fadeOutFrames = 10;
    public readonly float cameraTransitionFrames = 12;
    public readonly float fadeInFrames = 7;

    /// <summary>
    /// -1 means idle; a valid entry sets 0 and FixedUpdate counts up from there.
    /// </summary>
    private int collidedFrameCount = -1;
    private Player collidedPlayer;

    void FixedUpdate() {
        float totalFrames = fadeOutFrames + cameraTransitionFrames + fadeInFrames;
        if(collidedFrameCount != -1) {
            collidedFrameCount++;
            var collidedRb = collidedPlayer.gameObject.GetComponentInParent<Rigidbody2D>();
            var targetRb = targetPortal.GetComponent<Rigidbody2D>();
            // Rotation plus 90 degrees gives the portal's local up: rotation 0 yields (0, 1).
            float targetAngle = (targetRb.rotation + 90) * Mathf.Deg2Rad;
            Vector2 normVec = new Vector2(
                Mathf.Cos(targetAngle), 
                Mathf.Sin(targetAngle));
            var spriteRenderer = collidedPlayer.characterSprite.GetComponent<SpriteRenderer>();

            if(collidedFrameCount < fadeOutFrames) {
                Color pc = spriteRenderer.color;
                // Reduces to 1/count: step 1 gives alpha 1, step 2 gives 0.5, step 9 about 0.11.
                pc.a = fadeOutFrames / collidedFrameCount / fadeOutFrames;
                spriteRenderer.color = pc;
            } else if(collidedFrameCount == fadeOutFrames) {
                Vector2 vec = Vector2.zero;
                vec.x = targetPortal.gameObject.transform.position.x;
                vec.y = targetPortal.gameObject.transform.position.y;
                collidedRb.position = vec;
                
                int ctr = 0;
                bool tryAgain = true;
                // Pushes the body along the target normal in 0.3 unit steps while it still
                // overlaps the target's first attached collider, stopping after 10 pushes (3
                // units).
                while(ctr < 10 & tryAgain) {
                    Collider2D[] targetColliders = new Collider2D[1];
                    targetRb.GetAttachedColliders(targetColliders);
                    tryAgain = collidedRb.Distance(targetColliders[0]).isOverlapped;
                    if(tryAgain) {
                        vec.x += normVec.normalized.x * 0.3f;
                        vec.y += normVec.normalized.y * 0.3f;
                        collidedRb.position = vec;
                        ctr++;

                    }
                }

                GameController.instance.cameraController.transitionMode = CameraBehaviour.CameraTransitions.LINEAR;
                float transitionlength = 0;
                bool lengthFound = false;
                Vector2 tposition = collidedRb.position;
                Vector2 startPos = this.transform.position;
                Vector2 toPos = targetPortal.transform.position;
                // Points from the target back toward this portal.
                Vector2 toEnd = startPos - toPos;
                // Samples points from the player's new position toward this portal at fractions
                // 0/12 to 11/12 and keeps the first one the camera bounds accept; if none passes,
                // the target position is used.
                for(; transitionlength < cameraTransitionFrames && !lengthFound; transitionlength++) {
                    tposition = collidedRb.position + toEnd * (transitionlength/cameraTransitionFrames);
                    lengthFound = GameController.instance.cameraController.isPositionInBounds(tposition);
                }
                if(!lengthFound) {
                    tposition = toPos;
                }
                // Pan speed per step, so the camera covers the distance from this portal to the
                // chosen point in 12 steps.
                GameController.instance.cameraController.transitionFactor = (startPos - tposition).magnitude / cameraTransitionFrames;

                Color c = spriteRenderer.color;
                c.a = 0;
                spriteRenderer.color = c;
            } else if(collidedFrameCount == fadeOutFrames + cameraTransitionFrames) {
                // Step 22 ends the pan: the player is released and the camera goes back to instant
                // transitions.
                collidedPlayer.physicsEnabled = true;
                collidedPlayer.collisionEnabled = true;
                collidedPlayer.characterSprite.GetComponent<Animator>().speed = 1;

                GameController.instance.cameraController.transitionMode = CameraBehaviour.CameraTransitions.INSTANT;
				GameController.instance.cameraController.transitionFactor = 10;
            } else if(collidedFrameCount >= fadeOutFrames + cameraTransitionFrames & collidedFrameCount < totalFrames) {
                Color c = spriteRenderer.color;
                // Step 22 is taken by the branch above, so this runs for steps 23 to 28: alpha is
                // 1 - 1/(count - 22), from 0 at 23 to about 0.83 at 28.
                c.a = 1-(fadeInFrames / (collidedFrameCount - (fadeOutFrames + cameraTransitionFrames)) / fadeInFrames);
                spriteRenderer.color = c;
            } else if(collidedFrameCount >= totalFrames) {
                // Step 29 restores full opacity and returns the portal to idle for the next entry.
                Color c = spriteRenderer.color;
                c.a = 1;
                spriteRenderer.color = c;
                collidedFrameCount = -1;
                collidedPlayer.toggleHighlight(false);
                collidedPlayer = null;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collider) {
        // A running sequence keeps its player: entries are ignored until it resets.
        if (collidedFrameCount != -1) {
            return;
        }
        collidedPlayer = collider.gameObject.GetComponentInParent<Player>();
        Rigidbody2D colRb = collider.gameObject.GetComponentInParent<Rigidbody2D>();

        // Collision stays off while the entry is judged and is turned back on in the else branch
        // if no teleport starts.
        collidedPlayer.collisionEnabled = false;

        Vector2 vel = collidedPlayer.GetEffectiveVelocity();
        Rigidbody2D rb = GetComponent<Rigidbody2D>();

        // Points from the entering body to this portal's centre, so a positive dot with the
        // velocity means the player is moving inward.
        Vector2 normalVec = new Vector2(
            rb.position.x - colRb.position.x,
            rb.position.y - colRb.position.y);
        
        // Teleports only when a target is set, the player moves toward this portal's centre
        // (dot > 0), and the collider is not a Hitbox; the idle check is made on entry above.
        if(targetPortal && Vector2.Dot(vel.normalized, normalVec.normalized) > 0 && collider.GetComponent<Hitbox>() == null) {
            float targetAngle = (targetPortal.GetComponent<Rigidbody2D>().rotation + 90) * Mathf.Deg2Rad;
            Vector2 normVec = new Vector2(
                Mathf.Cos(targetAngle), 
                Mathf.Sin(targetAngle));
            collidedPlayer.GetEffectiveVelocity();

            collidedPlayer.physicsEnabled = false;
            collidedPlayer.characterSprite.GetComponent<Animator>().speed = 0;
            collidedPlayer.toggleHighlight(true);

            float rot = (rb.rotation + 90) * Mathf.Deg2Rad;
            Vector2 thisNormal = new Vector2(
                Mathf.Cos(rot), 
                Mathf.Sin(rot));
            // Angle of the incoming velocity against this portal's normal, offset by 180, so a
            // head-on entry against the normal gives 0 or 360.
            float rotAngle = Vector2.SignedAngle(thisNormal, vel.normalized) + 180;

            // The target normal, turned by the negated angle and scaled to the entry speed,
            // becomes the exit velocity.
            Vector2 newVelocity = normVec.Rotate(-rotAngle) * vel.magnitude;
            Debug.Log($"enter velocity {vel} final velocity {newVelocity}");
            collidedPlayer.velocity = newVelocity;
            collidedPlayer.targetVelocity.x = newVelocity.x;
            collidedPlayer.shineMove = newVelocity;

            // Starts the FixedUpdate sequence.
            collidedFrameCount = 0;
        } else {
            collidedPlayer.collisionEnabled = true;
        }
    }
}
