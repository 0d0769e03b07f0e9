/*
 * Runs a diving game on a tile grid. LoadContent loads the engine content and audio, then
 * InitializeGame reads save.dat, builds the persistent sprites and texts hidden, and opens either
 * the name prompt or the explanation screen. Each frame, Update calls DoUpdateStuff, which moves
 * the player through the grid that LoadLevel builds from a level texture's pixel colors, resolves
 * collisions, collects coins, drains air and temperature, and switches currentMode. Draw clears to
 * backgroundColor and draws engine objects in two depth bands, one before and one after the tiles
 * that DoDrawStuff draws around the player. Surfacing and drowning or freezing both end in
 * FinishGame, which updates the record, calls PerformSave and submits to OnlineHighScores, with
 * all state shared through public fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using VBXSE;
using CoinDiver.Particles;

namespace CoinDiver
{
    /// <summary>
    /// Single game class whose fields hold all the state shared by the update, draw, level-loading
    /// and end-of-game methods.
    /// </summary>
    public class Main : Game
    {
        /// <summary>
        /// Set in InitializeGame, not in the constructor, so it stays null until LoadContent has
        /// run.
        /// </summary>
        public static Main main = null;

        /// <summary>
        /// Float copy of pi so rotation arithmetic stays in float without casts.
        /// </summary>
        const float PI = (float)Math.PI;

        /// <summary>
        /// DoUpdateStuff branches on these: Starting waits for the action key, NameEntry collects
        /// typed text, Default is active play, GameOver lets the dead player drift upward, and
        /// Finished follows surfacing.
        /// </summary>
        public enum GameMode { Default, GameOver, Finished, Starting, NameEntry }
        /// <summary>
        /// None is the default value of a new array entry, so any pixel LoadLevel does not map to a
        /// tile (coin pixels included) leaves an empty, passable cell.
        /// </summary>
        public enum TileType { None, Block, AirPocket, AirPocketDecoration, Brick }
        /// <summary>
        /// Passed to FinishGame and on to OnlineHighScores.SubmitScore; Survived is used only when
        /// surfacing.
        /// </summary>
        public enum Fate { Survived, Drowned, Hypothermia }

        //Level tile array
        public TileType[,] tiles;

        /// <summary>
        /// backgroundColor is the clear color in Draw and is recomputed from depth every frame of
        /// play; green is pure (0,255,0) because XNA's Color.Green is (0,128,0), and LoadLevel
        /// compares level pixels against this exact value.
        /// </summary>
        public Color backgroundColor = new Color(0f, 0f, 0.4f), green = new Color(0f, 1f, 0f);
        /// <summary>
        /// Passed to SpriteEngine.Initialize in the constructor and used to center texts and the
        /// camera, so changing these after construction only affects the centering math.
        /// </summary>
        public int screenWidth = 1280;
        public int screenHeight = 720;
        public Input input = null;
        public GameMode currentMode = GameMode.Starting;
        /// <summary>
        /// enterNameText and nameText stay null when a saved name exists, which is why
        /// PrintExplanation checks them for null.
        /// </summary>
        public GText titleText = null, explanationText = null, enterNameText = null, nameText = null;

        /// <summary>
        /// Loaded from save.dat and replaced in FinishGame when beaten.
        /// </summary>
        public int highScore = 0;
        /// <summary>
        /// Turns false on any exception while loading or saving; after that PerformSave writes
        /// nothing and the end screen shows a save-error note.
        /// </summary>
        public bool canSave = true;
        /// <summary>
        /// Empty means no saved name, which sends InitializeGame into NameEntry mode.
        /// </summary>
        public string playerName = "";

        //The Sprite for the player
        public Sprite playerSprite = null;
        /// <summary>
        /// Each particle is updated once per frame in DoUpdateStuff and removed when its Update
        /// returns true.
        /// </summary>
        public List<Particle> particles = new List<Particle>();
        //List of coin objects currently in the level
        public List<Sprite> coins = new List<Sprite>();
        //Same with green coins
        public List<Sprite> greencoins = new List<Sprite>();

        //Position of the player
        public float playerX = 0f, playerY = 0f;
        //"Halfpointsize"
        float hpsX = 0f, hpsY = 0f;
        //X and Y indexes of the PLAYER in the level tile array
        public int playerCellX = 0, playerCellY = 0;
        //Player rotation
        public float playerRotation = 0f;
        //Animation timer
        float animtimer = 0f;

        //Text showing current air percentage
        public GText airText = null;
        /// <summary>
        /// Fraction of full air, where 1 is 100%; at 0.04 per second a full tank lasts 25 seconds,
        /// and air pockets refill it at 0.5 per second.
        /// </summary>
        public float airLeft = 1f;
        public float airLossPerSecond = 0.04f;

        //Text showing current score
        public GText scoreText = null;
        /// <summary>
        /// Doubled on surfacing, before FinishGame records it.
        /// </summary>
        public int score = 0;
        /// <summary>
        /// Coins collected since the last air pocket contact; it is added to each coin's value and
        /// reset to 0 while touching an air pocket.
        /// </summary>
        public int combo = 0;

        public GText tempText = null;
        /// <summary>
        /// Only decreases during play, about 181 seconds from full at 0.0055 per second; Reset sets
        /// it back to 1.
        /// </summary>
        public float temperatureLeft = 1f;
        public float tempLossPerSecond = 0.0055f;

        //Velocity caused by collisions to the walls.
        public float forcedVelocityX = 0f, forcedVelocityY = 0f;
        //Total velocity (a combination of player input and the wall collisions.
        public float velocityTotal = 0f;
        //Maximum allowed velocity.
        public float maxVelocity = 500f;
        //Minimum allowed velocity (starts to slow to a stop).
        public float minVelocity = 25f;
        //How much velocity is gained with a swim
        public float swimPower = 100f;
        //How much velocity is lost over time (units per second).
        //For example = 2f means logarithmically (2f * velocity) * seconds elapsed in a second.
        public float velocityLoss = 0.2f;
        //Multiplier when player bumps into a wall
        public float bumpVelocityMod = 1f;

        //Sprite for the "game over" contrast background layer.
        public Sprite contrastLayer = null;

        /// <summary>
        /// End-of-game texts, hidden until FinishGame enables them; their negative depths place
        /// them in the band Draw renders after the tiles.
        /// </summary>
        public GText centerText = null, finalScoreText = null, pressToRestartText = null, highScoreText = null, onlineScoresText = null;

        //Float ticking up during a game, showing the elapsed time in seconds
        public float gameTimer = 0f;

        /// <summary>
        /// Starts the sprite engine with the screen size before any content is loaded.
        /// </summary>
        public Main()
            : base()
        {
            Content.RootDirectory = "Content";
            VBXSE.SpriteEngine.Initialize(this, screenWidth, screenHeight);

            Window.Title = "Coin Diver (v2)";
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Engine content has to be loaded first because InitializeGame creates sprites by texture
        /// name and measures the player image.
        /// </summary>
        protected override void LoadContent()
        {
            VBXSE.SpriteEngine.LoadContent();
            Audio.LoadContent(this);

            InitializeGame();
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// The engine updates its objects first; the game logic then runs on the elapsed
        /// milliseconds of this frame.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            VBXSE.SpriteEngine.Update(gameTime);

            DoUpdateStuff((float)gameTime.ElapsedGameTime.TotalMilliseconds);
            base.Update(gameTime);
        }

        /// <summary>
        /// Engine objects are drawn in two calls with depth bounds, around the tiles drawn by
        /// DoDrawStuff. The surface sprites at depth 2000 fall in the first call; the
        /// negative-depth overlay and texts fall in the second, so they appear over the tiles.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(backgroundColor);

            VBXSE.SpriteEngine.DrawGObjects(0.0002f, float.MaxValue);

            DoDrawStuff((float)gameTime.ElapsedGameTime.TotalMilliseconds);

            VBXSE.SpriteEngine.DrawGObjects(float.MinValue, 0.0001f);

            VBXSE.SpriteEngine.DrawLog();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Runs once from LoadContent. It loads the save file, creates every persistent sprite and
        /// text hidden, places the camera, and chooses between the name prompt and the explanation
        /// screen.
        /// </summary>
        public void InitializeGame()
        {
            main = this;

            //Load save data (highscore and preferences).
            try
            {
                // Save lines have the form key=value. The name keeps everything after the first
                // "=", so names containing "=" survive; score and fullscreen read the second split
                // part.
                if (File.Exists("save.dat"))
                {
                    using FileStream fs = new FileStream("save.dat", FileMode.Open);
                    using StreamReader reader = new StreamReader(fs);

                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        string[] linesplit = line.Split(new string[] { "=" }, StringSplitOptions.None);
                        // A line without "=" splits into a single element whose key matches none
                        // of the cases; any exception in this loop lands in the catch below and
                        // stops reading later lines.
                        if (linesplit.Length > 0)
                        {
                            switch (linesplit[0])
                            {
                                case "name":
                                    playerName = line.Substring(line.IndexOf("=") + 1);
                                    break;
                                case "score":
                                    // Convert.ToInt32 throws on non-numeric text, which sets
                                    // canSave to false through the catch.
                                    highScore = Convert.ToInt32(linesplit[1]);
                                    break;
                                case "fullscreen":
                                    // Only the exact text "true" switches to fullscreen; any other
                                    // value leaves the window as it is.
                                    if (linesplit[1] == "true") SpriteEngine.SetFullScreen(true);
                                    break;
                            }
                        }
                    }

                    reader.Close();
                    fs.Close();
                }
                else
                {
                    // Creates an empty file so the first run starts with nothing to parse; Close
                    // releases the handle that File.Create returns.
                    File.Create("save.dat").Close();
                }
            }
            catch (Exception)
            {
                // The game continues with default name and score; only saving is disabled.
                canSave = false;
            }

            //Player
            playerSprite = SpriteEngine.CreateMultiSprite(new string[] { "player", "playerswim" }, 0, 0, 1f);
            // PlayAnimation switches to "swim" and starts animtimer, and DoUpdateStuff switches
            // back to "default" when the timer runs out.
            playerSprite.AddAnimation("default", new Animation("default", "player", 1, 50f));
            playerSprite.AddAnimation("swim", new Animation("swim", "playerswim", 1, 50f));

            //Surfaces
            for (int i = 0; i < 11; i++)
            {
                // Eleven surface sprites, each placed 1280 apart at y -610, cover x from 0 to
                // 14080; depth 2000 puts them in Draw's first band.
                Sprite surface = SpriteEngine.CreateSprite("surface", new Vector2(1280*i, -610f));
                surface.depth = 2000f;
            }

            //Determine halfpointsize by measuring the current player sprite's image width and height.
            hpsX = playerSprite.GetImage().Width / 2f;
            // Half sizes are used everywhere: collision boxes use twice these values, and the
            // camera adds them to center on the sprite.
            hpsY = playerSprite.GetImage().Height / 2f;

            //Our input device.
            input = new KeyboardInput();

            //Draw some default texts (these will be updated during gameplay)
            airText = SpriteEngine.CreateGText("Air: 100%", 5, 5);
            scoreText = SpriteEngine.CreateGText("Score: 0", 5, 30);
            tempText = SpriteEngine.CreateGText("Temperature: 100%", 5, 55);

            // Filled in by surfacing or GameOver and shown by FinishGame.
            centerText = SpriteEngine.CreateGText("", 600, 200);
            centerText.enabled = false;
            centerText.depth = -500f;

            contrastLayer = SpriteEngine.CreateSprite("contrastlayer", 0, 0, 1f);
            contrastLayer.depth = -400f;
            contrastLayer.enabled = false;
            contrastLayer.positionLocked = true;

            finalScoreText = SpriteEngine.CreateGText("Final score: 0", 5, 250);
            finalScoreText.depth = -600f;
            finalScoreText.enabled = false;
            // Because of the scale of 4, FinishGame multiplies the measured width by the scale
            // when centering this text.
            finalScoreText.scale = 4f;

            highScoreText = SpriteEngine.CreateGText("Pesonal best: 0", 5, 350);
            highScoreText.depth = -598f;
            highScoreText.enabled = false;

            pressToRestartText = SpriteEngine.CreateGText("Press R to restart.", 5, 680);
            pressToRestartText.depth = -599f;
            pressToRestartText.enabled = false;
            // Centering: half the screen width minus half the measured text width; a 200 px text
            // gives X = 640 - 100 = 540.
            pressToRestartText.SetX(screenWidth / 2 - SpriteEngine.spriteFont.MeasureString(pressToRestartText.text).X / 2f);

            onlineScoresText = SpriteEngine.CreateGText("Online high scores: ", 5, 450);
            onlineScoresText.depth = -597f;
            onlineScoresText.enabled = false;

            // Stays hidden until StartGame.
            playerSprite.enabled = false;
            scoreText.enabled = false;
            airText.enabled = false;
            tempText.enabled = false;

            //Camera offsets need to be moved according to the level
            SpriteEngine.cameraOffsetX = 64 * 100;
            // Matches the in-game camera formula for the start position in NewGame: playerX = 6400
            // + 640 - hpsX gives playerX + hpsX - 640 = 6400, and playerY = 64 gives 64 + hpsY -
            // 360.
            SpriteEngine.cameraOffsetY = 64f + hpsY - screenHeight / 2;

            //Title screen (when the game starts fresh)
            titleText = SpriteEngine.CreateGText("Coin Diver", 5, 50);
            titleText.scale = 4f;
            // The title's width is multiplied by its scale of 4 before centering.
            titleText.SetX(screenWidth / 2 - (SpriteEngine.spriteFont.MeasureString(titleText.text) * titleText.scale).X / 2f);

            // With a saved name, the prompt is skipped and the mode stays Starting.
            if (playerName != "")
            {
                PrintExplanation();
            }
            else
            {
                // In NameEntry, DoUpdateStuff sends keyboard text to playerName each frame and
                // skips the default input handling.
                currentMode = GameMode.NameEntry;
                enterNameText = SpriteEngine.CreateGText("Please enter your name (for online high scores):", 5, 400);
                enterNameText.SetX(screenWidth / 2 - SpriteEngine.spriteFont.MeasureString(enterNameText.text).X / 2f);
                nameText = SpriteEngine.CreateGText("_", 5, 425);
            }
        }

        /// <summary>
        /// Hides the name prompt (null when a name was loaded) and creates the explanation text; it
        /// does not change currentMode.
        /// </summary>
        public void PrintExplanation()
        {
            if (nameText != null) nameText.enabled = false;
            if (enterNameText != null) enterNameText.enabled = false;

            explanationText = SpriteEngine.CreateGText("In Coin Diver, you dive into the sea to collect coins.\n" +
                "Press left and right to rotate, and Z or space to swim.\n"+
                "As you spend time underwater, you will run out of air.\n"+
                "Find an air pocket to refill your air before you drown!\n" +
                "Furthermore, your temperature will drop slowly; if it reaches\n" +
                "0%, you will die of hypothermia. Try to surface before this happens.\n"+
                "\nIf you return to the surface alive, your score is doubled.\n" +
                "Collect multiple coins before refilling your air for bonus points.\n"+
                "\nPress Z to begin.", 5, 400);
            explanationText.SetX(screenWidth / 2 - SpriteEngine.spriteFont.MeasureString(explanationText.text).X / 2f);
        }

        /// <summary>
        /// Called in Starting mode when the action key is pressed. It relies on explanationText
        /// having been created by PrintExplanation, shows the HUD, starts a new game, then starts
        /// the music.
        /// </summary>
        public void StartGame()
        {
            titleText.enabled = false;
            explanationText.enabled = false;

            playerSprite.enabled = true;
            scoreText.enabled = true;
            tempText.enabled = true;
            airText.enabled = true;
            NewGame();

            Audio.StartPlayingMusic();
        }

        //Starts a new game.
        public void NewGame()
        {
            // LoadLevel appends coin sprites to the coin lists without clearing them, and air,
            // temperature, score and combo are not touched here; Reset empties the lists and
            // restores those values.
            LoadLevel("level");

            //Set texts to previous
            airText.color = Color.White;
            scoreText.color = Color.White;
            tempText.color = Color.White;

            //Reset player vars
            playerX = 64 * 100 + screenWidth / 2 - hpsX;
            playerY = 64f;
            playerRotation = PI;
            backgroundColor = new Color(0f, 0f, 0.4f);
            animtimer = 0f;
            // Starting velocity of 200 gives an initial push along the starting rotation without a
            // swim.
            velocityTotal = 200f;
            forcedVelocityX = 0f;
            forcedVelocityY = 0f;
            gameTimer = 0f;

            currentMode = GameMode.Default;
        }

        //Update stuff
        public void DoUpdateStuff(float milliseconds)
        {
            // Converts the frame time to seconds for the per-second rates; a 16.67 ms frame gives
            // 0.01667.
            float diff = milliseconds / 1000f;

            input.RefreshInput();

            if(currentMode != GameMode.NameEntry)
            {
                // Skipped in NameEntry so that typing a name does not trigger the default key
                // handling.
                input.HandleDefaultInput();
            }

            if (currentMode == GameMode.Default)
            {
                //Try to rotate
                playerRotation += input.GetRotationChange() * diff;

                //"Swim", eg. (try to) gain forward velocity
                if (input.PressedAction())
                {
                    // Each swim adds 100, capped at 500 below, so five swims from rest reach the
                    // cap.
                    velocityTotal += swimPower;
                    PlayAnimation("swim");
                    // The ring appears at playerX, shifted vertically by the rotated direction's Y
                    // component times the half height.
                    particles.Add(new RingParticle(Convert.ToInt32(playerX), Convert.ToInt32(playerY - Utils.RadiansToXY(playerRotation).Y * hpsY)));
                }
            }

            // Movement also runs in GameOver and Finished, so the player keeps moving after the
            // game ends.
            if (currentMode != GameMode.Starting && currentMode != GameMode.NameEntry)
            {
                //Update player tile indexes
                playerCellX = Convert.ToInt32(playerX / 32);
                // Convert.ToInt32 rounds to the nearest integer, with ties to even, rather than
                // flooring: 48/32 = 1.5 gives 2, and 80/32 = 2.5 gives 2. The 5x5 scan below
                // absorbs this offset.
                playerCellY = Convert.ToInt32(playerY / 32);

                //Calculate new player position
                float newX = playerX, newY = playerY;
                //Velocity cannot be bigger than maxVelocity, and smaller than minVelocity (I know "big" and "small" are not words).
                if (velocityTotal > maxVelocity) velocityTotal = maxVelocity;
                // Below minVelocity the speed drops to 0 rather than being held at the minimum; 24
                // becomes 0.
                if (velocityTotal < minVelocity) velocityTotal = 0f;

                //Get x and y velocities from velocityTotal
                Vector2 xyVelocities = Utils.RadiansToXY(playerRotation);

                //Resign from player control
                if (currentMode == GameMode.GameOver && forcedVelocityY > -250f) forcedVelocityY -= 50f * diff;

                //Calculate totals; velocity from wall collisions is added to the total velocity
                float totalX = velocityTotal * diff * xyVelocities.X + forcedVelocityX * diff;
                // Example: velocity 200, a frame of 0.016 s and direction (0,1) give totalY = 3.2
                // px.
                float totalY = velocityTotal * diff * xyVelocities.Y + forcedVelocityY * diff;

                //Apply changes.
                newX = playerX + totalX;
                newY = playerY + totalY;

                //Handle possible collisions with tiles.
                //Basically, we'll check all tiles within a 5x5 radius from player, checking if there are collisions.

                float pointSizeX = 2 * hpsX, pointSizeY = 2 * hpsY;

                // Set when any solid tile blocks movement on either axis this frame.
                bool bump = false;

                // Scans cells from -2 to +2 around the player's cell, about 64 px each way with 32
                // px tiles.
                for (int y = -2; y < 3; y++)
                {
                    for (int x = -2; x < 3; x++)
                    {
                        int i = playerCellX + x;
                        int j = playerCellY + y;

                        // Cells outside the array are skipped, so the edges of the level are not
                        // solid.
                        if (i > -1 && j > -1 && i < tiles.GetLength(0) && j < tiles.GetLength(1))
                        {
                            if (tiles[i, j] == TileType.AirPocket)
                            {
                                // Touching an air pocket at the new position refills air at 0.5
                                // per second and clears the combo on every frame of contact.
                                if (Utils.CheckCollision(newX, newY, hpsX * 2, hpsY * 2, i * 32, j * 32, 32, 32))
                                {
                                    airLeft += 0.5f * diff;
                                    if (airLeft > 1f) airLeft = 1f;
                                    //Break combo
                                    combo = 0;
                                }
                            }
                            else if (tiles[i, j] == TileType.Block || tiles[i, j] == TileType.AirPocketDecoration || tiles[i, j] == TileType.Brick)
                            {
                                //Check each axis separately.

                                float tileX = i * 32, tileY = j * 32;

                                //X
                                Vector2 collision = Utils.CalculateCollision(newX, playerY, pointSizeX, pointSizeY, tileX, tileY, 32, 32);
                                // Both components of CalculateCollision being positive is treated
                                // as overlap.
                                if (collision.X > 0 && collision.Y > 0)
                                {
                                    // The move on that axis is undone with no push-back;
                                    // collisions do not change forcedVelocityX or forcedVelocityY.
                                    newX = playerX;

                                    bump = true;
                                }

                                //Y
                                collision = Utils.CalculateCollision(playerX, newY, pointSizeX, pointSizeY, tileX, tileY, 32, 32);
                                if (collision.X > 0 && collision.Y > 0)
                                {
                                    newY = playerY;

                                    bump = true;
                                }
                            }
                        }
                    }
                }

                //Lose forward velocity
                velocityTotal -= velocityLoss * diff * velocityTotal;

                //Bump into a wall
                if (bump)
                {
                    // With bumpVelocityMod 1, each frame against a wall removes velocityTotal
                    // times diff on top of the normal loss.
                    float bumpModded = velocityTotal * bumpVelocityMod * diff;
                    velocityTotal -= bumpModded;
                }

                //Change player position to the new values
                playerX = newX;
                playerY = newY;

                //Clean up rotation if it rotates too much
                if (playerRotation > 2 * PI) playerRotation -= 2 * PI;
                // One wrap per frame keeps the angle within 0 to 2π as long as a single frame
                // rotates by less than 2π.
                if (playerRotation < 0) playerRotation += 2 * PI;

                //Update player sprite and draw offset
                playerSprite.SetX(playerX);
                playerSprite.SetY(playerY);
                playerSprite.rotation = playerRotation;

                // Centers the camera on the sprite's center: offset = sprite position + half size
                // - half screen.
                SpriteEngine.cameraOffsetX = playerSprite.position.X + hpsX - screenWidth / 2;
                SpriteEngine.cameraOffsetY = playerSprite.position.Y + hpsY - screenHeight / 2;

                //End animation if timer is still counting
                if (animtimer > 0)
                {
                    // animtimer counts down in milliseconds and switches back to the default
                    // animation when it crosses zero.
                    animtimer -= milliseconds;
                    if (animtimer <= 0)
                    {
                        playerSprite.ChangeAnimation("default");
                    }
                }

                // Removing in place and then decrementing i keeps the index on the element that
                // shifted into the removed slot.
                for (int i = 0; i < particles.Count; i++)
                {
                    if (particles[i].Update(milliseconds))
                    {
                        particles.RemoveAt(i);
                        i--;
                    }
                }

                if (currentMode == GameMode.Default)
                {
                    float bluess = 0.4f, intensity = 0f, grayness = 0f;
                    // Level height in pixels, with 32 px per tile row.
                    int halfHeight = tiles.GetLength(1) * 32 / 2;
                    int fullHeight = tiles.GetLength(1) * 32;

                    // Upper half of the level: intensity is y over full height (at most 0.5 here),
                    // grayness rises from intensity 0.3, and blue falls. With full height 3200 and
                    // y = 1280: intensity 0.4, grayness 0.3, blue 0.3.
                    if (playerY < halfHeight)
                    {
                        intensity = playerY / fullHeight;
                        if (intensity < 0f) intensity = 0f;
                        if (intensity > 1f) intensity = 1f;

                        grayness = 0f;
                        grayness = (intensity - 0.3f) * 3f;
                        if (grayness < 0f) grayness = 0f;
                        if (grayness > 1f) grayness = 1f;

                        bluess = 0.4f;
                        bluess -= (intensity / 4f);
                        if (bluess < 0.1f) bluess = 0.1f;
                    }
                    else
                    {
                        // Lower half: linear from (0.5, 0.6, 0.275) at the middle to (0, 0, 1) at
                        // the bottom; the start values equal the upper-half values at the
                        // midpoint, so the color does not jump.
                        intensity = 0.5f - (playerY - halfHeight) / (fullHeight - halfHeight) * 0.5f;
                        grayness = 0.6f - (playerY - halfHeight) / (fullHeight - halfHeight) * 0.6f;
                        bluess = 0.275f + (playerY - halfHeight) / (fullHeight - halfHeight) * (1f - 0.275f);
                    }

                    // Channels go from the 0–1 range to bytes, with Convert.ToByte rounding to the
                    // nearest value.
                    backgroundColor.R = Convert.ToByte(intensity * 255f);
                    backgroundColor.G = Convert.ToByte(grayness * 255f);
                    backgroundColor.B = Convert.ToByte(bluess * 255f);
                }
            }

            //End game if player reached the surface; double final score.
            if (playerY < 0)
            {
                // A dead player drifting upward is held at y = 0 and never counts as surfacing.
                if (currentMode == GameMode.GameOver)
                    playerY = 0;
                else if (currentMode == GameMode.Default)
                {
                    centerText.color = Color.White;
                    // The message shows the doubling before score itself is doubled; a zero score
                    // replaces it with a different text.
                    centerText.text = "You have surfaced with " + score + " x 2 = " + (score * 2) + " points! Congratulations!";
                    if (score == 0) centerText.text = "You have surfaced without any points. Collect coins before surfacing!";
                    score *= 2;
                    // The mode becomes Finished and the score is doubled before FinishGame, so the
                    // doubled score is saved and submitted.
                    currentMode = GameMode.Finished;
                    FinishGame(Fate.Survived);
                }

            }

            if (currentMode == GameMode.Finished)
            {
                // After surfacing, the player is held at most 32 px above the surface and forward
                // speed is cleared.
                if (playerY < -32)
                {
                    playerY = -32;
                    velocityTotal = 0f;
                }
            }

            //Coin collisions
            int coinSizeX = 14, coinSizeY = 27;
            if (currentMode == GameMode.Default)
            {
                for (int i = 0; i < coins.Count; i++)
                {
                    if (Utils.CheckCollision(playerX, playerY, hpsX * 2, hpsY * 2, coins[i].position.X, coins[i].position.Y, coinSizeX, coinSizeY))
                    {
                        // The value grows with the combo: 3, 4, 5 for successive coins before
                        // refilling air; green coins give 6 plus combo.
                        int coinvalue = 3 + combo;
                        score += coinvalue;

                        TextParticle tp = new TextParticle(Convert.ToInt32(coins[i].position.X), Convert.ToInt32(coins[i].position.Y), "+" + coinvalue, Color.Yellow);
                        tp.SetMovement(0f, -50f);
                        particles.Add(tp);

                        // Audio receives the combo before it is incremented.
                        Audio.CollectedCoin(combo);
                        combo++;

                        // The coin is erased from the engine and from the list; decrementing i
                        // re-checks the element that shifted down.
                        SpriteEngine.EraseGObject(coins[i]);
                        coins.RemoveAt(i);
                        i--;
                    }
                }

                //Same with green coins
                for (int i = 0; i < greencoins.Count; i++)
                {
                    if (Utils.CheckCollision(playerX, playerY, hpsX * 2, hpsY * 2, greencoins[i].position.X, greencoins[i].position.Y, coinSizeX, coinSizeY))
                    {
                        int coinvalue = 6 + combo;
                        score += coinvalue;

                        TextParticle tp = new TextParticle(Convert.ToInt32(greencoins[i].position.X), Convert.ToInt32(greencoins[i].position.Y), "+" + coinvalue, Color.Yellow);
                        tp.SetMovement(0f, -50f);
                        particles.Add(tp);

                        Audio.CollectedCoin(combo);
                        combo++;

                        SpriteEngine.EraseGObject(greencoins[i]);
                        greencoins.RemoveAt(i);
                        i--;
                    }
                }
            }

            //Lose air and temp
            if (currentMode == GameMode.Default)
            {
                // Air is checked before temperature: on a drowning frame the temperature is not
                // reduced, so running out of both at once counts as Drowned.
                airLeft -= airLossPerSecond * diff;
                // Below 30% the readout turns red, and it turns white again after a refill.
                if (airLeft < 0.3f)
                    airText.color = Color.Red;
                else airText.color = Color.White;
                if (airLeft <= 0f)
                {
                    // GameOver changes the mode, so the Default-only blocks that follow skip the
                    // rest of this frame.
                    GameOver(Fate.Drowned);
                }
                else
                {
                    temperatureLeft -= tempLossPerSecond * diff;
                    if (temperatureLeft < 0.3f)
                        tempText.color = Color.Red;
                    else tempText.color = Color.White;
                    if (temperatureLeft <= 0f)
                    {
                        GameOver(Fate.Hypothermia);
                    }
                }
            }

            //Update texts
            if (currentMode == GameMode.Default)
            {
                // Rounds to one decimal and always uses "." with one digit after it, whatever the
                // culture: "87,5" becomes "87.5" and "100" becomes "100.0".
                string rightformat = Convert.ToString(Math.Round(airLeft * 100f, 1));
                rightformat = rightformat.Replace(",", ".");
                if (!rightformat.Contains(".")) rightformat += ".0";
                airText.text = "Air: " + rightformat + "%";
                scoreText.text = "Score: " + score;

                rightformat = Convert.ToString(Math.Round(temperatureLeft * 100f, 1));
                rightformat = rightformat.Replace(",", ".");
                if (!rightformat.Contains(".")) rightformat += ".0";
                tempText.text = "Temperature: " + rightformat + "%";
            }

            if (currentMode == GameMode.Default)
            {
                // Audio is scaled by depth as a fraction of the level height and by remaining air;
                // outside play it gets fixed values.
                Audio.AdjustVolumes((playerY / (tiles.GetLength(1) * 32)), airLeft);
            }
            else
            {
                Audio.AdjustVolumes(0f, 1f);
            }

            if (currentMode == GameMode.Default)
            {
                // Counts only active play time, later submitted as whole seconds.
                gameTimer += diff;
            }

            if (currentMode == GameMode.Starting)
            {
                // Starting moves to Default at the end of the frame, so movement begins on the
                // next update.
                if (input.PressedAction()) StartGame();
            }

            if(currentMode == GameMode.NameEntry)
            {
                // GetTextEntry returns the updated name; the trailing underscore acts as a cursor,
                // and the line is re-centered every frame as it grows.
                playerName = input.GetTextEntry(playerName);
                nameText.text = playerName + "_";
                nameText.SetX(screenWidth / 2 - SpriteEngine.spriteFont.MeasureString(nameText.text).X / 2f);
            }
        }

        /// <summary>
        /// Switches the sprite's animation and sets how long it plays before DoUpdateStuff reverts
        /// it; every name, listed or not, gets 250 ms.
        /// </summary>
        public void PlayAnimation(string animationname)
        {
            playerSprite.ChangeAnimation(animationname);
            float length = 250f;
            switch (animationname)
            {
                case "swim":
                    length = 250f; //ms
                    break;
            }
            animtimer = length;
        }

        //Draw stuff
        public void DoDrawStuff(float milliseconds)
        {
            // Tiles are drawn only once play has begun, because the level is loaded in NewGame.
            if (currentMode != GameMode.Starting && currentMode != GameMode.NameEntry)
            {
                Color drawcolor = Color.White;
                // Tiles are tinted gray after death.
                if (currentMode == GameMode.GameOver) drawcolor = Color.Gray;

                //Draw all visible tiles
                SpriteEngine.spriteBatch.Begin();

                // Draws a 51 by 31 block of cells around the player's cell, 1632 by 992 px, enough
                // to cover the 1280 by 720 screen centered on the player.
                for (int y = -15; y < 16; y++)
                {
                    for (int x = -25; x < 26; x++)
                    {
                        int index_x = playerCellX + x;
                        int index_y = playerCellY + y;

                        if (index_x > -1 && index_y > -1)
                        {
                            string spriteToDraw = "";
                            if (index_x < tiles.GetLength(0) && index_y < tiles.GetLength(1))
                            {
                                //Texture stuff is a bit hax
                                if (tiles[index_x, index_y] == TileType.Block)
                                {
                                    spriteToDraw = "block";
                                    // Neighbor codes are 1 up, 2 right, 3 down, 4 left; only Block
                                    // counts, not Brick or air tiles.
                                    List<int> neighbours = new List<int>();
                                    if (index_y > 0)
                                    {
                                        if (tiles[index_x, index_y - 1] == TileType.Block)
                                            neighbours.Add(1); //Up
                                    }
                                    if (index_x < tiles.GetLength(0) - 1)
                                    {
                                        if (tiles[index_x + 1, index_y] == TileType.Block)
                                            neighbours.Add(2); //Right
                                    }
                                    if (index_y < tiles.GetLength(1) - 1)
                                    {
                                        if (tiles[index_x, index_y + 1] == TileType.Block)
                                            neighbours.Add(3); //Down
                                    }
                                    if (index_x > 0)
                                    {
                                        if (tiles[index_x - 1, index_y] == TileType.Block)
                                            neighbours.Add(4); //Left
                                    }

                                    // Three or four neighbors, or an opposite pair, give the full
                                    // texture; an adjacent pair picks a corner, a single neighbor
                                    // picks an edge, and none keeps "block". Example: a block with
                                    // only a block above it draws "block_bottom".
                                    if (neighbours.Count > 2)
                                    {
                                        spriteToDraw = "block_full";
                                    }
                                    else if (neighbours.Contains(1) && neighbours.Contains(2)) spriteToDraw = "block_sw";
                                    else if (neighbours.Contains(1) && neighbours.Contains(3)) spriteToDraw = "block_full";
                                    else if (neighbours.Contains(1) && neighbours.Contains(4)) spriteToDraw = "block_se";
                                    else if (neighbours.Contains(2) && neighbours.Contains(3)) spriteToDraw = "block_nw";
                                    else if (neighbours.Contains(2) && neighbours.Contains(4)) spriteToDraw = "block_full";
                                    else if (neighbours.Contains(3) && neighbours.Contains(4)) spriteToDraw = "block_ne";
                                    else if (neighbours.Contains(1)) spriteToDraw = "block_bottom";
                                    else if (neighbours.Contains(2)) spriteToDraw = "block_left";
                                    else if (neighbours.Contains(3)) spriteToDraw = "block_top";
                                    else if (neighbours.Contains(4)) spriteToDraw = "block_right";
                                }
                                else if (tiles[index_x, index_y] == TileType.AirPocketDecoration)
                                {
                                    spriteToDraw = "airpocket";
                                }
                                else if (tiles[index_x, index_y] == TileType.AirPocket)
                                {
                                    spriteToDraw = "airpocketbottom";
                                }
                                else if (tiles[index_x, index_y] == TileType.Brick)
                                {
                                    spriteToDraw = "brick";
                                }

                                // Screen rectangle = world position minus camera offset, one 32 px
                                // texture per cell.
                                if (spriteToDraw != "")
                                    SpriteEngine.spriteBatch.Draw(SpriteEngine.textures[spriteToDraw],
                                        new Rectangle(
                                            Convert.ToInt32(index_x * 32 - SpriteEngine.cameraOffsetX),
                                            Convert.ToInt32(index_y * 32 - SpriteEngine.cameraOffsetY),
                                            32, 32),
                                        drawcolor);
                            }
                        }
                    }
                }

                SpriteEngine.spriteBatch.End();
            }
        }

        /// <summary>
        /// Sets the HUD to death texts, runs FinishGame while the mode is still Default, then
        /// switches to GameOver and grays the background.
        /// </summary>
        public void GameOver(Fate causeOfDeath)
        {
            airText.text = "GAME OVER!";
            airText.color = Color.Red;
            scoreText.color = Color.Red;
            tempText.text = "You have died...";
            tempText.color = Color.Red;

            switch (causeOfDeath)
            {
                case Fate.Drowned:
                    centerText.text = "YOU HAVE DROWNED!";
                    break;
                case Fate.Hypothermia:
                    centerText.text = "YOU HAVE DIED OF HYPOTHERMIA!";
                    break;
            }
            centerText.color = Color.Red;

            FinishGame(causeOfDeath);

            currentMode = GameMode.GameOver;

            // The average of the three channels over 256 gives a gray level: a background of (0,
            // 0, 102) averages 34, which gives about 0.133.
            float graypercent = ((backgroundColor.R + backgroundColor.G + backgroundColor.B) / 3f) / 256f;
            backgroundColor = new Color(graypercent, graypercent, graypercent);
        }

        /// <summary>
        /// Erases every coin, green coin and particle from both the engine and the lists, restores
        /// air, temperature, score and combo, and hides the end screen.
        /// </summary>
        public void Reset()
        {
            //Remove coin objects
            while (coins.Count > 0)
            {
                SpriteEngine.EraseGObject(coins[0]);
                coins.RemoveAt(0);
            }
            while (greencoins.Count > 0)
            {
                SpriteEngine.EraseGObject(greencoins[0]);
                greencoins.RemoveAt(0);
            }

            while (particles.Count > 0)
            {
                // A particle's engine object is erased through its gobject field before the
                // particle leaves the list.
                SpriteEngine.EraseGObject(particles[0].gobject);
                particles.RemoveAt(0);
            }

            airLeft = 1f;
            temperatureLeft = 1f;
            score = 0;
            combo = 0;

            contrastLayer.enabled = false;
            centerText.enabled = false;
            finalScoreText.enabled = false;
            pressToRestartText.enabled = false;
            highScoreText.enabled = false;
            onlineScoresText.enabled = false;
        }

        public void LoadLevel(string spriteName)
        {
            // One pixel per tile, 32 px per tile in the world; colors must match exactly.
            Texture2D img = SpriteEngine.textures[spriteName];
            Color[] pixels = new Color[img.Width * img.Height];
            // GetData fills a row-major array, so a pixel sits at x + y * width.
            img.GetData(pixels);

            int mapWidth = img.Width;
            int mapHeight = img.Height;

            // A new array starts with every cell as None.
            tiles = new TileType[mapWidth, mapHeight];

            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    Color pixel = pixels[x + y * img.Width];

                    if (pixel == Color.Black)
                    {
                        tiles[x, y] = TileType.Block;
                    }
                    else if (pixel == Color.Blue)
                    {
                        tiles[x, y] = TileType.AirPocketDecoration;
                    }
                    else if (pixel == Color.Cyan)
                    {
                        tiles[x, y] = TileType.AirPocket;
                    }
                    else if (pixel == Color.Yellow)
                    {
                        // Coins are engine sprites, not tiles, placed 9 px right and 2 px down
                        // inside their cell and cycling three frames every 100 ms.
                        Sprite spr = SpriteEngine.CreateMultiSprite(new string[] { "coin1", "coin2", "coin3" }, x * 32 + 9, y * 32 + 2, 1f);
                        spr.AddAnimation("anim", new Animation("anim", "coin1", 3, 100f));
                        spr.ChangeAnimation("anim");
                        coins.Add(spr);
                    }
                    else if (pixel == green)
                    {
                        Sprite spr = SpriteEngine.CreateMultiSprite(new string[] { "greencoin1", "greencoin2", "greencoin3" }, x * 32 + 9, y * 32 + 2, 1f);
                        spr.AddAnimation("anim", new Animation("anim", "greencoin1", 3, 100f));
                        spr.ChangeAnimation("anim");
                        greencoins.Add(spr);
                    }
                    else if (pixel == Color.Gray)
                    {
                        tiles[x, y] = TileType.Brick;
                    }
                }
            }
        }

        //Finish game.
        public void FinishGame(Fate fate)
        {
            // Shared by surfacing and death. It shows the centered texts, updates the record,
            // saves, then submits and shows online scores, and finally shows the restart hint.
            centerText.enabled = true;
            contrastLayer.enabled = true;
            centerText.SetX(screenWidth / 2 - SpriteEngine.spriteFont.MeasureString(centerText.text).X / 2f);

            finalScoreText.text = "Final score: " + score;
            finalScoreText.SetX(screenWidth / 2 - (SpriteEngine.spriteFont.MeasureString(finalScoreText.text) * finalScoreText.scale).X / 2f);
            finalScoreText.enabled = true;

            // A tie does not count as a new record; highScore is updated before PerformSave so
            // that a new record is written to disk.
            if (score > highScore)
            {
                highScoreText.text = "NEW RECORD! (Previous best: " + highScore + ")";
                highScoreText.color = Color.LightGreen;
                highScore = score;
            }
            else
            {
                highScoreText.text = "Personal best: " + highScore;
                highScoreText.color = Color.White;
            }
            if (!canSave) highScoreText.text += " [Save error. Please restart the game.]";
            highScoreText.SetX(screenWidth / 2 - SpriteEngine.spriteFont.MeasureString(highScoreText.text).X / 2f);
            highScoreText.enabled = true;

            PerformSave();

            // Submitted on every finish, whether or not saving works, with the play time rounded
            // to whole seconds.
            OnlineHighScores.SubmitScore(playerName, score, Convert.ToInt32(gameTimer), fate);
            onlineScoresText.text = "Online high scores:\n" +OnlineHighScores.GetScores();
            onlineScoresText.SetX(screenWidth / 2 - SpriteEngine.spriteFont.MeasureString(onlineScoresText.text).X / 2f);
            onlineScoresText.enabled = true;

            pressToRestartText.enabled = true;
        }

        /// <summary>
        /// FileMode.Create truncates the file and writes the three key=value lines that
        /// InitializeGame reads back.
        /// </summary>
        public void PerformSave()
        {
            //Save highscore
            if (canSave)
            {
                try
                {
                    FileStream fs = new FileStream("save.dat", FileMode.Create);
                    StreamWriter saver = new StreamWriter(fs);

                    saver.WriteLine("name=" + playerName);
                    saver.WriteLine("score=" + highScore);
                    string fullscreen = "false";
                    // Stores the current fullscreen state, so the next launch restores it.
                    if (VBXSE.SpriteEngine.graphics.IsFullScreen) fullscreen = "true";
                    saver.WriteLine("fullscreen=" + fullscreen);

                    saver.Close();
                    fs.Close();
                }
                catch (Exception)
                {
                    // Any write failure disables later saves and makes the end screen show the
                    // save-error note.
                    canSave = false;
                }
            }
        }
    }
}
