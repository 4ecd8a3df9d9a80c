// Stand-in for XNA Game Studio 3.1's component types (Microsoft.Xna.Framework): IGameComponent,
// IUpdateable, IDrawable, GameComponent, DrawableGameComponent and GameComponentCollection.
// Leaves out update/draw order, the Enabled/Visible changed events, disposal and the collection's events.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>A component the game initialises.</summary>
    public interface IGameComponent
    {
        void Initialize();
    }

    /// <summary>Something updated once a frame.</summary>
    public interface IUpdateable
    {
        void Update(GameTime gameTime);
    }

    /// <summary>Something drawn once a frame.</summary>
    public interface IDrawable
    {
        void Draw(GameTime gameTime);
    }

    /// <summary>A component that the game updates while Enabled.</summary>
    public class GameComponent : IGameComponent, IUpdateable
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }

        public bool Enabled { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    /// <summary>A component that the game also draws while Visible; Initialize loads its content.</summary>
    public class DrawableGameComponent : GameComponent, IDrawable
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
            Visible = true;
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        public bool Visible { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>Lets the game unload the component's content when it stops.</summary>
        internal void Unload()
        {
            UnloadContent();
        }
    }

    /// <summary>The game's components, in the order added. A component added after the game has
    /// initialised its components is initialised at once.</summary>
    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        /// <summary>Set by the game once it has initialised its components.</summary>
        internal bool InitializeOnAdd;

        protected override void InsertItem(int index, IGameComponent item)
        {
            base.InsertItem(index, item);
            if (InitializeOnAdd)
            {
                item.Initialize();
            }
        }
    }
}
