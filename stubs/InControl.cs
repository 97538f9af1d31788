// Stand-in for InControl, the game's input library: a button's state in this frame.
// The host (example/) reports once a frame whether the button is held.
namespace InControl
{
    public class PlayerAction
    {
        public bool IsPressed { get; private set; }
        public bool WasPressed { get; private set; }
        public bool WasReleased { get; private set; }

        /// <summary>Takes whether the button is held in the new frame.</summary>
        public void Update(bool held)
        {
            WasPressed = held && !IsPressed;
            WasReleased = !held && IsPressed;
            IsPressed = held;
        }

        public void ClearInputState() => IsPressed = WasPressed = WasReleased = false;

        public static implicit operator bool(PlayerAction action) => action.IsPressed;
    }
}
