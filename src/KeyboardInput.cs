/*
 * Turns the XNA keyboard into the game's input queries: a rotation rate, action presses, name
 * entry, and global keys for fullscreen, restart and exit. Two keyboard snapshots are kept, the
 * previous and the current, and RefreshInput shifts them once per frame. KeyPressed reports an
 * edge (up in the older snapshot, down in the newer) and KeyDown reports the current level, so
 * every query between two refreshes reads the same pair of snapshots. Several keys (F, R, D, Z, W,
 * Enter) are read by more than one method, so what they do depends on which methods the caller
 * runs in that frame.
 */
namespace CoinDiver
{
    using Microsoft.Xna.Framework.Input;
    using VBXSE;

    /// <summary>
    /// This is where we handle keyboard input. Keyboard storage, handling default keys,
    /// pressed keys, caps, etc.
    /// </summary>
    public class KeyboardInput : Input
    {
        /// <summary>
        /// Both snapshots start from the state at construction, so a key already held when this
        /// object is made does not count as a fresh press on the first refresh, because the older
        /// snapshot already shows it down.
        /// </summary>
        private KeyboardState oldState = Keyboard.GetState();
        private KeyboardState newState = Keyboard.GetState();

        /// <summary>
        /// Checks if a key has been pressed last frame as opposed to this frame
        /// </summary>
        /// <param name="key">Key in question</param>
        /// <returns>Whether or not it has been pressed</returns>
        private bool KeyPressed(Keys key)
        {
            // True only in the one refresh cycle where the key goes from up to down. Holding it
            // over later frames gives false, so a held key never repeats: held for ten frames, it
            // reports true once.
            if (oldState.IsKeyUp(key) && newState.IsKeyDown(key))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if a key is held down this frame
        /// </summary>
        /// <param name="key">Key in question</param>
        /// <returns>Whether or not it is held down</returns>
        private bool KeyDown(Keys key)
        {
            // A level check on the newer snapshot only. It stays true for as long as the key is
            // held, which is what continuous rotation and the Shift and Alt modifiers need.
            if (newState.IsKeyDown(key))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void RefreshInput()
        {
            // The current snapshot must be copied into oldState before the new one is read; in the
            // other order both would hold the same state and KeyPressed could never see an edge. A
            // second call in the same frame has a similar effect, because the older snapshot would
            // become the one just read and the press would be lost.
            oldState = newState;
            newState = Keyboard.GetState();
        }

        /// <summary>
        /// Handles fullscreening, resetting, and exiting through the methods of main
        /// </summary>
        public override void HandleDefaultInput()
        {
            // F is also a letter in GetTextEntry, so if a caller runs both methods in the same
            // frame, typing f or F while entering a name also toggles fullscreen.
            if (KeyPressed(Keys.F))
            {
                SpriteEngine.ToggleFullscreen();
            }

            // Alt only has to be held, while Enter has to be a fresh press, so keeping Alt down
            // and tapping Enter toggles once per tap. Enter alone does not reach this branch.
            if ((KeyDown(Keys.LeftAlt) || KeyDown(Keys.RightAlt)) && KeyPressed(Keys.Enter))
            {
                SpriteEngine.ToggleFullscreen();
            }

            // R is also a letter in GetTextEntry, so the same clash as with F applies when both
            // are run in one frame.
            if (KeyPressed(Keys.R))
            {
                Main.main.Reset();
                Main.main.NewGame();
            }

            if (KeyPressed(Keys.Escape))
            {
                Main.main.Exit();
            }
        }

        /// <summary>
        /// Moves the cursor
        /// </summary>
        /// <returns>The amount to rotate the cursor every frame</returns>
        public override float GetRotationChange()
        {
            // The keys are checked in a fixed order and the first one held wins: Left, A, Right,
            // D. With Left and D both held, the result is -2.5 with the default sensitivity rather
            // than zero. The value is a rate; Main scales it by the elapsed time.
            if (KeyDown(Keys.Left))
            {
                return -rotationSensitivity;
            }
            else if (KeyDown(Keys.A))
            {
                return -rotationSensitivity;
            }
            else if (KeyDown(Keys.Right))
            {
                return rotationSensitivity;
            }
            else if (KeyDown(Keys.D))
            {
                return rotationSensitivity;
            }

            return 0.0f;
        }

        /// <summary>
        /// Keep track of what keys have been pressed, then diverge based on this
        /// Also keep track of whether shift is held or not to determine the entered text
        /// </summary>
        /// <param name="inputString">The text entered so far</param>
        /// <returns>The entered string with maybe the current input letter appended</returns>
        public override string GetTextEntry(string inputString)
        {
            // Letters and digits are only appended while the string is shorter than 50 characters.
            // At 50 characters the whole block is skipped, but Backspace and Enter below still
            // work, so a 50-character name can still lose a character or be confirmed.
            if (inputString.Length < 50)
            {
                // With Shift held, only capital letters and the underscore can be appended. Digits
                // exist only in the unshifted branch, so Shift plus a digit appends nothing and
                // falls through to the Backspace and Enter checks.
                if (KeyDown(Keys.LeftShift) || KeyDown(Keys.RightShift))
                {
                    // Each branch returns at the first match in alphabetical order, so at most one
                    // character is added per call. If A and C are pressed in the same frame, only
                    // "A" is appended and the C press is lost.
                    if (KeyPressed(Keys.A))
                    {
                        return inputString + "A";
                    }

                    if (KeyPressed(Keys.B))
                    {
                        return inputString + "B";
                    }

                    if (KeyPressed(Keys.C))
                    {
                        return inputString + "C";
                    }

                    if (KeyPressed(Keys.D))
                    {
                        return inputString + "D";
                    }

                    if (KeyPressed(Keys.E))
                    {
                        return inputString + "E";
                    }

                    if (KeyPressed(Keys.F))
                    {
                        return inputString + "F";
                    }

                    if (KeyPressed(Keys.G))
                    {
                        return inputString + "G";
                    }

                    if (KeyPressed(Keys.H))
                    {
                        return inputString + "H";
                    }

                    if (KeyPressed(Keys.I))
                    {
                        return inputString + "I";
                    }

                    if (KeyPressed(Keys.J))
                    {
                        return inputString + "J";
                    }

                    if (KeyPressed(Keys.K))
                    {
                        return inputString + "K";
                    }

                    if (KeyPressed(Keys.L))
                    {
                        return inputString + "L";
                    }

                    if (KeyPressed(Keys.M))
                    {
                        return inputString + "M";
                    }

                    if (KeyPressed(Keys.N))
                    {
                        return inputString + "N";
                    }

                    if (KeyPressed(Keys.O))
                    {
                        return inputString + "O";
                    }

                    if (KeyPressed(Keys.P))
                    {
                        return inputString + "P";
                    }

                    if (KeyPressed(Keys.Q))
                    {
                        return inputString + "Q";
                    }

                    if (KeyPressed(Keys.R))
                    {
                        return inputString + "R";
                    }

                    if (KeyPressed(Keys.S))
                    {
                        return inputString + "S";
                    }

                    if (KeyPressed(Keys.T))
                    {
                        return inputString + "T";
                    }

                    if (KeyPressed(Keys.U))
                    {
                        return inputString + "U";
                    }

                    if (KeyPressed(Keys.V))
                    {
                        return inputString + "V";
                    }

                    if (KeyPressed(Keys.W))
                    {
                        return inputString + "W";
                    }

                    if (KeyPressed(Keys.X))
                    {
                        return inputString + "X";
                    }

                    if (KeyPressed(Keys.Y))
                    {
                        return inputString + "Y";
                    }

                    if (KeyPressed(Keys.Z))
                    {
                        return inputString + "Z";
                    }

                    // OemMinus gives an underscore with or without Shift, so both branches map it
                    // to the same character.
                    if (KeyPressed(Keys.OemMinus))
                    {
                        return inputString + "_";
                    }
                }
                else
                {
                    if (KeyPressed(Keys.A))
                    {
                        return inputString + "a";
                    }

                    if (KeyPressed(Keys.B))
                    {
                        return inputString + "b";
                    }

                    if (KeyPressed(Keys.C))
                    {
                        return inputString + "c";
                    }

                    if (KeyPressed(Keys.D))
                    {
                        return inputString + "d";
                    }

                    if (KeyPressed(Keys.E))
                    {
                        return inputString + "e";
                    }

                    if (KeyPressed(Keys.F))
                    {
                        return inputString + "f";
                    }

                    if (KeyPressed(Keys.G))
                    {
                        return inputString + "g";
                    }

                    if (KeyPressed(Keys.H))
                    {
                        return inputString + "h";
                    }

                    if (KeyPressed(Keys.I))
                    {
                        return inputString + "i";
                    }

                    if (KeyPressed(Keys.J))
                    {
                        return inputString + "j";
                    }

                    if (KeyPressed(Keys.K))
                    {
                        return inputString + "k";
                    }

                    if (KeyPressed(Keys.L))
                    {
                        return inputString + "l";
                    }

                    if (KeyPressed(Keys.M))
                    {
                        return inputString + "m";
                    }

                    if (KeyPressed(Keys.N))
                    {
                        return inputString + "n";
                    }

                    if (KeyPressed(Keys.O))
                    {
                        return inputString + "o";
                    }

                    if (KeyPressed(Keys.P))
                    {
                        return inputString + "p";
                    }

                    if (KeyPressed(Keys.Q))
                    {
                        return inputString + "q";
                    }

                    if (KeyPressed(Keys.R))
                    {
                        return inputString + "r";
                    }

                    if (KeyPressed(Keys.S))
                    {
                        return inputString + "s";
                    }

                    if (KeyPressed(Keys.T))
                    {
                        return inputString + "t";
                    }

                    if (KeyPressed(Keys.U))
                    {
                        return inputString + "u";
                    }

                    if (KeyPressed(Keys.V))
                    {
                        return inputString + "v";
                    }

                    if (KeyPressed(Keys.W))
                    {
                        return inputString + "w";
                    }

                    if (KeyPressed(Keys.X))
                    {
                        return inputString + "x";
                    }

                    if (KeyPressed(Keys.Y))
                    {
                        return inputString + "y";
                    }

                    if (KeyPressed(Keys.Z))
                    {
                        return inputString + "z";
                    }

                    if (KeyPressed(Keys.OemMinus))
                    {
                        return inputString + "_";
                    }

                    // The number row and the numpad map to the same digit. D0 to D9 are separate
                    // key codes from the letter D, so pressing D only matches the letter check
                    // above.
                    if (KeyPressed(Keys.D0) || KeyPressed(Keys.NumPad0))
                    {
                        return inputString + "0";
                    }

                    if (KeyPressed(Keys.D1) || KeyPressed(Keys.NumPad1))
                    {
                        return inputString + "1";
                    }

                    if (KeyPressed(Keys.D2) || KeyPressed(Keys.NumPad2))
                    {
                        return inputString + "2";
                    }

                    if (KeyPressed(Keys.D3) || KeyPressed(Keys.NumPad3))
                    {
                        return inputString + "3";
                    }

                    if (KeyPressed(Keys.D4) || KeyPressed(Keys.NumPad4))
                    {
                        return inputString + "4";
                    }

                    if (KeyPressed(Keys.D5) || KeyPressed(Keys.NumPad5))
                    {
                        return inputString + "5";
                    }

                    if (KeyPressed(Keys.D6) || KeyPressed(Keys.NumPad6))
                    {
                        return inputString + "6";
                    }

                    if (KeyPressed(Keys.D7) || KeyPressed(Keys.NumPad7))
                    {
                        return inputString + "7";
                    }

                    if (KeyPressed(Keys.D8) || KeyPressed(Keys.NumPad8))
                    {
                        return inputString + "8";
                    }

                    if (KeyPressed(Keys.D9) || KeyPressed(Keys.NumPad9))
                    {
                        return inputString + "9";
                    }
                }
            }

            // Reached only when no character was appended, either because none of the listed keys
            // was pressed or because the length cap was hit.
            if (KeyPressed(Keys.Back))
            {
                // An empty string is returned unchanged; otherwise the last character is dropped,
                // so "abc" becomes "ab".
                return inputString.Length == 0 ? inputString : inputString.Substring(0, inputString.Length - 1);
            }
            else if (KeyPressed(Keys.Enter))
            {
                // Enter changes the game mode and prints the explanation, but the name is returned
                // unchanged through the base method, so the caller still receives the finished
                // string in the same call.
                Main.main.currentMode = Main.GameMode.Starting;
                Main.main.PrintExplanation();
            }

            // The base method returns its argument as it is, so this call means no change to the
            // text.
            return base.GetTextEntry(inputString);
        }

        /// <summary>
        /// See if the player pressed an "action" key. Action here means the throwing and spinning actions
        /// </summary>
        /// <returns>Whether or not an action has been pressed</returns>
        public override bool PressedAction()
        {
            // Any of four keys counts, and each must be a fresh press, so holding one down
            // triggers a single action. Z and W are also letters in GetTextEntry, and W and Up sit
            // beside A/D and Left/Right used for rotation.
            if (KeyPressed(Keys.Z))
            {
                return true;
            }
            else if (KeyPressed(Keys.Space))
            {
                return true;
            }
            else if (KeyPressed(Keys.Up))
            {
                return true;
            }
            else if (KeyPressed(Keys.W))
            {
                return true;
            }
            
            // False when none of the four keys went down since the last refresh, including when
            // one of them is only being held.
            return false;
        }
    }
}
