/*
 * Shows a dimmed, full-screen, six-step guide overlay that the player clicks through and then
 * closes. Update fades the overlay in over its first second. After that, each press or back press
 * moves the chapter string one step along Begin, Task, Map, Chat, Menu, Start, and a press on
 * Start begins a half-second fade-out. Draw reads the same chapter and opacity, and per chapter
 * draws a title or a bracketed highlight with four corner pieces, bullet text and a Tick arrow.
 * The positions come from layout vectors chosen per screen resolution in the constructor and from
 * the ext3/ext4 offsets that Draw rewrites. When the fade-out ends, the panel clears the main
 * screen's reference to itself and raises OnExitGuidView.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// Full-screen guide overlay whose opacity is kept in the inherited aoe field, so Draw can
    /// scale every colour by one value.
    /// </summary>
    public class SeasonGuidePanel : Panel
    {
        #region Instance Variables

        /// <summary>
        /// Seconds since the panel was created, summed from Update's gameTime. It drives the
        /// fade-in and gates input until it passes 1.
        /// </summary>
        private float entryTime;
        /// <summary>
        /// Seconds since the fade-out began, capped at 0.5 once the exit completes.
        /// </summary>
        private float exitTime;
        /// <summary>
        /// Set only by a press on the Start chapter. While it is true, Update overrides the fade-in
        /// opacity with the fade-out curve.
        /// </summary>
        private bool isExiting;

        private string title = "游戏导引";
        private int pageIndex = 1;
        private int pageMax;

        private Rectangle fadeScreenDestination;

        /// <summary>
        /// The same six chapter names that Update steps through and Draw switches on.
        /// </summary>
        private string[] chapters = { "Begin","Task","Map","Chat","Menu","Start"};
        /// <summary>
        /// Current chapter. Only the constructor and Update assign it, and only to one of the six
        /// names, so the Draw branch for that name always matches.
        /// </summary>
        private string chapter;

        /// <summary>
        /// Anchor for the large titles on the Begin and Start chapters.
        /// </summary>
        private Vector2 titlePos;
        /// <summary>
        /// Anchor for the body text. The bullet rows of Task, Map, Chat and Menu sit at fixed
        /// offsets from it.
        /// </summary>
        private Vector2 contentPos;
        /// <summary>
        /// Anchor for the reply text on Begin and Start, to which ext3 is added.
        /// </summary>
        private Vector2 startPos;

        /// <summary>
        /// ext3 and ext4 are per-resolution offsets. In Draw, ext3 usually shifts the corner
        /// bracket or reply text and ext4 shifts the Tick arrow. Because they are fields, a chapter
        /// branch that does not reassign one keeps the value left by an earlier chapter or by the
        /// constructor.
        /// </summary>
        private Vector2 ext3 = Vector2.Zero;
        private Vector2 ext4 = Vector2.Zero;

        private bool isStoryMode;

        /// <summary>
        /// Raised with null sender and null arguments once the fade-out has reached its end.
        /// </summary>
        public event EventHandler OnExitGuidView;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Starts fully transparent on the Begin chapter and picks the layout anchors from the
        /// session's resolution string.
        /// </summary>
        public SeasonGuidePanel()
        {
            // Zero opacity, so the first frames drawn before Update has advanced the fade-in show
            // nothing.
            this.aoe = 0;

            isStoryMode = GameManager.Session.Singleton.GameDataExpand.GameType == SanguoSeason.GameObjects.GameData.GameType.Hero;

            // The backdrop covers the whole screen size that Panel exposes.
            fadeScreenDestination = new Rectangle(0, 0, GamePanels.Panel.SWidth, GamePanels.Panel.SHeight);

            chapter = "Begin";

            // The three known resolution strings get tuned anchors, and any other string falls
            // through to the final else layout.
            if (GameManager.Session.Resolution == "800*480")
            {
                titlePos = new Vector2(290, 86);
                contentPos = new Vector2(50, 170);
                startPos = new Vector2(315, 370);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                // On 960*640 only the reply text moves down by 53 pixels. Title and content keep
                // the 800*480 anchors.
                Vector2 factor = new Vector2(0, 53);
                titlePos = new Vector2(290, 86);
                contentPos = new Vector2(50, 170);
                startPos = new Vector2(315, 370) + factor;

                ext3 = new Vector2(0, 53);
                ext4 = new Vector2(0, 53);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                // On 1136*640 the title and content shift right by 50, and the content also moves
                // 20 right and 20 down. Worked through, contentPos becomes (50,170)+(50,0)+(20,20)
                // = (120,190), and startPos becomes (315,423).
                Vector2 factor = new Vector2(0, 53);
                Vector2 factor2 = new Vector2(50, 0);
                titlePos = new Vector2(290, 86) + factor2;
                contentPos = new Vector2(50, 170) + factor2 + new Vector2(20,20);
                startPos = new Vector2(315, 370) + factor;

                ext3 = new Vector2(146, 53);
                ext4 = new Vector2(50, 53);
            }
            else
            {
                // Layout used for any resolution string other than the three listed above.
                titlePos = new Vector2(400, 86);
                contentPos = new Vector2(160, 156);
                startPos = new Vector2(367, 370);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Advances the fade timers and, once the fade-in is done, moves at most one chapter per
        /// call on a press.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.Vector2 pos, float gameTime)
        {
            entryTime += gameTime;
            // Linear fade-in: opacity equals elapsed seconds during the first second. For example,
            // 0.25 s gives aoe 0.25, and from 1 s on it stays 1.
            if (entryTime < 1f)
            {
                this.aoe = entryTime;
            }
            else
            {
                this.aoe = 1;
            }

            // Runs after the fade-in code so that, while exiting, its opacity replaces the fade-in
            // value.
            if (isExiting)
            {
                exitTime += gameTime;

                // Clamping to 0.5 makes the final opacity 1 - 0.5*2 = 0 rather than negative.
                if (exitTime >= 0.5f)
                {
                    exitTime = 0.5f;

                    // Detaches this panel from the main game screen before listeners are told the
                    // guide has closed.
                    GameScreens.MainGameScreen.Current.SeasonGuidePanel = null;

                    if (OnExitGuidView != null)
                    {
                        OnExitGuidView(null, null);
                    }
                }

                // Half-second fade-out. For example, exitTime 0.2 gives aoe 1 - 0.4 = 0.6.
                this.aoe = 1 - exitTime * 2;
            }

            // Input is ignored until the fade-in has passed one second, which is strictly greater
            // than 1, so a press during the fade-in does not skip a chapter.
            if (entryTime > 1f)
            {
                // Either input advances the guide. Back does not step backwards.
                if (GameManager.InputManager.IsPressed || GameManager.InputManager.IsBackPressed)
                {
                    // Each branch returns right after changing the chapter, so one press advances
                    // exactly one step and the following checks do not chain through the rest in
                    // the same frame.
                    if (chapter == "Begin")
                    {
                        chapter = "Task";
                        return;
                    }
                    if (chapter == "Task")
                    {
                        chapter = "Map";
                        return;
                    }

                    if (chapter == "Map")
                    {
                        chapter = "Chat";
                        return;
                    }

                    if (chapter == "Chat")
                    {
                        chapter = "Menu";
                        return;
                    }


                    if (chapter == "Menu")
                    {
                        chapter = "Start";
                        return;
                    }


                    // The last chapter starts the exit instead of changing chapter. A further
                    // press during the fade-out only sets the flag again.
                    if (chapter == "Start")
                    {
                        this.isExiting = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the dimmed backdrop, then only the branch for the current chapter, then the shared
        /// control panel. Every colour is multiplied by aoe so all of it fades together.
        /// </summary>
        public override void Draw()
        {
            // The backdrop is at most 70% opaque, that is, aoe times 0.7.
            GameManager.CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * this.aoe * 0.7f);

            // Intro card. The per-resolution ext3 and ext4 set here move the reply text and the
            // Tick arrow. On 800*480 and 960*640 ext4 is not reassigned and keeps its constructor
            // value.
            if (this.chapter == "Begin")
            {
                if (GameManager.Session.Resolution == "800*480")
                {
                    ext3 = Vector2.Zero;
                }
                else if (GameManager.Session.Resolution == "960*640")
                {
                    ext3 = new Vector2(0, 53);
                }
                else if (GameManager.Session.Resolution == "1136*640")
                {
                    ext3 = new Vector2(50,30);
                    ext4 = new Vector2(100, 30);
                }
                else
                {
                    ext3 = new Vector2(50, 20);
                    ext4 = new Vector2(100, 0);
                }

                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncientL, "简单导引",
                titlePos, Color.Red * this.aoe, false, false);

                // The line breaks are embedded in the string, so the wrapping is fixed by hand
                // rather than by width.
                string content = "    是否还有少时看三国、评三国的闲情逸致，印象深刻\r\n的名士计谋、忠义情怀？\r\n\r\n    历史人文地理策略游戏，或许可以提供一个独特的视\r\n角。";
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, content,
                    this.contentPos, Color.Yellow * this.aoe, false, false);

                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "很好，期待下",
                this.startPos + ext3, Color.White * this.aoe, false, false);
                // Uses the simple Draw overload with no rotation, unlike the rotated Tick arrows
                // on the bracketed chapters.
                GameManager.CacheManager.Draw(@"MainGame\Tick", new Vector2(500, 300) + ext4, Color.White * this.aoe);
            }

            // Task chapter. No resolution switch is made here, so ext4 is whatever Begin left. For
            // example, on 1136*640 it is (100,30), which puts the Tick at (100,73)+(100,30) =
            // (200,103).
            if (this.chapter == "Task")
            {
                // Four copies of one corner sprite, each rotated about a further quarter turn (0,
                // 1.575, 3.15, 4.725 radians, close to multiples of pi/2), frame a box from about
                // (5,5) to (125,81). The small one-pixel nudges on the lower corners line up the
                // rotated copies.
                Vector2 angle_lt = new Vector2(5, 5);
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_lt, null, Color.White * this.aoe,
                    0f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_rt = new Vector2(125, 5);
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_rt, null, Color.White * this.aoe,
                    1.575f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_rd = new Vector2(125, 81) + new Vector2(0, -1);
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_rd, null, Color.White * this.aoe,
                    3.15f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_ld = new Vector2(5, 80) + new Vector2(-1, 1);
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_ld, null, Color.White * this.aoe,
                    4.725f, SpriteEffects.None,
                    new Vector2(1f, 1f));


                // The heading row sits 15 pixels above contentPos, and the four bullet rows follow
                // 38 pixels apart. With the 800*480 anchor (50,170), the rows fall at x 140 and y
                // 155, 193, 231, 269 and 307.
                Vector2 fpos1 = contentPos + new Vector2(90, -15);
                Vector2 fpos2 = contentPos + new Vector2(90, 23);
                Vector2 fpos3 = contentPos + new Vector2(90, 23 + 38);
                Vector2 fpos4 = contentPos + new Vector2(90, 23 + 38 * 2);
                Vector2 fpos5 = contentPos + new Vector2(90, 23 + 38 * 3);


                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "任务/指引",
                   fpos1, Color.Yellow * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 当前模式下的游戏目标",
                    fpos2, Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 治理国家需关注的知识点",
                    fpos3, Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 行军打仗需了解的若干技巧",
                    fpos4, Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 英雄模式下，则显示任务进度",
                    fpos5, Color.White * this.aoe, false, false);

                // The arrow is rotated 1.5 radians, about a quarter turn, and shifted by the
                // carried-over ext4.
                GameManager.CacheManager.Draw(@"MainGame\Tick", new Vector2(100, 73) + ext4, null, Color.White * this.aoe,
                    1.5f, SpriteEffects.None,
                    new Vector2(1f, 1f));
            }

            // Map chapter. The same corner frame is moved right. On 800*480, with ext3 zero, the
            // corners land at (605,5), (798,5), (800,99) and (605,98). The wider layouts push it
            // further right through ext3.
            if (this.chapter == "Map")
            {
                if (GameManager.Session.Resolution == "800*480")
                {
                    ext3 = Vector2.Zero;
                }
                else if (GameManager.Session.Resolution == "960*640")
                {
                    ext3 = Vector2.Zero;
                }
                else if (GameManager.Session.Resolution == "1136*640")
                {
                    ext3 = new Vector2(146, 0);
                    ext4 = new Vector2(112,30);
                }
                else
                {
                    ext3 = new Vector2(224, 0);
                    ext4 = new Vector2(112, 0);
                }

                Vector2 angle_lt = new Vector2(5, 5) + new Vector2(600, 0) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_lt, null, Color.White * this.aoe,
                    0f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_rt = new Vector2(125, 5) + new Vector2(673, 0) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_rt, null, Color.White * this.aoe,
                    1.575f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_rd = new Vector2(125, 81) + new Vector2(675, 18) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_rd, null, Color.White * this.aoe,
                    3.15f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_ld = new Vector2(5, 80) + new Vector2(600, 18) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_ld, null, Color.White * this.aoe,
                    4.725f, SpriteEffects.None,
                    new Vector2(1f, 1f));


                Vector2 fpos1 = contentPos + new Vector2(90, -15);
                Vector2 fpos2 = contentPos + new Vector2(90, 23);
                Vector2 fpos3 = contentPos + new Vector2(90, 23 + 38);
                Vector2 fpos4 = contentPos + new Vector2(90, 23 + 38 * 2);
                Vector2 fpos5 = contentPos + new Vector2(90, 23 + 38 * 3);


                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "地图/定位",
                   fpos1, Color.Yellow * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 游览大地图，可快速切换",
                    fpos2, Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 定位英雄当前所在城池兵营",
                    fpos3, Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 呈现城池和兵营的操作子菜单",
                    fpos4, Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 英雄所在城池，玩家可进入管理",
                    fpos5, Color.White * this.aoe, false, false);

                // Mirrored horizontally so the arrow faces the opposite way from the Task arrow.
                GameManager.CacheManager.Draw(@"MainGame\Tick", new Vector2(667, 73) + ext4, null, Color.White * this.aoe,
                    1.5f, SpriteEffects.FlipHorizontally,
                    new Vector2(1f, 1f));
            }

            // Chat chapter. The frame is moved near the bottom right. In the fallback layout ext3
            // (224,288) adds to the (665,397) corner, giving a top-left corner at (889,685).
            if (this.chapter == "Chat")
            {
                if (GameManager.Session.Resolution == "800*480")
                {
                    ext3 = Vector2.Zero;
                }
                else if (GameManager.Session.Resolution == "960*640")
                {
                    ext3 = new Vector2(0, 53);
                }
                else if (GameManager.Session.Resolution == "1136*640")
                {
                    ext3 = new Vector2(146, 53);
                    ext4 = new Vector2(146, 53);
                }
                else
                {
                    ext3 = new Vector2(224, 288);
                    ext4 = new Vector2(112, 0);
                }

                Vector2 angle_lt = new Vector2(5, 5) + new Vector2(660, 392) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_lt, null, Color.White * this.aoe,
                    0f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_rt = new Vector2(125, 5) + new Vector2(673, 392) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_rt, null, Color.White * this.aoe,
                    1.575f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_rd = new Vector2(125, 81) + new Vector2(675, 395) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_rd, null, Color.White * this.aoe,
                    3.15f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_ld = new Vector2(5, 80) + new Vector2(660, 395) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_ld, null, Color.White * this.aoe,
                    4.725f, SpriteEffects.None,
                    new Vector2(1f, 1f));


                // Same bullet layout as Task and Map, written with the offsets inline instead of
                // named row positions.
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "聊天/咨询",
                    contentPos + new Vector2(90, -15), Color.Yellow * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 春秋茶馆，欢迎你的到来",
                    contentPos + new Vector2(90, 23), Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 寻师访友，结识各路英雄豪杰",
                    contentPos + new Vector2(90, 23 + 38), Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 提出各类问题，或者解答他人疑问",
                    contentPos + new Vector2(90, 23 + 38 * 2), Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 在此畅所欲言，三国时代的真知妙见！",
                    contentPos + new Vector2(90, 23 + 38 * 3), Color.White * this.aoe, false, false);

                // Flipped vertically with no rotation.
                GameManager.CacheManager.Draw(@"MainGame\Tick", new Vector2(540, 358) + ext4, null, Color.White * this.aoe,
                    0f, SpriteEffects.FlipVertically,
                    new Vector2(1f, 1f));
            }

            // Menu chapter. The frame sits at the bottom left. On 800*480 the lower-right corner
            // works out to (125,81)+(-3,11)+(0,382) = (122,474).
            if (this.chapter == "Menu")
            {
                if (GameManager.Session.Resolution == "800*480")
                {
                    ext3 = Vector2.Zero;
                }
                else if (GameManager.Session.Resolution == "960*640")
                {
                    ext3 = new Vector2(0, 53);
                }
                else if (GameManager.Session.Resolution == "1136*640")
                {
                    ext3 = new Vector2(0, 53);
                    ext4 = new Vector2(0, 53);
                }
                else
                {
                    ext3 = new Vector2(0, 288);
                    ext4 = new Vector2(112, 0);
                }

                Vector2 angle_lt = new Vector2(5, 5) + new Vector2(-3, 394) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_lt, null, Color.White * this.aoe,
                    0f, SpriteEffects.None,
                    new Vector2(1f, 1f));


                Vector2 angle_rt = new Vector2(125, 5) + new Vector2(-3, 394) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_rt, null, Color.White * this.aoe,
                    1.575f, SpriteEffects.None,
                    new Vector2(1f, 1f));


                Vector2 angle_rd = new Vector2(125, 81) + new Vector2(-3, 11) + new Vector2(0, 382) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_rd, null, Color.White * this.aoe,
                    3.15f, SpriteEffects.None,
                    new Vector2(1f, 1f));

                Vector2 angle_ld = new Vector2(5, 80) + new Vector2(-4, 1) + new Vector2(0, 394) + ext3;
                GameManager.CacheManager.Draw(@"MainGame\Angle", angle_ld, null, Color.White * this.aoe,
                    4.725f, SpriteEffects.None,
                    new Vector2(1f, 1f));


                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "菜单/导航",
                    contentPos + new Vector2(90, -15), Color.Yellow * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 查看、更改玩家信息",
                    contentPos + new Vector2(90, 23), Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 保存、读取用户游戏进度",
                    contentPos + new Vector2(90, 23 + 38), Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 切换语言，设置游戏各类参数",
                    contentPos + new Vector2(90, 23 + 38 * 2), Color.White * this.aoe, false, false);
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "* 回到主界面，进入另一个游戏模式",
                    contentPos + new Vector2(90, 23 + 38 * 3), Color.White * this.aoe, false, false);

                // With no rotation or flip, the Tick points in its sprite's native direction.
                GameManager.CacheManager.Draw(@"MainGame\Tick", new Vector2(128, 358) + ext4, null, Color.White * this.aoe,
                    0f, SpriteEffects.None,
                    new Vector2(1f, 1f));
            }

            // Closing card. It uses the same ext3 and ext4 values as Begin, so the reply text and
            // Tick land in the same places. Pressing while this chapter is showing starts the
            // fade-out in Update.
            if (this.chapter == "Start")
            {
                if (GameManager.Session.Resolution == "800*480")
                {
                    ext3 = Vector2.Zero;
                }
                else if (GameManager.Session.Resolution == "960*640")
                {
                    ext3 = new Vector2(0, 53);
                }
                else if (GameManager.Session.Resolution == "1136*640")
                {
                    ext3 = new Vector2(50, 30);
                    ext4 = new Vector2(100, 30);
                }
                else
                {
                    ext3 = new Vector2(50, 20);
                    ext4 = new Vector2(100, 0);
                }

                // Shifted 12 pixels right of the Begin title's anchor.
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncientL, "开始了",
                titlePos + new Vector2(12,0), Color.Red * this.aoe, false, false);

                string content = "    随便找点事做吧，比如去酒家找老板娘聊个天、\r\n进兵邻国慰问下，什么的。";
                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, content,
                    this.contentPos, Color.Yellow * this.aoe, false, false);

                GameManager.CacheManager.DrawString(GameManager.CoreGame.Current.LightAncient, "好的，我懂的",
                this.startPos + ext3, Color.White * this.aoe, false, false);
                GameManager.CacheManager.Draw(@"MainGame\Tick", new Vector2(500, 300) + ext4, Color.White * this.aoe);
            }

            // Draws the shared control panel last, after the overlay, and passes it the current
            // chapter name.
            GamePanels.ControlPanels.ControlPanel.Current.Draw(this.chapter);
        }

        #endregion
    }
}
