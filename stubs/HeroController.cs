// Stand-in for Hollow Knight: Silksong's hero: in its plainest form, only the spots that
// Separate Floating's patches find by name and rewrite. Fields that the game keeps private and
// the plug-in reads by name are public here, so that the host can set them as the game would.
using UnityEngine;

public class HeroControllerStates
{
    public bool onGround;
    public bool falling;
    public bool jumping;
    public bool doubleJumping;
    public bool floating;
}

public class HeroController : MonoBehaviour
{
    public static HeroController instance;

    public HeroControllerStates cState = new HeroControllerStates();
    public bool acceptingInput = true;
    public bool wallLocked;
    public bool queuedWallJumpInterrupt;
    public bool regainControlJumpQueued;
    /// <summary>How long attack has been held; a needle strike is charged at CurrentNailChargeTime.</summary>
    public float nailChargeTimer;
    /// <summary>How many updrafts the hero is in.</summary>
    public int updraftsEntered;
    public ToolItem willThrowTool;
    /// <summary>The game time before which a tool throw is too early.</summary>
    public double canThrowTime;

    private GameManager gm;
    private InputHandler inputHandler;

    public float CurrentNailChargeTime => 0.5f;

    public HeroController()
    {
        instance = this;
        gm = GameManager.instance;
        inputHandler = gm.inputHandler;
    }

    private void Update()
    {
        LookForInput();
        LookForQueueInput();
    }

    private void LookForInput()
    {
        HeroActions actions = inputHandler.inputActions;
        nailChargeTimer = actions.Attack.IsPressed ? nailChargeTimer + Time.unscaledDeltaTime : 0f;
        if (actions.Jump.WasReleased)
        {
            // The game's own end of a float
            cState.floating = false;
            JumpReleased();
        }
        FilterInput();
    }

    private void FilterInput()
    {
        // The game filters the frame's input here
    }

    private void LookForQueueInput()
    {
        regainControlJumpQueued = false;
        // The game's own float start on the jump button
        if (inputHandler.inputActions.Jump.WasPressed && CanFloat(true))
        {
            StartFloat();
        }
    }

    private void FixedUpdate()
    {
        cState.falling = !cState.onGround && !cState.floating;
    }

    public bool CanFloat(bool checkInput) => !cState.onGround && !cState.floating;

    public void StartFloat()
    {
        // The game starts the float's motion here; the floating state is the caller's to set
    }

    public void JumpReleased() => cState.jumping = false;

    public void RegainControl(bool allowInput)
    {
        acceptingInput = true;
        if (CanFloat(true))
        {
            StartFloat();
        }
    }

    public void DoDoubleJump()
    {
        if (CanFloat(true))
        {
            StartFloat();
        }
    }

    public void DoubleJump()
    {
        if (CanFloat(true))
        {
            StartFloat();
        }
    }

    public void HeroJump(bool checkSprint) => cState.jumping = true;

    // The game's actions, each of which ends a float
    public void HeroDash() { }
    public void DoWallJump() { }
    public void DoAttack() { }
    public void BeginWallSlide() { }
    public void IncrementAttackCounter() { }
    public void ResetMotion() { }
    public void BindCompleted() { }

    public void ResetUpdraft() => updraftsEntered = 0;

    public void ExitUpdraft() => updraftsEntered--;

    public bool CanThrowTool(ToolItem tool, AttackToolBinding binding, bool reportFailure) => tool.usesLeft > 0;

    public void ThrowTool(bool isAutoThrow)
    {
        if ((isAutoThrow || Time.timeAsDouble >= canThrowTime) && willThrowTool != null
            && ToolItemManager.GetAttackToolBinding(willThrowTool) is AttackToolBinding binding
            && CanThrowTool(willThrowTool, binding, true))
        {
            willThrowTool.usesLeft--;
        }
    }
}
