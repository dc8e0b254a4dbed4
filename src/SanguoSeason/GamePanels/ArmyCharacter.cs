/*
 * Draws one army unit on the map and keeps its animations moving. The constructor loads
 * four-heading flag, general and soldier animations, four still frames per figure, and eight boat
 * images looked up in Session.TextureRecs, so that table must already hold those entries.
 * UpdateFrame is meant to run each frame and advances every animation, whatever the current
 * heading. DrawFrame picks what to show from Direction, IsStoped and the travel mode: on land a
 * general and seven soldiers in one of four diagonal headings, on water a boat in one of eight,
 * and for the two station values a building image, each with a flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.Tools;

namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// 部队角色
    /// </summary>
    public class ArmyCharacter
    {
        /// <summary>
        /// Flag animations indexed 0 LeftDown, 1 LeftUp, 2 RightUp, 3 RightDown; the general and
        /// soldier arrays and both still-frame arrays use the same index order.
        /// </summary>
        private AnimatedTexture[] flagTextures;//旗帜
        private AnimatedTexture[] generalTextures;//武将动画
        private AnimatedTexture[] soldierTextures;//士兵动画
        private Vector2 flagPosition;//旗帜坐标
        /// <summary>
        /// Offsets of the seven marching soldiers, added to pos plus a per-heading shift in
        /// DrawFrame.
        /// </summary>
        private Vector2[] soldierPositions;//士兵坐标
        /// <summary>
        /// Source rectangles on the GeneralMoveOn sheet drawn when IsStoped is true, in the same
        /// heading order as generalTextures.
        /// </summary>
        private Rectangle[] restGeneralRecs;
        /// <summary>
        /// Source rectangles on the SoldierMoveOn sheet for stopped soldiers; entries 0 and 1 are
        /// swapped compared with restGeneralRecs.
        /// </summary>
        private Rectangle[] restSoldierRecs;
        /// <summary>
        /// The flag animation names are built from owner in the constructor, so setting Owner later
        /// does not change the flags already created.
        /// </summary>
        public string Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        private string owner = "";//拥有者
        private string[] directions = { "LeftDown", "LeftUp", "RightUp", "RightDown" };
        public Direction Direction { get; set; }//部队方向
        public bool IsOwn = true;
        /// <summary>
        /// Field initializers run before the constructor body, so general and soldier animations
        /// are always built with 7; changing Speed afterwards does not reach them, and flags use
        /// their own fixed 5.
        /// </summary>
        private int speed = 7;
        /// <summary>
        /// Eight boat images in the order Up, RightUp, Right, RightDown, Down, LeftDown, Left,
        /// LeftUp, filled by the constructor loop.
        /// </summary>
        private AlphaTexture[] boatTextures;
        /// <summary>
        /// 移动速度
        /// </summary>
        public int Speed { get { return speed; } set { speed = value; } }
        /// <summary>
        /// 索引
        /// </summary>
        public int Index { get { return (int)Direction; } }
        /// <summary>
        /// 是否停止
        /// </summary>
        public bool IsStoped;
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected;
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="owner">隶属</param>
        public ArmyCharacter(string owner)
        {
            this.owner = owner;
            flagPosition = Vector2.Zero;
            soldierPositions = new Vector2[] { new Vector2(5, 20), new Vector2(0, 42), new Vector2(25, 10), new Vector2(20, 45), new Vector2(30, 28), new Vector2(48, 22), new Vector2(38, 45) };
            //添加动画
            flagTextures = new AnimatedTexture[]
            {
                //旗帜初始化
                new AnimatedTexture("Share\\Flag-Travel", owner + "LeftDown", speed:5),
                new AnimatedTexture("Share\\Flag-Travel",owner + "LeftUp", speed:5),
                new AnimatedTexture("Share\\Flag-Travel",owner + "RightUp", speed:5),
                new AnimatedTexture("Share\\Flag-Travel",owner + "RightDown", speed:5)
            };
            // Generals and soldiers use the heading names without the owner prefix, so their
            // animations are the same for every owner.
            generalTextures = new AnimatedTexture[] { 
                //武将动画初始化
                new AnimatedTexture("MainGame\\GeneralMoveOn", "LeftDown",speed:speed), 
                new AnimatedTexture("MainGame\\GeneralMoveOn","LeftUp",speed:speed),
                new AnimatedTexture("MainGame\\GeneralMoveOn","RightUp" ,speed:speed),
                new AnimatedTexture("MainGame\\GeneralMoveOn","RightDown",speed:speed)
            };
            soldierTextures = new AnimatedTexture[] { 
                //士兵动画
                new AnimatedTexture("MainGame\\SoldierMoveOn", "LeftDown",speed:speed), 
                new AnimatedTexture("MainGame\\SoldierMoveOn","LeftUp",speed:speed),
                new AnimatedTexture("MainGame\\SoldierMoveOn","RightUp",speed:speed),
                new AnimatedTexture("MainGame\\SoldierMoveOn","RightDown",speed:speed)
            };
            restGeneralRecs = new Rectangle[] { 
                //静止的武将图片
                new Rectangle(100, 200, 50, 50), 
                new Rectangle(150, 200, 50, 50),
                new Rectangle(0, 200, 50, 50),
                new Rectangle(50, 200, 50, 50)
            };
            restSoldierRecs = new Rectangle[] { 
                //静止的士兵图片
                new Rectangle(150, 200, 50, 50), 
                new Rectangle(100, 200, 50, 50),
                new Rectangle(0, 200, 50, 50),
                new Rectangle(50, 200, 50, 50)
            };
            // Heading names in boatTextures order; each forms the key "MainGame\BoatSea-360#" plus
            // the name, whose first rectangle becomes that boat's image.
            string[] strs = new string[] {"Up","RightUp","Right","RightDown","Down","LeftDown","Left","LeftUp"};
            boatTextures = new AlphaTexture[8];
            for (int i = 0; i < 8; i++)
            {
                var path = "MainGame\\BoatSea-360#" + strs[i];
                var rec = Session.TextureRecs[path];
                // All eight boats draw from the same sheet; only the source rectangle differs.
                boatTextures[i] = new AlphaTexture("MainGame\\BoatSea-360",new Rectangle?(rec.Recs[0]));
            }
        }
        /// <summary>
        /// 更新帧动画
        /// </summary>
        /// <param name="elapsed"></param>
        public void UpdateFrame(float elapsed)
        {
                // All headings advance on every call, not just the one being drawn, so they stay
                // in step when the unit turns.
                UpdateTexture(flagTextures, elapsed);
                UpdateTexture(generalTextures, elapsed);
                UpdateTexture(soldierTextures, elapsed);
                foreach (AlphaTexture item in boatTextures)
                    item.Update(elapsed);
        }
        /// <summary>
        /// 更新帧动画
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="elapsed"></param>
        public void UpdateTexture(AnimatedTexture[] texture, float elapsed)
        {
            // Shared helper for the three AnimatedTexture arrays; an empty array does nothing.
            foreach (AnimatedTexture tex in texture)
            {
                tex.UpdateFrame(elapsed);
            }
        }
        /// <summary>
        /// 绘画
        /// </summary>
        /// <param name="pos"></param>
        public void DrawFrame(Vector2 pos, TravelMode travelMode)
        {
            // Set on each soldier animation before drawing and passed to most still images; the
            // still general for RightDown and LeftUp gets no scale argument, and the general
            // animations never have Scale set here.
            float scale = 0.7f;
            //陆地上只有四个斜方向
            if (travelMode == TravelMode.Land)
            {
                // The remapping writes back to Direction, so it persists: Up becomes RightUp,
                // Right becomes RightDown, Down becomes LeftDown, Left becomes LeftUp, and a later
                // water draw keeps the diagonal heading.
                if (Direction == Direction.Up)
                    Direction = Direction.RightUp;
                else if (Direction == Direction.Right)
                    Direction = Direction.RightDown;
                else if (Direction == Direction.Down)
                    Direction = Direction.LeftDown;
                else if (Direction == Direction.Left)
                    Direction = Direction.LeftUp;
            }
            // Each heading has its own offsets from pos to line up sprites of different sizes; the
            // four straight headings are only reached on water and use the flag of the diagonal
            // that the land remapping would pick.
            switch (Direction)
            {
                case Direction.Up:
                    boatTextures[0].Position = pos + new Vector2(-66, -20);
                    boatTextures[0].Draw();
                    flagTextures[2].DrawFrame(pos + new Vector2(-30, -48));
                    break;
                case Direction.RightUp:
                    if (travelMode == TravelMode.Land)
                    {
                        if (!IsStoped)
                        {
                            // The general is drawn before the soldiers here and in LeftUp, but
                            // after them in RightDown and LeftDown, so the draw order differs by
                            // heading.
                            this.generalTextures[2].DrawFrame(pos + new Vector2(-30,-20));
                            foreach (var p in soldierPositions)
                            {
                                soldierTextures[2].Scale = scale;
                                // Worked example: soldier offset (5, 20) with pos (100, 100) lands
                                // at (15, 73).
                                soldierTextures[2].DrawFrame(p + pos + new Vector2(-90, -47));
                            }
                        }
                        else
                        {
                            // Both still images use restSoldierRecs[2], which is the same
                            // rectangle as restGeneralRecs[2], at the same spot.
                            CacheManager.Draw("MainGame\\GeneralMoveOn", pos + new Vector2(-50, 50), restSoldierRecs[2], Color.White, SpriteEffects.None, scale);
                            CacheManager.Draw("MainGame\\SoldierMoveOn", pos + new Vector2(-50, 50), restSoldierRecs[2], Color.White, SpriteEffects.None, scale);
                        }
                    }
                    else
                    {
                        boatTextures[1].Position = pos + new Vector2(-80, -35);
                        boatTextures[1].Draw();
                    }
                    // In this heading the flag is drawn on land and water alike, after the figures
                    // or the boat.
                    flagTextures[2].DrawFrame(pos + new Vector2(-30, -48));
                    break;

                case Direction.Right:
                    boatTextures[2].Position = pos + new Vector2(-100, -60);
                    boatTextures[2].Draw();
                    flagTextures[3].DrawFrame(pos + new Vector2(-30, -48));
                    break;
                case Direction.RightDown:
                    if (travelMode == TravelMode.Land)
                    {
                        if (!IsStoped)
                        {
                            foreach (var p in soldierPositions)
                            {
                                soldierTextures[3].Scale = scale;
                                soldierTextures[3].DrawFrame(p + pos + new Vector2(-57, -95));
                            }
                        }
                        else
                        {
                            CacheManager.Draw("MainGame\\SoldierMoveOn", pos, restSoldierRecs[3], Color.White, SpriteEffects.None, scale);
                        }
                        if (!IsStoped)
                        {
                            this.generalTextures[3].DrawFrame(pos + new Vector2(-35, -35));
                        }
                        else
                        {
                            // Subtracting (-10, 42) places the still general at pos + (10, -42),
                            // above and to the right of the soldiers.
                            CacheManager.Draw("MainGame\\GeneralMoveOn", pos - new Vector2(-10, 42), restGeneralRecs[3], Color.White);
                        }
                        flagTextures[3].DrawFrame(pos + new Vector2(-30, -48));
                    }
                    else
                    {
                        boatTextures[3].Position = pos + new Vector2(-90, -90);
                        boatTextures[3].Draw();
                        flagTextures[3].DrawFrame(pos + new Vector2(-30, -48));
                    }
                    break;
                case Direction.Down:
                    boatTextures[4].Position = pos + new Vector2(-60, -100);
                    boatTextures[4].Draw();
                    flagTextures[0].DrawFrame(pos + new Vector2(0, -48));
                    break;
                case Direction.LeftDown:
                    if (travelMode == TravelMode.Land)
                    {
                        if (!IsStoped)
                        {
                            foreach (var p in soldierPositions)
                            {
                                soldierTextures[0].Scale = scale;
                                soldierTextures[0].DrawFrame(p + pos + new Vector2(15, -48));
                            }
                        }
                        else
                        {
                            CacheManager.Draw("MainGame\\SoldierMoveOn", pos, restSoldierRecs[0], Color.White, SpriteEffects.None, scale);
                        }
                        // In this heading the flag is drawn between the soldiers and the general.
                        flagTextures[0].DrawFrame(pos + new Vector2(0, -48));
                        if (!IsStoped)
                        {
                            this.generalTextures[0].DrawFrame(pos + new Vector2(-15, -25));
                        }
                        else
                        {
                            CacheManager.Draw("MainGame\\GeneralMoveOn", pos + new Vector2(-35, -38), restGeneralRecs[0], Color.White, SpriteEffects.None, scale);
                        }
                    }
                    else
                    {
                        boatTextures[5].Position = pos + new Vector2(-25, -90);
                        boatTextures[5].Draw();
                        flagTextures[0].DrawFrame(pos + new Vector2(0, -48));
                    }
                    break;
                case Direction.Left:
                    boatTextures[6].Position = pos + new Vector2(-25, -60);
                    boatTextures[6].Draw();
                    flagTextures[1].DrawFrame(pos + new Vector2(0, -48));
                    break;
                case Direction.LeftUp:
                    if (travelMode == TravelMode.Land)
                    {
                        if (!IsStoped)
                        {
                            this.generalTextures[1].DrawFrame(pos + new Vector2(-20, -15));
                            foreach (var p in soldierPositions)
                            {
                                soldierTextures[1].Scale = scale;
                                soldierTextures[1].DrawFrame(p + pos + new Vector2(-42, -5));
                            }
                        }
                        else
                        {
                            // pos - (35, 90) equals pos + (-35, -90).
                            CacheManager.Draw("MainGame\\GeneralMoveOn", pos - new Vector2(35,90), restGeneralRecs[1], Color.White);
                            CacheManager.Draw("MainGame\\SoldierMoveOn", pos, restSoldierRecs[1], Color.White, SpriteEffects.None, scale);
                        }
                    }
                    else
                    {
                        boatTextures[7].Position = pos + new Vector2(-35, -35);
                        boatTextures[7].Draw();
                    }
                    flagTextures[1].DrawFrame(pos + new Vector2(0, -48));
                    break;
                // Station values show a building in place of troops, whatever the travel mode,
                // with the LeftUp flag.
                case Direction.Residence:
                    CacheManager.Draw("MainGame\\Battalion", pos - new Vector2(9, 9), null, Color.White);
                    flagTextures[1].DrawFrame(pos + new Vector2(0, -48));
                    break;
                case Direction.FarmStation:
                    CacheManager.Draw("MainGame\\Farm", pos - new Vector2(12, 12), null, Color.White);
                    flagTextures[1].DrawFrame(pos + new Vector2(0, -48));
                    break;
                // Any other Direction value draws nothing.
                default:
                    break;
            }
        }
    }
}
