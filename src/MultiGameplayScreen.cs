/*
 * Runs one networked multiplayer round of the water-craft game as a GameScreen. LoadContent builds
 * the terrain from a height map, places obstacles and four colours of scoring balls on submerged
 * spots, and gives every gamer in the session a WaterCraft in its Tag. Each Update sends the local
 * craft's state, pumps the session, reads the remote player's packets, then advances the timer,
 * collisions, respawns and tag state for the chosen mode (score race, timed or tag). HandleInput
 * steers and throttles only the local craft, while Draw first renders the refraction, reflection
 * and cloud targets and then the visible scene and HUD. Only the host picks obstacle spots and
 * sends them to the others; ball spots are rolled separately on each machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

namespace RadRiverRun
{
    /// <summary>
    /// Gameplay screen whose fields are shared by Update, HandleInput and Draw. The remote side is
    /// held in single fields (remotePlayer, remoteBoundingSphere), so the round is built around one
    /// opponent.
    /// </summary>
    public class MultiGameplayScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// The session this round plays in. SessionEndedEventHandler and confirmHostLeft dispose it
        /// and set it to null, which is why Update and Draw test it for null before use.
        /// </summary>
        NetworkSession netwSession;
        /// <summary>
        /// Passed on to every screen this one opens: main menu, lobby, pause menu and game over
        /// screen.
        /// </summary>
        StorageDevice sDevice;
        /// <summary>
        /// Game mode number from the lobby, kept as given so GameOverScreen receives it; the
        /// constructor maps 1, 2 and 3 to currentGamePlayState.
        /// </summary>
        int gameType;

        string errorMessage;
        bool gameOverShown;
        /// <summary>
        /// Static, so the world and level numbers are shared by every instance and overwritten by
        /// each constructor. SetGameOptions turns them into currentWorldState and
        /// currentLevelState.
        /// </summary>
        static int currentWorld = 0;
        static int currentLevel = 0;
        /// <summary>
        /// Shared generator behind RandomBetween and RandomNumber, so calls made in quick
        /// succession draw from one sequence instead of repeating a time seed.
        /// </summary>
        static Random random = new Random();
        /// <summary>
        /// Base water level in world units. Spawns need ground at least 2 below it, terrain counts
        /// as a hit from 0.5 above it, the surface swings 0.25 either side of it, and the
        /// reflection camera is mirrored across it.
        /// </summary>
        static float waterHeight = 10.0f;
        /// <summary>
        /// Per-screen generator used by the CheckPosition methods for spawn coordinates; tree
        /// placement makes its own.
        /// </summary>
        Random rand = new Random();
        const float deadZone = 0.2f;
        /// <summary>
        /// Score that ends a PlayingScore round; UpdateLevelTimer clamps the winner's score to
        /// exactly this value.
        /// </summary>
        private int targetScore = 5000;
        /// <summary>
        /// Countdown start for the timed and tag modes; 241 seconds shows as 4:01 in the first
        /// counted frame.
        /// </summary>
        private float startingTimeInSeconds = 241;
        /// <summary>
        /// Stays true until 6000 ms after waiting ends (UpdateStart); while true the tag HUD shows
        /// the mode instructions.
        /// </summary>
        bool gameJustStarted = true;
        /// <summary>
        /// True until the remote craft reports IsInGame or 20000 ms pass (UpdateWaiting). While
        /// true the level timer stands still and the A button gives no throttle.
        /// </summary>
        bool waitingForPlayer = true;

        /// <summary>
        /// Draws a bounding sphere as three wire circles, one in each axis plane, from a single
        /// shared buffer of unit circles that each call scales and moves to the sphere.
        /// </summary>
        public static class BoundingSphereRenderer
        {
            static VertexBuffer vertBuffer;
            static VertexDeclaration vertDecl;
            static BasicEffect effect;
            /// <summary>
            /// Segments per circle; each circle is stored with sphereResolution + 1 points so its
            /// line strip ends on its start point.
            /// </summary>
            static int sphereResolution;

            /// <summary>
            /// Fills one buffer with three unit circles back to back: XY from index 0, XZ from
            /// sphereResolution + 1, YZ from 2 × (sphereResolution + 1). With 30 segments that is
            /// 93 vertices and rings starting at 0, 31 and 62.
            /// </summary>
            public static void InitializeGraphics(GraphicsDevice graphicsDevice, int sphereResolution)
            {
                BoundingSphereRenderer.sphereResolution = sphereResolution;

                vertDecl = new VertexDeclaration(graphicsDevice, VertexPositionColor.VertexElements);

                effect = new BasicEffect(graphicsDevice, null);
                effect.LightingEnabled = false;
                // With vertex colours off, the white stored in each vertex is ignored and
                // DiffuseColor alone colours the rings.
                effect.VertexColorEnabled = false;

                VertexPositionColor[] vertices = new VertexPositionColor[(sphereResolution + 1) * 3];
                int currentVert = 0;
                float step = MathHelper.TwoPi / sphereResolution;

                // t runs from 0 up to and including 2π so the last point lands back on the first
                // and closes the ring.
                for (float t = 0; t <= MathHelper.TwoPi; t += step)
                {
                    vertices[currentVert++] = new VertexPositionColor(
                        new Vector3((float)Math.Cos(t), (float)Math.Sin(t), 0), Color.White);
                }

                for (float t = 0; t <= MathHelper.TwoPi; t += step)
                {
                    vertices[currentVert++] = new VertexPositionColor(
                        new Vector3((float)Math.Cos(t), 0, (float)Math.Sin(t)), Color.White);
                }

                for (float t = 0; t <= MathHelper.TwoPi; t += step)
                {
                    vertices[currentVert++] = new VertexPositionColor(
                        new Vector3(0, (float)Math.Cos(t), (float)Math.Sin(t)), Color.White);
                }

                vertBuffer = new VertexBuffer(graphicsDevice, vertices.Length * VertexPositionColor.SizeInBytes, BufferUsage.None);
                vertBuffer.SetData<VertexPositionColor>(vertices);
            }

            /// <summary>
            /// Draws each ring in its own colour. The buffer is built lazily with 30 segments on
            /// first use, so callers need not call InitializeGraphics themselves.
            /// </summary>
            public static void Render(BoundingSphere sphere, GraphicsDevice graphicsDevice,
              Matrix view, Matrix projection, Color xyColor, Color xzColor, Color yzColor)
            {
                if (vertBuffer == null)
                    InitializeGraphics(graphicsDevice, 30);

                graphicsDevice.VertexDeclaration = vertDecl;
                graphicsDevice.Vertices[0].SetSource(vertBuffer, 0, VertexPositionColor.SizeInBytes);

                // Turns the unit circles into this sphere: scale by Radius first, then translate
                // to Center (row-vector order applies the left matrix first).
                effect.World =
                    Matrix.CreateScale(sphere.Radius) *
                    Matrix.CreateTranslation(sphere.Center);
                effect.View = view;
                effect.Projection = projection;

                effect.DiffuseColor = xyColor.ToVector3();
                effect.Begin();
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, sphereResolution);
                    // A change to DiffuseColor inside an active pass reaches the GPU only after
                    // CommitChanges, so each ring gets its own colour.
                    effect.DiffuseColor = xzColor.ToVector3();
                    effect.CommitChanges();
                    // Start vertex sphereResolution + 1 skips past the XY ring to the XZ ring;
                    // every strip draws sphereResolution line segments.
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, sphereResolution + 1, sphereResolution);
                    effect.DiffuseColor = yzColor.ToVector3();
                    effect.CommitChanges();
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, (sphereResolution + 1) * 2, sphereResolution);
                    pass.End();
                }
                effect.End();
            }

            /// <summary>
            /// Same drawing with one colour for all three rings, so no CommitChanges is needed
            /// between the strips.
            /// </summary>
            public static void Render(BoundingSphere sphere, GraphicsDevice graphicsDevice,
              Matrix view, Matrix projection, Color color)
            {
                if (vertBuffer == null)
                    InitializeGraphics(graphicsDevice, 30);

                graphicsDevice.VertexDeclaration = vertDecl;
                graphicsDevice.Vertices[0].SetSource(vertBuffer, 0, VertexPositionColor.SizeInBytes);

                effect.World =
                    Matrix.CreateScale(sphere.Radius) *
                    Matrix.CreateTranslation(sphere.Center);
                effect.View = view;
                effect.Projection = projection;

                effect.DiffuseColor = color.ToVector3();
                effect.Begin();
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, sphereResolution);
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, sphereResolution + 1, sphereResolution);
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, (sphereResolution + 1) * 2, sphereResolution);
                    pass.End();
                }
                effect.End();
            }
        }

        /// <summary>
        /// Local player's gamertag and score; CurrentScore is what the packets send, the HUD shows
        /// and GameOverScreen receives.
        /// </summary>
        private Player playerOne = new Player();
        /// <summary>
        /// Name and score of the one remote player, overwritten by every PlayerData packet; with
        /// more than two gamers the last packet read wins.
        /// </summary>
        private Player remotePlayer = new Player();

        /// <summary>
        /// Per-frame player state goes out through packetWriter and is read back through
        /// packetReader; obstacle placement at load uses the separate obstacle pair.
        /// </summary>
        PacketWriter packetWriter = new PacketWriter();
        PacketReader packetReader = new PacketReader();

        PacketWriter obstacleWriter = new PacketWriter();
        PacketReader obstacleReader = new PacketReader();

        PacketWriter greenPowerWriter = new PacketWriter();
        PacketReader greenPowerReader = new PacketReader();

        PacketWriter bluePowerWriter = new PacketWriter();
        PacketReader bluePowerReader = new PacketReader();

        PacketWriter redPowerWriter = new PacketWriter();
        PacketReader redPowerReader = new PacketReader();

        PacketWriter yellowPowerWriter = new PacketWriter();
        PacketReader yellowPowerReader = new PacketReader();

        /// <summary>
        /// Created in LoadContent only if still null; UnloadContent unloads its assets, and the
        /// lobby screen is handed this same instance.
        /// </summary>
        ContentManager content;
        SpriteFont gameFont;
        SpriteFont gameFont2;
        SpriteFont gameFont3;
        SpriteFont tagFont;
        GraphicsDevice grDevice;

        /// <summary>
        /// Audio engine and banks opened from the project's audio files in LoadContent and disposed
        /// in UnloadContent and in the GameOver branch of UpdateLevelTimer.
        /// </summary>
        AudioEngine audioEngine;
        SoundBank soundBank;
        WaveBank waveBank;

        /// <summary>
        /// Looked up among the game's components in LoadContent, drawn explicitly in Draw, and
        /// hidden when the round ends.
        /// </summary>
        BloomComponent bloom;
        int bloomSettingsIndex;

        /// <summary>
        /// In a network session the screen counts as active whenever it is not exiting, so Update
        /// keeps running the round even while another screen such as the pause menu has focus.
        /// Without a session it falls back to GameScreen.IsActive.
        /// </summary>
        bool IsActive
        {
            get
            {
                if (netwSession == null)
                    return base.IsActive;
                else
                    return !IsExiting;
            }
        }

        /// <summary>
        /// Written as the first int of every packet. The numeric values (PlayerData 0, ObstacleData
        /// 1) travel over the wire, so every peer must use the same member order.
        /// </summary>
        public enum PacketTypes
        {
            PlayerData,
            ObstacleData,
        }

        /// <summary>
        /// Lagging copy of the craft's rotation that the camera follows; UpdateViewMatrix moves it
        /// 5% of the way toward the craft on each call.
        /// </summary>
        Quaternion specialCameraRotation = Quaternion.Identity;
        float leftrightRot = MathHelper.PiOver2;
        float updownRot = -MathHelper.Pi / 15.0f;

        /// <summary>
        /// The craft this machine steers with HandleInput. Each frame its state is copied into the
        /// local gamer's Tag craft, which is what gets drawn and sent.
        /// </summary>
        WaterCraft localWaterCraft;
        /// <summary>
        /// Colour and vehicle number handed to the constructor and read by SetLocalPlayerVehicle
        /// when it builds localWaterCraft.
        /// </summary>
        Color localColor;
        int localVehicle;

        /// <summary>
        /// Holds the moving surface height; UpdateWaterLevel swings it, and balls and obstacles are
        /// updated against it.
        /// </summary>
        Water water = new Water();

        /// <summary>
        /// Shared by the tree wind in DrawTreeBillboards and the water shader in DrawWater.
        /// </summary>
        Vector3 windDirection = new Vector3(1, 0, 0);
        float windForce = 0.002f;

        /// <summary>
        /// Collision sphere of the local craft. Its centre follows the craft every frame, and
        /// LoadVertices sets its radius from VehicleType.
        /// </summary>
        BoundingSphere playerBoundingSphere = new BoundingSphere();
        /// <summary>
        /// Collision sphere of the remote craft, taken exactly as the remote machine sent it in its
        /// latest PlayerData packet.
        /// </summary>
        BoundingSphere remoteBoundingSphere = new BoundingSphere();
        /// <summary>
        /// Per-frame multiplier on Accel; at 0.99 a coasting speed halves in about 69 frames, since
        /// 0.99^69 ≈ 0.50.
        /// </summary>
        float VehicleDragFactor = .99f;
        /// <summary>
        /// Ten (x, z) points around the craft that CheckCollisionTerrain samples; SetupCPoints
        /// fills all ten rows.
        /// </summary>
        float[,] cPointsArray = new float[10, 2];

        /// <summary>
        /// Round mode. The field's default is PlayingScore (value 0), so a game type other than 1
        /// to 3 plays as score mode.
        /// </summary>
        enum GamePlayState
        {
            PlayingScore,
            PlayingTime,
            PlayingTag,
            GameOver
        }

        /// <summary>
        /// Which obstacle model LoadModels loads; SetGameOptions always sets it together with the
        /// matching WorldState.
        /// </summary>
        enum ObstaclePackage
        {
            Wood,
            Swamp,
            Snow,
            Volcano,
            Giant,
            Nuclear
        }

        /// <summary>
        /// Set by the constructor and afterwards changed only to GameOver by UpdateLevelTimer.
        /// </summary>
        GamePlayState currentGamePlayState;
        ObstaclePackage currentObstaclePackage;

        /// <summary>
        /// Chooses terrain textures, music, tree size, the HUD world name and which obstacle model
        /// DrawObstacles draws.
        /// </summary>
        enum WorldState
        {
            WoodWorld,
            SwampWorld,
            SnowWorld,
            VolcanoWorld,
            GiantWorld,
            NukeWorld
        }

        WorldState currentWorldState;

        /// <summary>
        /// Chooses the height map and the two start positions in LoadVertices; set from
        /// currentLevel 1 to 10.
        /// </summary>
        enum LevelState
        {
            Level1,
            Level2,
            Level3,
            Level4,
            Level5,
            Level6,
            Level7,
            Level8,
            Level9,
            Level10
        }

        LevelState currentLevelState;

        /// <summary>
        /// Result of the CheckCollision helpers, each of which returns either none or its own kind.
        /// </summary>
        enum CollisionType
        {
            none,
            Obstacle,
            Powerup,
            Terrain,
            Vehicle
        }

        /// <summary>
        /// Black gradient stretched behind the score texts at 30% opacity.
        /// </summary>
        Texture2D recTexture;
        /// <summary>
        /// Four terrain layers loaded per world. DrawTerrain binds sand, grass, rock and snow to
        /// xTexture0 to xTexture3, blended by each vertex's TexWeights from lowest to highest
        /// ground.
        /// </summary>
        Texture2D grassTexture;
        Texture2D sandTexture;
        Texture2D rockTexture;
        Texture2D snowTexture;
        /// <summary>
        /// Badge drawn at the bottom right of the HUD while the local craft is IT.
        /// </summary>
        Texture2D itGraphic;

        /// <summary>
        /// Sky texture; loaded per world, then replaced every frame by the texture
        /// GeneratePerlinNoise renders.
        /// </summary>
        Texture2D cloudMap;

        Model skyDome;

        /// <summary>
        /// Terrain below the water as seen from the main camera, rendered each frame by
        /// DrawRefractionMap and handed to the water shader.
        /// </summary>
        RenderTarget2D refractionRenderTarget;
        Texture2D refractionMap;

        /// <summary>
        /// Scene above the water seen from the mirrored camera; DrawReflectionMap fills it and
        /// DrawWater passes it with reflectionViewMatrix.
        /// </summary>
        RenderTarget2D reflectionRenderTarget;
        Texture2D reflectionMap;
        Matrix reflectionViewMatrix;

        VertexBuffer waterVertexBuffer;
        VertexDeclaration waterVertexDeclaration;
        Texture2D waterBumpMap;

        VertexBuffer treeVertexBuffer;
        VertexDeclaration treeVertexDeclaration;
        Effect bbEffect;
        Texture2D treeTexture;

        /// <summary>
        /// Target that GeneratePerlinNoise renders the cloud pattern into, using cloudStaticMap as
        /// its noise input.
        /// </summary>
        RenderTarget2D cloudsRenderTarget;
        Texture2D cloudStaticMap;

        /// <summary>
        /// Clip-space quad used for the full-screen cloud pass.
        /// </summary>
        VertexPositionTexture[] fullScreenVertices;
        VertexDeclaration fullScreenVertexDeclaration;

        /// <summary>
        /// Obstacle models; LoadModels loads only the one for the current ObstaclePackage and the
        /// others stay null.
        /// </summary>
        Model gatorHead;
        Model iceberg;
        Model canMojo;
        Model duck;
        Model nuclearBarrel;
        Model tntBarrel;

        /// <summary>
        /// One ball model per colour, shared by every ball of that colour.
        /// </summary>
        Model blueBall;
        Model redBall;
        Model greenBall;
        Model yellowBall;

        /// <summary>
        /// Green balls and their collision spheres, index for index; the X/Z pair holds the last
        /// spot CheckPositionGreen accepted. The blue, red and yellow groups below follow the same
        /// pattern.
        /// </summary>
        BouncingPowerup[] greenBalls;
        BoundingSphere[] greenBSpheres;
        int greenXPosition;
        int greenZPosition;

        BouncingPowerup[] blueBalls;
        BoundingSphere[] blueBSpheres;
        int blueXPosition;
        int blueZPosition;

        BouncingPowerup[] redBalls;
        BoundingSphere[] redBSpheres;
        int redXPosition;
        int redZPosition;

        BouncingPowerup[] yellowBalls;
        BoundingSphere[] yellowBSpheres;
        int yellowXPosition;
        int yellowZPosition;

        /// <summary>
        /// Guards the one-time allocation of the ball arrays in LoadContent.
        /// </summary>
        bool powerupsReady = false;
        /// <summary>
        /// Seconds an eaten ball stays hidden, by colour; UpdateGreens and its siblings compare
        /// each ball's counter against these fields.
        /// </summary>
        float greenRespawn = 70;
        float blueRespawn = 40;
        float redRespawn = 20;
        float yellowRespawn = 10;

        /// <summary>
        /// Ball counts per colour, 70 in all; rarer colours score more (green 100, blue 60, red 35,
        /// yellow 20).
        /// </summary>
        int greenBallCount = 10;
        int blueBallCount = 15;
        int redBallCount = 20;
        int yellowBallCount = 25;

        /// <summary>
        /// Floating obstacles and their collision spheres; the host picks their start spots and
        /// sends them to the other machines.
        /// </summary>
        BouncingPowerup[] obstacles;
        BoundingSphere[] obstacleSpheres;
        int obstacleXPosition;
        int obstacleZPosition;

        bool obstaclesLoaded = false;
        /// <summary>
        /// RespawnTime handed to each obstacle in SetupObstacles.
        /// </summary>
        float obstacleRespawn = 60;
        int obstacleCount = 60;

        /// <summary>
        /// Height map size in cells; the terrain covers x from 0 to width - 1 and z from 0 down to
        /// -(length - 1).
        /// </summary>
        int terrainWidth;
        int terrainLength;
        /// <summary>
        /// Ground heights in world units, 0 to 30 after LoadHeightData and smoothing, indexed [x,
        /// row].
        /// </summary>
        float[,] heightData;

        /// <summary>
        /// Timer display state set by UpdateLevelTimer. currentTime holds whole seconds, counted up
        /// in score mode and down otherwise, and gameplay and steering stop while it is 0.
        /// </summary>
        int currentMinutes;
        int currentSeconds;
        float currentFloatTime;
        int currentTime;
        float timeElapsed;
        string properSeconds;

        VertexBuffer terrainVertexBuffer;
        IndexBuffer terrainIndexBuffer;
        VertexDeclaration terrainVertexDeclaration;
        /// <summary>
        /// Main effect file holding the MultiTextured, Water, SkyDome and PerlinNoise techniques
        /// used by the draw methods.
        /// </summary>
        Effect effect;
        Matrix viewMatrix;
        Matrix projectionMatrix;
        Vector3 cameraPosition;

        float aspectRatio;
        SpriteBatch sBatch;
        /// <summary>
        /// Sprite batch with text alignment options, used for every HUD string.
        /// </summary>
        AlignedSpriteBatch asBatch;

        /// <summary>
        /// Set when HandlePlayerInput opens the pause menu; the Back-button reset only works while
        /// it is false.
        /// </summary>
        bool gamePaused = false;
        /// <summary>
        /// This frame's movement direction: -Z rotated by the craft's CurrentDirection.
        /// </summary>
        Vector3 addVector;
        /// <summary>
        /// Yaw from the previous input call, used to snap the turn to zero when the stick eases
        /// back.
        /// </summary>
        float oldYaw = 0;
        /// <summary>
        /// Index of the rim sample point that last touched terrain.
        /// </summary>
        int collisionPoint;
        /// <summary>
        /// Millisecond timers for the colliding, bouncing, crashing and just-tagged states; each
        /// goes back to 0 when its state ends.
        /// </summary>
        float playerCollideTime = 0;
        float playerBounceTime = 0;
        float playerCrashTime = 0;
        float playerTagTime = 0;
        /// <summary>
        /// Milliseconds since waiting ended (drives gameJustStarted) and milliseconds spent waiting
        /// for the other player.
        /// </summary>
        float gsTime = 0;
        float waitTime = 0;
        /// <summary>
        /// Set once the host has reconciled the starting IT flags against its first PlayerData
        /// packet.
        /// </summary>
        bool initialTagChecked = false;

        /// <summary>
        /// Camera frustum used to skip balls and obstacles the camera cannot see; UpdateViewMatrix
        /// overwrites its Matrix on every call.
        /// </summary>
        BoundingFrustum bf;

        #endregion

        #region Initialization


        /// <summary>
        /// Stores the session and the lobby choices and subscribes to session events; all content
        /// loads later in LoadContent. wn and ln become the static world and level numbers.
        /// </summary>
        public MultiGameplayScreen(NetworkSession networkSession, StorageDevice stDevice, int wn, int ln, Color lColor, int lVehicle, int currentGameType)
        {
            Guide.NotificationPosition = NotificationPosition.BottomCenter;
            
            // LoadContent and Update use the session without null checks, so the screen must be
            // built with a live session.
            netwSession = networkSession;
            sDevice = stDevice;

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Any value other than 1, 2 or 3 leaves the default PlayingScore.
            if (currentGameType == 1)
                currentGamePlayState = GamePlayState.PlayingScore;
            if (currentGameType == 2)
                currentGamePlayState = GamePlayState.PlayingTime;
            if (currentGameType == 3)
                currentGamePlayState = GamePlayState.PlayingTag;

            gameType = currentGameType;
            currentWorld = wn;
            currentLevel = ln;
            localColor = lColor;
            localVehicle = lVehicle;

            // Subscribes the two handlers below; UnloadContent removes them again.
            HookSessionEvents();
        }

        void HookSessionEvents()
        {
            netwSession.SessionEnded += SessionEndedEventHandler;
            netwSession.GamerLeft += GamerLeftEventHandler;
        }

        /// <summary>
        /// Shows why the session ended and then, in finally, disposes the session, sets the field
        /// to null and loads the main menu. Because the field is null afterwards,
        /// confirmSessionEnded only closes the box.
        /// </summary>
        void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            try
            {
                // The EndReason enum value's name becomes the message text.
                errorMessage = e.EndReason.ToString();
                // The empty catch swallows a failure to open the box, such as the guide already
                // being visible, and finally still runs.
                Guide.BeginShowMessageBox("Network Session Ended", errorMessage, new[] { "Ok" }, 0, MessageBoxIcon.None, confirmSessionEnded, null);
            }
            catch
            {
            }
            finally
            {
                netwSession.Dispose();
                netwSession = null;

                // Runs in finally, so the main menu loads even when the message box could not be
                // shown.
                LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MainMenuScreen(sDevice));
            }
        }

        /// <summary>
        /// Message box callback; EndShowMessageBox must be called to finish the asynchronous call
        /// started by BeginShowMessageBox.
        /// </summary>
        void confirmSessionEnded(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);

            // The handler has already disposed the session and gone to the main menu.
            if (netwSession == null)
                return;

            try 
            { 
                // Returns to the lobby with the still-open session, handing over this screen's
                // ContentManager.
                LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new LobbyScreen(content, netwSession, sDevice));
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Reacts only when the gamer who left was the host and this machine is the single gamer
        /// still in the session.
        /// </summary>
        void GamerLeftEventHandler(object sender, GamerLeftEventArgs e)
        {
            if ((e.Gamer.IsHost) && (netwSession.AllGamers.Count == 1))
            {
                Guide.BeginShowMessageBox(
                    "Host Left the Game",
                    "The host has left the game and you are the last person in the game.\nYou will now be returned to the main game menu.",
                    new[] { "Ok" }, 0, MessageBoxIcon.None, confirmHostLeft, null);
            }
        }

        /// <summary>
        /// Runs after the player closes the host-left box: goes to the main menu, disposes the
        /// session and sets the field to null.
        /// </summary>
        void confirmHostLeft(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);

            try
            {
                LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MainMenuScreen(sDevice));
            }

            catch
            {
            }

            finally
            {
                netwSession.Dispose();
                netwSession = null;

                LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MainMenuScreen(sDevice));
            }
        }

        /// <summary>
        /// Load graphics content.
        /// </summary>
        public override void LoadContent()
        {
            // Created once; UnloadContent only unloads its assets, so a later LoadContent on the
            // same screen reuses the object.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            gameFont = content.Load<SpriteFont>(@"Fonts\gamefont");
            gameFont2 = content.Load<SpriteFont>(@"Fonts\gamefont2");
            gameFont3 = content.Load<SpriteFont>(@"Fonts\gamefont3");
            tagFont = content.Load<SpriteFont>(@"Fonts\tagFont");

            grDevice = ScreenManager.GraphicsDevice;
            sBatch = new SpriteBatch(grDevice);
            asBatch = new AlignedSpriteBatch(grDevice);
            // Taken from the viewport and used for the projection matrix below.
            aspectRatio = grDevice.Viewport.AspectRatio;

            effect = content.Load<Effect>(@"FX\MainEffects");
            bbEffect = content.Load<Effect>(@"FX\bbEffect");

            recTexture = content.Load<Texture2D>(@"MenuStuff\BlackGradient");

            // Built before the camera matrices exist; UpdateViewMatrix replaces its Matrix every
            // time it runs.
            bf = new BoundingFrustum(viewMatrix * projectionMatrix);

            // Must come before UpdateViewMatrix, which reads localWaterCraft's position and
            // rotation.
            SetLocalPlayerVehicle();

            UpdateViewMatrix();

            // 45° field of view with near plane 0.3 and far plane 1000, which leaves room for the
            // sky dome drawn at scale 100 around the camera.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4,
                                                                   aspectRatio, 0.30f, 1000.0f);

            PresentationParameters pp = grDevice.PresentationParameters;

            // Refraction, reflection and cloud targets all take the back buffer's size and the
            // display format, with one mip level.
            refractionRenderTarget = new RenderTarget2D(grDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1,
                                                        grDevice.DisplayMode.Format);
            reflectionRenderTarget = new RenderTarget2D(grDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1,
                                                        grDevice.DisplayMode.Format);
            skyDome = content.Load<Model>(@"SkyDome\dome");
            // The dome gets its own clone of the main effect, so DrawSkyDome can set the SkyDome
            // technique and parameters on it without changing the terrain and water effect.
            skyDome.Meshes[0].MeshParts[0].Effect = effect.Clone(grDevice);
            cloudsRenderTarget = new RenderTarget2D(grDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1,
                                                        grDevice.DisplayMode.Format);

            // The engine must exist before the wave and sound banks, which each take it as an
            // argument.
            audioEngine = new AudioEngine(@"Content\Audio\R3GameSounds.xgs");
            waveBank = new WaveBank(audioEngine, @"Content\Audio\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content\Audio\Sound Bank.xsb");

            #region Vehicle & Player Stuff

            // Gives every gamer in the session a new WaterCraft as Tag. UpdateLocalGamer,
            // ReadIncomingPackets and Draw all cast Tag to WaterCraft, so this must run before the
            // first Update or Draw.
            if (netwSession != null)
            {
                for (int i = 0; i < netwSession.AllGamers.Count; i++)
                {
                    int newVehicle = 0;

                    // In trial mode the vehicle and colour are always 1 and blue. Otherwise
                    // RandomNumber returns min up to max.
                    if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                        newVehicle = 1;
                    else
                        newVehicle = RandomNumber(1, 6);

                    localVehicle = newVehicle;

                    int newColor = 0;

                    if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                        newColor = 1;
                    else
                        newColor = RandomNumber(1, 4);

                    // Colour number 1 to 4 maps to blue, green, yellow and red.
                    if (newColor == 1)
                        localColor = Color.Blue;
                    if (newColor == 2)
                        localColor = Color.Green;
                    if (newColor == 3)
                        localColor = Color.Yellow;
                    if (newColor == 4)
                        localColor = Color.Red;

                    // Remote gamers' Tag crafts get their state only from PlayerData packets.
                    netwSession.AllGamers[i].Tag = new WaterCraft(content);
                }
            }

            #endregion

            #region Obstacles

            // The obstacle and ball arrays are allocated once per screen; the flags make a second
            // LoadContent reuse them.
            if (!obstaclesLoaded)
            {
                obstacles = new BouncingPowerup[obstacleCount];
                obstacleSpheres = new BoundingSphere[obstacleCount];

                for (int i = 0; i < obstacleCount; i++)
                {
                    obstacles[i] = new BouncingPowerup();
                    obstacleSpheres[i] = new BoundingSphere();
                }

                obstaclesLoaded = true;
            }

            #endregion

            #region Balls

            if (!powerupsReady)
            {
                #region Greens

                greenBalls = new BouncingPowerup[greenBallCount];
                greenBSpheres = new BoundingSphere[greenBallCount];

                for (int i = 0; i < greenBallCount; i++)
                {
                    greenBalls[i] = new BouncingPowerup();
                    greenBSpheres[i] = new BoundingSphere();
                }

                #endregion

                #region Blues

                blueBalls = new BouncingPowerup[blueBallCount];
                blueBSpheres = new BoundingSphere[blueBallCount];

                for (int i = 0; i < blueBallCount; i++)
                {
                    blueBalls[i] = new BouncingPowerup();
                    blueBSpheres[i] = new BoundingSphere();
                }

                #endregion

                #region Reds

                redBalls = new BouncingPowerup[redBallCount];
                redBSpheres = new BoundingSphere[redBallCount];

                for (int i = 0; i < redBallCount; i++)
                {
                    redBalls[i] = new BouncingPowerup();
                    redBSpheres[i] = new BoundingSphere();
                }

                #endregion

                #region Yellows

                yellowBalls = new BouncingPowerup[yellowBallCount];
                yellowBSpheres = new BoundingSphere[yellowBallCount];

                for (int i = 0; i < yellowBallCount; i++)
                {
                    yellowBalls[i] = new BouncingPowerup();
                    yellowBSpheres[i] = new BoundingSphere();
                }

                #endregion

                powerupsReady = true;
            }
            #endregion

            // LoadPlayers calls SetGameOptions, which sets the world, level and obstacle package.
            // The music switch, LoadVertices, LoadModels and LoadTextures all read those states,
            // so this call has to come first.
            LoadPlayers();

            // Starts the world's background cue; no handle is kept, so nothing in this screen
            // stops it individually.
            switch (currentWorldState)
            {
                case WorldState.WoodWorld:
                    soundBank.PlayCue("WoodBackground");
                    break;

                case WorldState.SwampWorld:
                    soundBank.PlayCue("SwampBackground");
                    break;

                case WorldState.SnowWorld:
                    soundBank.PlayCue("SnowBackground");
                    break;

                case WorldState.VolcanoWorld:
                    soundBank.PlayCue("IslandBackground2");
                    break;

                case WorldState.GiantWorld:
                    soundBank.PlayCue("Miniland");
                    break;

                case WorldState.NukeWorld:
                    soundBank.PlayCue("NuclearBackground");
                    break;
            }

            // LoadVertices builds heightData, which the SetupObstacles and ball Setup methods read
            // through GetTerrainHeightAt, so it has to run before them.
            LoadVertices();
            LoadModels();
            LoadTextures();
            LoadWater();

            // First throws if no BloomComponent is registered with the game; preset 6 of
            // BloomSettings.PresetSettings is used.
            bloom = FindComponent<BloomComponent>();
            bloomSettingsIndex = 6;
            bloom.Settings = BloomSettings.PresetSettings[bloomSettingsIndex];

            bloom.Visible = true;

            // The allocation block above sets this flag, so obstacles are always placed here.
            if(obstaclesLoaded)
                SetupObstacles();
            
            SetupGreens();
            SetupBlues();
            SetupReds();
            SetupYellows();

            // Set again so a reloaded screen waits for the other player before its timer starts.
            waitingForPlayer = true;

            // From here the local craft reports IsInGame in its packets, which ends the wait on
            // the other machine.
            localWaterCraft.IsInGame = true;

            // Collects load-time garbage before play starts, and ResetElapsedTime keeps the long
            // load out of the first frame's elapsed time.
            GC.Collect();

            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Builds the local craft from localColor and localVehicle and rolls whether it starts as
        /// IT. The host later reconciles the two players' flags in ReadIncomingPackets.
        /// </summary>
        private void SetLocalPlayerVehicle()
        {
            localWaterCraft = new WaterCraft(content);
            localWaterCraft.Color = localColor;
            localWaterCraft.VehicleType = localVehicle;
            localWaterCraft.IsInGame = false;
            // RandomBetween(1, 50) yields 1 to 49: rolls 1 to 25 start untagged and 26 to 49 start
            // tagged, so 24 of the 49 values start the craft as IT.
            int tagRoll = RandomBetween(1, 50);

            if (tagRoll <= 25)
                localWaterCraft.IsTagged = false;
            else if (tagRoll > 25)
                localWaterCraft.IsTagged = true;

            // Reset and Update give the craft a valid Position for the sphere below; LoadVertices
            // later sets the level's start position and the vehicle's radius.
            localWaterCraft.Reset();
            localWaterCraft.Update();

            playerBoundingSphere.Radius = .7f;
            playerBoundingSphere.Center = localWaterCraft.Position;
        }

        /// <summary>
        /// On the host, rolls a submerged start spot for each obstacle and sends every one as an
        /// ObstacleData packet of type, index and position; a non-host reads those packets instead.
        /// Every machine then sets each obstacle's sphere, respawn values and a random rotation.
        /// </summary>
        private void SetupObstacles()
        {
            foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
            {
                if (gamer.IsHost)
                {
                    for (int i = 0; i < obstacleCount; i++)
                    {
                        bool gotPosition = false;

                        // Repeats until a spot passes CheckPositionObstacle and equals no
                        // obstacle's current StartPosition.
                        while (gotPosition == false)
                        {
                            if (CheckPositionObstacle())
                            {
                                gotPosition = true;
                                bool foundPosition = false;

                                // Each branch sets foundPosition, so this while makes one scan
                                // over every slot; a slot with an equal StartPosition clears
                                // gotPosition, so a new spot is drawn.
                                while (foundPosition == false)
                                {
                                    for (int j = 0; j < obstacleCount; j++)
                                    {
                                        if (obstacles[j] != null)
                                        {
                                            if (obstacles[j].StartPosition == new Vector3(obstacleXPosition, waterHeight, obstacleZPosition))
                                            {
                                                foundPosition = true;
                                                gotPosition = false;
                                            }

                                            else
                                            {
                                                foundPosition = true;
                                            }
                                        }

                                        else
                                        {
                                            foundPosition = true;
                                        }
                                    }
                                }

                                // Stored even after a clash; the next try overwrites it.
                                obstacles[i].StartPosition = new Vector3(obstacleXPosition, waterHeight, obstacleZPosition);
                            }

                            else
                            {
                                gotPosition = false;
                            }
                        }
                    }

                    // One packet per obstacle; ReliableInOrder delivers every index, in the order
                    // sent.
                    for (int i = 0; i < obstacleCount; i++)
                    {
                        obstacleWriter.Write((int)PacketTypes.ObstacleData);
                        obstacleWriter.Write(i);
                        obstacleWriter.Write(obstacles[i].StartPosition);

                        // SendData without a recipient sends to every gamer in the session and
                        // empties the writer, so each loop iteration writes a fresh packet.
                        gamer.SendData(obstacleWriter, SendDataOptions.ReliableInOrder);
                    }
                }

                // A non-host drains whatever obstacle packets are available, obstacleCount times
                // over; later ObstacleData packets are handled in ReadIncomingPackets.
                if (!gamer.IsHost)
                {
                    for (int i = 0; i < obstacleCount; i++)
                    {
                        ReadIncomingObstaclePackets(gamer);
                    }
                }
            }

            // Runs on every machine once the StartPositions are known.
            for (int i = 0; i < obstacleCount; i++)
            {
                obstacleSpheres[i].Center = obstacles[i].StartPosition;
                // Obstacle spheres use radius 0.8, against 1.0 for the balls.
                obstacleSpheres[i].Radius = 0.8f;
                obstacles[i].Reset();
                obstacles[i].RespawnTime = obstacleRespawn;
                obstacles[i].RespawningTime = 0;
                // RandomNumber gives 1 to 359 inclusive; DrawObstacles passes this to
                // CreateRotationY, which reads it as radians.
                obstacles[i].Rotation = RandomNumber(1, 359);
            }
        }

        /// <summary>
        /// Places each green ball as SetupObstacles places obstacles, but locally with this
        /// machine's rand; ball layouts are not sent, so they can differ between players.
        /// </summary>
        private void SetupGreens()
        {
            for (int i = 0; i < greenBallCount; i++)
            {
                bool gotPosition = false;

                while (gotPosition == false)
                {
                    if (CheckPositionGreen())
                    {
                        gotPosition = true;
                        bool foundPosition = false;

                        while (foundPosition == false)
                        {
                            // Each branch sets foundPosition, so the scan runs once; a match with
                            // any ball's StartPosition clears gotPosition and a new spot is drawn.
                            for (int j = 0; j < greenBallCount; j++)
                            {
                                if (greenBalls[j] != null)
                                {
                                    if (greenBalls[j].StartPosition == new Vector3(greenXPosition, waterHeight, greenZPosition))
                                    {
                                        foundPosition = true;
                                        gotPosition = false;
                                    }

                                    else
                                    {
                                        foundPosition = true;
                                    }
                                }

                                else
                                {
                                    foundPosition = true;
                                }
                            }
                        }

                        greenBalls[i].StartPosition = new Vector3(greenXPosition, waterHeight, greenZPosition);
                    }

                    else if (gotPosition == false)
                    {
                        gotPosition = false;
                    }
                }
            }

            // Each ball gets a radius-1.0 sphere at its start, a reset and a cleared respawn
            // counter.
            for (int i = 0; i < greenBallCount; i++)
            {
                greenBSpheres[i].Center = greenBalls[i].StartPosition;
                greenBSpheres[i].Radius = 1.0f;
                greenBalls[i].Reset();
                greenBalls[i].RespawnTime = greenRespawn;
                greenBalls[i].RespawningTime = 0;
            }
        }

        /// <summary>
        /// Same placement as SetupGreens for the 15 blue balls, which respawn after 40 seconds.
        /// </summary>
        private void SetupBlues()
        {
            for (int i = 0; i < blueBallCount; i++)
            {
                bool gotPosition = false;

                while (gotPosition == false)
                {
                    if (CheckPositionBlue())
                    {
                        gotPosition = true;
                        bool foundPosition = false;

                        while (foundPosition == false)
                        {
                            for (int j = 0; j < blueBallCount; j++)
                            {
                                if (blueBalls[j] != null)
                                {
                                    if (blueBalls[j].StartPosition == new Vector3(blueXPosition, waterHeight, blueZPosition))
                                    {
                                        foundPosition = true;
                                        gotPosition = false;
                                    }

                                    else
                                    {
                                        foundPosition = true;
                                    }
                                }

                                else
                                {
                                    foundPosition = true;
                                }
                            }
                        }

                        blueBalls[i].StartPosition = new Vector3(blueXPosition, waterHeight, blueZPosition);
                    }

                    else if (gotPosition == false)
                    {
                        gotPosition = false;
                    }
                }
            }

            for (int i = 0; i < blueBallCount; i++)
            {
                blueBSpheres[i].Center = blueBalls[i].StartPosition;
                blueBSpheres[i].Radius = 1.0f;
                blueBalls[i].Reset();
                blueBalls[i].RespawnTime = blueRespawn;
                blueBalls[i].RespawningTime = 0;
            }
        }

        /// <summary>
        /// Same placement for the 20 red balls, which respawn after 20 seconds.
        /// </summary>
        private void SetupReds()
        {
            for (int i = 0; i < redBallCount; i++)
            {
                bool gotPosition = false;

                while (gotPosition == false)
                {
                    if (CheckPositionRed())
                    {
                        gotPosition = true;
                        bool foundPosition = false;

                        while (foundPosition == false)
                        {
                            for (int j = 0; j < redBallCount; j++)
                            {
                                if (redBalls[j] != null)
                                {
                                    if (redBalls[j].StartPosition == new Vector3(redXPosition, waterHeight, redZPosition))
                                    {
                                        foundPosition = true;
                                        gotPosition = false;
                                    }

                                    else
                                    {
                                        foundPosition = true;
                                    }
                                }

                                else
                                {
                                    foundPosition = true;
                                }
                            }
                        }

                        redBalls[i].StartPosition = new Vector3(redXPosition, waterHeight, redZPosition);
                    }

                    else if (gotPosition == false)
                    {
                        gotPosition = false;
                    }
                }
            }

            for (int i = 0; i < redBallCount; i++)
            {
                redBSpheres[i].Center = redBalls[i].StartPosition;
                redBSpheres[i].Radius = 1.0f;
                redBalls[i].Reset();
                redBalls[i].RespawnTime = redRespawn;
                redBalls[i].RespawningTime = 0;
            }
        }

        /// <summary>
        /// Same placement for the 25 yellow balls, which respawn after 10 seconds.
        /// </summary>
        private void SetupYellows()
        {
            for (int i = 0; i < yellowBallCount; i++)
            {
                bool gotPosition = false;

                while (gotPosition == false)
                {
                    if (CheckPositionYellow())
                    {
                        gotPosition = true;
                        bool foundPosition = false;

                        while (foundPosition == false)
                        {
                            for (int j = 0; j < yellowBallCount; j++)
                            {
                                if (yellowBalls[j] != null)
                                {
                                    if (yellowBalls[j].StartPosition == new Vector3(yellowXPosition, waterHeight, yellowZPosition))
                                    {
                                        foundPosition = true;
                                        gotPosition = false;
                                    }

                                    else
                                    {
                                        foundPosition = true;
                                    }
                                }

                                else
                                {
                                    foundPosition = true;
                                }
                            }
                        }

                        yellowBalls[i].StartPosition = new Vector3(yellowXPosition, waterHeight, yellowZPosition);
                    }

                    else if (gotPosition == false)
                    {
                        gotPosition = false;
                    }
                }
            }

            for (int i = 0; i < yellowBallCount; i++)
            {
                yellowBSpheres[i].Center = yellowBalls[i].StartPosition;
                yellowBSpheres[i].Radius = 1.0f;
                yellowBalls[i].Reset();
                yellowBalls[i].RespawnTime = yellowRespawn;
                yellowBalls[i].RespawningTime = 0;
            }
        }

        /// <summary>
        /// Draws x and z from 5 to 250 (Next excludes its upper bound) and accepts the spot when
        /// the ground there is at most waterHeight - 2 = 8, so under at least 2 units of water. Z
        /// is negated because terrain rows run along -Z, and GetTerrainHeightAt returns 0 off the
        /// map, so spots beyond the height map also pass.
        /// </summary>
        private bool CheckPositionGreen()
        {
            int newXPosition = rand.Next(5, 251);
            int newZPosition = rand.Next(5, 251);

            if (GetTerrainHeightAt(newXPosition, -newZPosition) <= waterHeight - 2.0f)
            {
                greenXPosition = newXPosition;
                greenZPosition = -newZPosition;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as CheckPositionGreen, writing the blue fields.
        /// </summary>
        private bool CheckPositionBlue()
        {
            int newXPosition = rand.Next(5, 251);
            int newZPosition = rand.Next(5, 251);

            if (GetTerrainHeightAt(newXPosition, -newZPosition) <= waterHeight - 2.0f)
            {
                blueXPosition = newXPosition;
                blueZPosition = -newZPosition;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as CheckPositionGreen, writing the red fields.
        /// </summary>
        private bool CheckPositionRed()
        {
            int newXPosition = rand.Next(5, 251);
            int newZPosition = rand.Next(5, 251);

            if (GetTerrainHeightAt(newXPosition, -newZPosition) <= waterHeight - 2.0f)
            {
                redXPosition = newXPosition;
                redZPosition = -newZPosition;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as CheckPositionGreen, writing the yellow fields.
        /// </summary>
        private bool CheckPositionYellow()
        {
            int newXPosition = rand.Next(5, 251);
            int newZPosition = rand.Next(5, 251);

            if (GetTerrainHeightAt(newXPosition, -newZPosition) <= waterHeight - 2.0f)
            {
                yellowXPosition = newXPosition;
                yellowZPosition = -newZPosition;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as CheckPositionGreen, writing the obstacle fields.
        /// </summary>
        private bool CheckPositionObstacle()
        {
            int newXPosition = rand.Next(5, 251);
            int newZPosition = rand.Next(5, 251);

            if (GetTerrainHeightAt(newXPosition, -newZPosition) <= waterHeight - 2.0f)
            {
                obstacleXPosition = newXPosition;
                obstacleZPosition = -newZPosition;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps currentLevel 1 to 10 and currentWorld 1 to 6 onto their enums. A value out of range
        /// keeps the previous state, which on a new screen is Level1 and WoodWorld.
        /// </summary>
        private void SetGameOptions()
        {
            #region Setup Level

            if (currentLevel == 1)
                currentLevelState = LevelState.Level1;

            if (currentLevel == 2)
                currentLevelState = LevelState.Level2;

            if (currentLevel == 3)
                currentLevelState = LevelState.Level3;

            if (currentLevel == 4)
                currentLevelState = LevelState.Level4;

            if (currentLevel == 5)
                currentLevelState = LevelState.Level5;

            if (currentLevel == 6)
                currentLevelState = LevelState.Level6;

            if (currentLevel == 7)
                currentLevelState = LevelState.Level7;

            if (currentLevel == 8)
                currentLevelState = LevelState.Level8;

            if (currentLevel == 9)
                currentLevelState = LevelState.Level9;

            if (currentLevel == 10)
                currentLevelState = LevelState.Level10;

            #endregion

            #region Set World

            // World and obstacle package are set together, so DrawObstacles, which switches on the
            // world, finds the model LoadModels loaded by package.
            if (currentWorld == 1)
            {
                currentWorldState = WorldState.WoodWorld;
                currentObstaclePackage = ObstaclePackage.Wood;
            }

            if (currentWorld == 2)
            {
                currentWorldState = WorldState.SwampWorld;
                currentObstaclePackage = ObstaclePackage.Swamp;
            }

            if (currentWorld == 3)
            {
                currentWorldState = WorldState.SnowWorld;
                currentObstaclePackage = ObstaclePackage.Snow;
            }

            if (currentWorld == 4)
            {
                currentWorldState = WorldState.VolcanoWorld;
                currentObstaclePackage = ObstaclePackage.Volcano;
            }

            if (currentWorld == 5)
            {
                currentWorldState = WorldState.GiantWorld;
                currentObstaclePackage = ObstaclePackage.Giant;
            }

            if (currentWorld == 6)
            {
                currentWorldState = WorldState.NukeWorld;
                currentObstaclePackage = ObstaclePackage.Nuclear;
            }

            #endregion
        }

        /// <summary>
        /// The surface starts at the base height and moving upward.
        /// </summary>
        private void LoadWater()
        {
            water.Height = waterHeight;
            water.IsWavingUp = true;
            water.IsWavingDown = false;
        }

        /// <summary>
        /// For each local gamer, sets the game options and takes the gamertag, with a fresh score
        /// of 0, for the HUD and packets; with several local gamers the last one's gamertag stays.
        /// </summary>
        private void LoadPlayers()
        {
            foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
            {
                SetGameOptions();

                if (gamer.IsLocal)
                {
                    playerOne.PlayerName = gamer.Gamertag;
                    playerOne.CurrentScore = 0;
                }
            }
        }

        /// <summary>
        /// Loads the IT badge and, per world, the four terrain layers, cloud and water bump maps
        /// and tree texture, and builds a 32 × 32 noise map for the cloud pass.
        /// </summary>
        private void LoadTextures()
        {
            itGraphic = content.Load<Texture2D>(@"MenuStuff\itGraphic");

            switch (currentWorldState)
            {
                case WorldState.WoodWorld:
                    {
                        snowTexture = content.Load<Texture2D>(@"WorldTextures\World1snow-a");
                        rockTexture = content.Load<Texture2D>(@"WorldTextures\World1rock-b");
                        grassTexture = content.Load<Texture2D>(@"WorldTextures\World1BrownDirt-c");
                        sandTexture = content.Load<Texture2D>(@"WorldTextures\World1riverbottom-d");
                        cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                        waterBumpMap = content.Load<Texture2D>(@"WaterTextures\riverWater2");
                        treeTexture = content.Load<Texture2D>(@"TreeTextures\WoodTree");
                        cloudStaticMap = CreateStaticMap(32);
                        break;
                    }

                case WorldState.SwampWorld:
                    {
                        snowTexture = content.Load<Texture2D>(@"WorldTextures\World2DarkGreens-a");
                        rockTexture = content.Load<Texture2D>(@"WorldTextures\World2DarkBrown-b");
                        grassTexture = content.Load<Texture2D>(@"WorldTextures\World2GrassyMoss-c");
                        sandTexture = content.Load<Texture2D>(@"WorldTextures\World2BrownishGuck-d");
                        cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                        waterBumpMap = content.Load<Texture2D>(@"WaterTextures\riverWater2");
                        treeTexture = content.Load<Texture2D>(@"TreeTextures\SwampTree");
                        cloudStaticMap = CreateStaticMap(32);
                        break;
                    }

                case WorldState.SnowWorld:
                    {
                        snowTexture = content.Load<Texture2D>(@"WorldTextures\World3snow-a");
                        rockTexture = content.Load<Texture2D>(@"WorldTextures\World3rock-b");
                        grassTexture = content.Load<Texture2D>(@"WorldTextures\World3BrownDirt-c");
                        sandTexture = content.Load<Texture2D>(@"WorldTextures\World3riverbottom-d");
                        cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                        waterBumpMap = content.Load<Texture2D>(@"WaterTextures\riverWater2");
                        treeTexture = content.Load<Texture2D>(@"TreeTextures\SnowTree");
                        cloudStaticMap = CreateStaticMap(32);
                        break;
                    }

                case WorldState.VolcanoWorld:
                    {
                        snowTexture = content.Load<Texture2D>(@"WorldTextures\World4BlackRock-a");
                        rockTexture = content.Load<Texture2D>(@"WorldTextures\World4GreyRock-b");
                        grassTexture = content.Load<Texture2D>(@"WorldTextures\World4BlackMossyRock-c");
                        sandTexture = content.Load<Texture2D>(@"WorldTextures\World4BlackSand-d");
                        cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                        waterBumpMap = content.Load<Texture2D>(@"WaterTextures\riverWater2");
                        treeTexture = content.Load<Texture2D>(@"TreeTextures\IslandTree");
                        cloudStaticMap = CreateStaticMap(32);
                        break;
                    }

                case WorldState.GiantWorld:
                    {
                        snowTexture = content.Load<Texture2D>(@"WorldTextures\World5blackrock-a");
                        rockTexture = content.Load<Texture2D>(@"WorldTextures\World5whiterock-b");
                        grassTexture = content.Load<Texture2D>(@"WorldTextures\World5GreenGrass-c");
                        sandTexture = content.Load<Texture2D>(@"WorldTextures\World5whitesandbottom-d");
                        cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                        waterBumpMap = content.Load<Texture2D>(@"WaterTextures\riverWater2");
                        treeTexture = content.Load<Texture2D>(@"TreeTextures\GiantTree");
                        cloudStaticMap = CreateStaticMap(32);
                        break;
                    }

                case WorldState.NukeWorld:
                    {
                        snowTexture = content.Load<Texture2D>(@"WorldTextures\World6whitebrightgreyrock-a");
                        rockTexture = content.Load<Texture2D>(@"WorldTextures\World6flourescentgreen-b");
                        grassTexture = content.Load<Texture2D>(@"WorldTextures\World6whitegreyrubblerock-c");
                        sandTexture = content.Load<Texture2D>(@"WorldTextures\World6flourescentorange-ish-d");
                        cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                        waterBumpMap = content.Load<Texture2D>(@"WaterTextures\riverWater2");
                        treeTexture = content.Load<Texture2D>(@"TreeTextures\NukeTree");
                        cloudStaticMap = CreateStaticMap(32);
                        break;
                    }
            }
        }

        /// <summary>
        /// Loads only the obstacle model for the current package, plus all four ball models.
        /// </summary>
        private void LoadModels()
        {
            switch (currentObstaclePackage)
            {
                case ObstaclePackage.Wood:
                    {
                        duck = content.Load<Model>(@"Models\Obstacles\Rubber-duck");
                        break;
                    }

                case ObstaclePackage.Swamp:
                    {
                        gatorHead = content.Load<Model>(@"Models\Obstacles\alligator-Head");
                        break;
                    }

                case ObstaclePackage.Snow:
                    {
                        iceberg = content.Load<Model>(@"Models\Obstacles\ICE BtEX[2");
                        break;
                    }

                case ObstaclePackage.Volcano:
                    {
                        tntBarrel = content.Load<Model>(@"Models\Obstacles\TNT_drum");
                        break;
                    }

                case ObstaclePackage.Giant:
                    {
                        canMojo = content.Load<Model>(@"Models\Obstacles\Can");
                        break;
                    }

                case ObstaclePackage.Nuclear:
                    {
                        nuclearBarrel = content.Load<Model>(@"Models\Obstacles\Nuclear-Bailler");
                        break;
                    }
            }

            #region PowerUps

            blueBall = content.Load<Model>(@"Models\PowerUps\Ball-Blue");
            greenBall = content.Load<Model>(@"Models\PowerUps\Ball-Green");
            redBall = content.Load<Model>(@"Models\PowerUps\Ball-Red");
            yellowBall = content.Load<Model>(@"Models\PowerUps\Ball-Yellow");

            #endregion
        }

        /// <summary>
        /// Sets the local collision radius by vehicle type, loads and smooths the level's height
        /// map and sets the start spot, then builds the terrain buffers, water quad, tree
        /// billboards and full-screen quad.
        /// </summary>
        private void LoadVertices()
        {
            // Radii run from 0.60 to 0.85; a type outside 1 to 6 keeps the 0.7 set by
            // SetLocalPlayerVehicle.
            if (localWaterCraft.VehicleType == 1)
            {
                playerBoundingSphere.Radius = 0.60f;
                playerBoundingSphere.Center = localWaterCraft.Position;
            }

            if (localWaterCraft.VehicleType == 2)
            {
                playerBoundingSphere.Radius = 0.80f;
                playerBoundingSphere.Center = localWaterCraft.Position;
            }

            if (localWaterCraft.VehicleType == 3)
            {
                playerBoundingSphere.Radius = 0.85f;
                playerBoundingSphere.Center = localWaterCraft.Position;
            }

            if (localWaterCraft.VehicleType == 4)
            {
                playerBoundingSphere.Radius = 0.65f;
                playerBoundingSphere.Center = localWaterCraft.Position;
            }

            if (localWaterCraft.VehicleType == 5)
            {
                playerBoundingSphere.Radius = 0.60f;
                playerBoundingSphere.Center = localWaterCraft.Position;
            }

            if (localWaterCraft.VehicleType == 6)
            {
                playerBoundingSphere.Radius = 0.60f;
                playerBoundingSphere.Center = localWaterCraft.Position;
            }

            // Each level loads its own height map and smooths it once. Host and non-host start 5
            // units apart (Level1: x 160 at z -74 and -69), more than two spheres' radii together
            // (at most 1.7), so the crafts do not begin touching.
            switch (currentLevelState)
            {
                case LevelState.Level1:
                    Texture2D heightMap = content.Load<Texture2D>(@"HeightMaps\Level1"); LoadHeightData(heightMap);
                    SmoothTerrain(1);
                        Vector3 terrainScale = new Vector3(170, 15, -74);

                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(160, waterHeight, -74);
                            else
                                localWaterCraft.StartPosition = new Vector3(160, waterHeight, -69);
                        }

                        localWaterCraft.Reset();

                    break;

                case LevelState.Level2:
                    Texture2D heightMap2 = content.Load<Texture2D>(@"HeightMaps\Level2"); LoadHeightData(heightMap2);
                    SmoothTerrain(1);
                        Vector3 terrainScale2 = new Vector3(170, 15, -53);

                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(160, waterHeight, -53);
                            else
                                localWaterCraft.StartPosition = new Vector3(155, waterHeight, -53);
                        }

                        localWaterCraft.Reset();

                    break;

                case LevelState.Level3:
                    Texture2D heightMap3 = content.Load<Texture2D>(@"HeightMaps\Level3"); LoadHeightData(heightMap3);
                    SmoothTerrain(1);
                        Vector3 terrainScale3 = new Vector3(140, 15, -120);

                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(125, waterHeight, -120);
                            else
                                localWaterCraft.StartPosition = new Vector3(125, waterHeight, -115);
                        }

                        localWaterCraft.Reset();

                    break;
                case LevelState.Level4:
                    Texture2D heightMap4 = content.Load<Texture2D>(@"HeightMaps\Level4"); LoadHeightData(heightMap4);
                    SmoothTerrain(1);
                        Vector3 terrainScale4 = new Vector3(165, 15, -53);

                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(155, waterHeight, -53);
                            else
                                localWaterCraft.StartPosition = new Vector3(150, waterHeight, -53);
                        }

                        localWaterCraft.Reset();

                    break;
                case LevelState.Level5:
                    Texture2D heightMap5 = content.Load<Texture2D>(@"HeightMaps\Level5"); LoadHeightData(heightMap5);
                    SmoothTerrain(1);
                        Vector3 terrainScale5 = new Vector3(190, 15, -53);

                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(180, waterHeight, -53);
                            else
                                localWaterCraft.StartPosition = new Vector3(175, waterHeight, -48);
                        }

                        localWaterCraft.Reset();

                    break;
                case LevelState.Level6:
                    Texture2D heightMap6 = content.Load<Texture2D>(@"HeightMaps\Level6"); LoadHeightData(heightMap6);
                    SmoothTerrain(1);
                        Vector3 terrainScale6 = new Vector3(180, 15, -53);

                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(170, waterHeight, -48);
                            else
                                localWaterCraft.StartPosition = new Vector3(165, waterHeight, -48);
                        }

                        localWaterCraft.Reset();

                    break;
                case LevelState.Level7:
                    Texture2D heightMap7 = content.Load<Texture2D>(@"HeightMaps\Level7"); LoadHeightData(heightMap7);
                    SmoothTerrain(1);
                        Vector3 terrainScale7 = new Vector3(175, 15, -53);

                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(165, waterHeight, -53);
                            else
                                localWaterCraft.StartPosition = new Vector3(160, waterHeight, -53);
                        }

                        localWaterCraft.Reset();

                    break;
                case LevelState.Level8:
                    Texture2D heightMap8 = content.Load<Texture2D>(@"HeightMaps\Level8"); LoadHeightData(heightMap8);
                    SmoothTerrain(1);
                        Vector3 terrainScale8 = new Vector3(165, 15, -53);

                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(155, waterHeight, -53);
                            else
                                localWaterCraft.StartPosition = new Vector3(150, waterHeight, -53);
                        }

                        localWaterCraft.Reset();

                    break;
                case LevelState.Level9:
                    Texture2D heightMap9 = content.Load<Texture2D>(@"HeightMaps\Level9"); LoadHeightData(heightMap9);
                    SmoothTerrain(1);
                        Vector3 terrainScale9 = new Vector3(190, 15, -53);
                        
                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(180, waterHeight, -53);
                            else
                                localWaterCraft.StartPosition = new Vector3(175, waterHeight, -53);
                        }

                        localWaterCraft.Reset();

                    break;
                case LevelState.Level10:
                    Texture2D heightMap10 = content.Load<Texture2D>(@"HeightMaps\Level10"); LoadHeightData(heightMap10);
                    SmoothTerrain(1);
                        Vector3 terrainScale10 = new Vector3(180, 15, -53);
                        
                        foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                        {
                            if (gamer.IsHost)
                                localWaterCraft.StartPosition = new Vector3(170, waterHeight, -53);
                            else
                                localWaterCraft.StartPosition = new Vector3(165, waterHeight, -48);
                        }

                        localWaterCraft.Reset();

                    break;
            }

            // Order matters: normals need both vertices and indices, the GPU buffers need the
            // normals, and tree placement reads the normals from terrainVertices.
            VertexMultitextured[] terrainVertices = SetUpTerrainVertices();
            int[] terrainIndices = SetUpTerrainIndices();

            terrainVertices = CalculateNormals(terrainVertices, terrainIndices);

            CopyToTerrainBuffers(terrainVertices, terrainIndices);

            terrainVertexDeclaration = new VertexDeclaration(grDevice, VertexMultitextured.VertexElements);

            SetUpWaterVertices();

            waterVertexDeclaration = new VertexDeclaration(grDevice, VertexPositionTexture.VertexElements);
            
            // The red channel of this map sets tree density by region.
            Texture2D treeMap = content.Load<Texture2D>(@"TreeTextures\treeMap");
            List<Vector3> treeList = GenerateTreePositions(treeMap, terrainVertices);
            
            CreateTreeBillboardVerticesFromList(treeList);

            fullScreenVertices = SetUpFullscreenVertices();
            fullScreenVertexDeclaration = new VertexDeclaration(grDevice, VertexPositionTexture.VertexElements);
        }

        /// <summary>
        /// Reads each pixel's red channel (0 to 255) as a height and rescales so the lowest pixel
        /// becomes 0 and the highest 30. Example: min 20, max 220, pixel 120 gives (120 - 20) / 200
        /// × 30 = 15. The map needs at least two different red values, or the division is 0 / 0.
        /// </summary>
        private void LoadHeightData(Texture2D heightMap)
        {
            float minimumHeight = float.MaxValue;
            float maximumHeight = float.MinValue;

            terrainWidth = heightMap.Width;
            terrainLength = heightMap.Height;

            Color[] heightMapColors = new Color[terrainWidth * terrainLength];
            heightMap.GetData(heightMapColors);

            heightData = new float[terrainWidth, terrainLength];

            for (int x = 0; x < terrainWidth; x++)
            {
                for (int y = 0; y < terrainLength; y++)
                {
                    // Pixels are stored row-major: pixel (x, y) sits at index x + y × width.
                    heightData[x, y] = heightMapColors[x + y * terrainWidth].R;

                    if (heightData[x, y] < minimumHeight) minimumHeight = heightData[x, y];
                    if (heightData[x, y] > maximumHeight) maximumHeight = heightData[x, y];
                }
            }

            // Rescaling runs as a second pass because it needs the final minimum and maximum.
            for (int x = 0; x < terrainWidth; x++)
            {
                for (int y = 0; y < terrainLength; y++)
                {
                    heightData[x, y] = (heightData[x, y] - minimumHeight) / (maximumHeight - minimumHeight) * 30;
                }
            }
        }

        /// <summary>
        /// Each pass replaces every height with the average of itself and the mean of its
        /// neighbours. Example: a cell at 10 whose neighbours are all 20 becomes (10 + 20) / 2 =
        /// 15.
        /// </summary>
        public void SmoothTerrain(int Passes)
        {
            while (Passes > 0)
            {
                Passes--;
		        // Results go to a new array so every cell in one pass reads only the previous
		        // pass's heights.
		        float[,] smoothedHeightData = new float[terrainWidth, terrainLength];

                for (int x = 0; x < terrainWidth; x++)
                {
                    for (int z = 0; z < terrainLength; z++)
                    {
                        int neighbourCount = 0;
                        float neighbourSum = 0f;
                        if ((x - 1) >= 0)
                        {
                            neighbourSum += heightData[x - 1, z];
                            neighbourCount++;
                            if ((z - 1) >= 0)
                            {
                                neighbourSum += heightData[x - 1, z - 1];
                                neighbourCount++;
                            }
                            if ((z + 1) < terrainLength)
                            {
                                neighbourSum += heightData[x - 1, z + 1];
                                neighbourCount++;
                            }
                        }
                        if ((x + 1) < terrainWidth)
                        {
                            neighbourSum += heightData[x + 1, z];
                            neighbourCount++;
                            if ((z - 1) >= 0)
                            {
                                neighbourSum += heightData[x + 1, z - 1];
                                neighbourCount++;
                            }
                            if ((z + 1) < terrainLength)
                            {
                                neighbourSum += heightData[x + 1, z + 1];
                                neighbourCount++;
                            }
                        }
                        if ((z - 1) >= 0)
                        {
                            neighbourSum += heightData[x, z - 1];
                            neighbourCount++;
                        }
                        if ((z + 1) < terrainLength)
                        {
                            neighbourSum += heightData[x, z + 1];
                            neighbourCount++;
                        }
                        // neighbourCount counts only the neighbours that passed the bounds checks,
                        // so edge cells average over fewer neighbours instead of reading outside
                        // the array.
                        smoothedHeightData[x, z] = (heightData[x, z] + (neighbourSum / neighbourCount)) * 0.5f;
                    }
                }

                // Copies the pass's result back so the next pass and later code see it.
                for (int i = 0; i < terrainWidth; i++)
                {
                    for (int j = 0; j < terrainLength; j++)
                    {
                        heightData[i, j] = smoothedHeightData[i, j];
                    }
                }
            }
        }

        /// <summary>
        /// Creates one vertex per height sample at (x, height, -y), with texture coordinates
        /// repeating every 30 cells and four layer weights that peak at heights 0, 9, 18 and 30 and
        /// are scaled to sum to 1. Example: height 6 gives raw weights 0.25, 0.5, 0, 0, normalised
        /// to about 0.33 and 0.67 for the two lowest layers.
        /// </summary>
        private VertexMultitextured[] SetUpTerrainVertices()
        {
            VertexMultitextured[] terrainVertices = new VertexMultitextured[terrainWidth * terrainLength];

            for (int x = 0; x < terrainWidth; x++)
            {
                for (int y = 0; y < terrainLength; y++)
                {
                    terrainVertices[x + y * terrainWidth].Position = new Vector3(x, heightData[x, y], -y);

                    terrainVertices[x + y * terrainWidth].TextureCoordinate.X = (float)x / 30.0f;
                    terrainVertices[x + y * terrainWidth].TextureCoordinate.Y = (float)y / 30.0f;

                    // Each weight falls linearly from 1 at its peak height to 0 at a distance of 8
                    // for the lowest layer and 6 for the others.
                    terrainVertices[x + y * terrainWidth].TexWeights.X = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 0) / 8.0f, 0, 1);
                    terrainVertices[x + y * terrainWidth].TexWeights.Y = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 9) / 6.0f, 0, 1);
                    terrainVertices[x + y * terrainWidth].TexWeights.Z = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 18) / 6.0f, 0, 1);
                    terrainVertices[x + y * terrainWidth].TexWeights.W = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 30) / 6.0f, 0, 1);

                    float totalWeight = terrainVertices[x + y * terrainWidth].TexWeights.X;
                    totalWeight += terrainVertices[x + y * terrainWidth].TexWeights.Y;
                    totalWeight += terrainVertices[x + y * terrainWidth].TexWeights.Z;
                    totalWeight += terrainVertices[x + y * terrainWidth].TexWeights.W;

                    // Dividing by the sum keeps the blended colour's brightness the same wherever
                    // two layers overlap.
                    terrainVertices[x + y * terrainWidth].TexWeights.X /= totalWeight;
                    terrainVertices[x + y * terrainWidth].TexWeights.Y /= totalWeight;
                    terrainVertices[x + y * terrainWidth].TexWeights.Z /= totalWeight;
                    terrainVertices[x + y * terrainWidth].TexWeights.W /= totalWeight;
                }
            }

            return terrainVertices;
        }

        /// <summary>
        /// Two triangles per grid cell, six indices each; a 256 × 256 map gives 255 × 255 × 6 =
        /// 390150 indices.
        /// </summary>
        private int[] SetUpTerrainIndices()
        {
            int[] indices = new int[(terrainWidth - 1) * (terrainLength - 1) * 6];
            int counter = 0;
            for (int y = 0; y < terrainLength - 1; y++)
            {
                for (int x = 0; x < terrainWidth - 1; x++)
                {
                    int lowerLeft = x + y * terrainWidth;
                    int lowerRight = (x + 1) + y * terrainWidth;
                    int topLeft = x + (y + 1) * terrainWidth;
                    int topRight = (x + 1) + (y + 1) * terrainWidth;

                    // With this winding CalculateNormals' cross product points up: on flat ground
                    // the triangle topLeft, lowerRight, lowerLeft yields (0, 1, 0).
                    indices[counter++] = topLeft;
                    indices[counter++] = lowerRight;
                    indices[counter++] = lowerLeft;

                    indices[counter++] = topLeft;
                    indices[counter++] = topRight;
                    indices[counter++] = lowerRight;
                }
            }

            return indices;
        }

        /// <summary>
        /// Adds each triangle's unnormalised face normal to its three vertices and then normalises,
        /// so larger triangles weigh more in a shared vertex's normal. For the flat triangle above,
        /// side1 = (0, 0, -1), side2 = (-1, 0, -1), and their cross product is (0, 1, 0).
        /// </summary>
        private VertexMultitextured[] CalculateNormals(VertexMultitextured[] vertices, int[] indices)
        {
            // Normals are cleared first because the loop below only adds to them.
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal = new Vector3(0, 0, 0);

            for (int i = 0; i < indices.Length / 3; i++)
            {
                int index1 = indices[i * 3];
                int index2 = indices[i * 3 + 1];
                int index3 = indices[i * 3 + 2];

                Vector3 side1 = vertices[index1].Position - vertices[index3].Position;
                Vector3 side2 = vertices[index1].Position - vertices[index2].Position;
                Vector3 normal = Vector3.Cross(side1, side2);

                vertices[index1].Normal += normal;
                vertices[index2].Normal += normal;
                vertices[index3].Normal += normal;
            }

            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal.Normalize();

            return vertices;
        }

        /// <summary>
        /// Indices are 32-bit ints because a map of 256 × 256 already has 65536 vertices, one more
        /// than 16-bit indices can address.
        /// </summary>
        private void CopyToTerrainBuffers(VertexMultitextured[] vertices, int[] indices)
        {
            terrainVertexBuffer = new VertexBuffer(grDevice, vertices.Length * VertexMultitextured.SizeInBytes, BufferUsage.WriteOnly);
            terrainVertexBuffer.SetData(vertices);

            terrainIndexBuffer = new IndexBuffer(grDevice, typeof(int), indices.Length, BufferUsage.WriteOnly);
            terrainIndexBuffer.SetData(indices);
        }

        /// <summary>
        /// Two triangles covering the terrain's whole rectangle at waterHeight, with texture
        /// coordinates 0 to 1 across it. The array slots are filled out of order, but only the
        /// final array is uploaded.
        /// </summary>
        private void SetUpWaterVertices()
        {
            VertexPositionTexture[] waterVertices = new VertexPositionTexture[6];

            waterVertices[0] = new VertexPositionTexture(new Vector3(0, waterHeight, 0), new Vector2(0, 1));
            waterVertices[2] = new VertexPositionTexture(new Vector3(terrainWidth, waterHeight, -terrainLength), new Vector2(1, 0));
            waterVertices[1] = new VertexPositionTexture(new Vector3(0, waterHeight, -terrainLength), new Vector2(0, 0));

            waterVertices[3] = new VertexPositionTexture(new Vector3(0, waterHeight, 0), new Vector2(0, 1));
            waterVertices[5] = new VertexPositionTexture(new Vector3(terrainWidth, waterHeight, 0), new Vector2(1, 1));
            waterVertices[4] = new VertexPositionTexture(new Vector3(terrainWidth, waterHeight, -terrainLength), new Vector2(1, 0));

            waterVertexBuffer = new VertexBuffer(grDevice, waterVertices.Length * VertexPositionTexture.SizeInBytes, BufferUsage.WriteOnly);
            waterVertexBuffer.SetData(waterVertices);
        }
        #endregion

        #region Unload
        /// <summary>
        /// Unloads the content for the specified screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Releases every asset loaded through this screen's ContentManager.
            content.Unload();
            audioEngine.Dispose();
            waveBank.Dispose();
            soundBank.Dispose();

            // A session that lives on, back in the lobby, must not call this removed screen.
            if (netwSession != null)
            {
                netwSession.SessionEnded -= SessionEndedEventHandler;
                netwSession.GamerLeft -= GamerLeftEventHandler;
            }
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // base.Update runs first so transition state and IsExiting are current before IsActive
            // is read.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                // The surface moves one step per active Update, whatever the network does.
                UpdateWaterLevel(gameTime, water.Height);

                    //=============== Network Updates =================//

                    foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                    {
                        // Sends before netwSession.Update so this frame's state goes out in this
                        // frame's network pump.
                        UpdateLocalGamer(gamer);
                    }

                    // Update pumps the session: it moves packets and raises events such as
                    // SessionEnded, whose handler sets netwSession to null, hence the check that
                    // follows.
                    netwSession.Update();

                    if (netwSession == null)
                        return;

                    //================ Network Updates ==================//

                    foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                    {
                        // Reads after the pump so packets that just arrived are applied this
                        // frame.
                        ReadIncomingPackets(gamer);
                    }

                    //================= Game Updates =====================//

                    UpdateLevelTimer(gameTime);

                    // Gameplay runs only while currentTime is above 0. In score mode currentTime
                    // starts at 0 and becomes 1 only once more than half a second has counted,
                    // because Convert.ToInt32 rounds to nearest.
                    if (currentTime > 0)
                    {
                        UpdatePowerups();
                        UpdateObstacles();
                        UpdateVehicleCollisions();
                        UpdateTerrainCollisions();

                        if (currentTime >= 1)
                        {
                            // Any exception from the five collision checks is swallowed so the
                            // rest of the frame still runs.
                            try
                            {
                                GreenBallCollisions(playerBoundingSphere);
                                BlueBallCollisions(playerBoundingSphere);
                                RedBallCollisions(playerBoundingSphere);
                                YellowBallCollisions(playerBoundingSphere);
                                ObstacleCollisions(playerBoundingSphere);
                            }
                            catch { }
                        }

                        // The state timers run after the collision checks, so a flag set this
                        // frame already starts counting this frame.
                        UpdateBounce(gameTime);
                        UpdateCollide(gameTime);
                        UpdateCrash(gameTime);
                        UpdateGreens(gameTime);
                        UpdateBlues(gameTime);
                        UpdateYellows(gameTime);
                        UpdateReds(gameTime);

                        // Only tag mode has an extra timer, the five seconds of JustTagged.
                        switch (currentGamePlayState)
                        {
                            case GamePlayState.PlayingScore:
                            case GamePlayState.PlayingTime:
                            case GamePlayState.GameOver:
                            default:
                                break;

                            case GamePlayState.PlayingTag:
                                UpdateTag(gameTime);
                                break;
                        }
                    }

                    //============================================================//

                UpdateViewMatrix();
                // UpdateWaiting ends the 20-second wait; UpdateStart then counts 6 seconds before
                // the intro message is hidden.
                UpdateWaiting(gameTime);
                UpdateStart(gameTime);

                //============================================================//
            }

            // When the session is back in the Lobby state or has Ended and this screen is not
            // already exiting, the lobby is loaded with the same session.
            if (netwSession != null && IsExiting == false)
            {
                if (netwSession.SessionState == NetworkSessionState.Lobby)
                {
                    try
                    {
                        // Waiting is set again so the timer and throttle stay stopped while the
                        // lobby loads.
                        waitingForPlayer = true;
                        LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new LobbyScreen(content, netwSession, sDevice));
                    }

                    catch
                    {
                    }
                }

                if (netwSession.SessionState == NetworkSessionState.Ended)
                {
                    try
                    {
                        waitingForPlayer = true;
                        LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new LobbyScreen(content, netwSession, sDevice));
                    }

                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Counts milliseconds while waiting; at 20000 ms the wait ends even if no packet has
        /// reported the other craft in the game.
        /// </summary>
        private void UpdateWaiting(GameTime gameTime)
        {
            if (waitingForPlayer == true)
                waitTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (waitTime >= 20000)
            {
                waitingForPlayer = false;
                waitTime = 0;
            }
        }

        /// <summary>
        /// 6000 ms after waiting ends, gameJustStarted turns false and stays false; gsTime is never
        /// reset.
        /// </summary>
        private void UpdateStart(GameTime gameTime)
        {
            if (gameJustStarted && waitingForPlayer == false)
                gsTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (gsTime >= 6000)
                gameJustStarted = false;
        }

        /// <summary>
        /// Reacts when the local sphere touches the remote sphere from the last packet, unless the
        /// local craft is already crashing (400 ms, UpdateCrash). The craft stops, turns by a
        /// random 135° to 224° and restarts at 0.15. Each machine handles only its own craft.
        /// </summary>
        private void UpdateVehicleCollisions()
        {
            if (CheckCollisionVehicles(playerBoundingSphere, remoteBoundingSphere) != CollisionType.none)
            {
                if (CheckCollisionVehicles(playerBoundingSphere, remoteBoundingSphere) == CollisionType.Vehicle)
                {
                    if (localWaterCraft.IsCrashing == false)
                    {
                        try
                        {
                            switch (currentGamePlayState)
                            {
                                case GamePlayState.PlayingScore:
                                    localWaterCraft.IsCrashing = true;
                                    localWaterCraft.Accel = 0;

                                    // RandomBetween returns an integer from 135 to 224. It is
                                    // the turn in degrees, so the craft bounces away roughly the
                                    // way it came, by a little more or less from hit to hit.
                                    int randomAngle = RandomBetween(135, 225);
                                    localWaterCraft.CurrentDirection *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(randomAngle), 0, 0);
                                    localWaterCraft.Accel = 0.15f;

                                    soundBank.PlayCue("boing1");

                                    break;

                                case GamePlayState.PlayingTime:
                                    localWaterCraft.IsCrashing = true;
                                    localWaterCraft.Accel = 0;

                                    int randomAngle2 = RandomBetween(135, 225);
                                    localWaterCraft.CurrentDirection *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(randomAngle2), 0, 0);
                                    localWaterCraft.Accel = 0.15f;

                                    soundBank.PlayCue("boing1");

                                    break;

                                // Besides the bounce, contact in tag mode flips the local IT flag,
                                // judged only from this craft's own flags.
                                case GamePlayState.PlayingTag:
                                    localWaterCraft.IsCrashing = true;
                                    localWaterCraft.Accel = 0;

                                    int randomAngle3 = RandomBetween(135, 225);
                                    localWaterCraft.CurrentDirection *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(randomAngle3), 0, 0);
                                    localWaterCraft.Accel = 0.15f;

                                    // An untagged craft not just tagged becomes IT with five
                                    // seconds of JustTagged; an IT craft not just tagged stops
                                    // being IT. Example: A is IT and B is not; on contact A clears
                                    // IsTagged while B sets IsTagged and JustTagged. While
                                    // JustTagged, neither branch applies, so the new IT cannot
                                    // hand the flag straight back.
                                    if (localWaterCraft.IsTagged == false && localWaterCraft.JustTagged == false)
                                    {
                                        localWaterCraft.JustTagged = true;
                                        localWaterCraft.IsTagged = true;
                                    }

                                    else if (localWaterCraft.IsTagged == true && localWaterCraft.JustTagged == false)
                                        localWaterCraft.IsTagged = false;

                                    soundBank.PlayCue("boing1");

                                    break;

                                case GamePlayState.GameOver:
                                default:
                                    break;
                            }
                        }

                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Samples ten points on the sphere's rim; if any stands on ground at waterHeight + 0.5 or
        /// higher the craft bounces back as in a vehicle crash. IsColliding blocks a repeat for 500
        /// ms and IsBouncing blocks the throttle for 600 ms.
        /// </summary>
        private void UpdateTerrainCollisions()
        {
            if (CheckCollisionTerrain(playerBoundingSphere) != CollisionType.none)
            {
                if (CheckCollisionTerrain(playerBoundingSphere) == CollisionType.Terrain)
                {
                    if (localWaterCraft.IsColliding == false)
                    {
                        try
                        {
                            localWaterCraft.IsBouncing = true;
                            localWaterCraft.IsColliding = true;
                            localWaterCraft.Accel = 0;

                            int randomAngle = RandomBetween(135, 225);
                            localWaterCraft.CurrentDirection *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(randomAngle), 0, 0);
                            localWaterCraft.Accel = 0.15f;

                            soundBank.PlayCue("boing1");

                            // A terrain hit costs 45 points, more than an obstacle's 20; the score
                            // is clamped at 0, so 30 becomes 0, not -15.
                            playerOne.CurrentScore -= 45;

                            if (playerOne.CurrentScore < 0)
                                playerOne.CurrentScore = 0;
                        }

                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Message box callback that only completes the box's asynchronous call.
        /// </summary>
        void confirmWarning(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
        }

        /// <summary>
        /// Obstacles are updated against a level 0.5 below the current surface, balls against the
        /// surface itself.
        /// </summary>
        private void UpdateObstacles()
        {
            foreach (BouncingPowerup b in obstacles)
            {
                b.Update(water.Height - 0.5f);
            }

            // BoundingSphere is a struct, so each centre is set through the array index; a foreach
            // copy would leave the array unchanged.
            for (int i = 0; i < obstacleCount; i++)
            {
                obstacleSpheres[i].Center = obstacles[i].Position;
            }
        }

        /// <summary>
        /// Moves every ball with the water and keeps each collision sphere on its ball.
        /// </summary>
        private void UpdatePowerups()
        {
            foreach (BouncingPowerup b in greenBalls)
            {
                b.Update(water.Height);
            }

            for (int i = 0; i < greenBallCount; i++)
            {
                greenBSpheres[i].Center = greenBalls[i].Position;
            }

            foreach (BouncingPowerup b in blueBalls)
            {
                b.Update(water.Height);
            }

            for (int i = 0; i < blueBallCount; i++)
            {
                blueBSpheres[i].Center = blueBalls[i].Position;
            }

            foreach (BouncingPowerup b in redBalls)
            {
                b.Update(water.Height);
            }

            for (int i = 0; i < redBallCount; i++)
            {
                redBSpheres[i].Center = redBalls[i].Position;
            }

            foreach (BouncingPowerup b in yellowBalls)
            {
                b.Update(water.Height);
            }

            for (int i = 0; i < yellowBallCount; i++)
            {
                yellowBSpheres[i].Center = yellowBalls[i].Position;
            }
        }

        /// <summary>
        /// Advances the local craft, copies its state into this gamer's Tag craft and sends it to
        /// every gamer as one PlayerData packet. Fields go out in a fixed order: position,
        /// direction, rotation, accel, colour, vehicle, tagged, in-game, sphere radius and centre,
        /// score, name; ReadIncomingPackets must read in exactly that order.
        /// </summary>
        private void UpdateLocalGamer(LocalNetworkGamer gamer)
        {
            // Look up the craft object belonging to this gamer.
            WaterCraft localCraft = gamer.Tag as WaterCraft;

            // localWaterCraft is the craft HandleInput steers; the Tag craft is the copy that Draw
            // shows and the packet describes.
            localWaterCraft.Update();

            playerBoundingSphere.Center = localWaterCraft.Position;

                localCraft.Position = localWaterCraft.Position;
                localCraft.Direction = localWaterCraft.Direction;
                localCraft.Rotation = localWaterCraft.Rotation;
                localCraft.Accel = localWaterCraft.Accel;

                localCraft.Color = localWaterCraft.Color;
                localCraft.VehicleType = localWaterCraft.VehicleType;

                localCraft.IsTagged = localWaterCraft.IsTagged;
                localCraft.IsInGame = localWaterCraft.IsInGame;

                localCraft.Update();

                packetWriter.Write((int)PacketTypes.PlayerData);
                packetWriter.Write(localCraft.Position);
                packetWriter.Write(localCraft.Direction);
                packetWriter.Write(localCraft.Rotation);
                packetWriter.Write(localCraft.Accel);

                packetWriter.Write(localCraft.Color);
                packetWriter.Write(localCraft.VehicleType);

                packetWriter.Write(localCraft.IsTagged);
                packetWriter.Write(localCraft.IsInGame);

                packetWriter.Write(playerBoundingSphere.Radius);
                packetWriter.Write(playerBoundingSphere.Center);

                packetWriter.Write(playerOne.CurrentScore);
                packetWriter.Write(playerOne.PlayerName);

                // SendDataOptions.None is unreliable and unordered; a lost packet is replaced by
                // the full state sent next frame.
                gamer.SendData(packetWriter, SendDataOptions.None);
        }

        /// <summary>
        /// Helper method polls for incoming packets, updating the appropriate gamers.
        /// </summary>
        private void ReadIncomingPackets(LocalNetworkGamer gamer)
        {
            // Drains every waiting packet. PlayerData overwrites the sender's Tag craft,
            // remoteBoundingSphere and remotePlayer; ObstacleData sets one obstacle's
            // StartPosition.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                // ReceiveData fills the reader with the next packet and reports which gamer sent
                // it.
                gamer.ReceiveData(packetReader, out sender);

                // Discard packets sent by local gamers: we already know their state!
                if (sender.IsLocal)
                    continue;

                // A type value outside the enum matches no case, and the rest of that packet is
                // left unread.
                PacketTypes packetType = (PacketTypes)packetReader.ReadInt32();

                switch (packetType)
                {
                    case PacketTypes.PlayerData:
                        {
                            if (packetReader != null)
                            {
                                // Every gamer's Tag was set to a WaterCraft in LoadContent.
                                WaterCraft remoteCraft = sender.Tag as WaterCraft;
                                remoteCraft.Position = packetReader.ReadVector3();
                                remoteCraft.Direction = packetReader.ReadVector3();
                                remoteCraft.Rotation = packetReader.ReadQuaternion();
                                remoteCraft.Accel = packetReader.ReadSingle();

                                remoteCraft.Color = packetReader.ReadColor();
                                remoteCraft.VehicleType = packetReader.ReadInt32();

                                remoteCraft.IsTagged = packetReader.ReadBoolean();
                                remoteCraft.IsInGame = packetReader.ReadBoolean();

                                // The remote sphere is taken as sent, so its radius follows the
                                // remote vehicle type.
                                remoteBoundingSphere.Radius = packetReader.ReadSingle();
                                remoteBoundingSphere.Center = packetReader.ReadVector3();

                                // Score and name feed the HUD and the game over screen.
                                remotePlayer.CurrentScore = packetReader.ReadInt32();
                                remotePlayer.PlayerName = packetReader.ReadString();

                                // The first packet reporting the remote craft in the game ends
                                // this machine's wait before the 20-second limit.
                                if (remoteCraft.IsInGame && initialTagChecked == false)
                                    waitingForPlayer = false;

                                // Only the host reconciles, and only its own flags: both untagged
                                // makes the host IT and just tagged; host IT with the remote
                                // untagged starts the host's JustTagged; both IT clears the host's
                                // flag.
                                if (initialTagChecked == false && gamer.IsHost)
                                {
                                    if (localWaterCraft.IsTagged == false && remoteCraft.IsTagged == false)
                                    {
                                        localWaterCraft.IsTagged = true;
                                        localWaterCraft.JustTagged = true;
                                    }

                                    else if (localWaterCraft.IsTagged == true && remoteCraft.IsTagged == false)
                                    {
                                        localWaterCraft.JustTagged = true;
                                    }

                                    else if (localWaterCraft.IsTagged == true && remoteCraft.IsTagged == true)
                                    {
                                        localWaterCraft.IsTagged = false;
                                    }

                                    initialTagChecked = true;
                                }

                                // After the first check the host keeps correcting on every packet:
                                // if neither or both report IT, the host takes or drops the role
                                // so that, from the host's view, exactly one is IT.
                                if (gamer.IsHost)
                                {
                                    if (localWaterCraft.IsTagged == false && remoteCraft.IsTagged == false)
                                    {
                                        localWaterCraft.IsTagged = true;
                                        localWaterCraft.JustTagged = true;
                                    }

                                    else if (localWaterCraft.IsTagged == true && remoteCraft.IsTagged == true)
                                    {
                                        localWaterCraft.IsTagged = false;
                                    }
                                }
                            }

                            break;
                        }

                    case PacketTypes.ObstacleData:
                        {
                            if (packetReader != null)
                            {
                                int index = packetReader.ReadInt32();
                                Vector3 startPosition = packetReader.ReadVector3();

                                // Indexes outside the obstacle array are ignored.
                                if (index >= 0 && index < obstacles.Length)
                                    obstacles[index].StartPosition = startPosition;
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Used by a non-host during SetupObstacles. It reads from the same incoming queue as
        /// ReadIncomingPackets, so any PlayerData packet met here is consumed without being parsed.
        /// </summary>
        private void ReadIncomingObstaclePackets(LocalNetworkGamer gamer)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                gamer.ReceiveData(obstacleReader, out sender);

                // Discard packets sent by local gamers: we already know their state!
                if (sender.IsLocal)
                    continue;

                PacketTypes packetType = (PacketTypes)obstacleReader.ReadInt32();

                switch (packetType)
                {
                    case PacketTypes.PlayerData:
                        {

                            break;
                        }

                    case PacketTypes.ObstacleData:
                        {
                            if (obstacleReader != null)
                            {
                                try
                                {
                                    int index = obstacleReader.ReadInt32();
                                    // The try/catch drops a packet whose index lies outside the
                                    // array instead of throwing.
                                    obstacles[index].StartPosition = obstacleReader.ReadVector3();
                                }

                                catch
                                {

                                }
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Bounce timer and decrementer
        /// </summary>
        /// <param name="gameTime"></param>
        public void UpdateBounce(GameTime gameTime)
        {
            // Counts milliseconds while bouncing; at 600 ms, about 36 frames at 60 updates a
            // second, the bounce ends and the throttle works again.
            if (localWaterCraft.IsBouncing == true)
                playerBounceTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (playerBounceTime >= 600f)
            {
                localWaterCraft.IsBouncing = false;
                playerBounceTime = 0;
            }
        }

        /// <summary>
        /// Collision timer and decrementer
        /// </summary>
        /// <param name="gameTime"></param>
        public void UpdateCollide(GameTime gameTime)
        {
            // 500 ms after a terrain or obstacle hit, another hit can count.
            if (localWaterCraft.IsColliding == true)
                playerCollideTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (playerCollideTime >= 500f)
            {
                localWaterCraft.IsColliding = false;
                playerCollideTime = 0;
            }
        }

        /// <summary>
        /// Collision timer and decrementer
        /// </summary>
        /// <param name="gameTime"></param>
        public void UpdateCrash(GameTime gameTime)
        {
            // 400 ms after a vehicle crash, another crash can count.
            if (localWaterCraft.IsCrashing == true)
                playerCrashTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (playerCrashTime >= 400f)
            {
                localWaterCraft.IsCrashing = false;
                playerCrashTime = 0;
            }
        }

        public void UpdateTag(GameTime gameTime)
        {
            // JustTagged lasts 5000 ms; during it the IT flag cannot be passed back and the HUD
            // shows the IT message.
            if (localWaterCraft.JustTagged == true)
                playerTagTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (playerTagTime >= 5000f)
            {
                localWaterCraft.JustTagged = false;
                playerTagTime = 0;
            }
        }

        /// <summary>
        /// A hidden ball adds elapsed seconds to its counter and reappears once the counter reaches
        /// greenRespawn (70); visible balls do not count.
        /// </summary>
        private void UpdateGreens(GameTime gameTime)
        {
            for (int i = 0; i < greenBallCount; i++)
            {
                if (greenBalls[i].Visible != true)
                {
                    greenBalls[i].RespawningTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                if (greenBalls[i].RespawningTime >= greenRespawn)
                {
                    greenBalls[i].Visible = true;
                    greenBalls[i].RespawningTime = 0;
                }
            }
        }

        /// <summary>
        /// Hidden blue balls return after 40 seconds.
        /// </summary>
        private void UpdateBlues(GameTime gameTime)
        {
            for (int i = 0; i < blueBallCount; i++)
            {
                if (blueBalls[i].Visible != true)
                {
                    blueBalls[i].RespawningTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                if (blueBalls[i].RespawningTime >= blueRespawn)
                {
                    blueBalls[i].Visible = true;
                    blueBalls[i].RespawningTime = 0;
                }
            }
        }

        /// <summary>
        /// Hidden yellow balls return after 10 seconds.
        /// </summary>
        private void UpdateYellows(GameTime gameTime)
        {
            for (int i = 0; i < yellowBallCount; i++)
            {
                if (yellowBalls[i].Visible != true)
                {
                    yellowBalls[i].RespawningTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                if (yellowBalls[i].RespawningTime >= yellowRespawn)
                {
                    yellowBalls[i].Visible = true;
                    yellowBalls[i].RespawningTime = 0;
                }
            }
        }

        /// <summary>
        /// Hidden red balls return after 20 seconds.
        /// </summary>
        private void UpdateReds(GameTime gameTime)
        {
            for (int i = 0; i < redBallCount; i++)
            {
                if (redBalls[i].Visible != true)
                {
                    redBalls[i].RespawningTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                if (redBalls[i].RespawningTime >= redRespawn)
                {
                    redBalls[i].Visible = true;
                    redBalls[i].RespawningTime = 0;
                }
            }
        }

        /// <summary>
        /// Turns counted seconds into currentTime, minutes and seconds for the HUD and decides when
        /// the round ends. Time counts only after waitingForPlayer clears.
        /// </summary>
        public void UpdateLevelTimer(GameTime gameTime)
        {
            switch (currentGamePlayState)
            {
                // Score mode counts up; the round ends when either player reaches targetScore.
                case GamePlayState.PlayingScore:

                    if (waitingForPlayer == false)
                        timeElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    else
                        timeElapsed += 0;

                    currentFloatTime = timeElapsed;

                    // Convert.ToInt32 rounds to nearest with ties to even: 59.6 s becomes 60 and
                    // shows as 1:00, and 0.5 s becomes 0.
                    currentTime = System.Convert.ToInt32(currentFloatTime);
                    // Example: 125 seconds gives 2 minutes and 5 seconds, shown as 2:05.
                    currentMinutes = currentTime / 60;
                    currentSeconds = currentTime % 60;
                    

                    properSeconds = currentSeconds.ToString("00");

                    if (playerOne.CurrentScore >= targetScore)
                    {
                        playerOne.CurrentScore = targetScore;

                        currentGamePlayState = GamePlayState.GameOver;
                    }

                    if (remotePlayer.CurrentScore >= targetScore)
                    {
                        remotePlayer.CurrentScore = targetScore;

                        currentGamePlayState = GamePlayState.GameOver;
                    }

                    break;

                // Timed mode counts down from 241 seconds; the round ends once the rounded
                // remainder is 0, i.e. below half a second.
                case GamePlayState.PlayingTime:

                    if (waitingForPlayer == false)
                        timeElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    else
                        timeElapsed += 0;

                    currentFloatTime = startingTimeInSeconds - timeElapsed;

                    currentTime = System.Convert.ToInt32(currentFloatTime);
                    currentMinutes = currentTime / 60;
                    currentSeconds = currentTime % 60;

                    properSeconds = currentSeconds.ToString("00");

                    if (currentTime == 0)
                    {
                        currentGamePlayState = GamePlayState.GameOver;
                    }

                    break;

                // Tag mode uses the same countdown as timed mode.
                case GamePlayState.PlayingTag:

                    if (waitingForPlayer == false)
                        timeElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    else
                        timeElapsed += 0;

                    currentFloatTime = startingTimeInSeconds - timeElapsed;

                    currentTime = System.Convert.ToInt32(currentFloatTime);
                    currentMinutes = currentTime / 60;
                    currentSeconds = currentTime % 60;

                    properSeconds = currentSeconds.ToString("00");

                    if (currentTime == 0)
                    {
                        currentGamePlayState = GamePlayState.GameOver;
                    }

                    break;

                // Runs on every Update once the round has ended: stops the craft, turns bloom off,
                // disposes the audio, and adds the game over screen once, guarded by
                // gameOverShown.
                case GamePlayState.GameOver:
                    localWaterCraft.Accel = 0;

                    bloom.Visible = false;
                    audioEngine.Dispose();
                    waveBank.Dispose();
                    soundBank.Dispose();

                    if (gameOverShown == false)
                    {
                        try
                        {
                            // Hands both names and scores, the final currentTime, the world and
                            // the game type to the results screen.
                            ScreenManager.AddScreen(new GameOverScreen(sDevice, netwSession, playerOne.PlayerName, playerOne.CurrentScore,
                                                                       currentTime, remotePlayer.PlayerName, remotePlayer.CurrentScore, currentWorld, gameType), null);

                            gameOverShown = true;
                        }

                        catch { }
                    }

                    break;
            }
        }

        /// <summary>
        /// Moves the surface 0.025 per call between waterHeight - 0.25 and waterHeight + 0.25,
        /// about 20 calls per leg, regardless of elapsed time. When the rise reaches the top,
        /// IsWavingDown is set and the second block runs in the same call, setting wHeight - 0.025,
        /// so the turnaround call ends just below where it started.
        /// </summary>
        public void UpdateWaterLevel(GameTime gameTime, float wHeight)
        {
            if (water.IsWavingUp == true)
            {
                water.Height = wHeight + 0.025f;

                if (water.Height >= waterHeight + 0.25)
                {
                    water.IsWavingUp = false;
                    water.IsWavingDown = true;
                }
            }

            if (water.IsWavingDown == true)
            {
                water.Height = wHeight - 0.025f;

                if (water.Height <= waterHeight - 0.25)
                {
                    water.IsWavingDown = false;
                    water.IsWavingUp = true;
                }
            }
        }

        /// <summary>
        /// For each visible obstacle the local sphere touches, and unless already colliding, the
        /// craft bounces back as from terrain and loses 20 points, clamped at 0. Only the first
        /// touched obstacle acts in a frame, since IsColliding is then true.
        /// </summary>
        private void ObstacleCollisions(BoundingSphere playerSphere)
        {
            for (int i = 0; i < obstacleCount; i++)
            {
                if (playerSphere.Intersects(obstacleSpheres[i]) && obstacles[i].Visible == true)
                {
                    if (localWaterCraft.IsColliding == false)
                    {
                        localWaterCraft.IsBouncing = true;
                        localWaterCraft.IsColliding = true;
                        localWaterCraft.Accel = 0;

                        int randomAngle = RandomBetween(135, 225);
                        localWaterCraft.CurrentDirection *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(randomAngle), 0, 0);
                        localWaterCraft.Accel = 0.15f;

                        soundBank.PlayCue("boing1");

                        playerOne.CurrentScore = playerOne.CurrentScore - 20;

                        if (playerOne.CurrentScore < 0)
                            playerOne.CurrentScore = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Each visible green ball touched is hidden and scores 100 with a pop; several can be
        /// taken in one frame. The score and timed modes behave alike.
        /// </summary>
        private void GreenBallCollisions(BoundingSphere playerSphere)
        {
            switch (currentGamePlayState)
            {
                case GamePlayState.PlayingScore:
                    {
                        for (int i = 0; i < greenBallCount; i++)
                        {
                            if (playerSphere.Intersects(greenBSpheres[i]) && greenBalls[i].Visible == true)
                            {
                                greenBalls[i].Visible = false;
                                playerOne.CurrentScore = playerOne.CurrentScore + 100;

                                soundBank.PlayCue("Pop1");
                            }
                        }

                        break;
                    }

                case GamePlayState.PlayingTime:
                    {
                        for (int i = 0; i < greenBallCount; i++)
                        {
                            if (playerSphere.Intersects(greenBSpheres[i]) && greenBalls[i].Visible == true)
                            {
                                greenBalls[i].Visible = false;
                                playerOne.CurrentScore = playerOne.CurrentScore + 100;

                                soundBank.PlayCue("Pop1");
                            }
                        }

                        break;
                    }

                // In tag mode only a craft that is not IT can take balls.
                case GamePlayState.PlayingTag:
                    {
                        if (localWaterCraft.IsTagged == false)
                        {
                            for (int i = 0; i < greenBallCount; i++)
                            {
                                if (playerSphere.Intersects(greenBSpheres[i]) && greenBalls[i].Visible == true)
                                {
                                    greenBalls[i].Visible = false;
                                    playerOne.CurrentScore = playerOne.CurrentScore + 100;

                                    soundBank.PlayCue("Pop1");
                                }
                            }
                        }

                        break;
                    }

                case GamePlayState.GameOver:
                default:
                    break;
            }
        }

        /// <summary>
        /// Blue balls score 60 under the same rules as GreenBallCollisions.
        /// </summary>
        public void BlueBallCollisions(BoundingSphere playerSphere)
        {
            switch (currentGamePlayState)
            {
                case GamePlayState.PlayingScore:
                    {
                        for (int i = 0; i < blueBallCount; i++)
                        {
                            if (playerSphere.Intersects(blueBSpheres[i]) && blueBalls[i].Visible == true)
                            {
                                blueBalls[i].Visible = false;
                                playerOne.CurrentScore = playerOne.CurrentScore + 60;

                                soundBank.PlayCue("Pop1");
                            }
                        }

                        break;
                    }

                case GamePlayState.PlayingTime:
                    {
                        for (int i = 0; i < blueBallCount; i++)
                        {
                            if (playerSphere.Intersects(blueBSpheres[i]) && blueBalls[i].Visible == true)
                            {
                                blueBalls[i].Visible = false;
                                playerOne.CurrentScore = playerOne.CurrentScore + 60;

                                soundBank.PlayCue("Pop1");
                            }
                        }

                        break;
                    }

                case GamePlayState.PlayingTag:
                    {
                        if (localWaterCraft.IsTagged == false)
                        {
                            for (int i = 0; i < blueBallCount; i++)
                            {
                                if (playerSphere.Intersects(blueBSpheres[i]) && blueBalls[i].Visible == true)
                                {
                                    blueBalls[i].Visible = false;
                                    playerOne.CurrentScore = playerOne.CurrentScore + 60;

                                    soundBank.PlayCue("Pop1");
                                }
                            }
                        }

                        break;
                    }

                case GamePlayState.GameOver:
                default:
                    break;
            }
        }

        /// <summary>
        /// Red balls score 35 under the same rules as GreenBallCollisions.
        /// </summary>
        public void RedBallCollisions(BoundingSphere playerSphere)
        {
            switch (currentGamePlayState)
            {
                case GamePlayState.PlayingScore:
                    {
                        for (int i = 0; i < redBallCount; i++)
                        {
                            if (playerSphere.Intersects(redBSpheres[i]) && redBalls[i].Visible == true)
                            {
                                redBalls[i].Visible = false;
                                playerOne.CurrentScore = playerOne.CurrentScore + 35;

                                soundBank.PlayCue("Pop1");
                            }
                        }

                        break;
                    }

                case GamePlayState.PlayingTime:
                    {
                        for (int i = 0; i < redBallCount; i++)
                        {
                            if (playerSphere.Intersects(redBSpheres[i]) && redBalls[i].Visible == true)
                            {
                                redBalls[i].Visible = false;
                                playerOne.CurrentScore = playerOne.CurrentScore + 35;

                                soundBank.PlayCue("Pop1");
                            }
                        }

                        break;
                    }

                case GamePlayState.PlayingTag:
                    {
                        if (localWaterCraft.IsTagged == false)
                        {
                            for (int i = 0; i < redBallCount; i++)
                            {
                                if (playerSphere.Intersects(redBSpheres[i]) && redBalls[i].Visible == true)
                                {
                                    redBalls[i].Visible = false;
                                    playerOne.CurrentScore = playerOne.CurrentScore + 35;

                                    soundBank.PlayCue("Pop1");
                                }
                            }
                        }

                        break;
                    }

                case GamePlayState.GameOver:
                default:
                    break;
            }
        }

        /// <summary>
        /// Yellow balls score 20 under the same rules as GreenBallCollisions.
        /// </summary>
        public void YellowBallCollisions(BoundingSphere playerSphere)
        {
            switch (currentGamePlayState)
            {
                case GamePlayState.PlayingScore:
                    {
                        for (int i = 0; i < yellowBallCount; i++)
                        {
                            if (playerSphere.Intersects(yellowBSpheres[i]) && yellowBalls[i].Visible == true)
                            {
                                yellowBalls[i].Visible = false;
                                playerOne.CurrentScore = playerOne.CurrentScore + 20;

                                soundBank.PlayCue("Pop1");
                            }
                        }

                        break;
                    }

                case GamePlayState.PlayingTime:
                    {
                        for (int i = 0; i < yellowBallCount; i++)
                        {
                            if (playerSphere.Intersects(yellowBSpheres[i]) && yellowBalls[i].Visible == true)
                            {
                                yellowBalls[i].Visible = false;
                                playerOne.CurrentScore = playerOne.CurrentScore + 20;

                                soundBank.PlayCue("Pop1");
                            }
                        }

                        break;
                    }

                case GamePlayState.PlayingTag:
                    {
                        if (localWaterCraft.IsTagged == false)
                        {
                            for (int i = 0; i < yellowBallCount; i++)
                            {
                                if (playerSphere.Intersects(yellowBSpheres[i]) && yellowBalls[i].Visible == true)
                                {
                                    yellowBalls[i].Visible = false;
                                    playerOne.CurrentScore = playerOne.CurrentScore + 20;

                                    soundBank.PlayCue("Pop1");
                                }
                            }
                        }

                        break;
                    }

                case GamePlayState.GameOver:
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns Obstacle when the two spheres overlap and none otherwise.
        /// </summary>
        private CollisionType CheckCollisionObstacles(BoundingSphere sphere1, BoundingSphere sphere2)
        {
            if (sphere1.Intersects(sphere2))
            {
                return CollisionType.Obstacle;
            }

            return CollisionType.none;
        }

        /// <summary>
        /// Returns Vehicle when the spheres overlap and none otherwise; called with the local
        /// sphere and the last received remote sphere.
        /// </summary>
        private CollisionType CheckCollisionVehicles(BoundingSphere sphere1, BoundingSphere sphere2)
        {
            if (sphere1.Intersects(sphere2))
            {
                return CollisionType.Vehicle;
            }

            return CollisionType.none;
        }

        /// <summary>
        /// Returns Terrain as soon as one of the ten rim points has ground at waterHeight + 0.5
        /// (10.5) or higher, keeping that point's index in collisionPoint. The sphere's centre
        /// itself is not tested.
        /// </summary>
        private CollisionType CheckCollisionTerrain(BoundingSphere sphere)
        {
            SetupCPoints(sphere.Center.X, sphere.Center.Z, sphere.Radius);
            for (int j = 0; j < 10; j++)
            {
                if (GetTerrainHeightAt(cPointsArray[j, 0], cPointsArray[j, 1]) >= waterHeight + 0.5)
                {
                    collisionPoint = j;
                    return CollisionType.Terrain;
                }
            }

            return CollisionType.none;
        }

        /// <summary>
        /// Fills cPointsArray with ten points on a circle of the given radius around (x, z), at 0°,
        /// 36° and so on up to 324°. Example: centre (100, -50) with radius 0.6 puts point 0 at
        /// (100.6, -50) and point 1, at 36°, near (100.49, -49.65).
        /// </summary>
        public void SetupCPoints(float xCoord, float zCoord, float radius)
        {
            float cX;
            float cZ;

            int counter = 0;
            // Steps of 36 are exact in float, so the loop yields exactly ten angles below 360, one
            // per row of the array.
            for (float degree = 0; degree < 360; degree += 36)
            {
                cX = xCoord + radius * (float)Math.Cos(MathHelper.ToRadians(degree));
                cZ = zCoord + radius * (float)Math.Sin(MathHelper.ToRadians(degree));
                cPointsArray[counter, 0] = cX;
                cPointsArray[counter, 1] = cZ;
                counter++;
            }
        }

        /// <summary>
        /// Returns the ground height at world (x, z) by interpolating over the triangle of the grid
        /// cell holding the point; points off the map return 0. World z runs negative along the
        /// map, so it is negated into a row index.
        /// </summary>
        public float GetTerrainHeightAt(float xCoord, float zCoord)
        {
            zCoord = -zCoord;

            bool outside = xCoord < 0;
            outside |= zCoord < 0;
            outside |= xCoord > heightData.GetLength(0) - 1;
            outside |= zCoord > heightData.GetLength(1) - 1;

            if (outside) return 0f;

            int x1 = (int)xCoord;
            int x2 = x1 + 1;
            // x2 - x1 is always 1, so the ratio is just the fractional part of x.
            float xRatio = (xCoord - x1) / ((float)x2 - (float)x1);

            int y1 = (int)zCoord;
            int y2 = y1 + 1;
            float yRatio = (zCoord - y1) / ((float)y2 - (float)y1);

            float ax = heightData[x1, y1];
            float bx = heightData[x1, y2];
            float cx = heightData[x2, y1];
            float dx = heightData[x2, y2];
            // The cell is split along the diagonal from (x2, y1) to (x1, y2); xRatio + yRatio < 1
            // picks the half with corner a. Example: x 10.25 and z -20.5 give ratios 0.25 and 0.5,
            // sum 0.75, so with ax 4, bx 6 and cx 8 the height is 4 + 0.5 × 2 + 0.25 × 4 = 6.
            bool flipTriangle = (xRatio + yRatio < 1);

            float computedHeightFinal;
            if (flipTriangle)
            {
                computedHeightFinal = ax;
                computedHeightFinal += (yRatio) * (bx - ax);
                computedHeightFinal += (xRatio) * (cx - ax);
            }
            else
            {
                // On the other half the height starts from corner d and moves toward c and b by
                // the distances from d's corner.
                computedHeightFinal = dx;
                computedHeightFinal += (1 - yRatio) * (cx - dx);
                computedHeightFinal += (1 - xRatio) * (bx - dx);
            }
            return computedHeightFinal;
        }

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // A null InputState is a caller error.
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            if (ControllingPlayer != null)
            {
                // With a ControllingPlayer only that player's pad drives the craft.
                HandlePlayerInput(input, ControllingPlayer.Value);
            }

            else
            {
                // Otherwise each local gamer's pad is read in turn, stopping as soon as one opens
                // the pause menu.
                if (netwSession != null)
                {
                    foreach (LocalNetworkGamer gamer in netwSession.LocalGamers)
                    {
                        if (!HandlePlayerInput(input, gamer.SignedInGamer.PlayerIndex))
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one pad: the pause button or an unplugged pad opens the pause menu and returns
        /// false; otherwise it steers, throttles, moves the craft, applies the speed cap and drag,
        /// and returns true.
        /// </summary>
        private bool HandlePlayerInput(InputState input, PlayerIndex playerIndex)
        {
            GamePadState currentGamePadState = input.CurrentGamePadStates[(int)playerIndex];
            GamePadState lastState = input.LastGamePadStates[(int)playerIndex];

            // A pad counts as disconnected only if it was connected before, so a pad that never
            // was does not pause the round.
            bool disconnected = (!currentGamePadState.IsConnected) && input.GamePadWasConnected[(int)playerIndex];

            if ((input.IsPauseGame(playerIndex)) || disconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(netwSession, sDevice), playerIndex);
                gamePaused = true;
                return false;
            }

            else
            {
                gamePaused = false;

                // Steering works only while currentTime is not 0.
                if (currentGamePadState.ThumbSticks.Left.X != 0 && currentTime != 0)
                {
                    // Pushing the stick right (positive X) lowers the yaw by 0.0008 per unit of
                    // tilt per call, capped at ±0.035 radians, about 2° per call.
                    localWaterCraft.Yaw -= currentGamePadState.ThumbSticks.Left.X * 0.0008f;
                    if (localWaterCraft.Yaw >= 0.035f)
                        localWaterCraft.Yaw = 0.035f;
                    else if (localWaterCraft.Yaw <= -0.035f)
                        localWaterCraft.Yaw = -0.035f;

                    // If the yaw moved back toward zero since the last call it snaps to 0, so
                    // easing or reversing the stick stops the turn at once. Example: oldYaw 0.02
                    // with stick X 0.5 gives 0.0196, below 0.02, so the yaw becomes 0.
                    if (oldYaw > 0)
                    {
                        if (localWaterCraft.Yaw < oldYaw)
                            localWaterCraft.Yaw = 0;
                    }

                    else if (oldYaw < 0)
                    {
                        if (localWaterCraft.Yaw > oldYaw)
                            localWaterCraft.Yaw = 0;
                    }

                    oldYaw = localWaterCraft.Yaw;

                    // The yaw is applied to Rotation on every call, so a held stick keeps turning
                    // the craft.
                    localWaterCraft.Rotation *= Quaternion.CreateFromYawPitchRoll(localWaterCraft.Yaw, 0, 0);

                    localWaterCraft.Direction.X += localWaterCraft.Yaw;
                }

                else if (currentGamePadState.ThumbSticks.Left.X == 0 && currentTime != 0)
                {
                    // With the stick centred there is no turn and no remembered yaw.
                    localWaterCraft.Yaw = 0;
                    oldYaw = 0;

                    localWaterCraft.Rotation *= Quaternion.CreateFromYawPitchRoll(localWaterCraft.Yaw, 0, 0);
                }

                // A adds 0.004 to Accel and aligns the travel direction with the facing; without A
                // the craft keeps gliding along its last CurrentDirection while its nose can still
                // turn. Crashing, bouncing, waiting or a zero timer block it.
                if (currentGamePadState.Buttons.A == ButtonState.Pressed)
                {
                    if (localWaterCraft.IsCrashing == false && localWaterCraft.IsBouncing == false && currentTime != 0 && waitingForPlayer == false)
                    {
                        localWaterCraft.CurrentDirection = localWaterCraft.Rotation;
                        localWaterCraft.Accel = localWaterCraft.Accel + 0.004f;
                    }
                }

                // Forward is -Z rotated by CurrentDirection, and Accel is the distance moved per
                // call.
                addVector = Vector3.Transform(new Vector3(0, 0, -1), localWaterCraft.CurrentDirection);
                localWaterCraft.Position += addVector * localWaterCraft.Accel;

                // With A held, Accel climbs by 0.004, is capped at 0.30 and multiplied by 0.99, so
                // it settles at 0.297 after each call; released from there it halves in about 69
                // calls.
                switch (currentGamePlayState)
                {
                    case GamePlayState.PlayingScore:
                        {
                            if (localWaterCraft.Accel >= 0.30f)
                                localWaterCraft.Accel = 0.30f;

                            localWaterCraft.Accel *= VehicleDragFactor;

                            break;
                        }

                    case GamePlayState.PlayingTime:
                        {
                            if (localWaterCraft.Accel >= 0.30f)
                                localWaterCraft.Accel = 0.30f;

                            localWaterCraft.Accel *= VehicleDragFactor;

                            break;
                        }

                    // In tag mode the IT craft may reach 0.30 but the others only 0.25, so the
                    // chaser is faster.
                    case GamePlayState.PlayingTag:
                        {
                            if (localWaterCraft.IsTagged == true)
                            {
                                if (localWaterCraft.Accel >= 0.30f)
                                    localWaterCraft.Accel = 0.30f;

                                localWaterCraft.Accel *= VehicleDragFactor;
                            }

                            else if (localWaterCraft.IsTagged == false)
                            {
                                if (localWaterCraft.Accel >= 0.25f)
                                    localWaterCraft.Accel = 0.25f;

                                localWaterCraft.Accel *= VehicleDragFactor;
                            }

                            break;
                        }

                    case GamePlayState.GameOver:
                        {
                            if (localWaterCraft.Accel >= 0.30f)
                                localWaterCraft.Accel = 0.30f;

                            localWaterCraft.Accel *= VehicleDragFactor;

                            break;
                        }
                }

                // Resets the craft only on the frame Back goes down, while not paused and while
                // currentTime is at least 1.
                if (currentGamePadState.Buttons.Back == ButtonState.Pressed)
                {
                    if (lastState.Buttons.Back == ButtonState.Released && gamePaused == false && currentTime >= 1)
                    {
                        localWaterCraft.Reset();
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Updates the chase camera behind the local craft and the mirrored
        /// view used for the water reflection.
        /// </summary>
        private void UpdateViewMatrix()
        {
            // Lerping by 0.05 on each call lets the camera trail behind the craft's turns.
            specialCameraRotation = Quaternion.Lerp(specialCameraRotation, localWaterCraft.Rotation, 0.05f);
            Matrix rotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
            Vector3 cameraOriginalTarget = localWaterCraft.Position;
            Vector3 cameraRotatedTarget = Vector3.Transform(cameraOriginalTarget, rotation);
            Vector3 cameraFinalTarget = localWaterCraft.Position;
            Vector3 cameraOriginalUpVector = new Vector3(0, 1, 0);

            // The camera looks at a point 8 units ahead of the craft along the lagged heading.
            cameraFinalTarget = localWaterCraft.Position +
                    Vector3.Transform(Vector3.Forward * 8, Matrix.CreateFromQuaternion(specialCameraRotation));

            float howHigh = 8.5f;
            float howFar = 10f;
            // Forward × 10 - Up × 8.5 is (0, -8.5, -10); subtracting its rotated form from the
            // craft's position puts the camera 10 units behind and 8.5 above the craft.
            cameraPosition = localWaterCraft.Position - Vector3.Transform(Vector3.Forward * howFar - Vector3.Up * howHigh, Matrix.CreateFromQuaternion(specialCameraRotation));
            viewMatrix = Matrix.CreateLookAt(cameraPosition, cameraFinalTarget, cameraOriginalUpVector);

            // create a mirrored view matrix, with mirrored position and target
            Vector3 mirroredCameraPosition = cameraPosition;
            // Mirrors across the water plane: y becomes 2 × waterHeight - y, so a camera at 18.5
            // over water at 10 ends up at 1.5.
            mirroredCameraPosition.Y = -cameraPosition.Y + waterHeight * 2;

            Vector3 mirroredCameraTarget = cameraFinalTarget;
            mirroredCameraTarget.Y = -cameraFinalTarget.Y + waterHeight * 2;

            // mirrored right vector
            Vector3 mirroredRight = Vector3.Transform(new Vector3(1, 0, 0), specialCameraRotation);
            // A right vector is built from the camera's yaw so the reflection view has no roll,
            // then crossed with the view direction to get the up passed to CreateLookAt.
            Vector3 mirroredUp = Vector3.Cross(mirroredRight, mirroredCameraTarget - mirroredCameraPosition);

            reflectionViewMatrix = Matrix.CreateLookAt(mirroredCameraPosition, mirroredCameraTarget, mirroredUp);

            // update the bounding frustum 
            bf.Matrix = viewMatrix * projectionMatrix;
        }

        /// <summary>
        /// Renders the offscreen passes first (refraction, reflection, clouds), since the water and
        /// sky read their results, then the visible frame: sky, terrain, water, trees, every
        /// gamer's craft, obstacles, balls, bloom and HUD, and finally the transition fade.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // The session handlers dispose the session and set it to null; the screen still
            // transitions off, with no crafts left to draw.
            if (netwSession == null)
                return;

            // Game milliseconds divided by 100; the water shader takes this as is and the cloud
            // pass divides it by 1000 again.
            float time = (float)gameTime.TotalGameTime.TotalMilliseconds / 100.0f;

            // Culling is off for the whole frame, so no surface is dropped for its winding,
            // including in the mirrored reflection view.
            grDevice.RenderState.CullMode = CullMode.None;

            // first draw the refraction and reflection maps
            DrawRefractionMap();
            // The reflection pass draws the sky dome before GeneratePerlinNoise runs, so it uses
            // the cloud texture from the previous frame.
            DrawReflectionMap(gameTime);

            GeneratePerlinNoise(time);
            // clear the background 
            grDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            
            // first draw the sky dome
            DrawSkyDome(viewMatrix);

            // make sure to restore the depth buffer and rasterizer states
            grDevice.RenderState.DepthBufferEnable = true;
            grDevice.RenderState.AlphaBlendEnable = false;
            grDevice.RenderState.AlphaTestEnable = false;
            grDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            grDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap; 

            DrawTerrain(viewMatrix);



            // finally, draw the water
            DrawWater(time);

            DrawTreeBillboards(viewMatrix, gameTime);

            // Every gamer's Tag craft is drawn at scale 0.06: the local one was copied from
            // localWaterCraft this frame, remote ones hold their last packet.
            foreach (NetworkGamer gamer in netwSession.AllGamers)
            {
                WaterCraft wc = gamer.Tag as WaterCraft;

                wc.Draw(
                    Matrix.CreateScale(.06f, .06f, .06f),
                    Matrix.CreateFromQuaternion(wc.Rotation),
                    Matrix.CreateTranslation(wc.Position),
                    viewMatrix,
                    projectionMatrix);
            }

            DrawObstacles(viewMatrix);
            DrawPowerups(viewMatrix);

            bloom.Draw(gameTime);

            DrawHud();

            // During a transition the frame fades toward black by the screen's TransitionAlpha.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// Draws a one-line control hint near the bottom of the title-safe area, with a black copy
        /// one pixel down and right as its shadow.
        /// </summary>
        public void DrawBloomTestHud()
        {
            Rectangle titleSafeArea = grDevice.Viewport.TitleSafeArea;

            asBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            string text =
                "Y = Bloom " + (bloom.Visible ? "On" : "Off") + ", LB = Toggle Info, RB = Reset WaterCraft";

            asBatch.DrawString(gameFont3, text, new Vector2(titleSafeArea.Left + 5, titleSafeArea.Bottom - 50), Color.Black);
            asBatch.DrawString(gameFont3, text, new Vector2(titleSafeArea.Left + 4, titleSafeArea.Bottom - 51), Color.White);

            asBatch.End();
        }

        /// <summary>
        /// Builds the mode and world texts, then draws the remote name and score at the top right,
        /// the local score, timer and texts per mode, the IT message and badge in tag mode, and the
        /// waiting notice. Each text is drawn twice, black at +1 pixel first, so the coloured copy
        /// sits on a shadow.
        /// </summary>
        public void DrawHud()
        {
            Rectangle titleSafeArea = grDevice.Viewport.TitleSafeArea;

            asBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            string gameMessage = string.Empty;

            switch (currentGamePlayState)
            {
                case GamePlayState.PlayingScore:
                    gameMessage = "Goal: " + targetScore;
                    break;

                case GamePlayState.PlayingTime:
                    gameMessage = "Collect Points!";
                    break;

                case GamePlayState.PlayingTag:
                    gameMessage = "Tag your opponent IT, then collect points and avoid them!";
                    break;

                case GamePlayState.GameOver:
                default:
                    break;
            }

            string worldMessage = string.Empty;

            switch (currentWorldState)
            {
                case WorldState.WoodWorld:
                    worldMessage = "Wooodlands";
                    break;

                case WorldState.SwampWorld:
                    worldMessage = "Swamplands";
                    break;

                case WorldState.SnowWorld:
                    worldMessage = "Snowlands";
                    break;

                case WorldState.VolcanoWorld:
                    worldMessage = "Island Volcano";
                    break;

                case WorldState.GiantWorld:
                    worldMessage = "Giantlands";
                    break;

                case WorldState.NukeWorld:
                    worldMessage = "Nuclear Wasteland";
                    break;
            }

            Vector2 worldTextSize = gameFont3.MeasureString(worldMessage);

            Vector2 gameMessagePosition = new Vector2(titleSafeArea.Left, titleSafeArea.Bottom);
            Vector2 gameMessageShadowPosition = new Vector2(titleSafeArea.Left + 1, titleSafeArea.Bottom + 1);
            Vector2 worldMessagePosition = new Vector2(titleSafeArea.Right - worldTextSize.X, titleSafeArea.Bottom);
            Vector2 worldMessageShadowPosition = new Vector2(titleSafeArea.Right - (worldTextSize.X - 1), titleSafeArea.Bottom + 1);

            string myNameWithSeperator = playerOne.PlayerName + ": ";
            Vector2 myNamePosition = new Vector2(titleSafeArea.Left, titleSafeArea.Top);
            Vector2 myNameShadowPostion = new Vector2(titleSafeArea.Left + 1, titleSafeArea.Top + 1);
            Vector2 myNameTextSize = gameFont3.MeasureString(myNameWithSeperator);

            // The remote name stays null until the first PlayerData packet, so the remote score
            // appears only after that.
            if (remotePlayer.PlayerName != null)
            {
                string theirNameWithSep = remotePlayer.PlayerName + ": ";
                Vector2 theirNameSizeText = gameFont3.MeasureString(theirNameWithSep);
                string theirScoreDrawing = remotePlayer.CurrentScore.ToString();
                Vector2 theirScoreMeasurement = gameFont3.MeasureString(theirNameWithSep + theirScoreDrawing);

                Vector2 theirScorePosition = new Vector2(titleSafeArea.Right - theirScoreMeasurement.X, titleSafeArea.Top);
                Vector2 theirScoreShadowPosition = new Vector2(titleSafeArea.Right - (theirScoreMeasurement.X + 1), titleSafeArea.Top + 1);

                // The backing box starts 10 pixels left of the text and is 5 pixels taller, drawn
                // at 30% black.
                asBatch.Draw(recTexture, new Rectangle(titleSafeArea.Right - ((int)theirScoreMeasurement.X + 10), titleSafeArea.Top,
                                        (int)theirScoreMeasurement.X + 10, (int)theirScoreMeasurement.Y + 5), new Color(0, 0, 0, 0.3f));

                asBatch.DrawString(gameFont3, theirNameWithSep, theirScoreShadowPosition, Color.Black);
                asBatch.DrawString(gameFont3, theirNameWithSep, theirScorePosition, Color.WhiteSmoke);

                asBatch.DrawString(gameFont3, theirScoreDrawing, new Vector2(theirScoreShadowPosition.X + theirNameSizeText.X, theirScoreShadowPosition.Y), Color.Black);
                asBatch.DrawString(gameFont3, theirScoreDrawing, new Vector2(theirScorePosition.X + theirNameSizeText.X, theirScorePosition.Y), Color.Yellow);
            }

            string playerScoreDrawing = playerOne.CurrentScore.ToString();
            Vector2 scoreTextSize = gameFont3.MeasureString(myNameWithSeperator + playerScoreDrawing);

            string timeMessage;
            // properSeconds pads currentSeconds to two digits, so 65 seconds shows as 1:05; from
            // 10 upward both branches give the same text.
            if (currentSeconds >= 10)
                timeMessage = currentMinutes + ":" + currentSeconds;
            else
                timeMessage = currentMinutes + ":" + properSeconds;

            // Half the timer text's width, added to the centre X as the timer's anchor.
            Vector2 timerTextSize = gameFont2.MeasureString(timeMessage) / 2;
            Vector2 timerTextPosition = new Vector2(titleSafeArea.Center.X + timerTextSize.X, titleSafeArea.Top - 10);
            Vector2 timerShadowTextPosition = new Vector2(titleSafeArea.Center.X + (timerTextSize.X + 1), titleSafeArea.Top - 9);

            switch (currentGamePlayState)
            {
                case GamePlayState.PlayingScore:
                    asBatch.Draw(recTexture, new Rectangle(titleSafeArea.Left - 10, titleSafeArea.Top,
                                             (int)scoreTextSize.X + 15, (int)scoreTextSize.Y + 5), new Color(0, 0, 0, 0.3f));

                    asBatch.DrawString(gameFont3, myNameWithSeperator, myNameShadowPostion, Color.Black);
                    asBatch.DrawString(gameFont3, myNameWithSeperator, myNamePosition, Color.WhiteSmoke);

                    asBatch.DrawString(gameFont3, playerScoreDrawing, new Vector2(myNameShadowPostion.X + myNameTextSize.X, myNameShadowPostion.Y), Color.Black);
                    asBatch.DrawString(gameFont3, playerScoreDrawing, new Vector2(myNamePosition.X + myNameTextSize.X, myNamePosition.Y), Color.Yellow);

                    asBatch.DrawString(gameFont2, timeMessage, timerShadowTextPosition, Color.Black, Alignment.Right);
                    asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.White, Alignment.Right);

                    asBatch.DrawString(gameFont3, worldMessage, worldMessageShadowPosition, Color.Black, Alignment.Right);
                    asBatch.DrawString(gameFont3, worldMessage, worldMessagePosition, Color.Yellow, Alignment.Right);

                    asBatch.DrawString(gameFont3, gameMessage, gameMessageShadowPosition, Color.Black, Alignment.Left);
                    asBatch.DrawString(gameFont3, gameMessage, gameMessagePosition, Color.Yellow, Alignment.Left);

                    break;

                case GamePlayState.PlayingTime:
                    asBatch.Draw(recTexture, new Rectangle(titleSafeArea.Left - 10, titleSafeArea.Top,
                                    (int)scoreTextSize.X + 15, (int)scoreTextSize.Y + 5), new Color(0, 0, 0, 0.3f));

                    asBatch.DrawString(gameFont3, myNameWithSeperator, myNameShadowPostion, Color.Black);
                    asBatch.DrawString(gameFont3, myNameWithSeperator, myNamePosition, Color.WhiteSmoke);

                    asBatch.DrawString(gameFont3, playerScoreDrawing, new Vector2(myNameShadowPostion.X + myNameTextSize.X, myNameShadowPostion.Y), Color.Black);
                    asBatch.DrawString(gameFont3, playerScoreDrawing, new Vector2(myNamePosition.X + myNameTextSize.X, myNamePosition.Y), Color.Yellow);

                    asBatch.DrawString(gameFont2, timeMessage, timerShadowTextPosition, Color.Black, Alignment.Right);

                    // Under one minute the timed countdown turns red.
                    if (currentMinutes == 0)
                        asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.Red, Alignment.Right);
                    else
                        asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.White, Alignment.Right);

                    asBatch.DrawString(gameFont3, worldMessage, worldMessageShadowPosition, Color.Black, Alignment.Right);
                    asBatch.DrawString(gameFont3, worldMessage, worldMessagePosition, Color.Yellow, Alignment.Right);

                    asBatch.DrawString(gameFont3, gameMessage, gameMessageShadowPosition, Color.Black, Alignment.Left);
                    asBatch.DrawString(gameFont3, gameMessage, gameMessagePosition, Color.Yellow, Alignment.Left);

                    break;

                case GamePlayState.PlayingTag:
                    asBatch.Draw(recTexture, new Rectangle(titleSafeArea.Left - 10, titleSafeArea.Top,
                                    (int)scoreTextSize.X + 15, (int)scoreTextSize.Y + 5), new Color(0, 0, 0, 0.3f));

                    asBatch.DrawString(gameFont3, myNameWithSeperator, myNameShadowPostion, Color.Black);
                    asBatch.DrawString(gameFont3, myNameWithSeperator, myNamePosition, Color.WhiteSmoke);

                    asBatch.DrawString(gameFont3, playerScoreDrawing, new Vector2(myNameShadowPostion.X + myNameTextSize.X, myNameShadowPostion.Y), Color.Black);
                    asBatch.DrawString(gameFont3, playerScoreDrawing, new Vector2(myNamePosition.X + myNameTextSize.X, myNamePosition.Y), Color.Yellow);

                    asBatch.DrawString(gameFont2, timeMessage, timerShadowTextPosition, Color.Black, Alignment.Right);

                    if (currentMinutes == 0)
                        asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.Red, Alignment.Right);
                    else
                        asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.White, Alignment.Right);

                    // The tag instructions show only during the first 6 seconds after waiting
                    // ends.
                    if (gameJustStarted)
                    {
                        asBatch.DrawString(gameFont3, gameMessage, gameMessageShadowPosition, Color.Black, Alignment.Left);
                        asBatch.DrawString(gameFont3, gameMessage, gameMessagePosition, Color.Yellow, Alignment.Left);
                    }

                    if (localWaterCraft.JustTagged == true)
                    {
                        string itMessage = "You're IT! Get the other Player!";
                        Vector2 itTextSize = tagFont.MeasureString(itMessage);
                        // The IT message is centred horizontally, one text height above the
                        // screen's centre line.
                        Vector2 itShadowMessagePosition = new Vector2(titleSafeArea.Center.X - itTextSize.X * 0.5f + 1f, titleSafeArea.Center.Y - itTextSize.Y * 1 + 1);
                        Vector2 itMessagePosition = new Vector2(titleSafeArea.Center.X - itTextSize.X * 0.5f, titleSafeArea.Center.Y - itTextSize.Y * 1);

                        asBatch.DrawString(tagFont, itMessage, itShadowMessagePosition, Color.Black, Alignment.Center);
                        asBatch.DrawString(tagFont, itMessage, itMessagePosition, Color.Red, Alignment.Center);
                    }

                    if (localWaterCraft.IsTagged == true)
                        asBatch.Draw(itGraphic, new Rectangle(titleSafeArea.Right - 40, titleSafeArea.Bottom - 40, 40, 40), Color.White);

                    break;

                case GamePlayState.GameOver:
                default:
                    break;
            }

            // Drawn for every mode, GameOver included, after the mode-specific block.
            asBatch.Draw(recTexture, new Rectangle(titleSafeArea.Left - 10, titleSafeArea.Top,
                            (int)scoreTextSize.X + 15, (int)scoreTextSize.Y + 5), new Color(0, 0, 0, 0.3f));

            asBatch.DrawString(gameFont3, myNameWithSeperator, myNameShadowPostion, Color.Black);
            asBatch.DrawString(gameFont3, myNameWithSeperator, myNamePosition, Color.WhiteSmoke);

            asBatch.DrawString(gameFont3, playerScoreDrawing, new Vector2(myNameShadowPostion.X + myNameTextSize.X, myNameShadowPostion.Y), Color.Black);
            asBatch.DrawString(gameFont3, playerScoreDrawing, new Vector2(myNamePosition.X + myNameTextSize.X, myNamePosition.Y), Color.Yellow);

            asBatch.DrawString(gameFont2, timeMessage, timerShadowTextPosition, Color.Black, Alignment.Right);

            if (currentMinutes == 0)
            {
                if (currentGamePlayState == GamePlayState.PlayingTag || currentGamePlayState == GamePlayState.PlayingTime)
                    asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.Red, Alignment.Right);
                else
                    asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.White, Alignment.Right);
            }

            else
                asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.White, Alignment.Right);

            // Centred notice shown while this machine waits for the other player.
            if (waitingForPlayer == true)
            {
                string waitingMessage = "Waiting for Player";
                Vector2 waitTextSize = tagFont.MeasureString(waitingMessage);
                Vector2 waitMessagePosition = new Vector2(titleSafeArea.Center.X - waitTextSize.X * 0.5f, titleSafeArea.Center.Y);
                Vector2 waitShadowMessagePosition = new Vector2(titleSafeArea.Center.X - (waitTextSize.X * 0.5f - 1), titleSafeArea.Center.Y + 1);

                asBatch.DrawString(tagFont, waitingMessage, waitShadowMessagePosition, Color.Black, Alignment.Center);
                asBatch.DrawString(tagFont, waitingMessage, waitMessagePosition, Color.White, Alignment.Center);
            }

            asBatch.End();
        }

        /// <summary>
        /// Draws each visible obstacle that is at least partly inside the frustum, using the
        /// current world's model, its scale, the obstacle's Y rotation and a per-model vertical
        /// offset; fully outside ones are skipped.
        /// </summary>
        private void DrawObstacles(Matrix view)
        {
            for (int i = 0; i < obstacleCount; i++)
            {
                if (obstacles[i].Visible == true)
                {
                    ContainmentType bfContains = bf.Contains(obstacleSpheres[i]);

                    switch (bfContains)
                    {
                        // continue leaves the switch and moves on to the next obstacle.
                        case ContainmentType.Disjoint:
                            //not visible to camera
                            continue;

                        case ContainmentType.Contains:
                            switch (currentWorldState)
                            {
                                case WorldState.WoodWorld:
                                    {
                                        DrawModel(duck, 
                                                  Matrix.CreateScale(0.1f, 0.1f, 0.1f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position - new Vector3(0, 0.05f, 0)),
                                                  view);

                                        break;
                                    }

                                case WorldState.SwampWorld:
                                    {
                                        DrawModel(gatorHead,
                                                  Matrix.CreateScale(0.85f, 0.85f, 0.85f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position + new Vector3(0, 0.5f, 0)),
                                                  view);

                                        break;
                                    }

                                case WorldState.SnowWorld:
                                    {
                                        DrawModel(iceberg,
                                                  Matrix.CreateScale(0.35f, 0.35f, 0.35f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position),
                                                  view);

                                        break;
                                    }

                                case WorldState.VolcanoWorld:
                                    {
                                        DrawModel(tntBarrel,
                                                  Matrix.CreateScale(0.2f, 0.2f, 0.2f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position - new Vector3(0, 0.5f, 0)),
                                                  view);

                                        break;
                                    }

                                case WorldState.GiantWorld:
                                    {
                                        DrawModel(canMojo,
                                                  Matrix.CreateScale(0.2f, 0.2f, 0.2f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position),
                                                  view);

                                        break;
                                    }

                                case WorldState.NukeWorld:
                                    {
                                        DrawModel(nuclearBarrel,
                                                  Matrix.CreateScale(0.65f, 0.65f, 0.65f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position + new Vector3(0, 0.5f, 0)),
                                                  view);

                                        break;
                                    }
                            }

                            break;

                        // Partly visible obstacles are drawn exactly like fully visible ones.
                        case ContainmentType.Intersects:
                        default:
                            switch (currentWorldState)
                            {
                                case WorldState.WoodWorld:
                                    {
                                        DrawModel(duck,
                                                  Matrix.CreateScale(0.1f, 0.1f, 0.1f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position - new Vector3(0, 0.05f, 0)),
                                                  view);

                                        break;
                                    }

                                case WorldState.SwampWorld:
                                    {
                                        DrawModel(gatorHead,
                                                  Matrix.CreateScale(0.85f, 0.85f, 0.85f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position + new Vector3(0, 0.5f, 0)),
                                                  view);

                                        break;
                                    }

                                case WorldState.SnowWorld:
                                    {
                                        DrawModel(iceberg,
                                                  Matrix.CreateScale(0.35f, 0.35f, 0.35f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position),
                                                  view);

                                        break;
                                    }

                                case WorldState.VolcanoWorld:
                                    {
                                        DrawModel(tntBarrel,
                                                  Matrix.CreateScale(0.2f, 0.2f, 0.2f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position - new Vector3(0, 0.5f, 0)),
                                                  view);

                                        break;
                                    }

                                case WorldState.GiantWorld:
                                    {
                                        DrawModel(canMojo,
                                                  Matrix.CreateScale(0.2f, 0.2f, 0.2f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position),
                                                  view);

                                        break;
                                    }

                                case WorldState.NukeWorld:
                                    {
                                        DrawModel(nuclearBarrel,
                                                  Matrix.CreateScale(0.65f, 0.65f, 0.65f) * Matrix.CreateRotationY(obstacles[i].Rotation) * Matrix.CreateTranslation(obstacles[i].Position + new Vector3(0, 0.5f, 0)),
                                                  view);

                                        break;
                                    }
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies DrawObstacles' frustum test to all four ball colours and draws each ball at
        /// scale 0.25 with no rotation.
        /// </summary>
        private void DrawPowerups(Matrix view)
        {
            for (int i = 0; i < greenBallCount; i++)
            {
                if (greenBalls[i].Visible == true)
                {
                    ContainmentType bfContains = bf.Contains(greenBSpheres[i]);

                    switch (bfContains)
                    {
                        case ContainmentType.Disjoint:
                            //not visible to camera
                            continue;

                        case ContainmentType.Contains:
                            DrawModel(greenBall,
                                      Matrix.CreateScale(0.25f, 0.25f, 0.25f) * Matrix.CreateTranslation(greenBalls[i].Position),
                                      view);
                            break;

                        case ContainmentType.Intersects:
                        default:
                            DrawModel(greenBall,
                                      Matrix.CreateScale(0.25f, 0.25f, 0.25f) * Matrix.CreateTranslation(greenBalls[i].Position),
                                      view);
                            break;
                    }
                }
            }

            for (int i = 0; i < blueBallCount; i++)
            {
                if (blueBalls[i].Visible == true)
                {
                    ContainmentType bfContains = bf.Contains(blueBSpheres[i]);

                    switch (bfContains)
                    {
                        case ContainmentType.Disjoint:
                            //not visible to camera
                            continue;

                        case ContainmentType.Contains:
                            DrawModel(blueBall,
                                      Matrix.CreateScale(0.25f, 0.25f, 0.25f) * Matrix.CreateTranslation(blueBalls[i].Position),
                                      view);
                            break;

                        case ContainmentType.Intersects:
                        default:
                            DrawModel(blueBall,
                                      Matrix.CreateScale(0.25f, 0.25f, 0.25f) * Matrix.CreateTranslation(blueBalls[i].Position),
                                      view);
                            break;
                    }
                }
            }

            for (int i = 0; i < redBallCount; i++)
            {
                if (redBalls[i].Visible == true)
                {
                    ContainmentType bfContains = bf.Contains(redBSpheres[i]);

                    switch (bfContains)
                    {
                        case ContainmentType.Disjoint:
                            //not visible to camera
                            continue;

                        case ContainmentType.Contains:
                            DrawModel(redBall,
                                      Matrix.CreateScale(0.25f, 0.25f, 0.25f) * Matrix.CreateTranslation(redBalls[i].Position),
                                      view);

                            break;

                        case ContainmentType.Intersects:
                        default:
                            DrawModel(redBall,
                                      Matrix.CreateScale(0.25f, 0.25f, 0.25f) * Matrix.CreateTranslation(redBalls[i].Position),
                                      view);

                            break;
                    }
                }
            }

            for (int i = 0; i < yellowBallCount; i++)
            {
                if (yellowBalls[i].Visible == true)
                {
                    ContainmentType bfContains = bf.Contains(yellowBSpheres[i]);

                    switch (bfContains)
                    {
                        case ContainmentType.Disjoint:
                            //not visible to camera
                            continue;

                        case ContainmentType.Contains:
                            DrawModel(yellowBall,
                                      Matrix.CreateScale(0.25f, 0.25f, 0.25f) * Matrix.CreateTranslation(yellowBalls[i].Position),
                                      view);

                            break;

                        case ContainmentType.Intersects:
                        default:
                            DrawModel(yellowBall,
                                      Matrix.CreateScale(0.25f, 0.25f, 0.25f) * Matrix.CreateTranslation(yellowBalls[i].Position),
                                      view);

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Helper for drawing a textured model with the default lighting.
        /// </summary>
        private void DrawModel(Model model, Matrix world, Matrix currentViewMatrix)
        {
            // Absolute bone transforms place each mesh within the model before the world matrix is
            // applied.
            Matrix[] bones = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bones);

            foreach (ModelMesh mesh in model.Meshes)
            {
                // The foreach cast requires every mesh effect to be a BasicEffect, or it throws
                // InvalidCastException. This loop variable hides the screen's effect field.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;

                    effect.World = bones[mesh.ParentBone.Index] * world;
                    effect.View = currentViewMatrix;
                    effect.Projection = projectionMatrix;
                    effect.SpecularColor = Vector3.One;
                }

                mesh.Draw();
            }
        }

        /// <summary>
        /// Draws all trees in two passes of the CylBillboard technique: first the nearly opaque
        /// texels (alpha 200 or more) with depth writes, then the softer edges (below 200) blended
        /// without depth writes, so those edges do not hide trees behind them.
        /// </summary>
        private void DrawTreeBillboards(Matrix currentViewMatrix, GameTime gameTime)
        {
            // timer to generate the wind
            float time = (float)gameTime.TotalGameTime.TotalSeconds * 0.333f;

            bbEffect.CurrentTechnique = bbEffect.Techniques["CylBillboard"]; //for cylindircal billboards

            bbEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
            bbEffect.Parameters["xView"].SetValue(currentViewMatrix);
            bbEffect.Parameters["xProjection"].SetValue(projectionMatrix);
            bbEffect.Parameters["xCamPos"].SetValue(cameraPosition);
            // Billboards may turn only around the Y axis.
            bbEffect.Parameters["xAllowedRotDir"].SetValue(new Vector3(0, 1, 0));
            bbEffect.Parameters["xBillboardTexture"].SetValue(treeTexture);

            // Per world only the billboard size changes: 2 in the woods, 5 in the giant world, 1.5
            // elsewhere.
            switch (currentWorldState)
            {
                case WorldState.WoodWorld:
                    {
                        bbEffect.Parameters["BillboardWidth"].SetValue(2.0f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(2.0f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(0.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);

                        break;
                    }

                case WorldState.SwampWorld:
                    {
                        bbEffect.Parameters["BillboardWidth"].SetValue(1.5f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(1.5f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(0.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);

                        break;
                    }

                case WorldState.SnowWorld:
                    {
                        bbEffect.Parameters["BillboardWidth"].SetValue(1.5f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(1.5f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(0.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);

                        break;
                    }

                case WorldState.VolcanoWorld:
                    {
                        bbEffect.Parameters["BillboardWidth"].SetValue(1.5f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(1.5f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(0.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);

                        break;
                    }

                case WorldState.GiantWorld:
                    {
                        bbEffect.Parameters["BillboardWidth"].SetValue(5.0f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(5.0f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(0.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);

                        break;
                    }

                case WorldState.NukeWorld:
                    {
                        bbEffect.Parameters["BillboardWidth"].SetValue(1.5f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(1.5f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(0.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);

                        break;
                    }
            }

            // first pass draws the opaque part of the billboards
            grDevice.RenderState.AlphaBlendEnable = true;
            grDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            grDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            bbEffect.Begin();

            grDevice.Vertices[0].SetSource(treeVertexBuffer, 0, VertexPositionTexture.SizeInBytes);
            grDevice.VertexDeclaration = treeVertexDeclaration;

            // Six vertices per tree, so totalPrimitives comes to two triangles per tree.
            int totalVertices = treeVertexBuffer.SizeInBytes / VertexPositionTexture.SizeInBytes;
            int totalPrimitives = totalVertices / 3;
            grDevice.RenderState.AlphaTestEnable = true;
            grDevice.RenderState.AlphaFunction = CompareFunction.GreaterEqual;
            // Reference 200 on the 0 to 255 alpha scale splits the texels between the two passes.
            grDevice.RenderState.ReferenceAlpha = 200;
            bbEffect.CurrentTechnique.Passes[0].Begin();

            grDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalPrimitives);
            bbEffect.CurrentTechnique.Passes[0].End();

            // The second pass tests depth but writes none.
            grDevice.RenderState.DepthBufferWriteEnable = false;

            // now draw the rest of the billboard
            grDevice.RenderState.AlphaBlendEnable = true;
            grDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            grDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            grDevice.RenderState.AlphaTestEnable = true;
            grDevice.RenderState.AlphaFunction = CompareFunction.Less;
            grDevice.RenderState.ReferenceAlpha = 200;

            bbEffect.CurrentTechnique.Passes[0].Begin();
            grDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalPrimitives);
            bbEffect.CurrentTechnique.Passes[0].End();

            // Restores blending, depth writes and alpha testing for the draws that follow.
            grDevice.RenderState.AlphaBlendEnable = false;
            grDevice.RenderState.DepthBufferWriteEnable = true;
            grDevice.RenderState.AlphaTestEnable = false;

            bbEffect.End();
        }

        /// <summary>
        /// Draws the terrain with the MultiTextured technique: four layers blended by each vertex's
        /// TexWeights, lit from direction (-0.5, -1, -0.5) with 0.4 ambient.
        /// </summary>
        private void DrawTerrain(Matrix currentViewMatrix)
        {
            effect.CurrentTechnique = effect.Techniques["MultiTextured"];

            Matrix worldMatrix = Matrix.Identity;
            effect.Parameters["xWorld"].SetValue(worldMatrix);
            effect.Parameters["xView"].SetValue(currentViewMatrix);
            effect.Parameters["xProjection"].SetValue(projectionMatrix);
            effect.Parameters["xEnableLighting"].SetValue(true);
            effect.Parameters["xAmbient"].SetValue(0.4f);
            effect.Parameters["xLightDirection"].SetValue(new Vector3(-0.5f, -1, -0.5f));

            // Texture slots 0 to 3 line up with TexWeights X to W, lowest to highest ground.
            effect.Parameters["xTexture0"].SetValue(sandTexture);
            effect.Parameters["xTexture1"].SetValue(grassTexture);
            effect.Parameters["xTexture2"].SetValue(rockTexture);
            effect.Parameters["xTexture3"].SetValue(snowTexture);

            effect.Begin();

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                grDevice.Vertices[0].SetSource(terrainVertexBuffer, 0, VertexMultitextured.SizeInBytes);
                grDevice.Indices = terrainIndexBuffer;
                grDevice.VertexDeclaration = terrainVertexDeclaration;

                // Counts come from the buffer sizes: bytes divided by the vertex size, and bytes
                // divided by 4 and then by 3 for triangles.
                int noVertices = terrainVertexBuffer.SizeInBytes / VertexMultitextured.SizeInBytes;
                int noTriangles = terrainIndexBuffer.SizeInBytes / sizeof(int) / 3;
                grDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, noVertices, 0, noTriangles);

                pass.End();
            }


            effect.End();
        }

        /// <summary>
        /// Draws the dome around the camera with depth writes off, so anything drawn later appears
        /// in front of it.
        /// </summary>
        private void DrawSkyDome(Matrix currentViewMatrix)
        {
            grDevice.RenderState.DepthBufferWriteEnable = false;
            Matrix[] modelTransforms = new Matrix[skyDome.Bones.Count];
            skyDome.CopyAbsoluteBoneTransformsTo(modelTransforms);
            // Row-vector order applies the -0.3 shift before the ×100 scale, so the dome sits 30
            // units below the camera and moves with it.
            Matrix wMatrix = Matrix.CreateTranslation(0, -0.3f, 0) * Matrix.CreateScale(100) * Matrix.CreateTranslation(cameraPosition);

            foreach (ModelMesh mesh in skyDome.Meshes)
            {
                foreach (Effect currentEffect in mesh.Effects)
                {
                    Matrix worldMatrix = modelTransforms[mesh.ParentBone.Index] * wMatrix;
                    currentEffect.CurrentTechnique = currentEffect.Techniques["SkyDome"];
                    currentEffect.Parameters["xWorld"].SetValue(worldMatrix);
                    currentEffect.Parameters["xView"].SetValue(currentViewMatrix);
                    currentEffect.Parameters["xProjection"].SetValue(projectionMatrix);
                    // cloudMap here is the cloud pass output from the latest GeneratePerlinNoise.
                    currentEffect.Parameters["xTexture"].SetValue(cloudMap);
                    currentEffect.Parameters["xEnableLighting"].SetValue(false);
                }
                mesh.Draw();
            }
            grDevice.RenderState.DepthBufferWriteEnable = true;
        }

        /// <summary>
        /// Draws the water quad with both maps, the reflection view, the bump map, wave settings,
        /// camera position, time and wind; the maps come from this frame's passes.
        /// </summary>
        private void DrawWater(float time)
        {
            effect.CurrentTechnique = effect.Techniques["Water"];
            Matrix worldMatrix = Matrix.Identity;
            effect.Parameters["xWorld"].SetValue(worldMatrix);
            effect.Parameters["xView"].SetValue(viewMatrix);
            effect.Parameters["xReflectionView"].SetValue(reflectionViewMatrix);
            effect.Parameters["xProjection"].SetValue(projectionMatrix);
            effect.Parameters["xReflectionMap"].SetValue(reflectionMap);
            effect.Parameters["xRefractionMap"].SetValue(refractionMap);
            effect.Parameters["xWaterBumpMap"].SetValue(waterBumpMap);
            effect.Parameters["xWaveLength"].SetValue(0.1f);
            effect.Parameters["xWaveHeight"].SetValue(0.3f);
            effect.Parameters["xCamPos"].SetValue(cameraPosition);

            effect.Parameters["xTime"].SetValue(time);
            effect.Parameters["xWindForce"].SetValue(windForce);
            effect.Parameters["xWindDirection"].SetValue(windDirection);

            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                grDevice.Vertices[0].SetSource(waterVertexBuffer, 0, VertexPositionTexture.SizeInBytes);
                grDevice.VertexDeclaration = waterVertexDeclaration;
                int totalVertices = waterVertexBuffer.SizeInBytes / VertexPositionTexture.SizeInBytes;
                grDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalVertices / 3);
                pass.End();
            }

            effect.End();
        }

        /// <summary>
        /// Builds a plane at the given height and converts it to clip space with the inverse
        /// transpose of view × projection, the form the device's clip planes take while shaders
        /// draw. clipSide negates it to keep the other side.
        /// </summary>
        private Plane CreatePlane(float height, Vector3 planeNormalDirection, Matrix currentViewMatrix, bool clipSide)
        {
            planeNormalDirection.Normalize();
            Vector4 planeCoeffs = new Vector4(planeNormalDirection, height);
            if (clipSide) planeCoeffs *= -1;

            Matrix worldViewProjection = currentViewMatrix * projectionMatrix;
            Matrix inverseWorldViewProjection = Matrix.Invert(worldViewProjection);
            inverseWorldViewProjection = Matrix.Transpose(inverseWorldViewProjection);

            planeCoeffs = Vector4.Transform(planeCoeffs, inverseWorldViewProjection);
            Plane finalPlane = new Plane(planeCoeffs);

            return finalPlane;
        }

        private void DrawRefractionMap()
        {
            // Plane (0, -1, 0, 11.5) keeps points where -y + 11.5 ≥ 0, i.e. y ≤ waterHeight + 1.5,
            // so only ground below or just above the surface lands in the refraction map.
            Plane refractionPlane = CreatePlane(waterHeight + 1.5f, new Vector3(0, -1, 0), viewMatrix, false);

            grDevice.ClipPlanes[0].Plane = refractionPlane;
            grDevice.ClipPlanes[0].IsEnabled = true;

            grDevice.SetRenderTarget(0, refractionRenderTarget);
            // Pixels without terrain keep this brownish clear colour in the map.
            grDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Color(175, 153, 124), 1.0f, 0);

            DrawTerrain(viewMatrix);

            grDevice.ClipPlanes[0].IsEnabled = false;
            // Setting the target back to null resolves it; only then does GetTexture return this
            // frame's result.
            grDevice.SetRenderTarget(0, null);
            refractionMap = refractionRenderTarget.GetTexture();
        }

        private void DrawReflectionMap(GameTime gameTime)
        {
            // Negated, (0, 1, 0, -9.5) keeps y ≥ waterHeight - 0.5: the scene above the water,
            // seen from the mirrored camera.
            Plane reflectionPlane = CreatePlane(waterHeight - 0.5f, new Vector3(0, -1, 0), reflectionViewMatrix, true);
            grDevice.ClipPlanes[0].Plane = reflectionPlane;
            grDevice.ClipPlanes[0].IsEnabled = true;

            grDevice.SetRenderTarget(0, reflectionRenderTarget);
            // White fills whatever nothing covers in the reflection.
            grDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

            DrawSkyDome(reflectionViewMatrix);
            DrawTerrain(reflectionViewMatrix);
            DrawTreeBillboards(reflectionViewMatrix, gameTime);

            // Crafts, obstacles and balls are drawn with the mirrored view so they appear in the
            // reflection.
            foreach (NetworkGamer gamer in netwSession.AllGamers)
            {
                WaterCraft wc = gamer.Tag as WaterCraft;

                wc.Draw(
                    Matrix.CreateScale(.06f, .06f, .06f),
                    Matrix.CreateFromQuaternion(wc.Rotation),
                    Matrix.CreateTranslation(wc.Position),
                    reflectionViewMatrix,
                    projectionMatrix);
            }

            DrawObstacles(reflectionViewMatrix);
            DrawPowerups(reflectionViewMatrix);

            grDevice.ClipPlanes[0].IsEnabled = false;
            grDevice.SetRenderTarget(0, null);
            reflectionMap = reflectionRenderTarget.GetTexture();
        }

        /// <summary>
        /// Six vertices per tree, all at the tree's base and differing only in texture coordinate,
        /// so the billboard effect must place the quad's corners from those coordinates.
        /// </summary>
        private void CreateTreeBillboardVerticesFromList(List<Vector3> treeList)
        {
            VertexPositionTexture[] billboardVertices = new VertexPositionTexture[treeList.Count * 6];
            int i = 0;
            foreach (Vector3 currentV3 in treeList)
            {
                billboardVertices[i++] = new VertexPositionTexture(currentV3, new Vector2(0, 0));
                billboardVertices[i++] = new VertexPositionTexture(currentV3, new Vector2(1, 0));
                billboardVertices[i++] = new VertexPositionTexture(currentV3, new Vector2(1, 1));
                billboardVertices[i++] = new VertexPositionTexture(currentV3, new Vector2(0, 0));
                billboardVertices[i++] = new VertexPositionTexture(currentV3, new Vector2(1, 1));
                billboardVertices[i++] = new VertexPositionTexture(currentV3, new Vector2(0, 1));
            }

            treeVertexBuffer = new VertexBuffer(grDevice, billboardVertices.Length * VertexPositionTexture.SizeInBytes, BufferUsage.WriteOnly);
            treeVertexBuffer.SetData(billboardVertices);

            treeVertexDeclaration = new VertexDeclaration(grDevice, VertexPositionTexture.VertexElements);
        }

        /// <summary>
        /// Places trees on cells between heights 4 and 14 whose slope is under 10° (normal · up
        /// above cos 10° ≈ 0.985) and whose tree-map red value at the same relative spot is above
        /// 100; red 101 to 255 gives one tree, 100 or less none. Each tree shifts by up to 1 unit
        /// in x and z and takes the cell's height.
        /// </summary>
        private List<Vector3> GenerateTreePositions(Texture2D treeMap, VertexMultitextured[] terrainVertices)
        {
            Color[] treeMapColors = new Color[treeMap.Width * treeMap.Height];
            treeMap.GetData(treeMapColors);

            int[,] treeMapValues = new int[treeMap.Width, treeMap.Height];
            for (int x = 0; x < treeMap.Width; x++)
            {
                for (int z = 0; z < treeMap.Height; z++)
                {
                    treeMapValues[x, z] = treeMapColors[x + z * treeMap.Width].R;
                }
            }

            List<Vector3> treeList = new List<Vector3>();
            // A fresh time-seeded Random, so tree layouts can differ from one load, or one
            // machine, to the next.
            Random rand = new Random();

            for (int x = 0; x < terrainWidth; x++)
            {
                for (int z = 0; z < terrainLength; z++)
                {
                    float terrainHeight = heightData[x, z];
                    if (terrainHeight > 4.0f && terrainHeight < 14.0f)
                    {
                        float normalDotUp = Vector3.Dot(terrainVertices[x + z * terrainWidth].Normal, new Vector3(0, 1, 0));
                        float minimumNormalDot = (float)Math.Cos(MathHelper.ToRadians(10));
                        if (normalDotUp > minimumNormalDot)
                        {
                            float u = (float)x / (float)terrainWidth;
                            float v = (float)z / (float)terrainLength;
                            // u and v map the terrain cell onto the tree map, so the two images
                            // need not share a size.
                            float treeDensity = treeMapValues[(int)(u * treeMap.Width), (int)(v * treeMap.Height)];
                            float treeCount;
                            if (treeDensity > 350)
                                treeCount = 2;
                            else if (treeDensity > 250)
                                treeCount = 1;
                            else if (treeDensity > 100)
                                treeCount = 1f;
                            else
                                treeCount = 0;

                            for (int i = 0; i < treeCount; i++)
                            {
                                // Jitter in steps of 0.001, from 0 to 0.999.
                                float treeX = (float)rand.Next(1000) / 1000.0f;
                                float treeZ = (float)rand.Next(1000) / 1000.0f;
                                Vector3 treeBase = new Vector3((float)x - treeX, 0, -(float)z - treeZ);
                                treeBase.Y = heightData[x, z];
                                treeList.Add(treeBase);
                            }
                        }
                    }
                }
            }

            return treeList;
        }

        /// <summary>
        /// Renders the PerlinNoise technique over a full-screen quad into cloudsRenderTarget and
        /// makes the result the sky's cloudMap. xTime is game milliseconds / 100 / 1000, so at 50
        /// seconds it is 0.5.
        /// </summary>
        private void GeneratePerlinNoise(float time)
        {
            grDevice.SetRenderTarget(0, cloudsRenderTarget);
            grDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            effect.CurrentTechnique = effect.Techniques["PerlinNoise"];
            effect.Parameters["xTexture"].SetValue(cloudStaticMap);
            effect.Parameters["xOvercast"].SetValue(1.1f);
            effect.Parameters["xTime"].SetValue(time / 1000.0f);

            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                grDevice.VertexDeclaration = fullScreenVertexDeclaration;
                // Four strip vertices make two triangles covering the screen.
                grDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, fullScreenVertices, 0, 2);
                pass.End();
            }

            effect.End();
            grDevice.SetRenderTarget(0, null);
            cloudMap = cloudsRenderTarget.GetTexture();
        }

        /// <summary>
        /// A resolution × resolution texture of random red values 0 to 0.999, with green and blue
        /// 0, used as noise input by the cloud pass.
        /// </summary>
        private Texture2D CreateStaticMap(int resolution)
        {
            Random random = new Random();

            Color[] noise = new Color[resolution * resolution];
            for (int x = 0; x < resolution; x++)
            {
                for (int y = 0; y < resolution; y++)
                {
                    noise[x + y * resolution] = new Color(new Vector3((float)random.Next(1000) / 1000.0f, 0, 0));
                }
            }
            Texture2D output = new Texture2D(grDevice, resolution, resolution, 1, TextureUsage.None, SurfaceFormat.Color);
            output.SetData(noise);
            return output;
        }

        /// <summary>
        /// Quad corners in clip space from (-1, 1) to (1, -1), in triangle-strip order; v runs from
        /// 1 at the top to 0 at the bottom.
        /// </summary>
        private VertexPositionTexture[] SetUpFullscreenVertices()
        {
            VertexPositionTexture[] vertices = new VertexPositionTexture[4];

            vertices[0] = new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 1));
            vertices[1] = new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 1));
            vertices[2] = new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 0));
            vertices[3] = new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 0));

            return vertices;
        }

        /// <summary>
        /// min plus NextDouble × (max - min), truncated, so the result runs from min to max - 1:
        /// (1, 50) gives 1 to 49.
        /// </summary>
        public static int RandomBetween(int min, int max)
        {
            return min + (int)(random.NextDouble() * (max - min));
        }

        /// <summary>
        /// Uses the shared static Random, so calls in a tight loop still differ. The result runs
        /// from min to max, both included.
        /// </summary>
        public static int RandomNumber(int min, int max)
        {
            return random.Next(min, max + 1);
        }

        /// <summary>
        /// Helper returns the first component of a particular type - merely a convenience method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private T FindComponent<T>()
        {
            // First throws InvalidOperationException when no component of type T is registered.
            return ScreenManager.Game.Components.OfType<T>().First();
        }

        #endregion
    }
}
