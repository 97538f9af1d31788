// Separate Floating's jobs (../shared/JOBS.md), each run from the start: the example's host loads the
// plug-in once through its Awake, as BepInEx does, and drives the stand-in game frame by frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds one LoadedPlugin for every class marked [Collection("plug-in")] and runs the tests
/// of that collection one after another, so the static game state and Time are never touched by two
/// tests at once.
/// </summary>
[CollectionDefinition("plug-in")]
public class PluginCollection : ICollectionFixture<LoadedPlugin>
{
}

/// <summary>The plug-in loaded once for all tests, since Harmony's patches hold for the whole process.</summary>
public class LoadedPlugin
{
    /// <summary>
    /// Runs while xUnit creates the fixture, before any test in the collection, so Log holds only
    /// what loading wrote.
    /// </summary>
    public readonly string Log = Logged(Host.LoadPlugin);

    /// <summary>What the plug-in and the game log while <paramref name="action"/> runs.</summary>
    public static string Logged(Action action)
    {
        // Console.Error is process-wide; the old writer is kept and put back in finally, so a
        // throwing action still leaves later output going to the real console.
        TextWriter console = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(console);
        }
        // Holds everything written to Console.Error meanwhile, which is where
        // ManualLogSource.LogInfo, Debug.LogError and the host's unknown-word notice all write.
        return log.ToString();
    }
}

[Collection("plug-in")]
public class JobTests
{
    private readonly LoadedPlugin plugin;

    public JobTests(LoadedPlugin plugin) => this.plugin = plugin;

    /// <summary>A new scene, once the re-float wait that an earlier test may have left has run out.</summary>
    private static Host NewHost()
    {
        // Time.timeAsDouble is static and survives from earlier tests; three empty frames add 0.3
        // s of unpaused time, past the quarter-second re-float wait that
        // ReFloatWaitsAQuarterSecondOfUnpausedTime checks.
        var host = new Host();
        for (int i = 0; i < 3; i++)
        {
            host.Frame("");
        }
        return host;
    }

    private static Host Floating()
    {
        // Asserts the float has started before the caller goes on, so a later failure points at
        // the step under test.
        Host host = NewHost();
        host.Frame("quests");
        Assert.True(host.hero.cState.floating);
        return host;
    }

    /// <summary>
    /// Frame answers "N floating=B events=E pane=P"; word 2 is "events=E", and the slice drops
    /// "events=", so "4 floating=True events=wasPressed,isPressed pane=Inv" gives
    /// "wasPressed,isPressed", and no events give "".
    /// </summary>
    private static string Events(Host host, string frame) => host.Frame(frame).Split(' ')[2]["events=".Length..];

    [Fact]
    public void LoadAppliesEveryPatchAndLogs()
    {
        // Names of the patch methods that SeparateFloatingClass declares.
        IEnumerable<string> declared = typeof(SeparateFloatingClass)
            .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(method => method.IsDefined(typeof(HarmonyPatch)))
            .Select(method => method.Name);
        // Names of every prefix, postfix and transpiler now applied to any method in the process.
        IEnumerable<string> applied = Harmony.GetAllPatchedMethods()
            .Select(Harmony.GetPatchInfo)
            .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers))
            .Select(patch => patch.PatchMethod.Name);
        // Sorting makes the match order-free while duplicates still count, so each declared patch
        // must be applied exactly once.
        Assert.Equal(declared.Order(), applied.Order());
        Assert.Contains("SeparateFloating plugin loaded", plugin.Log);
        Assert.DoesNotContain("error", plugin.Log);
    }

    [Fact]
    public void FloatButtonStartsAFloat()
    {
        Host host = NewHost();
        host.Frame("quests");
        Assert.True(host.hero.cState.floating);
    }

    [Fact]
    public void HeldFloatButtonFloatsOnceTheJumpEnds()
    {
        Host host = NewHost();
        // HeroJump sets cState.jumping in the same frame as the float button is first held; the
        // test expects no float while the jump lasts.
        host.Frame("jump HeroJump quests");
        Assert.False(host.hero.cState.floating);
        // Releasing jump makes the hero's LookForInput call JumpReleased, which clears jumping;
        // the float is then expected with quests held, not newly pressed.
        host.Frame("quests");
        Assert.True(host.hero.cState.floating);
    }

    [Fact]
    public void NoFloatStartsWhileTheHeroCannotFloat()
    {
        // Each blocker gets a fresh scene; setting onGround makes the stub's CanFloat answer
        // false.
        var blockers = new Dictionary<string, Action<HeroController>>
        {
            ["not accepting input"] = hero => hero.acceptingInput = false,
            ["wall-locked"] = hero => hero.wallLocked = true,
            ["queued wall jump interrupt"] = hero => hero.queuedWallJumpInterrupt = true,
            ["jumping"] = hero => hero.cState.jumping = true,
            ["double jumping"] = hero => hero.cState.doubleJumping = true,
            ["CanFloat refuses"] = hero => hero.cState.onGround = true,
        };
        foreach (var (name, block) in blockers)
        {
            Host host = NewHost();
            block(host.hero);
            host.Frame("quests");
            Assert.False(host.hero.cState.floating, name);
        }
    }

    [Fact]
    public void JumpNoLongerFloats()
    {
        Host host = NewHost();
        host.hero.cState.jumping = true;
        // Jump stays held across these frames, so jumping is never cleared; RegainControl,
        // DoDoubleJump and DoubleJump each reach StartFloat through CanFloat in the stub.
        foreach (string frame in new[] { "quests jump", "quests jump RegainControl", "quests jump DoDoubleJump", "quests jump DoubleJump" })
        {
            host.Frame(frame);
            Assert.False(host.hero.cState.floating, frame);
        }
        host.Frame("quests");
        // FixedUpdate sets falling only when the hero is neither on the ground nor floating, so
        // this checks that releasing jump left no float.
        Assert.True(host.hero.cState.falling);
    }

    [Fact]
    public void ReleaseEndsTheFloatAndJumpReleaseDoesNot()
    {
        Host host = NewHost();
        // An inactive ListenForJump returns before sending anything, so no jump events reach the
        // float state machine here.
        host.listenForJump.activeBool.Value = false;
        host.Frame("quests");
        host.Frame("quests jump");
        host.hero.cState.jumping = true;
        // Jump is released here, which in the stub's LookForInput clears both floating and
        // jumping; the test expects both to stay set.
        host.Frame("quests");
        Assert.True(host.hero.cState.floating);
        Assert.True(host.hero.cState.jumping);
        host.Frame("");
        Assert.False(host.hero.cState.floating);
    }

    [Fact]
    public void FloatStateMachineReadsTheFloatButton()
    {
        Host host = Floating();
        // While floating, the state machine is expected to see the quests button as its jump:
        // quests held since the last frame gives only isPressed, and releasing it gives
        // wasReleased and isNotPressed even though jump was just pressed.
        Assert.Equal("isPressed", Events(host, "quests jump"));
        Assert.Equal("wasReleased,isNotPressed", Events(host, "jump"));
        Assert.False(host.hero.cState.floating);
        Assert.False(host.listenForJump.queueBool.Value);
        Assert.Equal("wasPressed,isPressed", Events(host, "quests"));
        // queueBool is set on wasPressed and cleared on any frame the button is not held.
        Assert.True(host.listenForJump.queueBool.Value);
    }

    [Fact]
    public void FloatStateMachineIsLeftAloneWhenPausedOrInactiveAndReadsJumpOtherwise()
    {
        Host host = Floating();
        Assert.Equal("", Events(host, "quests paused"));
        host.listenForJump.activeBool.Value = false;
        Assert.Equal("", Events(host, "quests"));
        // A fresh scene, not floating, where the real jump button is expected to drive the events.
        Assert.Equal("wasPressed,isPressed", Events(NewHost(), "jump"));
    }

    [Fact]
    public void QuestsPaneStaysClosedToTheFloatButton()
    {
        Host host = NewHost();
        // -1 is not a named PaneTypes value, so it prints as its number; the stub alone would
        // answer Quests for a quests press.
        Assert.EndsWith("pane=-1", host.Frame("quests"));
        Assert.EndsWith("pane=-1", host.Frame("swipe"));
        Assert.EndsWith("pane=Inv", host.Frame(""));
    }

    [Fact]
    public void ActionsEndAFloat()
    {
        // The tool has uses and a binding and canThrowTime is 0, so every check in the stub's
        // ThrowTool passes.
        var tool = new ToolItem { usesLeft = 99 };
        ToolItemManager.equipped[tool] = AttackToolBinding.Neutral;
        string[] actions =
        {
            "HeroDash", "DoWallJump", "HeroJump", "DoDoubleJump", "DoubleJump", "DoAttack", "BeginWallSlide",
            "IncrementAttackCounter", "ResetMotion", "BindCompleted", "ResetUpdraft", "ExitUpdraft", "ThrowTool",
            "EnterWaterRegion", "ExitWaterRegion",
        };
        foreach (string action in actions)
        {
            Host host = Floating();
            // One updraft, so ExitUpdraft brings the count to 0.
            host.hero.updraftsEntered = 1;
            host.hero.willThrowTool = tool;
            host.Frame("quests " + action);
            Assert.False(host.hero.cState.floating, action);
        }
        Host striker = ChargedNeedleStrike();
        striker.Frame("quests");
        Assert.False(striker.hero.cState.floating, "charged needle strike");
    }

    private static Host ChargedNeedleStrike()
    {
        Host host = Floating();
        // Each held frame adds 0.1 s to nailChargeTimer: 0.1, 0.2 and so on to 0.6 after six, past
        // CurrentNailChargeTime of 0.5; the release in the next frame is the strike.
        for (int i = 0; i < 6; i++)
        {
            host.Frame("quests attack");
        }
        return host;
    }

    [Fact]
    public void ActionsThatDoNotHappenLeaveTheFloat()
    {
        // spent has usesLeft 0, so the stub's CanThrowTool refuses it.
        var equipped = new ToolItem { usesLeft = 99 };
        var spent = new ToolItem();
        ToolItemManager.equipped[equipped] = AttackToolBinding.Up;
        ToolItemManager.equipped[spent] = AttackToolBinding.Up;
        // Each case builds its own scene only when invoked in the loop below; 2 updrafts leave 1
        // after ExitUpdraft; Send passes false for ThrowTool's bool, so canThrowTime applies; one
        // attack frame charges only 0.1 s; a timer of 1 s runs down only 0.1 s a frame.
        var cases = new Dictionary<string, Func<Host>>
        {
            ["inner updraft left"] = () => Then(Floating(), host => host.hero.updraftsEntered = 2, "quests ExitUpdraft"),
            ["throw with no tool"] = () => Then(Floating(), host => { }, "quests ThrowTool"),
            ["throw of an unbound tool"] = () => Then(Floating(), host => host.hero.willThrowTool = new ToolItem { usesLeft = 99 }, "quests ThrowTool"),
            ["throw too early"] = () => Then(Floating(), host =>
            {
                host.hero.willThrowTool = equipped;
                host.hero.canThrowTime = Time.timeAsDouble + 1;
            }, "quests ThrowTool"),
            ["throw that CanThrowTool refuses"] = () => Then(Floating(), host => host.hero.willThrowTool = spent, "quests ThrowTool"),
            ["uncharged needle strike"] = () => Then(Floating(), host => host.Frame("quests attack"), "quests"),
            ["needle strike while paused"] = () => Then(ChargedNeedleStrike(), host => { }, "quests paused"),
            ["needle strike while the attack timer runs"] = () => Then(ChargedNeedleStrike(), host => host.listenForAttack.timer = 1f, "quests"),
        };
        foreach (var (name, play) in cases)
        {
            Assert.True(play().hero.cState.floating, name);
        }
    }

    private static Host Then(Host host, Action<Host> setUp, string frame)
    {
        setUp(host);
        host.Frame(frame);
        return host;
    }

    [Fact]
    public void ReFloatWaitsAQuarterSecondOfUnpausedTime()
    {
        Host host = Floating();
        // Releasing quests ends the float and starts the re-float wait.
        host.Frame("");
        for (int i = 0; i < 3; i++)
        {
            // Time.timeAsDouble still advances 0.1 s in paused frames; the test expects that time
            // not to count.
            host.Frame("quests paused");
            Assert.False(host.hero.cState.floating);
        }
        host.Frame("quests");
        Assert.False(host.hero.cState.floating);
        // One more unpaused frame is expected to complete the quarter second.
        host.Frame("quests");
        Assert.True(host.hero.cState.floating);
    }

    [Fact]
    public void StartFloatWhileFloatingLogsAnError()
    {
        Host host = Floating();
        // StartFloat is sent by name while the hero already floats, and the log is captured around
        // that one frame.
        Assert.Contains("StartFloat while already floating", LoadedPlugin.Logged(() => host.Frame("quests StartFloat")));
    }

    [Fact]
    public void TranspilersLogWhenTheirSpotIsMissingOrFoundTwice()
    {
        int transpilers = 0;
        foreach (MethodBase original in Harmony.GetAllPatchedMethods())
        {
            foreach (Patch transpiler in Harmony.GetPatchInfo(original).Transpilers)
            {
                // The method's own instructions, unpatched; feeding them twice puts each spot
                // there twice.
                List<CodeInstruction> body = PatchProcessor.GetOriginalInstructions(original);
                Assert.Contains("not been found", Transpile(transpiler.PatchMethod, new List<CodeInstruction>()));
                Assert.Contains("2 places", Transpile(transpiler.PatchMethod, body.Concat(body)));
                transpilers++;
            }
        }
        // The count stops a loop over no transpilers from passing unnoticed.
        Assert.Equal(6, transpilers);
    }

    private static string Transpile(MethodInfo transpiler, IEnumerable<CodeInstruction> body)
    {
        // The transpiler is a lazy sequence, so ToList runs it inside Logged, while Console.Error
        // is still captured.
        return LoadedPlugin.Logged(() => ((IEnumerable<CodeInstruction>)transpiler.Invoke(null, new object[] { body })).ToList());
    }
}
