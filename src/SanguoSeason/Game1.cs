using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SanguoSeason.GameManager;


namespace SanguoSeason
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public CoreGame coreGame;

        public Game1()
        {
            // Set before CoreGame is built, so anything reading SeasonBase.Game1 during that
            // construction already sees this instance.
            SeasonBase.Game1 = this;
            // The game's ContentManager is passed in so CoreGame loads its assets through the same
            // manager the framework owns.
            coreGame = new CoreGame(Content);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Runs before base.Initialize, which in turn triggers LoadContent, so CoreGame is set
            // up before any content is loaded.
            coreGame.Init();
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // GraphicsDevice is ready here, unlike in the constructor.
            coreGame.LoadContent(GraphicsDevice);
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // CoreGame takes elapsed time as float seconds; at 60 frames per second this is about
            // 0.0167.
            coreGame.Update(Convert.ToSingle(gameTime.ElapsedGameTime.TotalSeconds));
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            coreGame.Draw();
            base.Draw(gameTime);
        }

        protected override void UnloadContent()
        {
        }
    }
}
