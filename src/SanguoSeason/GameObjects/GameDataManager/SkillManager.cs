/*
 * Runs timed skill effects. SkillPlay covers a skill cast on the main map at a city or a
 * travelling army, and SkillPlayBattle covers a skill shown between two generals on the
 * battlefield. Both are driven by Update with elapsed seconds, which adds to a total time and a
 * one-second tick counter. When the total reaches the owner's UseTime, the object removes itself
 * from its screen's list. On each tick SkillPlay adds soldiers to, or removes them from, the
 * target's generals and keeps the running total on the target's CharacterEffect, which it clears
 * when the skill expires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;

namespace SanguoSeason.GameObjects.GameDataManager
{
    /// <summary>
    /// Holds no state, and its constructor does nothing.
    /// </summary>
    class SkillManager
    {
        public SkillManager()
        {
        }
    }

    /// <summary>
    /// One active map skill, created with its caster's location and its target, either a city or a
    /// travel.
    /// </summary>
    public class SkillPlay
    {
        public SkillOwner SkillOwner;
        public CityData FromCityData;
        public Travel FromTravel;
        public CityData TargetCityData;
        public Travel TargetTravel;
        public AnimatedTexture AnimatedTexture;

        public float TimePassed = 0f;
        public float PerSecondTime = 0f;

        /// <summary>
        /// Returns the city when one is set and the travel otherwise, so both target kinds share
        /// the same CharacterEffect handling.
        /// </summary>
        public ICharacterEffect Effect { get { return (TargetCityData == null) ? (ICharacterEffect)TargetTravel : (ICharacterEffect)TargetCityData; } }

        public SkillPlay(SkillOwner skillOwner, CityData fromCityData, Travel fromTravel, CityData targetCityData, Travel targetTravel)
        {
            this.SkillOwner = skillOwner;
            this.FromCityData = fromCityData;
            this.FromTravel = fromTravel;
            this.TargetCityData = targetCityData;
            this.TargetTravel = targetTravel;
            // AnimatedTexture stays null when the skill has no view, and Update and Draw check for
            // that before using it.
            if (skillOwner.Skill != null && skillOwner.Skill.SkillView)
            {
                this.AnimatedTexture = new AnimatedTexture("MainGame\\Skill-" + skillOwner.Skill.Name, "Skill-" + skillOwner.Skill.Name, null, true, 5)
                {
                    CircleNumberMax = skillOwner.Skill.CircleNumber,
                };
            }
        }

        public void Update(float elapsedTime)
        {
            this.TimePassed += elapsedTime;
            this.PerSecondTime += elapsedTime;
            // Subtracting 1 instead of zeroing keeps the remainder. For example, 0.7 plus 0.5
            // gives 1.2, which ticks once and carries 0.2 into the next second.
            if (this.PerSecondTime >= 1)
            {
                this.PerSecondTime -= 1;
                //技能补兵击兵处理
                if (this.SkillOwner.Skill.MultiAttach)
                {
                    // The travel's list is preferred, and the city's list is used only when it has
                    // generals. Without either, the return also skips this frame's animation
                    // update and expiry check.
                    List<GeneralData> generalDatas = null;
                    if (this.TargetTravel != null && this.TargetTravel.GeneralDataList != null)
                        generalDatas = this.TargetTravel.GeneralDataList;
                    else if (this.TargetCityData != null && this.TargetCityData.OwnGeneralDataList.Count > 0)
                        generalDatas = this.TargetCityData.OwnGeneralDataList;
                    if (generalDatas == null)
                        return;
                    // An AttachTime of -1 means soldiers keep changing until expiry. Once
                    // AttachTime passes, the effect is cleared only if this skill set it, the
                    // target speaks Words2 (or Words2En in English sessions), and every later tick
                    // returns here before changing any soldiers.
                    if (this.SkillOwner.Skill.AttachTime != -1 && this.TimePassed >= this.SkillOwner.Skill.AttachTime)
                    {
                        if (this.Effect.CharacterEffect != null && this.Effect.CharacterEffect.Skill == this.SkillOwner.Skill)
                        {
                            this.Effect.CharacterEffect = null;
                            if (!string.IsNullOrEmpty(this.SkillOwner.Skill.Words2))
                            {
                                if (this.TargetCityData != null)
                                {
                                    CityDataManager.SetTalktexture(this.TargetCityData, new TalkTexture(this.TargetCityData,
                                        new string[] { this.TargetCityData.Satrap },
                                        new string[] { (GameManager.Session.IsEnglish ? this.SkillOwner.Skill.Words2En : this.SkillOwner.Skill.Words2) }, 6));
                                }
                                else
                                {
                                    TravelManager.SetTalkTexture(this.TargetTravel, new TalkTexture(this.TargetTravel,
                                       new string[] { this.TargetTravel.Captain },
                                       new string[] { (GameManager.Session.IsEnglish ? this.SkillOwner.Skill.Words2En : this.SkillOwner.Skill.Words2) }, 6));
                                }
                            }
                        }
                        return;
                    }

                    if (this.SkillOwner.Skill.IncreaseOwnSoldier > 0)
                    {
                        foreach (GeneralData g in generalDatas)
                        {
                            // The change scales with the general's current soldiers and the
                            // caster's intellect. For example, 1000 soldiers × 0.05 × (80/100)
                            // gives 40. Convert.ToInt32 rounds to the nearest value, and anything
                            // below 1 is raised to 1.
                            int plusSoldier = Convert.ToInt32(g.SoldierNumber * this.SkillOwner.Skill.IncreaseOwnSoldier
                                * (this.SkillOwner.GeneralData.Intellect / 100f));
                            plusSoldier = plusSoldier > 1 ? plusSoldier : 1;
                            // The effect is created on the first tick, flagged true for a gain.
                            // Now then adds up every general's change across all ticks.
                            if (this.Effect.CharacterEffect == null)
                                this.Effect.CharacterEffect = new CharacterEffect(new CharacterEffectType[] { CharacterEffectType.SoldierNumber }, true, this.SkillOwner.Skill);
                            this.Effect.CharacterEffect.Now += plusSoldier;
                            g.SoldierNumber += plusSoldier;
                        }
                    }
                    if (this.SkillOwner.Skill.DecreaseEnemySoldier > 0)
                    {
                        foreach (GeneralData g in generalDatas)
                        {
                            // Uses the same formula on the enemy general's own soldier count. Now
                            // still adds the full amount even when the count is later clamped at
                            // zero.
                            int plusSoldier = Convert.ToInt32(g.SoldierNumber * this.SkillOwner.Skill.DecreaseEnemySoldier
                                * (this.SkillOwner.GeneralData.Intellect / 100f));
                            plusSoldier = plusSoldier > 1 ? plusSoldier : 1;
                            if (this.Effect.CharacterEffect == null)
                                this.Effect.CharacterEffect = new CharacterEffect(new CharacterEffectType[] { CharacterEffectType.SoldierNumber }, false, this.SkillOwner.Skill);
                            this.Effect.CharacterEffect.Now += plusSoldier;
                            g.SoldierNumber -= plusSoldier;
                            if (g.SoldierNumber < 0)
                                g.SoldierNumber = 0;
                        }
                    }

                }
            }
          

            // Unlike soldier changes, the animation advances on every frame rather than once per
            // second.
            if (this.SkillOwner.Skill.SkillView && this.AnimatedTexture != null)
            {
                AnimatedTexture.UpdateFrame(elapsedTime);
            }
            // On expiry, the target's effect is cleared whichever skill set it. The object leaves
            // SkillPlayList, the page cache is cleared, and a travel target loses both speed
            // bonuses.
            if (this.TimePassed >= this.SkillOwner.UseTime)
            {
                if (this.Effect != null)
                    this.Effect.CharacterEffect = null;
                MainGameScreen.Current.SkillPlayList.Remove(this);
                CacheManager.Clear(CacheType.Page);
                if (this.TargetTravel != null)
                    this.TargetTravel.SpeedPlus1 = this.TargetTravel.SpeedPlus2 = 0;
            }
        }

        /// <summary>
        /// Draws the frame offset by (60, 70) from the target's map position, minus the screen
        /// scroll.
        /// </summary>
        public void Draw()
        {
            if (this.TargetTravel != null)
            {
                if (this.SkillOwner.Skill.SkillView && this.AnimatedTexture != null)
                {
                    AnimatedTexture.DrawFrame(TargetTravel.nowPos - new Vector2(60, 70) - MainGameScreen.Current.screenPos);
                }
            }
            else if (this.TargetCityData != null)
            {
                if (this.AnimatedTexture != null)
                {
                    AnimatedTexture.DrawFrame(TargetCityData.City.Position - new Vector2(60, 70) - MainGameScreen.Current.screenPos);
                }
            }
        }
    }

    /// <summary>
    /// One battlefield skill animation between two generals. Its per-second tick applies no effect.
    /// </summary>
    public class SkillPlayBattle
    {
        public string Skill;
        public GeneralCharacter Gc1;
        public GeneralCharacter Gc2;
        public bool OrderAsc = true;
        public GeneralCharacter attachGc;
        public GeneralCharacter defendGc;
        public SkillOwner SkillOwner;
        public AnimatedTexture AnimatedTexture;
        public float TimePassed = 0f;
        public float PerSecondTime = 0f;
        public ICharacterEffect Effect;
        public Vector2 Position;

        /// <summary>
        /// OrderAsc decides roles: when true, gc1 attacks and gc2 defends, and when false, the
        /// roles swap.
        /// </summary>
        public SkillPlayBattle(SkillOwner skillOwner, GeneralCharacter gc1, GeneralCharacter gc2, bool orderAsc, Vector2 pos)
        {
            Skill = skillOwner.Skill.Name;
            this.OrderAsc = orderAsc;
            this.SkillOwner = skillOwner;
            this.Gc1 = gc1;
            this.Gc2 = gc2;
            if (this.OrderAsc)
            {
                this.attachGc = this.Gc1;
                this.defendGc = this.Gc2;
            }
            else
            {
                this.attachGc = this.Gc2;
                this.defendGc = this.Gc1;
            }
            if (this.SkillOwner.Skill.SkillView)
            {
                // Passes OrderAsc as the animation's fourth argument. For skills whose name
                // contains "Spirit" with OrderAsc false, it passes true instead and moves the
                // position 208 pixels right.
                bool last = OrderAsc;
                if (last == false && Skill.Contains("Spirit"))
                {
                    last = true;
                    pos += new Vector2(208, 0);
                }
                this.AnimatedTexture = new AnimatedTexture("BattleField\\Skill-" + skillOwner.Skill.Name, "Skill-" + skillOwner.Skill.Name, null, last, 5)
                {
                    CircleNumberMax = skillOwner.Skill.CircleNumber, Position = pos
                };
            }
            // Stores the position, including any shift, even when no animation is built.
            Position = pos;
        }

        public void Update(float elapsedTime)
        {
            this.TimePassed += elapsedTime;
            this.PerSecondTime += elapsedTime;
            if (this.PerSecondTime >= 1)
            {
                this.PerSecondTime -= 1;
            }

            // On expiry, the object leaves SkillPlayBattleList and its asset is removed from the
            // cache. Nulling the texture makes the frame update below and Draw skip it from then
            // on.
            if (this.TimePassed >= this.SkillOwner.UseTime)
            {
               
                BattleFieldScreen.Current.SkillPlayBattleList.Remove(this);
                if (AnimatedTexture != null)
                {
                    CacheManager.Remove(AnimatedTexture.Asset);
                    AnimatedTexture = null;
                }
            }

            // Skill is null-checked here, and the texture check guards against the removal just
            // above.
            if (this.SkillOwner.Skill != null && this.SkillOwner.Skill.SkillView && this.AnimatedTexture != null)
            {
                AnimatedTexture.UpdateFrame(elapsedTime);
            }
        }

        public void Draw()
        {
            if (this.SkillOwner != null && this.SkillOwner.Skill != null && this.SkillOwner.Skill.SkillView && this.AnimatedTexture != null)
            {
                // Null is passed as the position, so the texture draws at the Position set in the
                // constructor.
                AnimatedTexture.DrawFrame(null);
            }
        }
    }
}
