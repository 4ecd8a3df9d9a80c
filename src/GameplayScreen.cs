/*
 * Runs one single-player round on a river: it builds a terrain mesh from a heightmap, scatters
 * collectible balls and obstacles on spots deep enough to float, then each frame moves the craft
 * from gamepad input, resolves shore and object hits, advances the round clock and draws the
 * scene. LoadContent must run before Update, HandleInput or Draw, because it fills the height
 * grid, the craft, the object arrays, the GPU buffers and the audio objects they all read.
 * HandleInput changes the craft's speed, heading and position, and Update then tests that position
 * against ten rim points on the shore and against the ball and obstacle spheres, sharing the
 * craft's collide and bounce flags with the input code. Draw first renders refraction, reflection
 * and cloud textures into off-screen targets, then composes sky, terrain, water, trees, models,
 * bloom and the HUD on the back buffer. A small block of static helpers at the end stores a
 * high-score table as XML under the title location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace RadRiverRun
{
    /// <summary>   
    /// The main game screen: the player steers a water craft over the river,
    /// picks up bobbing balls for points and avoids the shore and obstacles.
    /// </summary>
    #region Public Structures
    public class GameplayScreen : GameScreen
    {
        /// <summary>
        /// Draws a bounding sphere as three wire circles, one in each axis plane, from a single
        /// static vertex buffer of unit circles that is scaled and moved per call. The state is
        /// static and shared by every caller, and the first Render call builds it lazily with 30
        /// segments per circle on whatever device that call passes in.
        /// </summary>
        public static class BoundingSphereRenderer
        {
            /// <summary>
            /// Null until InitializeGraphics runs; both Render overloads test it to decide whether
            /// the geometry still has to be built.
            /// </summary>
            static VertexBuffer vertBuffer;
            static VertexDeclaration vertDecl;
            static BasicEffect effect;
            /// <summary>
            /// Segments per circle. Each circle occupies sphereResolution + 1 vertices in the
            /// buffer, and the draw offsets in both Render overloads are computed from that count.
            /// </summary>
            static int sphereResolution;

            /// <summary>
            /// Lays the three unit circles back to back in one array: XY first, then XZ, then YZ.
            /// With a resolution of 30 the step is 12 degrees, the array holds 93 vertices and the
            /// circles start at indices 0, 31 and 62.
            /// </summary>
            public static void InitializeGraphics(
                GraphicsDevice graphicsDevice, int sphereResolution)
            {

                // Create the vertex and index buffers and declarations
                BoundingSphereRenderer.sphereResolution = sphereResolution;
                // The declaration matches VertexPositionColor so the device reads position and
                // color from each vertex of the buffer below.
                vertDecl =
                    new VertexDeclaration(graphicsDevice,
                        VertexPositionColor.VertexElements);
                // Lighting and per-vertex color are turned off, so every line takes the effect's
                // DiffuseColor; that is how the Render overloads tint each circle independently of
                // the white vertex colors.
                effect = new BasicEffect(graphicsDevice, null);
                effect.LightingEnabled = false;
                effect.VertexColorEnabled = false;

                // Each circle gets resolution + 1 slots because the loops visit both t = 0 and t =
                // 2π, so each line strip ends on its starting point and the circle closes.
                VertexPositionColor[] vertices =
                    new VertexPositionColor[(sphereResolution + 1) * 3];
                int i = 0;
                // One step is a full turn divided by the resolution; e.g. 30 segments give 2π /
                // 30, about 0.209 radians or 12 degrees.
                float step = MathHelper.TwoPi /
                    sphereResolution;

                // This will create coordinates in the XY plane
                for (float t = 0; t <= MathHelper.TwoPi; t += step)
                {
                    // Unit circle in the XY plane with Z fixed at 0; scaling in Render turns it
                    // into a circle of the sphere's radius.
                    vertices[i++] =
                        new VertexPositionColor(new Vector3(
                            (float)Math.Cos(t), (float)Math.Sin(t), 0),
                            Color.White);
                }

                // Create coordinates in the XZ plane
                for (float t = 0; t <= MathHelper.TwoPi; t += step)
                {
                    // Same circle laid in the XZ plane, so it stores cosine in X and sine in Z
                    // with Y at 0.
                    vertices[i++] =
                        new VertexPositionColor(new Vector3(
                            (float)Math.Cos(t), 0, (float)Math.Sin(t)),
                            Color.White);
                }

                // Create coordinates in the YZ plane
                for (float t = 0; t <= MathHelper.TwoPi; t += step)
                {
                    // Same circle in the YZ plane, with cosine in Y and sine in Z.
                    vertices[i++] =
                        new VertexPositionColor(new Vector3(
                            0, (float)Math.Cos(t), (float)Math.Sin(t)),
                            Color.White);
                }
                // Buffer size is the vertex count times the byte size of one VertexPositionColor,
                // so the whole array fits in a single SetData call.
                vertBuffer = new VertexBuffer(graphicsDevice,
                            vertices.Length * VertexPositionColor.SizeInBytes,
                            BufferUsage.None);

                // Uploads all three circles at once; later calls only bind and draw this buffer.
                vertBuffer.SetData(vertices);
            }

            /// <summary>
            /// Draws the three circles in three separate colors. The world matrix scales the unit
            /// circles by the sphere's radius and then moves them to its center, e.g. radius 0.7 at
            /// (160, 10, -74) gives three circles of radius 0.7 around that point.
            /// </summary>
            public static void Render(BoundingSphere sphere, GraphicsDevice graphicsDevice,
              Matrix view, Matrix projection, Color xyColor, Color xzColor, Color yzColor)
            {
                // Builds the geometry on first use with 30 segments, so callers need no separate
                // setup step.
                if (vertBuffer == null)
                    InitializeGraphics(graphicsDevice, 30);

                // Declaration and stream must both be bound before DrawPrimitives, because another
                // drawing path may have left different ones on the device.
                graphicsDevice.VertexDeclaration = vertDecl;
                graphicsDevice.Vertices[0].SetSource(vertBuffer, 0,
                    VertexPositionColor.SizeInBytes);

                // Scale before translation, so the radius is applied to the unit circle around the
                // origin before the circle is moved to the center.
                effect.World = Matrix.CreateScale(sphere.Radius) *
                    Matrix.CreateTranslation(sphere.Center);
                effect.View = view;
                effect.Projection = projection;
                // The XY circle is drawn first, so its color is set before Begin; the other two
                // colors are changed inside the pass.
                effect.DiffuseColor = xyColor.ToVector3();
                effect.Begin();
                // The loop walks every pass of the current technique and draws all three circles
                // within each.
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    // Draws resolution line segments starting at vertex 0, which is the XY circle.
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip,
                        0, sphereResolution);

                    // Changes the tint for the XZ circle; this happens between draws within the
                    // same pass.
                    effect.DiffuseColor = xzColor.ToVector3();
                    // CommitChanges pushes a parameter changed inside an active pass to the device
                    // before the next draw; without it the next circle would keep the previous
                    // color.
                    effect.CommitChanges();

                    // The XZ circle starts right after the XY circle's resolution + 1 vertices.
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip,
                        sphereResolution + 1, sphereResolution);

                    // Third tint, for the YZ circle, again committed before the draw that uses it.
                    effect.DiffuseColor = yzColor.ToVector3();
                    effect.CommitChanges();
                    // The YZ circle starts after two blocks of resolution + 1 vertices each.
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip,
                        (sphereResolution + 1) * 2, sphereResolution);
                    pass.End();
                }
                effect.End();
            }

            /// <summary>
            /// Single-color overload: same geometry and transform, with one DiffuseColor set before
            /// Begin and used for all three circles.
            /// </summary>
            public static void Render(BoundingSphere sphere, GraphicsDevice graphicsDevice,
              Matrix view, Matrix projection, Color color)
            {

                // If we haven't initialized the device, do it now
                if (vertBuffer == null)
                    InitializeGraphics(graphicsDevice, 30);

                graphicsDevice.VertexDeclaration = vertDecl;
                graphicsDevice.Vertices[0].SetSource(vertBuffer, 0,
                    VertexPositionColor.SizeInBytes);

                effect.World = Matrix.CreateScale(sphere.Radius) *
                    Matrix.CreateTranslation(sphere.Center);
                effect.View = view;
                effect.Projection = projection;
                effect.DiffuseColor = color.ToVector3();
                effect.Begin();
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    // The three draws use the same offsets as the three-color overload: 0,
                    // resolution + 1 and twice that, each of resolution segments.
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip,
                        0, sphereResolution);
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip,
                        sphereResolution + 1, sphereResolution);
                    graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip,
                        (sphereResolution + 1) * 2, sphereResolution);

                    pass.End();
                }
                effect.End();
            }
        }

        /// <summary>
        /// Holds a position, a start point and up and right vectors, and turns them into a world
        /// matrix on Update; Reset returns it to StartPos facing the world axes.
        /// </summary>
        public class Obstacle
        {
            public Vector3 Position;
            public Vector3 StartPos;
            public Quaternion Rotation;
            public Vector3 Up;
            /// <summary>
            /// Kept private and exposed read-only, so only Reset sets it.
            /// </summary>
            private Vector3 right;
            /// <summary>
            /// Rebuilt by Update and read through World; it is stale until Update has been called
            /// once.
            /// </summary>
            private Matrix world;

            public Vector3 Right { get { return right; } }
            public Matrix World { get { return world; } }

            /// <summary>
            /// The constructor resets before any StartPos is assigned, so a new Obstacle sits at
            /// the zero vector until a caller sets StartPos and calls Reset again.
            /// </summary>
            public Obstacle()
            {
                Reset();
            }

            /// <summary>
            /// Puts the object back at its start point with identity orientation; Position is
            /// copied from StartPos, so StartPos must be set first for this to move it anywhere.
            /// </summary>
            public void Reset()
            {
                Position = StartPos;
                Up = Vector3.Up;
                right = Vector3.Right;
                Rotation = Quaternion.Identity;
            }

            /// <summary>
            /// Rebuilds the world matrix from Up, Right and Position. Rotation is not read here,
            /// and the forward row keeps the value it has in the identity matrix.
            /// </summary>
            public void Update()
            {
                world = Matrix.Identity;
                world.Up = Up;
                world.Right = right;
                world.Translation = Position;
            }
        }


#endregion
        #region Constants 

        /// <summary>
        /// Stick threshold value kept as a constant of the screen.
        /// </summary>
        private const float deadZone = 0.2f;

        /// <summary>
        /// File name used for the saved high scores.
        /// </summary>
        public readonly string HighScoresFilename = "RadRiverRun Data";

        /// <summary>
        /// The hard coded starting time.
        /// </summary>
        //All times are in seconds
        float startingTimeInSeconds = 241f;
        #endregion // Constants
        #region Fields

        /// <summary>
        /// The target score to reach.
        /// </summary>
        private int targetScore = 5000;

        /// <summary>
        /// Shadows the base IsActive. Without a network session it defers to the base value; inside
        /// a session it ignores focus and stays true until the screen starts exiting, so Update
        /// keeps simulating even when another screen has focus.
        /// </summary>
        bool IsActive
        {
            get
            {
                // The null check on networkSession is what separates the local case from the
                // networked case.
                if (networkSession == null)
                {
                    return base.IsActive;
                }
                else // Ignore focus if network session is active
                {
                    // In a session only exiting stops the simulation, so the networked round is
                    // not frozen by focus changes.
                    return !IsExiting;
                }
            }
        }

        // Various graphics services and content.
        private NetworkSession networkSession;
        /// <summary>
        /// Storage device handed through to the pause, lobby and game-over screens.
        /// </summary>
        private StorageDevice sDevice;

        /// <summary>
        /// Created lazily in LoadContent and unloaded in UnloadContent; it is also passed to the
        /// craft and to the lobby screen, so those share its loaded assets.
        /// </summary>
        private ContentManager content;
        private SpriteFont gameFont;
        /// <summary>
        /// gameFont2 draws the HUD timer and gameFont3 the player name, score, world name, goal
        /// text and help line.
        /// </summary>
        private SpriteFont gameFont2;
        private SpriteFont gameFont3;

        // Meta-level game state.
        private bool drawHUD = true;
        /// <summary>
        /// Cached from ScreenManager in LoadContent before any GPU allocation; every buffer, render
        /// target and generated texture of this screen is created on this device.
        /// </summary>
        private GraphicsDevice grDevice;
        /// <summary>
        /// Instance generator used for spawn positions; the static random field further down serves
        /// RandomNumber and RandomBetween instead.
        /// </summary>
        private Random rand = new Random();
        /// <summary>
        /// Holds name, color, vehicle type and the running score. Penalties clamp the score at
        /// zero, and in score mode it is clamped to targetScore when the goal is reached.
        /// </summary>
        private Player player = new Player();
        /// <summary>
        /// Set once the game-over screen has been queued, because the GameOver branch of
        /// UpdateLevelTimer runs again on every later update.
        /// </summary>
        private bool gameOverShown;
        // Restart - Place in all game play options
        private int gameType;
        /// <summary>
        /// World number 1 to 6 chosen before the round; the constructor maps it to the world and
        /// obstacle enums and it is also passed to the game-over screen.
        /// </summary>
        private int cworld;
        /// <summary>
        /// Vehicle number copied onto the player and the craft in SetSinglePlayerVehicle.
        /// </summary>
        private int cvehicle;
        /// <summary>
        /// Smoothed copy of the craft's rotation used by the chase camera; UpdateViewMatrix moves
        /// it only 5 percent of the way to the craft each call, so the camera swings after the
        /// craft instead of snapping.
        /// </summary>
        private Quaternion specialCameraRotation = Quaternion.Identity;

        // Level-rotation variables
        float leftrightRot = MathHelper.PiOver2;
        float updownRot = -MathHelper.Pi / 15.0f;

        // XACT audio objects
        AudioEngine audioEngine;
        /// <summary>
        /// All three XACT objects are created in LoadContent, the engine first; the wave and sound
        /// banks depend on it.
        /// </summary>
        WaveBank waveBank;
        /// <summary>
        /// Cues are played by name from this bank: background music per world, a boing on hits and
        /// a pop on pickups.
        /// </summary>
        SoundBank soundBank;

        // Bloom
        BloomComponent bloom;
        /// <summary>
        /// Index into BloomSettings.PresetSettings, set to 6 in LoadContent and applied to the
        /// bloom component there.
        /// </summary>
        int bloomSettingsIndex;

        // Water
        Water water = new Water();
        /// <summary>
        /// Rest level of the water surface. Many thresholds are offsets from it: objects spawn only
        /// where ground is at or below 8, the shore counts as hit from 10.5, the clip planes sit at
        /// 11.5 and 9.5, and the reflection camera mirrors Y about it. The animated water.Height
        /// swings about 0.25 either side of it.
        /// </summary>
        static float waterHeight = 10f;

        // Wind
        Vector3 windDirection = new Vector3(1, 0, 0);
        /// <summary>
        /// Passed to the water shader as xWindForce; windDirection is shared by the water and the
        /// tree billboards.
        /// </summary>
        float windForce = 0.002f;

        // Players location, collision variables
        WaterCraft localWaterCraft;
        /// <summary>
        /// Radius 0.7, set in SetSinglePlayerVehicle; Update moves its center onto the craft each
        /// frame before any collision test.
        /// </summary>
        BoundingSphere playerBoundingSphere = new BoundingSphere();
        /// <summary>
        /// Speed multiplier applied once per input update. At 0.99 a coasting craft keeps half its
        /// speed after about 69 updates, since 0.99 to the 69th power is about 0.5.
        /// </summary>
        float VehicleDragFactor = .99f;

        // Terrain variables
        int terrainWidth;
        /// <summary>
        /// Grid size in samples, taken from the heightmap image; width runs along +X and length
        /// along -Z, because grid row y sits at world z = -y.
        /// </summary>
        int terrainLength;
        /// <summary>
        /// Terrain heights indexed [x, y], stretched to 0..30 by LoadHeightData and then smoothed.
        /// Spawn placement, shore collisions, tree placement and the vertex build all read it
        /// through GetTerrainHeightAt or directly.
        /// </summary>
        float[,] heightData;

        #region LevelData

        /// <summary>
        /// Random level number 1 to 10 drawn in the constructor; it selects the heightmap and the
        /// craft's start point.
        /// </summary>
        int level;
        /// <summary>
        /// Minutes and seconds split from currentTime for the HUD, e.g. 75 becomes 1 and 15.
        /// </summary>
        int currentMinutes;
        int currentSeconds;
        /// <summary>
        /// Clock value before rounding: elapsed seconds in score mode, remaining seconds in timed
        /// mode.
        /// </summary>
        float currentFloatTime;
        /// <summary>
        /// Whole seconds from UpdateLevelTimer, rounded by Convert.ToInt32. Update,
        /// HandlePlayerInput and the Back reset all test it, so its rounding decides when
        /// collisions and acceleration are allowed.
        /// </summary>
        int currentTime;
        /// <summary>
        /// Seconds accumulated while not paused; both timed and score modes derive the clock from
        /// it.
        /// </summary>
        float timeElapsed;
        /// <summary>
        /// Seconds formatted as two digits, e.g. 7 becomes "07"; the HUD uses it when seconds are
        /// below 10.
        /// </summary>
        string properSeconds;

        // Vertex and index buffers
        VertexBuffer terrainVertexBuffer;
        /// <summary>
        /// Holds 32-bit indices, so a grid with more than 65,535 vertices can still be addressed,
        /// e.g. a 256 by 256 heightmap with 65,536 vertices.
        /// </summary>
        IndexBuffer terrainIndexBuffer;
        /// <summary>
        /// Matches VertexMultitextured; DrawTerrain binds it together with the two terrain buffers.
        /// </summary>
        VertexDeclaration terrainVertexDeclaration;
        #endregion

        // Effect parameter variables
        Effect effect;
        /// <summary>
        /// Chase-camera view rebuilt in UpdateViewMatrix; Draw passes it to the terrain, sky, tree
        /// and model helpers, and DrawWater reads the field directly.
        /// </summary>
        Matrix viewMatrix;
        /// <summary>
        /// 45-degree field of view with near plane 0.3 and far plane 1000, set in LoadContent from
        /// the viewport's aspect ratio.
        /// </summary>
        Matrix projectionMatrix;
        /// <summary>
        /// Also drives the sky dome's translation, the tree billboards' xCamPos and the water
        /// shader's xCamPos, so it must be updated before Draw.
        /// </summary>
        Vector3 cameraPosition;

        // Texture variables
        Texture2D recTexture;
        /// <summary>
        /// Four terrain layers that DrawTerrain binds to xTexture0..3 as sand, grass, rock and
        /// snow, in the same low-to-high order as the vertex blend weights; LoadTextures fills them
        /// per world, so the field names need not match the pictures loaded.
        /// </summary>
        Texture2D grassTexture;
        Texture2D sandTexture;
        Texture2D rockTexture;
        Texture2D snowTexture;

        // Skydome
        Texture2D cloudMap;
        /// <summary>
        /// Dome model drawn around the camera with its own clone of the main effect, assigned in
        /// LoadContent.
        /// </summary>
        Model skyDome;

        // Refraction
        RenderTarget2D refractionRenderTarget;
        /// <summary>
        /// Refreshed every frame from refractionRenderTarget by DrawRefractionMap and read by
        /// DrawWater in the same frame.
        /// </summary>
        Texture2D refractionMap;

        // Reflection
        RenderTarget2D reflectionRenderTarget;
        /// <summary>
        /// Refreshed every frame by DrawReflectionMap and read by DrawWater.
        /// </summary>
        Texture2D reflectionMap;
        /// <summary>
        /// Mirrored camera built in UpdateViewMatrix; used both to render the reflection and as
        /// xReflectionView in the water shader.
        /// </summary>
        Matrix reflectionViewMatrix;

        // Water surface
        VertexBuffer waterVertexBuffer;
        /// <summary>
        /// Six vertices forming one quad over the whole terrain, filled by SetUpWaterVertices.
        /// </summary>
        VertexDeclaration waterVertexDeclaration;
        /// <summary>
        /// Bump texture passed to the water shader as xWaterBumpMap.
        /// </summary>
        Texture2D waterBumpMap;

        // Tree billboards
        VertexBuffer treeVertexBuffer;
        /// <summary>
        /// Declaration for the billboard vertices, created together with the tree buffer.
        /// </summary>
        VertexDeclaration treeVertexDeclaration;
        /// <summary>
        /// Separate effect for the trees; DrawTreeBillboards selects its CylBillboard technique.
        /// </summary>
        Effect bbEffect;
        /// <summary>
        /// Per-world tree texture from LoadTextures.
        /// </summary>
        Texture2D treeTexture;

        // Perlin noise plane
        RenderTarget2D cloudsRenderTarget;
        /// <summary>
        /// 32 by 32 random noise from CreateStaticMap; GeneratePerlinNoise feeds it to the
        /// PerlinNoise technique to produce the cloud texture.
        /// </summary>
        Texture2D cloudStaticMap;
        /// <summary>
        /// Four clip-space corners drawn as a strip to cover the cloud render target.
        /// </summary>
        VertexPositionTexture[] fullScreenVertices;
        /// <summary>
        /// Declaration for the full-screen quad, set inside each pass of GeneratePerlinNoise.
        /// </summary>
        VertexDeclaration fullScreenVertexDeclaration;

        // Screen resolution the aspect ratio
        float aspectRatio;

        /// <summary>
        /// Plain sprite batch created in LoadContent next to the aligned one.
        /// </summary>
        SpriteBatch sBatch;
        /// <summary>
        /// Sprite batch that accepts an Alignment argument; the HUD uses it to right-align the
        /// world, goal and timer text.
        /// </summary>
        AlignedSpriteBatch asBatch;

        // Paused
        bool gamePaused = false;

        // Driving
        Vector3 addVector;
        /// <summary>
        /// Yaw from the previous input update; HandlePlayerInput compares against its sign to
        /// notice the stick swinging back and zero the turn rate.
        /// </summary>
        float oldYaw;

        //Collisions
        int collisionPoint;
        /// <summary>
        /// Camera frustum rebuilt from view times projection in UpdateViewMatrix; the draw helpers
        /// use it to skip balls and obstacles outside the main view.
        /// </summary>
        BoundingFrustum bf;
        /// <summary>
        /// Ten (x, z) pairs on the rim of the player sphere, filled by SetupCPoints; column 0 holds
        /// x and column 1 holds z.
        /// </summary>
        float[,] cPointsArray = new float[10, 2];

        // Variables to keep track of certain events
        float playerCollideTime = 0;
        /// <summary>
        /// Milliseconds since the last hit and since the bounce began; UpdateCollide and
        /// UpdateBounce clear the flags at 500 and 600 respectively.
        /// </summary>
        float playerBounceTime = 0;

        #region Powerups

        /// <summary>
        /// Each color keeps parallel state: the ball objects, their bounding spheres at the same
        /// index, and scratch X and Z fields that its CheckPosition method fills for the setup
        /// loop.
        /// </summary>
        BouncingPowerup[] greenBalls;
        BoundingSphere[] greenBSpheres;
        int greenXPosition;
        int greenZPosition;
        /// <summary>
        /// Seconds a collected green ball stays hidden. The intervals are 70 for green, 40 for
        /// blue, 20 for red and 10 for yellow, so the higher-scoring colors return more slowly.
        /// </summary>
        float greenRespawn = 70;

        BouncingPowerup[] blueBalls;
        BoundingSphere[] blueBSpheres;
        int blueXPosition;
        int blueZPosition;
        float blueRespawn = 40;

        BouncingPowerup[] redBalls;
        BoundingSphere[] redBSpheres;
        int redXPosition;
        int redZPosition;
        float redRespawn = 20;

        BouncingPowerup[] yellowBalls;
        BoundingSphere[] yellowBSpheres;
        int yellowXPosition;
        int yellowZPosition;
        float yellowRespawn = 10;

        /// <summary>
        /// Array sizes for the four colors; setup, update, collision and draw loops all run to
        /// these counts, so they must not change after SetupPowerups has allocated the arrays.
        /// </summary>
        int greenBallCount = 10;
        int blueBallCount = 15;
        int redBallCount = 20;
        int yellowBallCount = 25;

        /// <summary>
        /// Round mode. The constructor maps game type 1, 2 and 3 to the first three values, any
        /// other number leaves the default PlayingScore, and GameOver is entered only from
        /// UpdateLevelTimer.
        /// </summary>
        enum GamePlayState
        {
            PlayingScore,
            PlayingTime,
            PlayingTag,
            GameOver
        }
        /// <summary>
        /// Read by UpdateLevelTimer, Update and DrawHud to decide clock direction, collisions and
        /// the HUD layout.
        /// </summary>
        GamePlayState currentGamePlayState;

        /// <summary>
        /// Selects which obstacle model LoadModels loads; the constructor sets it together with the
        /// world state.
        /// </summary>
        enum ObstaclePackage
        {
            Wood,
            Swamp,
            Snow,
            Volcano,
            Giant,
            Nuclear,
        }
        /// <summary>
        /// Stays at its default, Wood, when the world number is outside 1 to 6.
        /// </summary>
        ObstaclePackage currentObstaclePackage;

        /// <summary>
        /// Chooses the music, terrain textures, obstacle drawing, tree size and HUD name; defaults
        /// to WoodWorld when the world number is outside 1 to 6.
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
        /// <summary>
        /// Set once in the constructor and read by every per-world switch in loading and drawing.
        /// </summary>
        WorldState currentWorldState;

        /// <summary>
        /// One value per heightmap; LoadVertices switches on it.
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
        /// <summary>
        /// Set in the constructor from the random level number.
        /// </summary>
        LevelState currentLevelState;

        /// <summary>
        /// Result of the collision helpers: CheckCollisionTerrain returns none or Terrain and
        /// CheckCollisionObstacles returns none or Obstacle.
        /// </summary>
        enum CollisionType
        {
            none,
            Obstacle,
            Powerup,
            Terrain,
            Vehicle
        }

        #endregion
        #endregion

        /* content load */
        Model gatorHead;
        /// <summary>
        /// Only the model for the current obstacle package is loaded, so the other obstacle fields
        /// stay null; DrawObstacles picks by world state, which the constructor keeps in step with
        /// the package.
        /// </summary>
        Model iceberg;
        Model duck;
        Model canMojo;
        Model tntBarrel;
        Model nuclearBarrel;

        /// <summary>
        /// All four ball models are loaded for every world.
        /// </summary>
        Model blueBall;
        Model redBall;
        Model greenBall;
        Model yellowBall;

        /// <summary>
        /// Copied onto each obstacle as its RespawnTime in SetupObstacles.
        /// </summary>
        float obstacleRespawn = 60;
        /// <summary>
        /// Sixty obstacles are placed; the arrays below are sized from this count.
        /// </summary>
        int obstacleCount = 60;

        /// <summary>
        /// Obstacles reuse the BouncingPowerup type; their spheres have radius 0.8 and follow
        /// positions updated with a water height 0.5 below the one the balls get.
        /// </summary>
        BouncingPowerup[] obstacles;
        BoundingSphere[] obstacleSpheres;
        int obstacleXPosition;
        int obstacleZPosition;

        #region Initialization

        /// <summary> 
        /// Constructor. 
        /// Sets up the game type, a random level and the chosen world and vehicle.
        /// </summary>
        public GameplayScreen(NetworkSession networkSession, StorageDevice stDevice, int currentGameType, int currentWorld, int currentVehicle)
        {
            // Prevents guide notifications from messing up Trial Download
            // and refresh rate changes
            Guide.NotificationPosition = Microsoft.Xna.Framework.GamerServices.NotificationPosition.BottomCenter;
            // The session is kept for the IsActive test, the lobby return check in Update and the
            // screens this one opens.
            this.networkSession = networkSession;
            this.sDevice = stDevice;

            // Game type 1 is score mode, 2 is timed mode and 3 is tag mode; the raw number is also
            // kept in gameType for the game-over screen.
            if (currentGameType == 1)
            {
                currentGamePlayState = GamePlayState.PlayingScore;
            }
            else if (currentGameType == 2)
            {
                currentGamePlayState = GamePlayState.PlayingTime;
            }
            else if (currentGameType == 3)
            {
                currentGamePlayState = GamePlayState.PlayingTag;
            }
            this.gameType = currentGameType;

            // Fade-in takes 1.5 s and fade-out 0.5 s; Draw fades the back buffer while
            // TransitionPosition is above 0.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            //Setting up the level
            level = RandomNumber(1, 10);
            // RandomNumber includes its upper bound, so level is 1 to 10 and exactly one of these
            // ten tests matches.
            if (level == 1)
            {
                currentLevelState = LevelState.Level1;
            }
            if (level == 2)
            {
                currentLevelState = LevelState.Level2;
            }
            if (level == 3)
            {
                currentLevelState = LevelState.Level3;
            }
            if (level == 4)
            {
                currentLevelState = LevelState.Level4;
            }
            if (level == 5)
            {
                currentLevelState = LevelState.Level5;
            }
            if (level == 6)
            {
                currentLevelState = LevelState.Level6;
            }
            if (level == 7)
            {
                currentLevelState = LevelState.Level7;
            }
            if (level == 8)
            {
                currentLevelState = LevelState.Level8;
            }
            if (level == 9)
            {
                currentLevelState = LevelState.Level9;
            }
            if (level == 10)
            {
                currentLevelState = LevelState.Level10;
            }
            
            //Setting up the world package
            this.cworld = currentWorld;
            // Each world number sets both the world state and the matching obstacle package, which
            // LoadModels and DrawObstacles rely on agreeing.
            if (cworld == 1)
            {
                currentWorldState = WorldState.WoodWorld;
                currentObstaclePackage = ObstaclePackage.Wood;
            }
            if (cworld == 2)
            {
                currentWorldState = WorldState.SwampWorld;
                currentObstaclePackage = ObstaclePackage.Swamp;
            }
            if (cworld == 3)
            {
                currentWorldState = WorldState.SnowWorld;
                currentObstaclePackage = ObstaclePackage.Snow;
            }
            if (cworld == 4)
            {
                currentWorldState = WorldState.VolcanoWorld;
                currentObstaclePackage = ObstaclePackage.Volcano;
            }
            if (cworld == 5)
            {
                currentWorldState = WorldState.GiantWorld;
                currentObstaclePackage = ObstaclePackage.Giant;
            }
            if (cworld == 6)
            {
                currentWorldState = WorldState.NukeWorld;
                currentObstaclePackage = ObstaclePackage.Nuclear;
            }

            // Vehicle number is applied to the craft later in SetSinglePlayerVehicle.
            this.cvehicle = currentVehicle;
        }

        /// <summary> 
        /// Load graphics content for the game. 
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only once, so loading the screen again reuses the
            // existing one.
            if (content == null)
            {
                content = new ContentManager(
                    ScreenManager.Game.Services, "Content");
            }

            // All three fonts come from this screen's content manager and are released by its
            // Unload.
            gameFont = content.Load<SpriteFont>(@"Fonts\gamefont");
            gameFont2 = content.Load<SpriteFont>(@"Fonts\gamefont2");
            gameFont3 = content.Load<SpriteFont>(@"Fonts\gamefont3");

            // The device is cached here because the sprite batches, render targets, buffers and
            // static noise map created below all need it.
            grDevice = ScreenManager.GraphicsDevice;
            sBatch = new SpriteBatch(grDevice);
            asBatch = new AlignedSpriteBatch(grDevice);

            // Aspect ratio from the current viewport, used for the projection a few lines below.
            aspectRatio = grDevice.Viewport.AspectRatio;

            // Load the generic MainEffects 
            effect = content.Load<Effect>(@"FX\MainEffects");

            // Load the tree effect
            bbEffect = content.Load<Effect>(@"FX\bbEffect");

            // Load GUI textures.
            recTexture = content.Load<Texture2D>(@"MenuStuff\BlackGradient");

            //call method to add the vehicle color scheme and boundary sphere
            SetSinglePlayerVehicle();
            /*bottom two lines set up the bounding frustrum and update initial viewMatrix*/
            bf = new BoundingFrustum(viewMatrix * projectionMatrix);
            // Builds the first view around the freshly created craft; UpdateViewMatrix also
            // rewrites the frustum, and it runs again on every Update.
            UpdateViewMatrix();
            // Projection with a 45-degree field of view and a view range from 0.3 to 1000 units.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, .3f, 1000f);

            // Both water targets and the cloud target are the size of the back buffer, with one
            // level and the display mode's format.
            PresentationParameters pp = grDevice.PresentationParameters;
            refractionRenderTarget = new RenderTarget2D(grDevice, pp.BackBufferWidth,
            pp.BackBufferHeight, 1, grDevice.DisplayMode.Format);

            reflectionRenderTarget = new RenderTarget2D(grDevice, pp.BackBufferWidth,
            pp.BackBufferHeight, 1, grDevice.DisplayMode.Format);

            // The dome gets its own clone of MainEffects so DrawSkyDome can set the SkyDome
            // technique and its parameters without changing the shared effect used for terrain,
            // water and clouds.
            skyDome = content.Load<Model>(@"SkyDome\dome");
            // Assign skydome mesh to main effects        
            skyDome.Meshes[0].MeshParts[0].Effect = effect.Clone(grDevice);

            cloudsRenderTarget =
                new RenderTarget2D(grDevice, pp.BackBufferWidth,
                pp.BackBufferHeight, 1, grDevice.DisplayMode.Format);

            #region Call cue methods for the level music
            // The engine must exist before the wave and sound banks that are constructed on it.
            audioEngine = new AudioEngine(@"Content\Audio\R3GameSounds.xgs");
            waveBank = new WaveBank(audioEngine, @"Content\Audio\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content\Audio\Sound Bank.xsb");

            // Starts the background cue for the current world as soon as the banks are loaded.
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

            #endregion

            // Order matters: LoadVertices reads localWaterCraft created by SetSinglePlayerVehicle
            // above and fills heightData, which SetupPowerups and SetupObstacles need for
            // GetTerrainHeightAt; LoadTextures needs grDevice for CreateStaticMap.
            LoadPlayers();
            LoadVertices();
            LoadModels();
            LoadTextures();
            LoadWater();

            // FindComponent uses First(), so a BloomComponent must already be registered with the
            // game's components or this throws.
            bloom = FindComponent<BloomComponent>();
            // Picks entry 6 of the bloom preset table and shows the component.
            bloomSettingsIndex = 6;
            bloom.Settings = BloomSettings.PresetSettings[bloomSettingsIndex];
            bloom.Visible = true;

            //Call SetupPowerups method
            SetupPowerups();

            //Call SetupObstacle method
            SetupObstacles();
            
            // Once the load has finished, we use ResetElapsedTime to tell the game's
            // timing mechanism that we have just finished a very long frame, and that
            // it should not try to catch up.
            GC.Collect();
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Picks a hull color and builds the local craft. In trial mode the color is always 1;
        /// otherwise RandomNumber(1, 4) draws 1 to 4 inclusive, which the four tests map to blue,
        /// green, yellow and red.
        /// </summary>
        private void SetSinglePlayerVehicle()
        {
            player.VehicleType = cvehicle;

            int tempColorNumber = 0;
            if (Guide.IsTrialMode || Guide.SimulateTrialMode)
            {
                tempColorNumber = 1;
            }
            else
            {
                tempColorNumber = RandomNumber(1, 4);
            }
            if (tempColorNumber == 1)
            { //blue
                player.Color = Color.Blue;
            }
            if (tempColorNumber == 2)
            { //green
                player.Color = Color.Green;
            }
            if (tempColorNumber == 3)
            { //yellow
                player.Color = Color.Yellow;
            }
            if (tempColorNumber == 4)
            { //red
                player.Color = Color.Red;
            }
            
            // The craft is created here, before LoadVertices assigns its level start position, so
            // this method must run first in LoadContent.
            localWaterCraft = new WaterCraft(content);
            localWaterCraft.Color = player.Color;
            localWaterCraft.VehicleType = player.VehicleType;
            localWaterCraft.Reset();
            localWaterCraft.Update();
            // Radius 0.7 for the player; the rim points used for shore tests are taken on a circle
            // of this radius.
            playerBoundingSphere.Radius = .7f;
            playerBoundingSphere.Center = localWaterCraft.Position;

        }

        /// <summary>
        /// Places obstacleCount obstacles at random water spots. For each slot it loops until
        /// CheckPositionObstacle accepts a deep enough point, then compares that point with the
        /// StartPosition of every slot; a match clears check, so the outer loop draws again and the
        /// values written on that pass are overwritten by the retry.
        /// </summary>
        private void SetupObstacles()
        {
            obstacles = new BouncingPowerup[obstacleCount];
            obstacleSpheres = new BoundingSphere[obstacleCount];
            for (int i = 0; i < obstacleCount; i++)
            {
                obstacles[i] = new BouncingPowerup();
                obstacleSpheres[i] = new BoundingSphere();
                bool check = false;
                // Repeats until a point passes both the depth test and the duplicate test.
                while (check == false)
                {
                    if (CheckPositionObstacle())
                    {
                        check = true;
                        bool checkingList = false;
                        // The inner while runs the for loop once, since each branch sets
                        // checkingList; whether the point is kept is carried by check alone.
                        while (checkingList == false)
                        {
                            for (int x = 0; x < obstacleCount; x++)
                            {
                                if (obstacles[x] != null)
                                {
                                    if (obstacles[x].StartPosition == new Vector3(obstacleXPosition, waterHeight, obstacleZPosition))
                                    {
                                        checkingList = true;
                                        check = false;
                                    }
                                    else
                                    {
                                        checkingList = true;
                                    }
                                }
                                else
                                {
                                    checkingList = true;
                                }
                            }
                        }
                        // Start position uses the integer X and Z from the random draw with Y at
                        // waterHeight; UpdateObstacles later moves the sphere's center to the
                        // object's current position.
                        obstacles[i].StartPosition = new Vector3(obstacleXPosition, waterHeight, obstacleZPosition);
                        obstacleSpheres[i].Center = obstacles[i].StartPosition;
                        // Obstacle spheres have radius 0.8, so with the player's 0.7 a hit
                        // registers when centers are within 1.5 units.
                        obstacleSpheres[i].Radius = .8f;
                        obstacles[i].Reset();
                        obstacles[i].RespawnTime = obstacleRespawn;
                        obstacles[i].RespawningTime = 0;
                        // A random whole number 1 to 359, later passed to Matrix.CreateRotationY
                        // in DrawObstacles so each obstacle faces its own way.
                        obstacles[i].Rotation = RandomNumber(1, 359);
                    }
                    else
                    {
                        check = false;
                    }
                }
            }
        }

        /* sets up the sphere powerups for collisions */
        private void SetupPowerups()
        {
            // Places each color's balls with the same scheme as SetupObstacles: draw a random spot
            // until its ground is at least 2 below the rest water level, reject repeats of an
            // existing start position, then set the sphere and reset the ball with a zero respawn
            // timer.
            greenBalls = new BouncingPowerup[greenBallCount];
            greenBSpheres = new BoundingSphere[greenBallCount];
            for (int i = 0; i < greenBallCount; i++)
            {
                greenBalls[i] = new BouncingPowerup();
                greenBSpheres[i] = new BoundingSphere();
                bool check = false;
                while (check == false)
                {
                    if (CheckPositionGreen())
                    {
                        check = true;
                        bool checkingList = false;
                        while (checkingList == false)
                        {
                            for (int x = 0; x < greenBallCount; x++)
                            {
                                if (greenBalls[x] != null)
                                {
                                    if (greenBalls[x].StartPosition == new Vector3(greenXPosition, waterHeight, greenZPosition))
                                    {
                                        checkingList = true;
                                        check = false;
                                    }
                                    else
                                    {
                                        checkingList = true;
                                    }
                                }
                                else
                                {
                                    checkingList = true;
                                }
                            }
                        }
                        greenBalls[i].StartPosition = new Vector3(greenXPosition, waterHeight, greenZPosition);
                        greenBSpheres[i].Center = greenBalls[i].StartPosition;
                        // Ball spheres have radius 1 against the player's 0.7, so a pickup
                        // registers when the centers are within 1.7 units.
                        greenBSpheres[i].Radius = 1;
                        greenBalls[i].Reset();
                        greenBalls[i].RespawningTime = 0;
                        // The respawn interval is stored on the ball; UpdateGreens compares
                        // against the screen's greenRespawn field.
                        greenBalls[i].RespawnTime = greenRespawn;
                    }
                    else
                    {
                        check = false;
                    }
                }
            }

            // Blue balls, same placement scheme with CheckPositionBlue and a 40-second respawn
            // interval.
            blueBalls = new BouncingPowerup[blueBallCount];
            blueBSpheres = new BoundingSphere[blueBallCount];
            for (int i = 0; i < blueBallCount; i++)
            {
                blueBalls[i] = new BouncingPowerup();
                blueBSpheres[i] = new BoundingSphere();
                bool check = false;
                while (check == false)
                {
                    if (CheckPositionBlue())
                    {
                        check = true;
                        bool checkingList = false;
                        while (checkingList == false)
                        {
                            for (int x = 0; x < blueBallCount; x++)
                            {
                                if (blueBalls[x] != null)
                                {
                                    if (blueBalls[x].StartPosition == new Vector3(blueXPosition, waterHeight, blueZPosition))
                                    {
                                        checkingList = true;
                                        check = false;
                                    }
                                    else
                                    {
                                        checkingList = true;
                                    }
                                }
                                else
                                {
                                    checkingList = true;
                                }
                            }
                        }
                        blueBalls[i].StartPosition = new Vector3(blueXPosition, waterHeight, blueZPosition);
                        blueBSpheres[i].Center = blueBalls[i].StartPosition;
                        blueBSpheres[i].Radius = 1;
                        blueBalls[i].Reset();
                        blueBalls[i].RespawningTime = 0;
                        blueBalls[i].RespawnTime = blueRespawn;
                    }
                    else
                    {
                        check = false;
                    }
                }
            }

            // Red balls, same placement scheme with CheckPositionRed and a 20-second respawn
            // interval.
            redBalls = new BouncingPowerup[redBallCount];
            redBSpheres = new BoundingSphere[redBallCount];
            for (int i = 0; i < redBallCount; i++)
            {
                redBalls[i] = new BouncingPowerup();
                redBSpheres[i] = new BoundingSphere();
                bool check = false;
                while (check == false)
                {
                    if (CheckPositionRed())
                    {
                        check = true;
                        bool checkingList = false;
                        while (checkingList == false)
                        {
                            for (int x = 0; x < redBallCount; x++)
                            {
                                if (redBalls[x] != null)
                                {
                                    if (redBalls[x].StartPosition == new Vector3(redXPosition, waterHeight, redZPosition))
                                    {
                                        checkingList = true;
                                        check = false;
                                    }
                                    else
                                    {
                                        checkingList = true;
                                    }
                                }
                                else
                                {
                                    checkingList = true;
                                }
                            }
                        }
                        redBalls[i].StartPosition = new Vector3(redXPosition, waterHeight, redZPosition);
                        redBSpheres[i].Center = redBalls[i].StartPosition;
                        redBSpheres[i].Radius = 1;
                        redBalls[i].Reset();
                        redBalls[i].RespawningTime = 0;
                        redBalls[i].RespawnTime = redRespawn;
                    }
                    else
                    {
                        check = false;
                    }
                }
            }

            // Yellow balls, same placement scheme with CheckPositionYellow and a 10-second respawn
            // interval.
            yellowBalls = new BouncingPowerup[yellowBallCount];
            yellowBSpheres = new BoundingSphere[yellowBallCount];
            for (int i = 0; i < yellowBallCount; i++)
            {
                yellowBalls[i] = new BouncingPowerup();
                yellowBSpheres[i] = new BoundingSphere();
                bool check = false;
                while (check == false)
                {
                    if (CheckPositionYellow())
                    {
                        check = true;
                        bool checkingList = false;
                        while (checkingList == false)
                        {
                            for (int x = 0; x < yellowBallCount; x++)
                            {
                                if (yellowBalls[x] != null)
                                {
                                    if (yellowBalls[x].StartPosition == new Vector3(yellowXPosition, waterHeight, yellowZPosition))
                                    {
                                        checkingList = true;
                                        check = false;
                                    }
                                    else
                                    {
                                        checkingList = true;
                                    }
                                }
                                else
                                {
                                    checkingList = true;
                                }
                            }
                        }
                        yellowBalls[i].StartPosition = new Vector3(yellowXPosition, waterHeight, yellowZPosition);
                        yellowBSpheres[i].Center = yellowBalls[i].StartPosition;
                        yellowBSpheres[i].Radius = 1;
                        yellowBalls[i].Reset();
                        yellowBalls[i].RespawnTime = yellowRespawn;
                        yellowBalls[i].RespawningTime = 0;
                    }
                    else
                    {
                        check = false;
                    }
                }
            }

        }
        /* CheckPositions generates a random position and sees if the terrain
         * is there. if so, returns true. if not, it returns false. 
         * repeats until the sphere is in the water.*/
        private bool CheckPositionGreen()
        {
            // rand.Next(5, 251) gives 5 to 250 on each axis. Z is stored negated because grid row
            // y lies at world z = -y, and the point is accepted when the ground there is at or
            // below waterHeight - 2, i.e. 8; e.g. x = 40, z = 100 tests grid cell (40, 100)
            // through GetTerrainHeightAt(40, -100).
            int xPosition, zPosition;
            //random x position
            xPosition = rand.Next(5, 251);
            //random z position
            zPosition = rand.Next(5, 251);
            // GetTerrainHeightAt returns 0 for points off the grid, which also satisfies this
            // test.
            if (GetTerrainHeightAt(xPosition, -zPosition) <= waterHeight - 2)
            {
                greenXPosition = xPosition;
                greenZPosition = -zPosition;
                return true;
            }
            else return false;

        }

        /// <summary>
        /// Same test as CheckPositionGreen, writing the blue scratch fields.
        /// </summary>
        private bool CheckPositionBlue()
        {
            int xPosition, zPosition;
            //random x position
            xPosition = rand.Next(5, 251);
            //random z position
            zPosition = rand.Next(5, 251);
            if (GetTerrainHeightAt(xPosition, -zPosition) <= waterHeight - 2)
            {
                blueXPosition = xPosition;
                blueZPosition = -zPosition;
                return true;
            }
            else return false;

        }

        /// <summary>
        /// Same test as CheckPositionGreen, writing the red scratch fields.
        /// </summary>
        private bool CheckPositionRed()
        {
            int xPosition, zPosition;
            //random x position
            xPosition = rand.Next(5, 251);
            //random z position
            zPosition = rand.Next(5, 251);
            if (GetTerrainHeightAt(xPosition, -zPosition) <= waterHeight - 2)
            {
                redXPosition = xPosition;
                redZPosition = -zPosition;
                return true;
            }
            else return false;

        }

        /// <summary>
        /// Same test as CheckPositionGreen, writing the yellow scratch fields.
        /// </summary>
        private bool CheckPositionYellow()
        {
            int xPosition, zPosition;
            //random x position
            xPosition = rand.Next(5, 251);
            //random z position
            zPosition = rand.Next(5, 251);
            if (GetTerrainHeightAt(xPosition, -zPosition) <= waterHeight - 2)
            {
                yellowXPosition = xPosition;
                yellowZPosition = -zPosition;
                return true;
            }
            else return false;

        }

        /// <summary>
        /// Same test as CheckPositionGreen, writing the obstacle scratch fields.
        /// </summary>
        private bool CheckPositionObstacle()
        {
            int xPosition, zPosition;
            //random x position
            xPosition = rand.Next(5, 251);
            //random z position
            zPosition = rand.Next(5, 251);
            if (GetTerrainHeightAt(xPosition, -zPosition) <= waterHeight - 2)
            {
                obstacleXPosition = xPosition;
                obstacleZPosition = -zPosition;
                return true;
            }
            else return false;

        }


        /* method sets water STARTING values */
        private void LoadWater()
        {
            // The surface starts at rest and rising; UpdateWaterLevel then moves it between about
            // 9.75 and 10.25.
            water.Height = waterHeight;
            water.IsWavingUp = true;
            water.IsWavingDown = false;
        }

        /* method sets player NAME and presence */
        private void LoadPlayers()
        {
            // Reads ControllingPlayer.Value, so this screen must have a controlling player; the
            // matching signed-in gamer's tag becomes the HUD name and the presence mode is set to
            // single player.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == ControllingPlayer.Value)
                {
                    player.PlayerName = gamer.Gamertag;
                    Gamer.SignedInGamers[gamer.PlayerIndex].Presence.PresenceMode = GamerPresenceMode.SinglePlayer;
                }
            }
            // Score starts from zero every time content is loaded.
            player.CurrentScore = 0;
     
        }

        private void LoadTextures()
        {
            // Each world loads its own four terrain layers and tree texture; the cloud map, water
            // bump map and a fresh 32 by 32 noise map are the same in every case. The loaded
            // cloudMap is replaced by the generated clouds during the first Draw.
            switch (currentWorldState)
            {
                case WorldState.WoodWorld:
                    snowTexture = content.Load<Texture2D>(@"WorldTextures\World1snow-a");
                    rockTexture = content.Load<Texture2D>(@"WorldTextures\World1rock-b");
                    grassTexture = content.Load<Texture2D>(@"WorldTextures\World1BrownDirt-c");
                    sandTexture = content.Load<Texture2D>(@"WorldTextures\World1riverbottom-d");
                    cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                    waterBumpMap = content.Load<Texture2D>(@"WaterTextures\telvetroWater2");
                    treeTexture = content.Load<Texture2D>(@"TreeTextures\WoodTree");
                    cloudStaticMap = CreateStaticMap(32);
                    break;
                case WorldState.SwampWorld:
                    snowTexture = content.Load<Texture2D>(@"WorldTextures\World2DarkGreens-a");
                    rockTexture = content.Load<Texture2D>(@"WorldTextures\World2DarkBrown-b");
                    grassTexture = content.Load<Texture2D>(@"WorldTextures\World2GrassyMoss-c");
                    sandTexture = content.Load<Texture2D>(@"WorldTextures\World2BrownishGuck-d");
                    cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                    waterBumpMap = content.Load<Texture2D>(@"WaterTextures\telvetroWater2");
                    treeTexture = content.Load<Texture2D>(@"TreeTextures\SwampTree");
                    cloudStaticMap = CreateStaticMap(32);
                    break;
                case WorldState.SnowWorld:
                    snowTexture = content.Load<Texture2D>(@"WorldTextures\World3snow-a");
                    rockTexture = content.Load<Texture2D>(@"WorldTextures\World3rock-b");
                    grassTexture = content.Load<Texture2D>(@"WorldTextures\World3BrownDirt-c");
                    sandTexture = content.Load<Texture2D>(@"WorldTextures\World3riverbottom-d");
                    cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                    waterBumpMap = content.Load<Texture2D>(@"WaterTextures\telvetroWater2");
                    treeTexture = content.Load<Texture2D>(@"TreeTextures\SnowTree");
                    cloudStaticMap = CreateStaticMap(32);
                    break;
                case WorldState.VolcanoWorld:
                    snowTexture = content.Load<Texture2D>(@"WorldTextures\World4BlackRock-a");
                    rockTexture = content.Load<Texture2D>(@"WorldTextures\World4GreyRock-b");
                    grassTexture = content.Load<Texture2D>(@"WorldTextures\World4BlackMossyRock-c");
                    sandTexture = content.Load<Texture2D>(@"WorldTextures\World4BlackSand-d");
                    cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                    waterBumpMap = content.Load<Texture2D>(@"WaterTextures\telvetroWater2");
                    treeTexture = content.Load<Texture2D>(@"TreeTextures\IslandTree");
                    cloudStaticMap = CreateStaticMap(32);
                    break;
                case WorldState.GiantWorld:
                    snowTexture = content.Load<Texture2D>(@"WorldTextures\World5blackrock-a");
                    rockTexture = content.Load<Texture2D>(@"WorldTextures\World5whiterock-b");
                    grassTexture = content.Load<Texture2D>(@"WorldTextures\World5GreenGrass-c");
                    sandTexture = content.Load<Texture2D>(@"WorldTextures\World5whitesandbottom-d");
                    cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                    waterBumpMap = content.Load<Texture2D>(@"WaterTextures\telvetroWater2");
                    treeTexture = content.Load<Texture2D>(@"TreeTextures\GiantTree");
                    cloudStaticMap = CreateStaticMap(32);
                    break;
                case WorldState.NukeWorld:
                    snowTexture = content.Load<Texture2D>(@"WorldTextures\World6whitebrightgreyrock-a");
                    rockTexture = content.Load<Texture2D>(@"WorldTextures\World6flourescentgreen-b");
                    grassTexture = content.Load<Texture2D>(@"WorldTextures\World6whitegreyrubblerock-c");                                 
                    sandTexture = content.Load<Texture2D>(@"WorldTextures\World6flourescentorange-ish-d");
                    cloudMap = content.Load<Texture2D>(@"SkyDome\cloudMap2");
                    waterBumpMap = content.Load<Texture2D>(@"WaterTextures\telvetroWater2");
                    treeTexture = content.Load<Texture2D>(@"TreeTextures\NukeTree");
                    cloudStaticMap = CreateStaticMap(32);
                    break;

            }
        }

        /* loads models */
        private void LoadModels()
        {
            // Only the current package's obstacle model is loaded, leaving the other obstacle
            // model fields null, so DrawObstacles must pick by a world that matches this package.
            switch (currentObstaclePackage)
            {
                case ObstaclePackage.Wood:
                    duck = content.Load<Model>(@"Models\Obstacles\Rubber-duck");
                    break;
                case ObstaclePackage.Swamp:
                    gatorHead = content.Load<Model>(@"Models\Obstacles\alligator-Head");
                    break;
                case ObstaclePackage.Snow:
                    iceberg = content.Load<Model>(@"Models\Obstacles\ICE BtEX[2");
                    break;
                case ObstaclePackage.Volcano:
                    tntBarrel = content.Load<Model>(@"Models\Obstacles\TNT_drum");
                    break;
                case ObstaclePackage.Giant:
                    canMojo = content.Load<Model>(@"Models\Obstacles\Can");
                    break;
                case ObstaclePackage.Nuclear:
                    nuclearBarrel = content.Load<Model>(@"Models\Obstacles\Nuclear-Bailler");
                    break;
            }

            // Ball models are loaded unconditionally because every world uses all four colors.
            blueBall = content.Load<Model>(@"Models\PowerUps\Ball-Blue");
            greenBall = content.Load<Model>(@"Models\PowerUps\Ball-Green");
            redBall = content.Load<Model>(@"Models\PowerUps\Ball-Red");
            yellowBall = content.Load<Model>(@"Models\PowerUps\Ball-Yellow");
        }

        /* loads vertices */
        private void LoadVertices()
        {
            // Each level loads its heightmap, smooths it once and gives the craft a start point at
            // waterHeight on that level's river before calling Reset.
            switch (currentLevelState)
            {

                case LevelState.Level1:
                    #region Level1
                    {
                        // Loading the heightmap replaces terrainWidth, terrainLength and
                        // heightData, which everything after this switch builds on.
                        Texture2D heightMap1 = content.Load<Texture2D>(@"HeightMaps\Level1");
                        LoadHeightData(heightMap1);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(160f, waterHeight , -74f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

                case LevelState.Level2:
                    #region Level2
                    {
                        
                        Texture2D heightMap2 = content.Load<Texture2D>(@"HeightMaps\Level2");
                        LoadHeightData(heightMap2);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(160f, waterHeight, -53f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

                case LevelState.Level3:
                    #region Level3
                    {
                        Texture2D heightMap3 = content.Load<Texture2D>(@"HeightMaps\Level3");
                        LoadHeightData(heightMap3);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(130, waterHeight, -120f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

                case LevelState.Level4:
                    #region Level4
                    {
                        Texture2D heightMap4 = content.Load<Texture2D>(@"HeightMaps\Level4");
                        LoadHeightData(heightMap4);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(155, waterHeight, -53f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

                case LevelState.Level5:
                    #region Level5
                    {
                        Texture2D heightMap5 = content.Load<Texture2D>(@"HeightMaps\Level5");
                        LoadHeightData(heightMap5);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(180f, waterHeight, -53f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

                case LevelState.Level6:
                    #region Level6
                    {
                        Texture2D heightMap6 = content.Load<Texture2D>(@"HeightMaps\Level6");
                        LoadHeightData(heightMap6);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(170f, waterHeight, -53f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

                case LevelState.Level7:
                    #region Level7
                    {
                        Texture2D heightMap7 = content.Load<Texture2D>(@"HeightMaps\Level7");
                        LoadHeightData(heightMap7);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(165f, waterHeight, -53f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

                case LevelState.Level8:
                    #region Level8
                    {
                        Texture2D heightMap8 = content.Load<Texture2D>(@"HeightMaps\Level8");
                        LoadHeightData(heightMap8);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(155, waterHeight, -53f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

                case LevelState.Level9:
                    #region Level9
                    {
                        Texture2D heightMap9 = content.Load<Texture2D>(@"HeightMaps\Level9");
                        LoadHeightData(heightMap9);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(180, waterHeight, -53f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

                case LevelState.Level10:
                    #region Level10
                    {
                        Texture2D heightMap10 = content.Load<Texture2D>(@"HeightMaps\Level10");
                        LoadHeightData(heightMap10);
                        SmoothTerrain(1);
                        localWaterCraft.StartPosition = new Vector3(170, waterHeight, -53f);
                        localWaterCraft.Reset();
                    } break;
                    #endregion

            }

            // The mesh is built in this order because normals need positions and indices, and the
            // GPU buffers need the finished vertices.
            VertexMultitextured[] terrainVertices = SetUpTerrainVertices();
            int[] terrainIndices = SetUpTerrainIndices();
            terrainVertices = CalculateNormals(terrainVertices, terrainIndices);
            // Vertex and index data leave CPU memory only here; later collision and placement code
            // reads heightData instead of the buffers.
            CopyToTerrainBuffers(terrainVertices, terrainIndices);

            // Setup Terrain vertex declaration
            terrainVertexDeclaration = new VertexDeclaration(grDevice,
            VertexMultitextured.VertexElements);

            //Setup Water vertices
            SetUpWaterVertices();

            // Setup Water vertex declaration
            waterVertexDeclaration = new VertexDeclaration(grDevice,
            VertexPositionTexture.VertexElements);

            // Load the tree map and generate tree positions
            Texture2D treeMap = content.Load<Texture2D>(@"TreeTextures\treeMap");
            // Tree placement reads the vertex normals for its slope test, so it has to run after
            // CalculateNormals.
            List<Vector3> treeList = GenerateTreePositions(treeMap, terrainVertices);

            // Create billboard vertices from the tree list
            CreateTreeBillboardVerticesFromList(treeList);

            // Setup perlin noise
            fullScreenVertices = SetUpFullscreenVertices();
            // Declaration for the full-screen quad used by the cloud pass each frame.
            fullScreenVertexDeclaration = new VertexDeclaration(grDevice, VertexPositionTexture.VertexElements);
        }

        /// <summary>
        /// Load the height data from a preexisting heightmap
        /// </summary>
        /// <param name="heightMap"> Picture that describes terrain height
        ///  at each point.
        /// Darker = lower
        /// </param>
        private void LoadHeightData(Texture2D heightMap)
        {
            // Tracks the lowest and highest red value so the heights can be stretched to 0..30
            // afterwards.
            float minimumHeight = float.MaxValue;
            float maximumHeight = float.MinValue;

            // The terrain grid takes its size from the image, one sample per pixel.
            terrainWidth = heightMap.Width;
            terrainLength = heightMap.Height;

            Color[] heightMapColors = new Color[terrainWidth * terrainLength];
            heightMap.GetData(heightMapColors);

            heightData = new float[terrainWidth, terrainLength];
            for (int x = 0; x < terrainWidth; x++)
                for (int y = 0; y < terrainLength; y++)
                {
                    // Only the red channel is read, giving 0..255 per pixel; pixel (x, y) sits at
                    // index x + y * width in the row-major color array.
                    heightData[x, y] = heightMapColors[x + y * terrainWidth].R;
                    if (heightData[x, y] < minimumHeight) minimumHeight = heightData[x, y];
                    if (heightData[x, y] > maximumHeight) maximumHeight = heightData[x, y];
                }

            for (int x = 0; x < terrainWidth; x++)
            {
                for (int y = 0; y < terrainLength; y++)
                {
                    // Stretches to 0..30: with minimum 20 and maximum 220, a pixel of 120 becomes
                    // (100 / 200) * 30 = 15.
                    heightData[x, y] = (heightData[x, y] - minimumHeight) / (maximumHeight - minimumHeight) * 30;
                }
            }
        }

        /// <summary>
        /// Method to smooth out the virtex points so there are no weird points
        /// on terrain.
        /// </summary>
        /// <param name="Passes">The amount of repetitions over each 
        /// point to smooth out heightmap.</param>
        public void SmoothTerrain(int Passes)
        {
            // Each pass replaces a point by the average of itself and the mean of its up to eight
            // neighbours; corners have three and edge points five. E.g. height 10 with a neighbour
            // mean of 6 becomes (10 + 6) / 2 = 8.
            while (Passes > 0)
            {
                Passes--;
                // Results go to a separate grid so every point in the pass reads unsmoothed
                // values, keeping the result independent of loop order.
                float[,] smoothedHeightData = new float[terrainWidth, terrainLength];
                for (int x = 0; x < terrainWidth; x++)
                {
                    for (int y = 0; y < terrainLength; y++)
                    {
                        int neighbourCount = 0;
                        float neighbourSum = 0;
                        // Each bounds test skips neighbours outside the grid and lowers the
                        // divisor to match, so edge points are averaged over existing samples
                        // only.
                        if (x - 1 >= 0)
                        {
                            neighbourSum += heightData[x - 1, y];
                            neighbourCount += 1;
                            if (y - 1 >= 0)
                            {
                                neighbourSum += heightData[x - 1, y - 1];
                                neighbourCount += 1;
                            }
                            if (y + 1 < terrainLength)
                            {
                                neighbourSum += heightData[x - 1, y + 1];
                                neighbourCount += 1;
                            }
                        }
                        if (x + 1 < terrainWidth)
                        {
                            neighbourSum += heightData[x + 1, y];
                            neighbourCount += 1;
                            if (y - 1 >= 0)
                            {
                                neighbourSum += heightData[x + 1, y - 1];
                                neighbourCount += 1;
                            }
                            if (y + 1 < terrainLength)
                            {
                                neighbourSum += heightData[x + 1, y + 1];
                                neighbourCount += 1;
                            }
                        }
                        if (y - 1 >= 0)
                        {
                            neighbourSum += heightData[x, y - 1];
                            neighbourCount += 1;
                        }
                        if (y + 1 < terrainLength)
                        {
                            neighbourSum += heightData[x, y + 1];
                            neighbourCount += 1;
                        }
                        // Half weight on the point itself and half on its neighbour mean.
                        smoothedHeightData[x, y] = (heightData[x, y] + (neighbourSum / neighbourCount)) * 0.5f;
                    }
                }
                // Copies the smoothed grid back, so the next pass starts from this pass's result.
                for (int x = 0; x < terrainWidth; x++)
                {
                    for (int y = 0; y < terrainLength; y++)
                    {
                        heightData[x, y] = smoothedHeightData[x, y];
                    }
                }
            }
        }

        /* loads terrain vertices */
        private VertexMultitextured[] SetUpTerrainVertices()
        {
            // One vertex per height sample, stored at x + y * width to match the index layout.
            VertexMultitextured[] terrainVertices = new VertexMultitextured[terrainWidth * terrainLength];

            for (int x = 0; x < terrainWidth; x++)
            {
                for (int y = 0; y < terrainLength; y++)
                {
                    // Grid row y maps to world z = -y, which is why the height queries negate Z.
                    terrainVertices[x + y * terrainWidth].Position = new Vector3(x, heightData[x, y], -y);

                    // Texture coordinates grow by 1 every 30 grid units, so the textures repeat
                    // across the map; Draw sets Wrap addressing for that.
                    terrainVertices[x + y * terrainWidth].TextureCoordinate.X = (float)x / 30.0f;
                    terrainVertices[x + y * terrainWidth].TextureCoordinate.Y = (float)y / 30.0f;

                    // Four triangular blend weights peaking at heights 0, 9, 18 and 30, with
                    // half-widths 8, 6, 6 and 6. E.g. at 13.5 the second and third are both 1 -
                    // 4.5 / 6 = 0.25 and the others 0.
                    terrainVertices[x + y * terrainWidth].TexWeights.X = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 0) / 8.0f, 0, 1);
                    terrainVertices[x + y * terrainWidth].TexWeights.Y = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 9) / 6.0f, 0, 1);
                    terrainVertices[x + y * terrainWidth].TexWeights.Z = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 18) / 6.0f, 0, 1);
                    terrainVertices[x + y * terrainWidth].TexWeights.W = MathHelper.Clamp(1.0f - Math.Abs(heightData[x, y] - 30) / 6.0f, 0, 1);

                    float total = terrainVertices[x + y * terrainWidth].TexWeights.X;

                    total += terrainVertices[x + y * terrainWidth].TexWeights.Y;

                    total += terrainVertices[x + y * terrainWidth].TexWeights.Z;

                    total += terrainVertices[x + y * terrainWidth].TexWeights.W;

                    // Dividing by the total makes the four weights add to 1; in the 13.5 example
                    // both nonzero weights become 0.5.
                    terrainVertices[x + y * terrainWidth].TexWeights.X /= total;
                    terrainVertices[x + y * terrainWidth].TexWeights.Y /= total;
                    terrainVertices[x + y * terrainWidth].TexWeights.Z /= total;
                    terrainVertices[x + y * terrainWidth].TexWeights.W /= total;
                }
            }
            return terrainVertices;
        }

        /// <summary>
        /// Creates an array of indices to draw the outlined triangles of the terrain.
        /// Read from topleft to bottomleft, to topright, then topright, bottomleft,
        /// then bottomright.
        /// </summary>
        /// <returns>An array of indices corresponding to the terrain Vertex points.</returns>
        private int[] SetUpTerrainIndices()
        {
            // Two triangles of three indices per grid cell, so a 4 by 3 grid gives 3 * 2 * 6 = 36
            // indices.
            int[] indices = new int[((terrainWidth - 1) * (terrainLength - 1) * 6)];
            int counter = 0;
            for (int y = 0; y < terrainLength - 1; y++)
            {
                for (int x = 0; x < terrainWidth - 1; x++)
                {
                    // Lower means row y and top row y + 1; with world z = -y, top lies further
                    // along -Z.
                    int lowerLeft = x + y * terrainWidth;
                    int lowerRight = (x + 1) + y * terrainWidth;
                    int topLeft = x + (y + 1) * terrainWidth;
                    int topRight = (x + 1) + (y + 1) * terrainWidth;

                    // Both triangles share the diagonal from topLeft to lowerRight;
                    // GetTerrainHeightAt splits each cell along the same diagonal, so sampled
                    // heights lie on the drawn surface.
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
        /// Create normal vectors used for lighting calculation.
        /// </summary>
        /// <param name="vertices">The array of vertices to create normals for.</param>
        /// <param name="indices">The triangle indices of the terrain.</param>
        /// <returns>An array with the normal vectors fed in for storage.</returns>
        private VertexMultitextured[] CalculateNormals(VertexMultitextured[] vertices, int[] indices)
        {
            // Normals are zeroed first because the loop below adds into them.
            for (int i = 0; i < vertices.Length; i++) vertices[i].Normal = new Vector3(0, 0, 0);
            for (int i = 0; i < indices.Length / 3; i++)
            {
                int index1 = indices[i * 3];
                int index2 = indices[i * 3 + 1];
                int index3 = indices[i * 3 + 2];

                // With the winding from SetUpTerrainIndices, a flat cell gives Cross((0, 0, -1),
                // (-1, 0, -1)) = (0, 1, 0), pointing up. The cross product's length grows with
                // triangle area, so larger triangles weigh more in each vertex's sum.
                Vector3 side1 = vertices[index1].Position - vertices[index3].Position;
                Vector3 side2 = vertices[index1].Position - vertices[index2].Position;
                Vector3 normal = Vector3.Cross(side1, side2);

                // Each corner of the triangle collects the face normal, so shared vertices end up
                // with the sum over all adjacent faces.
                vertices[index1].Normal += normal;
                vertices[index2].Normal += normal;
                vertices[index3].Normal += normal;
            }
            // Normalizing turns the summed face normals into unit vectors for lighting and for the
            // tree slope test.
            for (int i = 0; i < vertices.Length; i++) vertices[i].Normal.Normalize();
            return vertices;
        }

        /// <summary>
        /// Copyies the vertex and index buffer arrays into the terrain.
        /// Used for rendering.
        /// </summary>
        /// <param name="vertices">The array of terrain vertices</param>
        /// <param name="indices">The array of terrain indices</param>
        private void CopyToTerrainBuffers(VertexMultitextured[] vertices, int[] indices)
        {
            // Write-only buffers, filled once here; the terrain never changes during a round.
            terrainVertexBuffer = new VertexBuffer(grDevice, vertices.Length * VertexMultitextured.SizeInBytes, BufferUsage.WriteOnly);
            terrainVertexBuffer.SetData(vertices);

            // Index type int matches the int[] array, which DrawTerrain relies on when it divides
            // the buffer size by sizeof(int).
            terrainIndexBuffer = new IndexBuffer(grDevice, typeof(int), indices.Length, BufferUsage.WriteOnly);
            terrainIndexBuffer.SetData(indices);

        }

        /// <summary>
        /// Creates the Vertex array used for the water body.
        /// </summary>
        private void SetUpWaterVertices()
        {
            //Creating a quad(square) of water as wide as the terrain
            VertexPositionTexture[] waterVertices = new VertexPositionTexture[6];

            // Two triangles covering the whole grid from (0, 0) to (terrainWidth, -terrainLength)
            // at the rest water height, with texture coordinates running 0..1 across it. Slots are
            // filled out of order, but each triangle reads 0, 1, 2 and 3, 4, 5.
            waterVertices[0] = new VertexPositionTexture(
            new Vector3(0, waterHeight, 0),
            new Vector2(0, 1));
            waterVertices[2] = new VertexPositionTexture(
            new Vector3(terrainWidth, waterHeight, -terrainLength),
            new Vector2(1, 0));
            waterVertices[1] = new VertexPositionTexture(
            new Vector3(0, waterHeight, -terrainLength),
            new Vector2(0, 0));

            waterVertices[3] = new VertexPositionTexture(
            new Vector3(0, waterHeight, 0),
            new Vector2(0, 1));
            waterVertices[5] = new VertexPositionTexture(
            new Vector3(terrainWidth, waterHeight, 0),
            new Vector2(1, 1));
            waterVertices[4] = new VertexPositionTexture(
            new Vector3(terrainWidth, waterHeight, -terrainLength),
            new Vector2(1, 0));
            // Write-only, since the water quad never changes; the waves come from the shader
            // inputs set in DrawWater.
            waterVertexBuffer = new VertexBuffer(grDevice, waterVertices.Length * VertexPositionTexture.SizeInBytes, BufferUsage.WriteOnly);
            waterVertexBuffer.SetData(waterVertices);
        }
        #endregion // Initialization

        #region Disposal

        /// <summary>
        /// Unloads contents when done with the GameplayScreen.
        /// </summary>
        public override void UnloadContent()
        {
            // Unloads every asset loaded through this screen's content manager and releases the
            // three XACT objects.
            content.Unload();
            audioEngine.Dispose();
            waveBank.Dispose();
            soundBank.Dispose();
        }
        #endregion // Disposal
        #region Updating Methods

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.  It also returns back to
        /// the lobby when a network session goes back to its lobby state.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            // Base update runs first so transition and exiting state are current before IsActive
            // is read.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // All simulation is gated by IsActive; only the lobby check at the end runs
            // regardless.
            if (IsActive)
            {
                // Passes the current height, which UpdateWaterLevel moves by one step.
                UpdateWaterLevel(gameTime, water.Height);
                // Update boats
                localWaterCraft.Update();

                // Update collision bounding spheres
                playerBoundingSphere.Center =
                localWaterCraft.Position;

                //Update all playing clocks
                UpdateLevelTimer(gameTime);

                //Update all power up clocks and states
                UpdatePowerups();

                // Obstacles and balls are moved before the collision tests, so the tests use this
                // frame's positions.
                UpdateObstacles();

                //Collisions

                //Terrain checks first
                if (currentGamePlayState != GamePlayState.GameOver && CheckCollisionTerrain(playerBoundingSphere) != CollisionType.none)
                {
                    // Repeats the terrain test; the first call in the condition already stored any
                    // hit index in collisionPoint.
                    if (CheckCollisionTerrain(playerBoundingSphere) == CollisionType.Terrain)
                    {
                        // IsColliding, cleared 500 ms later by UpdateCollide, limits the penalty
                        // to one per contact; otherwise the craft would be turned and charged 45
                        // points on every frame it touches the shore.
                        if (!localWaterCraft.IsColliding)
                        {
                            // IsBouncing blocks acceleration in HandlePlayerInput until
                            // UpdateBounce clears it after 600 ms.
                            localWaterCraft.IsBouncing = true;
                            localWaterCraft.IsColliding = true;

                            localWaterCraft.Accel = 0;
                            // RandomBetween(135, 225) yields 135 to 224 degrees, turning the
                            // heading roughly around; e.g. 180 reverses it exactly.
                            int rot = RandomBetween(135, 225);
                            localWaterCraft.CurrentDirection *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(rot), 0, 0);
                            // The craft leaves the shore at a fixed speed of 0.15 in the new
                            // direction, whatever speed it hit at.
                            localWaterCraft.Accel = .15f;
                            soundBank.PlayCue("boing1");
                            // A shore hit costs 45 points, clamped so the score never goes below
                            // zero.
                            player.CurrentScore -= 45;
                            if (player.CurrentScore < 0)
                            {
                                player.CurrentScore = 0;
                            }

                        }
                    }
                }

                // currentTime > 1 holds in score mode once 1.5 s have passed, since 1.5 rounds to
                // 2, and in timed mode while at least 1.5 s remain; pickups and obstacle hits are
                // ignored outside that window and after GameOver.
                if (currentTime > 1 && currentGamePlayState != GamePlayState.GameOver)
                {
                    //Now check collisions on each ball array
                    GreenBallCollisions(playerBoundingSphere);
                    BlueBallCollisions(playerBoundingSphere);
                    RedBallCollisions(playerBoundingSphere);
                    YellowBallCollisions(playerBoundingSphere);
                    ObstacleCollisions(playerBoundingSphere);
                }
                //*Update collision and bounce timers before new cycle
                UpdateBounce(gameTime);
                // Timers advance after the collision tests, so a hit made this frame starts
                // counting on the same frame.
                UpdateCollide(gameTime);

                // Respawn timers run after the pickups, so a ball hidden this frame starts
                // counting immediately.
                UpdateGreens(gameTime);
                UpdateBlues(gameTime);
                UpdateYellows(gameTime);
                UpdateReds(gameTime);

                // Update camera
                UpdateViewMatrix();

            }

            // If we are a network session that went back to its lobby, go back to the lobby screen
            if ((networkSession != null) && (IsExiting == false) && (networkSession.SessionState == NetworkSessionState.Lobby))
            {
                // When the session returns to its lobby, the screen stack is replaced by a
                // background and the lobby screen, reusing this screen's content manager and
                // storage device.
                LoadingScreen.Load(ScreenManager, true, null, new BackgroundScreen(), new LobbyScreen(content, networkSession, sDevice));
            }
        }
        #endregion // Updating Methods

        #region Updating Powerups

        /// <summary>
        /// Obstacles are updated with water.Height - 0.5 where balls get water.Height, and each
        /// sphere is then moved to its object's new position so collisions and culling use current
        /// positions.
        /// </summary>
        private void UpdateObstacles()
        {
            foreach (BouncingPowerup pw in obstacles)
            {
                pw.Update(water.Height - .5f);
            }
            for (int x = 0; x < obstacleCount; x++)
            {
                obstacleSpheres[x].Center = obstacles[x].Position;
            }
        }
        /* updates green timers for respawn */
        private void UpdateGreens(GameTime gameTime)
        {
            // Hidden balls accumulate frame seconds; once the total reaches greenRespawn, 70 s,
            // the ball reappears and its timer restarts. The screen field is compared, not the
            // RespawnTime copy stored on the ball.
            for (int i = 0; i < greenBallCount; i++)
            {
                if (greenBalls[i].Visible == false)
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
        //* updates blue timers for respawn */
        private void UpdateBlues(GameTime gameTime)
        {
            // Same respawn scheme for blue balls with the 40-second interval.
            for (int i = 0; i < blueBallCount; i++)
            {
                if (blueBalls[i].Visible == false)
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
        /* updates yellow timers for respawn */
        private void UpdateYellows(GameTime gameTime)
        {
            // Same respawn scheme for yellow balls with the 10-second interval.
            for (int i = 0; i < yellowBallCount; i++)
            {
                if (yellowBalls[i].Visible == false)
                {
                    yellowBalls[i].RespawningTime +=
                        (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                if (yellowBalls[i].RespawningTime >= yellowRespawn)
                {
                    yellowBalls[i].Visible = true;
                    yellowBalls[i].RespawningTime = 0;
                }
            }
        }
        /* updates red timers for respawn */
        private void UpdateReds(GameTime gameTime)
        {
            // Same respawn scheme for red balls with the 20-second interval.
            for (int i = 0; i < redBallCount; i++)
            {
                if (redBalls[i].Visible == false)
                {
                    redBalls[i].RespawningTime +=
                        (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                if (redBalls[i].RespawningTime >= redRespawn)
                {
                    redBalls[i].Visible = true;
                    redBalls[i].RespawningTime = 0;
                }
            }
        }
        /* updates the powerups */
        private void UpdatePowerups()
        {
            //Updates each array of ball positions for bobbing
            foreach (BouncingPowerup pw in greenBalls)
            {
                // Every ball is updated each frame, hidden or not, so it is at its current spot
                // when it reappears.
                pw.Update(water.Height);
            }
            for (int x = 0; x < greenBallCount; x++)
            {
                // Spheres are moved after the objects so the collision tests and frustum culling
                // see this frame's positions.
                greenBSpheres[x].Center = greenBalls[x].Position;
            }

            foreach (BouncingPowerup pw in blueBalls)
            {
                pw.Update(water.Height);
            }
            for (int x = 0; x < blueBallCount; x++)
            {
                blueBSpheres[x].Center = blueBalls[x].Position;
            }

            foreach (BouncingPowerup pw in redBalls)
            {
                pw.Update(water.Height);
            }
            for (int x = 0; x < redBallCount; x++)
            {
                redBSpheres[x].Center = redBalls[x].Position;
            }

            foreach (BouncingPowerup pw in yellowBalls)
            {
                pw.Update(water.Height);
            }
            for (int x = 0; x < yellowBallCount; x++)
            {
                yellowBSpheres[x].Center = yellowBalls[x].Position;
            }
        }
        /*updates bounce timer*/
        public void UpdateBounce(GameTime gameTime)
        {
            // Counts milliseconds only while bouncing; at 600 the bounce ends, which lets the A
            // button accelerate again.
            if (localWaterCraft.IsBouncing)
            {
                playerBounceTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            // The test sits outside the counting branch, but the timer grows only while bouncing,
            // so it fires only at the end of a bounce.
            if (playerBounceTime >= 600)
            {
                localWaterCraft.IsBouncing = false;
                playerBounceTime = 0;
            }
        }
        /* updates collide timer */
        public void UpdateCollide(GameTime gameTime)
        {
            // At 500 ms IsColliding clears and the next shore or obstacle hit can be charged
            // again.
            if (localWaterCraft.IsColliding)
            {
                playerCollideTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            if (playerCollideTime >= 500)
            {
                localWaterCraft.IsColliding = false;
                playerCollideTime = 0;
            }
        }
        /* updates the level timers */
        public void UpdateLevelTimer(GameTime gameTime)
        {
            // Update the level timers
            switch (currentGamePlayState)
            {
                // Score mode: the clock counts up from zero and the round ends when the score
                // reaches the goal.
                case GamePlayState.PlayingScore:
                    //See if the game is paused first
                    if (!gamePaused)
                    {
                        // Elapsed time grows only while not paused; gamePaused is set by
                        // HandlePlayerInput.
                        timeElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    else
                    {
                        //*Do Nothing... game timer NEEDS to stop!*
                        timeElapsed += 0;
                    }
                    currentFloatTime = timeElapsed;

                    // Convert.ToInt32 rounds to the nearest whole second, with halves going to the
                    // even number; e.g. 75.4 s gives 75, shown as 1:15.
                    currentTime = Convert.ToInt32(currentFloatTime);
                    currentMinutes = currentTime / 60;
                    currentSeconds = currentTime % 60;
                    properSeconds = currentSeconds.ToString("00");

                    // Check whether the goal is reached
                    if (player.CurrentScore >= targetScore)
                    {
                        // The score is clamped to the goal, so the value passed to the game-over
                        // screen is exactly 5000 even if the last pickup went past it.
                        player.CurrentScore = targetScore;
                        currentGamePlayState = GamePlayState.GameOver;
                    }
                    break;
                // Timed mode counts down from startingTimeInSeconds, 241. Because of rounding the
                // clock shows 4:01 on the first frames and 4:00 once 0.5 s have passed, since
                // 240.5 rounds to 240.
                case GamePlayState.PlayingTime:
                    //See if the game is paused first
                    if (!gamePaused)
                    {
                        timeElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    else
                    {
                        //*Do Nothing... game timer NEEDS to stop!*
                        timeElapsed += 0;
                    }
                    // Remaining time is the start value minus unpaused elapsed time.
                    currentFloatTime = startingTimeInSeconds - timeElapsed;


                    currentTime = Convert.ToInt32(currentFloatTime);
                    currentMinutes = currentTime / 60;
                    currentSeconds = currentTime % 60;
                    properSeconds = currentSeconds.ToString("00");

                    // Check failure conditions
                    if (currentTime == 0)
                    {
                        // The round ends when the remainder rounds to 0, i.e. at or below 0.5 s;
                        // in trial mode a notice screen is added before the switch to GameOver.
                        if (Guide.IsTrialMode || Guide.SimulateTrialMode)
                        {
                            MessageBoxScreen Tmessage = new MessageBoxScreen(Resources.HTrialNotice, false);
                            ScreenManager.AddScreen(Tmessage, ControllingPlayer.Value);
                            currentGamePlayState = GamePlayState.GameOver;

                        }
                        else
                        {
                            currentGamePlayState = GamePlayState.GameOver;
                        }
                    }
                    break;
                // Tag mode has no single-player round: the first update adds a notice screen and
                // switches straight to GameOver.
                case GamePlayState.PlayingTag:
                    MessageBoxScreen Smessage = new MessageBoxScreen(Resources.TagSingle, false);
                    ScreenManager.AddScreen(Smessage, ControllingPlayer.Value);
                    currentGamePlayState = GamePlayState.GameOver;
                    break;
                // Runs on every update after the round ends: it disposes the audio objects, zeroes
                // the craft's acceleration and hides bloom, and the flag below keeps the game-over
                // screen from being added more than once.
                case GamePlayState.GameOver:

                    audioEngine.Dispose();
                    waveBank.Dispose();
                    soundBank.Dispose();
                    localWaterCraft.Accel = 0;
                    bloom.Visible = false;

                    if (!gameOverShown)
                    {
                        // Passes the name, final score, the clock value, the world and the game
                        // type; in timed mode the clock value is the rounded remaining time.
                        ScreenManager.AddScreen(new GameOverScreen(sDevice, networkSession, player.PlayerName, player.CurrentScore, currentTime, null, 0, cworld, gameType), null);
                        gameOverShown = true;
                    }
                    break;
            }

        }

        /* updates water level */
        public void UpdateWaterLevel(GameTime gameTime, float wHeight)
        {
            // Moves the surface by 0.025 per update, not per second, between waterHeight + 0.25
            // and waterHeight - 0.25, about ten updates each way.
            if (water.IsWavingUp)
            {
                water.Height = wHeight + 0.025f;
                if (water.Height >= (waterHeight + 0.25))
                {
                    water.IsWavingUp = false;
                    water.IsWavingDown = true;
                }
            }

            // In the update where the rising branch flips the flags, this branch also runs and
            // recomputes from wHeight, so e.g. from 10.225 the height ends at 10.2 rather than
            // 10.25.
            if (water.IsWavingDown)
            {
                water.Height = wHeight - 0.025f;
                if (water.Height <= (waterHeight - 0.25))
                {
                    water.IsWavingDown = false;
                    water.IsWavingUp = true;
                }
            }

        }
        #endregion Update Powerups

        #region Collisions

        /// <summary>
        /// Picks up every visible green ball the player touches.
        /// </summary>
        /// <param name="playerSphere">Bounding sphere of the player.</param>
        private void GreenBallCollisions(BoundingSphere playerSphere)
        {
            // Every intersecting visible ball is collected in the same frame, each adding 100
            // points and playing the pop cue; hiding it starts its respawn timer in UpdateGreens.
            for (int x = 0; x < greenBallCount; x++)
            {
                if (playerSphere.Intersects(greenBSpheres[x]) && (greenBalls[x].Visible == true))
                {
                    greenBalls[x].Visible = false;
                    // Sets the craft's green power flag on each pickup.
                    localWaterCraft.GreenPower = true;
                    player.CurrentScore += 100;
                    soundBank.PlayCue("Pop1");
                }
            }
        }

        /// <summary>
        /// Same as GreenBallCollisions with 60 points and the blue power flag.
        /// </summary>
        private void BlueBallCollisions(BoundingSphere playerSphere)
        {
            for (int x = 0; x < blueBallCount; x++)
            {
                if (playerSphere.Intersects(blueBSpheres[x]) && (blueBalls[x].Visible == true))
                {
                    blueBalls[x].Visible = false;
                    localWaterCraft.BluePower = true;
                    player.CurrentScore += 60;
                    soundBank.PlayCue("Pop1");
                }
            }
        }

        /// <summary>
        /// Same as GreenBallCollisions with 35 points and the red power flag.
        /// </summary>
        private void RedBallCollisions(BoundingSphere playerSphere)
        {
            for (int x = 0; x < redBallCount; x++)
            {
                if (playerSphere.Intersects(redBSpheres[x]) && (redBalls[x].Visible == true))
                {
                    redBalls[x].Visible = false;
                    localWaterCraft.RedPower = true;
                    player.CurrentScore += 35;
                    soundBank.PlayCue("Pop1");
                }
            }
        }

        /// <summary>
        /// Same as GreenBallCollisions with 20 points and the yellow power flag.
        /// </summary>
        private void YellowBallCollisions(BoundingSphere playerSphere)
        {
            for (int x = 0; x < yellowBallCount; x++)
            {
                if (playerSphere.Intersects(yellowBSpheres[x]) && (yellowBalls[x].Visible == true))
                {
                    yellowBalls[x].Visible = false;
                    localWaterCraft.YellowPower = true;
                    player.CurrentScore += 20;
                    soundBank.PlayCue("Pop1");
                }
            }
        }

        /// <summary>
        /// Hitting a visible obstacle bounces the craft like a shore hit but costs 20 points, and
        /// the obstacle stays visible. IsColliding is tested in the loop condition, so after the
        /// first hit sets it no other obstacle is charged in that frame.
        /// </summary>
        private void ObstacleCollisions(BoundingSphere playerSphere)
        {
            for (int i = 0; i < obstacleCount; i++)
            {
                if (playerSphere.Intersects(obstacleSpheres[i]) && (obstacles[i].Visible == true) && (localWaterCraft.IsColliding == false))
                {
                    if (!localWaterCraft.IsColliding)
                    {
                        localWaterCraft.IsBouncing = true;
                        localWaterCraft.IsColliding = true;

                        localWaterCraft.Accel = 0;
                        // Same random turn as the shore bounce, 135 to 224 degrees added to the
                        // movement heading.
                        int rot = RandomBetween(135, 225);
                        localWaterCraft.CurrentDirection *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(rot), 0, 0);
                        localWaterCraft.Accel = .15f;
                        soundBank.PlayCue("boing1");
                        // An obstacle hit costs 20 points, clamped at zero like the shore penalty.
                        player.CurrentScore -= 20;
                        if (player.CurrentScore < 0)
                        {
                            player.CurrentScore = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether two spheres intersect.
        /// </summary>
        private CollisionType CheckCollisionObstacles(BoundingSphere sphere1, BoundingSphere sphere2)
        {
            // Plain sphere intersection reported as an Obstacle result.
            if (sphere1.Intersects(sphere2))
            {
                return CollisionType.Obstacle;
            }
            else
            {
                return CollisionType.none;
            }
        }

        /// <summary>
        /// Samples the ten rim points and reports Terrain as soon as one has ground at or above
        /// waterHeight + 0.5, i.e. 10.5, recording that point's index in collisionPoint; the
        /// sphere's center itself is not sampled.
        /// </summary>
        private CollisionType CheckCollisionTerrain(BoundingSphere sphere)
        {
            SetupCPoints(sphere.Center.X, sphere.Center.Z, sphere.Radius);
            for (int x = 0; x < 10; x++)
            {
                if (GetTerrainHeightAt(cPointsArray[x, 0], cPointsArray[x, 1]) >= waterHeight + 0.5)
                {
                    collisionPoint = x;
                    return CollisionType.Terrain;
                }
            }
            return CollisionType.none;
        }

        /// <summary>
        /// Creates an array of points around the player in order to SET THE POINTS OF THE PLAYER TO TERRAIN
        /// </summary>
        ///<param name="xCoord">current x Position</param>
        ///<param name="zCoord">Current z Position</param>
        ///<param name="radius">Radius of the bounding sphere</param>
        public void SetupCPoints(float xCoord, float zCoord, float radius)
        {
            // Steps 0, 36, ..., 324 degrees for ten points, matching the ten rows of cPointsArray.
            // E.g. radius 0.7 at (160, -74) puts point 0 at (160.7, -74) and point 1 near (160.57,
            // -73.59).
            float x, z, degree;
            int counter = 0;
            for (degree = 0; degree < 360; degree += 36)
            {
                x = xCoord + (float)((radius) * Math.Cos(MathHelper.ToRadians(degree)));
                z = zCoord + (float)((radius) * Math.Sin(MathHelper.ToRadians(degree)));
                //Store in array.
                cPointsArray[counter, 0] = x;
                cPointsArray[counter, 1] = z;
                counter += 1;
            }
        }

        #endregion // Collisions

        #region Height

        /// <summary>
        /// Returns the height of the terrain at the given point.
        /// </summary>
        /// <param name="xCoord">The x-coordinate of the terrain to check.</param>
        /// <param name="zCoord">The z-coordinate of the terrain to check.</param>
        /// <returns>The height of the terrain at the given point.</returns>
        public float GetTerrainHeightAt(float xCoord, float zCoord)
        {
            // World Z is negated back to the grid row, since vertices sit at z = -y.
            zCoord = -zCoord;
            bool outsideGrid = false;
            // Any point off the grid on either axis makes the method return 0.
            outsideGrid = outsideGrid || xCoord < 0;
            outsideGrid = outsideGrid || zCoord < 0;
            outsideGrid = outsideGrid || xCoord > heightData.GetLength(0) - 1;
            outsideGrid = outsideGrid || zCoord >
            heightData.GetLength(1) - 1;

            if (!outsideGrid)
            {
                //Calculates distance from current to border and uses
                //interpolation to get the height
                int xA, xB, zA, zB;
                float xAB, zAB, FirstHeightValue, SecondHeightValue;

                // xA and zA are the cell's lower corner and xAB and zAB the fractions across it;
                // the divisor is 1.
                xA = (int)xCoord;
                xB = xA + 1;
                xAB = (xCoord - xA) / (float)(xB - xA);

                zA = (int)zCoord;
                zB = zA + 1;
                zAB = (zCoord - zA) / (float)(zB - zA);

                // Whatever the names say, these are the heights at (xA, zA), (xA, zB), (xB, zA)
                // and (xB, zB).
                float TLeft = heightData[xA, zA];
                float TRight = heightData[xA, zB];
                float BLeft = heightData[xB, zA];
                float BRight = heightData[xB, zB];

                // Picks the triangle of the cell: the near one when xAB + zAB < 1, split along the
                // diagonal from (xB, zA) to (xA, zB), the same split SetUpTerrainIndices draws.
                bool flippedVersion = (xAB + zAB) < 1;
                float ValueToReturn;

                if (!flippedVersion)
                {
                    // Interpolates from the far corner (xB, zB) back toward the two corners it
                    // shares with the diagonal.
                    ValueToReturn = BRight;
                    ValueToReturn += (1.0f - zAB) * (BLeft - BRight);
                    ValueToReturn += (1.0f - xAB) * (TRight - BRight);
                }
                //Normal
                else
                {
                    // Example: xAB = 0.25 and zAB = 0.5 sum to 0.75, so this branch gives h(xA,
                    // zA) + 0.5 * (h(xA, zB) - h(xA, zA)) + 0.25 * (h(xB, zA) - h(xA, zA)); with
                    // heights 8, 12 and 10 that is 8 + 2 + 0.5 = 10.5.
                    ValueToReturn = TLeft;
                    ValueToReturn += zAB * (TRight - TLeft);
                    ValueToReturn += xAB * (BLeft - TLeft);
                }

                return ValueToReturn;
            }
            return 0;
        }

        #endregion // Height



        #region Start Screen Methods
        /// <summary>   
        /// Lets the game respond to player input.  Since the GameplayScreen
        /// checks IsActive, either the main game or the pause menu
        /// will receive this input, but not both.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Null input is rejected before any state is read.
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.  
            if (ControllingPlayer.HasValue)
            {
                // A controlling player takes precedence; only without one are the session's local
                // gamers polled.
                HandlePlayerInput(input, ControllingPlayer.Value);
            }
            else if (networkSession != null)
            {
               
                // Each local gamer is handled in turn until one pauses, at which point the rest
                // are skipped for this frame.
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                        if (!HandlePlayerInput(input, gamer.SignedInGamer.PlayerIndex))
                        {
                            // Once HandlePlayerInput returns false, stop checking the gamer's input.
                            break;
                        }
                }
            }
        }

        private bool HandlePlayerInput(InputState input, PlayerIndex playerIndex)
        {
            // Current and previous pad states for this player; the previous one is used for the
            // Back button's edge test.
            GamePadState currentState = input.CurrentGamePadStates[(int)playerIndex];
            GamePadState lastState = input.LastGamePadStates[(int)playerIndex];

            // A pad that was connected before and is not now counts as a pause request.
            bool gamePadDisconnected = !currentState.IsConnected &&
                 input.GamePadWasConnected[(int)playerIndex];

            // Pausing adds the pause menu, sets gamePaused and returns false, so no steering or
            // movement happens this frame and the caller stops polling further gamers.
            if (input.IsPauseGame(playerIndex) || gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(networkSession, sDevice), playerIndex);
                gamePaused = true;
                return false;
            }

            // Cleared on every unpaused input frame; UpdateLevelTimer reads it to decide whether
            // time advances.
            gamePaused = false;
            if (currentState.ThumbSticks.Left.X != 0)
            {

                // Stick X nudges the turn rate by 0.0008 per update, right deflection giving
                // negative yaw, clamped to ±0.035 rad per update, so full deflection reaches the
                // limit in about 44 updates.
                localWaterCraft.Yaw -= (currentState.ThumbSticks.Left.X * 0.0008f);
                if (localWaterCraft.Yaw >= 0.035)
                {
                    localWaterCraft.Yaw = 0.035f;
                }
                else if (localWaterCraft.Yaw <= -0.035)
                {
                    localWaterCraft.Yaw = -0.035f;
                }

                // When the rate moves back toward zero compared with the last update, e.g. from
                // -0.035 to -0.0342 after the stick swings the other way, it is reset to 0 so the
                // turn stops before reversing.
                if (oldYaw > 0)
                {
                    if (localWaterCraft.Yaw < oldYaw)
                    {
                        localWaterCraft.Yaw = 0;
                    }
                }
                else if (oldYaw < 0)
                {
                    if (localWaterCraft.Yaw > oldYaw)
                    {
                        localWaterCraft.Yaw = 0;
                    }
                }
                oldYaw = localWaterCraft.Yaw;
                // The turn rate is applied to the facing every update the stick is held, so the
                // heading keeps turning at that rate.
                localWaterCraft.Rotation *= Quaternion.CreateFromYawPitchRoll(localWaterCraft.Yaw, 0, 0);
                // Direction.X accumulates the same yaw each update while steering.
                localWaterCraft.Direction.X += localWaterCraft.Yaw;
            }
            else if (currentState.ThumbSticks.Left.X == 0)
            {
                // Releasing the stick stops turning at once and clears the remembered rate.
                localWaterCraft.Yaw = 0;
                oldYaw = 0;
                localWaterCraft.Rotation *= Quaternion.CreateFromYawPitchRoll(localWaterCraft.Yaw, 0, 0);
            }

            // Holding A points the motion along the current facing and adds 0.004 to the speed,
            // but not while bouncing or while the clock reads 0, which in score mode also covers
            // the first half second. Without A the craft keeps drifting along its last
            // CurrentDirection while steering only changes its facing.
            if (currentState.Buttons.A == ButtonState.Pressed && localWaterCraft.IsBouncing == false && currentTime != 0)
            {
                localWaterCraft.CurrentDirection = localWaterCraft.Rotation;
                localWaterCraft.Accel += 0.004f;
            }

            // Forward in this world is -Z, rotated by the movement heading rather than the facing.
            addVector = Vector3.Transform(new Vector3(0, 0, -1), localWaterCraft.CurrentDirection);

            // The craft moves before the speed cap is applied, so one update can move up to 0.304.
            // Held A settles at the 0.3 cap: from 0.3, A gives 0.304, the craft moves that far,
            // the cap sets 0.3 and drag leaves 0.297.
            localWaterCraft.Position += addVector * localWaterCraft.Accel;
            if (localWaterCraft.Accel >= .3)
            {
                localWaterCraft.Accel = .3f;
            }

            // Drag applies on every input update, accelerating or not.
            localWaterCraft.Accel *= VehicleDragFactor;

            // Back resets the craft only on the frame the button goes from released to pressed,
            // and only once the clock reads more than 1.
            if (currentState.Buttons.Back == ButtonState.Pressed)
            {
                if (lastState.Buttons.Back == ButtonState.Released)
                {
                    if (currentTime > 1)
                    {
                        localWaterCraft.Reset();
                    }
                }
            }
            return true;

        }


        #endregion // Start Screen Methods
        #region Viewing Methods

        /// <summary>
        /// Update method for the view matrix.
        /// </summary>
        private void UpdateViewMatrix()
        {
            // Moves the camera's rotation 5 percent toward the craft's rotation per call, so the
            // view follows turns with a delay.
            specialCameraRotation = Quaternion.Lerp(specialCameraRotation,
            localWaterCraft.Rotation, 0.05f);

            // Rotating with other controller to stabilize camera on player
            Matrix cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);

            Vector3 moveHere = localWaterCraft.Position;
            Vector3 cameraOriginalUpVector = new Vector3(0, 1, 0);

            // Looks at a point 8 units ahead of the craft along the smoothed heading.
            Vector3 cameraFinalTarget = localWaterCraft.Position + Vector3.Transform(Vector3.Forward * 8, Matrix.CreateFromQuaternion(specialCameraRotation));

            float height = 8.5f;
            float distance = 10f;

            // Forward * 10 - Up * 8.5 is (0, -8.5, -10); subtracting its rotated form puts the
            // camera 10 units behind and 8.5 above the craft in the smoothed frame, e.g. (160,
            // 18.5, -64) for a craft at (160, 10, -74) facing -Z.
            cameraPosition = localWaterCraft.Position - Vector3.Transform(Vector3.Forward
                * distance - Vector3.Up * height, Matrix.CreateFromQuaternion(specialCameraRotation));

            #region View and Mirror Matrix Setups


            // World up is used for the main camera, so it never rolls with the craft.
            viewMatrix = Matrix.CreateLookAt(cameraPosition,
                                             cameraFinalTarget,
                                             cameraOriginalUpVector);
            // Update relflection view matrix 
            Vector3 invertCameraPosition = cameraPosition;
            // Mirrors the camera about the rest water plane: y becomes 2 * 10 - y, so 18.5 maps to
            // 1.5. The fixed waterHeight is used, not the animated water.Height.
            invertCameraPosition.Y = -cameraPosition.Y + (waterHeight * 2f);

            Vector3 invertTargetPosition = cameraFinalTarget;
            // The target is mirrored the same way, so the mirrored camera looks up at the mirrored
            // scene.
            invertTargetPosition.Y = -cameraFinalTarget.Y + (waterHeight * 2f);

            Vector3 reflectRightVector = Vector3.Transform(new
            Vector3(1, 0, 0),
                    specialCameraRotation);
           
            // Up for the mirrored camera is the cross of the smoothed right vector with the
            // mirrored view direction.
            Vector3 reflectUpVector = Vector3.Cross(reflectRightVector, invertTargetPosition - invertCameraPosition);

            reflectionViewMatrix = Matrix.CreateLookAt(invertCameraPosition,
                invertTargetPosition, reflectUpVector);

            // Update bounding frustum
            bf.Matrix = viewMatrix * projectionMatrix;
            #endregion
        }
        #endregion // Viewing Methods


        #region Draw
        /// <summary>
        /// Begins the scene render and draws all components.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Shader time in tenths of a second; the water gets it as is and the cloud pass
            // divides it by 1000 again, so 60 s of play gives 600 and 0.6.
            float time = (float)gameTime.TotalGameTime.TotalMilliseconds / 100.0f;
            // Culling is off, so triangles of either winding are drawn in every pass this frame.
            grDevice.RenderState.CullMode = CullMode.None;

            // Off-screen passes come first because each switches the render target and clears it;
            // the water later samples both maps.
            DrawRefractionMap();
            DrawReflectionMap(gameTime);

            // Clouds are rendered after the reflection pass, so the reflected sky uses the
            // previous frame's cloud texture, or the loaded cloud map on the first frame.
            GeneratePerlinNoise(time);

            // Clear the screen
            grDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            // The sky dome goes first with depth writes off, so all later geometry draws over it.
            DrawSkyDome(viewMatrix);

            // Restore render states
            grDevice.RenderState.DepthBufferEnable = true;
            // Resets states that the earlier passes may have changed; Wrap addressing is what lets
            // terrain texture coordinates above 1 tile.
            grDevice.RenderState.AlphaBlendEnable = false;
            grDevice.RenderState.AlphaTestEnable = false;
            grDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            grDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

            DrawTerrain(viewMatrix);
            // Water is drawn after the terrain so the riverbed is already in the depth buffer.
            DrawWater(time);

            // Trees are drawn after the opaque terrain and water, since their second pass blends
            // over what is already there.
            DrawTreeBillboards(viewMatrix, gameTime);

            // The craft model is scaled to 0.06 and placed with its facing rotation, not its
            // movement heading.
            localWaterCraft.Draw(Matrix.CreateScale(.06f, .06f, .06f),
            Matrix.CreateFromQuaternion(localWaterCraft.Rotation),
            Matrix.CreateTranslation(localWaterCraft.Position),
            viewMatrix,
            projectionMatrix);

            // Balls and obstacles are drawn with the main view and culled against the main
            // frustum.
            DrawPowerups(viewMatrix);

            DrawObstacles(viewMatrix);

            // Draw bloom component
            bloom.Draw(gameTime);
            //Draw the gui
            DrawHud();

            // Fades the frame toward black while the screen is transitioning.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);

        }

        /// <summary>
        /// Draws each visible obstacle whose sphere the frustum at least touches, using the current
        /// world's model with its own scale and vertical offset. The view is a parameter so the
        /// reflection pass can reuse this, but culling always uses the main camera frustum bf.
        /// </summary>
        private void DrawObstacles(Matrix view)
        {
            for (int i = 0; i < obstacleCount; i++)
            {
                if (obstacles[i].Visible)
                {
                    // Disjoint spheres are skipped; Contains and Intersects both fall through to
                    // drawing.
                    ContainmentType cType = bf.Contains(obstacleSpheres[i]);
                    switch (cType)
                    {
                        case ContainmentType.Disjoint:
                            break;
                        case ContainmentType.Contains:
                        case ContainmentType.Intersects:
                            switch (currentWorldState)
                            {
                                // Each world's model gets its own scale and a small vertical
                                // offset from the object's position, e.g. the duck sits 0.05 lower
                                // and the head 0.5 higher.
                                case WorldState.WoodWorld:
                                    DrawModel(duck, Matrix.CreateScale(.1f, .1f, .1f) *
                                        Matrix.CreateRotationY(obstacles[i].Rotation) *
                                        Matrix.CreateTranslation(obstacles[i].Position - new Vector3(0, .05f, 0)),
                                        view);
                                    break;
                                case WorldState.SwampWorld:
                                    DrawModel(gatorHead, Matrix.CreateScale(.85f, .85f, .85f) *
                                        Matrix.CreateRotationY(obstacles[i].Rotation) *
                                        Matrix.CreateTranslation(obstacles[i].Position + new Vector3(0, .5f, 0)),
                                        view);
                                    break;
                                case WorldState.SnowWorld:
                                    DrawModel(iceberg, Matrix.CreateScale(.35f, .35f, .35f) *
                                        Matrix.CreateRotationY(obstacles[i].Rotation) *
                                        Matrix.CreateTranslation(obstacles[i].Position),
                                        view);
                                    break;
                                case WorldState.VolcanoWorld:
                                    DrawModel(tntBarrel, Matrix.CreateScale(.2f, .2f, .2f) *
                                        Matrix.CreateRotationY(obstacles[i].Rotation) *
                                        Matrix.CreateTranslation(obstacles[i].Position - new Vector3(0, .5f, 0)),
                                        view);
                                    break;
                                case WorldState.GiantWorld:
                                    DrawModel(canMojo, Matrix.CreateScale(.2f, .2f, .2f) *
                                        Matrix.CreateRotationY(obstacles[i].Rotation) *
                                        Matrix.CreateTranslation(obstacles[i].Position),
                                        view);
                                    break;
                                case WorldState.NukeWorld:
                                    DrawModel(nuclearBarrel, Matrix.CreateScale(.65f, .65f, .65f) *
                                        Matrix.CreateRotationY(obstacles[i].Rotation) *
                                        Matrix.CreateTranslation(obstacles[i].Position + new Vector3(0, .5f, 0)),
                                        view);
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /* draws the 4 types of powerups as well as the bounding sphere powerups */
        private void DrawPowerups(Matrix view)
        {
            // Draws the green balls
            for (int i = 0; i < greenBallCount; i++)
            {
                // Contains and Intersects draw the same 0.25-scale model; only spheres fully
                // outside the main camera frustum are skipped, including in the reflection pass.
                if (greenBalls[i].Visible)
                {
                    ContainmentType colCheck = bf.Contains(greenBSpheres[i]);
                    switch (colCheck)
                    {
                        case ContainmentType.Disjoint:
                            break;
                        case ContainmentType.Contains:
                            DrawModel(greenBall, Matrix.CreateScale(.25f, .25f, .25f) *
                                Matrix.CreateTranslation(greenBalls[i].Position),
                                view);
                            break;
                        case ContainmentType.Intersects:
                            DrawModel(greenBall, Matrix.CreateScale(.25f, .25f, .25f) *
                                Matrix.CreateTranslation(greenBalls[i].Position),
                                view);
                            break;
                        default:
                            break;
                    }

                }
            }
            // Draws the blue balls
            for (int i = 0; i < blueBallCount; i++)
            {
                // Blue balls, same culling and scale as the green ones.
                if (blueBalls[i].Visible)
                {
                    ContainmentType colCheck = bf.Contains(blueBSpheres[i]);
                    switch (colCheck)
                    {
                        case ContainmentType.Disjoint:
                            break;
                        case ContainmentType.Contains:
                            DrawModel(blueBall, Matrix.CreateScale(.25f, .25f, .25f) *
                                Matrix.CreateTranslation(blueBalls[i].Position),
                                view);
                            break;
                        case ContainmentType.Intersects:
                            DrawModel(blueBall, Matrix.CreateScale(.25f, .25f, .25f) *
                                Matrix.CreateTranslation(blueBalls[i].Position),
                                view);
                            break;
                        default:
                            break;
                    }
                }
            }
            // Draws the red balls
            for (int i = 0; i < redBallCount; i++)
            {
                // Red balls, same culling and scale as the green ones.
                if (redBalls[i].Visible)
                {
                    ContainmentType colCheck = bf.Contains(redBSpheres[i]);
                    switch (colCheck)
                    {
                        case ContainmentType.Disjoint:
                            break;
                        case ContainmentType.Contains:
                            DrawModel(redBall, Matrix.CreateScale(.25f, .25f, .25f) *
                                Matrix.CreateTranslation(redBalls[i].Position),
                                view);
                            break;
                        case ContainmentType.Intersects:
                            DrawModel(redBall, Matrix.CreateScale(.25f, .25f, .25f) *
                                Matrix.CreateTranslation(redBalls[i].Position),
                                view);
                            break;
                        default:
                            break;
                    }
                }
            }
            // Draws the yellow balls
            for (int i = 0; i < yellowBallCount; i++)
            {
                // Yellow balls, same culling and scale as the green ones.
                if (yellowBalls[i].Visible)
                {
                    ContainmentType colCheck = bf.Contains(yellowBSpheres[i]);
                    switch (colCheck)
                    {
                        case ContainmentType.Disjoint:
                            break;
                        case ContainmentType.Contains:
                            DrawModel(yellowBall, Matrix.CreateScale(.25f, .25f, .25f) *
                                Matrix.CreateTranslation(yellowBalls[i].Position),
                                view);
                            break;
                        case ContainmentType.Intersects:
                            DrawModel(yellowBall, Matrix.CreateScale(.25f, .25f, .25f) *
                                Matrix.CreateTranslation(yellowBalls[i].Position),
                                view);
                            break;
                        default:
                            break;
                    }
                }
            }
        }



        /// <summary>
        /// Method for drawing the Bloom notes
        /// </summary>
        public void DrawBloomTestHud()
        {
            // Draws a one-line help text near the bottom of the title-safe area, with a black copy
            // one pixel down-right of the white one as a shadow.
            Rectangle titleSafeArea = grDevice.Viewport.TitleSafeArea;

            asBatch.Begin(SpriteBlendMode.AlphaBlend,
            SpriteSortMode.Immediate, SaveStateMode.SaveState);

            string message = "Y = Bloom " + (bloom.Visible ?
            "On" : "Off") + ", LB = " +
            "Toggle Info, RB = Reset WaterCraft";

            asBatch.DrawString(gameFont3, message,
            new Vector2(titleSafeArea.Left + 5, titleSafeArea.Bottom - 50), Color.Black);
            asBatch.DrawString(gameFont3, message,
            new Vector2(titleSafeArea.Left + 4, titleSafeArea.Bottom - 51), Color.White);

            asBatch.End();
        }

        /// <summary>
        /// Method for drawing all overlaid labels (Text and textures) and GUI elements.
        /// </summary>
        public void DrawHud()
        {
            // All HUD positions are measured from the title-safe area so text stays inside the
            // visible region on televisions.
            Rectangle titleSafeArea = grDevice.Viewport.TitleSafeArea;

            // SaveStateMode.SaveState restores the device state after the sprites, so the next
            // frame's 3D drawing is not affected by the batch.
            asBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            // Draw score
            string instructionMessage = string.Empty;
            string worldMessage = string.Empty;
            #region World Switches
            // Display name for each world, drawn right-aligned at the top right.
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
            #endregion


            string playerMessage = player.PlayerName;
            string playerNameWithSeparator = playerMessage + ": ";

            // Each label is drawn twice, black one pixel down-right and then in color, for a drop
            // shadow.
            Vector2 playerNamePosition = new Vector2(titleSafeArea.Left, titleSafeArea.Top);
            Vector2 playerNameShadowPosition = new Vector2(titleSafeArea.Left + 1, titleSafeArea.Top + 1);

            // The measured width of the name and separator places the score right after it.
            Vector2 playerNameTextSize = gameFont3.MeasureString(playerNameWithSeparator);

            string waterCraftScore = player.CurrentScore.ToString();

            string waterCraftScoreMessage = playerNameWithSeparator + waterCraftScore;
            // Full name-and-score width sizes the left background panel.
            Vector2 waterCraftScoreSize = gameFont3.MeasureString(waterCraftScoreMessage);

            Vector2 instructionMessagePosition = new Vector2(titleSafeArea.Right, titleSafeArea.Top + 40);
            Vector2 instructionMessageShadowPosition = new Vector2(titleSafeArea.Right + 1, titleSafeArea.Top + 41);
            Vector2 worldMessagePosition = new Vector2(titleSafeArea.Right, titleSafeArea.Top);
            Vector2 worldMessageShadowPosition = new Vector2(titleSafeArea.Right + 1, titleSafeArea.Top + 1);

            // Only score and timed modes have a goal line; tag and game-over leave it empty.
            switch (currentGamePlayState) {
                case GamePlayState.PlayingScore:
                    instructionMessage = "Goal: " + targetScore;
                    break;
                case GamePlayState.PlayingTime:
                    instructionMessage = "Collect Points!";
                    break;
                case GamePlayState.PlayingTag:
                    //none yet
                    break;
                case GamePlayState.GameOver:
                    //don't do nothing
                    break;
            }

            Vector2 instructionMessageSize = gameFont3.MeasureString(instructionMessage);
            Vector2 worldTextSize = gameFont3.MeasureString(worldMessage);

            // The right panel is as wide as the wider of the goal and world texts.
            int widthSize = 0;
            if (instructionMessageSize.X > worldTextSize.X)
            {
                widthSize = (int)instructionMessageSize.X;
            }
            else
            {
                widthSize = (int)worldTextSize.X;
            }

            string timeMessage;
            // Below 10 seconds the two-digit properSeconds is used, so 3 minutes 7 seconds reads
            // 3:07; from 10 upward both give the same digits.
            if (currentSeconds >= 10)
            {
                timeMessage = currentMinutes + ":" + currentSeconds;
            }
            else
            {
                timeMessage = currentMinutes + ":" + properSeconds;
            }

            // Half the timer's measured width is added to the screen center before the text is
            // drawn with right alignment.
            Vector2 timerTextSize = gameFont2.MeasureString(timeMessage) / 2;
            Vector2 timerTextPosition = new Vector2(titleSafeArea.Center.X + timerTextSize.X, titleSafeArea.Top - 10);
            Vector2 timerShadowTextPosition = new Vector2(titleSafeArea.Center.X + (timerTextSize.X + 1), titleSafeArea.Top - 9);

            switch (currentGamePlayState) {
                case GamePlayState.PlayingScore:
                    // Semi-transparent black panels behind the score on the left and the world and
                    // goal text on the right, sized from the measured strings.
                    asBatch.Draw(recTexture, new Rectangle(titleSafeArea.Left - 10, titleSafeArea.Top, (int)waterCraftScoreSize.X + 15, (int)waterCraftScoreSize.Y + 5),
                                     new Color(0f, 0f, 0f, 0.3f));
                    asBatch.Draw(recTexture, new Rectangle(titleSafeArea.Right - (widthSize + 10), titleSafeArea.Top, widthSize + 20, (int)waterCraftScoreSize.Y * 2),
                        new Color(0f, 0f, 0f, 0.3f));
                    asBatch.DrawString(gameFont3, playerMessage + ": ", playerNameShadowPosition, Color.Black);
                    asBatch.DrawString(gameFont3, playerMessage + ": ", playerNamePosition, Color.WhiteSmoke);
                    asBatch.DrawString(gameFont3, waterCraftScore, new Vector2(playerNameShadowPosition.X + playerNameTextSize.X, playerNameShadowPosition.Y), Color.Black);
                    asBatch.DrawString(gameFont3, waterCraftScore, new Vector2(playerNamePosition.X + playerNameTextSize.X, playerNamePosition.Y), Color.Yellow);
                    asBatch.DrawString(gameFont3, worldMessage, worldMessageShadowPosition, Color.Black, Alignment.Right);
                    asBatch.DrawString(gameFont3, worldMessage, worldMessagePosition, Color.Yellow, Alignment.Right);
                    asBatch.DrawString(gameFont3, instructionMessage, instructionMessageShadowPosition, Color.Black, Alignment.Right);
                    asBatch.DrawString(gameFont3, instructionMessage, instructionMessagePosition, Color.Yellow, Alignment.Right);
                    asBatch.DrawString(gameFont2, timeMessage, timerShadowTextPosition, Color.Black, Alignment.Right);
                    asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.White, Alignment.Right);
                    break;
                case GamePlayState.PlayingTime:
                    asBatch.Draw(recTexture, new Rectangle(titleSafeArea.Left - 10, titleSafeArea.Top, (int)waterCraftScoreSize.X + 15, (int)waterCraftScoreSize.Y + 5),
                                     new Color(0f, 0f, 0f, 0.3f));
                    asBatch.Draw(recTexture, new Rectangle(titleSafeArea.Right - (widthSize + 10), titleSafeArea.Top, widthSize + 20, (int)waterCraftScoreSize.Y * 2),
                        new Color(0f, 0f, 0f, 0.3f));
                    asBatch.DrawString(gameFont3, playerMessage + ": ", playerNameShadowPosition, Color.Black);
                    asBatch.DrawString(gameFont3, playerMessage + ": ", playerNamePosition, Color.WhiteSmoke);
                    asBatch.DrawString(gameFont3, waterCraftScore, new Vector2(playerNameShadowPosition.X + playerNameTextSize.X, playerNameShadowPosition.Y), Color.Black);
                    asBatch.DrawString(gameFont3, waterCraftScore, new Vector2(playerNamePosition.X + playerNameTextSize.X, playerNamePosition.Y), Color.Yellow);
                    asBatch.DrawString(gameFont3, worldMessage, worldMessageShadowPosition, Color.Black, Alignment.Right);
                    asBatch.DrawString(gameFont3, worldMessage, worldMessagePosition, Color.Yellow, Alignment.Right);
                    asBatch.DrawString(gameFont3, instructionMessage, instructionMessageShadowPosition, Color.Black, Alignment.Right);
                    asBatch.DrawString(gameFont3, instructionMessage, instructionMessagePosition, Color.Yellow, Alignment.Right);
                    asBatch.DrawString(gameFont2, timeMessage, timerShadowTextPosition, Color.Black, Alignment.Right);
                    // In timed mode the timer turns red for the last minute.
                    if (currentMinutes == 0)
                        asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.Red, Alignment.Right);
                    else
                        asBatch.DrawString(gameFont2, timeMessage, timerTextPosition, Color.White, Alignment.Right);
                    break;
                case GamePlayState.PlayingTag:
                    //none yet
                    break;
                case GamePlayState.GameOver:
                    //don't do nothing
                    break;
            }
            // Tag and game-over draw nothing between Begin and End.
            asBatch.End();
        }

        /// <summary>
        /// Helper that draws a model with default lighting.
        /// </summary>
        /// <param name="model">3D model to draw.</param>
        /// <param name="world">World matrix placing the model.</param>
        /// <param name="currentViewMatrix">View matrix to draw with.</param>
        private void DrawModel(Model model, Matrix world, Matrix currentViewMatrix)
        {
            // Bone transforms put each mesh in model space before the caller's world matrix is
            // applied.
            Matrix[] modelTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(modelTransforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                // The loop variable effect hides the screen's Effect field, and the cast requires
                // every mesh effect to be a BasicEffect.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;

                    // Bone transform first, then the world matrix, so each part keeps its place
                    // within the model.
                    effect.World = modelTransforms[mesh.ParentBone.Index] * world;
                    effect.View = currentViewMatrix;
                    effect.Projection = projectionMatrix;

                    effect.SpecularColor = Vector3.One;
                }
                mesh.Draw();
            }
        }

        private void DrawTreeBillboards(Matrix currentViewMatrix, GameTime gameTime)
        {
            // Compute the current wind move
            float time = (float)gameTime.TotalGameTime.TotalSeconds * 0.333f;

            // Tell our effect about our tree texture
            bbEffect.CurrentTechnique = bbEffect.Techniques["CylBillboard"];
            // Identity world because billboard positions are already in world space.
            bbEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
            bbEffect.Parameters["xView"].SetValue(currentViewMatrix);
            bbEffect.Parameters["xProjection"].SetValue(projectionMatrix);
            bbEffect.Parameters["xCamPos"].SetValue(cameraPosition);
            // Rotation is allowed only about the Y axis, which the CylBillboard technique takes as
            // its rotation axis.
            bbEffect.Parameters["xAllowedRotDir"].SetValue(new Vector3(0, 1, 0));


            // The worlds differ only in billboard size: 2 for wood, 5 for giant and 1.5 otherwise;
            // wind settings are identical.
            switch (currentWorldState)
            {
                case WorldState.WoodWorld:
                    #region Wood
                    {
                        bbEffect.Parameters["xBillboardTexture"].SetValue(treeTexture);
                        bbEffect.Parameters["BillboardWidth"].SetValue(2f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(2f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);
                    } break;
                    #endregion
                case WorldState.SwampWorld:
                    #region Swamp
                    {
                        bbEffect.Parameters["xBillboardTexture"].SetValue(treeTexture);
                        bbEffect.Parameters["BillboardWidth"].SetValue(1.5f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(1.5f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);
                    } break;
                    #endregion
                case WorldState.SnowWorld:
                    #region Snow
                    {
                        bbEffect.Parameters["xBillboardTexture"].SetValue(treeTexture);
                        bbEffect.Parameters["BillboardWidth"].SetValue(1.5f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(1.5f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);
                    } break;
                    #endregion
                case WorldState.VolcanoWorld:
                    #region Volcano
                    {
                        bbEffect.Parameters["xBillboardTexture"].SetValue(treeTexture);
                        bbEffect.Parameters["BillboardWidth"].SetValue(1.5f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(1.5f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);
                    } break;
                    #endregion
                case WorldState.GiantWorld:
                    #region Giant
                    {
                        bbEffect.Parameters["xBillboardTexture"].SetValue(treeTexture);
                        bbEffect.Parameters["BillboardWidth"].SetValue(5f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(5f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);
                    } break;
                    #endregion
                case WorldState.NukeWorld:
                    #region Nuke
                    {
                        bbEffect.Parameters["xBillboardTexture"].SetValue(treeTexture);
                        bbEffect.Parameters["BillboardWidth"].SetValue(1.5f);
                        bbEffect.Parameters["BillboardHeight"].SetValue(1.5f);
                        bbEffect.Parameters["WindDirection"].SetValue(windDirection);
                        bbEffect.Parameters["WindAmount"].SetValue(.2f);
                        bbEffect.Parameters["WindTime"].SetValue(time);
                        bbEffect.Parameters["WindRandomness"].SetValue(1);
                    } break;
                    #endregion
            }

            // Blending is enabled for both passes below.
            grDevice.RenderState.AlphaBlendEnable = true;
            grDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            grDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            bbEffect.Begin();
            grDevice.Vertices[0].SetSource(treeVertexBuffer, 0, VertexPositionTexture.SizeInBytes);
            grDevice.VertexDeclaration = treeVertexDeclaration;
            // Each tree contributes six vertices, so the primitive count is a third of the vertex
            // count, two triangles per tree.
            int totalVertices = treeVertexBuffer.SizeInBytes / VertexPositionTexture.SizeInBytes;
            int totalPrimitives = totalVertices / 3;

            // First pass: only texels with alpha at least 200 pass the test and write depth,
            // drawing the solid parts with correct occlusion.
            grDevice.RenderState.AlphaTestEnable = true;
            grDevice.RenderState.AlphaFunction = CompareFunction.GreaterEqual;
            grDevice.RenderState.ReferenceAlpha = 200;

            bbEffect.CurrentTechnique.Passes[0].Begin();
            grDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalPrimitives);
            bbEffect.CurrentTechnique.Passes[0].End();

            // Second pass: the remaining texels, alpha below 200, are blended without writing
            // depth, so soft edges blend over what is behind them without hiding trees drawn
            // later.
            grDevice.RenderState.DepthBufferWriteEnable = false;

            grDevice.RenderState.AlphaBlendEnable = true;
            grDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            grDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            grDevice.RenderState.AlphaTestEnable = true;
            grDevice.RenderState.AlphaFunction = CompareFunction.Less;
            grDevice.RenderState.ReferenceAlpha = 200;

            bbEffect.CurrentTechnique.Passes[0].Begin();
            grDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalPrimitives);
            bbEffect.CurrentTechnique.Passes[0].End();

            // Restores blending, depth writes and alpha testing so later drawing is not affected.
            grDevice.RenderState.AlphaBlendEnable = false;

            grDevice.RenderState.DepthBufferWriteEnable = true;
            grDevice.RenderState.AlphaTestEnable = false;
            bbEffect.End();
        }



        /// <summary>
        /// Helper for draw terrain - these draw methods are used a lot in the game.
        /// </summary>
        /// <param name="currentViewMatrix"></param>
        private void DrawTerrain(Matrix currentViewMatrix)
        {
            // The MultiTextured technique blends the four layers by the weights stored in each
            // vertex.
            effect.CurrentTechnique = effect.Techniques["MultiTextured"];
            Matrix worldMatrix = Matrix.Identity;
            effect.Parameters["xWorld"].SetValue(worldMatrix);
            effect.Parameters["xView"].SetValue(currentViewMatrix);
            effect.Parameters["xProjection"].SetValue(projectionMatrix);
            effect.Parameters["xEnableLighting"].SetValue(true);
            // Ambient 0.4 with a light coming down and toward -X and -Z.
            effect.Parameters["xAmbient"].SetValue(.4f);
            effect.Parameters["xLightDirection"].SetValue(new Vector3(-.5f, -1f, -.5f));
            effect.Parameters["xTexture0"].SetValue(sandTexture);
            effect.Parameters["xTexture1"].SetValue(grassTexture);
            effect.Parameters["xTexture2"].SetValue(rockTexture);
            effect.Parameters["xTexture3"].SetValue(snowTexture);
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Buffers and declaration are bound inside the pass before the indexed draw.
                grDevice.Vertices[0].SetSource(terrainVertexBuffer, 0, VertexMultitextured.SizeInBytes);
                grDevice.Indices = terrainIndexBuffer;
                grDevice.VertexDeclaration = terrainVertexDeclaration;
                int totalVertices = terrainVertexBuffer.SizeInBytes / VertexMultitextured.SizeInBytes;
                // The index count is bytes divided by 4 because the buffer holds ints, and three
                // indices make a triangle.
                int totalPrimitives = terrainIndexBuffer.SizeInBytes / sizeof(int) / 3;
                grDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, totalVertices, 0, totalPrimitives);
                pass.End();
            }
            effect.End();
        }

        /// <summary>
        /// Helper for drawing the skydome
        /// </summary>
        /// <param name="currentViewMatrix"></param>
        private void DrawSkyDome(Matrix currentViewMatrix)
        {
            // Depth writes are off while the dome draws, so it never hides anything drawn after
            // it.
            grDevice.RenderState.DepthBufferWriteEnable = false;
            Matrix[] modelTransforms = new Matrix[skyDome.Bones.Count];
            skyDome.CopyAbsoluteBoneTransformsTo(modelTransforms);

            // Shifts down 0.3, scales by 100 so the shift becomes 30 units, then centers on the
            // camera, so the dome moves with the viewer and never gets closer.
            Matrix wMatrix = Matrix.CreateTranslation(0, -.3f, 0)
            * Matrix.CreateScale(100) * Matrix.CreateTranslation(cameraPosition);
            foreach (ModelMesh mesh in skyDome.Meshes)
            {
                foreach (Effect currentEffect in mesh.Effects)
                {
                    Matrix currentWorldMatrix = modelTransforms[mesh.ParentBone.Index]
                    * wMatrix;
                    currentEffect.CurrentTechnique = currentEffect.Techniques["SkyDome"];
                    currentEffect.Parameters["xWorld"].SetValue(currentWorldMatrix);
                    currentEffect.Parameters["xView"].SetValue(currentViewMatrix);
                    currentEffect.Parameters["xProjection"].SetValue(projectionMatrix);
                    // Uses whatever cloudMap holds at the time, which GeneratePerlinNoise replaces
                    // each frame.
                    currentEffect.Parameters["xTexture"].SetValue(cloudMap);
                    currentEffect.Parameters["xEnableLighting"].SetValue(false);
                }
                mesh.Draw();
            }
            // Depth writes are turned back on for the rest of the frame.
            grDevice.RenderState.DepthBufferWriteEnable = true;
        }

        /// <summary>
        /// Helper for drawing the water, using a passed float for the wave time.
        /// </summary>
        /// <param name="time"></param>
        private void DrawWater(float time)
        {
            // xView comes from the viewMatrix field, not a parameter; the reflection view and both
            // maps must be current, which Draw ensures by rendering them first.
            effect.CurrentTechnique = effect.Techniques["Water"];

            Matrix worldMatrix = Matrix.Identity;
            effect.Parameters["xWorld"].SetValue(worldMatrix);
            effect.Parameters["xView"].SetValue(viewMatrix);
            effect.Parameters["xReflectionView"].SetValue(reflectionViewMatrix);
            effect.Parameters["xProjection"].SetValue(projectionMatrix);
            effect.Parameters["xReflectionMap"].SetValue(reflectionMap);
            effect.Parameters["xRefractionMap"].SetValue(refractionMap);
            effect.Parameters["xWaterBumpMap"].SetValue(waterBumpMap);
            // Fixed wave length 0.1 and wave height 0.3 for every world.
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
                // Six vertices make two triangles for the single water quad.
                grDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalVertices / 3);
                pass.End();
            }
            effect.End();
        }

        /// <summary>
        /// Helper for creating a clip plane for the refraction and reflection maps
        /// </summary>
        /// <param name="height"></param>
        /// <param name="planeNormalDirection"></param>
        /// <param name="currentViewMatrix"></param>
        /// <param name="clipSide"></param>
        /// <returns></returns>
        private Plane CreatePlane(float height, Vector3 planeNormalDirection, Matrix currentViewMatrix, bool clipSide)
        {
            // The normal must be unit length for the height to act as the plane's distance.
            planeNormalDirection.Normalize();
            // (n, d) describes n · p + d = 0; with n = (0, -1, 0) and d = h this is y = h, and
            // points with -y + h >= 0, i.e. below h, are on its kept side. clipSide flips the sign
            // to keep the side above instead.
            Vector4 planeCoeffs = new Vector4(planeNormalDirection, height);
            if (clipSide)
                planeCoeffs *= -1;

            // Planes transform by the inverse transpose of the matrix applied to points; this
            // carries the world-space plane into clip space for the device's clip plane.
            Matrix worldViewProjection = currentViewMatrix * projectionMatrix;
            Matrix inverseWorldViewProjection = Matrix.Invert(worldViewProjection);
            inverseWorldViewProjection = Matrix.Transpose(inverseWorldViewProjection);

            planeCoeffs = Vector4.Transform(planeCoeffs, inverseWorldViewProjection);
            Plane finalPlane = new Plane(planeCoeffs);
            return finalPlane;
        }

        private void DrawRefractionMap()
        {
            // Keeps geometry below y = 11.5, the rest water level plus 1.5, so the map holds the
            // riverbed and lower banks seen through the surface; only terrain is drawn into it.
            Plane refractionPlane = CreatePlane(waterHeight + 1.5f, new Vector3(0, -1, 0), viewMatrix, false);

            grDevice.ClipPlanes[0].Plane = refractionPlane;
            grDevice.ClipPlanes[0].IsEnabled = true;

            grDevice.SetRenderTarget(0, refractionRenderTarget);
            // Cleared to a fixed color where no terrain is drawn.
            grDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Color(175, 153, 124), 1.0f, 0);


            DrawTerrain(viewMatrix);

            // The clip plane is disabled before the target changes, so it does not affect later
            // drawing.
            grDevice.ClipPlanes[0].IsEnabled = false;

            // The target is unset from the device before GetTexture reads its contents.
            grDevice.SetRenderTarget(0, null);
            refractionMap = refractionRenderTarget.GetTexture();
        }

        private void DrawReflectionMap(GameTime gameTime)
        {
            // With clipSide true the kept side is y >= 9.5, so only geometry above a level just
            // under the water is mirrored.
            Plane reflectionPlane =
            CreatePlane(waterHeight - 0.5f, new Vector3(0, -1, 0), reflectionViewMatrix, true);
            grDevice.ClipPlanes[0].Plane = reflectionPlane;
            grDevice.ClipPlanes[0].IsEnabled = true;

            grDevice.SetRenderTarget(0, reflectionRenderTarget);
            grDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

            // Sky, terrain, trees, craft, obstacles and balls are drawn with the mirrored camera;
            // the water itself is left out.
            DrawSkyDome(reflectionViewMatrix);
            DrawTerrain(reflectionViewMatrix);
            DrawTreeBillboards(reflectionViewMatrix, gameTime);
            localWaterCraft.Draw(Matrix.CreateScale(.06f, .06f, .06f),
            Matrix.CreateFromQuaternion(localWaterCraft.Rotation),
            Matrix.CreateTranslation(localWaterCraft.Position),
            reflectionViewMatrix,
            projectionMatrix);
            DrawObstacles(reflectionViewMatrix);
            DrawPowerups(reflectionViewMatrix);
            grDevice.ClipPlanes[0].IsEnabled = false;
            grDevice.SetRenderTarget(0, null);
            // The reflection texture for this frame; DrawWater samples it with xReflectionView.
            reflectionMap = reflectionRenderTarget.GetTexture();
        }

        private void CreateTreeBillboardVerticesFromList(List<Vector3> treeList)
        {
            // Six vertices per tree, all at the tree's base position and differing only in texture
            // coordinates: two triangles over the 0..1 square.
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
            // Write-only, built once per level.
            treeVertexBuffer = new VertexBuffer(grDevice, billboardVertices.Length * VertexPositionTexture.SizeInBytes, BufferUsage.WriteOnly);
            treeVertexBuffer.SetData(billboardVertices);

            treeVertexDeclaration = new VertexDeclaration(grDevice, VertexPositionTexture.VertexElements);

        }

        private List<Vector3> GenerateTreePositions(Texture2D treeMap, VertexMultitextured[] terrainVertices)
        {
            // Only the red channel of the tree map is used as density.
            Color[] treeMapColors = new Color[treeMap.Width * treeMap.Height];
            treeMap.GetData(treeMapColors);
            int[,] treeDensity = new int[treeMap.Width, treeMap.Height];
            for (int x = 0; x < treeMap.Width; x++)
            {
                for (int y = 0; y < treeMap.Height; y++)
                {
                    treeDensity[x, y] = treeMapColors[x + y * treeMap.Width].R;
                }
            }

            List<Vector3> treeList = new List<Vector3>();
            // A local generator, separate from the screen's rand field.
            Random rand = new Random();

            #region conditional
            for (int x = 0; x < terrainWidth; x++)
            {
                for (int y = 0; y < terrainLength; y++)
                {
                    // Terrain height MUST be between 4 and 14 to display tree
                    float terrainHeight = heightData[x, y];
                    // Trees go only where the grid height is strictly between 4 and 14.
                    float lowestTreeHeight = 4;

                    if (terrainHeight > lowestTreeHeight && terrainHeight < lowestTreeHeight + 10)
                    {
                        // Calc the terrain's slope
                        float normalDot = Vector3.Dot(terrainVertices[x + y *
                        terrainWidth].Normal, new Vector3(0, 1, 0));
                        // cos 10° is about 0.985, so a point qualifies only if its normal is
                        // within 10 degrees of vertical; a flat cell with normal (0, 1, 0) gives
                        // 1.
                        float minimumNormalDot = (float)Math.Cos(MathHelper.ToRadians(10.0f));
                        if (normalDot > minimumNormalDot)
                        {
                            // Figure out current position in heightmap
                            float xCoord = (float)x / terrainWidth;
                            float yCoord = (float)y / terrainLength;
                            float gridValue = treeDensity[(int)(xCoord * treeMap.Width), (int)(yCoord * treeMap.Height)];
                            float treeCount; // number of trees to place here

                            // Red values are 0..255, so any value above 100 places one tree and
                            // 100 or less none; e.g. 180 gives one tree and 90 none.
                            if (gridValue > 350)
                            {
                                treeCount = 2; // High tree density
                            }
                            else if (gridValue > 250)
                            {
                                treeCount = 1; // Medium tree density
                            }
                            else if (gridValue > 100)
                            {
                                treeCount = 1; // Low tree density
                            }
                            else
                            {
                                treeCount = 0; // No tree
                            }

                            for (int currentTree = 0; currentTree < treeCount; currentTree++)
                            {
                                // Each tree is shifted by up to 0.999 toward -X and -Z from its
                                // grid point, with Y taken from that grid point's height.
                                float treeXfuzz = rand.Next(1000) / 1000.0f;
                                float treeYfuzz = rand.Next(1000) / 1000.0f;
                                Vector3 currentTreePosition = new Vector3(x - treeXfuzz, 0, -y - treeYfuzz);
                                currentTreePosition.Y = heightData[x, y];
                                treeList.Add(currentTreePosition);
                            }
                        }
                    }
                }
            }
            #endregion
            return treeList;
        }

        ///<summary>
        ///Generates perlin noise textures for sky.
        ///</summary>
        private void GeneratePerlinNoise(float time)
        {
            // Renders the clouds into their own target, which Draw does before clearing the back
            // buffer.
            grDevice.SetRenderTarget(0, cloudsRenderTarget);
            grDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            effect.CurrentTechnique = effect.Techniques["PerlinNoise"];
            effect.Parameters["xTexture"].SetValue(cloudStaticMap);
            // Overcast factor 1.10, passed to the PerlinNoise technique.
            effect.Parameters["xOvercast"].SetValue(1.10f);

            // Render the skyplane with the noisemap
            effect.Parameters["xTime"].SetValue(time / 1000.0f);
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                grDevice.VertexDeclaration = fullScreenVertexDeclaration;
                // Two-triangle strip over the four full-screen corners.
                grDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, fullScreenVertices, 0, 2);
                pass.End();
            }
            effect.End();

            grDevice.SetRenderTarget(0, null);
            // The rendered clouds replace cloudMap, which the next DrawSkyDome call uses.
            cloudMap = cloudsRenderTarget.GetTexture();
        }

        /// <summary>
        /// Method that creates the static noise.
        /// </summary>
        ///<param name="resolution">The resolution at which to create noise.</param>
        private Texture2D CreateStaticMap(int resolution)
        {
            // Each texel gets a random red value from 0 to 0.999 with zero green and blue; e.g.
            // resolution 32 fills 1024 texels.
            Random rand = new Random();
            Color[] imageData = new Color[resolution * resolution];
            for (int x = 0; x < resolution; x++)
            {
                for (int y = 0; y < resolution; y++)
                {
                    imageData[x + y * resolution] =
                    new Color(new Vector3(rand.Next(1000) / 1000.0f, 0, 0));
                }
            }
            // One mip level in the Color format, matching the Color[] data set below.
            Texture2D image = new Texture2D(grDevice, resolution, resolution, 1, TextureUsage.None,
            SurfaceFormat.Color);
            image.SetData(imageData);
            return image;
        }
        /// <summary>
        /// Method for creating the fullscreen vertices for perlin noise
        /// </summary>
        /// <returns></returns>
        private VertexPositionTexture[] SetUpFullscreenVertices()
        {
            // Corners are in clip space, -1 to 1, so the quad needs no matrices; texture V is 1 at
            // the top and 0 at the bottom.
            VertexPositionTexture[] vertices = new VertexPositionTexture[4];

            vertices[0] = new VertexPositionTexture(
            new Vector3(-1, 1, 0),
            new Vector2(0, 1));
            vertices[1] = new VertexPositionTexture(
            new Vector3(1, 1, 0),
            new Vector2(1, 1));
            vertices[2] = new VertexPositionTexture(
            new Vector3(-1, -1, 0),
            new Vector2(0, 0));
            vertices[3] = new VertexPositionTexture(
            new Vector3(1, -1, 0),
            new Vector2(1, 0));

            return vertices;
        }
        #endregion // Draw

        #region Methods

        /// <summary>
        /// Returns min up to max - 1, since NextDouble is below 1; e.g. (135, 225) gives 135 to
        /// 224.
        /// </summary>
        public static int RandomBetween(int min, int max) {
            return min + (int)(random.NextDouble() * (max - min));
        }

        /// <summary>
        /// Includes both ends because Next's upper bound is exclusive; e.g. (1, 10) gives 1 to 10.
        /// </summary>
        public static int RandomNumber(int min, int max)
        {
            return random.Next(min, max + 1);
        }
        /// <summary>
        /// First() throws if no component of type T is registered with the game.
        /// </summary>
        private T FindComponent<T>()
        {
            return ScreenManager.Game.Components.OfType<T>().First();
        }

        /// <summary>
        /// Sets default lighting and the current view and projection on every BasicEffect of the
        /// model, then returns its absolute bone transforms for the caller to combine with a world
        /// matrix.
        /// </summary>
        private Matrix[] SetupEffectDefaults(Model myModel)
        {
            Matrix[] absoluteTransforms = new Matrix[myModel.Bones.Count];
            myModel.CopyAbsoluteBoneTransformsTo(absoluteTransforms);
            foreach (ModelMesh mesh in myModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.Projection = projectionMatrix;
                    effect.View = viewMatrix;
                }
            }
            return absoluteTransforms;
        }

        #region HighScores

        /// <summary>
        /// Shared generator for the static helpers, created once when the class is first used and
        /// not reseeded per screen.
        /// </summary>
        static Random random = new Random();


        /// <summary>
        /// Parallel arrays: entry i is PlayerName[i], Score[i], World[i] and GameType[i], and Count
        /// is the table length; XmlSerializer writes the public fields.
        /// </summary>
        [Serializable]
        public struct HighScoreData
        {
            public string[] PlayerName;
            public int[] Score;
            public int[] World;
            public int[] GameType;

            public int Count;

            /// <summary>
            /// Allocates all four arrays at the same length so every index is valid in each.
            /// </summary>
            public HighScoreData(int count)
            {
                PlayerName = new string[count];
                Score = new int[count];
                World = new int[count];
                GameType = new int[count];
                Count = count;
            }

        }

        /// <summary>
        /// FileMode.Create replaces any existing file, so the whole table is written each time.
        /// </summary>
        public static void SaveHighScores(HighScoreData data, string filename) {
            string fullPath = Path.Combine(StorageContainer.TitleLocation, filename);

            // Open the file, creating it if necessary
            using (FileStream stream = File.Open(fullPath, FileMode.Create))
            {
                // Create a serializer and use it to write the high scores.
                XmlSerializer serializer = new XmlSerializer(typeof(HighScoreData));
                // The using block closes the file even if serialization throws.
                serializer.Serialize(stream, data);
            }
        }


        /// <summary>
        /// Reads the whole table back with the same serializer type used for saving.
        /// </summary>
        public static HighScoreData LoadHighScores(string filename) {

            // Find the path to save high scores

            string fullPath = Path.Combine(StorageContainer.TitleLocation, filename);

   

            // Open the high scores file
            using (FileStream stream = File.Open(fullPath, FileMode.OpenOrCreate, FileAccess.Read))
            {
                // Read from the stream using the serializer to create our
                // high score data object
                XmlSerializer serializer = new XmlSerializer(typeof(HighScoreData));
                HighScoreData data = (HighScoreData)serializer.Deserialize(stream);
                return data;
            }
        }

  
        /// <summary>
        /// Writes a 15-entry default table only if no file exists: five entries for each of game
        /// types 1, 2 and 3, in that order, all in world 1. SaveHighScore depends on each type's
        /// entries being contiguous like this.
        /// </summary>
        public void InitializeHighScores() {
            // Find the path to save high scores
            string fullPath = Path.Combine(StorageContainer.TitleLocation, HighScoresFilename);

            // Create a new high score structure if there isn't one.
            if (!File.Exists(fullPath))
            {
                // Fifteen entries: indices 0 to 4 for type 1, 5 to 9 for type 2 and 10 to 14 for
                // type 3.
                HighScoreData data = new HighScoreData(15);

                // A default list of high scores to use if none are currently saved
                data.PlayerName[0] = "Dalrerix";
                data.Score[0] = 7080;
                data.World[0] = 1;
                data.GameType[0] = 1;
                data.PlayerName[1] = "Telvetro";
                data.Score[1] = 5070;
                data.World[1] = 1;
                data.GameType[1] = 1;
                data.PlayerName[2] = "Zalnezo";
                data.Score[2] = 3020;
                data.World[2] = 1;
                data.GameType[2] = 1;
                data.PlayerName[3] = "Rowan";
                data.Score[3] = 1590;
                data.World[3] = 1;
                data.GameType[3] = 1;
                data.PlayerName[4] = "Jalrano";
                data.Score[4] = 1060;
                data.World[4] = 1;
                data.GameType[4] = 1;
                data.PlayerName[5] = "Dalrerix";
                data.Score[5] = 7080;
                data.World[5] = 1;
                data.GameType[5] = 2;
                data.PlayerName[6] = "Telvetro";
                data.Score[6] = 5070;
                data.World[6] = 1;
                data.GameType[6] = 2;
                data.PlayerName[7] = "Zalnezo";
                data.Score[7] = 3020;
                data.World[7] = 1;
                data.GameType[7] = 2;
                data.PlayerName[8] = "Rowan";
                data.Score[8] = 1590;
                data.World[8] = 1;
                data.GameType[8] = 2;
                data.PlayerName[9] = "Jalrano";
                data.Score[9] = 1060;
                data.World[9] = 1;
                data.GameType[9] = 2;
                data.PlayerName[10] = "Dalrerix";
                data.Score[10] = 240;
                data.World[10] = 1;
                data.GameType[10] = 3;
                data.PlayerName[11] = "Telvetro";
                data.Score[11] = 300;
                data.World[11] = 1;
                data.GameType[11] = 3;
                data.PlayerName[12] = "Zalnezo";
                data.Score[12] = 360;
                data.World[12] = 1;
                data.GameType[12] = 3;
                data.PlayerName[13] = "Rowan";
                data.Score[13] = 420;
                data.World[13] = 1;
                data.GameType[13] = 3;
                data.PlayerName[14] = "Jalrano";
                data.Score[14] = 480;
                data.World[14] = 1;
                data.GameType[14] = 3;
                SaveHighScores(data, HighScoresFilename);
            }
        }

        /// <summary>
        /// Finds the first entry of the same game type that the new score beats; type 2 counts
        /// lower as better and the other types higher. Nothing is written when no entry is beaten.
        /// </summary>
        private void SaveHighScore(string playerName, int score, int world, int gameType)
        {
            // Load the current high scores
            HighScoreData data = LoadHighScores(HighScoresFilename);

            // Check to see if the new score should be in the high score table
            int scoreIndex = -1;
            // Entries of other game types are skipped, so the search only ranks against the same
            // mode.
            for (int i = 0; i < data.Count; i++)
            {
                if (data.GameType[i] == gameType)
                {
                    //Game type 2 is better with a lower score, the other game types with a higher score
                    if (gameType == 2)
                    {
                        if (score < data.Score[i])
                        {
                            scoreIndex = i;
                            break;
                        }
                    }
                    else
                    {
                        if (score > data.Score[i])
                        {
                            scoreIndex = i;
                            break;
                        }
                    }
                }
            }

            // Shifts same-type entries after the slot down by one, dropping the last of that type,
            // then writes the new entry. E.g. a type-1 score landing at index 2: entries 5 to 14
            // belong to other types and are skipped, 3 moves to 4 and 2 to 3, and the old entry at
            // 4 falls off.
            if (scoreIndex > -1)
            {
                // Insert the new score
                for (int i = data.Count - 1; i > scoreIndex; i--)
                {
                    if (data.GameType[i] == gameType)
                    {
                        data.PlayerName[i] = data.PlayerName[i - 1];
                        data.Score[i] = data.Score[i - 1];
                        data.World[i] = data.World[i - 1];
                        data.GameType[i] = data.GameType[i - 1];
                    }
                }
                // The new entry takes the freed slot with all four fields, and the table is saved
                // straight after.
                data.PlayerName[scoreIndex] = playerName;
                data.Score[scoreIndex] = score;
                data.World[scoreIndex] = world;
                data.GameType[scoreIndex] = gameType;
                // Save the new high scores
                SaveHighScores(data, HighScoresFilename);
            }
        }
        #endregion
        #endregion // Methods

    }
}
