// The host's part, as BepInEx, Unity, PlayMaker and the player do it: creates the stand-in game,
// loads the plug-in through its Awake, then plays one frame of 0.1 s a line of standard input.
// A frame's words: the buttons held (quests, swipe, jump, attack, cast), paused, and the names of
// the HeroController and HeroWaterController methods that the game calls in that frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker.Actions;
using InControl;
using UnityEngine;

public class Host
{
    public const float FrameTime = 0.1f;
    private const BindingFlags AnyMethod = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Field initializers run in this order, and it matters: the hero reads GameManager.instance
    /// when built, and the water controller keeps HeroController.instance. So gm must come first,
    /// then hero, then water.
    /// </summary>
    public readonly GameManager gm = new GameManager();
    public readonly HeroController hero = new HeroController();
    public readonly HeroWaterController water = new HeroWaterController();
    public readonly ListenForJump listenForJump = new ListenForJump();
    public readonly ListenForAttack listenForAttack = new ListenForAttack();
    private readonly Dictionary<string, PlayerAction> buttons;
    private int frame;

    /// <summary>Starts the stand-in game's scene: the hero in the air, and its float and attack actions entered.</summary>
    public Host()
    {
        HeroActions actions = gm.inputHandler.inputActions;
        buttons = new Dictionary<string, PlayerAction>
        {
            ["quests"] = actions.OpenInventoryQuests,
            ["swipe"] = actions.SwipeInventoryQuests,
            ["jump"] = actions.Jump,
            ["attack"] = actions.Attack,
            ["cast"] = actions.QuickCast,
        };
        // OnEnter captures GameManager.instance, so both actions must be entered after gm exists.
        listenForJump.OnEnter();
        listenForAttack.OnEnter();
    }

    /// <summary>What BepInEx does, once a process: creates the plug-in and calls its Awake.</summary>
    public static void LoadPlugin()
    {
        var plugin = new SeparateFloatingClass();
        Send(plugin, "Awake");
    }

    /// <summary>Plays one frame; answers the frame number, whether the hero floats, the events that the
    /// float state machine was sent and the pane that the inventory answers.</summary>
    public string Frame(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        frame++;
        // Time is static and shared by every host, so timeAsDouble keeps rising across hosts. For
        // example, three frames add 0.3 s.
        Time.unscaledDeltaTime = FrameTime;
        Time.timeAsDouble += FrameTime;
        gm.isPaused = words.Contains("paused");
        foreach (var (word, button) in buttons)
        {
            // Buttons update before the named calls run. WasPressed therefore holds only in the
            // first frame a word appears.
            button.Update(words.Contains(word));
        }
        // Clearing the events here makes events= show only what this frame sent.
        listenForJump.Fsm.EventsSent.Clear();
        foreach (string word in words.Where(word => word != "paused" && !buttons.ContainsKey(word)))
        {
            // A word goes to the hero first and to the water controller only if the hero lacks it,
            // so a name both define reaches only the hero.
            if (!Send(hero, word) && !Send(water, word))
            {
                Console.Error.WriteLine($"frame {frame}: unknown word '{word}'");
            }
        }
        listenForJump.OnUpdate();
        listenForAttack.OnUpdate();
        Send(hero, "Update");
        Send(hero, "FixedUpdate");
        InventoryPaneList.PaneTypes pane = InventoryPaneInput.GetInventoryInputPressed(gm.inputHandler.inputActions);
        string events = string.Join(",", listenForJump.Fsm.EventsSent.Select(sent => sent.Name));
        return $"{frame} floating={hero.cState.floating} events={events} pane={pane}";
    }

    /// <summary>Calls a method by name as Unity's messages do; a bool parameter gets false.</summary>
    private static bool Send(object target, string method)
    {
        // A name with overloads makes GetMethod throw AmbiguousMatchException.
        MethodInfo called = target.GetType().GetMethod(method, AnyMethod);
        // Every parameter gets false, so a method with a non-bool parameter makes Invoke throw.
        // ThrowTool, for example, runs as ThrowTool(false), which is not an auto throw.
        called?.Invoke(target, called.GetParameters().Select(parameter => (object)false).ToArray());
        return called != null;
    }

    public static void Main()
    {
        var host = new Host();
        LoadPlugin();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(host.Frame(line));
        }
    }
}
