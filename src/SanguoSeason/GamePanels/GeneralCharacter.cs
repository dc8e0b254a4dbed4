/*
 * Draws and animates one general on the battlefield as a horse sprite and a rider sprite, plus an
 * extra sprite for Spirit actions, and handles hovering, clicking and scripted movement. The
 * constructor builds one animation per entry of the actions table in each of three lists, and the
 * ActionType setter turns the current action into a single index into all of them. Move loads a
 * plan of segments that Update plays back each frame, calling MoveNext between segments, which
 * swaps the action and calls ProcessExt to recompute facing and sprite offset. Update also calls
 * SetPositions so every sprite follows Position, and Draw paints them, adding the status bars when
 * hovered or selected.
 */
namespace SanguoSeason.GamePanels
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SanguoSeason.GameManager;
    using SanguoSeason.GameObjects.GameData;
    using SanguoSeason.GameObjects.GameDataExpand;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class GeneralCharacter : Panel
    {
        private ButtonTexture verticalStatus;
        private ButtonTexture horizontalStatus;
        private Rectangle horizontalRec;
        public GeneralBattleStatus battleStatus;
        public string Direction;
        /// <summary>
        /// Frames per second for each entry of actions, matched by position; both arrays hold 40
        /// entries, and the constructor reads this one at the same index i.
        /// </summary>
        private int[] actionPerSecond = new int[] { 
            4, 4, 5, 5, 4, 4, 6, 6, 6, 6, 6, 6, 6, 6, 4, 4, 
            6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 4, 4, 4, 4, 4, 4, 
            4, 4, 4, 4, 4, 4, 4, 4
         };
        private AlphaTexture lightTexture;
        public int OriginSoldierNumber;
        public bool IsInBattle;
        private Microsoft.Xna.Framework.Vector2 PrePosition;
        public Microsoft.Xna.Framework.Vector2 Position;
        /// <summary>
        /// Pairs with MoveTypes by index: segment i covers MoveLengths[i] pixels in the direction
        /// MoveTypes[i].
        /// </summary>
        private float[] MoveLengths;
        public int MoveIndex;
        public int CurrentSkill;
        private int MoveLengthPerSec;
        public float moveElapsedTime;
        private List<AnimatedTexture> horseTextures = new List<AnimatedTexture>();
        private List<AnimatedTexture> generalTextures = new List<AnimatedTexture>();
        private List<AnimatedTexture> briefTextures = new List<AnimatedTexture>();
        /// <summary>
        /// Starts with one entry while MoveIndex starts at 0, so MoveIndex equals MoveTypes.Length
        /// - 1 and Update skips movement until Move loads a plan.
        /// </summary>
        private MoveType[] MoveTypes = new MoveType[1];
        private ActionType _ActionType;
        private ActionGroup _ActionGroup;
        /// <summary>
        /// Index into the three texture lists, kept in step with ActionType by its setter.
        /// </summary>
        private int actionIndex;
        private Color color = Color.White;
        /// <summary>
        /// Set when the vertical status is clicked while already selected; while true, HandleInput
        /// keeps MouseOver false until the pointer leaves the body box.
        /// </summary>
        private bool preSelected;
        private const float Rotation = 0f;
        private const float Scale = 2f;
        private const float Depth = 0.5f;
        public GeneralData generalData;
        private string displayGeneralName;
        public TalkTexture TalkTexture;
        public float CommonEffectAttach;
        public float CommonEffectDefend;
        public int SkillEffectIntellect;
        /// <summary>
        /// Offset added to the horse and rider sprites; ProcessExt sets it to (-80, 0) for some
        /// right-facing attack actions, otherwise to zero.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 extPos;

        public event ButtonPressEventHandler OnButtonPress;

        public GeneralCharacter(GeneralData gen, string horseType, ActionType actionType)
        {
            bool flag;
            this.Enable = flag = true;
            this.Visible = flag;
            this.generalData = gen;
            // CurrentSkill starts at the full value; Draw scales the skill bar by CurrentSkill /
            // generalData.Skill.
            this.CurrentSkill = gen.Skill;
            this.HorseType = horseType;
            // GeneralType must be set before the loop below, which builds texture keys from its
            // name.
            this.GeneralType = GeneralType.General;
            this.ActionType = actionType;
            if (Session.IsEnglish)
            {
                this.displayGeneralName = gen.Name;
            }
            else
            {
                this.displayGeneralName = gen.General.Name;
            }
            this.OriginSoldierNumber = this.generalData.SoldierNumber;
            GeneralCharacter character = this;
            string path = "BattleField\\GeneralStatusVertical";
            // IsOwn is nullable: only an explicit true counts as own, so null or false picks the
            // Enemy frame.
            Nullable<bool> isOwn = gen.IsOwn;
            flag = true;
            character.verticalStatus = new ButtonTexture(path, (((isOwn.GetValueOrDefault() == flag) && isOwn.HasValue) ? "Own" : "Enemy"), null);
            this.horizontalStatus = new ButtonTexture("BattleField\\GeneralStatus", "GeneralStatus", new Microsoft.Xna.Framework.Vector2?());
            this.lightTexture = new AlphaTexture("BattleField\\GeneralLight", new Rectangle?());
            GeneralCharacter character2 = this;
            isOwn = gen.IsOwn;
            flag = true;
            // Chooses a 95 by 24 strip of the progress image: x 0 for own units, x 95 for enemies.
            // Draw later changes only its Width.
            character2.horizontalRec = (((isOwn.GetValueOrDefault() == flag) && isOwn.HasValue) ? new Rectangle(0, 0, 0x5f, 0x18) : new Rectangle(0x5f, 0, 0x5f, 0x18));
            // Adds one entry per action to each of the three lists so that a single actionIndex
            // selects matching sprites. Keys are found by substring, and First throws if no key
            // matches.
            for (int i = 0; i < actions.Length; i++)
            {
                // The base name drops Left and Right, and every Spirit variant collapses to
                // Spirit: Attach1Left looks for a key containing Horse-Attach1, SpiritTrustRight
                // for one containing Horse-Spirit.
                KeyValuePair<string, TextureRecs> item = Session.TextureRecs.First(tr => tr.Key.Contains("Horse-" + (actions[i].Contains("Spirit") ? "Spirit" : actions[i].Replace("Left", "").Replace("Right", ""))));
                // Keys hold two parts split on '#', passed as the first two AnimatedTexture
                // arguments.
                string[] strArray = item.Key.Split(new char[] { '#' });
                AnimatedTexture texture = new AnimatedTexture(strArray[0], strArray[1], null, item.Value, actions[i].Contains("Left"), this.actionPerSecond[i]);
                this.horseTextures.Add(texture);
                item = Session.TextureRecs.First(tr => tr.Key.Contains(this.GeneralType + "-" + (actions[i].Contains("Spirit") ? "Spirit" : actions[i].Replace("Left", "").Replace("Right", ""))));
                strArray = item.Key.Split(new char[] { '#' });
                AnimatedTexture texture2 = new AnimatedTexture(strArray[0], strArray[1], null, item.Value, actions[i].Contains("Left"), this.actionPerSecond[i]);
                this.generalTextures.Add(texture2);
                if (!actions[i].Contains("Spirit"))
                {
                    // A null placeholder keeps briefTextures aligned with the other lists for
                    // non-Spirit actions; Update and Draw check for it.
                    this.briefTextures.Add(null);
                    continue;
                }
                // The extra sprite is picked by the specific Spirit name: SpiritTrustLeft needs a
                // key containing both Spirit# and SpiritTrust.
                item = Session.TextureRecs.First(tr => tr.Key.Contains("Spirit#") && tr.Key.Contains(actions[i].Replace("Left", "").Replace("Right", "")));
                strArray = item.Key.Split(new char[] { '#' });
                AnimatedTexture texture3 = new AnimatedTexture(strArray[0], strArray[1], null, item.Value, true, this.actionPerSecond[i]);
                this.briefTextures.Add(texture3);
            }
        }

        public void ProcessExt()
        {
            // Facing comes from the action's name; until this first runs Direction is null, so
            // every comparison with Left elsewhere is false.
            this.Direction = this.ActionType.ToString().Contains("Left") ? "Left" : "Right";
            GeneralCharacter character = this;
            // Only right-facing actions whose name contains Attach, Stick or the third listed
            // marker are shifted 80 pixels left; all others get no offset.
            if ((!this.ActionType.ToString().Contains("Attach") && !this.ActionType.ToString().Contains("Stick")) && !this.ActionType.ToString().Contains("閃光"))
            {
                character.extPos = Microsoft.Xna.Framework.Vector2.Zero;
            }
            else if (this.Direction == "Right")
            {
                character.extPos = new Microsoft.Xna.Framework.Vector2(-80f, 0f);
            }
            else
            {
                character.extPos = Microsoft.Xna.Framework.Vector2.Zero;
            }
        }

        /// <summary>
        /// Update calls this every frame, so all offsets are reapplied from basePosition rather
        /// than accumulated.
        /// </summary>
        public void SetPositions(Microsoft.Xna.Framework.Vector2 basePosition)
        {
            this.Position = basePosition;
            this.horseTextures.ForEach(delegate (AnimatedTexture ht) {
                ht.Position = this.extPos + basePosition;
                // OrderAsc is true only when facing Left; Update's ActionGroup step relies on
                // this, waiting for the last frame on the left and for frame 0 on the right.
                ht.OrderAsc = this.Direction == "Left";
            });
            this.generalTextures.ForEach(delegate (AnimatedTexture gt) {
                gt.Position = this.extPos + basePosition;
                gt.OrderAsc = this.Direction == "Left";
            });
            this.briefTextures.ForEach(delegate (AnimatedTexture bt) {
                if (bt != null)
                {
                    // The Spirit sprite ignores extPos and always plays ascending, shifting 70
                    // pixels right when facing Left.
                    bt.Position = basePosition;
                    if (this.Direction == "Left")
                    {
                        bt.Position += new Microsoft.Xna.Framework.Vector2(70f, 0f);
                    }
                    bt.OrderAsc = true;
                }
            });
            if (this.CharacterEffect != null)
            {
                this.CharacterEffect.SetPosition(basePosition + ((this.Direction == "Left") ? new Microsoft.Xna.Framework.Vector2(-8f, -30f) : new Microsoft.Xna.Framework.Vector2(15f, -30f)));
            }
            if (this.TalkTexture != null)
            {
                this.TalkTexture.SetPosition();
            }
            this.lightTexture.Position = this.Position + new Microsoft.Xna.Framework.Vector2(-5f, 25f);
            this.verticalStatus.Position = this.Position + ((this.Direction == "Left") ? new Microsoft.Xna.Framework.Vector2(26f, 28f) : new Microsoft.Xna.Framework.Vector2(60f, 28f));
            this.horizontalStatus.Position = this.Position + ((this.Direction == "Left") ? new Microsoft.Xna.Framework.Vector2(12f, 85f) : new Microsoft.Xna.Framework.Vector2(12f, 85f));
        }

        public void HandleInput(int poX, int poY, bool IsMousePressed)
        {
            // The body hit box is Position plus x 6..95 and y 36..105, bounds included.
            if ((((this.Position.X + 6f) <= poX) && (poX <= (this.Position.X + 95f))) && (((this.Position.Y + 36f) <= poY) && (poY <= (this.Position.Y + 105f))))
            {
                // Hover counts only while preSelected is false; leaving the box clears
                // preSelected.
                this.MouseOver = !this.preSelected;
            }
            else
            {
                this.preSelected = false;
                this.MouseOver = false;
            }
            if (this.verticalStatus.IsInTexture(poX, poY, null))
            {
                if (IsMousePressed)
                {
                    // Records the state before the toggle, so clicking the status of an already
                    // selected general sets preSelected and suppresses hover until the pointer
                    // leaves.
                    this.preSelected = this.Selected;
                    if (!this.Selected)
                    {
                        if (this.OnButtonPress != null)
                        {
                            // Handlers get a null sender and null arguments; the event only
                            // signals that a selection happened.
                            this.OnButtonPress(null, null);
                        }
                        this.Selected = true;
                    }
                    else
                    {
                        this.Selected = false;
                    }
                }
            }
            // A press on the body selects and raises the event every time, even when already
            // selected.
            if (this.MouseOver && IsMousePressed)
            {
                if (this.OnButtonPress != null)
                {
                    this.OnButtonPress(null, null);
                }
                this.Selected = true;
            }
            // Morale of exactly 100 switches on the hover look of the horizontal bar.
            if (this.generalData.SoldierMorale == 100)
            {
                this.horizontalStatus.MouseOver = true;
            }
        }

        /// <summary>
        /// moveTypes and moveLengths are parallel arrays; starting at -1 lets MoveNext enter
        /// segment 0 with the same setup as every later segment.
        /// </summary>
        public void Move(MoveType[] moveTypes, float[] moveLengths, int moveLengthPerSec)
        {
            this.PrePosition = this.Position;
            this.MoveTypes = moveTypes;
            this.MoveLengths = moveLengths;
            this.MoveLengthPerSec = moveLengthPerSec;
            this.MoveIndex = -1;
            this.MoveNext();
        }

        public void MoveNext()
        {
            // Does nothing on the last segment, so the final segment stays current.
            if (this.MoveIndex != (this.MoveTypes.Length - 1))
            {
                this.MoveIndex++;
                this.moveElapsedTime = 0f;
                // PrePosition marks the segment start; Update sets Position from it each frame.
                this.PrePosition = this.Position;
                // Left and Right moves show the GoAhead action with the opposite side in its name,
                // stops show the stand action, and Up and Down keep the current action.
                if (this.MoveTypes[this.MoveIndex] == MoveType.Left)
                {
                    this.ActionType = ActionType.GoAheadRight;
                }
                else if (this.MoveTypes[this.MoveIndex] == MoveType.Right)
                {
                    this.ActionType = ActionType.GoAheadLeft;
                }
                else if (this.MoveTypes[this.MoveIndex] == MoveType.StopLeft)
                {
                    this.ActionType = ActionType.StandLeft;
                }
                else if (this.MoveTypes[this.MoveIndex] == MoveType.StopRight)
                {
                    this.ActionType = ActionType.StandRight;
                }
                // Recomputes Direction and extPos for the new action.
                this.ProcessExt();
            }
        }

        public void Update(float gameTime)
        {
            float second = gameTime;
            // Only the current action's sprites advance; the others keep their frame.
            this.horseTextures[this.actionIndex].UpdateFrame(second);
            this.generalTextures[this.actionIndex].UpdateFrame(second);
            if (this.briefTextures[this.actionIndex] != null)
            {
                this.briefTextures[this.actionIndex].UpdateFrame(second, 0, 1);
            }
            // Reapplying positions each frame lets the sprites follow Position as the movement
            // code below changes it.
            this.SetPositions(this.Position);
            if (this.CharacterEffect != null)
            {
                this.CharacterEffect.Update(second);
                if (!this.CharacterEffect.Visible)
                {
                    // An effect that has turned invisible is dropped, ending its updates and
                    // draws.
                    this.CharacterEffect = null;
                }
            }
            if (this.ActionGroup != null)
            {
                // A group advances once the current animation reaches its end: the last frame when
                // facing Left, frame 0 when facing Right, since right-facing sprites play
                // descending.
                if ((this.Direction == "Left") && (this.horseTextures[this.actionIndex].Frame == (this.horseTextures[this.actionIndex].FrameCount - 1)))
                {
                    // Every horse and rider texture is rewound, not only the current one, so the
                    // next action starts from its first frame.
                    this.horseTextures.ForEach(delegate (AnimatedTexture ht) {
                        ht.Frame = 0;
                    });
                    this.generalTextures.ForEach(delegate (AnimatedTexture gt) {
                        gt.Frame = 0;
                    });
                    this.ActionGroup.NextAction();
                    this.ActionType = this.ActionGroup.CurrentAction;
                    if (!this.ActionGroup.DoCircle && this.ActionGroup.IsStop)
                    {
                        // A finished group that doesn't loop is replaced by a looping one whose
                        // type matches the facing.
                        this.ActionGroup = new ActionGroup((this.Direction == "Left") ? ActionGroupType.Right2Left : ActionGroupType.Left2Right, true);
                    }
                }
                else if ((this.Direction == "Right") && (this.horseTextures[this.actionIndex].Frame == 0))
                {
                    this.horseTextures.ForEach(delegate (AnimatedTexture ht) {
                        // Right-facing sprites restart from their last frame because they play
                        // descending.
                        ht.Frame = ht.FrameCount - 1;
                    });
                    this.generalTextures.ForEach(delegate (AnimatedTexture gt) {
                        gt.Frame = gt.FrameCount - 1;
                    });
                    this.ActionGroup.NextAction();
                    this.ActionType = this.ActionGroup.CurrentAction;
                    if (!this.ActionGroup.DoCircle && this.ActionGroup.IsStop)
                    {
                        this.ActionGroup = new ActionGroup((this.Direction == "Left") ? ActionGroupType.Right2Left : ActionGroupType.Left2Right, true);
                    }
                }
            }
            this.lightTexture.Update(second);
            // Movement runs only while a later segment exists and the status is GoAhead or Move.
            if (this.MoveIndex != (this.MoveTypes.Length - 1))
            {
                if ((this.battleStatus == GeneralBattleStatus.GoAhead) || (this.battleStatus == GeneralBattleStatus.Move))
                {
                    this.moveElapsedTime += second;
                    // Reduces to elapsed time times speed: at 100 px per second after 0.5 s,
                    // moveLength is 50 whatever the segment length.
                    float moveLength = this.MoveLengths[this.MoveIndex] * this.moveElapsedTime / (this.MoveLengths[this.MoveIndex] / this.MoveLengthPerSec);
                    if (this.MoveTypes[this.MoveIndex] == MoveType.Up)
                    {
                        // Position is set from PrePosition rather than incremented, so per-frame
                        // steps don't accumulate within a segment.
                        this.Position.Y = this.PrePosition.Y - moveLength;
                    }
                    else if (this.MoveTypes[this.MoveIndex] == MoveType.Down)
                    {
                        this.Position.Y = this.PrePosition.Y + moveLength;
                    }
                    else if (this.MoveTypes[this.MoveIndex] == MoveType.Left)
                    {
                        this.Position.X = this.PrePosition.X - moveLength;
                    }
                    else if (this.MoveTypes[this.MoveIndex] == MoveType.Right)
                    {
                        this.Position.X = this.PrePosition.X + moveLength;
                    }
                    // A 120 px segment at 100 px per second ends once 1.2 s have passed, and any
                    // overshoot becomes the next segment's start. Stop segments move nothing but
                    // still last length / speed seconds.
                    if (moveLength >= this.MoveLengths[this.MoveIndex])
                    {
                        this.MoveNext();
                    }
                    // Returning skips the battle check below while a move is still under way.
                    return;
                }
            }
            // For GoAhead, reaching here means the last segment is current; if it is a stop and
            // the plan has more than one segment, the general enters battle once.
            if ((!this.IsInBattle && (this.battleStatus == GeneralBattleStatus.GoAhead)) && (this.MoveIndex != 0))
            {
                if ((this.MoveTypes[this.MoveIndex] == MoveType.StopLeft) || (this.MoveTypes[this.MoveIndex] == MoveType.StopRight))
                {
                    this.IsInBattle = true;
                }
            }
        }

        public void Draw()
        {
            if (this.Visible)
            {
                // The light is drawn first, under the sprites, and only on hover or selection.
                if (this.MouseOver || this.Selected)
                {
                    this.lightTexture.Draw();
                }
                this.horseTextures[this.actionIndex].DrawFrame(null);
                this.generalTextures[this.actionIndex].DrawFrame(null);
                if (this.briefTextures[this.actionIndex] != null)
                {
                    this.briefTextures[this.actionIndex].DrawFrame(null);
                }
                this.verticalStatus.Draw();
                char[] chArray = this.displayGeneralName.ToCharArray();
                // The name is drawn one character per line down the vertical status, 25 pixels
                // apart, starting at y offset 9.
                for (int k = 0; k < chArray.Length; k++)
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, chArray[k].ToString(), this.verticalStatus.Position + new Microsoft.Xna.Framework.Vector2(4f, (float) (9 + (k * 0x19))), Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false, false);
                }
                if (this.MouseOver || this.Selected)
                {
                    this.horizontalStatus.Draw();
                    // The bar width is 95 scaled by remaining skill: 30 of 60 gives 47.5, which
                    // Convert.ToInt32 rounds to the even 48.
                    this.horizontalRec.Width = Convert.ToInt32((float) ((this.CurrentSkill * 95f) / ((float) this.generalData.Skill)));
                    CacheManager.Draw("BattleField\\GeneralStatus-Progress", this.horizontalStatus.Position, new Rectangle?(this.horizontalRec), Color.White * 0.7f);
                    CacheManager.DrawString(CoreGame.Current.LightAncientE, this.generalData.SoldierNumber.ToString(), this.horizontalStatus.Position + new Microsoft.Xna.Framework.Vector2(20f, 3f), Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.8f, SpriteEffects.None, 0f, false, false);
                }
                if (this.CharacterEffect != null)
                {
                    this.CharacterEffect.Draw();
                }
            }
        }

        public bool MouseOver { get; set; }

        public bool Selected { get; set; }

        public bool Visible { get; set; }

        public bool Enable { get; set; }

        public GeneralType GeneralType { get; set; }

        public string HorseType { get; set; }

        public ActionType ActionType
        {
            get
            {
                return this._ActionType;
            }
            set
            {
                this._ActionType = value;
                // actionIndex takes the enum's numeric value, so ActionType members must be
                // numbered in the same order as the actions table for the texture lists to line
                // up.
                this.actionIndex = (int) Enum.Parse(typeof(ActionType), value.ToString(), true);
            }
        }

        public ActionGroup ActionGroup
        {
            get
            {
                return this._ActionGroup;
            }
            set
            {
                this._ActionGroup = value;
            }
        }

        /// <summary>
        /// Set from outside; Update clears it once the effect is no longer visible.
        /// </summary>
        public CharacterEffect CharacterEffect { get; set; }

        /// <summary>
        /// This order fixes the positions in the texture lists and must match actionPerSecond and
        /// the ActionType numbering; Left and Right entries alternate.
        /// </summary>
        private static string[] actions = new string[] { 
            "StandLeft", "StandRight", "PrepareLeft", "PrepareRight", "GoAheadLeft", "GoAheadRight", "Attach1Left", "Attach1Right", "Attach2Left", "Attach2Right", "Attach3Left", "Attach3Right", "DefenceLeft", "DefenceRight", "FillMagicLeft", "FillMagicRight", 
            "StrikeBeatLeft", "StrikeBeatRight", "ConversationLeft", "ConversationRight", "StickLeft", "StickRight", "Stick2Left", "Stick2Right", "LightningLeft", "LightningRight", "SpiritFaithLeft", "SpiritFaithRight", "SpiritPietyLeft", "SpiritPietyRight", "SpiritHumanityLeft", "SpiritHumanityRight", 
            "SpiritJusticeLeft", "SpiritJusticeRight", "SpiritMannerLeft", "SpiritMannerRight", "SpiritWisdomLeft", "SpiritWisdomRight", "SpiritTrustLeft", "SpiritTrustRight"
         };
    }
}
