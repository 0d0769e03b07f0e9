/*
 * Drives the one Main shared through GameFixture along its real update path, one 16 ms frame at a
 * time, and checks the result of each kind of play. Every test gets a fresh ScriptedInput and most
 * rebuild a dive with DiveInOpenWater, because all tests in the collection share Main's state and
 * the sprite engine's state and run one after another. Any shared value a test changes, such as
 * canSave, serverAddress, airLossPerSecond or fullscreen, is set back before the test ends.
 */
namespace CoinDiver.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using CoinDiver.Particles;
    using HighScoreServer;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using VBXSE;
    using Xunit;
    using KeyboardInput = CoinDiver.KeyboardInput;

    /// <summary>
    /// One test for each job of the game, through Main as the program joins it.
    /// </summary>
    [Collection("Game")]
    public class JobTests
    {
        /// <summary>
        /// 16 ms is about 60 frames a second, and every timing expectation below is counted in
        /// these frames.
        /// </summary>
        const float frame = 16f;
        /// <summary>
        /// A previous frame with no keys held, so every key in the current frame counts as freshly
        /// pressed.
        /// </summary>
        static readonly Keys[] none = new Keys[0];
        Main main;
        /// <summary>
        /// xUnit builds a new class instance for each test, so no pending action or rotation
        /// carries over from one test to the next.
        /// </summary>
        ScriptedInput input = new ScriptedInput();

        public JobTests(GameFixture fixture)
        {
            main = fixture.main;
            main.input = input;
        }

        void Frames(int count)
        {
            // Calls DoUpdateStuff directly with a fixed step instead of going through Run, so the
            // results don't depend on real time.
            for (int i = 0; i < count; i++) main.DoUpdateStuff(frame);
        }

        /// <summary>
        /// A dive started as R starts it, then cleared of the level's coins and put on an open
        /// 30 by 30 map, with the diver still at (x, y).
        /// </summary>
        void DiveInOpenWater(float x, float y)
        {
            main.NewGame();
            main.Reset();
            // Every cell of a fresh array holds the enum's default value, which these tests treat
            // as open water. Cells are indexed [column, row] over 32-pixel tiles, so tiles[10, 10]
            // lies under (320, 320).
            main.tiles = new Main.TileType[30, 30];
            main.playerX = x;
            main.playerY = y;
            // Starts the diver at rest whatever the previous test left.
            main.velocityTotal = 0f;
        }

        void ExplanationScreenWithActionPressed()
        {
            main.Reset();
            main.PrintExplanation();
            main.currentMode = Main.GameMode.Starting;
            // ScriptedInput clears action once it is read, so only the next frame sees the press.
            input.action = true;
        }

        /// <summary>
        /// A KeyboardInput whose last frame held the keys before and whose current one holds now.
        /// </summary>
        static KeyboardInput Pressed(Keys[] before, params Keys[] now)
        {
            KeyboardInput keyboard = new KeyboardInput();
            // Reflection writes the private keyboard states. A key counts as fresh when it is in
            // newState but not in oldState.
            typeof(KeyboardInput).GetField("oldState", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(keyboard, new KeyboardState(before));
            typeof(KeyboardInput).GetField("newState", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(keyboard, new KeyboardState(now));
            return keyboard;
        }

        [Fact]
        public void StartOpensTheWindowAndReadsOrCreatesTheSaveFile()
        {
            // The fixture has already run one frame, so the window and back buffer show
            // Initialize's settings.
            Assert.Equal("Coin Diver (v2)", main.Window.Title);
            Assert.Equal(1280, main.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(720, main.GraphicsDevice.PresentationParameters.BackBufferHeight);

            File.Delete("save.dat");
            main.InitializeGame();
            Assert.Equal("", File.ReadAllText("save.dat"));
            Assert.Equal(Main.GameMode.NameEntry, main.currentMode);
            Assert.Equal("Coin Diver", main.titleText.text);

            // The name Ann=B checks that only the first '=' splits key from value.
            File.WriteAllText("save.dat", "name=Ann=B\nscore=42\nfullscreen=false\n");
            main.InitializeGame();
            Assert.Equal("Ann=B", main.playerName);
            Assert.Equal(42, main.highScore);
            Assert.True(main.explanationText.enabled);
            Assert.True(main.canSave);

            File.WriteAllText("save.dat", "score=lots\n");
            main.InitializeGame();
            Assert.False(main.canSave);
            // Puts back the flag that the unreadable score cleared, because Main is shared.
            main.canSave = true;
        }

        [Fact]
        public void NameEntryTakesFreshKeysUpToFiftyCharactersAndEnterShowsTheExplanation()
        {
            Assert.Equal("ab", Pressed(none, Keys.B).GetTextEntry("a"));
            // A key held in both frames is not fresh, so nothing is added.
            Assert.Equal("a", Pressed(new[] { Keys.B }, Keys.B).GetTextEntry("a"));
            Assert.Equal("aB", Pressed(none, Keys.LeftShift, Keys.B).GetTextEntry("a"));
            Assert.Equal("a7", Pressed(none, Keys.D7).GetTextEntry("a"));
            Assert.Equal("a7", Pressed(none, Keys.NumPad7).GetTextEntry("a"));
            Assert.Equal("a_", Pressed(none, Keys.OemMinus).GetTextEntry("a"));
            Assert.Equal("a", Pressed(none, Keys.Back).GetTextEntry("ab"));
            Assert.Equal("", Pressed(none, Keys.Back).GetTextEntry(""));
            string full = new string('x', 50);
            // At 50 characters, further letters are ignored.
            Assert.Equal(full, Pressed(none, Keys.A).GetTextEntry(full));

            main.currentMode = Main.GameMode.NameEntry;
            // Enter leaves the name unchanged but moves on to the explanation screen.
            Assert.Equal("Ann", Pressed(none, Keys.Enter).GetTextEntry("Ann"));
            Assert.Equal(Main.GameMode.Starting, main.currentMode);
            Assert.True(main.explanationText.enabled);
        }

        [Fact]
        public void ActionOnTheExplanationStartsADiveThatSinksFromTheSurface()
        {
            ExplanationScreenWithActionPressed();
            main.DoUpdateStuff(frame);

            Assert.Equal(Main.GameMode.Default, main.currentMode);
            Assert.Equal(440, main.tiles.GetLength(0));
            Assert.Equal(100, main.tiles.GetLength(1));
            Assert.NotEmpty(main.coins);
            Assert.NotEmpty(main.greencoins);
            Assert.False(main.titleText.enabled);
            Assert.True(main.playerSprite.enabled && main.airText.enabled && main.scoreText.enabled && main.tempText.enabled);
            Assert.Equal(64f, main.playerY);

            // With no key held, the diver sinks through two yellow coins and a green one into air.
            Frames(300);
            // The sums fit a yellow coin scoring 3 plus the combo and a green one 6 plus the
            // combo: 3 at combo 0, 4 at combo 1, 8 at combo 2. Reaching air then sets the combo
            // back to 0.
            Assert.Equal(3 + 4 + 8, main.score);
            Assert.Equal(0, main.combo);
            // Air must end strictly above a full tank minus 300 frames of loss, which holds only
            // because the air reached has refilled some of it.
            Assert.True(main.airLeft > 1f - 300 * frame / 1000f * main.airLossPerSecond);
        }

        [Fact]
        public void SwimmingRotatesGainsSpeedWithinLimitsAndWallsStopOneAxis()
        {
            DiveInOpenWater(320f, 320f);
            input.rotation = 1f;
            input.action = true;
            main.DoUpdateStuff(frame);
            input.rotation = 0f;
            // The diver starts at PI, pointing down as Utils.RadiansToXY reads it, and an input of
            // 1 turns it by 1 × 16/1000 radians in one frame.
            Assert.Equal((float)Math.PI + frame / 1000f, main.playerRotation, 4);
            // The stroke sets the speed to 100, and one frame of drag at 0.2 per second leaves 100
            // × (1 − 0.2 × 0.016) = 99.68.
            Assert.Equal(100f * (1f - 0.2f * frame / 1000f), main.velocityTotal, 2);
            Assert.Same(SpriteEngine.textures["playerswim"], main.playerSprite.GetImage());
            // The camera follows the sprite: its X plus 12, minus 640, which is half the
            // 1280-pixel width.
            Assert.Equal(main.playerSprite.position.X + 12f - 640f, SpriteEngine.cameraOffsetX);

            main.velocityTotal = 900f;
            main.DoUpdateStuff(frame);
            Assert.True(main.velocityTotal <= main.maxVelocity);
            main.velocityTotal = 24f;
            main.DoUpdateStuff(frame);
            // A speed of 24 ends the frame at exactly zero.
            Assert.Equal(0f, main.velocityTotal);

            // Heading down and right into a block on the right: X stops, Y goes on, and the bump costs speed.
            main.tiles[12, 10] = Main.TileType.Block;
            // Places the diver 24 pixels left of the block's left edge at 384, in row 10 at Y 320.
            main.playerX = 12 * 32 - 24;
            main.playerY = 10 * 32;
            // 3PI/4 points down and to the right: RadiansToXY gives about (0.707, 0.707).
            main.playerRotation = 3 * (float)Math.PI / 4;
            main.velocityTotal = 200f;
            main.DoUpdateStuff(frame);
            Assert.Equal(12 * 32 - 24, main.playerX);
            Assert.True(main.playerY > 10 * 32);
            // Ends more than 1 below the 199.36 that drag alone would leave, so the bump takes
            // extra speed.
            Assert.True(main.velocityTotal < 200f * (1f - 0.2f * frame / 1000f) - 1f);
        }

        [Fact]
        public void ARingAppearsAtEachStrokeAndVanishesAfterItsAnimation()
        {
            DiveInOpenWater(320f, 320f);
            input.action = true;
            main.DoUpdateStuff(frame);
            Particle ring = Assert.IsType<RingParticle>(Assert.Single(main.particles));
            // The ring outlives the next 17 frames and is gone after the 18th.
            Frames(17);
            Assert.Single(main.particles);
            Frames(1);
            Assert.Empty(main.particles);
            // Reads the engine's private list to confirm that Particle.Update also erased the
            // sprite from the engine, not only from main.particles.
            List<GObject> drawn = (List<GObject>)typeof(SpriteEngine).GetField("gobjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.DoesNotContain(ring.gobject, drawn);
        }

        [Fact]
        public void CoinsScoreWithTheComboAndLeaveARisingTextThatVanishes()
        {
            DiveInOpenWater(320f, 320f);
            main.combo = 2;
            // The coin is placed at the diver's position, so the next frame collects it.
            main.coins.Add(SpriteEngine.CreateSprite("coin1", 320, 320, 1f));
            main.DoUpdateStuff(frame);
            // 3 plus combo 2 gives 5, and the combo rises to 3.
            Assert.Equal(5, main.score);
            Assert.Equal(3, main.combo);
            Assert.Empty(main.coins);
            GText text = (GText)Assert.Single(main.particles).gobject;
            Assert.Equal("+5", text.text);
            float y = text.position.Y;

            main.greencoins.Add(SpriteEngine.CreateSprite("greencoin1", 330, 330, 1f));
            main.DoUpdateStuff(frame);
            Assert.Equal(5 + 9, main.score);
            // A green coin at combo 3 scores 6 + 3 = 9, and the earlier "+5" text has moved up.
            Assert.True(text.position.Y < y);

            // A long combo: the coin sound's pitch stays in range.
            main.combo = 15;
            main.coins.Add(SpriteEngine.CreateSprite("coin1", 320, 320, 1f));
            main.DoUpdateStuff(frame);
            // Audio.CollectedCoin clamps a pitch of 15 × 0.1 = 1.5 down to 1, and the coin scores
            // 3 + 15 = 18.
            Assert.Equal(5 + 9 + 18, main.score);

            // 63 frames are 1008 ms, longer than a particle's default 1000 ms lifetime.
            Frames(63);
            Assert.Empty(main.particles);
        }

        [Fact]
        public void AirPocketsRefillAndBreakTheComboWhileDrowningOrColdEndTheDive()
        {
            DiveInOpenWater(320f, 320f);
            main.tiles[10, 10] = Main.TileType.AirPocket;
            main.airLeft = 0.5f;
            main.combo = 4;
            main.DoUpdateStuff(frame);
            Assert.True(main.airLeft > 0.5f);
            Assert.Equal(0, main.combo);

            // X 100 lies in tile column 3, away from the air pocket, so these air values aren't
            // refilled.
            main.playerX = 100f;
            main.airLeft = 0.29f;
            main.temperatureLeft = 0.29f;
            main.DoUpdateStuff(frame);
            Assert.Equal(Color.Red, main.airText.color);
            Assert.Equal(Color.Red, main.tempText.color);

            // So little air is left that one frame uses it up.
            main.airLeft = 0.0001f;
            main.DoUpdateStuff(frame);
            Assert.Equal(Main.GameMode.GameOver, main.currentMode);
            Assert.Equal("YOU HAVE DROWNED!", main.centerText.text);
            Assert.True(main.contrastLayer.enabled);
            Assert.True(main.backgroundColor.R == main.backgroundColor.G && main.backgroundColor.G == main.backgroundColor.B);
            float y = main.playerY;
            Frames(30);
            // After drowning, the diver's body rises.
            Assert.True(main.playerY < y);

            DiveInOpenWater(320f, 320f);
            main.temperatureLeft = 0.00001f;
            main.DoUpdateStuff(frame);
            Assert.Equal(Main.GameMode.GameOver, main.currentMode);
            Assert.Equal("YOU HAVE DIED OF HYPOTHERMIA!", main.centerText.text);
        }

        [Fact]
        public void SurfacingDoublesTheScoreAndFinishes()
        {
            // Y −1 is above the surface, so the first frame ends the dive.
            DiveInOpenWater(320f, -1f);
            main.score = 10;
            main.DoUpdateStuff(frame);
            Assert.Equal(Main.GameMode.Finished, main.currentMode);
            Assert.Equal(20, main.score);
            Assert.Equal("You have surfaced with 10 x 2 = 20 points! Congratulations!", main.centerText.text);
            Assert.Equal("Final score: 20", main.finalScoreText.text);
        }

        [Fact]
        public void TheEndScreenTellsARecordFromAPersonalBestAndSavesOnlyWhenItCan()
        {
            DiveInOpenWater(320f, 320f);
            main.playerName = "Ann";
            main.highScore = 5;
            main.score = 9;
            main.FinishGame(Main.Fate.Survived);
            Assert.Equal("NEW RECORD! (Previous best: 5)", main.highScoreText.text);
            Assert.Equal(new[] { "name=Ann", "score=9", "fullscreen=false" }, File.ReadAllLines("save.dat"));
            Assert.True(main.pressToRestartText.enabled);

            // The same score a second time counts as a personal best, not a record.
            main.FinishGame(Main.Fate.Survived);
            Assert.Equal("Personal best: 9", main.highScoreText.text);

            main.canSave = false;
            main.score = 30;
            main.FinishGame(Main.Fate.Survived);
            main.canSave = true;
            Assert.EndsWith("[Save error. Please restart the game.]", main.highScoreText.text);
            // While saving isn't possible the file keeps the earlier 9, and the end screen says
            // so.
            Assert.Contains("score=9", File.ReadAllLines("save.dat"));
        }

        [Fact]
        public void FinishedGamesReachTheScoreServerAndTheEndScreenShowsItsList()
        {
            string unreachable = OnlineHighScores.serverAddress;
            // A fresh free port keeps this server apart from the address the fixture left
            // unreachable.
            OnlineHighScores.serverAddress = "http://localhost:" + GameFixture.FreePort() + "/";
            ScoreServer server = new ScoreServer(OnlineHighScores.serverAddress);
            server.Start();
            try
            {
                DiveInOpenWater(320f, 320f);
                main.playerName = "Drowner";
                main.score = 7;
                main.airLeft = 0.0001f;
                main.DoUpdateStuff(frame);

                DiveInOpenWater(320f, -1f);
                main.playerName = "Surfacer";
                main.score = 10;
                main.DoUpdateStuff(frame);
                // GetScores ranks and formats the server's lines: the surfaced 10, doubled to 20,
                // comes ahead of the drowned 7.
                Assert.Equal("Online high scores:\n1. Surfacer - 20\n2. Drowner - 7", main.onlineScoresText.text);
            }
            finally
            {
                server.Stop();
                // Sets the address back even when an assertion fails, so later finished games
                // don't reach this server.
                OnlineHighScores.serverAddress = unreachable;
            }

            main.FinishGame(Main.Fate.Survived);
            // With the server stopped, the end screen falls back to the notice.
            Assert.Equal("Online high scores:\nThe online high scores could not be loaded.", main.onlineScoresText.text);
            Assert.True(main.pressToRestartText.enabled);
        }

        [Fact]
        public void DefaultKeysToggleFullscreenIntoTheSaveFileAndRestartTheDive()
        {
            Pressed(none, Keys.F).HandleDefaultInput();
            Assert.True(SpriteEngine.graphics.IsFullScreen);
            main.PerformSave();
            Assert.Contains("fullscreen=true", File.ReadAllLines("save.dat"));
            // Alt held in both frames with Enter fresh switches fullscreen back off.
            Pressed(new[] { Keys.LeftAlt }, Keys.LeftAlt, Keys.Enter).HandleDefaultInput();
            Assert.False(SpriteEngine.graphics.IsFullScreen);

            DiveInOpenWater(320f, 320f);
            main.score = 50;
            main.currentMode = Main.GameMode.GameOver;
            // R during GameOver starts a new dive: score 0, diver back at Y 64.
            Pressed(none, Keys.R).HandleDefaultInput();
            Assert.Equal(Main.GameMode.Default, main.currentMode);
            Assert.Equal(0, main.score);
            Assert.Equal(64f, main.playerY);
        }

        [Fact]
        public void AWholeDiveWithSoundRunsFromStartToGameOver()
        {
            ExplanationScreenWithActionPressed();
            // At 1 per second a full tank lasts 1000 ms, so 80 frames (1280 ms) are sure to end
            // the dive. The finally block then puts back the usual 0.04.
            main.airLossPerSecond = 1f;
            try
            {
                Frames(80);
            }
            finally
            {
                main.airLossPerSecond = 0.04f;
            }
            Assert.Equal(Main.GameMode.GameOver, main.currentMode);
        }
    }
}
