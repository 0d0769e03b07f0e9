namespace CoinDiver.Particles
{
    using Microsoft.Xna.Framework;
    using VBXSE;

    /// <summary>
    /// This class contains data and functionality for displaying text
    /// </summary>
    public class TextParticle : Particle
    {
        /// <summary>
        /// Creates a text sprite at the given position with the given color
        /// </summary>
        /// <param name="x">X position of the starting location</param>
        /// <param name="y">Y position of the starting location</param>
        /// <param name="text">The text to display</param>
        /// <param name="color">The color of the text</param>
        public TextParticle(int x, int y, string text, Color color)
        {
            // The sprite is created at the given position, then recolored and stored in gobject
            // for the base particle.
            GText textSprite = SpriteEngine.CreateGText(text, x, y);
            textSprite.color = color;
            textSprite.positionLocked = false;
            gobject = textSprite;
        }
    }
}
