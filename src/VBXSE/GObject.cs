namespace VBXSE
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Base of everything the sprite engine updates and draws: a Sprite or a GText.
    /// </summary>
    public abstract class GObject
    {
        /// <summary>
        /// Top-left corner, in the world, or on the screen when positionLocked is true.
        /// </summary>
        public Vector2 position;

        /// <summary>
        /// Larger depths are drawn first, further back.
        /// </summary>
        public float depth = 0f;
        public bool enabled = true;
        public bool positionLocked = false;
        public float scale = 1f;

        public void SetX(float x)
        {
            position.X = x;
        }

        public void SetY(float y)
        {
            position.Y = y;
        }

        /// <summary>
        /// Called by the engine each frame.
        /// </summary>
        public virtual void Update(float milliseconds)
        {
        }

        /// <summary>
        /// Draws the object with its top-left corner at the given point on the screen.
        /// </summary>
        public abstract void Draw(SpriteBatch spriteBatch, Vector2 screenPosition);
    }
}
