/*
 * Validates and carries out skills cast by a general from a city or a travelling force onto
 * another city or force. CheckSkillTarget checks range and side and returns a message for the
 * player. ProcessSkill builds a SkillPlay record, shows the general's spoken line, applies the
 * stat changes through ProcessSkillEffect, and queues the record on the main screen's
 * SkillPlayList. ProcessSkillEffect edits the target's generals and records each change through
 * PerformSkillEffect as a CharacterEffect on the target.
 */
using System;
using System.Linq;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using Microsoft.Xna.Framework;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GamePanels;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Keeps no state of its own; everything it changes lives on the cities, forces, Session and
    /// MainGameScreen.Current it is given or reaches.
    /// </summary>
    public static class SkillPlayManager
    {
        /// <summary>
        /// Returns true for a valid target. Otherwise it returns false and sets message to a
        /// Chinese or English reason, chosen by Session.IsEnglish; message is left unchanged on
        /// success. Chinese text uses the skill's Display name, and English text uses the SkillType
        /// name.
        /// </summary>
        public static bool CheckSkillTarget(SkillOwner skillOwner, CityData fromCity, Travel fromTravel, CityData targetCity, Travel targetTravel, ref string message)
        {
            if (skillOwner == null || skillOwner.Skill == null)
            {
                message = "无法施用";
                return false;
            }
            if (fromCity == null && fromTravel == null)
            {
                message = "无法施用";
                return false;
            }
            if (targetCity == null && targetTravel == null)
            {
                message = "无法施用";
                return false;
            }
            // A city's fixed position is used when a city is given, otherwise the force's current
            // nowPos; the distance between the two positions decides range.
            Vector2 vector = (fromCity != null) ? fromCity.City.Position : fromTravel.nowPos;
            Vector2 vector2 = (targetCity != null) ? targetCity.City.Position : targetTravel.nowPos;
            float num = Vector2.Distance(vector, vector2);
            // DaoistMagic reaches 420 units and every other skill 108. For example, source (0,0)
            // and target (300,300) are about 424.3 apart, too far for DaoistMagic, while target
            // (60,80) is 100 away, inside both ranges.
            if (skillOwner.Skill.Type == SkillType.DaoistMagic)
            {
                if ((double)num <= 420.0)
                {
                    // Once in range, DaoistMagic must go to a different city or force than its
                    // source (compared by reference), and that target must be the caster's own.
                    if ((fromCity != null && fromCity == targetCity) || (fromTravel != null && fromTravel == targetTravel))
                    {
                        message = ((!Session.IsEnglish) ? (skillOwner.Skill.Display + " 目标不可所在城池或军营") : (string.Concat(skillOwner.Skill.Type) + " Target can't be own"));
                        bool result = false;
                        return result;
                    }
                    if ((targetCity != null && !targetCity.IsOwn) || (targetTravel != null && !targetTravel.IsOwn))
                    {
                        message = ((!Session.IsEnglish) ? (skillOwner.Skill.Display + " 目标须是己方城池或军营") : (string.Concat(skillOwner.Skill.Type) + " Target must be own"));
                        bool result = false;
                        return result;
                    }
                    return true;
                }
                else
                {
                    message = ((!Session.IsEnglish) ? (skillOwner.Skill.Display + " 因距离过远无法施用") : (string.Concat(skillOwner.Skill.Type) + " Distance is too far to use"));
                    return false;
                }
            }
            else
            {
                if ((double)num <= 108.0)
                {
                    // Within 108 units the side rule depends on the type: TurboSpeed needs an own
                    // force and refuses any city target, AdvanceMorale accepts an own city or
                    // force, and every other type needs an enemy target.
                    if (skillOwner.Skill.Type == SkillType.TurboSpeed)
                    {
                        if (targetTravel == null || !targetTravel.IsOwn)
                        {
                            message = ((!Session.IsEnglish) ? (skillOwner.Skill.Display + " 必须选择己方部队") : (string.Concat(skillOwner.Skill.Type) + " Target must be own"));
                            bool result = false;
                            return result;
                        }
                        return true;
                    }
                    else
                    {
                        if (skillOwner.Skill.Type == SkillType.AdvanceMorale)
                        {
                            if ((targetCity != null && targetCity.IsOwn) || (targetTravel != null && targetTravel.IsOwn))
                            {
                                return true;
                            }
                            message = ((!Session.IsEnglish) ? (skillOwner.Skill.Display + " 必须选择己方城池或军营") : (string.Concat(skillOwner.Skill.Type) + " Target must be own"));
                            bool result = false;
                            return result;
                        }
                        else
                        {
                            // When both target arguments are set, either one being own refuses the
                            // cast.
                            if ((targetCity != null && targetCity.IsOwn) || (targetTravel != null && targetTravel.IsOwn))
                            {
                                message = ((!Session.IsEnglish) ? (skillOwner.Skill.Display + " 必须选择敌方城池或军营") : (string.Concat(skillOwner.Skill.Type) + " Target can't be own"));
                                bool result = false;
                                return result;
                            }
                            return true;
                        }
                    }
                }
                else
                {
                    message = ((!Session.IsEnglish) ? (skillOwner.Skill.Display + " 因距离过远无法施用") : (string.Concat(skillOwner.Skill.Type) + " Distance is too far to use"));
                    return false;
                }
            }
        }

        public static void ProcessSkillRandom(CityData fromCityData, Travel fromTravel, CityData targetCityData, Travel targetTravel)
        {
        }

        /// <summary>
        /// Builds a SkillPlay record that starts aimed at the given target, shows the spoken line,
        /// applies effects, and finally adds the record to MainGameScreen.Current.SkillPlayList.
        /// </summary>
        public static void ProcessSkill(SkillOwner skill, CityData fromCityData, Travel fromTravel, CityData targetCityData, Travel targetTravel)
        {
            SkillPlay play = new SkillPlay(skill, fromCityData, fromTravel, targetCityData, targetTravel);
            // Stays null when the skill has no words; the DaoistMagic handlers below set members
            // on it only when it exists.
            TalkTexture talkTexture = null;
            // The spoken line appears only when the skill has Words, using WordsEn in English; it
            // is attached to the source city when one is given, otherwise to the source force.
            if (skill.Skill != null && !string.IsNullOrEmpty(skill.Skill.Words))
            {
                if (fromCityData != null)
                {
                    talkTexture = new TalkTexture(fromCityData, new string[]
					{
						skill.General
					}, new string[]
					{
						Session.IsEnglish ? skill.Skill.WordsEn : skill.Skill.Words
					}, 6f);
                    CityDataManager.SetTalktexture(fromCityData, talkTexture);
                }
                else if (fromTravel != null)
                {
                    talkTexture = new TalkTexture(fromTravel, new string[]
					{
						skill.General
					}, new string[]
					{
						Session.IsEnglish ? skill.Skill.WordsEn : skill.Skill.Words
					}, 6f);
                    TravelManager.SetTalkTexture(fromTravel, talkTexture);
                }
            }
            // Stat effects and the source's SkillCurrent cost are applied at once for every skill
            // type, before the DaoistMagic handling below.
            SkillPlayManager.ProcessSkillEffect(skill, fromCityData, fromTravel, targetCityData, targetTravel, true);
            // For DaoistMagic the play record is re-aimed at the source and the camera jumps
            // there. A handler added to the AI's SeasonEvent later jumps the camera to the target
            // and moves the record and the spoken line there; SeasonEventTime is set to 3 in each
            // case that adds a handler.
            if (skill != null && skill.Skill != null && skill.Skill.Type == SkillType.DaoistMagic)
            {
                play.TargetCityData = null;
                play.TargetTravel = null;
                // Here a force source is checked before a city source, unlike the other source
                // checks in this class.
                if (fromTravel != null)
                {
                    MainGameScreen.Current.SetScreenPos(fromTravel.nowPos);
                    play.TargetTravel = fromTravel;
                    fromTravel.SpeedPlus1 = -fromTravel.Speed;
                    if (targetCityData != null)
                    {
                        // The target also pays the skill's Consume, floored at 0, on top of the
                        // cost ProcessSkillEffect already took from the source.
                        targetCityData.SkillCurrent -= skill.Skill.Consume;
                        if (targetCityData.SkillCurrent < 0)
                        {
                            targetCityData.SkillCurrent = 0;
                        }
                        // The handler captures play, talkTexture and the arguments, so it acts on
                        // these same objects when the event fires; for a force source it calls
                        // TravelManager.Arrived with the target city's Name.
                        Session.CurrentGameAI.SeasonEvent += delegate (object sender0, EventArgs e0)
                        {
                            MainGameScreen.Current.SetScreenPos(targetCityData.City.Position);
                            TravelManager.Arrived(fromTravel, targetCityData.Name);
                            play.TargetTravel = null;
                            play.TargetCityData = targetCityData;
                            if (talkTexture != null)
                            {
                                talkTexture.Travel = null;
                                talkTexture.CityData = targetCityData;
                            }
                        };
                        Session.CurrentGameAI.SeasonEventTime = 3f;
                    }
                    else if (targetTravel != null)
                    {
                        targetTravel.SkillCurrent -= skill.Skill.Consume;
                        if (targetTravel.SkillCurrent < 0)
                        {
                            targetTravel.SkillCurrent = 0;
                        }
                        Session.CurrentGameAI.SeasonEvent += delegate (object sender0, EventArgs e0)
                        {
                            MainGameScreen.Current.SetScreenPos(targetTravel.nowPos);
                            // A force target is passed to TravelManager.Arrived as its Captain
                            // followed by "Travel".
                            TravelManager.Arrived(fromTravel, targetTravel.Captain + "Travel");
                            play.TargetCityData = null;
                            play.TargetTravel = targetTravel;
                            if (talkTexture != null)
                            {
                                talkTexture.Travel = targetTravel;
                                talkTexture.CityData = null;
                            }
                        };
                        Session.CurrentGameAI.SeasonEventTime = 3f;
                    }
                }
                else if (fromCityData != null && fromCityData.City != null)
                {
                    // From a city source, the handler moves the caster's GeneralData out of the
                    // source city and into the target city or force.
                    MainGameScreen.Current.SetScreenPos(fromCityData.City.Position);
                    play.TargetCityData = fromCityData;
                    if (targetCityData != null)
                    {
                        targetCityData.SkillCurrent -= skill.Skill.Consume;
                        if (targetCityData.SkillCurrent < 0)
                        {
                            targetCityData.SkillCurrent = 0;
                        }
                        Session.CurrentGameAI.SeasonEvent += delegate (object sender0, EventArgs e0)
                        {
                            MainGameScreen.Current.SetScreenPos(targetCityData.City.Position);
                            fromCityData.RemoveGeneralData(skill.GeneralData);
                            targetCityData.AddGeneralData(skill.GeneralData);
                            play.TargetTravel = null;
                            play.TargetCityData = targetCityData;
                            if (talkTexture != null)
                            {
                                talkTexture.Travel = null;
                                talkTexture.CityData = targetCityData;
                            }
                        };
                        Session.CurrentGameAI.SeasonEventTime = 3f;
                    }
                    else if (targetTravel != null)
                    {
                        targetTravel.SkillCurrent -= skill.Skill.Consume;
                        if (targetTravel.SkillCurrent < 0)
                        {
                            targetTravel.SkillCurrent = 0;
                        }
                        Session.CurrentGameAI.SeasonEvent += delegate (object sender0, EventArgs e0)
                        {
                            MainGameScreen.Current.SetScreenPos(targetTravel.nowPos);
                            fromCityData.RemoveGeneralData(skill.GeneralData);
                            targetTravel.AddGeneralData(skill.GeneralData);
                            play.TargetTravel = targetTravel;
                            play.TargetCityData = null;
                            if (talkTexture != null)
                            {
                                talkTexture.Travel = targetTravel;
                                talkTexture.CityData = null;
                            }
                        };
                        Session.CurrentGameAI.SeasonEventTime = 3f;
                    }
                }
            }
            // The sound name is prefixed with the Sound folder before playing.
            if (skill.Skill != null && !string.IsNullOrEmpty(skill.Skill.Sound))
            {
                SeasonBase.Current.PlayEffect("Sound\\" + skill.Skill.Sound);
            }
            // The record is added last, so it already holds its first target and is re-aimed later
            // by any pending handler.
            MainGameScreen.Current.SkillPlayList.Add(play);
        }

        /// <summary>
        /// When reduceSkill is true, charges Consume to the source's SkillCurrent first, preferring
        /// a source city over a source force and flooring at 0 (SkillCurrent 20 with Consume 30
        /// gives 0). It then applies the skill's stat changes to the target's generals.
        /// </summary>
        public static void ProcessSkillEffect(SkillOwner so, CityData fromCityData, Travel fromTravel, CityData targetCityData, Travel targetTravel, bool reduceSkill)
        {
            if (so == null || so.Skill == null)
            {
                return;
            }
            if (reduceSkill)
            {
                if (fromCityData != null)
                {
                    fromCityData.SkillCurrent -= so.Skill.Consume;
                    if (fromCityData.SkillCurrent < 0)
                    {
                        fromCityData.SkillCurrent = 0;
                    }
                }
                else if (fromTravel != null)
                {
                    fromTravel.SkillCurrent -= so.Skill.Consume;
                    if (fromTravel.SkillCurrent < 0)
                    {
                        fromTravel.SkillCurrent = 0;
                    }
                }
            }
            // Skills with MultiAttach set make no stat changes here, though the cost above is
            // still charged.
            if (!so.Skill.MultiAttach)
            {
                System.Collections.Generic.List<GeneralData> list = null;
                // Uses the target city's OwnGeneralDataList when it is not empty, otherwise the
                // target force's GeneralDataList; with neither, nothing below runs.
                if (targetCityData != null && targetCityData.OwnGeneralDataList != null && targetCityData.OwnGeneralDataList.Count > 0)
                {
                    list = targetCityData.OwnGeneralDataList;
                }
                else if (targetTravel != null && targetTravel.GeneralDataList != null && targetTravel.GeneralDataList.Count > 0)
                {
                    list = targetTravel.GeneralDataList;
                }
                if (list != null && list.Count != 0)
                {
                    // Each block changes every general in the list, clamps the result and records
                    // the per-general amount through PerformSkillEffect. Morale and fealty stay
                    // within 0 to 100, while health is capped at 100 on increase and floored at 10
                    // on decrease. Several blocks can fire for one skill, and each records its own
                    // entry.
                    if (so.Skill.IncreaseOwnMorale > 0)
                    {
                        list.ForEach(delegate (GeneralData ge)
                        {
                            ge.SoldierMorale += so.Skill.IncreaseOwnMorale;
                            if (ge.SoldierMorale > 100)
                            {
                                ge.SoldierMorale = 100;
                            }
                        });
                        SkillPlayManager.PerformSkillEffect(targetCityData, targetTravel, CharacterEffectType.Morale, so.Skill.IncreaseOwnMorale, true, so.Skill);
                    }
                    if (so.Skill.DecreaseEnemyMorale > 0)
                    {
                        list.ForEach(delegate (GeneralData ge)
                        {
                            ge.SoldierMorale -= so.Skill.DecreaseEnemyMorale;
                            if (ge.SoldierMorale < 0)
                            {
                                ge.SoldierMorale = 0;
                            }
                        });
                        SkillPlayManager.PerformSkillEffect(targetCityData, targetTravel, CharacterEffectType.Morale, so.Skill.DecreaseEnemyMorale, false, so.Skill);
                    }
                    if (so.Skill.IncreaseOwnFealty > 0)
                    {
                        list.ForEach(delegate (GeneralData ge)
                        {
                            ge.Fealty += so.Skill.IncreaseOwnFealty;
                            if (ge.Fealty > 100)
                            {
                                ge.Fealty = 100;
                            }
                        });
                        SkillPlayManager.PerformSkillEffect(targetCityData, targetTravel, CharacterEffectType.Fealty, so.Skill.IncreaseOwnFealty, true, so.Skill);
                    }
                    if (so.Skill.DecreaseEnemyFealty > 0)
                    {
                        list.ForEach(delegate (GeneralData ge)
                        {
                            ge.Fealty -= so.Skill.DecreaseEnemyFealty;
                            if (ge.Fealty < 0)
                            {
                                ge.Fealty = 0;
                            }
                        });
                        SkillPlayManager.PerformSkillEffect(targetCityData, targetTravel, CharacterEffectType.Fealty, so.Skill.DecreaseEnemyFealty, false, so.Skill);
                    }
                    if (so.Skill.IncreaseOwnHealth > 0)
                    {
                        list.ForEach(delegate (GeneralData ge)
                        {
                            ge.Health += so.Skill.IncreaseOwnHealth;
                            if (ge.Health > 100)
                            {
                                ge.Health = 100;
                            }
                        });
                        SkillPlayManager.PerformSkillEffect(targetCityData, targetTravel, CharacterEffectType.Health, so.Skill.IncreaseOwnHealth, true, so.Skill);
                    }
                    if (so.Skill.DecreaseEnemyHealth > 0)
                    {
                        list.ForEach(delegate (GeneralData ge)
                        {
                            ge.Health -= so.Skill.DecreaseEnemyHealth;
                            if (ge.Health < 10)
                            {
                                ge.Health = 10;
                            }
                        });
                        SkillPlayManager.PerformSkillEffect(targetCityData, targetTravel, CharacterEffectType.Health, so.Skill.DecreaseEnemyHealth, false, so.Skill);
                    }
                    // Soldier changes scale with each general's own SoldierNumber and the caster's
                    // Intellect: 1000 soldiers with IncreaseOwnSoldier 0.2 and Intellect 80 give
                    // Convert.ToInt32(1000 × 0.2 × 0.8) = 160. The reported total sums the
                    // computed amounts, so it can exceed what the MaxSoldier cap let through.
                    if (so.Skill.IncreaseOwnSoldier > 0f)
                    {
                        int num = 0;
                        foreach (GeneralData current in list)
                        {
                            int num2 = Convert.ToInt32((float)current.SoldierNumber * so.Skill.IncreaseOwnSoldier * (so.GeneralData.Intellect / 100f));
                            current.SoldierNumber += num2;
                            if (current.SoldierNumber > current.MaxSoldier)
                            {
                                current.SoldierNumber = current.MaxSoldier;
                            }
                            num += num2;
                        }
                        SkillPlayManager.PerformSkillEffect(targetCityData, targetTravel, CharacterEffectType.SoldierNumber, num, true, so.Skill);
                    }
                    // Losses use the same formula with counts floored at 0; the reported total
                    // likewise ignores the floor.
                    if (so.Skill.DecreaseEnemySoldier > 0f)
                    {
                        int num3 = 0;
                        foreach (GeneralData current2 in list)
                        {
                            int num4 = Convert.ToInt32((float)current2.SoldierNumber * so.Skill.DecreaseEnemySoldier * (so.GeneralData.Intellect / 100f));
                            current2.SoldierNumber -= num4;
                            if (current2.SoldierNumber < 0)
                            {
                                current2.SoldierNumber = 0;
                            }
                            num3 += num4;
                        }
                        SkillPlayManager.PerformSkillEffect(targetCityData, targetTravel, CharacterEffectType.SoldierNumber, num3, false, so.Skill);
                    }
                    // Speed effects need a target force and write SpeedPlus2 directly rather than
                    // changing the generals; when a skill has both, the decrease runs last and its
                    // value is what remains.
                    if (so.Skill.IncreaseOwnSpeed > 0 && targetTravel != null)
                    {
                        targetTravel.TravelState = TravelState.NormalSpeed;
                        targetTravel.SpeedPlus2 = so.Skill.IncreaseOwnSpeed;
                    }
                    if (so.Skill.DecreaseEnemySpeed > 0 && targetTravel != null)
                    {
                        // Uses the same SpeedPlus2 field as the speed increase and stores the
                        // negated amount.
                        targetTravel.SpeedPlus2 = -so.Skill.DecreaseEnemySpeed;
                    }
                }
            }
        }

        /// <summary>
        /// Records a stat change on the target city, or on the target force when no city is given.
        /// The record is a CharacterEffect that lists change types and their amounts in End, built
        /// with this call's increase flag, skill and 3.5f.
        /// </summary>
        public static void PerformSkillEffect(CityData targetCityData, Travel targetTravel, CharacterEffectType type, int num, bool increase, Skill skill)
        {
            if (targetCityData == null && targetTravel == null)
            {
                return;
            }
            ICharacterEffect characterEffect;
            if (targetCityData == null)
            {
                characterEffect = targetTravel;
            }
            else
            {
                characterEffect = targetCityData;
            }
            if (characterEffect != null)
            {
                CharacterEffect characterEffect2;
                // When the target's current effect has Now of 0, the new type and amount are
                // appended to a copy of it. For example, Type [Morale] and End [10] plus Fealty 5
                // give [Morale, Fealty] and [10, 5]. The combined effect takes this call's
                // increase flag and skill, replacing those of the earlier entries.
                if (characterEffect.CharacterEffect != null && characterEffect.CharacterEffect.Now == 0)
                {
                    characterEffect2 = new CharacterEffect(characterEffect.CharacterEffect.Type.Concat(new CharacterEffectType[]
					{
						type
					}).ToArray<CharacterEffectType>(), increase, skill, new float?(3.5f));
                    // Every amount is appended, so End stays as long as Type and in the same
                    // order.
                    characterEffect2.End = characterEffect.CharacterEffect.End.Concat(new int[]
					{
						num
					}).ToArray<int>();
                    characterEffect.CharacterEffect = characterEffect2;
                }
                else
                {
                    // Otherwise, including when the target has no effect yet, a one-entry effect
                    // replaces the existing one.
                    characterEffect2 = new CharacterEffect(new CharacterEffectType[]
					{
						type
					}, increase, skill, new float?(3.5f));
                    characterEffect2.End = new int[]
					{
						num
					};
                    characterEffect.CharacterEffect = characterEffect2;
                }
            }
        }
    }
}
