namespace CoinDiver
{
    using System;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Direction and rectangle helpers for the game
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The unit direction of a rotation as the sprite shows it: 0 points up, PI/2 right, PI down
        /// </summary>
        public static Vector2 RadiansToXY(float radians)
        {
            return new Vector2((float)Math.Sin(radians), -(float)Math.Cos(radians));
        }

        /// <summary>
        /// Whether two rectangles (top-left corner and size) overlap
        /// </summary>
        public static bool CheckCollision(float x1, float y1, float w1, float h1, float x2, float y2, float w2, float h2)
        {
            Vector2 overlap = CalculateCollision(x1, y1, w1, h1, x2, y2, w2, h2);
            return overlap.X > 0 && overlap.Y > 0;
        }

        /// <summary>
        /// How far two rectangles overlap along X and along Y; zero or less on an axis where they don't
        /// </summary>
        public static Vector2 CalculateCollision(float x1, float y1, float w1, float h1, float x2, float y2, float w2, float h2)
        {
            return new Vector2(Math.Min(x1 + w1, x2 + w2) - Math.Max(x1, x2), Math.Min(y1 + h1, y2 + h2) - Math.Max(y1, y2));
        }
    }
}
