namespace VBXSE
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A text in the engine's font. It stays put on the screen unless positionLocked is set false.
    /// </summary>
    public class GText : GObject
    {
        public string text;
        public Color color = Color.White;

        public GText(string text, Vector2 position)
        {
            this.text = text;
            this.position = position;
            positionLocked = true;
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenPosition)
        {
            spriteBatch.DrawString(SpriteEngine.spriteFont, text, screenPosition, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }
}
