/*
 * Moves a Rigidbody2D by hand from a velocity and keeps ground and wall contact state for
 * subclasses. Each FixedUpdate adds gravity, takes the horizontal speed from targetVelocity, and
 * splits the step into a move along the ground tangent and a vertical move. Both moves go through
 * Movement, which casts the body, clips the distance to the nearest hit and updates the grounded,
 * walled and normal fields. Nothing moves until GameController.instance.gameStarted and
 * physicsEnabled are both true. Subclasses supply ComputeVelocity from Update, ComputeStates after
 * each physics step, and killSelf.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;


public class PhysicsBehaviour : MonoBehaviour
{
    /// <summary>
    /// Shared by every cast, which returns at most 16 hits; casts run one after another, so the
    /// buffer is reused.
    /// </summary>
    protected RaycastHit2D[] hitBuffer = new RaycastHit2D[16];
    protected List<RaycastHit2D> hitBufferList = new List<RaycastHit2D>(16);
    protected int fixedFrames;

    protected BoxCollider2D groundCollider;
    protected BoxCollider2D wallCollider;

    public Rigidbody2D rb2d;
    protected ContactFilter2D contactFilter;

    [SerializeField] public Vector2 velocity = new Vector2();
    [SerializeField]public Vector2 targetVelocity = new Vector2();

    protected float globalGravityModifier = 1f;
    [SerializeField]
    public float gravityModifier = 1f;
    protected bool foundHorizontalGround = false;
    protected Vector2 groundNormal;
    protected Vector2 wallNormal;
    protected bool grounded = false;
    [SerializeField]
    protected bool walled = false;

    protected static float minMoveDistance = 0.001f;
    /// <summary>
    /// Extra reach added to each cast, and the gap left between the body and a surface it stops
    /// against.
    /// </summary>
    protected static float shellRadius = 0.01f;
    /// <summary>
    /// A hit normal with y above 0.65 counts as ground (slopes up to about 49 degrees), y below
    /// -0.65 counts as ceiling, and an absolute y below 0.05 counts as wall.
    /// </summary>
    protected static float minGroundNormalY = 0.65f;
    protected static float maxWallNormalY = 0.05f;
    protected static float maxCeilingNormalY = -0.65f;

    [Flags]
    public enum States
    {
        None = 0,
        MagicWater = 1,
        Shining = 2,
    };

    protected States physicsState;

    public Vector2 shineMove = Vector2.zero;

    public UnityEngine.UI.Text debugText;
    public bool fixedDebugged;

    private void appendDebugText(string text)
    {
        debugText.text += text + "\n";
    }

    public List<string> pendingDebugTexts = new List<string>();

    void OnEnable()
    {
        rb2d = GetComponent<Rigidbody2D>();
    }

    public bool collisionEnabled = true;
    public bool physicsEnabled = false;

    protected virtual void Start()
    {
        contactFilter.useTriggers = false;
        // Casts hit only layers that this object's layer collides with in the physics settings,
        // and they ignore triggers.
        contactFilter.SetLayerMask(Physics2D.GetLayerCollisionMask(gameObject.layer));
        contactFilter.useLayerMask = true;
        debugText.enabled = false;

        GameObject groundColliderGameObject = GameObject.Find("GroundedCollider");
        if (groundColliderGameObject)
        {
            groundCollider = groundColliderGameObject.GetComponent<BoxCollider2D>();
        }
        GameObject wallColliderGameObject = GameObject.Find("WallCollider");
        if (wallColliderGameObject)
        {
            wallCollider = wallColliderGameObject.GetComponent<BoxCollider2D>();
        }
        groundCollider.enabled = true;
        wallCollider.enabled = false;
    }

    protected bool isOnSlope()
    {
        return groundNormal.x != 0;
    }

    protected void Update()
    {
        if (GameController.instance.gameStarted == false)
        {
            return;
        }
        ComputeVelocity();
    }

    /// <summary>
    /// Sets or clears flags without touching the others: with Shining and MagicWater set (3),
    /// clearing MagicWater leaves Shining (2).
    /// </summary>
    public void setPhysicState(States state, bool active)
    {
        if (active)
        {
            physicsState |= state;
        }
        else
        {
            physicsState &= ~state;
        }
    }

    public States getPhysicState()
    {
        return physicsState;
    }

    /// <summary>
    /// Runs both moves as dry runs to get the speed the body would actually reach this step. For
    /// example, a velocity of (5,0) with a 0.02 s step asks for 0.1 units; if a wall is 0.06 away,
    /// the move is clipped to 0.05, which returns 2.5 units per second. On a slope with collision
    /// off, only the move along the ground is returned.
    /// </summary>
    public Vector2 GetEffectiveVelocity()
    {
        fixedFrames = Mathf.RoundToInt(Time.fixedTime / Time.fixedDeltaTime);
        Vector2 move = this.velocity * Time.fixedDeltaTime;
        Vector2 moveAlongGround = new Vector2(groundNormal.y, -groundNormal.x) * move.x;
        Movement(ref moveAlongGround, false, false);
        Vector2 moveVertical = Vector2.up * move.y;
        Movement(ref moveVertical, true, false);

        if (isOnSlope() && !collisionEnabled)
        {
            return moveAlongGround * (1f / Time.fixedDeltaTime);
        }
        return (moveAlongGround + moveVertical) * (1f / Time.fixedDeltaTime);
    }

    void FixedUpdate()
    {
        fixedFrames = Mathf.RoundToInt(Time.fixedTime / Time.fixedDeltaTime);

        if (pendingDebugTexts != null)
        {
            pendingDebugTexts.Clear();
        }

        if (GameController.instance.gameStarted == false || !physicsEnabled)
        {
            return;
        }

        this.velocity += globalGravityModifier * gravityModifier * Physics2D.gravity * Time.fixedDeltaTime;
        // Gravity builds up in y across steps, but x is replaced by targetVelocity every step.
        this.velocity.x = this.targetVelocity.x;

        // Friction du shining
        if ((physicsState & States.Shining) == States.Shining)
        {
            this.velocity = this.shineMove;
        }

        // Reset so that only the first ground hit of the move along the ground sets it during this
        // step.
        foundHorizontalGround = false;

        Vector2 move = this.velocity * Time.fixedDeltaTime;
        // The tangent (n.y, -n.x) turns a horizontal move into one along the surface: flat ground
        // (0,1) gives (1,0), and a slope normal of (0.6,0.8) gives (0.8,-0.6), so moving right
        // goes down that slope.
        Vector2 moveAlongGround = new Vector2(groundNormal.y, -groundNormal.x) * move.x;
        bool[] alongGroundContacts = Movement(ref moveAlongGround, false);
        Vector2 moveVertical = Vector2.up * move.y;

        fixedDebugLog("FRAMEMOVE: " + move.ToString());

        bool[] verticalContacts = Movement(ref moveVertical, true);

        if (collisionEnabled)
        {

            if (!verticalContacts[0] && !alongGroundContacts[0])
            {
                grounded = false;
            }

            // A wall contact is dropped only when neither move touched a wall and a short cast
            // into the wall finds nothing.
            if (!verticalContacts[1] && !alongGroundContacts[1] && walled)
            {
                Vector2 dir = -wallNormal;
                int count2 = rb2d.Cast(dir, contactFilter, hitBuffer, shellRadius);
                if (count2 == 0)
                {
                    walled = false;
                }
            }
            if (grounded == false)
            {
                groundNormal = new Vector2(0, 1);
            }
            if (walled == false)
            {
                wallNormal = new Vector2(0, 0);
            }
        }



        fixedDebugged = true;

        // Detection des water
        if ((physicsState & States.Shining) == States.Shining)
        {
            globalGravityModifier = 0f;
        }
        else if ((physicsState & States.MagicWater) == States.MagicWater)
        {
            globalGravityModifier = -0.8f;
        }
        else
        {
            globalGravityModifier = 1f;
        }
        ComputeStates();
    }

    /// <summary>
    /// Casts the whole body along the move and returns [touched ground, touched wall]. With
    /// applyMovement true, it also updates contacts and velocity and moves the rigidbody.
    /// movementMove is always rewritten to the clipped move. With collision disabled, the full move
    /// is kept.
    /// </summary>
    protected bool[] Movement(ref Vector2 movementMove, bool yMovement, bool applyMovement = true)
    {
        bool[] returnBools = new bool[] { false, false };
        float distance = movementMove.magnitude;
        if (collisionEnabled)
        {
            int count = rb2d.Cast(movementMove, contactFilter, hitBuffer, distance + shellRadius);
            hitBufferList.Clear();
            for (int i = 0; i < count; i++)
            {
                hitBufferList.Add(hitBuffer[i]);
            }

            for (int i = 0; i < hitBufferList.Count; i++)
            {
                // A dry run (applyMovement false) only measures: it sets no contact and kills nothing.
                // Hit with a deadly
                if (applyMovement && hitBufferList[i].collider.gameObject.layer == 12)
                {
                    // A hit on a collider in layer 12 calls killSelf, which subclasses supply.
                    killSelf();
                }
                Vector2 currentNormal = hitBufferList[i].normal;
                Debug.DrawRay(hitBufferList[i].point, currentNormal * 1f, Color.green);

                if (applyMovement && currentNormal.y > minGroundNormalY && !foundHorizontalGround)
                {
                    if (!yMovement)
                    {
                        foundHorizontalGround = true;
                    }
                    groundNormal = currentNormal;
                    returnBools[0] = true;
                    // Landing on a slope while airborne turns the fall into horizontal speed when
                    // the fall is faster. With velocity.y at -10 and a normal x of -0.6,
                    // targetVelocity.x becomes -10 * Sign(0.6) = -10.
                    if (grounded == false && groundNormal.x != 0)
                    {
                        if (applyMovement && Mathf.Abs(velocity.y) > Mathf.Abs(targetVelocity.x))
                        {
                            targetVelocity.x = velocity.y * Mathf.Sign(-groundNormal.x);
                            velocity.x = targetVelocity.x;
                        }
                    }
                    grounded = true;
                    walled = false;
                    // Downward speed is divided on each ground contact: by 1.7 on flat ground, so
                    // -8.5 becomes -5, and by 1.05 on a slope.
                    if (velocity.y < 0 & applyMovement)
                    {
                        if (!isOnSlope())
                        {
                            velocity.y = velocity.y / 1.7f;
                        }
                        else
                        {
                            velocity.y = velocity.y / 1.05f;
                        }
                    }
                }

                if (applyMovement && currentNormal.y < maxCeilingNormalY && velocity.y > 0)
                {
                    velocity.y = velocity.y / 1.21f;
                }


                // A wall counts only while the body is not grounded.
                if (applyMovement && Mathf.Abs(currentNormal.y) < maxWallNormalY && !grounded)
                {
                    returnBools[1] = true;
                    walled = true;
                    wallNormal = currentNormal;
                }

                float modifiedDistance = hitBufferList[i].distance - shellRadius;
                // The move stops at the nearest hit minus shellRadius; if there are no hits, the
                // full distance is kept.
                distance = modifiedDistance < distance ? modifiedDistance : distance;
            }
        }

        if (applyMovement)
        {
            rb2d.position = rb2d.position + movementMove.normalized * distance;
        }
        movementMove = movementMove.normalized * distance;
        return returnBools;
    }

    /// <summary>
    /// Base hooks do nothing: ComputeVelocity runs from Update during a started game, ComputeStates
    /// runs at the end of each physics step, and killSelf runs on a layer-12 hit.
    /// </summary>
    protected virtual void ComputeVelocity()
    {

    }

    protected virtual void killSelf()
    {

    }

    protected virtual void ComputeStates()
    {

    }

    public void debugLog(string str)
    {
    }

    public void fixedDebugLog(string str)
    {
    }
}
