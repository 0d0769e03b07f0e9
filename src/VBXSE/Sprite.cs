/*
 * Draws one image, rotated about its centre, that can cycle through named animations. Update adds
 * the elapsed milliseconds to a timer and moves currentFrame on once per msPerFrame, wrapping at
 * numberOfFrames. GetImage turns that frame into a texture by finding the animation's firstFrame
 * in textureNames and counting on from it. It then reads SpriteEngine.textures, so
 * SpriteEngine.LoadContent must have run before a sprite is drawn.
 */
namespace VBXSE
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// An image from the engine's textures, rotated about its centre, with named animations over
    /// its list of textures.
    /// </summary>
    public class Sprite : GObject
    {
        public float rotation = 0f;

        private string[] textureNames;
        private Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        private Animation currentAnimation = null;
        private int currentFrame = 0;
        private float frameTimer = 0f;

        public Sprite(string[] textureNames, Vector2 position, float scale)
        {
            this.textureNames = textureNames;
            this.position = position;
            this.scale = scale;
        }

        public void AddAnimation(string name, Animation animation)
        {
            // A second animation added under the same name replaces the first.
            animations[name] = animation;
        }

        /// <summary>
        /// Starts the named animation from its first frame.
        /// </summary>
        public void ChangeAnimation(string name)
        {
            // An unknown name throws KeyNotFoundException, and naming the animation already
            // running restarts it from its first frame.
            currentAnimation = animations[name];
            currentFrame = 0;
            frameTimer = 0f;
        }

        /// <summary>
        /// The current frame's texture; before any animation, the first texture.
        /// </summary>
        public Texture2D GetImage()
        {
            if (currentAnimation == null) return SpriteEngine.textures[textureNames[0]];
            int first = Array.IndexOf(textureNames, currentAnimation.firstFrame);
            return SpriteEngine.textures[textureNames[first + currentFrame]];
        }

        public override void Update(float milliseconds)
        {
            if (currentAnimation == null) return;
            frameTimer += milliseconds;
            // The loop keeps the leftover time, so a long frame can skip several frames. At 100 ms
            // per frame, a timer of 90 plus 120 ms steps twice and keeps 10; with three frames,
            // frame 1 goes to 2 and then wraps to 0.
            while (frameTimer >= currentAnimation.msPerFrame)
            {
                frameTimer -= currentAnimation.msPerFrame;
                currentFrame = (currentFrame + 1) % currentAnimation.numberOfFrames;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenPosition)
        {
            Texture2D image = GetImage();
            // SpriteBatch scales the origin along with the image, so adding origin × scale keeps
            // the unrotated top-left corner at screenPosition. A 24 by 32 image at scale 2 has
            // origin (12, 16) and is placed 24 and 32 pixels further on.
            Vector2 origin = new Vector2(image.Width / 2f, image.Height / 2f);
            spriteBatch.Draw(image, screenPosition + origin * scale, null, Color.White, rotation, origin, scale, SpriteEffects.None, 0f);
        }
    }
}
