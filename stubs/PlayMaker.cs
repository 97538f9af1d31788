// Stand-in for PlayMaker, the state machines the game's actions run in: an action, its
// variables and events, and the state machine it sends them to, which keeps what it was sent.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public class FsmEvent
    {
        public string Name { get; }

        public FsmEvent(string name) => Name = name;
    }

    public class FsmBool
    {
        public bool IsNone;
        public bool Value;
    }

    public class Fsm
    {
        /// <summary>The events sent since the host last cleared them.</summary>
        public readonly List<FsmEvent> EventsSent = new List<FsmEvent>();

        /// <summary>
        /// This only records the event, whereas PlayMaker's Fsm.Event also fires transitions.
        /// </summary>
        public void Event(FsmEvent fsmEvent) => EventsSent.Add(fsmEvent);
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; } = new Fsm();

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }
    }
}
