/*
 * Animates one arrow volley flying between two map positions and wears down the target's soldiers
 * while it flies. Source and target are each either a city's data or a travelling group; the
 * constructor reads their positions, picks the heading sprite and a per-heading offset, and plays
 * the arrow sound. Update must run every frame: it applies damage once per accumulated second,
 * moves NowPos along a straight line over Time seconds, repeats the flight Repeat more times after
 * a short gap, then removes the arrow from MainGameScreen.Current.arrowList. Draw shows the sprite
 * only while NowPos has a value.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;

namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// 兵种动画
    /// </summary>
    public class Arrow:Panel
    {
        public CityData FromCityData;
        public Travel FromTravel;
        public CityData TargetCityData;
        public Travel TargetTravel;
        public Direction Direction;
        public Vector2 StartPos;
        public Vector2 EndPos;
        public float Time = 0;
        public float NowTime = 0;
        public int Repeat = 0;
        public int NowRepeat = 0;
        public Vector2? NowPos;
        public Vector2 MovePos;
        private Rectangle Rec;
        /// <summary>
        /// Where the damage counter is kept: the target city when one is given, otherwise the
        /// target travel group.
        /// </summary>
        public ICharacterEffect Effect { get { return TargetCityData == null ? (ICharacterEffect)TargetTravel : (ICharacterEffect)TargetCityData; } }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="fromCityData"></param>
        /// <param name="fromTravel"></param>
        /// <param name="targetCityData"></param>
        /// <param name="targetTravel"></param>
        /// <param name="time"></param>
        /// <param name="repeat"></param>
        public Arrow(CityData fromCityData, Travel fromTravel, CityData targetCityData, Travel targetTravel, float time, int repeat = 0)
        {
            FromCityData = fromCityData;
            FromTravel = fromTravel;
            TargetCityData = targetCityData;
            TargetTravel = targetTravel;
            // The city wins when both of a pair are given; if both are null this line throws.
            StartPos = FromCityData == null ? FromTravel.nowPos : FromCityData.City.Position;
            EndPos = TargetCityData == null ? TargetTravel.nowPos : TargetCityData.City.Position;
            Direction = GenericTools.GetDirection(EndPos - StartPos);
            SeasonBase.Current.PlayEffect("Sound\\ArrowSound");
            Rec = Session.TextureRecs["MainGame\\ArrayUnitDirections#" + Direction.ToString()].Recs[0];
            Time = time;
            Repeat = repeat;
            // Shifts the sprite per heading; a heading without a case gets no shift.
            switch (Direction)
            {
                case Direction.Up:
                    MovePos = new Vector2(-31, -62);
                    break;
                case Direction.RightUp:
                    MovePos = new Vector2(0, -62);
                    break;
                case Direction.Right:
                    MovePos = new Vector2(0, -31);
                    break;
                case Direction.RightDown:
                    MovePos = Vector2.Zero;
                    break;
                case Direction.Down:
                    MovePos = new Vector2(-31, 0);
                    break;
                case Direction.LeftDown:
                    MovePos = new Vector2(-62, 0);
                    break;
                case Direction.Left:
                    MovePos = new Vector2(-62, -31);
                    break;
                case Direction.LeftUp:
                    MovePos = new Vector2(-62, -80);
                    break;
                default:
                    MovePos = Vector2.Zero;
                    break;
            }
        }

        /// <summary>
        /// Seconds gathered toward the next damage tick; only one tick runs per Update, and any
        /// excess carries over to later calls.
        /// </summary>
        private float perSecondTime;
        /// <summary>
        /// 更新函数
        /// </summary>
        /// <param name="elapsedTime"></param>
        public void Update(float elapsedTime)
        {
            #region 递减城池兵力
            perSecondTime += elapsedTime;
            if (perSecondTime >= 1)
            {
                perSecondTime -= 1;
                //计算伤害，需要去掉对方的兵力
                if (TargetCityData != null || TargetTravel != null)
                {

                    foreach (var general in TargetCityData != null ? TargetCityData.OwnGeneralDataList : TargetTravel.GeneralDataList)
                    {
                        // Each general loses 0.2 percent of their soldiers, at least 1: 1500
                        // soldiers lose 3, while 200 gives 0.4, which rounds to 0 and is raised to
                        // 1. Each loss is added to Effect.CharacterEffect.Now, the running total
                        // shown on screen.
                        int value = Convert.ToInt32(general.SoldierNumber * 0.002);
                        value = value > 1 ? value : 1;
                        if (Effect.CharacterEffect == null)
                        {
                            Effect.CharacterEffect = new CharacterEffect(new CharacterEffectType[] { CharacterEffectType.SoldierNumber }, false, null, null);
                        }
                        Effect.CharacterEffect.Now += value;
                        general.SoldierNumber -= value;
                        // Counts stop at zero, though the full value was already added to the
                        // shown total.
                        if (general.SoldierNumber<0)
                        {
                            general.SoldierNumber = 0;
                        }
                    }
                }
            } 
            #endregion
            // A finished flight either restarts at -0.4 seconds, a 0.4 second pause with nothing
            // drawn, or, once Repeat restarts are used, ends the arrow by clearing the shown
            // effect and leaving the screen's list. Repeat 2 gives three flights.
            var nownowtime = NowTime + elapsedTime;
            if (nownowtime > Time)
            {
                if (NowRepeat < Repeat)
                {
                    NowRepeat++;
                    NowTime = -0.4f;
                }
                else
                {
                    Effect.CharacterEffect = null;
                    MainGameScreen.Current.arrowList.Remove(this);
                }
            }
            else
            {
                NowTime = nownowtime;
            }
            // Straight-line progress: with Time 2 and NowTime 0.5 the sprite sits a quarter of the
            // way from start to end, plus MovePos.
            if (NowTime >= 0)
                NowPos = StartPos + MovePos + (EndPos - StartPos) * NowTime / Time;
            else
                NowPos = null;
        }
        /// <summary>
        /// 绘画函数
        /// </summary>
        public void Draw(Vector2 basePos)
        {
            // basePos is added only here, so the stored positions do not include the caller's
            // offset.
            if (NowPos != null)
                CacheManager.Draw("MainGame\\ArrayUnitDirections", NowPos.Value + basePos, Rec, Color.White);
        }
    }
}
