/*
 * Serves as the abstract base for UI panels, with empty LoadContent, SetPositions, Update and Draw
 * hooks for subclasses to override. The sprite batch, screen size and pointer position are read
 * from CoreGame and InputManager on every access, so all panels see the same current values. Exit
 * raises OnExitPanel. Static helpers test whether a point lies inside a rectangle or a texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;

namespace SanguoSeason.GamePanels
{
    public abstract class Panel
    {        
        protected SpriteBatch sprite
        {
            get { return CoreGame.Current.spriteBatch; }
        }

        protected static int SWidth
        {
            get { return InputManager.SWidth; }
        }

        protected static int SHeight
        {
            get { return InputManager.SHeight; }
        }

        protected static int poX
        {
            get { return InputManager.PoX; }
        }

        protected static int poY
        {
            get { return InputManager.PoY; }
        }

        public bool Visible = true;

        public bool Enable = true;

        public event EventHandler OnExitPanel;

        protected float aoe = 1;


        public Panel()
        {
        }



        #region Base Class

        public virtual void LoadContent()
        {
        }


        public virtual void SetPositions()
        {
        }

        public virtual void SetPositions(Vector2 pos)
        {            
        }


        public virtual void Update(Vector2 pos, float gameTime)
        {
        }


        public virtual void Draw()
        {
        }

        #endregion


        public virtual void Exit()
        {
            // With no subscribers the event is null, so the check prevents a
            // NullReferenceException; handlers receive null as their EventArgs.
            if (OnExitPanel != null)
                OnExitPanel.Invoke(this, null);
        }


        #region Texture Helper

        public static bool IsInTexture(int poX, int poY, Vector2 position, int width, int height)
        {
            // All four edges count as inside, so a rectangle at X 10 with width 20 accepts X
            // values 10 through 30, which is 21 pixels.
            if (position.X <= poX && poX <= position.X + width
                  && position.Y <= poY && poY <= position.Y + height)
                return true;
            return false;
        }


        public static bool IsInTexture(int poX, int poY, Vector2 texPos, Texture2D tex)
        {
            // Uses the texture's unscaled pixel size, so this only matches a texture drawn at
            // scale 1.
            return IsInTexture(poX, poY, texPos, tex.Width, tex.Height);
        }

        #endregion

    }
}
