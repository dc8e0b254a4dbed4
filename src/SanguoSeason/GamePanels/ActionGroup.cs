/*
 * Turns an action group type into a fixed script of animation actions and steps through it one
 * call at a time. The constructor picks the script for the given group type, points CurrentAction
 * at its first entry and leaves CurrentActionIndex at zero. Each NextAction call advances the
 * index. At the end, a looping group wraps to the first entry. A one-shot group instead sets
 * IsStop, parks the index at -1 and falls back to a standing pose facing the same side as its last
 * action. Callers read CurrentAction after each step, and once IsStop is set further NextAction
 * calls change nothing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameManager;

namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// 动作组
    /// </summary>
    public class ActionGroup
    {
        /// <summary>
        /// 动作组Id
        /// </summary>
        public ActionGroupType ActionGroupType { get; set; }

        /// <summary>
        /// 动作组中动作列表
        /// </summary>
        public ActionType[] ActionTypes { get; set; }

        /// <summary>
        /// 当前动作组是否循环执行
        /// </summary>
        public bool DoCircle { get; set; }

        /// <summary>
        /// 当前正在执行的动作
        /// </summary>
        public ActionType CurrentAction { get; set; }

        /// <summary>
        /// 当前动作组中动作的索引
        /// </summary>
        public int CurrentActionIndex { get; set; }

        /// <summary>
        /// 当前动作组是否结束
        /// </summary>
        public bool IsStop { get; set; }

        /// <summary>
        /// Sets up a group in its starting state: not stopped, CurrentActionIndex at zero (the int
        /// default, never assigned here) and CurrentAction on the first scripted entry. Each case
        /// assigns a non-empty array, which the read of element zero at the end depends on. Every
        /// Left group uses only Left actions and every Right group only Right ones. That matters
        /// because NextAction picks the final standing pose from the action's name.
        /// </summary>
        public ActionGroup(ActionGroupType actionGroupType, bool doCircle)
        {
            ActionGroupType = actionGroupType;
            DoCircle = doCircle;
            // IsStop starts false for looping and one-shot groups alike; only NextAction sets it.
            IsStop = false;
            //动作组
            switch (ActionGroupType)
            {
                //左
                case ActionGroupType.CommonAttachLeft:
                    //左防御
                    ActionTypes = new ActionType[]
                    {
                        ActionType.Attach1Left,
                        ActionType.Attach1Left,
                        ActionType.Attach2Left,
                        ActionType.Attach2Left,
                        ActionType.DefenceLeft,
                        ActionType.StickLeft
                    };
                    break;
                //右
                case ActionGroupType.CommonAttachRight:
                    //右防御
                    ActionTypes = new ActionType[]
                    {
                        ActionType.Attach1Right,
                        ActionType.StickRight,
                        ActionType.Attach2Right,
                        ActionType.DefenceRight,
                        ActionType.Attach2Right,
                        ActionType.StickRight
                    };
                    break;
                //左满招
                case ActionGroupType.FullAttachLeft:
                    // Six entries, so a one-shot run needs six NextAction calls to stop: calls one
                    // to five show indices 1 to 5, and the sixth overruns the array and switches
                    // to the standing pose.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.Attach1Left,
                        ActionType.Attach1Left,
                        ActionType.StickLeft,
                        ActionType.Attach2Left,
                        ActionType.LightningLeft,
                        //普通的打击(暂时使用破防动作)
                        ActionType.StrikeBeatLeft
                    };
                    break;
                //右满招
                case ActionGroupType.FullAttachRight:
                    // Mirror of the left full attack in the same six-step order, with each action
                    // swapped for its Right form.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.Attach1Right,
                        ActionType.Attach1Right,
                        ActionType.StickRight,
                        ActionType.Attach2Right,
                        ActionType.LightningRight,
                        //普通的打击(暂时使用破防动作)
                        ActionType.StrikeBeatRight
                    };
                    break;
                //防御左系列
                case ActionGroupType.StressDefenceLeft:
                    // Opens with the strike at index zero, so a new group of this type shows the
                    // strike before any NextAction call, then alternates attacks with defences.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StrikeBeatLeft,
                        ActionType.Attach1Left,
                        ActionType.DefenceLeft,
                        ActionType.Attach2Left,
                        ActionType.DefenceLeft,
                        ActionType.Attach3Left,
                    };
                    break;
                //防御右系列
                case ActionGroupType.StressDefenceRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StrikeBeatRight,
                        ActionType.Attach1Right,
                        ActionType.DefenceRight,
                        ActionType.Attach2Right,
                        ActionType.DefenceRight,
                        ActionType.Attach3Right,
                    };
                    break;
                //施术
                case ActionGroupType.PerformSkillLeft:
                    // Four entries with a standing pose first; the three repeated entries hold the
                    // same action for three consecutive steps rather than three different moves.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.SpiritMannerLeft,
                        ActionType.SpiritMannerLeft,
                        ActionType.SpiritMannerLeft
                    };
                    break;
                //施术
                case ActionGroupType.PerformSkillRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.SpiritMannerRight,
                        ActionType.SpiritMannerRight,
                        ActionType.SpiritMannerRight
                    };
                    break;

               //对话左
                case ActionGroupType.ConversationLeft:
                    // Holds a PrepareLeft step that ConversationRight lacks, so the left version
                    // runs four steps and the right version three before a one-shot run stops.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.PrepareLeft,
                        ActionType.ConversationLeft,
                        ActionType.ConversationLeft
                    };
                    break;
                //对话右
                case ActionGroupType.ConversationRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.ConversationRight,
                        ActionType.ConversationRight
                    };
                    break;
                case ActionGroupType.ChopLeft:
                    // From this case on, most groups open with a standing pose at index zero, so
                    // the first visible move appears only after the first NextAction call.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.Attach1Left,
                        ActionType.Attach2Left,
                        ActionType.Attach3Left
                    };
                    break;
                case ActionGroupType.ChopRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.Attach1Right,
                        ActionType.Attach2Right,
                        ActionType.Attach3Right
                    };
                    break;
                case ActionGroupType.StickLeft:
                    // Stick groups open with a stand and a strike before their two stick actions.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.StrikeBeatLeft,
                        ActionType.StickLeft,
                        ActionType.Stick2Left
                    };
                    break;
                case ActionGroupType.StickRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.StrikeBeatRight,
                        ActionType.StickRight,
                        ActionType.Stick2Right
                    };
                    break;
                case ActionGroupType.ReserveLeft:
                    // Reserve and FillMagic groups for the same side hold identical sequences, so
                    // either group type yields the same animation steps.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.FillMagicLeft,
                        ActionType.FillMagicLeft,
                        ActionType.FillMagicLeft
                    };
                    break;
                case ActionGroupType.ReserveRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.FillMagicRight,
                        ActionType.FillMagicRight,
                        ActionType.FillMagicRight
                    };
                    break;
                case ActionGroupType.FillMagicLeft:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.FillMagicLeft,
                        ActionType.FillMagicLeft,
                        ActionType.FillMagicLeft
                    };
                    break;
                case ActionGroupType.FillMagicRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.FillMagicRight,
                        ActionType.FillMagicRight,
                        ActionType.FillMagicRight
                    };
                    break;
                case ActionGroupType.SpiritFaithLeft:
                    // Each Spirit group is a standing pose followed by four copies of one action,
                    // five entries in all, unlike PerformSkillLeft, which repeats its Manner
                    // action three times.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.SpiritFaithLeft,
                        ActionType.SpiritFaithLeft,
                        ActionType.SpiritFaithLeft,
                        ActionType.SpiritFaithLeft
                    };
                    break;
                case ActionGroupType.SpiritFaithRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.SpiritFaithRight,
                        ActionType.SpiritFaithRight,
                        ActionType.SpiritFaithRight,
                        ActionType.SpiritFaithRight
                    };
                    break;
                case ActionGroupType.SpiritPietyLeft:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.SpiritPietyLeft,
                        ActionType.SpiritPietyLeft,
                        ActionType.SpiritPietyLeft,
                        ActionType.SpiritPietyLeft
                    };
                    break;
                case ActionGroupType.SpiritPietyRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.SpiritPietyRight,
                        ActionType.SpiritPietyRight,
                        ActionType.SpiritPietyRight,
                        ActionType.SpiritPietyRight
                    };
                    break;
                case ActionGroupType.SpiritHumanityLeft:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.SpiritHumanityLeft,
                        ActionType.SpiritHumanityLeft,
                        ActionType.SpiritHumanityLeft,
                        ActionType.SpiritHumanityLeft
                    };
                    break;
                case ActionGroupType.SpiritHumanityRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.SpiritHumanityRight,
                        ActionType.SpiritHumanityRight,
                        ActionType.SpiritHumanityRight,
                        ActionType.SpiritHumanityRight
                    };
                    break;
                case ActionGroupType.SpiritJusticeLeft:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.SpiritJusticeLeft,
                        ActionType.SpiritJusticeLeft,
                        ActionType.SpiritJusticeLeft,
                        ActionType.SpiritJusticeLeft
                    };
                    break;
                case ActionGroupType.SpiritJusticeRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.SpiritJusticeRight,
                        ActionType.SpiritJusticeRight,
                        ActionType.SpiritJusticeRight,
                        ActionType.SpiritJusticeRight
                    };
                    break;
                case ActionGroupType.SpiritMannerLeft:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.SpiritMannerLeft,
                        ActionType.SpiritMannerLeft,
                        ActionType.SpiritMannerLeft,
                        ActionType.SpiritMannerLeft
                    };
                    break;
                case ActionGroupType.SpiritMannerRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.SpiritMannerRight,
                        ActionType.SpiritMannerRight,
                        ActionType.SpiritMannerRight,
                        ActionType.SpiritMannerRight
                    };
                    break;
                case ActionGroupType.SpiritWisdomLeft:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.SpiritWisdomLeft,
                        ActionType.SpiritWisdomLeft,
                        ActionType.SpiritWisdomLeft,
                        ActionType.SpiritWisdomLeft
                    };
                    break;
                case ActionGroupType.SpiritWisdomRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.SpiritWisdomRight,
                        ActionType.SpiritWisdomRight,
                        ActionType.SpiritWisdomRight,
                        ActionType.SpiritWisdomRight
                    };
                    break;
                case ActionGroupType.SpiritTrustLeft:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandLeft,
                        ActionType.SpiritTrustLeft,
                        ActionType.SpiritTrustLeft,
                        ActionType.SpiritTrustLeft,
                        ActionType.SpiritTrustLeft
                    };
                    break;
                case ActionGroupType.SpiritTrustRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.StandRight,
                        ActionType.SpiritTrustRight,
                        ActionType.SpiritTrustRight,
                        ActionType.SpiritTrustRight,
                        ActionType.SpiritTrustRight
                    };
                    break;
                case ActionGroupType.PrepareLeft:
                    // Prepare groups are the only ones in this switch that end on a standing pose
                    // instead of starting on one, leaving the character standing after the last
                    // scripted step.
                    ActionTypes = new ActionType[]
                    {
                        ActionType.PrepareLeft,
                        ActionType.PrepareLeft,
                        ActionType.StandLeft,
                    };
                    break;
                case ActionGroupType.PrepareRight:
                    ActionTypes = new ActionType[]
                    {
                        ActionType.PrepareRight,
                        ActionType.PrepareRight,
                        ActionType.StandRight,
                    };
                    break;

            }
            // Read from the chosen array, so CurrentAction is valid as soon as the constructor
            // returns, before any NextAction call.
            CurrentAction = ActionTypes[0];
        }

        /// <summary>
        /// Advances exactly one step per call; this method keeps no timing of its own, so the
        /// caller sets the pace.
        /// </summary>
        public void NextAction()
        {
            // A stopped group ignores further calls, so the index stays at -1 and CurrentAction
            // stays on the standing pose.
            if (!IsStop)
            {
                CurrentActionIndex++;
                // An index equal to Length is the first position past the end; for a four-entry
                // group the fourth call makes the index 4 and lands here.
                if (CurrentActionIndex >= ActionTypes.Length)
                {
                    if (!DoCircle)
                    {
                        IsStop = true;
                        // -1 marks a finished group; it is not a valid array index, and no path
                        // reads ActionTypes while IsStop is set.
                        CurrentActionIndex = -1;
                        // The facing side comes from the enum name of the last action shown:
                        // ChopRight ends on Attach3Right, whose name has no Left, so the result is
                        // StandRight. Any name without Left falls to the right-facing pose.
                        CurrentAction = CurrentAction.ToString().Contains("Left") ? ActionType.StandLeft : ActionType.StandRight;
                    }
                    else
                    {
                        // Looping groups wrap to index zero, so an opening stand pose is replayed
                        // on every cycle; ChopLeft repeats StandLeft, Attach1Left, Attach2Left,
                        // Attach3Left.
                        CurrentActionIndex = 0;
                        CurrentAction = ActionTypes[CurrentActionIndex];
                    }
                }
                else
                {
                    CurrentAction = ActionTypes[CurrentActionIndex];
                }
            }
        }
    }
}
