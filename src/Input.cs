namespace CoinDiver
{
    /// <summary>
    /// Base input source that does nothing. Each method returns a neutral value (no rotation, no
    /// action, text unchanged), so a subclass only overrides what its device supports.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// Returned as-is by KeyboardInput. Main scales it by the elapsed seconds, so 2.5 turns the
        /// diver 2.5 radians per second.
        /// </summary>
        public float rotationSensitivity = 2.5f;

        /// <summary>
        /// Refreshes the input data (whether keys were pressed/clicked/released)
        /// </summary>
        public virtual void RefreshInput()
        {
        }

        /// <summary>
        /// Has the Input class keep track and handle any default input, such as fullscreening and pausing
        /// </summary>
        public virtual void HandleDefaultInput()
        {
        }

        /// <summary>
        /// Returns the change in rotation over a frame based on the input
        /// </summary>
        /// <returns>Change in rotation in radians</returns>
        public virtual float GetRotationChange()
        {
            // No rotation unless a subclass overrides this.
            return 0.0f;
        }

        /// <summary>
        /// Returns true if the action/spin button has been pressed
        /// </summary>
        /// <returns>Whether the action button has been pressed</returns>
        public virtual bool PressedAction()
        {
            return false;
        }

        /// <summary>
        /// Using by the start function to get the entry on screen (i.e. for username input)
        /// </summary>
        /// <param name="inputString">Current string entered so far</param>
        /// <returns>Updated inputString (with letter input appended, or character deleted if needed)</returns>
        public virtual string GetTextEntry(string inputString)
        {
            // Returns the text unchanged, so nothing is added or deleted.
            return inputString;
        }
    }
}
