/*
 * Holds one player's craft state and draws it as one of 24 preloaded models, chosen by vehicle
 * type and color. The constructor loads every model up front, so Draw only picks among loaded
 * references. Reset returns the craft to StartPosition with an identity orientation and zero
 * speed. Update then rebuilds the world matrix from Direction, Up, the right axis and Position.
 * Draw does not read that matrix: it renders with the scale, rotate and position matrices the
 * caller passes, plus view and projection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace RadRiverRun
{
    public class WaterCraft
    {
        #region field variables
        // player power ups
        bool bluePower;
        bool greenPower;
        bool yellowPower;
        bool redPower;

        // waycraft and player positions
        public Vector3 Position;
        public Vector3 StartPosition;
        public Vector3 Direction;
        /// <summary>
        /// This class only sets CurrentDirection and Rotation, to identity in Reset. Direction is
        /// the vector that reaches the world matrix.
        /// </summary>
        public Quaternion CurrentDirection;
        public Quaternion Rotation;
        /// <summary>
        /// Speed value that this class only clears to zero in Reset; any change to it is left to
        /// callers.
        /// </summary>
        public float Accel;

        // player booleans
        bool isTagged;
        bool justTagged;
        bool isInGame;
        bool isBouncing;
        bool isColliding;
        bool isCrashing;

        // movement of the waycraft
        Color color;
        /// <summary>
        /// Selects the model family in Draw: 1 inner tube, 2 wooden raft, 3 leaf, 4 flip-flop, 5
        /// kayak, 6 rubber raft.
        /// </summary>
        int vehicleType;
        public Vector3 Up;
        /// <summary>
        /// Private, exposed read-only and assigned only in Reset, so it stays Vector3.Right after a
        /// reset even when Direction or Up are changed from outside.
        /// </summary>
        Vector3 right;
        public float Yaw;

        // matrix for waycraft
        Matrix world;

        // waycraft models
        Model blueTube;
        Model greenTube;
        Model yellowTube;
        Model redTube;

        Model blueLeaf;
        Model greenLeaf;
        Model yellowLeaf;
        Model redLeaf;

        Model blueRaft;
        Model greenRaft;
        Model yellowRaft;
        Model redRaft;

        Model blueFlip;
        Model greenFlip;
        Model yellowFlip;
        Model redFlip;

        Model blueKayak;
        Model greenKayak;
        Model yellowKayak;
        Model redKayak;

        Model blueRubRaft;
        Model greenRubRaft;
        Model yellowRubRaft;
        Model redRubRaft;

        // current craft model
        Model currentCraftModel;

        #endregion

        #region properties
        // player power up properties
        public bool BluePower
        {
            get { return bluePower; }
            set { bluePower = value; }
        }
        public bool GreenPower
        {
            get { return greenPower; }
            set { greenPower = value; }
        }
        public bool YellowPower
        {
            get { return yellowPower; }
            set { yellowPower = value; }
        }
        public bool RedPower
        {
            get { return redPower; }
            set { redPower = value; }
        }

        // player property booleans
        public bool IsTagged
        {
            get { return isTagged; }
            set { isTagged = value; }
        }
        public bool JustTagged
        {
            get { return justTagged; }
            set { justTagged = value; }
        }
        public bool IsInGame
        {
            get { return isInGame; }
            set { isInGame = value; }
        }
        public bool IsBouncing
        {
            get { return isBouncing; }
            set { isBouncing = value; }
        }
        public bool IsColliding
        {
            get { return isColliding; }
            set { isColliding = value; }
        }
        public bool IsCrashing
        {
            get { return isCrashing; }
            set { isCrashing = value; }
        }

        // waycraft properties
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        public int VehicleType
        {
            get { return vehicleType; }
            set { vehicleType = value; }
        }
        public Vector3 Right
        {
            get { return right; }
        }

        // matrix property, needed to draw waycraft
        public Matrix World
        {
            // Only Update rebuilds this matrix, so it lags any move until Update runs. Before the
            // first Update it is the default all-zero matrix.
            get { return world; }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Loads all 24 models once, so a missing asset makes construction throw rather than Draw.
        /// ContentManager caches loaded assets, so crafts built from the same manager share model
        /// instances.
        /// </summary>
        public WaterCraft(ContentManager content)
        {
            blueTube = content.Load<Model>(@"Models\InnerTubes\Man_inTubeBlue");
            greenTube = content.Load<Model>(@"Models\InnerTubes\Man_inTubeGreen");
            yellowTube = content.Load<Model>(@"Models\InnerTubes\Man_inTubeYellow");
            redTube = content.Load<Model>(@"Models\InnerTubes\Man_inTubeRed");

            blueLeaf = content.Load<Model>(@"Models\Leaves\Man_On_Leaf_Blue");
            greenLeaf = content.Load<Model>(@"Models\Leaves\Man_On_Leaf_Green");
            yellowLeaf = content.Load<Model>(@"Models\Leaves\Man_On_Leaf_Yellow");
            redLeaf = content.Load<Model>(@"Models\Leaves\Man_On_Leaf_red");

            blueRaft = content.Load<Model>(@"Models\WoodRafts\Blue R");
            greenRaft = content.Load<Model>(@"Models\WoodRafts\Green R");
            yellowRaft = content.Load<Model>(@"Models\WoodRafts\yellow R");
            redRaft = content.Load<Model>(@"Models\WoodRafts\Red R");

            blueFlip = content.Load<Model>(@"Models\Shoes\FlipFlop_Blue");
            greenFlip = content.Load<Model>(@"Models\Shoes\FlipFlop_Green");
            yellowFlip = content.Load<Model>(@"Models\Shoes\Flipflop Yellow");
            redFlip = content.Load<Model>(@"Models\Shoes\FlipFlop_Red");

            blueKayak = content.Load<Model>(@"Models\Kayaks\Man_inSmall_kayak_Blue");
            greenKayak = content.Load<Model>(@"Models\Kayaks\Man_inSmall_kayak_Green");
            yellowKayak = content.Load<Model>(@"Models\Kayaks\Man_inSmall_kayak_Yellow");
            redKayak = content.Load<Model>(@"Models\Kayaks\Man_inSmall_kayak_Red");

            blueRubRaft = content.Load<Model>(@"Models\RubberRafts\Man_RuberRaft_Blue");
            greenRubRaft = content.Load<Model>(@"Models\RubberRafts\Man_RuberRaft_Green");
            yellowRubRaft = content.Load<Model>(@"Models\RubberRafts\Man_RuberRaft_Yellow");
            redRubRaft = content.Load<Model>(@"Models\RubberRafts\Man_RuberRaft_Red");
        }
        #endregion

        #region methods
        /// <summary>
        /// StartPosition must be assigned before calling, because Position is copied from it. The
        /// forward, up and right vectors set here are orthonormal, which gives Update a rotation
        /// without skew.
        /// </summary>
        public void Reset()
        {
            // moves the new creafs to the correct vectors and resets speed and yaw
            Position = StartPosition;
            CurrentDirection = Quaternion.Identity;
            Direction = Vector3.Forward;
            Up = Vector3.Up;
            right = Vector3.Right;
            Rotation = Quaternion.Identity;
            Accel = 0.0f;
            Yaw = 0.0f;
        }

        /// <summary>
        /// Call this after Reset and after changing Position, Direction or Up so that World
        /// reflects them.
        /// </summary>
        public void Update()
        {
            // sets the vehicle color and type
            Color = color;
            VehicleType = vehicleType;

            // matrix to draw textures waycraft and direction vector
            world = Matrix.Identity;

            // XNA's Forward setter stores the negated vector in the third row. With Direction =
            // Vector3.Forward (0,0,-1) the row becomes (0,0,1), just as in an identity matrix.
            world.Forward = Direction;
            world.Up = Up;
            world.Right = right;
            world.Translation = Position;
        }

        /// <summary>
        /// scale * rotate * position applies scale first, then rotation, then translation under
        /// XNA's row-vector convention. For example, a scale of 2 with a translation of (10,0,0)
        /// moves the model 10 units, not 20.
        /// </summary>
        public void Draw(Matrix scale, Matrix rotate, Matrix position, Matrix view, Matrix projection)
        {
            // sets the vehicle type and meterial color
            currentCraftModel = blueTube;
            // Each block tests one type value, so at most one family applies. Color equality
            // compares all four channels, so a blue with a different alpha falls back to the
            // default.
            if (VehicleType == 1)
            {
                if (color == Color.Blue)
                {
                    currentCraftModel = blueTube;
                }
                else if (color == Color.Green)
                {
                    currentCraftModel = greenTube;
                }
                else if (color == Color.Yellow)
                {
                    currentCraftModel = yellowTube;
                }
                else if (color == Color.Red)
                {
                    currentCraftModel = redTube;
                }
            }
            if (VehicleType == 2)
            {
                if (color == Color.Blue)
                {
                    currentCraftModel = blueRaft;
                }
                else if (color == Color.Green)
                {
                    currentCraftModel = greenRaft;
                }
                else if (color == Color.Yellow)
                {
                    currentCraftModel = yellowRaft;
                }
                else if (color == Color.Red)
                {
                    currentCraftModel = redRaft;
                }
            }
            if (VehicleType == 3)
            {
                if (color == Color.Blue)
                {
                    currentCraftModel = blueLeaf;
                }
                else if (color == Color.Green)
                {
                    currentCraftModel = greenLeaf;
                }
                else if (color == Color.Yellow)
                {
                    currentCraftModel = yellowLeaf;
                }
                else if (color == Color.Red)
                {
                    currentCraftModel = redLeaf;
                }
            }
            if (VehicleType == 4)
            {
                if (color == Color.Blue)
                {
                    currentCraftModel = blueFlip;
                }
                else if (color == Color.Green)
                {
                    currentCraftModel = greenFlip;
                }
                else if (color == Color.Yellow)
                {
                    currentCraftModel = yellowFlip;
                }
                else if (color == Color.Red)
                {
                    currentCraftModel = redFlip;
                }
            }
            if (VehicleType == 5)
            {
                if (color == Color.Blue)
                {
                    currentCraftModel = blueKayak;
                }
                else if (color == Color.Green)
                {
                    currentCraftModel = greenKayak;
                }
                else if (color == Color.Yellow)
                {
                    currentCraftModel = yellowKayak;
                }
                else if (color == Color.Red)
                {
                    currentCraftModel = redKayak;
                }
            }
            if (VehicleType == 6)
            {
                if (color == Color.Blue)
                {
                    currentCraftModel = blueRubRaft;
                }
                else if (color == Color.Green)
                {
                    currentCraftModel = greenRubRaft;
                }
                else if (color == Color.Yellow)
                {
                    currentCraftModel = yellowRubRaft;
                }
                else if (color == Color.Red)
                {
                    currentCraftModel = redRubRaft;
                }
            }

            // copies the bone matrixes into a matrix array
            Model waterCraft = currentCraftModel;
            // One slot per bone lets each mesh index its parent bone's transform directly.
            Matrix[] transforms = new Matrix[waterCraft.Bones.Count];
            // Absolute transforms fold in every ancestor bone, so meshes nested under other bones
            // are drawn in place.
            waterCraft.CopyAbsoluteBoneTransformsTo(transforms);
            // draws the waycraft and its parts
            foreach (ModelMesh mesh in waterCraft.Meshes)
            {
                // The foreach casts each effect to BasicEffect, so a mesh built with another
                // effect type throws InvalidCastException here.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // Lighting and matrices are reapplied on every call because the effects belong
                    // to a model that other crafts may share, and those crafts overwrite the
                    // settings when they draw.
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;
                    // The bone transform comes first, so each mesh is placed within the model
                    // before the whole model is scaled, rotated and moved.
                    effect.World = transforms[mesh.ParentBone.Index] * (scale * rotate * position);
                    effect.View = view;
                    effect.Projection = projection;
                    // White specular gives full-strength highlights under the per-pixel lighting
                    // enabled above.
                    effect.SpecularColor = Vector3.One;
                }
                // Draw the mesh, using the effects set above.
                mesh.Draw();
            }
        }
        #endregion
    }
}
