/*
 * Shows the player's avatar, name label and title label in a screen corner and sends a press on
 * any of them to the account screen. The constructor makes both text labels forward their presses
 * to the avatar button. That button's handler either opens a new AccountGameScreen, raising
 * OnButtonPress first, or, when one is already live, exits the topmost screen unless it is the
 * account screen itself. SetPosition places the labels, and Update and Draw run each frame. Draw
 * picks the avatar image, offset and scale from the session user and the product check, and
 * rewrites the name label every call.
 */
namespace SanguoSeason.GamePanels
{
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using SanguoSeason;
    using SanguoSeason.GameManager;
    using SanguoSeason.GameScreens;
    using Microsoft.Xna.Framework.Graphics;

    public class AccountPanel
    {
        private ButtonTexture btAvatarRound;
        private LinkButton lbName;
        private LinkButton lbTitle;

        public event EventHandler<EventArgs> OnButtonPress;

        public AccountPanel()
        {
            // The alternate product branch loads the round frame from another content folder, with
            // the same asset name and the same origin vector.
            if (SeasonBase.Product == "CreatorsSeason")
            {
                btAvatarRound = new ButtonTexture("Creators\\AvatarRound", "AvatarRound", new Vector2(1, 0));
            }
            else
            {
                btAvatarRound = new ButtonTexture("Share\\AvatarRound", "AvatarRound", new Vector2(1, 0));
            }

            // With no live account screen, subscribers are notified and a new screen is pushed.
            // Otherwise each press exits only the topmost screen, and does nothing once the
            // account screen is on top.
            btAvatarRound.OnButtonPress += (sender, e) =>
                {
                    if (AccountGameScreen.Current == null)
                    {
                        if (OnButtonPress != null)
                        {
                            // Raised with a null sender and null args, so handlers can use
                            // neither.
                            OnButtonPress(null, null);
                        }

                        CoreGame.Current.ScreenManager.AddScreen(new AccountGameScreen());
                    }
                    else
                    {
                        var screen = CoreGame.Current.ScreenManager.Screens.Last();
                        if (!(screen is AccountGameScreen))
                        {
                            screen.ExitScreen();
                        }
                    }
                };

            lbName = new LinkButton("未登陆") { Color = Color.Yellow };
            // Both labels call PressButton, so tapping the text runs exactly the avatar handler
            // above.
            lbName.OnButtonPress += (sender, e) =>
                {
                    this.btAvatarRound.PressButton();
                };
            lbTitle = new LinkButton("三国游侠") { Color = Color.Silver, TextScale = 0.8f };
            lbTitle.OnButtonPress += (sender, e) =>
                {
                    this.btAvatarRound.PressButton();
                };
        }

        public void SetPosition()
        {
            lbName.Position = new Vector2(95, 22);
            lbTitle.Position = new Vector2(95, 55);

            // Only the alternate product moves the frame here; otherwise it keeps the position it
            // already has.
            if (SeasonBase.Product == "CreatorsSeason")
            {
                btAvatarRound.Position = new Vector2(10, 12);
            }
        }

        public void Update()
        {
            this.btAvatarRound.Update();

            // The labels get input only outside the alternate product, the same branch in which
            // Draw shows them.
            if (SeasonBase.Product != "CreatorsSeason")
            {
                lbName.Update(null, true);
                lbTitle.Update(null, true);
            }
        }

        public void Draw(float alpha)
        {
            // The fallback name "Custom" is used when there is no user or the Avatar is null;
            // fileName is only read in the bundled-portrait branch below.
            string fileName = "";
            if (GameManager.Session.GameUser == null)
            {
                fileName = "Custom";
            }
            else
            {
                fileName = SeasonContracts.CommonTools.NullToString(GameManager.Session.GameUser.Avatar, "Custom");
            }

            // A user with a non-empty Avatar gets their local image; everyone else gets a bundled
            // portrait.
            if (GameManager.Session.GameUser != null && !string.IsNullOrEmpty(GameManager.Session.GameUser.Avatar))
            {
                string avatarLocal = GameManager.GameUserManager.AvatarLocal(GameManager.Session.GameUser);

                var pos = new Vector2(12, 0);
                var scale = new Vector2(0.5f, 0.5f);

                // Paths containing "Avatar" are treated as stock images and others as custom ones.
                // In the alternate branch a stock image's scale compounds to about 0.38 by 0.32
                // (0.5 × 0.763, 0.5 × 0.637), while a custom image gets the full 0.763 by 0.637.
                // Elsewhere a stock image stays at 0.5 and a custom one uses 0.38 by 0.455.
                if (SeasonBase.Product == "CreatorsSeason")
                {
                    pos = new Vector2(18, 18);

                    if (avatarLocal.Contains("Avatar"))
                    {
                        scale *= new Vector2(0.7631579f, 0.63736266f);
                    }
                    else
                    {
                        scale = new Vector2(0.7631579f, 0.63736266f);
                    }
                }
                else
                {
                    //自定义头像尺寸特殊
                    if (!avatarLocal.Contains("Avatar"))
                    {
                        scale = new Vector2(0.38f, 0.455f);
                    }
                }

                // The picture is drawn only if the first flag from UserFileExist is true. If it is
                // false, nothing is drawn under the frame for that user.
                if (SeasonBase.Current.UserFileExist(avatarLocal)[0])
                {
                    GameManager.CacheManager.DrawAvatar(avatarLocal,
                        pos,
                        Color.White * alpha,
                        scale,
                        null,
                        true);
                }
            }
            else
            {
                var pos = new Vector2(12, 0);
                var scale = Vector2.One;
                if (SeasonBase.Product == "CreatorsSeason")
                {
                    pos = new Vector2(13, 13);
                    scale = new Vector2(0.7631579f, 0.63736266f);
                }

                GameManager.CacheManager.DrawAvatar(@"Avatars\General\" + fileName + ".jpg",
                    pos,
                    Color.White * alpha,
                    scale,
                    null,
                    false);
            }

            // The frame is drawn after the picture, so it overlays the picture's edges.
            this.btAvatarRound.Draw(null, Color.White * alpha);

            if (SeasonBase.Product == "CreatorsSeason")
            {
                GameManager.CacheManager.DrawString(CoreGame.Current.LightAncient,
                    "账户",
                    new Vector2(85, 32),
                    Color.White * alpha, false, false);
            }
            else
            {
                // The name is recomputed on every draw, so a login or logout shows up on the next
                // frame without another call.
                if (GameManager.Session.GameUser == null || !GameManager.Session.GameUser.HasUserInfo(true))
                {
                    lbName.Text = "未登陆";
                }
                else
                {
                    lbName.Text = SeasonContracts.CommonTools.NullToString(GameManager.Session.GameUser.UserIdentity.UserName);
                }

                lbName.Draw(alpha);
                lbTitle.Draw(alpha);
            }

        }
    }
}
