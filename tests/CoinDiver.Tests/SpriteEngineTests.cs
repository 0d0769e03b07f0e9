/*
 * Tests the static sprite engine and the level loader through the Main shared by the game fixture.
 * Sprites go into the engine's global tables, so each test erases the ones it made. Animation
 * frames advance by feeding elapsed time to the engine's update. Drawing is checked by rendering
 * depth ranges into an off-screen target and reading the pixels back. Levels are checked by
 * loading a small coloured texture as a map.
 */
namespace CoinDiver.Tests
{
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using VBXSE;
    using Xunit;

    /// <summary>
    /// The sprite engine's rules that every screen rests on, and the level's colour mapping.
    /// </summary>
    [Collection("Game")]
    public class SpriteEngineTests
    {
        /// <summary>
        /// Game instance shared through the fixture; tests reset it before relying on its level
        /// state.
        /// </summary>
        Main main;

        public SpriteEngineTests(GameFixture fixture)
        {
            main = fixture.main;
        }

        /// <summary>
        /// Only elapsed time is given and total time stays zero, so frame changes depend on the
        /// summed elapsed milliseconds alone.
        /// </summary>
        static void Advance(float milliseconds)
        {
            SpriteEngine.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds)));
        }

        [Fact]
        public void AnimationsStepThroughTheirFramesAndLoop()
        {
            Sprite coin = SpriteEngine.CreateMultiSprite(new string[] { "coin1", "coin2", "coin3" }, 0, 0, 1f);
            Assert.Same(SpriteEngine.textures["coin1"], coin.GetImage());
            // The animation starts at coin2 and spans two frames, coin2 and coin3, each held for
            // 100 ms.
            coin.AddAnimation("anim", new Animation("anim", "coin2", 2, 100f));
            coin.ChangeAnimation("anim");
            Assert.Same(SpriteEngine.textures["coin2"], coin.GetImage());
            Advance(99f);
            Assert.Same(SpriteEngine.textures["coin2"], coin.GetImage());
            // 99 + 1 = 100 ms reaches the frame length, so the frame steps to coin3.
            Advance(1f);
            Assert.Same(SpriteEngine.textures["coin3"], coin.GetImage());
            // Another 100 ms passes the last frame, so the animation loops back to coin2.
            Advance(100f);
            Assert.Same(SpriteEngine.textures["coin2"], coin.GetImage());
            SpriteEngine.EraseGObject(coin);
        }

        [Fact]
        public void LargerDepthsDrawFirstEachPassDrawsItsOwnRangeAndErasedObjectsAreGone()
        {
            main.Reset();
            // World objects are moved far out of view; the test's own are locked to the screen, but one.
            SpriteEngine.cameraOffsetX = -5000f;
            SpriteEngine.cameraOffsetY = -5000f;
            Sprite surface = SpriteEngine.CreateSprite("surface", 1000, 300, 1f);
            surface.depth = 2000f;
            Sprite coin = SpriteEngine.CreateSprite("coin1", 1000, 300, 1f);
            coin.depth = 5f;
            Sprite block = SpriteEngine.CreateSprite("block", 1000, 300, 1f);
            // With the camera offset of -5000 this unlocked brick appears on screen at x 1100, y
            // 300, beside the locked sprites.
            Sprite brick = SpriteEngine.CreateSprite("brick", 1100 - 5000, 300 - 5000, 1f);
            foreach (Sprite locked in new[] { surface, coin, block }) locked.positionLocked = true;

            GraphicsDevice device = main.GraphicsDevice;
            RenderTarget2D target = new RenderTarget2D(device, 1280, 720);
            // Renders only sprites whose depth falls in the range min to max, then returns the
            // target's pixels row by row.
            Func<float, float, Color[]> draw = (min, max) =>
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                SpriteEngine.DrawGObjects(min, max);
                device.SetRenderTarget(null);
                Color[] pixels = new Color[1280 * 720];
                target.GetData(pixels);
                return pixels;
            };
            // The top-left pixel of a sprite's texture is taken as the colour it draws with.
            Func<Sprite, Color> colour = sprite =>
            {
                Color[] one = new Color[1];
                sprite.GetImage().GetData(0, new Rectangle(0, 0, 1, 1), one, 0, 1);
                return one[0];
            };
            // Each index is row * 1280 + column. "at" lies inside all three stacked sprites,
            // "beside" lies inside surface only, and "world" lies inside the brick.
            int at = 305 * 1280 + 1005, beside = 305 * 1280 + 1050, world = 305 * 1280 + 1105;

            // The back pass holds surface and coin. Coin at depth 5 draws after surface at depth
            // 2000, so coin shows on top.
            Color[] back = draw(0.0002f, float.MaxValue);
            Assert.Equal(colour(coin), back[at]);
            Assert.Equal(colour(surface), back[beside]);
            // The front pass leaves out surface and coin, so block shows at the stacked point and
            // nothing shows beside it.
            Color[] front = draw(float.MinValue, 0.0001f);
            Assert.Equal(colour(block), front[at]);
            Assert.Equal(Color.Transparent, front[beside]);
            Assert.Equal(colour(brick), front[world]);

            SpriteEngine.EraseGObject(block);
            Assert.Equal(Color.Transparent, draw(float.MinValue, 0.0001f)[at]);

            foreach (Sprite sprite in new[] { surface, coin, brick }) SpriteEngine.EraseGObject(sprite);
            target.Dispose();
        }

        [Fact]
        public void LoadLevelMapsExactOpaqueColoursToTilesAndCoins()
        {
            Texture2D map = new Texture2D(main.GraphicsDevice, 8, 1);
            // Each pixel x becomes tile x. Yellow and main.green place coins, while
            // half-transparent black and (0, 128, 0) are expected to map to nothing.
            map.SetData(new[] { Color.Black, Color.Blue, Color.Cyan, Color.Yellow, main.green, Color.Gray, new Color(0, 0, 0, 128), new Color(0, 128, 0) });
            SpriteEngine.textures["maptest"] = map;
            main.Reset();
            main.LoadLevel("maptest");
            // The map is needed only while loading, and removing its key keeps it out of later
            // lookups.
            SpriteEngine.textures.Remove("maptest");

            Main.TileType[] expected = { Main.TileType.Block, Main.TileType.AirPocketDecoration, Main.TileType.AirPocket, Main.TileType.None, Main.TileType.None, Main.TileType.Brick, Main.TileType.None, Main.TileType.None };
            Assert.Equal(expected, Enumerable.Range(0, 8).Select(x => main.tiles[x, 0]));
            // A coin sits 9 pixels right and 2 down inside its tile, so yellow at x 3 gives 3 * 32
            // + 9 = 105.
            Assert.Equal(new Vector2(3 * 32 + 9, 2), Assert.Single(main.coins).position);
            Assert.Equal(new Vector2(4 * 32 + 9, 2), Assert.Single(main.greencoins).position);
            // Clears the loaded level so the next test starts without these tiles and coins.
            main.Reset();
            map.Dispose();
        }
    }
}
