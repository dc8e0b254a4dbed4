/*
 * Shows a chapter title card made of a dimmed backdrop, a Start image, an act name and a chapter
 * line, each placed per resolution. Update fades it in over one second and plays the message sound
 * halfway through. After the fade-in, any tap or back press accepts the card and starts a
 * one-second fade-out. When the fade-out ends, the card clears itself and the season task panel
 * from CityViewScreen if that screen exists, otherwise from MainGameScreen, then raises
 * AfterExiting.
 */
using System;






using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Media;

using Microsoft.Xna.Framework.Input.Touch;

using SanguoSeason.GameManager;

using SanguoSeason.Tools;



namespace SanguoSeason.GamePanels

{
    public class SeasonActPanel : Panel

    {

        int? AutoCloseInSeconds;



        /// <summary>
        /// Where the act name is drawn, moved left for longer names.
        /// </summary>
        Vector2 actPos;



        String Act;

        String Chapter;

        Vector2 Position;





        /// <summary>
        /// True until the sound has played once; it also gates the Page cache clear that goes with
        /// it.
        /// </summary>
        bool Sound = true;



        Rectangle fadeScreenDestination = new Rectangle(0, 0, SWidth, SHeight);

        Color color = Color.White;



        /// <summary>
        /// Seconds since the first update; the first second is the fade-in and input is ignored
        /// until it ends.
        /// </summary>
        float entryTime;

        /// <summary>
        /// Seconds into the fade-out, capped at 1.
        /// </summary>
        float exitTime;



        /// <summary>
        /// Time of the last accepted press, used to drop presses that follow too quickly.
        /// </summary>
        public DateTime? LastClickTime;



        public SeasonActPanel(String act, String chapter, int? autoCloseInSeconds = null, bool sound = true)

        {

            // extPos offsets the text and startPos places the Start image. 1136*640 moves both 73
            // right, while the fallback moves only the text, by (112,138).
            if (GameManager.Session.Resolution == "800*480")

            {



                extPos = Vector2.Zero;

                startPos = SeasonTools.ComputeCenterBasePosition(

                    new Vector2(436, 188), true, false);

            }

            else if (GameManager.Session.Resolution == "960*640")

            {

                extPos = Vector2.Zero;

                startPos = SeasonTools.ComputeCenterBasePosition(

                    new Vector2(436, 188), true, false);

            }

            else if (GameManager.Session.Resolution == "1136*640")

            {

                extPos = new Vector2(73, 0);
                startPos = SeasonTools.ComputeCenterBasePosition(
                    new Vector2(436, 188), true, false) + extPos;

            }
            else 
            {
                extPos = new Vector2(112, 138);
                startPos = SeasonTools.ComputeCenterBasePosition(
                    new Vector2(436, 188), true, false); 
            }
            Act = act;

            Chapter = chapter;
            Sound = sound;

            this.aoe = 0f;

            if (autoCloseInSeconds == null)

                AutoCloseInSeconds = 8;



            // Longer act names start further left: up to 8 characters at x 232, 9 at 209.5, 10 or
            // more at 187, all plus extPos. On 1136*640 an 8-character name starts at 305.
            if (act.Length <= 8)

            {

                actPos = extPos + new Vector2(232, 175);

            }

            else if (act.Length <= 9)

            {

                actPos = extPos + new Vector2(232 - 22.5f, 175);

            }

            else

            {

                actPos = extPos + new Vector2(232 - 45, 175);

            }



            SetPositions();



        }

        public event EventHandler<EventArgs> Accepted;
        public event EventHandler<EventArgs> Cancelled;

        public event EventHandler Exiting;

        public event EventHandler Opening;

        public event EventHandler AfterExiting;

        /// <summary>
        /// Unlike PopUpPanel, always removes the handlers after running them, so they fire at most
        /// once.
        /// </summary>
        public void RaiseAcceptedEvent()
        {
            if(Accepted!=null)
            {
                Accepted(null, null);
                Accepted = null;
            }
        }

        public void ClearEvent()
        {
            Accepted = null;
            Cancelled = null;
        }

        public bool isExiting = false;

        Vector2 extPos;
        Vector2 startPos;
        /// <summary>

        /// 对象摆放

        /// </summary>

        public override void SetPositions()

        {

            // Always centers the 539x412 box in the 800x480 layout, raised 10, whatever the
            // resolution.
            Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(800, 480), 

                new Vector2(539, 412)) + new Vector2(0, -10);

        }



        public override void Update(Vector2 pos, float gameTime)

        {

            entryTime += gameTime;

            if (entryTime < 1.0f)

            {

                aoe = entryTime;

                // Once, just after 0.5 s, clears the Page cache and plays the sound; with sound
                // false, neither happens.
                if (entryTime> 0.5f && Sound)

                {
                    Sound = false;
                    CacheManager.Clear(CacheType.Page);
                    SeasonBase.Current.PlayEffect("Sound\\Message");
                }

            }

            else

            {

                aoe = 1.0f;

            }

            if (isExiting)

            {

                exitTime += gameTime;

                // The fade-out lasts one second with aoe = 1 - exitTime, so at 0.3 s aoe is 0.7.
                if (exitTime >= 1.00f)

                {

                    exitTime = 1.00f;

                    // CityViewScreen is used whenever it has a Current instance; otherwise
                    // MainGameScreen.Current must be non-null here.
                    if (GameScreens.CityView.CityViewScreen.Current != null)

                    {

                        GameScreens.CityView.CityViewScreen.Current.seasonActPanel = null;
                        GameScreens.CityView.CityViewScreen.Current.seasonTaskPanel = null;

                    }

                    else

                    {

                        GameScreens.MainGameScreen.Current.SelectTargetType = GameScreens.SelectTargetType.None;

                        GameScreens.MainGameScreen.Current.SeasonActPanel = null;

                    }



                    if (AfterExiting != null)
                    {

                        AfterExiting(null, null);

                    }

                }

                aoe = 1.0f - exitTime;

            }



            if (entryTime >= 1.0f)

            {

                // Any press anywhere closes the card; there is no hit box.
                if (InputManager.IsPressed || InputManager.IsBackPressed)

                {

                    // The first press always goes through; later ones within 0.3 s (0.2 in debug
                    // mode) end Update early.
                    if (LastClickTime == null)

                    {

                        LastClickTime = DateTime.Now;

                    }

                    else

                    {

                        var td = DateTime.Now - LastClickTime.Value;

                        if (td.TotalSeconds < (SeasonBase.Current.DebugMode ? 0.2 : 0.3))

                            return;

                        else LastClickTime = DateTime.Now;

                    }
                   
                        // isExiting is not checked, so a later press past the debounce restarts
                        // the fade-out at zero and raises Exiting again, while Accepted handlers
                        // run only the first time.
                        RaiseAcceptedEvent();
                        isExiting = true;
                        exitTime = 0;

                        if (Exiting != null)

                        {

                            Exiting(this, EventArgs.Empty);

                        }

                }

            }

        }



        public override void Draw()

        {

            GameManager.CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * 0.35f * aoe);

            GameManager.CacheManager.Draw("Share\\Start", startPos, Color.White * aoe);

            GameManager.CacheManager.DrawString(

               CoreGame.Current.LightAncientL,

                   Act, actPos, GameManager.SeasonColor.DarkOrange * aoe,

                   0, Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false, false);

            GameManager.CacheManager.DrawString(

               CoreGame.Current.LightAncient,

                   Chapter, extPos + new Vector2(208, 270), GameManager.SeasonColor.DarkBlue * aoe,

                   0, Vector2.Zero, 1.1f, SpriteEffects.None, 0f, false, false);

        }

    }

}
