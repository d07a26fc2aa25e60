/*
 * Runs a platformer character on top of PhysicsBehaviour. PlayerInput calls the On* handlers when
 * a press arrives, and each physics step ComputeVelocity runs updateStates, then computeInputs.
 * computeInputs runs the same jump, dash and attack handlers again with a null value, so buffered
 * presses, jump squats and active hitboxes keep working between presses. The handlers write into
 * move, which ComputeVelocity copies into targetVelocity and then resets. ComputeStates passes the
 * results to the Animator, and animation events registered in Start end attacks or open their
 * cancel window. Movement timers count in fixedFrames, while input buffers count in
 * Time.frameCount.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// PlayerInput is required because Start fetches it, and its On&lt;Action&gt; messages call the
/// public handlers below.
/// </summary>
[RequireComponent(typeof(PlayerInput))]
public class Player : PhysicsBehaviour
{
    [SerializeField] public ParticleSystem dust;
    [SerializeField] private float groundedAcceleration = 1f;
    [SerializeField] private float AirAcceleration = 0.35f;
    [SerializeField] private float airMaxSpeed = 10f;
    [SerializeField] private float groundedMaxSpeed = 15f;
    [SerializeField] private float AirDeceleration = 0.15f;
    [SerializeField] private float groundDeceleration = 0.4f;
    [SerializeField] public float jumpForce = 25f;
    [SerializeField] public float shortJumpForce = 8f;
    [SerializeField] public float doubleJumpForce = 19f;
    [SerializeField] private float dashForce = 25f;
    [SerializeField] private float wallDashForce = 45f;
    [SerializeField] private float walledGravity = 0.5f;
    [SerializeField] private float walledDeceleration = 0.02f;
    [SerializeField] private float shineMinSpeed = 20f;
    [SerializeField] private float mercyAirToGroundAttackSeconds = 0.1f; // if player call attack within x seconds after touching the ground, complete the attack, don't cancel it entirely.

    Vector2 position;

    public AudioClip targetDestroySound;
    public AudioClip dashSound;
    public AttackSoundEntry[] soundAttacks;
    public GameObject dashFX;
    public GameObject wallDashFX;
    public GameObject doubleJumpFX;
    public GameObject fastFallFX;
    public GameObject sideAirFX;
    public GameObject downAirFX;
    public GameObject upAirFX;
    public GameObject upGroundFX;

    /// <summary>
    /// Holds the Time.time when a held shine was first seen. A value of -1 means no shine is
    /// running, and updateStates uses it to release shineMove once when the shine ends.
    /// </summary>
    private float shineTime;
    private float shineMaxMeter = 1; // seconds
    private float shineInitialConsumption = .17f;
    private float shineDepletionRate = 1; // per second
    private float shineReplenishRate = .085f; // per second
    /// <summary>
    /// The meter starts at 0.7, which is above the 0.17 start cost, so a shine can be used right
    /// away.
    /// </summary>
    private float shineMeter = 0.7f;
    /// <summary>
    /// Holds the fixedFrames value of the last jump. Air gravity ramps from initialGravity to
    /// maxGravity over jumpGravityDuration steps counted from it. With both gravities at 2.7, the
    /// ramp stays at 2.7.
    /// </summary>
    private float jumpFrame;
    private float initialGravity = 2.7f;
    private float maxGravity = 2.7f;
    private float jumpGravityDuration = 80f;
    /// <summary>
    /// Counts the fixedFrames steps between a grounded jump press and liftoff in OnJump.
    /// </summary>
    private float jumpSquatDuration = 7;
    private int jumpPrepFrame = 0;
    private bool canDoubleJump = false;
    /// <summary>
    /// Holds the fixedFrames value when a grounded jump began, and is null when there is no squat.
    /// </summary>
    private float? squatFrame = null;
    private bool canDash = true;
    private bool canAerialDash = true;
    private float dashDelay = 15f;
    private float dashDuration = 16f;
    /// <summary>
    /// Starts at -dashDuration, so at fixedFrames 0 the test 0 - (-16) &lt; 16 is false and no dash
    /// is active.
    /// </summary>
    private float dashFrame = -16f;
    private bool isDashing;
    private bool fastFalling = false;
    private bool isSliding = false;
    private bool dead = false;
    private float deadFrame;
    private Vector2 move;
    private Vector2 inputVector;
    protected bool wallHugging = false;
    /// <summary>
    /// Holds the Time.fixedTime when the stick first pointed away from the hugged wall. A value of
    /// -1 means the stick is not pointing away.
    /// </summary>
    protected float wallLeaveTime = -1;
    private PlayerAttacks? currentAttack = null;
    private int currentAttackFrameStart = 0;
    private bool canAttackCancel = false;
    private Vector2 attackDirection = new Vector2(0, 0);
    /// <summary>
    /// Holds the Time.fixedTime when an attack started in the air first touched the ground, and is
    /// -1 otherwise.
    /// </summary>
    private float touchedGroundDuringAttack = -1;
    private GameObject _characterSprite;
    public bool highlighted;
    private Animator characterAnimator;
    /// <summary>
    /// Holds the Time.frameCount of an unused jump press. It counts only while within 3 frames, so
    /// -5 means no press: at frame 0 the gap is 5, which is more than 3.
    /// </summary>
    private int bufferedJumpInput = -5;
    private int bufferedDashInput = -5;
    /// <summary>
    /// Holds an attack chosen during the jump squat, launched by OnJump at liftoff.
    /// </summary>
    private PlayerAttacks? bufferedAttack = null;
    private PlayerInput playerInput;
    [HideInInspector] public float volumeRatio = 1;
    public float getShineInitialConsumption() { return shineInitialConsumption; }
    public float getShineMaxMeter() { return shineMaxMeter; }
    public GameObject characterSprite { get { return _characterSprite;} }
    public Animator GetCharacterAnimator() { return characterAnimator; }
    /// <summary>
    /// Clamps to the 0 to 1 range and saves under the PlayerVolume key, which Start reads back.
    /// </summary>
    public void setVolumeRatio(float volume) { 
        volumeRatio = Mathf.Clamp(volume, 0, 1); 
        PlayerPrefs.SetFloat("PlayerVolume", volumeRatio);
    }

    float originalColliderY;
    Hitbox[] hitboxes;

    public bool canAttack = true;
    public string chosenVillage;

    public AudioSource audioSource;
    public Slider volumeSlider;

    public MaterialStates materialStates;

    [Serializable]
    public struct MaterialStates { public Material defaultState; public Material portalState; }

    [Serializable]
    public class AttackSoundEntry {
        public PlayerAttacks attack;
        public AudioClip sound;
    }

    /// <summary>
    /// The int values go to the Animator's DashType parameter, and StartDash also uses them to pick
    /// the effect prefab.
    /// </summary>
    private enum DashType {
        Horizontal = 0,
        Up = 1,
        Down = 2,
        Wall = 3,
    }

    /// <summary>
    /// Reads the saved volume, takes the village from Globals if one is set, and activates the
    /// matching sprite child. Transform.Find returns null for a missing child, so a wrong village
    /// name fails at the .gameObject access. base.Start runs in the middle, so the gravity and
    /// target speed set right after it win over anything it sets.
    /// </summary>
    protected override void Start()
    {
        volumeRatio = PlayerPrefs.GetFloat("PlayerVolume", 1);
        volumeSlider.value = volumeRatio;
        if (Singleton<Globals>.Instance.currentVillage != null) {
            chosenVillage = Singleton<Globals>.Instance.currentVillage;
        }

        _characterSprite = transform.Find($"Model/{chosenVillage}CharacterSprite").gameObject;
        _characterSprite.SetActive(true);
        
        characterAnimator = _characterSprite.GetComponent<Animator>();
        AttackEventHandler attackEventHandler = _characterSprite.GetComponent<AttackEventHandler>();
        // These three animation events drive the attack lifecycle: the end event clears the
        // attack, the cancellable event opens the cancel window, and the sound event plays the
        // effects.
        attackEventHandler.endActions += OnAnimationEnd;
        attackEventHandler.cancellableActions += OnAttackCancellable;
        attackEventHandler.soundStartActions += OnAttackSoundStart;

        hitboxes = transform.GetComponentsInChildren<Hitbox>();
        audioSource = GetComponent<AudioSource>();

        base.Start();
        gravityModifier = 1f;
        targetVelocity.x = 0;

        playerInput = GetComponent<PlayerInput>();
        
        moveToGround();
    }

    /// <summary>
    /// Ends whatever attack is running, whatever attackType the event carries.
    /// </summary>
    public void OnAnimationEnd(PlayerAttacks attackType) {
        cancelAttack();
    }

    public void OnAttackCancellable(PlayerAttacks attackType) {
        canAttackCancel = true;
    }

    /// <summary>
    /// While highlighted is set, updateStates leaves the sprite color alone, so the portal material
    /// is not tinted.
    /// </summary>
    public void toggleHighlight(bool active) {
        highlighted = active;
        _characterSprite.GetComponent<SpriteRenderer>().material = active ? materialStates.portalState : materialStates.defaultState;
    }

    /// <summary>
    /// An UpGround attack also lifts the player, with velocity.y = inputVector.y * 25 / 1.5. With
    /// the stick fully up that is about 16.7. Effects are turned 0 or 180 degrees to face
    /// attackDirection.x.
    /// </summary>
    public void OnAttackSoundStart(PlayerAttacks attackType) {
        if(attackType == PlayerAttacks.UpGround) {
            velocity.y = inputVector.y * dashForce / 1.5f;

            if(upGroundFX != null) {
                var fx = Instantiate(upGroundFX, transform.position, Quaternion.Euler(0, attackDirection.x > 0 ? 0 : 180, 0));
                fx.transform.parent = transform;
            }

        } else if(attackType == PlayerAttacks.SideAir) {
            var fx = Instantiate(sideAirFX, transform.position, Quaternion.Euler(0, attackDirection.x > 0 ? 0 : 180, 0));
            fx.transform.parent = transform;

        } else if(attackType == PlayerAttacks.DownAir && downAirFX != null) {
            var fx = Instantiate(downAirFX, transform.position, Quaternion.Euler(0, attackDirection.x > 0 ? 0 : 180, 0));
            fx.transform.parent = transform;

        } else if(attackType == PlayerAttacks.UpAir && upAirFX != null) {
            var fx = Instantiate(upAirFX, transform.position, Quaternion.Euler(0, attackDirection.x > 0 ? 0 : 180, 0));
            fx.transform.parent = transform;
        }

        // Only the first matching entry plays, at 35% of volumeRatio.
        foreach (AttackSoundEntry soundEntry in soundAttacks) {
            if(soundEntry.attack == attackType) {
                audioSource.clip = soundEntry.sound;
                audioSource.volume = .35f * volumeRatio;
                audioSource.Play();
                return;
            }
        }
    }

    /// <summary>
    /// An attack is dropped as soon as the player hugs a wall. The hug ends once the base physics
    /// reports no wall contact.
    /// </summary>
    protected override void ComputeStates()
    {
        CreateDust();
        if (wallHugging && isAttacking()) {
            cancelAttack();
        }

        if(!walled) {
            leaveWallHug();
        }

        characterAnimator.SetFloat("HorizontalSpeed", Mathf.Abs(velocity.x));
        characterAnimator.SetFloat("VerticalSpeed", velocity.y);
        updateAnimationState();
    }

    /// <summary>
    /// After death, input is skipped. Once 60 rendered frames have passed since killSelf, every
    /// step calls failGame.
    /// </summary>
    protected override void ComputeVelocity()
    {
        if (dead) {
            if(Time.frameCount - deadFrame >= 60) {
                GameController.instance.failGame();
            }
            return;
        }

        updateStates();

        computeInputs();

        // The move built during this step becomes the target, and move is cleared so the next step
        // starts from zero.
        targetVelocity = move;
        move = Vector2.zero;

        debugLog("velocity: " + velocity.ToString());
        debugLog("targetVelo: " + targetVelocity.ToString());
        debugLog("walled: " + wallHugging.ToString());
        debugLog("grounded: " + grounded.ToString());
        debugLog("isDashing: " + isDashing.ToString());
        debugLog("gravity: " + gravityModifier.ToString());
        debugLog("dashFrame: " + dashFrame.ToString());

    }

    /// <summary>
    /// Floors each axis to tenths, so 0.57 becomes 0.5 and -0.57 becomes -0.6. It then normalizes,
    /// but puts back any component that normalizing made larger. (0.5, 0) stays (0.5, 0), while a
    /// keyboard (1, 1) becomes (0.71, 0.71). The local variable hides the field of the same name.
    /// </summary>
    public void OnMove(InputValue value) {
        Vector2 inputVector = value.Get<Vector2>();
        Vector2 quantizedInputVector = new Vector2(Mathf.FloorToInt(inputVector.x * 10)/10f, Mathf.FloorToInt(inputVector.y * 10) / 10f);
        this.inputVector = quantizedInputVector.normalized;
        if (Mathf.Abs(this.inputVector.x) > Mathf.Abs(quantizedInputVector.x)) {
            this.inputVector.x = quantizedInputVector.x;
        }
        if(Mathf.Abs(this.inputVector.y) > Mathf.Abs(quantizedInputVector.y)) {
            this.inputVector.y = quantizedInputVector.y;
        }
        debugLog("input vector: "+ this.inputVector.ToString());
    }

    /// <summary>
    /// Ends any shine, turns off collisions and throws the body up at 30 with a third of its
    /// horizontal speed, under gravity 4. The frame is recorded for the 60-frame delay in
    /// ComputeVelocity.
    /// </summary>
    protected override void killSelf() {
        characterAnimator.SetBool("dead", true);
        dead = true;

        shineTime= -1;
        physicsState &= ~States.Shining;

        collisionEnabled = false;

        velocity.y = 30;
        velocity.x /= 3;

        grounded = false;
        targetVelocity.x /= 3;
        gravityModifier = 4;

        _characterSprite.GetComponent<SpriteRenderer>().sortingOrder = 4;
        deadFrame = Time.frameCount;
    }

    /// <summary>
    /// The order matters: directional input sets move first, then jump, dash and attack can
    /// override move or velocity in the same step. Nothing runs before the game has started.
    /// </summary>
    private void computeInputs()
    {
        if (dead) return;
        if (!GameController.instance.gameStarted) {
            return;
        }

        computeDirectionalInput();

        OnJump();
        OnDash();
        OnAttack();
        updateAnimationState();

    }

    /// <summary>
    /// Sliding means grounded, faster than dashForce (25), on a slope, moving the same way the
    /// ground normal leans, and neither dashing nor attacking.
    /// </summary>
    private void updateAnimationState() {
        if(!physicsEnabled) {
            return;
        }

        isSliding = grounded && Mathf.Abs(targetVelocity.x) > dashForce && isOnSlope() && !isDashing && !isAttacking() && Mathf.Sign(targetVelocity.x) == Mathf.Sign(groundNormal.x);

        // Airborne still holds the previous step's value here because it is written below. This is
        // how a landing during an aerial attack is detected. The attack is cancelled once the
        // player has been grounded for mercyAirToGroundAttackSeconds.
        if (isAttacking() && characterAnimator.GetBool("Airborne") && grounded) {
            if (touchedGroundDuringAttack == -1) {
                touchedGroundDuringAttack = Time.fixedTime;
            }
        }else if (isAttacking() && touchedGroundDuringAttack > 0 && grounded && Time.fixedTime - touchedGroundDuringAttack >= mercyAirToGroundAttackSeconds) {
            cancelAttack();
        }
        characterAnimator.SetBool("Dashing", isDashing);
        characterAnimator.SetBool("Walled", wallHugging);

        // Leaving the ground without a jump sets jumpFrame to 35 steps back. The gravity ramp then
        // starts 35/80 of the way through instead of restarting.
        if (!characterAnimator.GetBool("Airborne") && !grounded && fixedFrames - jumpFrame > 35) {
            jumpFrame = fixedFrames - 35;
        }

        characterAnimator.SetBool("Airborne", !grounded);
        characterAnimator.SetBool("JumpStart", squatFrame != null);
        characterAnimator.SetBool("isSliding", isSliding);
        characterAnimator.SetBool("Shining", (physicsState & States.Shining) == States.Shining);
    }

    /// <summary>
    /// In training with infinite dash, the flag is forced true whatever value is passed.
    /// </summary>
    void setDashState(bool value) {
        if(Singleton<Globals>.Instance.isTraining && Singleton<Globals>.Instance.infiniteDash) {
            canDash = true;
            return;
        }
        canDash = value;
    }
    void setAerialDashState(bool value) {
        if (Singleton<Globals>.Instance.isTraining && Singleton<Globals>.Instance.infiniteDash) {
            canAerialDash = true;
            return;
        }
        canAerialDash = value;
    }

    /// <summary>
    /// Builds move.x from the stick by the first state that matches: shining, fast falling,
    /// dashing, wall hugging, grounded, then airborne.
    /// </summary>
    private void computeDirectionalInput() {

        debugLog("input vector: " + inputVector.ToString());

        // ledge catch
        if (!wallHugging && walled && Mathf.Sign(inputVector.x) != Mathf.Sign(wallNormal.x) && Mathf.Abs(inputVector.x) > 0.5f) {
            Vector2 position = groundCollider.transform.position;
            position.x = groundCollider.bounds.center.x + -Mathf.Sign(wallNormal.x) * (groundCollider.bounds.extents.x + 0.1f);
            var wallHit = Physics2D.Raycast(position, new Vector2(-1 * Mathf.Sign(wallNormal.x), 0), 0.9f, Physics2D.GetLayerCollisionMask(LayerMask.NameToLayer("Character")));
            if (wallHit.collider != null) {
                wallHugging = true;
            }
        }
        
        // While dashing into a wall, a ray 0.1 lower checks for wall. If none is found, the body
        // is moved 0.3 up when the first contact's centroid is above its point, or down otherwise,
        // so the dash can slip past the corner.
        if (isDashing && walled) {
            Vector2 position = groundCollider.transform.position;
            position.x = groundCollider.bounds.center.x + -Mathf.Sign(wallNormal.x) * (groundCollider.bounds.extents.x + 0.1f);
            position.y -= .1f;
            var wallHit = Physics2D.Raycast(position, new Vector2(-1 * Mathf.Sign(wallNormal.x), 0), 0.9f, Physics2D.GetLayerCollisionMask(LayerMask.NameToLayer("Character")));

            if (wallHit.collider == null) {
                Vector3 position2 = transform.position;
                if(hitBuffer[0].centroid.y > hitBuffer[0].point.y) {
                    position2.y += .3f;
                } else {
                    position2.y -= .3f;
                }


                transform.position = position2;
            }
        }

        // Steers the shine while keeping its speed, with the stick weighted by 3. For example,
        // (20, 0) with the stick up gives (20, 3), rescaled to length 20, about (19.78, 2.97). The
        // right stick is used when it is set to Shine and pushed past 0.3.
        if ((physicsState & States.Shining) == States.Shining) {
            var rightStickActionType = PlayerPrefs.GetInt(RightStickActionHelper.PREF_NAME);
            var shineInputVector = playerInput.actions[RightStickActionHelper.PREF_NAME].ReadValue<Vector2>();
            if (rightStickActionType == (int)RightStickAction.Shine && shineInputVector.magnitude > .3f) {
                shineMove = (shineMove + shineInputVector * 3).normalized * shineMove.magnitude;
            }else {
                shineMove = (shineMove + inputVector * 3).normalized * shineMove.magnitude;
            }
            
        } else if (fastFalling) {
            move.x = velocity.x + inputVector.x * AirAcceleration;

            if (Mathf.Abs(velocity.x) > airMaxSpeed) {
                move.x = targetVelocity.x - AirDeceleration * Mathf.Sign(targetVelocity.x);

                if (Mathf.Sign(inputVector.x) != Mathf.Sign(move.x)) {
                    move.x += AirAcceleration * inputVector.x;
                }

            }
            gravityModifier = maxGravity;
        }else if (isDashing) {
            if (!grounded) {
                move.x = targetVelocity.x;
                // Dash gravity is (2.7 - min(2.7, remaining / 16)) / 4. It is 0.425 at the start
                // of the dash and rises to 0.675 when it ends.
                gravityModifier = (initialGravity - Mathf.Min(initialGravity, (dashDuration - (fixedFrames - dashFrame)) / dashDuration)) / 4;
            }else {
                move.x = targetVelocity.x;
            }
        } else if (wallHugging) {
            move.x = 0f;
            if (velocity.y <= 0) {
                gravityModifier = walledGravity;
                velocity.y = velocity.y - velocity.y * walledDeceleration;
            }

            if (Mathf.Abs(inputVector.x) > .5f && Mathf.Sign(inputVector.x) == Mathf.Sign(wallNormal.x)) {
                if (wallLeaveTime == -1) {
                    wallLeaveTime = Time.fixedTime;
                }
            } else {
                wallLeaveTime = -1;
            }

            if (wallLeaveTime > 0 && Time.fixedTime - wallLeaveTime > .15f) {
                move.x = velocity.x + inputVector.x * AirAcceleration;
            }

        } else if (grounded) {
            // do not decelerate if going downslope
            if (isOnSlope() && Mathf.Abs(velocity.x) >= Mathf.Abs(targetVelocity.x) && Mathf.Abs(velocity.x) > groundedMaxSpeed && inputVector.x != 0 && Mathf.Sign(inputVector.x) == Mathf.Sign(velocity.x)) {
                move.x = velocity.x;
            }else {
                // Accelerates by 1 per step. Above 15, or with no stick, targetVelocity decays by
                // 0.4 toward zero but never past it, so 10 becomes 9.6. Steering against the
                // motion adds acceleration on top.
                move.x = velocity.x + inputVector.x * groundedAcceleration;

                if (Mathf.Abs(move.x) > groundedMaxSpeed || inputVector.x == 0f) {
                    if (Mathf.Sign(targetVelocity.x) == 1f) {
                        move.x = Mathf.Max(0f, targetVelocity.x - groundDeceleration * Mathf.Sign(targetVelocity.x));
                    } else {
                        move.x = Mathf.Min(0f, targetVelocity.x - groundDeceleration * Mathf.Sign(targetVelocity.x));
                    }

                    if (Mathf.Sign(inputVector.x) != Mathf.Sign(move.x)) {
                        move.x += groundedAcceleration * inputVector.x;
                    }
                }
            }

        } else {
            // In MagicWater, move.y is the stick's y times -4.5 when it is below zero, and times
            // -1 otherwise. velocity.y loses 9% or 2% of the previous targetVelocity.y.
            if((physicsState & States.MagicWater) == States.MagicWater) {
                if(inputVector.y < 0) {
                    move.y = inputVector.y * -4.5f;
                    velocity.y -= targetVelocity.y * .09f;
                }else {
                    move.y = inputVector.y * -1f;
                    velocity.y -= targetVelocity.y * .02f;
                }
            }

            move.x = velocity.x + inputVector.x * AirAcceleration;

            // Above airMaxSpeed, the previous target decays by AirDeceleration instead of adding
            // acceleration.
            if (Mathf.Abs(velocity.x) > airMaxSpeed) {
                move.x = targetVelocity.x - AirDeceleration * Mathf.Sign(targetVelocity.x);
            }

            if (Mathf.Sign(inputVector.x) != Mathf.Sign(move.x)) {
                move.x += AirAcceleration * inputVector.x;
            }

            gravityModifier = initialGravity + (maxGravity - initialGravity)  * Mathf.Min(1, (fixedFrames - jumpFrame) / jumpGravityDuration);
        }
    }


    /// <summary>
    /// Receives a value on a real press and null from computeInputs each step. A null call still
    /// acts on a press buffered within 3 frames, and it also finishes a running squat.
    /// </summary>
    private void OnJump(InputValue value = null) {
        if(!GameController.instance.gameStarted) {
            return;
        }

        if (value != null || Time.frameCount - bufferedJumpInput <= 3) {
            if (!isAttacking() || canAttackCancel) {
                bool walledInInputDirection = false;
                // While airborne with the stick past 0.5, two 0.2 rays near the top and bottom of
                // the collider are cast on the side opposite the stick. A hit on either allows a
                // wall jump without a hug.
                if (Mathf.Abs(inputVector.x) > 0.5f && !grounded) {
                    Vector2 position = groundCollider.transform.position;
                    position.x = groundCollider.bounds.center.x + -Mathf.Sign(inputVector.x) * (groundCollider.bounds.extents.x + 0.1f);
                    position.y += groundCollider.bounds.extents.y - 0.05f;
                    var wallHit = Physics2D.Raycast(position, new Vector2(-1 * Mathf.Sign(inputVector.x), 0), 0.2f, Physics2D.GetLayerCollisionMask(LayerMask.NameToLayer("Character")));
                    position.y -= (groundCollider.bounds.extents.y * 2 - 0.1f);
                    var wallHit2 = Physics2D.Raycast(position, new Vector2(-1 * Mathf.Sign(inputVector.x), 0), 0.2f, Physics2D.GetLayerCollisionMask(LayerMask.NameToLayer("Character")));
                    if(wallHit.collider != null || wallHit2.collider != null) {
                        walledInInputDirection = true;
                    }
                }

                if (grounded) {
                    // A jump that goes through uses up the buffered press.
                    bufferedJumpInput = -5;
                    squatFrame = fixedFrames;
                    // Setting dashFrame to zero makes isDashing false once fixedFrames is at least
                    // dashDuration.
                    dashFrame = 0f;
                    if (isAttacking()) {
                        cancelAttack();
                    }
                }else if (wallHugging || walledInInputDirection) {
                    bufferedJumpInput = -5;
                    startWallJump();

                } else if (canDoubleJump) {
                    bufferedJumpInput = -5;
                    jumpFrame = fixedFrames;
                    dashFrame = 0f;

                    velocity.y = doubleJumpForce;

                    // The double jump resets horizontal speed to airMaxSpeed * stick.x when that
                    // is faster or points the other way. For example, speed 4 with stick 0.5
                    // becomes 5.
                    if (Mathf.Abs(velocity.x) < Mathf.Abs(airMaxSpeed * inputVector.x) || Mathf.Sign(inputVector.x) != Mathf.Sign(velocity.x)){
                        velocity.x = airMaxSpeed * inputVector.x;
                        move.x = velocity.x;
                    }
                    canDoubleJump = false;

                    Instantiate(doubleJumpFX, transform.position, Quaternion.Euler(0, move.x > 0 ? 0 : 180, 0));

                    if (isAttacking()) {
                        cancelAttack();
                    }
                }else if(value != null){
                    // The press is kept for later only when nothing could use it. This buffer is
                    // set only by a real press and never by a replay.
                    bufferedJumpInput = Time.frameCount;
                }
            } else if (value != null) { 
                bufferedJumpInput = Time.frameCount; 
            }
        } 

        // After 7 squat steps the jump lifts off: 25 if Jump is still held, or a short hop of 8
        // otherwise. Any attack buffered during the squat launches on the same step.
        if (squatFrame != null && (fixedFrames - squatFrame) >= jumpSquatDuration) {
            if (playerInput.actions["Jump"].phase == InputActionPhase.Performed) {
                velocity.y = jumpForce;
            } else {
                velocity.y = shortJumpForce;
            }
            squatFrame = null;
            jumpFrame = fixedFrames;

            if(bufferedAttack != null) {
                LaunchAttack(bufferedAttack.Value);
                bufferedAttack = null;
            }
        }
    }

    /// <summary>
    /// Launches at 22.5 up and 16.25 away from the wall, and moves the body 0.1 off it. walled is
    /// cleared so that in the same step the ledge catch cannot start a new hug.
    /// </summary>
    private void startWallJump() {
        velocity.y = 0.9f * jumpForce;
        jumpFrame = fixedFrames;
        targetVelocity.x = Mathf.Sign(wallNormal.x) * jumpForce * .65f;
        move.x = targetVelocity.x;
        velocity.x = targetVelocity.x;
        Vector3 pos = transform.position;
        pos.x += .1f * Mathf.Sign(wallNormal.x);
        transform.position = pos;
        leaveWallHug();
        walled = false;
        if (isAttacking()) {
            cancelAttack();
        }
    }
    /// <summary>
    /// Only plays sound, animation and effects, and ends any shine. The callers set the dash
    /// velocities. An up dash from a wall uses the fast-fall effect flipped upside down, 0.5 lower.
    /// </summary>
    private void StartDash(DashType direction) {
        if(!physicsEnabled) {
            return;
        }
        
        characterAnimator.SetInteger("DashType", (int)direction);
        characterAnimator.SetTrigger("StartDash");

        audioSource.clip = dashSound;
        audioSource.volume = volumeRatio;
        audioSource.Play();

        characterAnimator.SetBool("Dashing", true);

        GameObject fx;
        if(DashType.Down == direction || (DashType.Up == direction && wallHugging)) {
            fx = fastFallFX;
        } else if (DashType.Wall == direction) {
            fx = wallDashFX;
        } else {
            fx = dashFX;
        }

        if(DashType.Up == direction && wallHugging) {
            Vector3 pos = transform.position;
            pos.y -= .5f;
            Instantiate(fx, pos, Quaternion.Euler(180, move.x > 0 ? 0 : 180, 0));
        } else {
            Instantiate(fx, transform.position, Quaternion.Euler(0, move.x > 0 ? 0 : 180, 0));
        }

        physicsState &= ~States.Shining;
    }

    private void computeHorizontalDashForce() {
        // The dash speed is dashForce, or the current target speed if that is higher, so a dash
        // never slows a faster run.
        float velo = dashForce > Mathf.Abs(targetVelocity.x) ? dashForce : Mathf.Abs(targetVelocity.x);
        if (inputVector.x == 0) {
            // With no stick input the dash goes the way the sprite faces.
            move.x = (_characterSprite.transform.rotation.eulerAngles.y == 0 ? 1 : -1) * velo;
        } else if (grounded && inputVector.y <= 0) {
            move.x = Mathf.Sign(inputVector.x) * velo;
        } else {
            move.x = inputVector.normalized.x * velo;
        }
        targetVelocity.x = move.x;
    }

    private void leaveWallHug() {
        wallHugging = false;
        wallLeaveTime = -1;
    }

    public void OnDash(InputValue value = null) {
        // A failed dash is buffered only when no buffered press is still live, so a repeated press
        // cannot extend the buffer window. A dash that goes through sets it to -1.
        if (value != null || Time.frameCount - bufferedDashInput <= 3) {
            if(!TryToDash(inputVector) && Time.frameCount - bufferedDashInput > 3) {
                bufferedDashInput = Time.frameCount;
            }
        }
    }

    /// <summary>
    /// Returns false only when an attack is running without its cancel window. Otherwise it returns
    /// true and clears the buffer even when no dash branch applied. Ground dash takes priority,
    /// then wall dash, then air dash.
    /// </summary>
    private bool TryToDash(Vector2 direction) {
        if (!isAttacking() || canAttackCancel) {
            if (isAttacking()) {
                cancelAttack();
            }
            if (canDash && grounded) {
                setDashState(false);
                // A grounded dash with the stick above 0.25 adds lift of y * 25 * 0.4y, which is
                // 10 at y = 1, and uses up the aerial dash.
                if (direction.y > .25f) {
                    setAerialDashState(false);
                    velocity.y = direction.y * dashForce * (direction.y * .4f);
                }
                computeHorizontalDashForce();
                dashFrame = fixedFrames;
                StartDash(DashType.Horizontal);
            } else if (canDash && wallHugging && Mathf.Abs(direction.y) < .3f) {
                velocity.x = wallNormal.x * wallDashForce;
                move.x = wallNormal.x * wallDashForce;
                targetVelocity.x = move.x;
                velocity.y = 0;
                dashFrame = fixedFrames;
                setDashState(false);
                setAerialDashState(false);
                StartDash(DashType.Wall);
                leaveWallHug();
                walled = false;
            } else if (canDash && canAerialDash) {
                setDashState(false);
                setAerialDashState(false);

              
                if (direction.y > .1f) {
                    if (Mathf.Abs(direction.x) > .2f) {
                        move.x = direction.x * dashForce;
                        targetVelocity.x = move.x;
                    }

                    // While rising, the added lift shrinks as speed nears jumpForce. At velocity.y
                    // 10 and y = 1, (25 - 11) / 25 * 25 * 0.25 = 3.5, giving 13.5. While falling,
                    // it is set to y * 25 * (1 - 0.7y), which is 7.5 at y = 1.
                    if (velocity.y > 0) {
                        velocity.y += Mathf.Max(0, (jumpForce - velocity.y * 1.1f) / jumpForce) * direction.y * dashForce * (1 - direction.y * .75f);
                    } else {
                        velocity.y = direction.y * dashForce * (1 - direction.y * .7f);
                    }
                    StartDash(Mathf.Abs(direction.x) > .4 ? DashType.Horizontal : DashType.Up);
                } else if (direction.y < -.2f) {
                    if (Mathf.Abs(direction.x) > .2f) {
                        move.x = direction.x * dashForce;
                        targetVelocity.x = move.x;
                    } else {

                        // A nearly straight down dash starts a fast fall, which keeps maximum
                        // gravity until landing.
                        fastFalling = true;
                    }
                    // A down dash replaces upward speed with y * 25, but only adds half of that to
                    // a fall that is already happening.
                    if (velocity.y > 0) {
                        velocity.y = direction.y * dashForce;
                    } else {
                        velocity.y += direction.y * dashForce / 2;
                    }
                    StartDash(Mathf.Abs(direction.x) > .4f ? DashType.Horizontal : DashType.Down);
                } else {
                    computeHorizontalDashForce();
                    velocity.y = 1; // hack to make player get off wall without jumping
                    StartDash(DashType.Horizontal);
                }
                dashFrame = fixedFrames;
            }

            bufferedDashInput = -1;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts a shine from the current velocity when not already shining. A zero velocity
    /// normalizes to zero, so the shine keeps zero speed in that case.
    /// </summary>
    public void OnShine(InputValue value = null) {
        if(!physicsEnabled) {
            return;
        }

        // Starting a shine needs more meter than the initial cost shineInitialConsumption (0.17).
        // The starting velocity is raised to at least shineMinSpeed, keeping its direction.
        if (shineMeter > shineInitialConsumption) {
            if (!isAttacking() || canAttackCancel) {
                if((physicsState & States.Shining) == 0) {
                    
                    if(isAttacking()) {
                        cancelAttack();
                    }

                    physicsState |= States.Shining;
                    if (!Singleton<Globals>.Instance.isTraining || !Singleton<Globals>.Instance.infiniteMeter) {
                        shineMeter -= shineInitialConsumption;
                    }
                    

                    shineMove = velocity;
                    if (shineMove.magnitude < shineMinSpeed) {
                        shineMove = shineMove.normalized * shineMinSpeed;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Each step while attacking or shining, active hitboxes are checked. A new attack is chosen
    /// only on a real press.
    /// </summary>
    public void OnAttack(InputValue value = null) {
        if (!physicsEnabled) {
            return;
        }

        if (isAttacking() || (physicsState & States.Shining) == States.Shining) {
            UpdateAttack();
        }


        // check for new input
        if (value != null && canAttack) {
            SelectAttackBasedOnDirection(inputVector);
        }
    }

    /// <summary>
    /// During the squat, the attack is stored and becomes an aerial at liftoff. Since grounded is
    /// still true then, a down input stores SideAir. Outside the squat, up needs y of at least 0.5,
    /// and down needs y of at most -0.5 while airborne.
    /// </summary>
    void SelectAttackBasedOnDirection(Vector2 direction) {
        // prepare buffered attack
        if (isAttacking() && canAttackCancel) {
            cancelAttack();
        }
        if (isJumpSquatting()) {
            if (direction.y >= .5f) {
                bufferedAttack = PlayerAttacks.UpAir;
            } else if (direction.y <= -.5f && !grounded) {
                
                bufferedAttack = PlayerAttacks.DownAir;
            } else {
                
                bufferedAttack = PlayerAttacks.SideAir;
            }
        } else {
            if (direction.y >= .5f) {
                LaunchAttack(grounded ? PlayerAttacks.UpGround : PlayerAttacks.UpAir);
            } else if (direction.y <= -.5f && !grounded) {
                LaunchAttack(PlayerAttacks.DownAir);
            } else {
                LaunchAttack(grounded ? PlayerAttacks.SideGround : PlayerAttacks.SideAir);
            }

            // set direction
            float x = direction.x;
            if (x == 0) {
                
                x = _characterSprite.transform.rotation.eulerAngles.y == 0 ? 1 : -1;
            }
            attackDirection = new Vector2(x, direction.y);
        }
    }

    /// <summary>
    /// On first use the right stick action is saved as Attack. Each mode needs the stick past 0.3.
    /// A dash from this stick is never buffered.
    /// </summary>
    public void OnRightStickAction(InputValue value= null) {
        if (!physicsEnabled) {
            return;
        }

        if (dead) { return; }

        if(!PlayerPrefs.HasKey(RightStickActionHelper.PREF_NAME)) {
            PlayerPrefs.SetInt(RightStickActionHelper.PREF_NAME, (int) RightStickAction.Attack);
        }

        var rightStickActionType = (RightStickAction)PlayerPrefs.GetInt(RightStickActionHelper.PREF_NAME);

        var inputVector = value.Get<Vector2>();

        switch (rightStickActionType) {
            case RightStickAction.Attack:
                if (inputVector.magnitude > .3f && canAttack) {
                    SelectAttackBasedOnDirection(inputVector);
                }
                break;
            case RightStickAction.Shine:
                if (inputVector.magnitude > .3f) {
                    OnShine();
                }
                break;
            case RightStickAction.Dash:
                if (inputVector.magnitude > .3f) {
                    TryToDash(inputVector);
                }
                break;
            default: break;
        }
    }

    /// <summary>
    /// Casts up to 15 units down from the collider's bottom center. It moves the body down by the
    /// hit distance minus 6 shell radii, so a small gap remains.
    /// </summary>
    public void moveToGround() {
        Vector2 pos = groundCollider.transform.position;
        pos.x = groundCollider.bounds.center.x;
        pos.y = groundCollider.bounds.min.y;
        var raycast = Physics2D.Raycast(pos, new Vector2(0, -1), 15, Physics2D.GetLayerCollisionMask(LayerMask.NameToLayer("Character")));
        if (raycast.collider) {
            grounded = true;
            Vector2 pos2 = rb2d.position;
            pos2.y -= raycast.distance - shellRadius * 6;
            rb2d.position = pos2;
        }
    }

    /// <summary>
    /// Clears the cancel window, then checks hitboxes at once so an attack can hit on its first
    /// frame.
    /// </summary>
    private void LaunchAttack(PlayerAttacks attack) {
        characterAnimator.SetInteger("CurrentAttack", (int)attack);
        characterAnimator.SetTrigger("StartAttack");
        characterAnimator.SetBool("isAttacking", true);
        currentAttack = attack;
        currentAttackFrameStart = Time.frameCount;
        canAttackCancel = false;

        UpdateAttack();
    }

    /// <summary>
    /// Expects each active hitbox's collider to be a CircleCollider2D, because its radius is read
    /// for the overlap test.
    /// </summary>
    private void UpdateAttack() {
        foreach (var hitbox in hitboxes) {
            if (hitbox._active) {
                Collider2D col = hitbox.gameObject.GetComponent<Collider2D>();
                Bounds bounds = col.bounds;
                Collider2D[] targetHits = Physics2D.OverlapCircleAll(bounds.center, (col as CircleCollider2D).radius, LayerMask.GetMask("TargetHurtBoxes"));
                // Each target that is hit is destroyed, and the player gets dash, aerial dash,
                // double jump and the cancel window back.
                foreach (Collider2D hit in targetHits) {
                    hit.gameObject.GetComponent<Target>().DestroyTarget();
                    GameController.instance.audioSource.clip = targetDestroySound;
                    GameController.instance.audioSource.Play();
                    setDashState(true);
                    setAerialDashState(true);
                    canDoubleJump = true;
                    canAttackCancel = true;
                }

                bounds = col.bounds;
                Collider2D[] switchHits = Physics2D.OverlapCircleAll(bounds.center, (col as CircleCollider2D).radius, LayerMask.GetMask("FlowerSwitchHurtboxes"));
                foreach (Collider2D hit in switchHits) {
                    FlowerSwitch flowerSwitch = hit.gameObject.GetComponent<FlowerSwitch>();
                    // Only a switch that reports activation ends the shine and refreshes the
                    // player. Speed is cut to 60% before the explosion force is added.
                    if (flowerSwitch.ActivateSwitch()) {
                        physicsState &= ~States.Shining;
                        setDashState(true);
                        setAerialDashState(true);
                        canDoubleJump = true;
                        canAttackCancel = true;
                        multiplyVelocity(.6f);
                        addToVelocity(flowerSwitch.getExplosionForce(rb2d.position));
                    }
                }
            }
        }
    }

    /// <summary>
    /// move is replaced by vec. When this runs from the step's OnAttack, it replaces the move built
    /// this step, so ComputeVelocity copies vec into targetVelocity.
    /// </summary>
    public void addToVelocity(Vector2 vec) {
        velocity += vec;
        targetVelocity.x += vec.x;
        move = vec;
    }

    public void multiplyVelocity(float multiplier) {
        velocity *= multiplier;
        targetVelocity.x *= multiplier;
        move = velocity;
    }

    /// <summary>
    /// canAttackCancel is left unchanged here. LaunchAttack clears it when the next attack starts.
    /// </summary>
    private void cancelAttack() {
        currentAttack = null;
        characterAnimator.SetInteger("CurrentAttack", -1);
        characterAnimator.SetBool("isAttacking", false);
        touchedGroundDuringAttack = -1;

        foreach (var hitbox in hitboxes) {
            hitbox.cancelHitbox();
        }
    }

    bool isAttacking() {
        return currentAttack != null;
    }

    bool isJumpSquatting() {
        // squatFrame is stored in fixedFrames, so the squat is timed in fixed steps as in OnJump.
        return squatFrame != null && jumpSquatDuration > fixedFrames - squatFrame;
    }

    /// <summary>
    /// A shine is held through the Shine action (Started or Performed), or through the right stick
    /// when it is set to Shine and pushed past 0.3. The meter drains at 1 per second, so 0.7 minus
    /// the 0.17 start cost gives about 0.53 s.
    /// </summary>
    void updateStates() {
        if(dead || !physicsEnabled) {
            return;
        }
        bool isHoldingShineFromController = playerInput.actions["Shine"].phase == InputActionPhase.Started || playerInput.actions["Shine"].phase == InputActionPhase.Performed;
        var shineInputType = PlayerPrefs.GetInt(RightStickActionHelper.PREF_NAME);
        var shineInputVector = playerInput.actions[RightStickActionHelper.PREF_NAME].ReadValue<Vector2>();
        bool isHoldingShineFromJoystick = shineInputType == (int) RightStickAction.Shine && shineInputVector.magnitude > .3f;

        if (((physicsState & States.Shining) == States.Shining) && (isHoldingShineFromController || isHoldingShineFromJoystick)) {
            // if just activated
            if (shineTime == -1) {
                shineTime = Time.time;
            } else {

                if(!Singleton<Globals>.Instance.isTraining || !Singleton<Globals>.Instance.infiniteMeter) {
                    shineMeter -= shineDepletionRate * Time.deltaTime;
                }

                // When the meter is empty, the stored shine velocity is handed to movement, the
                // same as releasing the button.
                if (shineMeter <= 0) {
                    shineMeter = 0;
                    shineTime = -1;
                    move = shineMove;
                    targetVelocity = shineMove;
                    physicsState &= ~States.Shining;
                }
            }
        } else {
            if (shineTime != -1) {
                move = shineMove;
                targetVelocity = shineMove;
            }
            shineTime = -1;
            physicsState &= ~States.Shining;
            
            if (shineMeter < shineMaxMeter) {
                // The meter refills at shineReplenishRate per second, about 11.8 s from empty to
                // full. The check runs before the addition, so it can overshoot shineMaxMeter by
                // up to one step's worth.
                shineMeter += Mathf.Min(shineMaxMeter, shineReplenishRate * Time.deltaTime);
            }
        }
    
    
        // A dash lasts 16 steps from dashFrame and ends early on a wall hug.
        isDashing = fixedFrames - dashFrame < dashDuration && !wallHugging;

        if (!canDoubleJump && grounded) {
            canDoubleJump = true;
        }

        // Landing refreshes both dashes only after both have been used. A ground dash alone comes
        // back after dashDelay steps while the aerial dash is still available.
        if(!canDash && !canAerialDash && grounded) {
            setDashState(true);
            setAerialDashState(true);
        }

        if(!canDash && canAerialDash && fixedFrames - dashFrame > dashDelay) {
            canDash= true;
        }

        // Facing follows velocity when not attacking and keeps its yaw at zero speed. During an
        // attack it follows attackDirection, and a wall hug overrides both.
        Vector3 rotation = new Vector3(0, _characterSprite.transform.rotation.eulerAngles.y, 0);
        
        if (velocity.x != 0 && !isAttacking()) {
            rotation.y = velocity.x > 0 ? 0 : 180;
        } else if (isAttacking()) {
            rotation.y = attackDirection.x > 0 ? 0 : 180;
        }

        if (wallHugging) {
            rotation.y = wallNormal.x > 0 ? 0 : 180;
        }

        if (grounded) {

            if (isSliding) {
                // The sprite tilts by the full slope angle while sliding and by half of it
                // otherwise. The sign is flipped when facing left.
                rotation.z = (rotation.y == 180 ? -1 : 1) * Vector2.SignedAngle(new Vector2(0, 1), groundNormal);
            } else {
                rotation.z = (rotation.y == 180 ? -1 : 1) * Vector2.SignedAngle(new Vector2(0, 1), groundNormal) / 2;
            }
            fastFalling = false;
        }

        if(!highlighted) {
            // A gray tint shows that the aerial dash is spent, except while dashing, shining or
            // highlighted.
            if (!canAerialDash && !isDashing && (physicsState & States.Shining) == 0) {
                _characterSprite.GetComponent<SpriteRenderer>().color = new Color(.71f, .7f, .81f, .95f);
            } else {
                _characterSprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
            }
        }
       
        _characterSprite.transform.rotation = Quaternion.Euler(rotation.x, rotation.y, rotation.z);
    }

    void CreateDust() {
        // Runs from ComputeStates every physics step.
        dust.Play();
    }

    public float GetShineMeter() {
        return shineMeter;
    }
}
