using BepInEx;
using UnityEngine;
using HarmonyLib;
using GlobalSettings;
using HutongGames.PlayMaker.Actions;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Reflection;
using System;
using System.CodeDom;
using HutongGames.PlayMaker;
using InControl;

[BepInPlugin("com.EvbeMex.SeparateFloating", "Separate Floating", "1.0.0")]
public class SeparateFloatingClass : BaseUnityPlugin
{
    /// <summary>
    /// Injects the corresponding patches of the mod when the game loads
    /// </summary>
    void Awake() {
        // Injects patches that are created in this class
        Harmony.CreateAndPatchAll(typeof(SeparateFloatingClass));
        Logger.LogInfo("SeparateFloating plugin loaded");
    }

    /// <summary>
    /// Resolved once when the class loads. If a member is renamed, the field is null and the first
    /// use throws.
    /// </summary>
    private static readonly FieldInfo inputHandlerField = AccessTools.Field(typeof(HeroController), "inputHandler");
    private static readonly MethodInfo startFloatMethod = AccessTools.Method(typeof(HeroController), "StartFloat");
    private static readonly MethodInfo canFloatMethod = AccessTools.Method(typeof(HeroController), "CanFloat");

    private static int frameCounter = 0;

    /// <summary>
    /// Checks if the float button has been pressed and floats if possible
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "Update")]
    static void generalUpdater(HeroController __instance)
    {
        frameCounter++;

        if (Floatingbuffer > 0)
        {
            // Uses float counter
            GameManager gm = (GameManager)gmHeroControllerField.GetValue(__instance);

            if (gm && !gm.isPaused)
            {
                // Unscaled time lets the lockout run out at the same real rate under slow motion.
                // At 60 fps the 0.25 s buffer lasts about 15 frames. Paused frames do not count
                // down.
                Floatingbuffer -= Time.unscaledDeltaTime;
            }

        }

        // The last subtraction can overshoot below zero. Clamping keeps the rule that zero means
        // no lockout.
        if (Floatingbuffer < 0)
        {
            Floatingbuffer = 0;
        }
    }

    /// <summary>
    /// Central exit for every cancel hook. Its effect depends only on cState.floating, so repeated
    /// calls in one frame are harmless.
    /// </summary>
    public static void CancelFloat(HeroController hc)
    {
        if (hc.cState.floating)
        {
            hc.cState.floating = false;
            // Starts a 0.25 second lockout in which FloatingButtonChecker will not start a new
            // float. It is set only on a true-to-false transition, so calling CancelFloat while
            // not floating never extends the lockout.
            Floatingbuffer = 0.25f;
        }
    }

    private static readonly FieldInfo queuedWallJumpInterruptField = AccessTools.Field(typeof(HeroController), "queuedWallJumpInterrupt");

    private static float Floatingbuffer = 0.0f;

    /// <summary>
    /// If the requirements are filled, and the floating button has started being pressed start floating
    /// </summary>
    /// <param name="hc"></param>
    public static void FloatingButtonChecker(HeroController hc)
    {
        InputHandler inputHandler = (InputHandler)inputHandlerField.GetValue(hc);

        var queuedWallJumpInterrupt = queuedWallJumpInterruptField.GetValue(hc);

        // Every gate must pass, including a zero buffer. Within 0.25 s of a cancel, holding the
        // button does not restart the float.
        if (hc.acceptingInput && !hc.cState.floating && !(bool)queuedWallJumpInterrupt && !hc.wallLocked && Floatingbuffer <= 0)
        {
            // Float is not started while a jump or double jump is in progress.
            if (!hc.cState.jumping && !hc.cState.doubleJumping)
            {
                if (inputHandler.inputActions.OpenInventoryQuests.WasPressed)
                {
                    if ((bool)canFloatMethod.Invoke(hc, new object[] { true }))
                    {
                        startFloatMethod.Invoke(hc, null);
                    }
                }
                else
                {
                    // When the press was not this frame, holding the button also starts a float.
                    // The float can then begin the first frame all gates open, without a fresh
                    // press.
                    if (inputHandler.inputActions.OpenInventoryQuests.IsPressed)
                    {
                        if ((bool)canFloatMethod.Invoke(hc, new object[] { true }))
                        {
                            startFloatMethod.Invoke(hc, null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// If the floating button has been released cancel floating
    /// </summary>
    /// <param name="hc"></param>
    public static void FloatingCancelButtonChecker(HeroController hc)
    {
        InputHandler inputHandler = (InputHandler)inputHandlerField.GetValue(hc);

        // If the input has not been released cancel float
        if (!inputHandler.inputActions.OpenInventoryQuests.IsPressed)
        {
            CancelFloat(hc);
        }
    }


    /// <summary>
    /// after starting a float let the game know that the float button is being pressed
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(HeroController), "StartFloat")]
    static void FloatStateFlag(HeroController __instance)
    {
        // Reached when StartFloat runs while floating is already set. The flag is still forced
        // true below.
        if (__instance.cState.floating)
        {
            // Only gets here when we are floating in a way that will cause issues
            Debug.LogError("Separate-Float runtime error: StartFloat while already floating");
        }
        // The game's own writes to floating in LookForInput are removed by the transpiler, so this
        // postfix is what sets the state after a float starts.
        __instance.cState.floating = true;
    }

    private static readonly FieldInfo gmJumpToFloatField = AccessTools.Field(typeof(ListenForJump), "gm");
    private static readonly FieldInfo inputJumpToFloatField = AccessTools.Field(typeof(ListenForJump), "inputHandler");

    /// <summary>
    /// Used by generalUpdater to skip the lockout countdown while the game is paused.
    /// </summary>
    private static readonly FieldInfo gmHeroControllerField = AccessTools.Field(typeof(HeroController), "gm");
    private static readonly MethodInfo doDoubleJumpMethod = AccessTools.Method(typeof(HeroController), "DoDoubleJump");

    /// <summary>
    /// Checks if the updraft should be stopped when you press the float button
    /// </summary>
    /// <param name="__instance"></param>
    /// <returns>true if it should read real jump. false if not</returns>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(ListenForJump), "CheckInput")]
    static bool FloatReplaceJumpButton(ListenForJump __instance)
    {
        HeroController hc = HeroController.instance;

        // With no hero, or when neither floating nor in the lockout, the original CheckInput runs
        // on the real jump button. Otherwise this jump listener is driven by the float button.
        if (hc == null || (!hc.cState.floating && Floatingbuffer <= 0))
        {
            return true;
        }

        // If we want to alter the jumping method, or checking if the updraft needs to be canceled
        GameManager gm = (GameManager)gmJumpToFloatField.GetValue(__instance);
        // Returning false skips the original, so while paused or inactive no events are sent at
        // all.
        if (gm.isPaused || (!__instance.activeBool.IsNone && !__instance.activeBool.Value))
        {
            return false;
        }

        InputHandler inputHandler = (InputHandler)inputJumpToFloatField.GetValue(__instance);

        // Mirrors the listener's own event pattern, but reads the float button in place of jump.
        // The queue flag is only touched when it is bound.
        if (inputHandler.inputActions.OpenInventoryQuests.WasPressed)
        {
            // If the jump currently is pressed stop checking
            __instance.Fsm.Event(__instance.wasPressed);
            if (!__instance.queueBool.IsNone)
            {
                __instance.queueBool.Value = true;
            }
        }
        if (inputHandler.inputActions.OpenInventoryQuests.WasReleased)
        {
            // If the button has been released
            __instance.Fsm.Event(__instance.wasReleased);
            // changes the float variable to false
            CancelFloat(hc);
        }
        if (inputHandler.inputActions.OpenInventoryQuests.IsPressed)
        {
            // If the button is pressed
            __instance.Fsm.Event(__instance.isPressed);
        }
        // Releasing or not holding the button both end the float. Either way, CancelFloat only
        // acts while floating.
        if (!inputHandler.inputActions.OpenInventoryQuests.IsPressed)
        {
            // If the button is not pressed
            __instance.Fsm.Event(__instance.isNotPressed);
            if (!__instance.queueBool.IsNone)
            {
                __instance.queueBool.Value = false;
            }
            CancelFloat(hc);

        }

        return false;
    }

    /// <summary>
    /// Makes the jump buttion when released not current the jump as being released
    /// </summary>
    /// <param name="__instance"></param>
    /// <returns>true if it should read real jump</returns>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "JumpReleased")]
    static bool JumpReleasedDisable(HeroController __instance)
    {
        // While floating, the game's jump-release handling is skipped entirely.
        if (__instance.cState.floating)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Disables quests window in case the quests button is pressed
    /// </summary>
    /// <param name="ia"></param>
    /// <param name="__result"></param>
    /// <returns></returns>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryPaneInput), "GetInventoryInputPressed")]
    static bool TurnOffQuestsButton(HeroActions ia, ref InventoryPaneList.PaneTypes __result)
    {
        // if the quests button was pressed or released make sure the quests menue doesnt open
        if (ia.OpenInventoryQuests.WasPressed || ia.SwipeInventoryQuests)
        {
            // -1 is cast to the enum as a value outside its named members. Returning false skips
            // the original, so this result is what callers receive.
            __result = (InventoryPaneList.PaneTypes)(-1);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Adds a check based on the floating button whether to cancel float
    /// </summary>
    /// <param name="instructions"></param>
    /// <returns></returns>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(HeroController), "LookForInput")]
    static IEnumerable<CodeInstruction> TranspilerLookForInput(IEnumerable<CodeInstruction> instructions)
    {
        // Ignores code that cancels floating if the floating button is not pushed
        FieldInfo floatingField = AccessTools.Field(typeof(HeroControllerStates), nameof(HeroControllerStates.floating));
        MethodInfo filterInputMethod = AccessTools.Method(typeof(HeroController), "FilterInput");

        bool injectedAlready = false;

        foreach (var instr in instructions)
        {
            if (instr.opcode == OpCodes.Stfld && instr.operand is FieldInfo fi && fi == floatingField)
            {
                // Stfld consumes the HeroControllerStates reference and the value, so two pops
                // drop every write to cState.floating in LookForInput while keeping the stack
                // balanced. Float is then ended only by FloatingCancelButtonChecker and the
                // CancelFloat hooks.
                yield return new CodeInstruction(OpCodes.Pop);
                yield return new CodeInstruction(OpCodes.Pop);
                continue;
            }
            if (instr.opcode == OpCodes.Call && instr.operand is MethodInfo mi && mi == filterInputMethod)
            {
                if (injectedAlready)
                {
                    Debug.LogError("Separate-Float buildtime error: Trying to turn off float in 2 places");
                }
                else
                {
                    // Inserted just before the first FilterInput call. Ldarg_0 pushes the
                    // HeroController as the single argument, and the helper returns void, so the
                    // original stack is left as it was.
                    yield return new CodeInstruction(OpCodes.Ldarg_0);
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(SeparateFloatingClass), nameof(FloatingCancelButtonChecker)));
                    injectedAlready = true;
                }
            }
            yield return instr;

        }

        // Without the inserted call, nothing in LookForInput ends the float when the button is
        // released.
        if (!injectedAlready)
        {
            // Only gets here when inject is needed
            Debug.LogError("Separate-Float buildtime error: Line to add back floating has not been found");
        }

    }

    /// <summary>
    /// Adds a check from the the floating button if its possible to start floating
    /// </summary>
    /// <param name="instructions"></param>
    /// <returns></returns>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(HeroController), "LookForQueueInput")]
    static IEnumerable<CodeInstruction> TranspilerLookForQueueInput(IEnumerable<CodeInstruction> instructions)
    {
        FieldInfo regainControlJumpQueuedField = AccessTools.Field(typeof(HeroController), "regainControlJumpQueued");
        FieldInfo acceptingInputField = AccessTools.Field(typeof(HeroController), nameof(HeroController.acceptingInput));

        bool injectedAlready = false;

        foreach (var instr in instructions)
        {
            // CanFloat takes the instance and one bool, so both are popped and a constant false is
            // pushed in place of its result. The game's own float start in LookForQueueInput never
            // fires, leaving FloatingButtonChecker as the only path into StartFloat.
            if (instr.opcode == OpCodes.Call && instr.operand is MethodInfo mi && mi == canFloatMethod)
            {
                // This check should always return true if we are here
                // Pop's the 2 booleans instead.
                yield return new CodeInstruction(OpCodes.Pop);
                yield return new CodeInstruction(OpCodes.Pop);
                // loads a false as the argument
                yield return new CodeInstruction(OpCodes.Ldc_I4_0);
                continue;
            }

            if (instr.opcode == OpCodes.Stfld && instr.operand is FieldInfo fi1 && fi1 == regainControlJumpQueuedField)
            {
                if (injectedAlready)
                {
                    Debug.LogError("Separate-Float buildtime error: Trying to add StartFloat in 2 places");
                }
                else
                {
                    // Placed before the first stfld to regainControlJumpQueued. That store's
                    // operands are already on the stack, and the inserted call takes one argument
                    // and returns nothing, so the store still gets its operands.
                    yield return new CodeInstruction(OpCodes.Ldarg_0);
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(SeparateFloatingClass), nameof(FloatingButtonChecker)));
                    injectedAlready = true;
                }
            }
            yield return instr;

        }

        // Without the inserted call, float can never be started from the float button.
        if (!injectedAlready)
        {
            // Only gets here when inject is needed
            Debug.LogError("Separate-Float buildtime error: Line to put StartFloat has not been found");
        }

    }


    /// <summary>
    /// Removes the floatyness of the normal normal FixedUpdate
    /// </summary>
    /// <param name="instructions"></param>
    /// <returns></returns>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(HeroController), "FixedUpdate")]
    static IEnumerable<CodeInstruction> TranspilerFixedUpdate(IEnumerable<CodeInstruction> instructions)
    {
        // Since the floatign state only controls the bool controling the ground state in LookForInput, removing the check stops them from being floaty


        FieldInfo floatingField = AccessTools.Field(typeof(HeroControllerStates), nameof(HeroControllerStates.floating));

        bool injectedAlready = false;

        foreach (var instr in instructions)
        {
            // Removes the check that doesnt allow the ground state to float
            if (instr.opcode == OpCodes.Ldfld && instr.operand is FieldInfo fi && fi == floatingField)
            {
                if (injectedAlready)
                {
                    Debug.LogError("Separate-Float buildtime error: trying to turn off FixedUpdate float check in 2 places");
                }
                else
                {
                    // Replaces that floating field that we got on multile occasions
                    yield return new CodeInstruction(OpCodes.Pop);
                    // Ldfld pops the HeroControllerStates reference and pushes the field value, so
                    // a pop followed by false keeps the stack shape. Only the first read of
                    // floating in FixedUpdate is replaced; later reads keep the real value.
                    yield return new CodeInstruction(OpCodes.Ldc_I4_0);
                    injectedAlready = true;
                    continue;
                }
            }

            yield return instr;
        }

        // Reported when FixedUpdate has no read of cState.floating to replace.
        if (!injectedAlready)
        {
            // Only gets here when inject is needed
            Debug.LogError("Separate-Float buildtime error: Line to remove floating check has not been found");
        }
    }

    /// <summary>
    /// Removes the floatyness of the RegainControl method
    /// </summary>
    /// <param name="instructions"></param>
    /// <returns></returns>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(HeroController), "RegainControl", new Type[] { typeof(bool) })]
    static IEnumerable<CodeInstruction> TranspilerRegainControl(IEnumerable<CodeInstruction> instructions)
    {

        bool injectedAlready = false;

        foreach (var instr in instructions)
        {
            // Removes the check that doesnt allow the ground state to float
            if (instr.opcode == OpCodes.Call && instr.operand is MethodInfo mi && mi == canFloatMethod)
            {
                if (injectedAlready)
                {
                    Debug.LogError("Separate-Float buildtime error: trying to turn off RegainControl float check in 2 places");
                }
                else
                {
                    // Replaces that CanFloat method boolean with always faslse
                    yield return new CodeInstruction(OpCodes.Pop);
                    yield return new CodeInstruction(OpCodes.Pop);
                    yield return new CodeInstruction(OpCodes.Ldc_I4_0);
                    injectedAlready = true;
                    continue;
                }
            }

            yield return instr;
        }

        if (!injectedAlready)
        {
            // Only gets here when inject is needed
            Debug.LogError("Separate-Float buildtime error: Line to remove float check has not been found");
        }

    }

    /// <summary>
    /// Removed the floatyness of the doubleJumpMethod
    /// </summary>
    /// <param name="instructions"></param>
    /// <returns></returns>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(HeroController), "DoDoubleJump")]
    static IEnumerable<CodeInstruction> TranspilerDoDoubleJump(IEnumerable<CodeInstruction> instructions)
    {
        bool injectedAlready = false;

        foreach (var instr in instructions)
        {
            // Removes the check that doesnt allow the ground state to float
            if (instr.opcode == OpCodes.Call && instr.operand is MethodInfo mi && mi == canFloatMethod)
            {
                if (injectedAlready)
                {
                    Debug.LogError("Separate-Float buildtime error: trying to turn off DoDoubleJump float check in 2 places");
                }
                else
                {
                    // Only the first CanFloat call in DoDoubleJump is replaced with false.
                    // DoDoubleJumpFloatCancel also patches this method as a prefix, so the cancel
                    // runs before this rewritten body.
                    yield return new CodeInstruction(OpCodes.Pop);
                    yield return new CodeInstruction(OpCodes.Pop);
                    yield return new CodeInstruction(OpCodes.Ldc_I4_0);
                    injectedAlready = true;
                    continue;
                }
            }

            yield return instr;
        }

        if (!injectedAlready)
        {
            // Only gets here when inject is needed
            Debug.LogError("Separate-Float buildtime error: Line to remove updrift check has not been found (1)");
        }
    }

    /// <summary>
    /// Removes the floatyness of the DoubleJump method
    /// </summary>
    /// <param name="instructions"></param>
    /// <returns></returns>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(HeroController), "DoubleJump")]
    static IEnumerable<CodeInstruction> TranspilerDoubleJump(IEnumerable<CodeInstruction> instructions)
    {
        bool injectedAlready = false;

        foreach (var instr in instructions)
        {
            // Removes the check that doesnt allow the ground state to float
            if (instr.opcode == OpCodes.Call && instr.operand is MethodInfo mi && mi == canFloatMethod)
            {
                if (injectedAlready)
                {
                    Debug.LogError("Separate-Float buildtime error: trying to turn off DoubleJump float check in 2 places");
                }
                else
                {
                    // Only the first CanFloat call in DoubleJump is replaced with false.
                    // DoubleJumpFloatCancel runs as a prefix before this rewritten body.
                    yield return new CodeInstruction(OpCodes.Pop);
                    yield return new CodeInstruction(OpCodes.Pop);
                    yield return new CodeInstruction(OpCodes.Ldc_I4_0);
                    injectedAlready = true;
                    continue;
                }
            }

            yield return instr;
        }

        if (!injectedAlready)
        {
            // Only gets here when inject is needed
            Debug.LogError("Separate-Float buildtime error: Line to remove updrift check has not been found (2)");
        }
    }

    private static readonly FieldInfo needleStrikeTimerField = AccessTools.Field(typeof(HeroController), "nailChargeTimer");
    private static readonly PropertyInfo ChargeTimePropery = AccessTools.Property(typeof(HeroController), "CurrentNailChargeTime");

    /// <summary>
    /// Checks if the needle strike started and has relased and if that is true cancel the float
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(ListenForAttack), "OnUpdate")]
    static void NeedleStrikeFloatCancel(ListenForAttack __instance)
    {
        FieldInfo gmField = AccessTools.Field(typeof(ListenForAttack), "gm");
        GameManager gm = (GameManager)gmField.GetValue(__instance);
        if (gm.isPaused)
        {
            return;
        }

        FieldInfo timerField = AccessTools.Field(typeof(ListenForAttack), "timer");
        float timer = (float)timerField.GetValue(__instance);
        // While the listener's timer is still positive, the release is not checked.
        if (timer > 0.0f)
        {
            return;
        }

        FieldInfo inputHandlerField = AccessTools.Field(typeof(ListenForAttack), "inputHandler");
        InputHandler inputHandler = (InputHandler)inputHandlerField.GetValue(__instance);
        if (inputHandler.inputActions.Attack.WasReleased)
        {
            HeroController hc = HeroController.instance;
            float nailChargeTime = (float)ChargeTimePropery.GetValue(hc);
            float nailChargeTimer = (float)needleStrikeTimerField.GetValue(hc);

            // The attack was released after the charge time was reached, so a charged needle
            // strike begins and ends the float.
            if (nailChargeTimer >= nailChargeTime)
            {
                CancelFloat(hc);
            }
        }
    }


    /// <summary>
    /// Cancels float if you pressed dash
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "HeroDash")]
    static void DashFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels float if you did a wall jump
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "DoWallJump")]
    static void WallJumpFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels floats if you jumped
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "HeroJump", new Type[] { typeof(bool) })]
    static void JumpFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels float if you did a double jump by pressing the double jump button
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "DoDoubleJump")]
    static void DoDoubleJumpFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels float if you did a double jump by pressing the jump button
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "DoubleJump")]
    static void DoubleJumpFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels float that you attacked
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "DoAttack")]
    static void AttackFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels float if you wall slide
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "BeginWallSlide")]
    static void WallSlideFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels float if the attack counter is reseted
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "IncrementAttackCounter")]
    static void IncrementAttackCounterFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels float if the The hero momentum has been reseted
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "ResetMotion")]
    static void ResetMotionFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancel float  if you start the bind
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "BindCompleted")]
    static void BindFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels float if you are outside all updrafts
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "ResetUpdraft")]
    static void ResetUpdraftFloatCancel(HeroController __instance)
    {
        CancelFloat(__instance);
    }

    /// <summary>
    /// Cancels float if you are leaving
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "ExitUpdraft")]
    static void ExitUpdraftFloatCancel(HeroController __instance)
    {
        FieldInfo updraftsEnteredField = AccessTools.Field(typeof(HeroController), "updraftsEntered");
        int updraftsEntered = (int)updraftsEnteredField.GetValue(__instance);
        // This prefix runs before ExitUpdraft, so the count still includes the updraft being left.
        // Float is cancelled only when at most one is counted.
        if (updraftsEntered <= 1)
        {
            CancelFloat(__instance);
        }
    }

    /// <summary>
    /// cancels floats if you throw a tool
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroController), "ThrowTool")]
    static void ThrowToolFloatCancel(HeroController __instance, bool isAutoThrow)
    {

        FieldInfo canThrowTimeField = AccessTools.Field(typeof(HeroController), "canThrowTime");
        FieldInfo willThrowToolField = AccessTools.Field(typeof(HeroController), "willThrowTool");
        // Overload with ToolItem, AttackToolBinding and bool, matching the arguments passed when
        // this method is invoked below.
        MethodInfo CanThrowToolMethod = AccessTools.Method(typeof(HeroController), "CanThrowTool", new Type[] { typeof(ToolItem), typeof(AttackToolBinding), typeof(bool) });

        double canThrowTime = (double)canThrowTimeField.GetValue(__instance);
        ToolItem willThrowTool = (ToolItem)willThrowToolField.GetValue(__instance);
        InputHandler inputHandler = (InputHandler)inputHandlerField.GetValue(__instance);

        // These early returns cover the cases where no throw can happen: on cooldown unless
        // auto-throwing, or with no selected tool. In those cases the float is kept.
        if ((!isAutoThrow && Time.timeAsDouble < canThrowTime) || willThrowTool == null)
        {
            return;
        }
        AttackToolBinding? attackToolBinding = ToolItemManager.GetAttackToolBinding(willThrowTool);
        if (attackToolBinding == null)
        {
            return;
        }
        // This clears QuickCast's input state before the original ThrowTool runs.
        inputHandler.inputActions.QuickCast.ClearInputState();
        // Float is cancelled only when CanThrowTool accepts this tool and binding.
        if (!(bool)CanThrowToolMethod.Invoke(__instance, new object[] { willThrowTool, attackToolBinding.Value, true}))
        {
            return;
        }

        CancelFloat(__instance);
    }
    private static readonly FieldInfo waterHcField = AccessTools.Field(typeof(HeroWaterController), "hc");

    /// <summary>
    /// Cancel float if you enter water
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroWaterController), "EnterWaterRegion")]
    static void EnterWaterFloatCancel(HeroWaterController __instance)
    {
        // The hero is read from the water controller's own hc field, not from
        // HeroController.instance.
        HeroController hc = (HeroController)waterHcField.GetValue(__instance);
        CancelFloat(hc);
    }

    /// <summary>
    /// Cancel float if you exit water
    /// </summary>
    /// <param name="__instance"></param>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(HeroWaterController), "ExitWaterRegion", new Type[] { typeof(bool) })]
    static void ExitWaterFloatCancel(HeroWaterController __instance)
    {
        HeroController hc = (HeroController)waterHcField.GetValue(__instance);
        CancelFloat(hc);
    }
}
