namespace CoinDiver.Particles
{
    using VBXSE;

    /// <summary>
    /// This class holds the data and functionality for creating a particle that
    /// expands outwards in a ring-like fashion
    /// </summary>
    public class RingParticle : Particle
    {
        /// <summary>
        /// Create the ring effect
        /// </summary>
        /// <param name="x">X position of the starting point</param>
        /// <param name="y">Y position of the starting point</param>
        public RingParticle(int x, int y)
        {
            Sprite ring = SpriteEngine.CreateMultiSprite(new string[] { "ring1", "ring2", "ring3", "ring4" }, x, y, 1f);
            // The frame count of 4 matches the four ring sprite names above.
            Animation anim = new Animation("anim", "ring1", 4, 75.0f);
            ring.AddAnimation("anim", anim);
            ring.ChangeAnimation("anim");
            gobject = ring;
            // Lifetime equals one full play of the animation: 4 frames × 75 ms = 300 ms. The ring
            // is removed as its last frame ends.
            timeUntilDeletion = anim.numberOfFrames * anim.msPerFrame;
        }
    }
}
