/*
 * Shows a modal story dialog that steps through a list of messages, each with a speaker avatar and
 * name over a scene picture, and can offer two buttons on the last message. The constructor stores
 * the text and sets the panel invisible. Update fades it in over one second and advances the
 * message on a tap inside the panel or on a timer. Once the last message is passed it raises
 * Accepted and starts a half-second fade-out, after which it detaches itself from the screen
 * holding it, clears the temporary cache and raises AfterExiting. Draw renders every element with
 * the shared alpha aoe that Update computes.
 */
using System;


using System.Linq;


using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Media;

using Microsoft.Xna.Framework.Input.Touch;

using SanguoSeason.GameManager;

using SanguoSeason.Tools;



namespace SanguoSeason.GamePanels

{
    public class PopUpPanel : Panel

    {

        /// <summary>
        /// Index of the message now shown; it can run one past the last message while the panel
        /// fades out, which Draw clamps back.
        /// </summary>
        public int MessageIndex = 0;

        /// <summary>
        /// Holds each message after WordTools.SplitLineString, and Draw prints that stored form
        /// rather than the raw text.
        /// </summary>
        String[] Message;

        /// <summary>
        /// Parallel to Message by index; a null array or an empty entry is drawn as "Civilian".
        /// </summary>
        String[] Speaker;

        int? AutoCloseInSeconds;

        /// <summary>
        /// Seconds since the last timed advance; it is reset to 0 on every advance.
        /// </summary>
        float elapsedTime = 0;

        bool autoDispose;

        /// <summary>
        /// Speaker of a line no one in particular says; shown as a civilian.
        /// </summary>
        public const string AI = "Civilian";

        /// <summary>
        /// Static, so all panels share one instance and each new panel replaces it in its
        /// constructor.
        /// </summary>
        static AnimatedTexture pressTexture;



        /// <summary>

        /// 提示面板

        /// </summary>

        /// <param name="type">图片类型</param>

        /// <param name="messages">信息数组</param>

        /// <param name="speakers">武将说话数组</param>

        /// <param name="autoCloseInSeconds">自动释放秒数</param>

        /// <param name="buttons">按钮数组</param>

        public PopUpPanel(GameManager.ShowScenePicType type, String[] messages, String[] speakers, int? autoCloseInSeconds = null, string[] buttons = null)

            : this(messages, speakers, type.ToString(), autoCloseInSeconds, buttons, true)

        {

        }

        /// <summary>
        /// Same as the enum overload except that the scene name is given directly and every
        /// argument must be passed.
        /// </summary>
        public PopUpPanel(String type, String[] messages, String[] speakers, int? autoCloseInSeconds, string[] buttons)

            : this(messages, speakers, type.ToString(), autoCloseInSeconds, buttons, true)

        {



        }



        Vector2 Position;



        /// <summary>
        /// Covers SWidth by SHeight from the origin and is drawn behind the panel as a dimming
        /// layer.
        /// </summary>
        Rectangle fadeScreenDestination = new Rectangle(0, 0, SWidth, SHeight);

        Color color = Color.White;



        private String Scene;



        /// <summary>
        /// Created only when two or more button labels are given; when they exist, they replace
        /// tap-to-advance on the last message.
        /// </summary>
        public ButtonTexture btAccept, btCancel;

        /// <summary>
        /// When false, the accept button raises Accepted but keeps the handler and leaves the panel
        /// open.
        /// </summary>
        public bool ExitWhenAccepted = true;



        float entryTime;

        float exitTime;



        /// <summary>
        /// Time of the last accepted tap, used to ignore a second tap that comes too soon after it.
        /// </summary>
        public DateTime? LastClickTime;



        public event EventHandler<EventArgs> Accepted;
      
        public event EventHandler<EventArgs> Cancelled;

        public event EventHandler Exiting;

        public event EventHandler Opening;

        public event EventHandler AfterExiting;

        public GameScreens.MenuBaseScreen menuBase;



        /// <summary>
        /// Calls Accepted with a null sender and null args. With ExitWhenAccepted set, it then
        /// clears the handler, so a later call in the same or next Update does nothing.
        /// </summary>
        public void RaiseAcceptedEvent()
        {
            if (Accepted != null)
            {
                Accepted(null, null);
                if (ExitWhenAccepted)
                {
                    Accepted = null;
                }
            }
        }

        /// <summary>
        /// Set by a tap, the timer or Exit; from then on Update runs the fade-out and ignores
        /// input.
        /// </summary>
        public bool isExiting = false;

        /// <summary>
        /// Lets a caller keep the temporary cache when the fade-out ends; the timed close path
        /// clears it either way.
        /// </summary>
        public bool clearTempCache = true;

        /// <summary>

        /// 提示面板

        /// </summary>

        /// <param name="message">信息数组</param>

        /// <param name="speaker">武将说话数组</param>

        /// <param name="scene">场景(头像地址)</param>

        /// <param name="autoCloseInSeconds">自动释放秒数</param>

        /// <param name="buttons">按钮数组</param>

        public PopUpPanel(String[] message, String[] speaker, String scene,int? autoCloseInSeconds = null, string[] buttons = null,bool sound = true, bool autoDispose = false)

        {

            // Used in Draw as the file name under Avatars\Story, with ".jpg" appended.
            Scene = scene;

            // Starts fully transparent; Update raises it to 1 over the first second.
            this.aoe = 0f;

            Message = message.Select(me => WordTools.SplitLineString(me, 16)).ToArray();

            Speaker = speaker;

            AutoCloseInSeconds = autoCloseInSeconds;

            // Giving any auto-close time turns on the timer, even when autoDispose is false.
            this.autoDispose = autoDispose || autoCloseInSeconds != null;



            // A null auto-close means 8 seconds; it never stays null, so the auto-advance check in
            // Update always runs, though elapsedTime only counts for a panel given a time or
            // autoDispose.
            if (AutoCloseInSeconds == null)

                AutoCloseInSeconds = 8;



            // A single label creates no buttons, so the last message is then closed by a tap like
            // the others.
            if (buttons != null && buttons.Length > 1)

            {

                btAccept = new ButtonTexture("Share\\Button2", "Button2", new Vector2(155, 378))

                {

                    ViewText = buttons[0],

                    ViewTextPos = new Vector2(15, 00),

                    ViewTextColor1 = SeasonColor.ShadowBlack,

                    ViewTextColor2 = Color.White

                };

                btCancel = new ButtonTexture("Share\\Button2", "Button2", new Vector2(340, 378))

                {

                    ViewText = buttons[1],

                    ViewTextPos = new Vector2(15, 00),

                    ViewTextColor1 = SeasonColor.ShadowBlack,

                    ViewTextColor2 = Color.White

                };

            }

            if (sound)

                SeasonBase.Current.PlayEffect("Sound\\Message");



            // Must come after the fields are set, because Update and Draw place everything
            // relative to Position.
            SetPositions();

            pressTexture = new AnimatedTexture("Share\\PressAttention", "PressAttention", null, true, 5);

        }



        /// <summary>
        /// Removes only Accepted and Cancelled; Exiting, Opening and AfterExiting handlers remain
        /// attached.
        /// </summary>
        public void ClearEvent()

        {

            Accepted = null;

            Cancelled = null;

        }



        /// <summary>

        /// 对象摆放

        /// </summary>

        public override void SetPositions()

        {





            // Each branch takes the position SeasonTools.ComputerCenterPos gives for the 539 by
            // 412 panel inside a reference area chosen by the resolution string, then shifts it
            // vertically by -10 or +15.
            if (GameManager.Session.Resolution == "800*480")

            {

                Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(800, 480), new Vector2(539, 412)) + new Vector2(0, -10);

            }

            else if (GameManager.Session.Resolution == "960*640")

            {

                Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(800, 480), new Vector2(539, 412)) + new Vector2(0, 15);

            }

            else if (GameManager.Session.Resolution == "1136*640")

            {

                Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(935, 480), new Vector2(539, 412)) + new Vector2(0, 15);

            }

            else if(GameManager.Session.Resolution == "1024*768"||GameManager.Session.Resolution=="2048*1536")

            {

                Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(1024,768), new Vector2(539, 412)) + new Vector2(0, 15);

            }

            else

            {

                // Unlisted resolutions use the live InputManager size instead of a fixed reference
                // area.
                Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(InputManager.SWidth, InputManager.SHeight), new Vector2(539, 412)) + new Vector2(0, -10); 

            }

        }



        public override void Update(Vector2 pos, float gameTime)

        {

            // entryTime keeps growing after the fade-in, and input is only read once it reaches 1
            // second.
            entryTime += gameTime;

            if (entryTime < 1.0f)

            {

                aoe = entryTime;

            }

            else

            {

                aoe = 1.0f;

            }

            // Comes after the fade-in step, so during exit the fade-out value below replaces
            // whatever that step set.
            if (isExiting)

            {

                exitTime += gameTime;

                if (exitTime >= 0.50f)

                {

                    // Clamping holds aoe at exactly 0; for example, exitTime 0.25 gives aoe 0.5,
                    // and 0.5 gives 0.
                    exitTime = 0.50f;

                    // Clears the PopUpPanel of the first screen in this chain that is current and
                    // holds any panel. The chain ends with menuBase and then the top screen of the
                    // ScreenManager when it is a MenuBaseScreen.
                    if (GameScreens.GameMenuScreen.Current != null

                        && GameScreens.GameMenuScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.GameMenuScreen.Current.PopUpPanel= null;

                    }

                    else if (GameScreens.BattleFieldScreen.Current != null

                        && GameScreens.BattleFieldScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.BattleFieldScreen.Current.PopUpPanel =  null;

                    }

                    else if (GameScreens.CityView.CityViewScreen.Current != null

                        && GameScreens.CityView.CityViewScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.CityView.CityViewScreen.Current.PopUpPanel = null;

                    }

                    else if (GameScreens.MainGameScreen.Current != null 

                        && GameScreens.MainGameScreen.Current.PopUpPanel != null)

                    {

                        // The main game screen also drops its target selection mode when its panel
                        // closes.
                        GameScreens.MainGameScreen.Current.SelectTargetType = GameScreens.SelectTargetType.None;

                        GameScreens.MainGameScreen.Current.PopUpPanel = null;

                    }

                    else if (GameScreens.MainMenuScreen.Current != null

                        && GameScreens.MainMenuScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.MainMenuScreen.Current.PopUpPanel = null;

                    }

                    else if (GameScreens.HeroGameScreen.Current != null

                        && GameScreens.HeroGameScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.HeroGameScreen.Current.PopUpPanel = null;

                    }

                    else if (GameScreens.BattleGameScreen.Current != null

                        && GameScreens.BattleGameScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.BattleGameScreen.Current.PopUpPanel = null;

                    }

                    else if (GameScreens.CreatorsCreateScreen.Current != null

                        && GameScreens.CreatorsCreateScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.CreatorsCreateScreen.Current.PopUpPanel = null;

                    }

                    else if (GameScreens.CreatorsLearnScreen.Current != null

                        && GameScreens.CreatorsLearnScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.CreatorsLearnScreen.Current.PopUpPanel = null;

                    }

                    else if (GameScreens.CreatorsMarketScreen.Current != null

                        && GameScreens.CreatorsMarketScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.CreatorsMarketScreen.Current.PopUpPanel = null;

                    }

                    else if (GameScreens.CreatorsStoryScreen.Current != null

                        && GameScreens.CreatorsStoryScreen.Current.PopUpPanel != null)

                    {

                        GameScreens.CreatorsStoryScreen.Current.PopUpPanel = null;

                    }

                    else if (menuBase != null)

                    {

                        menuBase.PopUpPanel = null;

                    }

                    else

                    {
                        var prev = CoreGame.Current.ScreenManager.Screens.Last();
                        if (prev is GameScreens.MenuBaseScreen)
                        {
                            (prev as GameScreens.MenuBaseScreen).PopUpPanel = null;
                        }
                    }
                    if(clearTempCache)
                        GameManager.CacheManager.Clear(CacheType.Temp);

                    if (AfterExiting != null)
                    {
                        AfterExiting(null, null);
                    }
                }
                aoe = 1.0f - exitTime * 2;
            }

            if (autoDispose)
                elapsedTime += gameTime;
            // With autoDispose off, elapsedTime stays 0 and never reaches the 8-second default, so
            // messages only advance by tap. Example: three messages with 2 seconds give index 1 at
            // 2s, 2 at 4s and 3 at 6s, which closes the panel.
            if (AutoCloseInSeconds != null && elapsedTime >= AutoCloseInSeconds)

            {

                MessageIndex++;

                elapsedTime = 0;

                if (Message != null && MessageIndex >= Message.Length)

                {

                    RaiseAcceptedEvent();
                  

                        isExiting = true;

                        if (Exiting != null)

                        {

                            Exiting(this, EventArgs.Empty);

                        }

                    // The timed close detaches from menuBase at once, without waiting for the
                    // fade-out to end.
                    if (menuBase != null)

                    {

                        menuBase.PopUpPanel = null;

                    }

                    GameManager.CacheManager.Clear(CacheType.Temp);

                }

            }

            if (pressTexture != null)

                pressTexture.UpdateFrame(gameTime);

            if (entryTime >= 1.0f && !isExiting)

            {

                // On the last message with buttons, taps anywhere else do nothing; only a button
                // or back press acts.
                if (btAccept != null && Message != null && MessageIndex == Message.Length - 1)

                {

                    btAccept.Update(poX, poY, Position);

                    if (btCancel != null)

                    {

                        btCancel.Update(poX, poY, Position);

                    }

                    if (InputManager.IsPressed || InputManager.IsBackPressed)

                    {

                        // The accept button does nothing when no Accepted handler is attached.
                        if (btAccept.MouseOver && InputManager.IsPressed)
                        {
                            

                            if (Accepted != null)

                            {

                                RaiseAcceptedEvent();


                                if (ExitWhenAccepted)

                                {

                                    isExiting = true;

                                    if (Exiting != null)

                                    {

                                        Exiting(this, EventArgs.Empty); 

                                        
                                    }

                                }

                            }

                        }

                        else if ((btCancel != null && btCancel.MouseOver && InputManager.IsPressed

                            )  || InputManager.IsBackPressed

                            )

                        {

                            if (Cancelled != null)

                            {

                                Cancelled(null, null);

                                isExiting = true;

                                if (Exiting != null)

                                {

                                    Exiting(this, EventArgs.Empty);

                                }

                            }

                        }



                    }

                }

                else if (InputManager.IsPressed || InputManager.IsBackPressed)

                {

                    // The first tap only records its time and still goes on to advance the
                    // message.
                    if (LastClickTime == null)

                    {

                        LastClickTime = DateTime.Now;

                    }

                    else

                    {

                        var td = DateTime.Now - LastClickTime.Value;

                        // A tap within 0.3 seconds (0.2 in debug mode) returns from Update without
                        // updating LastClickTime. Example: taps at 0, 0.25 and 0.35 seconds act on
                        // the first and third.
                        if (td.TotalSeconds < (SeasonBase.Current.DebugMode ? 0.2 : 0.3))

                            return;

                        else LastClickTime = DateTime.Now;

                    }

                    // Only taps inside a 551 by 412 area from Position advance the message.
                    if (Position.X <= poX && poX <= Position.X + 551 && Position.Y <= poY && poY <= Position.Y + 412)
                    {

                        MessageIndex++;

                        if (Message != null && MessageIndex >= Message.Length)

                        {

                            RaiseAcceptedEvent();
                            
                            isExiting = true;

                            if (Exiting != null)

                            {

                                Exiting(this, EventArgs.Empty);

                            }

                        }

                    }

                }

            }

        }



        /// <summary>
        /// Starts the fade-out only; it raises neither Accepted nor Exiting.
        /// </summary>
        public void Exit()

        {

            isExiting = true;

        }



        public override void Draw()

        {

            // The dimming layer is drawn at half of the panel's own alpha.
            GameManager.CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * this.aoe * 0.50f);



            GameManager.CacheManager.Draw("Share\\PopUpPanel", Position, color * aoe);

            GameManager.CacheManager.Draw("Share\\SceneBorder1",

                Position + new Vector2(9, 9), GameManager.SeasonColor.Orange * aoe);

            GameManager.CacheManager.DrawAvatar("Avatars\\Story\\" + Scene + ".jpg",

                Position + new Vector2(11, 11), color * aoe, 1f, false);

            GameManager.CacheManager.Draw("Share\\GeneralBorder5",

                Position + new Vector2(9, 285), Color.White * aoe);



            // After the index passes the end during fade-out, the last message stays on screen;
            // for example, with three messages, index 3 shows message 2.
            int MessageIndexL = Message != null && MessageIndex >= Message.Length? Message.Length - 1 : MessageIndex;

            var speaker = Speaker == null || string.IsNullOrEmpty(Speaker[MessageIndexL]) ? "Civilian" : Speaker[MessageIndexL];

            if (!string.IsNullOrEmpty(speaker))

            {

                GameObjects.GameDataExpand.GameDataExpand dn = null;

                if (GameManager.Session.Singleton !=null && GameManager.Session.Singleton.GameDataExpand != null)

                    dn = GameManager.Session.Singleton.GameDataExpand;

                GameManager.CacheManager.DrawGeneralAvatar(

                    GameObjects.GameDataManager.CountryManager.GetGeneralAvatar(speaker, dn),

                    Position + new Vector2(11, 287) + new Vector2(-3, -3), aoe);



                // The displayed name goes through ConvertGeneralName and is placed in an 80 by 30
                // box at (1, 380), using a width of 24 pixels per character.
                var ss = GameObjects.GameDataManager.GeneralManager.ConvertGeneralName(speaker);

                GameManager.CacheManager.DrawString(

                    GameManager.CoreGame.Current.LightAncient, ss,

                    Position + SeasonTools.ComputerCenterPos(new Vector2(1, 380), 

                    new Vector2(80, 30), new Vector2(ss.Length * 24, 24)),

                    GameManager.SeasonColor.DarkRed * aoe, false, false);

            }

            if (Message != null && Message.Length != 0 && Message.Length > MessageIndexL)
            {

                // The text color depends on SeasonBase.Product: black for "CreatorsSeason", white
                // otherwise.
                GameManager.CacheManager.DrawString(

                    CoreGame.Current.LightAncient, Message[MessageIndexL], Position + new Vector2(95, 283),

                    (SeasonBase.Product == "CreatorsSeason" ? Color.Black : Color.White)* aoe, false, false);

            }



            // Uses the same condition as Update, so the buttons are only shown while they can be
            // pressed, and both exist whenever btAccept does.
            if (btAccept != null && Message != null && MessageIndex == Message.Length - 1)

            {

                btAccept.Alpha = aoe;

                btCancel.Alpha = aoe;

                btAccept.Draw(Position, color);

                btCancel.Draw(Position, color);

            }
        }
    }

}
