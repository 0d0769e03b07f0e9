namespace CoinDiver.Particles
{
    using Microsoft.Xna.Framework;
    using VBXSE;

    /// <summary>
    /// Base of the particles: a sprite or text that moves on its own and is erased from the
    /// sprite engine when its time runs out
    /// </summary>
    public class Particle
    {
        /// <summary>
        /// The sprite or text that this particle shows
        /// </summary>
        public GObject gobject = null;

        /// <summary>
        /// Lifetime left, in ms. A subclass that sets none keeps the particle about a second.
        /// </summary>
        public float timeUntilDeletion = 1000f;

        /// <summary>
        /// Movement in pixels per second
        /// </summary>
        private Vector2 movement = Vector2.Zero;

        public void SetMovement(float x, float y)
        {
            movement = new Vector2(x, y);
        }

        /// <summary>
        /// Moves the particle and counts its lifetime down
        /// </summary>
        /// <param name="milliseconds">Time since the last frame</param>
        /// <returns>True when the particle has run out and was erased, so the caller drops it</returns>
        public bool Update(float milliseconds)
        {
            gobject.position += movement * (milliseconds / 1000f);
            timeUntilDeletion -= milliseconds;
            if (timeUntilDeletion > 0f)
            {
                return false;
            }

            SpriteEngine.EraseGObject(gobject);
            return true;
        }
    }
}
