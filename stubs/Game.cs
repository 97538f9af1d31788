// Stand-in for the rest of Hollow Knight: Silksong that Separate Floating touches: the game's
// pause, its input, the inventory's pane buttons, tools, water and its own PlayMaker actions.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using InControl;
using UnityEngine;

namespace GlobalSettings
{
    /// <summary>The plug-in imports this namespace of the game and uses nothing from it.</summary>
    public static class Gameplay
    {
    }
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    public bool isPaused;
    public InputHandler inputHandler = new InputHandler();

    public GameManager() => instance = this;
}

public class InputHandler : MonoBehaviour
{
    public HeroActions inputActions = new HeroActions();
}

public class HeroActions
{
    public PlayerAction Jump = new PlayerAction();
    public PlayerAction Attack = new PlayerAction();
    public PlayerAction QuickCast = new PlayerAction();
    public PlayerAction OpenInventoryQuests = new PlayerAction();
    public PlayerAction SwipeInventoryQuests = new PlayerAction();
}

public class InventoryPaneList
{
    public enum PaneTypes { Inv, Tools, Quests, Journal, Map }
}

public class InventoryPaneInput : MonoBehaviour
{
    /// <summary>The pane that the frame's input opens.</summary>
    public static InventoryPaneList.PaneTypes GetInventoryInputPressed(HeroActions ia)
    {
        return ia.OpenInventoryQuests.WasPressed ? InventoryPaneList.PaneTypes.Quests : InventoryPaneList.PaneTypes.Inv;
    }
}

public enum AttackToolBinding { Neutral, Up, Down }

public class ToolItem
{
    public int usesLeft;
}

public static class ToolItemManager
{
    /// <summary>The binding that each equipped tool is thrown with.</summary>
    public static readonly Dictionary<ToolItem, AttackToolBinding> equipped = new Dictionary<ToolItem, AttackToolBinding>();

    public static AttackToolBinding? GetAttackToolBinding(ToolItem tool)
    {
        return equipped.TryGetValue(tool, out AttackToolBinding binding) ? binding : null;
    }
}

public class HeroWaterController : MonoBehaviour
{
    private HeroController hc = HeroController.instance;

    public void EnterWaterRegion()
    {
        // The game starts the hero swimming here
    }

    public void ExitWaterRegion(bool jumped)
    {
        // The game ends the hero's swim here
    }
}

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>The game's action that sends the jump button's events to the float state machine.</summary>
    public class ListenForJump : FsmStateAction
    {
        public FsmEvent wasPressed = new FsmEvent("wasPressed");
        public FsmEvent wasReleased = new FsmEvent("wasReleased");
        public FsmEvent isPressed = new FsmEvent("isPressed");
        public FsmEvent isNotPressed = new FsmEvent("isNotPressed");
        public FsmBool activeBool = new FsmBool { Value = true };
        public FsmBool queueBool = new FsmBool();

        private GameManager gm;
        private InputHandler inputHandler;

        public override void OnEnter()
        {
            gm = GameManager.instance;
            inputHandler = gm.inputHandler;
        }

        public override void OnUpdate() => CheckInput();

        private void CheckInput()
        {
            if (gm.isPaused || (!activeBool.IsNone && !activeBool.Value))
            {
                return;
            }
            PlayerAction jump = inputHandler.inputActions.Jump;
            if (jump.WasPressed)
            {
                Fsm.Event(wasPressed);
                queueBool.Value = true;
            }
            if (jump.WasReleased)
            {
                Fsm.Event(wasReleased);
            }
            Fsm.Event(jump.IsPressed ? isPressed : isNotPressed);
            if (!jump.IsPressed)
            {
                queueBool.Value = false;
            }
        }
    }

    /// <summary>The game's action that listens for attack, after a wait of <c>timer</c> seconds.</summary>
    public class ListenForAttack : FsmStateAction
    {
        public float timer;

        private GameManager gm;
        private InputHandler inputHandler;

        public override void OnEnter()
        {
            gm = GameManager.instance;
            inputHandler = gm.inputHandler;
        }

        public override void OnUpdate()
        {
            if (!gm.isPaused && timer > 0f)
            {
                timer -= Time.unscaledDeltaTime;
            }
        }
    }
}
