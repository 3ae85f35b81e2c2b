/*
 * Moves a top-down 2D player from raw axis input through its Rigidbody2D and picks walk or idle
 * animations by facing direction. Update reads input and chooses the animation, and FixedUpdate
 * applies the movement. SetCanMove and ResetToStartPosition let other code freeze the player and
 * return it to where it stood at Start.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PlayerMovement : MonoBehaviour
{
    [Header("Movimento")]
    public float moveSpeed = 5f;

    [Header("Animacao")]
    [SerializeField]
    private Animator playerAnimator;

    [SerializeField]
    private SpriteRenderer playerSpriteRenderer;

    private Rigidbody2D rb;
    private Vector2 moveInput;
    private Vector2 startPosition;
    private bool canMove;
    private FacingDirection lastFacingDirection;
    /// <summary>
    /// Starts at -1 so the first request is not taken for the state already playing.
    /// </summary>
    private int currentAnimationHash = -1;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();

        if (playerAnimator == null)
            playerAnimator = GetComponent<Animator>();

        if (playerSpriteRenderer == null)
            playerSpriteRenderer = GetComponent<SpriteRenderer>();

        if (playerAnimator == null)
            Debug.LogWarning("PlayerMovement nao encontrou um Animator no GameObject Player.", this);

        if (playerSpriteRenderer == null)
            Debug.LogWarning("PlayerMovement nao encontrou um SpriteRenderer no GameObject Player.", this);
    }

    private void Start()
    {
        // Captured at Start, and ResetToStartPosition returns the player here.
        startPosition = transform.position;

        // With zero gravity and frozen rotation, the body moves only through MovePosition.
        rb.gravityScale = 0f;
        rb.freezeRotation = true;

        PlayIdleAnimationForLastDirection();
    }

    public void SetCanMove(bool value)
    {
        canMove = value;

        if (!canMove)
        {
            moveInput = Vector2.zero;

            // Velocity is zeroed as well as input, so the body does not keep drifting once
            // movement is disabled.
            rb.linearVelocity = Vector2.zero;

            PlayIdleAnimationForLastDirection();
        }
    }

    public void ResetToStartPosition()
    {
        moveInput = Vector2.zero;
        rb.linearVelocity = Vector2.zero;

        // Both the body and the transform are set, so the transform sits at the start right away
        // and the body agrees with it.
        rb.position = startPosition;
        transform.position = startPosition;

        SetCanMove(false);
        PlayIdleAnimationForLastDirection();
    }

    private void Update()
    {
        if (!canMove)
        {
            moveInput = Vector2.zero;
            return;
        }

        float x = Input.GetAxisRaw("Horizontal");
        float y = Input.GetAxisRaw("Vertical");

        moveInput = new Vector2(x, y);

        // A diagonal such as (1, 1) has sqrMagnitude 2 and becomes about (0.707, 0.707), so
        // diagonal speed equals straight speed; smaller analog input is kept as it is.
        if (moveInput.sqrMagnitude > 1f)
        {
            moveInput.Normalize();
        }

        UpdateAnimationFromMovement();
    }

    private void FixedUpdate()
    {
        if (!canMove)
            return;

        // Displacement per physics step; with speed 5 and a fixedDeltaTime of 0.02, the player
        // moves 0.1 units per step.
        Vector2 newPosition = rb.position + moveInput * moveSpeed * Time.fixedDeltaTime;
        rb.MovePosition(newPosition);
    }

    private void UpdateAnimationFromMovement()
    {
        if (moveInput == Vector2.zero)
        {
            PlayIdleAnimationForLastDirection();
            return;
        }

        // Horizontal wins only when it is strictly larger, so an exact diagonal falls through to
        // the Back or Front animation.
        if (Mathf.Abs(moveInput.x) > Mathf.Abs(moveInput.y))
        {
            if (moveInput.x > 0f)
            {
                lastFacingDirection = FacingDirection.Right;
                PlayAnimationIfNeeded("Walk_Side", true);
            }
            else
            {
                lastFacingDirection = FacingDirection.Left;
                PlayAnimationIfNeeded("Walk_Side", true);
            }

            return;
        }

        if (moveInput.y > 0f)
        {
            lastFacingDirection = FacingDirection.Back;
            PlayAnimationIfNeeded("Walk_Back", false);
            return;
        }

        lastFacingDirection = FacingDirection.Front;
        PlayAnimationIfNeeded("Walk_Front", false);
    }

    private void PlayIdleAnimationForLastDirection()
    {
        switch (lastFacingDirection)
        {
            case FacingDirection.Back:
                PlayAnimationIfNeeded("Idle_Back", false);
                break;

            case FacingDirection.Left:
                // Left idle flips the sprite; Right passes false, which gives the same unflipped
                // result that ApplySpriteFlip gives for Right.
                PlayAnimationIfNeeded("Idle_Side", true);
                break;

            case FacingDirection.Right:
                PlayAnimationIfNeeded("Idle_Side", false);
                break;

            default:
                PlayAnimationIfNeeded("Idle_Front", false);
                break;
        }
    }

    private void PlayAnimationIfNeeded(string stateName, bool useSideFlip)
    {
        // The flip is applied before the hash check, so turning between Left and Right updates the
        // sprite even though Walk_Side is already playing.
        ApplySpriteFlip(useSideFlip);

        if (playerAnimator == null)
            return;

        int stateHash = Animator.StringToHash(stateName);

        if (currentAnimationHash == stateHash)
            return;

        playerAnimator.Play(stateHash);
        currentAnimationHash = stateHash;
    }

    private void ApplySpriteFlip(bool useSideFlip)
    {
        if (playerSpriteRenderer == null)
            return;

        if (!useSideFlip)
        {
            playerSpriteRenderer.flipX = false;
            return;
        }

        playerSpriteRenderer.flipX = lastFacingDirection == FacingDirection.Left;
    }

    /// <summary>
    /// Front is the default value, so the player faces front until the first input.
    /// </summary>
    private enum FacingDirection
    {
        Front,
        Back,
        Left,
        Right
    }
}
