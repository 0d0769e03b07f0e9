/*
 * Keeps the game's shared drawing state and a list of every object made by its Create methods.
 * Initialize creates the GraphicsDeviceManager, so it must come before LoadContent, which needs
 * game.GraphicsDevice to build the SpriteBatch and the textures. Sprite.GetImage and GText.Draw
 * then read the static textures and font. Each frame, Update passes the elapsed milliseconds to
 * every registered object. DrawGObjects draws one depth band, shifting world objects by the camera
 * offset and leaving screen-locked ones where they are. An object stays updated and drawn until
 * EraseGObject removes it.
 */
namespace VBXSE
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The sprite engine: owns the graphics, the font and the textures, and updates and draws every
    /// Sprite and GText that it created, by depth.
    /// </summary>
    public static class SpriteEngine
    {
        public static GraphicsDeviceManager graphics = null;
        public static SpriteBatch spriteBatch = null;
        public static SpriteFont spriteFont = null;
        public static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        /// <summary>
        /// The world point drawn at the screen's top-left corner.
        /// </summary>
        public static float cameraOffsetX = 0f, cameraOffsetY = 0f;

        /// <summary>
        /// Message lines drawn on top of everything by DrawLog.
        /// </summary>
        public static List<string> log = new List<string>();

        private static Game game = null;
        private static List<GObject> gobjects = new List<GObject>();

        public static void Initialize(Game game, int width, int height)
        {
            SpriteEngine.game = game;
            graphics = new GraphicsDeviceManager(game);
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
        }

        /// <summary>
        /// Loads the font, and every PNG in Content/Textures beside the program, keyed by file name
        /// without extension.
        /// </summary>
        public static void LoadContent()
        {
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
            spriteFont = game.Content.Load<SpriteFont>("Font");

            string folder = Path.Combine(AppContext.BaseDirectory, game.Content.RootDirectory, "Textures");
            foreach (string file in Directory.GetFiles(folder, "*.png"))
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    // The keys are file names without their extension, so a texture name such as
                    // coin1 matches coin1.png. Assigning through the indexer means a key loaded
                    // again is overwritten instead of throwing.
                    textures[Path.GetFileNameWithoutExtension(file)] = Texture2D.FromStream(game.GraphicsDevice, stream);
                }
            }
        }

        public static void Update(GameTime gameTime)
        {
            float milliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Nothing may create or erase objects from inside a GObject.Update called here,
            // because changing the list during the foreach throws InvalidOperationException.
            foreach (GObject gobject in gobjects)
            {
                gobject.Update(milliseconds);
            }
        }

        /// <summary>
        /// Draws each enabled object whose depth lies in [minDepth, maxDepth], larger depth first.
        /// </summary>
        public static void DrawGObjects(float minDepth, float maxDepth)
        {
            spriteBatch.Begin();
            // OrderByDescending is a stable sort, so objects of equal depth draw in creation
            // order, with later ones on top. A disabled object is skipped but keeps its place in
            // the list.
            foreach (GObject gobject in gobjects.Where(o => o.enabled && o.depth >= minDepth && o.depth <= maxDepth).OrderByDescending(o => o.depth))
            {
                Vector2 screenPosition = gobject.position;
                // For example, a world object at (500, 300) with the camera at (320, 200) is drawn
                // at (180, 100).
                if (!gobject.positionLocked) screenPosition -= new Vector2(cameraOffsetX, cameraOffsetY);
                gobject.Draw(spriteBatch, screenPosition);
            }
            spriteBatch.End();
        }

        public static void DrawLog()
        {
            // Skips the Begin and End pair when there is nothing to show.
            if (log.Count == 0) return;
            spriteBatch.Begin();
            spriteBatch.DrawString(spriteFont, string.Join("\n", log), new Vector2(5, 5), Color.White);
            spriteBatch.End();
        }

        public static Sprite CreateSprite(string texture, Vector2 position)
        {
            return Register(new Sprite(new string[] { texture }, position, 1f));
        }

        public static Sprite CreateSprite(string texture, int x, int y, float scale)
        {
            return Register(new Sprite(new string[] { texture }, new Vector2(x, y), scale));
        }

        public static Sprite CreateMultiSprite(string[] textures, int x, int y, float scale)
        {
            return Register(new Sprite(textures, new Vector2(x, y), scale));
        }

        public static GText CreateGText(string text, int x, int y)
        {
            return Register(new GText(text, new Vector2(x, y)));
        }

        public static void EraseGObject(GObject gobject)
        {
            // Removes the first matching entry; an object that isn't in the list leaves it
            // unchanged.
            gobjects.Remove(gobject);
        }

        public static void SetFullScreen(bool fullScreen)
        {
            graphics.IsFullScreen = fullScreen;
            // The new IsFullScreen value only takes effect once ApplyChanges runs.
            graphics.ApplyChanges();
        }

        public static void ToggleFullscreen()
        {
            SetFullScreen(!graphics.IsFullScreen);
        }

        /// <summary>
        /// Generic so that each Create method hands back its own type, Sprite or GText, after
        /// adding it to the list of drawn objects.
        /// </summary>
        private static T Register<T>(T gobject) where T : GObject
        {
            gobjects.Add(gobject);
            return gobject;
        }
    }
}
