/*
 * Shows a self-drawn advertisement overlay with a continue button and limits how often ads appear
 * on Android. Its static state (Current, enable, EnableFade, LastAdTime) is shared by every
 * instance. ViewAd turns the overlay on by setting Enable and then EnableFade. ViewYouAd and
 * ViewYouAdReady hand off to the platform ad through SeasonBase.ShowAd. All three do nothing when
 * the RemoveAdver purchase is owned. While fading, Update re-reads the layout for the current
 * resolution each frame, slides the border up and ramps alpha. The continue button clears Enable,
 * which also clears EnableFade and ends the overlay. Draw shows the dimmed screen, the continue
 * button and the prompt, plus the ad image on some platforms.
 */
namespace SanguoSeason.GamePanels
{
    using System;
    using Microsoft.Xna.Framework;
    using SanguoSeason;
    using SanguoSeason.GameManager;
    using SanguoSeason.GameScreens;
    using Microsoft.Xna.Framework.Graphics;

    public class AdPanel : Panel
    {
        /// <summary>
        /// Index into Message, advanced each time the auto-close timer expires.
        /// </summary>
        public int MessageIndex = 0;
        private string[] Message = null;
        private string[] Speaker = null;
        /// <summary>
        /// A null value turns off the timed auto-advance in Update.
        /// </summary>
        private int? AutoCloseInSeconds;
        private float elapsedTime = 0;

        public float EntryTime;
        public DateTime? LastClickTime;
        public static DateTime? LastAdTime;

        public float alpha;
        Vector2 Position;
        ButtonTexture btAdBorder;
        ButtonTexture btContinue;
        public static AdPanel Current = null;

        public static bool EnableFade = false;
        protected Rectangle fadeScreenDestination;
        static bool enable = false;
        /// <summary>
        /// Reads false whenever Current is null, whatever value the stored flag holds.
        /// </summary>
        public static bool Enable
        {
            get
            {
                if (Current == null)
                {
                    return false;
                }
                else
                {
                    return enable;
                }
            }
            // Setting Enable to either value also clears EnableFade. For that reason ViewAd sets
            // EnableFade after Enable, or the fade would never start.
            set
            {
                enable = value;
                EnableFade = false;
            }
        }

        public AdPanel(int? autoCloseInSeconds)
        {
            //广告继续游戏
            btAdBorder = new ButtonTexture(@"Share\AdBorder", "AdBorder", null)
            {
                Position = Position,
            };
            // Position is still zero at this point, so the border's real placement comes from
            // SetPositions.
            btAdBorder.OnButtonPress += (sender, e) =>
                {
                    // Acts only when AdAvaliable is false. It clears the pending input press,
                    // opens an external link and marks the control panel as pressed.
                    if (!SeasonBase.Current.AdAvaliable)
                    {
                        GameManager.InputManager.IsPressed = false;
                        SeasonBase.Current.OpenLink("http://www.game-studio.example");

                        if (GamePanels.ControlPanels.ControlPanel.Current != null)
                        {
                            GamePanels.ControlPanels.ControlPanel.Current.isButtonPressed = true;
                        }
                    }
                };

            btContinue = new ButtonTexture(@"MainMenu\BattleSelect", "BattleSelect", null);
            btContinue.OnButtonPress += (sender, e) =>
                {
                    Enable = false;

                    GamePanels.ControlPanels.ControlPanel.Current.isButtonPressed = true;
                };
        }

        /// <summary>
        /// Layout per resolution. An unlisted resolution falls through to the last, larger layout.
        /// On WP at 800*480 the continue button sits 30 px lower than on other platforms.
        /// </summary>
        public override void SetPositions()
        {
            fadeScreenDestination = new Rectangle(0, 0, Panel.SWidth, Panel.SHeight);
            if (GameManager.Session.Resolution == "800*480")
            {
                Position = new Vector2(270, 130);
                btAdBorder.Position = Position;

                if (Season.PlatForm == SeasonContracts.PlatForm.WP)
                {
                    btContinue.Position = new Vector2(275, 420);
                }
                else
                {
                    btContinue.Position = new Vector2(275, 390);
                }
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                Position = new Vector2(260, 130);
                btAdBorder.Position = Position;

                btContinue.Position = new Vector2(275, 390);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                Position = new Vector2(320, 130);
                btAdBorder.Position = Position;

                btContinue.Position = new Vector2(325, 400);
            }
            else
            {
                Position = new Vector2(352, 294);
                btAdBorder.Position = Position;

                btContinue.Position = new Vector2(357, 600);
            }
        }

        public override void Update(Vector2 pos, float gameTime)
        {
            // Border input is processed whenever Enable is on and the game is offline or on WP,
            // even when no fade is running.
            if (Enable)
            {
                if (SeasonBase.Current.IsOnline == false || Season.PlatForm == SeasonContracts.PlatForm.WP)
                {
                    //广告
                    btAdBorder.Update();
                }
            }

            if (EnableFade == false)
            {
                return;
            }

            // Resetting the base position every frame keeps the following offsets absolute instead
            // of cumulative. At elapsedTime 0.5 the border is 15 px above its base, and from 1 s
            // onward it stays 30 px up.
            SetPositions();

            this.elapsedTime += gameTime;

            // Alpha stays 0 during the first second while the border slides. It then rises
            // linearly, for example 0.5 at 1.5 s, and holds at 1 after 2 s.
            if (elapsedTime <= 1)
            {
                alpha = 0;
                Position += new Vector2(0, -30 * elapsedTime / 1);
            }
            else if (elapsedTime <= 2)
            {
                alpha = (elapsedTime - 1f) / 1f;
                Position += new Vector2(0, -30);
            }
            else
            {
                alpha = 1f;
                Position += new Vector2(0, -30);
            }

            btAdBorder.Position = Position;

            if (EnableFade)
            {
                // 继续游戏
                btContinue.Update();
            }

            //进入时间大于AutoCloseInSeconds销毁
            if (AutoCloseInSeconds != null && elapsedTime >= AutoCloseInSeconds)
            {
                MessageIndex++; //自动进入下一个对话
                elapsedTime = 0;

                if (MessageIndex >= Message.Length)
                {
                    MainGameScreen.Current.PopUp2Panel = null;
                }
            }
        }

        /// <summary>
        /// Shows the platform ad with no interval check, only on Android, outside the alternate
        /// product and without RemoveAdver. It stamps LastAdTime, so ViewYouAd and ViewAd measure
        /// their gaps from this point.
        /// </summary>
        public static void ViewYouAdReady()
        {

            if (Season.PlatForm == SeasonContracts.PlatForm.Android)
            {
                SeasonContracts.GamePay product = null;
                //有广告的版本才显示
                if (SeasonBase.Product != "CreatorsSeason"
                    && !InAppPaymentBase.Current.ContainProduct("RemoveAdver", out product))
                {
                    LastAdTime = DateTime.Now;

                    SeasonBase.Current.ShowAd();
                }
            }
        }


        //视涛广告
        public static void ViewYouAd()
        {
            if (Season.PlatForm == SeasonContracts.PlatForm.Android)
            {
                SeasonContracts.GamePay product = null;
                //没有去掉广告的产品
                if (!InAppPaymentBase.Current.ContainProduct("RemoveAdver", out product))
                {
                    //是否超过广告时间
                    bool adTime = false;
                    // The first call, with no timestamp yet, always shows an ad. After that more
                    // than 10 minutes must pass, so a call at 9.5 minutes shows nothing.
                    if (!LastAdTime.HasValue)
                    {
                        adTime = true;
                    }
                    else if ((DateTime.Now - LastAdTime.Value).TotalMinutes > 10)
                    {
                        adTime = true;
                    }

                    if (adTime)
                    {
                        LastAdTime = DateTime.Now;
                        SeasonBase.Current.ShowAd();
                    }
                }
            }
        }

        //自绘广告
        public static void ViewAd()
        {
            if (Season.PlatForm == SeasonContracts.PlatForm.Android)
            {
                SeasonContracts.GamePay product = null;
                //没有去掉广告的产品
                if (!InAppPaymentBase.Current.ContainProduct("RemoveAdver", out product))
                {
                    //是否超过广告时间
                    bool adTime = false;
                    // Same gate as ViewYouAd but with a 4-minute gap. It does not update
                    // LastAdTime, so the gap keeps counting from the last platform ad.
                    if (!LastAdTime.HasValue)
                    {
                        adTime = true;
                    }
                    else if ((DateTime.Now - LastAdTime.Value).TotalMinutes > 4)
                    {
                        adTime = true;
                    }

                    if (adTime)
                    {
                        Enable = true;
                        EnableFade = true;
                    }
                }
            }
        }

        public override void Draw()
        {
            if (EnableFade)
            {
                // The dim layer is half white scaled by alpha, so it reaches at most 50% opacity.
                GameManager.CacheManager.Draw(@"Share\FadeScreen", fadeScreenDestination, Color.White * 0.5f * alpha);

                this.btContinue.Alpha = alpha;
                this.btContinue.Draw();

                //安卓才会显示自定义广告
                if (Season.PlatForm == SeasonContracts.PlatForm.Android && SeasonBase.Current.IsOnline == false)
                {
                    //广告
                    btAdBorder.Draw();
                    GameManager.CacheManager.Draw(@"Share\Ad",
                        Position + new Vector2(4, 3),
                        Color.White);
                }

                GameManager.CacheManager.DrawString(CoreGame.Current.LightAncient,
                    "点击此处继续征战",
                    this.btContinue.Position + new Vector2(42, 14),
                    Color.White * alpha,
                    false,
                    false);
            }

            // On WP the border and ad image are drawn every frame, regardless of Enable or
            // EnableFade.
            if (Season.PlatForm == SeasonContracts.PlatForm.WP)
            {
                this.btAdBorder.Draw();
                GameManager.CacheManager.Draw(@"Share\Ad",
                    Position + new Vector2(4, 3),
                    Color.White);
            }
        }
    }
}
