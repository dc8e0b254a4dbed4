/*
 * Keeps a list of GameScreen objects used as a stack whose last element is the top screen, and
 * drives their loading, per-frame update and drawing. Update refreshes InputManager, sends input
 * to one screen and updates the top one or two screens; Draw paints from the topmost opaque screen
 * upward. AddScreen and InsertScreen attach this manager to a screen, and RemoveScreen unloads a
 * screen before dropping it.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SanguoSeason.GameScreens;

namespace SanguoSeason.GameManager {
    public class ScreenManager {
        private object lockObject = new object();
        private List<GameScreen> screen = new List<GameScreen>();

        /// <summary>
        /// The lock covers only reading or replacing the list reference, not the enumeration or
        /// Add/Remove calls made on the returned list.
        /// </summary>
        public List<GameScreen> Screens {
            get {
                lock (lockObject) {
                    return screen;
                }
            }
            set {
                lock (lockObject) {
                    screen = value;
                }
            }
        }
        
        
        public ScreenManager() {
        }
		
        protected void LoadContent() {
            foreach (GameScreen gs in Screens)
                gs.LoadContent();
        }

        protected void UnloadContent() {
            foreach (GameScreen gs in Screens)
                gs.UnloadContent();
        }

        public void Update(float gameTime) {
            InputManager.Update(gameTime);

            if (Screens.Count > 0) {
                GameScreen curScreen = Screens[Screens.Count - 1];

                // A hidden top screen passes input to the one beneath it; a single screen keeps
                // its input.
                if (curScreen.ScreenState == ScreenState.Hidden && Screens.Count > 1) {
                    curScreen = Screens[Screens.Count - 2];
                }

                // update the next screen and the rest above it              
                if (Season.IsActive) {
                    curScreen.HandleInput(this, gameTime);
                }
                // With a popup on top and at least two screens, updating starts one lower; e.g.
                // with 3 screens and a popup at index 2, indices 1 and 2 are updated.
                int index = Screens.Count - 1;
                if (index > 0 && Screens[index] != null && Screens[index].IsPopup) {
                    index--;
                }
                for (int i = index; i <= Screens.Count - 1; i++) {
                    if (i >= 0 && i <= Screens.Count - 1) {
                        // isTop is true for every screen except the last, so of two updated
                        // screens the lower gets true and the top gets false.
                        bool isTop = i != Screens.Count - 1;
                        if (Screens[i] != null)
                            Screens[i].Update(gameTime, false, isTop);
                    }
                }
            }
        }

        public void Draw() {
            // While takePicture is set, only the first MainGameScreen in the list is drawn.
            if (CoreGame.Current.takePicture == true) {
                GameScreen sc = Screens.FirstOrDefault(scs => scs is MainGameScreen);
                if (sc != null) {
                    sc.Draw();
                }
                return;
            }

            // Scans down from the top for the first screen that is not null, not a popup, and not
            // in the Unload or TransitionOff state; drawing starts there. If none qualifies, index
            // stays 0 and every screen is drawn.
            if (Screens != null && Screens.Count > 0)
            {
                int index = 0; 
                for (int i = Screens.Count - 1; i >= 0 ; i--) {
                    var item = Screens[i];
                    if (item != null &&
                        !item.IsPopup &&
                        item.ScreenState != ScreenState.Unload &&
                        item.ScreenState != ScreenState.TransitionOff) {
                        index = i;
                        break;
                    }
                }

                for (int i = index; i <= Screens.Count - 1;i++) {
                    if (Screens[i] != null && Screens[i].ScreenState != ScreenState.Hidden)
                        Screens[i].Draw();
                }
            }
        }

        /// <summary>
        /// Unlike AddScreen, this loads no content and leaves InputManager.PoX and PoY alone; index
        /// must lie between 0 and Count.
        /// </summary>
        public void InsertScreen(GameScreen screen, int index) {
            screen.ScreenManager = this;
            screen.IsExiting = false;

            Screens.Insert(index, screen);
        }
        public void AddScreen(GameScreen screen) {
            AddScreen(screen, true);
        }

        public void AddScreen(GameScreen screen, 
			bool loadContent) 
			{//加载画面
            InputManager.PoX = InputManager.PoY = 0;

            screen.ScreenManager = this;
            screen.IsExiting = false;

            if (loadContent) {
                screen.LoadContent();
            }

            Screens.Add(screen);
        }

        public void RemoveScreen(GameScreen screen) {
            screen.UnloadContent();
            Screens.Remove(screen);
        }

        /// <summary>
        /// With no screens this indexes -1 and throws.
        /// </summary>
        public GameScreen CurrentScreen {
            get { return Screens[Screens.Count - 1]; }
        }
        
    }
}
