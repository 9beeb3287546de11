using System.Collections;
using UnityEngine;

/// <summary>
/// Player Controller.
/// </summary>
public class TPSA_PlayerController : MonoBehaviour
{
    //Instances
    public CapsuleCollider PCollider;
    public TPSA_AimController AimController;
    public TPSA_IKArmSolver IKArmSolver;
    public TPSA_WeaponController PWController;
    public TPSA_PlayerCamera PCamera;
    public Animator PAnimator;
    public GameObject RagDoll;
    public LayerMask WalkableLayer;

    //General
    public float Health = 100;
    public float MaxHealth = 100;
    public int Bandages = 2;
    public int MaxBandages = 5;
    public float GravityForce = 70;
    public float CurrentSpeed;
    public float CurrentHorizontalSpeed;
    public float TurnRate;
    public int WeaponId;
    public bool IsDead;
    public bool IsAimed;
    public bool IsCrouched;
    public bool CanTurn;
    public bool CanPickup;
    public bool IsHoldingWeapon;
    public bool IsShooting;
    public bool IsReloading;
    public bool IsGrounded;
    public bool IsAttacking;
    public bool IsHealing;
    public bool UseMelee;
    public bool IsInCover;
    public bool IsHoldingGrenade;
    public bool ForceAimForTesting;
    public LineRenderer PredictionLine;

    //Hash Tags
    int NoWeaponHashTag = Animator.StringToHash("NoWeapon");
    int PickObjectHashTag = Animator.StringToHash("PickObject");
    int JumpHashTag = Animator.StringToHash("Jump");
    int FallHashTag = Animator.StringToHash("Fall");
    int LandHashTag = Animator.StringToHash("Land");
    int RollHashTag = Animator.StringToHash("Roll");
    int HealHashTag = Animator.StringToHash("Heal");
    int StartCoverHashTag = Animator.StringToHash("StartCover");
    int CoverHashTag = Animator.StringToHash("Cover");
    int HitHashTag = Animator.StringToHash("Hit");
    int GrenadeHashTag = Animator.StringToHash("Grenade");
    int AttackHashTag = Animator.StringToHash("Attack");

    //Private
    private Transform PTransform;
    private Rigidbody PRigidBody;
    private bool processCharRotation = true;
    private bool startedJump;
    private bool isPassingOver;
    private bool isRolling;
    private bool RollingStarted;
    private bool isPickingObject;
    private bool wasFalling;
    private bool wasHealing;
    private bool wasUncovering;
    private string jumpType = string.Empty;
    private TPSA_PickObject objectToPickup;
    private Vector3 pTop = Vector3.zero;
    private Vector3 pMiddle = Vector3.zero;
    private Vector3 pDown = Vector3.zero;
    private Vector3 startingVelocity = Vector3.zero;
    private float lastShootTime;
    private float oldColliderHeight;
    private float jumpHeight;
    private float lob = 0.75f;
    private bool landed;
    private float cameraX;
    private bool reachCoverLimit;
    private RaycastHit coverHit;
	public GameObject bikeObject;
	public GameObject healthDamageEffect;

    void Start()
    {
        //Save reference to CapsuleCollider Height;
        if (PCollider != null)
        {
            // Restored after each step-over shrinks the collider. If PCollider is unassigned it
            // stays 0.
            oldColliderHeight = PCollider.height;
        }
        //Save reference to Rigidbody
        if (PRigidBody == null)
        {
            PRigidBody = rigidbody;
        }
        //Save reference to this transform
        PTransform = transform;
		// Set the width of the prediction line
		PredictionLine.SetWidth(0.2f, 0.2f);

        // Overwritten every frame while a grenade is held.
        startingVelocity = PTransform.position;
    }

    void Awake()
    {
        //Find TPSA_AimController if none provided
        if (AimController == null)
        {
            AimController = gameObject.GetComponent<TPSA_AimController>();
        }
        //Find Animator for player if none provided
        if (PAnimator == null)
        {
            PAnimator = gameObject.GetComponent<Animator>();
        }
        //Save reference to this transform
        PTransform = transform;
        //Calculate points for raycasts
        float pScale = PTransform.lossyScale.y;
        float pHalf = pScale / 2;
        Vector3 topOffset = new Vector3(0, pScale + 1, 0);
        Vector3 downOffset = new Vector3(0, 0.5f, 0);
        Vector3 midOffset = new Vector3(0, pHalf + 0.5f, 0);
        // With a y scale of 1 these sit 3, 2 and 0.5 units above the transform position.
        pTop = PTransform.position + Vector3.up + topOffset;
        pMiddle = PTransform.position + Vector3.up + midOffset;
        pDown = PTransform.position + Vector3.up - downOffset;
    }

    void Update()
    {
        //If player is dead, disable camera controll
        if (Health <= 0) { IsDead = true; }
        // Once dead, every Update returns here with camera control off. IsDead is never cleared in
        // this class.
        if (IsDead)
        {
            PCamera.CanControll = false;
            return;
        }

        //General player actions
        ApplySpeed();
        //Check if player can holster or store weapon
        WeaponCheck();

        // Runs before the grounded check below, so input gating here reads IsGrounded from the
        // previous frame.
        HandleCFInput();

        //Wait for player action for cover animation
        WaitStartCover();
        //Wait Pick Object
        WaitPickObject();
        //Wait animation for StepOver
        WaitStepOver();
        //Wait for player cover action for uncover animation
        WaitUncover();
        //Wait animation for Roll
        WaitRoll();
        //Wait healing animation
        WaitHeal();
        //Wait for hit animation
        WaitHit();

        // Written after HandleCFInput so the animator sees this frame's aim and grenade state.
        if (PAnimator.GetBool("Aim") != IsAimed) PAnimator.SetBool("Aim", IsAimed);
        if (PAnimator.GetBool("Grenade") != IsHoldingGrenade) PAnimator.SetBool("Grenade", IsHoldingGrenade);
        //Handle Grenade throwing line aiming behaviour
        if (IsHoldingGrenade)
        {
			// Enable the prediction line
			if (!PredictionLine.enabled)PredictionLine.enabled = true;

			// Recomputed every frame from the camera look point, so the arc follows the camera.
			// GetStartingVelocity returns this value.
			startingVelocity = GetTrajectoryVelocity(
                PCamera.LookAt.position,
                GetTargetPosition(),
                lob,
			    new Vector3(0F, -9.8F, 0F)
			    );

            // Keeps lob between 0.1 and 1.5 for the next frame's velocity, away from the zero step
            // count that GetTrajectoryVelocity cannot handle.
            lob = Mathf.Clamp(lob, 0.1F, 1.5F);
			UpdatePredictionLine();
        }
        else if(PredictionLine.enabled)
        {
            PredictionLine.enabled = false;
        }


		// Overwrites the Turn value that ApplySpeed set from horizontal input earlier this frame,
		// so the animator ends the frame with CanTurn.
		if (PAnimator.GetBool("Turn") != CanTurn) PAnimator.SetBool("Turn", CanTurn);

        //Check if Player is Grounded
        IsGrounded = checkIsGrounded();

        AimController.Active = IsAimed;

        if (IKArmSolver != null)
        {
            //set IK solver active
            IKArmSolver.IsActive = IsHoldingWeapon;
        }

        if (PCamera != null)
        {
            PCamera.IsAimed = IsAimed;
            PCamera.IsCrouched = IsCrouched;
        }

        //Limit the player movement to the wall surface limits
        LimitCoverMovement();
    }

    /// <summary>
    /// Runs after every Update and after the Animator has evaluated, so the rotation set here is
    /// the final one for the frame.
    /// </summary>
    void LateUpdate()
    {
        //Only if camera has been assigned
        if (!IsDead)
        {
            if (PCamera != null)
            {
                cameraX = PCamera.AimX;
                //Process the player rotation
                //needs to be handled on LateUpdate method
                if (processCharRotation) ProcessCharacterRotation();
            }
        }
    }

    private bool checkIsGrounded()
    {
        // The capsule runs from the collider centre to 0.98 below its bottom, with radius 0.22.
        // Walkable geometry anywhere from body height down to about 1.2 below the feet counts as
        // ground.
        return Physics.CheckCapsule(PCollider.bounds.center, new Vector3(PCollider.bounds.center.x, PCollider.bounds.min.y - 0.98f, PCollider.bounds.center.z), 0.22f, WalkableLayer);
    }

    private void setPlayerPoints()
    {
        //Calculate global player scale
        //based on y scale value
        float pScale = PTransform.lossyScale.y;
        float pHalf = pScale / 2;
        //Calculate points for raycasts
        Vector3 topOffset = new Vector3(0, pScale + 1, 0);
        Vector3 downOffset = new Vector3(0, 0.5f, 0);
        Vector3 midOffset = new Vector3(0, pHalf + 0.5f, 0);
        pTop = PTransform.position + Vector3.up + topOffset;
        pMiddle = PTransform.position + Vector3.up + midOffset;
        pDown = PTransform.position + Vector3.up - downOffset;
    }

    void FixedUpdate()
    {
        if (IsDead) { return; }

        //Handle player Y position movement
        if (startedJump)
        {
            if (currentStateInfoTag(0) == JumpHashTag)
            {
                float playerTime = currentAnimationTime(0);

                // The character gets no gravity during the first 65% of the Jump-tagged state.
                if (playerTime > 0.65f)
                {
                    ApplyGravity();
                }
            }
            else
            {
                // Leaving the Jump-tagged state ends the jump, and the grounded rules below apply
                // from the next step.
                startedJump = false;
            }
        }
        else if (!IsGrounded)
        {
            ApplyGravity();
            FallLand();
        }
        else
        {
            FallLand();
        }

        // This adds to any call above. A character moving forward while airborne gets gravity
        // twice per physics step, and on the ground it is still pushed down.
        if (!startedJump && CurrentSpeed > 0) { ApplyGravity(); }
    }

    void ProcessCharacterRotation()
    {
        //If not transform has been set return
        if (PTransform == null) { return; }

        //Rotate player
        if (processCharRotation)
        {
            // Yaw follows the camera's AimX scaled by -0.8. An AimX of 100 gives a yaw of -80
            // degrees.
            Vector3 targetRot = new Vector3(0, cameraX * -0.8f, 0);
            PTransform.localEulerAngles = targetRot;
        }
    }

    void ApplySpeed()
    {
        float vertical = CFInput.GetAxis("Vertical");
        float horizontal = CFInput.GetAxis("Horizontal");

        //Handle move turn
        if (horizontal > 0.1f || horizontal < -0.1f)
        {
            PAnimator.SetBool("Turn", true);
        }
        else
        {
            PAnimator.SetBool("Turn", false);
        }

        //If turn lock activated
        if (!CanTurn)
        {
            if (vertical != 0)
            {
                // Closes 9% of the remaining gap per frame, not per second, so the ramp depends on
                // frame rate. From 0 toward 1 it reaches about 0.61 after 10 frames.
                CurrentSpeed = Mathf.Lerp(CurrentSpeed, vertical, 0.09f);
            }
            else
            {
                if (CurrentSpeed < -0.01f || CurrentSpeed > 0.01f)
                {
                    CurrentSpeed = Mathf.Lerp(CurrentSpeed, 0, 0.09f);
                }
                else
                {
                    // Snaps to zero inside ±0.01 so the easing does not leave a tiny leftover
                    // speed.
                    CurrentSpeed = 0;
                }
            }
        }
        else
        {
            // While CanTurn is set the raw input is used without smoothing.
            CurrentSpeed = vertical;
        }

        //Using current horizontal speed instead of CFInput.GetAxis
        //to smooth anim transition
        CurrentHorizontalSpeed = Mathf.Lerp(CurrentHorizontalSpeed, CFInput.GetAxis("Horizontal"), 0.2f);

        PAnimator.SetFloat("VerticalSpeed", CurrentSpeed);
        PAnimator.SetFloat("HorizontalSpeed", CurrentHorizontalSpeed);

        // Smoothed a second time from the already smoothed horizontal speed.
        TurnRate = Mathf.Lerp(TurnRate, CurrentHorizontalSpeed, 0.1f);
        PAnimator.SetFloat("TurnRate", TurnRate);

        if (PAnimator.GetBool("Crouch") != IsCrouched) { PAnimator.SetBool("Crouch", IsCrouched); }
    }

    void ApplyGravity()
    {
        if (currentStateInfoTag(0) == FallHashTag)
        {
            //Add progressive movement when falling
            Vector3 grav = new Vector3(PRigidBody.velocity.x, -1, CurrentSpeed * 3);
            PRigidBody.AddForce(grav * GravityForce);
            PRigidBody.AddRelativeForce(grav * GravityForce);
        }
        else
        {
            //Fall vertically
            Vector3 grav = new Vector3(0, -1, 0);
            PRigidBody.AddForce(grav * GravityForce);

            if (CurrentSpeed > 0)
            {
                // Extra downward push in local space, only while moving forward.
                PRigidBody.AddRelativeForce(grav * GravityForce);
            }
        }
    }

    void FallLand()
    {
        bool isFalling = false;
        // The Roll-tagged state never counts as falling, so leaving the ground during a roll does
        // not start the fall animation.
        if (!IsGrounded &&
            currentStateInfoTag(0) != RollHashTag)
        {
            //not grounded so we are in the air
            landed = false;
            isFalling = true;
        }

        if (isFalling && !wasFalling)
        {
            wasFalling = true;
        }

        if (PAnimator.GetBool("Fall") != isFalling)
        {
            PAnimator.SetBool("Fall", isFalling);
        }

        // wasFalling stays latched until the animator reaches the Land-tagged state. Until then
        // canInteract is false and aiming is blocked.
        if (wasFalling && IsGrounded)
        {
            // landed lets Land be set once per fall. It is reset on every airborne step.
            if (!landed && !PAnimator.GetBool("Land"))
            {
                landed = true;
                PAnimator.SetBool("Land", true);
            }

            if (currentStateInfoTag(0) == LandHashTag)
            {
                PAnimator.SetBool("Land", false);
                wasFalling = false;
            }
        }
    }

    void HandleCFInput()
    {
        if (IsDead) { return; }

        //Handle aim mode
        if (CFInput.GetButton("Fire2") &&
            WeaponId > 0 &&
            !wasFalling &&
            IsGrounded &&
            !isPassingOver &&
            !IsInCover &&
            currentStateInfoTag(0) != RollHashTag &&
            !isRolling &&
            currentStateInfoTag(2) != HealHashTag &&
            currentStateInfoTag(0) != CoverHashTag)
        {
            //Activate crouch
            if (CFInput.GetKeyDown(KeyCode.C))
            {
                // Crouch toggles only while Fire2 is held and every aim condition is met. Every
                // other branch, and the check below, clear it.
                IsCrouched = !IsCrouched;
            }

            //Only if it uses bullets
            if (PWController.CurrentSelectedWeapon != null &&
                PWController.CurrentSelectedWeapon.BulletType != TPSA_BulletType.Type.NA)
            {
                //Enable / Disable scope
                if (CFInput.GetMouseButtonDown(2))
                {
                    if (PWController.CurrentSelectedWeapon.UseScope)
                    {
                        PWController.ActivateScope = !PWController.ActivateScope;
                    }
                }

                // Grenades never set IsAimed, so the shooting branch below never throws them. They
                // go through the melee-style branch instead, because UseMelee is true for them.
                if (PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade)
                {
                    IsAimed = false;
                    IsHoldingGrenade = true;
                }
                else
                {
                    IsHoldingGrenade = false;
                    IsAimed = true;
                }
            }
            else
            {
                IsHoldingGrenade = false;
                IsAimed = false;
            }
        }
        else
        {
            IsCrouched = false;
            IsAimed = false;
            IsHoldingGrenade = false;
        }

        //When character is aiming check if we are shooting or hitting melee style
        //depending on the weapon bullet type
        if (PWController.CurrentSelectedWeapon != null)
        {
            if (PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.NA ||
                PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade)
            {
                UseMelee = true;
            }
            else
            {
                UseMelee = false;
            }
        }
        else
        {
            UseMelee = false;
        }

        //Only be crouched if aiming
        if (!IsAimed)
        {
            IsCrouched = false;
        }

        //Players controlls for shooting / attacking
        if (IsAimed &&
            !IsInCover &&
            !PWController.ReachMinimumDistance &&
            CFInput.GetButton("Fire1") &&
            currentStateInfoTag(0) != RollHashTag &&
            currentStateInfoTag(0) != CoverHashTag &&
            currentStateInfoTag(2) != HealHashTag)
        {
            // Reached only with IsAimed true, which this method sets only after checking that
            // CurrentSelectedWeapon is not null.
            if (PWController.CurrentSelectedWeapon.BulletsLeft > 0)
            {
                //check if we can shoot again
                if (lastShootTime < Time.time)
                {
                    // lastShootTime holds the earliest time of the next shot. At time 5.0 with
                    // ShootTimeout 0.1, the next shot is allowed after 5.1.
                    lastShootTime = Time.time + PWController.CurrentSelectedWeapon.ShootTimeout;

                    //Call the shooting process on PWController
                    PWController.WhileShooting();
                    IsShooting = true;
                }
            }
            else
            {
                IsShooting = false;

                //want player to reload as soon as possible rather than
                //wait until the mouse button is released (manual or automatic reload)
                if (PWController.CurrentSelectedWeapon.BulletBoxCount > 0)
                {
					Debug.Log("Reload");
                    PWController.WhileReloading();
                }
                else
                {
                    PWController.WhileShooting();
                }
            }

        }
        else
        {
            IsShooting = false;

            if (!IsAimed &&
                PWController.CurrentSelectedWeapon != null &&
                UseMelee &&
                CFInput.GetButton("Fire1"))
            {
                if (PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade)
                {
                    //check if we can shoot again
                    if (lastShootTime < Time.time &&
                        IsHoldingGrenade)
                    {
                        // Not started again while the Grenade-tagged state is already playing.
                        if (currentStateInfoTag(0) != GrenadeHashTag)
                        {
                            // The throw runs 0.09 seconds later in waitThrowGrenade. The timeout
                            // is set first so that holding Fire1 does not start more coroutines
                            // meanwhile.
                            lastShootTime = Time.time + PWController.CurrentSelectedWeapon.ShootTimeout;
                            IsAttacking = true;

                            //delay the grenade executing behavior a bit
                            StartCoroutine(waitThrowGrenade());
                        }
                    }
                    else
                    {
                        IsAttacking = false;
                    }
                }
                else
                {
                    IsAttacking = true;
                }
            }
            else
            {
                IsAttacking = false;
            }
        }

        if (PAnimator.GetBool("UseMelee") != UseMelee)
        {
            PAnimator.SetBool("UseMelee", UseMelee);
        }

        // While a grenade is held, the Shoot parameter follows IsAttacking instead of IsShooting.
        if (IsHoldingGrenade)
        {
            if (PAnimator.GetBool("Shoot") != IsAttacking)
            {
                PAnimator.SetBool("Shoot", IsAttacking);
            }
        }
        else
        {
            if (PAnimator.GetBool("Shoot") != IsShooting)
            {
                PAnimator.SetBool("Shoot", IsShooting);
            }
        }

        if (PAnimator.GetBool("Attack") != IsAttacking)
        {
            PAnimator.SetBool("Attack", IsAttacking);
        }

        if (PAnimator.GetBool("Heal") != IsHealing)
        {
            PAnimator.SetBool("Heal", IsHealing);
        }


        //Handle prev weapon and next weapon
        if (CFInput.GetKeyDown(KeyCode.Alpha1))
        {
            PWController.SelectPrevWeapon();
        }
        if (CFInput.GetKeyDown(KeyCode.Alpha2))
        {
            PWController.SelectNextWeapon();
        }

        //Handle Object pick up
        if (CanPickup && CFInput.GetKeyDown(KeyCode.E) && canInteract())
        {
            PickObject();
        }

        //Handle Step over start
        if (CFInput.GetKeyDown(KeyCode.E) && canInteract())
        {
            // Uses the same E press as the pickup above. canInteract only turns false once the
            // animator enters the PickObject state, so one press can start both.
            StepOver();
        }

        //Handle Cover start
        if (CFInput.GetKeyDown(KeyCode.X) && canInteract())
        {
            Cover();
        }

        //Handle Uncover actions ...
        if (IsInCover)
        {
            if (reachCoverLimit)
            {

                //Player move away from cover and change 
                //position to the right or to the left side
                if (CurrentHorizontalSpeed != 0)
                {
                    // With horizontal input, W wins over Space in the same frame. Without it both
                    // can run, and the second Uncover returns early.
                    if (CFInput.GetKeyDown(KeyCode.W)) { Uncover(false); }

                    //and evade the cover positon instantly
                    else if (CFInput.GetKeyDown(KeyCode.Space)) { Uncover(true); }
                }
                else
                {
                    if (CFInput.GetKeyDown(KeyCode.W)) { Uncover(false); }
                    if (CFInput.GetKeyDown(KeyCode.Space)) { Uncover(true); }
                }
            }
            else
            {
                // Away from a cover edge, only S leaves cover.
                if (CFInput.GetKeyDown(KeyCode.S)) { Uncover(false); }
            }
        }

        //Handle Heal start
        if (CFInput.GetKeyDown(KeyCode.G) && canInteract())
        {
            Heal();
        }

        //Handle Roll start
        if (CFInput.GetKeyDown(KeyCode.Space) && canInteract())
        {
            // Uncover above has already cleared IsInCover, so the Space press that evades from
            // cover also passes Roll's cover check in the same frame.
            Roll();
        }

        
        if (!IsAimed)
        {
            // Turning in place happens only while standing still with some TurnRate left, or while
            // walking backward with LeftShift held.
            if (TurnRate != 0 &&
                !IsAttacking &&
                CurrentSpeed < 0.1f && CurrentSpeed > -0.1f &&
                CurrentHorizontalSpeed < 0.1f && CurrentHorizontalSpeed > -0.1f)
            {
                CanTurn = true;
            }
            else if (CurrentSpeed < 0 && CFInput.GetKey(KeyCode.LeftShift))
            {
                CanTurn = true;
            }
            else
            {
                CanTurn = false;
            }
        }
        else
        {
            CanTurn = false;
        }        
    }

    /// <summary>
    /// Enters cover only if something lies within 0.5 in front of pMiddle. The character is turned
    /// to face the hit surface, and the camera is freed from body rotation.
    /// </summary>
    void Cover()
    {
        if(IsInCover) {
            return;
        }

        //Update the top, middle and bottom player's points
        //so raycasting gets player orientation values
        setPlayerPoints();

        //Raycast in the player forward direction to found the collision object
        if (Physics.Raycast(pMiddle, PTransform.forward, out coverHit, 0.5f))
        {
            //Set player orientation towards the raycast hit normal
            PTransform.forward = -coverHit.normal;
            //disable player body orientation control by camera
            processCharRotation = false;
            //set free rotation for camera
            PCamera.SetFreeRotation(true);
            //Set player IsInCover to true
            IsInCover = true;
            //Set Animator flags
            PAnimator.SetBool("StartCover", true);
            // StartCover is cleared by WaitStartCover once the animator enters the
            // StartCover-tagged state. InCover stays set until Uncover or a hit.
            PAnimator.SetBool("InCover", true);
            PAnimator.SetInteger("EvadeSide", 0);
        }
    }

    void Uncover(bool Evade)
    {
        if (!IsInCover)
        {
            return;
        }

        // Keeps LimitCoverMovement idle. It also lets WaitUncover restore rotation once the
        // Cover-tagged state passes 15%.
        wasUncovering = true;

        IsInCover = false;

        int evadeSide = 0;

        if (Evade)
        {
            // EvadeSide stays 0 when horizontal speed is within ±0.1, even with Evade set.
            if (CurrentHorizontalSpeed > 0.1f)
            {
                evadeSide = 1;
            }
            else if (CurrentHorizontalSpeed < -0.1f)
            {
                evadeSide = -1;
            }
        }

        //Change cover animation
        PAnimator.SetInteger("EvadeSide", evadeSide);
        PAnimator.SetBool("InCover", false);
    }

    void WaitStartCover()
    {
        //Only if player is in cover state
        if (!IsInCover || IsDead)
        {
            return;
        }

        //Code to wait for start cover to actually start
        if (StartCoverHashTag == currentStateInfoTag(0))
        {
            // Damps VerticalSpeed toward zero with a damp time of 5, overriding the value
            // ApplySpeed wrote this frame.
            PAnimator.SetFloat("VerticalSpeed", 0, 5, Time.deltaTime);
            if (PAnimator.GetBool("StartCover"))
            {
                PAnimator.SetBool("StartCover", false);
            }
        }
    }

    void WaitUncover()
    {
        //Only if player is leaving the cover state
        if (IsInCover || !wasUncovering || IsDead)
        {
            return;
        }

        //Code to wait for the uncover animation to progress
        if (CoverHashTag == currentStateInfoTag(0))
        {
            float playerTime = currentAnimationTime(0);

            if (playerTime > 0.15f)
            {
                wasUncovering = false;
                processCharRotation = true;
                PCamera.SetFreeRotation(false);
            }
        }
    }

    void LimitCoverMovement()
    {
        if (!IsInCover || wasUncovering)
        {
            return;
        }

        //Calculate points for raycasts
        //Left hand side is positive while Right hand side is negative
        Vector3 lhs = PTransform.position + PTransform.right * 0.9f;
        lhs.y += 0.8f;
        Vector3 rhs = PTransform.position + -PTransform.right * 0.9f;
        rhs.y += 0.8f;

        bool reachLimit = false;

        //Raycast in the forward direction Left Hand Side
        RaycastHit hit;
        if (!Physics.Raycast(lhs, PTransform.forward, out hit, 1f))
        {
            reachLimit = true;

            //Set idle cover standing flag
            PAnimator.SetFloat("HorizontalSpeed", 0, 0.9f, Time.deltaTime);
            //Set animator cover side flag
            PAnimator.SetInteger("CoverSide", 1);

            //If player pull to right side then allow movement
            if (CurrentHorizontalSpeed < -0.05f)
            {
                // Pushing away from the open edge lifts the limit so the character can slide back.
                reachLimit = false;
            }
        }

        //Raycast in the forward direction Right Hand Side
        if (!Physics.Raycast(rhs, PTransform.forward, out hit, 1f))
        {
            // Checked after the left probe, so when both edges are open CoverSide ends as -1.
            reachLimit = true;

            //Set idle cover standing flag
            PAnimator.SetFloat("HorizontalSpeed", 0, 0.9f, Time.deltaTime);
            //Set animator cover side flag
            PAnimator.SetInteger("CoverSide", -1);

            //If player pull to left side then allow movement
            if (CurrentHorizontalSpeed > 0.05f)
            {
                reachLimit = false;
            }
        }

        //Calculate points for raycasts
        setPlayerPoints();

        //Raycast in the player forward direction to found the collision object
        if (Physics.Raycast(pMiddle, PTransform.forward, out coverHit, 1.5f))
        {
            // Measured from the transform position, so it includes pMiddle's height. With a y
            // scale of 1, pMiddle is 2 up, and a hit 1 unit ahead gives about 2.24.
            float dist = Vector3.Distance(PTransform.position, coverHit.point);
            if (dist > 2.778f)
            {
                // Moves the character along its local forward at 1.2 units per second.
                PTransform.Translate(new Vector3(0, 0, 1.2f)*Time.deltaTime);
            }
        }

        //Just in case player is moving backwards
        if (!reachLimit)
        {
            PAnimator.SetInteger("CoverSide", 0);
        }

        // HandleCFInput reads this on the next frame.
        reachCoverLimit = reachLimit;
    }

	IEnumerator waitThrowGrenade()
	{
		yield return new WaitForSeconds(.09f);
		ThrowGrenade();
	}

    void ThrowGrenade()
    {
        PWController.WhileShooting();
    }
    public Vector3 GetStartingVelocity()
    {
        return startingVelocity;
    }

	void UpdatePredictionLine ()
	{
		// This is reset to the full 180 every frame because a hit in the previous frame may have
		// shortened the count.
		PredictionLine.SetVertexCount(180);

        // set the starting position of the prediction to where the camera is pointed
        Vector3 prevPos = PCamera.LookAt.position;
		
		// The 180 points are physics steps. With dt 0.02 the line covers 3.6 seconds of flight,
		// unless a raycast between two consecutive points hits something. On a hit, the vertex
		// count is cut to i+1 so the hit point becomes the last vertex.
		for(int i = 0; i < 180; i++)
		{
			// get the trajectory point
			// starting at PCamera.LookAt.position or the current predictions position
			Vector3 pos = GetTrajectoryPoint(
				PCamera.LookAt.position,
				startingVelocity,
				i,
                1f,
			    new Vector3(0F, -9.8F, 0F)
			    );
			
			// get the normalized direction
			Vector3 diff = pos - prevPos; // direction
			diff.Normalize(); // normalize
			
			// cache the distance to the next predicted point to check
			// if the path will hit anything
			float dist = Vector3.Distance(pos, prevPos);
			
			// create a new RaycastHit to store the info sent back from
			// the raycast along the prediction.
			RaycastHit hit = new RaycastHit();

			// Raycast to check if the prediction line will hit anything
			if (Physics.Raycast(prevPos, diff, out hit, dist))
			{
				// The prediction will hit something so
				// 1 : add the point of collision to the predictions end vertex
				PredictionLine.SetPosition(i, hit.point);
				
				// 2 : update the count to end the prediction at the point
				// of where the prediction hit something
				PredictionLine.SetVertexCount(i + 1);
				
				// 3 : break out of the loop as there is no need to find
				// more prediction points
				break;
			}
			
			// Update the prevPos to pos to find the next position on the
			// prediction for the next iteration
			prevPos = pos;
			
			// Update the prediction line
			PredictionLine.SetPosition(i, pos);
		}
	}

    Vector3 GetTargetPosition()
    {
        // Adds 1.8 to each world axis whatever the camera's facing, so the target always shifts up
        // and toward +x and +z.
        return new Vector3(PCamera.AimTarget.position.x + 1.8f,
                           PCamera.AimTarget.position.y + 1.8f,
                           PCamera.AimTarget.position.z + 1.8f);
    }

	Vector3 GetTrajectoryPoint(Vector3 startingPosition, Vector3 initialVelocity, float timestep, float lob, Vector3 gravity)
    {
        // Uses fixedDeltaTime so the predicted arc is built from the same step the physics engine
        // uses in FixedUpdate.
        float physicsTimeStep = Time.fixedDeltaTime;

		Vector3 stepVelocity = initialVelocity * physicsTimeStep;
		Vector3 stepDrop = gravity * physicsTimeStep * physicsTimeStep;
		
		// Closed form of stepping position and velocity once per physics step, with gravity added
		// to the velocity before each move: after n steps the drop is g·dt²·(n²+n)/2. Here
		// timestep is that step count n, not seconds.
		return startingPosition + timestep * stepVelocity + (timestep*timestep + timestep) * stepDrop / 2f;        
	}

    public static Vector3 GetTrajectoryVelocity(Vector3 startingPosition, Vector3 targetPosition, float lob, Vector3 gravity)
    {
		// @lob is a multipler of the ceiling
		// of 1/physicsTimeStep
		float physicsTimeStep = Time.fixedDeltaTime;
		
		// This is the number of physics steps in one second. With dt 0.02 it is 50, so lob is
		// roughly the flight time in seconds.
		float steps = Mathf.Ceil(1 / physicsTimeStep);
		
		// lob must stay above zero. At 0 this step count is 0 and the divisions below produce
		// infinities.
		float timestep = lob * steps;
		
		Vector3 stepDrop = physicsTimeStep * physicsTimeStep * gravity;
		
		// Solves the point formula for the velocity that reaches targetPosition after
		// lob·ceil(1/dt) steps. With dt 0.02 and lob 0.75 that is 37.5 steps and a drop in y of
		// -9.8·0.0004·(1406.25+37.5)/2 ≈ -2.83. The velocity is then (target - start + (0, 2.83,
		// 0)) / 37.5 / 0.02.
		Vector3 result = (startingPosition + (timestep * timestep + timestep) * stepDrop / 2f - targetPosition) * -1f / timestep; 
		result /= physicsTimeStep;
		
		return result;

    } 

    void Roll()
    {
        //Dont allow duplicated roll
        if (isRolling || IsInCover)
        {
            return;
        }

        //Roll Direction, 0 = forward, 1 = right, -1 = left
        int side = 0;
        isRolling = true;
        RollingStarted = isRolling;

        //Check Rolling direction
        if (CurrentHorizontalSpeed != 0)
        {
            IsAimed = false;
            IsHoldingWeapon = false;

            //Rolling side
            if (CurrentHorizontalSpeed < -0.1f)
            {
                side = -1;
            }
            else if (CurrentHorizontalSpeed > 0.1f)
            {
                side = 1;
            }
        }

        IsInCover = false;

        //Set roll side animation parameter
        PAnimator.SetInteger("RollSide", side);
        //Set bool animation parameter
        PAnimator.SetBool("Roll", isRolling);
    }

    void WaitRoll()
    {
        //Wait the Roll animation to finish
        if (isRolling && currentStateInfoTag(0) == RollHashTag)
        {
            isRolling = false;
            PAnimator.SetBool("Roll", isRolling);
            RollingStarted = false;
        }
        else if (isRolling)
        {
            RollingStarted = true;
        }
    }

    void StepOver()
    {
        if (isPassingOver) { return; }

        bool startJump = CheckOrPassOverObstacle();

        if (!startJump) { return; }

        processCharRotation = false;
        PCamera.SetFreeRotation(true);
        isPassingOver = startJump;
        // jumpType is an enum name used directly as an animator bool, so the TPSA_Jump.Type names
        // must match animator parameters.
        PAnimator.SetBool(jumpType, startJump);
    }

    bool CheckOrPassOverObstacle()
    {
        if (isPassingOver) { return false; }

        RaycastHit hit;
        RaycastHit checkHit;
        float distanceToRayCast = 1;

        //Calculate global player scale
        //based on y scale value
        float pScale = PTransform.lossyScale.y;
        float pHalf = pScale / 2;

        //Update the top, middle and bottom player's points
        setPlayerPoints();

        //Raycast in the player forward direction to found the collision object
        if (Physics.Raycast(pDown, PTransform.forward, out hit, distanceToRayCast))
        {
            //Check for null object
            if (hit.collider == null)
            {
                return false;
            }

            //Only if raycast collides wit TPSA_JumpObject component
            TPSA_JumpObject jumper = hit.transform.GetComponent<TPSA_JumpObject>();
            //Check for null object
            if (jumper == null)
            {
                return false;
            }

            //Object has TPSA_JumpObject component so, get it's jump type
            string objectJumpType = System.Enum.GetName(typeof(TPSA_Jump.Type), jumper.JumpType);
            
            if (objectJumpType.Length > 1)
            {
                Transform hitTransform = hit.transform;
                float tScale = hitTransform.lossyScale.y / 2;
                jumpHeight = pHalf - tScale;
                // Target height is the current height plus half the player's y scale minus half
                // the obstacle's. A player and obstacle both of y scale 1 give the current height,
                // then plus 0.8 for JumpOver or 0.2 for StepUp.
                jumpHeight = PTransform.position.y + jumpHeight;
                jumpType = objectJumpType;

                //Second raycast to check if player is right 
                //next to the steping object
                bool hitMiddle = Physics.Raycast(pMiddle, PTransform.forward, out checkHit, distanceToRayCast);

                // JumpOver and StepUp need the low ray to hit and the middle ray to miss.
                if (!hitMiddle && jumpType == "JumpOver")
                {
                    //Only if player hits the object from the correct position
                    jumpHeight += 0.8f;

                    //Set player orientation towards the object's normal
                    PTransform.forward = -hit.normal;

                    return true;
                }
                else if (!hitMiddle && jumpType == "StepUp")
                {
                    //Only if player hits the object from the correct position
                    jumpHeight += 0.2f;

                    //Set player orientation towards the object's normal
                    PTransform.forward = -hit.normal;

                    return true;
                }
                else
                {
                    //Second raycast to check if player is right 
                    //just on top of the climbing object
                    bool hitUpper = Physics.Raycast(pTop, PTransform.forward, out checkHit, distanceToRayCast);

                    // JumpWall needs the middle ray to hit and the top ray to miss.
                    if (!hitUpper && hitMiddle && jumpType == "JumpWall")
                    {
                        //Only if player hits the object from the correct position

                        //Set player orientation towards the object's normal
                        PTransform.forward = -hit.normal;

                        return true;
                    }
                }
            }
        }
        return false;
    }

    void WaitStepOver()
    {
        //Check for current jump type already executed
        if (currentStateInfoTag(0) == JumpHashTag)
        {
            ApplyJumpHeight();

            if (!startedJump)
            {
                //only for step up jumps
                if (jumpType == "StepUp")
                {
                    //wait for animation to progress a little
                    float playerTime = currentAnimationTime(0);
                    if (playerTime > 0)
                    {
                        startedJump = true;
                    }
                }
                else
                {
                    startedJump = true;
                }
            }

            // Set again every frame in the Jump-tagged state. StepOverEnd clears it past 60%, so
            // it ends false only if a frame past 0.6 is seen before the state ends.
            isPassingOver = true;
            PAnimator.SetBool(jumpType, false);

            StepOverEnd();
        }
    }

    void ApplyJumpHeight()
    {
        float playerTime = currentAnimationTime(0);

        // Lifts toward jumpHeight by 9% of the gap per frame, only during the first 10% of the
        // animation.
        if (playerTime > 0 && playerTime < 0.1f)
        {
            Vector3 targetPos = new Vector3(PTransform.position.x, jumpHeight, PTransform.position.z);
            PTransform.position = Vector3.Lerp(PTransform.position, targetPos, 0.09f);
        }
    }

    void StepOverEnd()
    {
        if (currentStateInfoTag(0) == JumpHashTag)
        {
            float playerTime = currentAnimationTime(0);

            if (playerTime > 0 && playerTime < 0.3f)
            {
                // The collider stays at 0.15 from here until the jump passes 60%.
                PCollider.height = 0.15f;
            }

            if (playerTime > 0.6f)
            {
                if (isPassingOver)
                {
                    isPassingOver = false;
                }
                PCollider.height = oldColliderHeight;
                processCharRotation = true;
                PCamera.SetFreeRotation(false);
            }
        }
    }

    public void SetPickObject(TPSA_PickObject obj)
    {
        // Ignored while a pickup plays. A null object leaves the previous one in place.
        if (isPickingObject) { return; }

        if (obj != null)
        {
            objectToPickup = obj;
        }
    }

    void PickObject()
    {
        if (!CanPickup) { return; }

        string pickPosition = "Down";

        if (objectToPickup != null)
        {
            pickPosition = System.Enum.GetName(typeof(TPSA_PickPosition.Position), objectToPickup.PickPosition);
            if (!PAnimator.GetBool("Pick" + pickPosition))
            {
                // The parameter is "Pick" plus the enum name. WaitPickObject only clears PickDown,
                // PickMiddle and PickUp, so any other position name would stay set.
                PAnimator.SetBool("Pick" + pickPosition, true);
            }
        }
    }

    void WaitPickObject()
    {
        if (currentStateInfoTag(0) == PickObjectHashTag)
        {
            isPickingObject = true;

            PAnimator.SetBool("PickDown", false);
            PAnimator.SetBool("PickMiddle", false);
            PAnimator.SetBool("PickUp", false);

            PickUpEnd();
        }
        else if (isPickingObject)
        {
            isPickingObject = false;
        }
    }

    void PickUpEnd()
    {

        // Acts once the PickObject-tagged state passes 42%. objectToPickup is nulled afterwards,
        // so later frames only reset CanPickup.
        if (currentStateInfoTag(0) == PickObjectHashTag && currentAnimationTime(0) > 0.42f)
        {
			if (objectToPickup != null &&
                objectToPickup.type == TPSA_Object.Type.Weapon)
            {
                //Pick Weapon
                //first deactivate current active weapon
                PWController.DeactivateAllWeapons();
                //then pick the new weapon
                PWController.PickUpWeapon(objectToPickup.WeaponId);
                Destroy(objectToPickup.gameObject);

            }
            else if (objectToPickup != null)
            {
                //Pick Object
                if (objectToPickup.type == TPSA_Object.Type.BulletBox)
                {
                    PWController.PickBulletBox(objectToPickup.Quantity, objectToPickup.BulletType);
                }
                //Remove from scene
                Destroy(objectToPickup.gameObject);
            }

            CanPickup = false;
            objectToPickup = null;
        }
    }

    void Heal()
    {
        //First check if player has bandages,
        //and health state is not full
        if (Bandages <= 0 || Health == MaxHealth)
        {
            return;
        }

        //Second check wether player had been healing in the last frame
        if (wasHealing)
        {
            // wasHealing blocks a second bandage until WaitHeal sees the heal animation pass 53%.
            return;
        }

        wasHealing = true;
        IsHealing = true;
    }

    void WaitHeal()
    {
        if (currentStateInfoTag(2) == HealHashTag)
        {
            // The animator has taken the heal request, so the bool is released.
            IsHealing = false;

            float playerTime = currentAnimationTime(2);

            if (playerTime > 0.53f)
            {
                if (wasHealing)
                {
                    // wasHealing is cleared right after, so crossing 53% uses one bandage.
                    UseBandage();
                }
                wasHealing = false;
            }
            else
            {
                wasHealing = true;
            }
        }
    }

    void UseBandage()
    {
        if (Bandages > 0)
        {
            Bandages -= 1;
            // Restores half of MaxHealth, capped. With a max of 100, health 70 becomes 100, not
            // 120.
            Health += MaxHealth / 2;

            if (Health > MaxHealth)
            {
                Health = MaxHealth;
            }
        }
    }

    void WeaponCheck()
    {
        if (!canInteract() || currentStateInfoTag(0) == RollHashTag)
        {
            // Weapon is 0 while the character cannot interact or is rolling, so the animator shows
            // no weapon during those states.
            PAnimator.SetInteger("Weapon", 0);
        }
        else
        {
            if (PAnimator.GetInteger("Weapon") != WeaponId)
            {
                PAnimator.SetInteger("Weapon", WeaponId);
            }
        }

        //Check if we are holding weapon
        if (WeaponId > 0 &&
            currentStateInfoTag(1) != NoWeaponHashTag &&
            !isPickingObject &&
            !isPassingOver &&
            !wasFalling &&
            IsGrounded &&
            !wasHealing &&
            currentStateInfoTag(2) != HealHashTag &&
            !RollingStarted &&
            currentStateInfoTag(0) != RollHashTag)
        {
            // Only weapons with a LeftHandIK target count as held. That also switches the IK
            // solver in Update.
            if (PWController.CurrentSelectedWeapon != null &&
                PWController.CurrentSelectedWeapon.LeftHandIK != null)
            {
                //We are holding a wiewable weapon
                IsHoldingWeapon = true;
            }
            else
            {
                IsHoldingWeapon = false;
            }
        }
        else
        {
            IsHoldingWeapon = false;
        }

        //Set player weapon on hand state
        //for animation purposes
        if (PAnimator.GetBool("CantAim") != PWController.ReachMinimumDistance)
        {
            PAnimator.SetBool("CantAim", PWController.ReachMinimumDistance);
        }
    }

    /// <summary>
    /// Gate for every new action. It is false while dead, airborne, falling, picking up, passing
    /// over or healing.
    /// </summary>
    bool canInteract()
    {
        if (IsDead)
        {
            return false;
        }

        if (isPickingObject ||
            isPassingOver ||
            wasFalling ||
            !IsGrounded ||
            wasHealing ||
            IsHealing)
        {
            return false;
        }

        if (currentStateInfoTag(0) == PickObjectHashTag ||
            currentStateInfoTag(2) == HealHashTag)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Layers used here: 0 for movement, jump, cover, roll and hit states, 1 for NoWeapon, 2 for
    /// Heal.
    /// </summary>
    int currentStateInfoTag(int layer)
    {
        return PAnimator.GetCurrentAnimatorStateInfo(layer).tagHash;
    }

    float currentAnimationTime(int layer)
    {
        // The integer part counts completed loops, so values above 1 mean the state has played
        // through at least once.
        return PAnimator.GetCurrentAnimatorStateInfo(layer).normalizedTime;
    }

    /// <summary>
    /// Melee attack action.
    /// </summary>
    /// <param name="gm">Object to hit.</param>
    /// <param name="hit">Object raycast hit.</param>
    public void HitEnemyWithMelee(GameObject gm, RaycastHit hit)
    {
        // Accepts hits while the attack flag is set, or once the Attack-tagged state is fully
        // entered, but not while blending into it.
        if (IsAttacking ||
            (currentStateInfoTag(0) == AttackHashTag && !PAnimator.IsInTransition(0)))
        {
            PWController.MeleeAttack(gm, hit);
        }
    }

    /// <summary>
    /// Receives damage (Enemy hit).
    /// </summary>
    /// <param name="dmg">Damage data.</param>
    public void ReceiveDamage(TPSA_Damage dmg)
    {
        if (IsDead)
        {
            return;
        }

        //Check for hit animation in progress
        if (currentStateInfoTag(0) == HitHashTag)
        {
            // Damage is ignored while the Hit-tagged state plays.
            return;
        }

        if (Health > 0)
        {
            //Substract hit damage
            Health -= dmg.Damage;

            Vector3 hitDirection = -dmg.ray.direction;
            // Direction toward the attacker in local space, jittered by up to 0.2 and flattened.
            hitDirection = PTransform.InverseTransformDirection(hitDirection);
            hitDirection += Random.insideUnitSphere * 0.2f;
            hitDirection.y = 0;
            hitDirection = hitDirection.normalized;

            // Side comes from the local z component, the forward-back axis. Exactly 0 keeps the
            // default of 1.
            float side = hitDirection.z;

            //Get the direction value, if -1 hit from left side
            //if 1 hit from right side
            int sideDir = 1;
            if (side > 0)
            {
                sideDir = 1;
            }
            if (side < 0)
            {
                sideDir = -1;
            }

            //Check if player is in flag state
            if (!PAnimator.GetBool("GetHit") && currentStateInfoTag(0) != HitHashTag)
            {
                //not flagged as getting hit
                //apply animator flags
                PAnimator.SetInteger("HitSide", sideDir);
                PAnimator.SetBool("GetHit", true);
            }

            if (Health <= 0.0f)
            {
				Die();
			}
        }
        else
        {
            Die();
        }
    }

    void WaitHit()
    {
        if (currentStateInfoTag(0) == HitHashTag)
        {
            IsHoldingGrenade = false;
            IsAimed = false;
            wasHealing = false;
            wasUncovering = false;
            IsAttacking = false;
            IsInCover = false;
            processCharRotation = true;
            PCamera.SetFreeRotation(false);

            PAnimator.SetBool("Grenade", false);
            PAnimator.SetBool("StartCover", false);
            PAnimator.SetBool("InCover", false);
            PAnimator.SetBool("GetHit", false);
        }
    }

    void Die()
    {
        if (!IsDead)
        {
            IsDead = true;
            // RagDoll must be assigned. Its bones are posed from the live skeleton by matching
            // transform names, taking the first match. The player object is then deactivated,
            // which stops its Update and FixedUpdate.
            GameObject go = (GameObject)Instantiate(RagDoll, PTransform.position, PTransform.rotation);

            Transform[] ragList = go.GetComponentsInChildren<Transform>();

            //Get reference to player skeleton
            Transform[] pbones = gameObject.GetComponentsInChildren<Transform>();

            for (int x = 0; x < ragList.Length; x++)
            {
                for (int c = 0; c < pbones.Length; c++)
                {
                    if (pbones[c].name.CompareTo(ragList[x].name) != 0)
                    {
                        //Keep searching
                        continue;
                    }

                    ragList[x].position = pbones[c].position;
                    ragList[x].rotation = pbones[c].rotation;
                    break;
                }
            }

            //Hide old body
            PTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Separate from ReceiveDamage: it does not call Die. Update marks the player dead once Health
    /// drops to zero or below.
    /// </summary>
    public void Damage(int damage)
    {

        if (Health > 0)
        {
			healthDamageEffect.SetActive(true);
			// Invoke looks the method up by name, so renaming endDamageEffect or gotoJail breaks
			// these calls.
			Invoke("endDamageEffect",0.2f);
            Health -= damage;
            if (Health <= 0f)
            {
                PAnimator.SetBool("Die", true);
                // Loads the Prison scene after 3 seconds. The scene must be in the build settings.
                Invoke("gotoJail", 3.0f);
            }            
        }
    }
	public void gotoJail ()
	{
		Application.LoadLevel("Prison");
	}

	public void endDamageEffect()
	{
		healthDamageEffect.SetActive(false);
	}
}
