/*
 * Runs one field battle between two sides of up to eight generals as a timed state machine, then
 * hands control back through AfterBattleFieldExiting. The constructor decides which side is the
 * player's, and the two ReSort methods place each side in a fixed eight-slot grid that
 * SetPositions, GoToBattle1/2 and StartTalkRound address by slot number. Each frame, Update
 * advances SceneProcess: intro, captains' dialogue, choosing a duelist, marching both to the
 * centre, a once-per-second damage exchange with skills, then the next round or the battle end.
 * Dialogue runs through a first-in, first-out queue of TalkTexture, and Draw picks its overlay
 * from the same SceneProcess and sceneTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.Tools;
using SanguoSeason.GamePanels;
using Microsoft.Xna.Framework;
using SanguoSeason.GameObjects.GameDataManager;
using SeasonContracts;
using SanguoSeason.GameObjects.GameDataExpand;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameObjects.GameData;
using System.Diagnostics;
using Microsoft.Xna.Framework.Input;
using GameDataExpand = SanguoSeason.GameObjects.GameDataExpand;

namespace SanguoSeason.GameScreens
{
    class BattleFieldScreen : GameScreen
    {
        public new static BattleFieldScreen Current
        {
            get
            {
                // Returns the first BattleFieldScreen in the screen manager's list, or null when
                // there is none, so callers have to check the result before use.
                return CoreGame.Current.ScreenManager
                    .Screens.FirstOrDefault(sc => sc is BattleFieldScreen) as BattleFieldScreen;
            }
        }

        /// <summary>
        /// Round counter shown in the header and banners. It starts at 1 and rises by one each time
        /// a duel ends with both sides still standing. It indexes CultureDate.ChineseNumber
        /// directly, so the number of rounds is bounded by that array's length.
        /// </summary>
        private int roundIndex = 1;

        /// <summary>
        /// Current step of the battle flow. Update moves it forward one step at a time, and Draw
        /// chooses its overlay from it.
        /// </summary>
        private SceneProcess SceneProcess;

        /// <summary>
        /// Seconds spent in the current SceneProcess step. Every transition resets it to 0, and
        /// Draw reads values from 0 to 1 as fade and slide progress.
        /// </summary>
        private float sceneTime;

        /// <summary>
        /// While true, Update stops after the skill bar and the Start button, so characters,
        /// dialogue and the battle clock all freeze. The Pause button and the menu scroll set it;
        /// the Start button and the menu's AfterExiting clear it.
        /// </summary>
        public bool isPaused;

        /// <summary>
        /// Frame names loaded from BattleField\Weathers. currentWeatherIndex picks one at load time
        /// and picks again each time GoToBattle1 sends a general out.
        /// </summary>
        private string[] weathers = new string[] { "Sun", "Cloud", "MoreCloud", "SmallRain", "MediumRain", "BigRain", "ThunderRain", "SmallSnow", "BigSnow" };

        private Random random = new Random();

        /// <summary>
        /// The battle shown here. Its AttachTravel and Defend fields decide the sides and the role
        /// slots, and its Winner is written when the battle ends.
        /// </summary>
        private GameDataExpand.BattleField battleField;

        /// <summary>
        /// Animated flags keyed by the names built in LoadContent. Update and Draw look up the
        /// result of CountryManager.GetOwnerFlag here and skip the flag when the key is missing.
        /// </summary>
        private Dictionary<String, AnimatedTexture> flagTravels;

        private ButtonTexture btMenuScroll, btStart, btPause, btFight, btSkillPre, btSkillNext;

        private Vector2 posBattleName = new Vector2(60, 16);

        private Vector2 posOwnFlag = new Vector2(248, 0);

        private Vector2 posEneFlag = new Vector2(448, 0);

        private Vector2 posCircle = new Vector2(642, 20);

        private Vector2 posWeather = new Vector2(741, 3);

        private int currentWeatherIndex;

        private List<AnimatedTexture> weatherTextures;

        /// <summary>
        /// Captains and brain men for each side, resolved in the constructor. Each may be null: a
        /// missing captain only triggers an error report, so Update and Draw check these before
        /// use.
        /// </summary>
        private GameDataExpand.GeneralData ownCaptain;

        private GameDataExpand.GeneralData ownBrainMan;

        private GameDataExpand.GeneralData eneCaptain;

        private GameDataExpand.GeneralData eneBrainMan;

        /// <summary>
        /// Each side's generals after ReSortGeneralDataList1/2: eight entries, with null for an
        /// empty slot. The slot index fixes a general's grid position, its role slot and its march
        /// path.
        /// </summary>
        private List<GameDataExpand.GeneralData> ownGeneralList;

        private List<GameDataExpand.GeneralData> eneGeneralList;

        /// <summary>
        /// Characters built one-to-one from the sorted lists. Null is kept for empty slots so that
        /// a list index still equals the slot number used by GoToBattle1/2 and StartTalkRound.
        /// </summary>
        private List<GeneralCharacter> ownGeneralCharacterList;

        private List<GeneralCharacter> eneGeneralCharacterList;

        /// <summary>
        /// SelectedGen1 is the player's duelist on the left and SelectedGen2 the opponent on the
        /// right for the current round. AfterFighting sets both back to null before the next round.
        /// </summary>
        public GeneralCharacter SelectedGen1;

        public GeneralCharacter SelectedGen2;

        /// <summary>
        /// Pending dialogue. AddTalk appends to it, and NextTalk takes the front entry into
        /// CurrentTalk.
        /// </summary>
        public List<TalkTexture> TalkList = new List<TalkTexture>();

        /// <summary>
        /// Dialogue being shown now. Null means nothing is showing or queued, and several steps of
        /// Update wait for that before moving on.
        /// </summary>
        public TalkTexture CurrentTalk;

        /// <summary>
        /// Optional lines for the opening exchange; StartTalkRound uses built-in lines when these
        /// are null. StartRoundWords1 goes to the enemy captain's talk and StartRoundWords2 to the
        /// own captain's.
        /// </summary>
        public String[] StartRoundWords1;

        public String[] StartRoundWords2;

        /// <summary>
        /// Seconds counted up to 5 in UpdateBattle. WaitSkillPerform2 gates the opponent's choice,
        /// which is made each time it reaches 5. Starting at 5 lets the opponent act on the first
        /// battle frame.
        /// </summary>
        public float WaitSkillPerform1 = 5;

        public float WaitSkillPerform2 = 5;

        public float WaitTreasurePerform1 = 5;

        public float WaitTreasurePerform2 = 5;

        /// <summary>
        /// Forced-outcome switch. UpdateBattle reads it, and the corner presses during
        /// CaptainTalking set it.
        /// </summary>
        private BossMode bossMode = BossMode.Normal;

        /// <summary>
        /// Frame time collected so that UpdateBattle exchanges damage once per whole second, with
        /// the remainder carried over. For example, two frames of 0.6 s give one tick on the second
        /// frame and leave 0.2 s.
        /// </summary>
        private float battlePerSecond;

        /// <summary>
        /// Five fixed skill-slot backgrounds. Each Update pins the current page of skill buttons 3
        /// px inside them.
        /// </summary>
        private List<ButtonTexture> btSkillBacks = new List<ButtonTexture>();

        /// <summary>
        /// One button per battle skill of SelectedGen1, rebuilt by ProcessSkills when a duel is
        /// chosen.
        /// </summary>
        private List<ButtonTexture> btSkillButtons = new List<ButtonTexture>();

        /// <summary>
        /// pageid is the 1-based skill page. count and page receive the out values of the last
        /// paging call, and Update compares count with pageid to disable the Next arrow.
        /// </summary>
        private int count, pageid = 1, page;

        private List<ButtonTexture> btSkillsPaged
        {
            get
            {
                // Computes the current page of up to five skill buttons on every access and
                // refreshes count and page as a side effect. Update and Draw read it several times
                // per frame.
                return GenericTools.GetPageList<ButtonTexture>(btSkillButtons, pageid.ToString(), 5, out count, out page);
            }
        }

        /// <summary>
        /// Raised with a null sender and null arguments from the loading screen's second event,
        /// after this screen exits in BattleExit.
        /// </summary>
        public event EventHandler AfterBattleFieldExiting;

        /// <summary>
        /// Skill effects running for either duelist. They are cleared when a round's march starts
        /// and capped at four by both the player's buttons and the opponent's choice.
        /// </summary>
        public List<SkillPlayBattle> SkillPlayBattleList = new List<SkillPlayBattle>();
        /// <summary>
        /// Starts a skill play. It registers the play so ProcessSkillUseView applies it each tick,
        /// plays its sound, queues its words, takes its cost and sets the caster's animation.
        /// OrderAsc true marks SelectedGen1's side, which selects the Right2 talk side and the Left
        /// animation suffix; false selects Left1 and Right.
        /// </summary>
        public void AddSkillPlayBattle(SkillPlayBattle skillPlayBattle)
        {
            SkillPlayBattleList.Add(skillPlayBattle);
            SeasonBase.Current.PlayEffect("Sound\\" + skillPlayBattle.SkillOwner.Skill.Sound);
            TalkMode talkMode;
            Skill skill = skillPlayBattle.SkillOwner.Skill;
            var actionName = "";
            if (skillPlayBattle.OrderAsc)
            {
                talkMode = TalkMode.Right2;
                actionName = "Left";
            }
            else
            {
                talkMode = TalkMode.Left1;
                actionName = "Right";
            }
            // The cost comes out of attachGc, the character that Draw and the opponent's skill
            // filter treat as the play's caster. The result is floored at 0: for example,
            // CurrentSkill 30 with Consume 40 leaves 0.
            skillPlayBattle.attachGc.CurrentSkill -= skill.Consume;
            if (skillPlayBattle.attachGc.CurrentSkill < 0)
            {
                skillPlayBattle.attachGc.CurrentSkill = 0;
            }
            // The talk uses the skill's Words and WordsTime. AddTalk shows it at once only if no
            // other dialogue is showing.
            TalkTexture talk = new TalkTexture(talkMode, skillPlayBattle.attachGc, new String[] { skill.Words }, skillPlayBattle.SkillOwner.Skill.WordsTime);
            AddTalk(talk);
            if (skill.SkillView)
            {
                // Skills with SkillView share one generic animation per side; other skills need an
                // animation named after the skill.
                skillPlayBattle.attachGc.ActionGroup = new ActionGroup((skillPlayBattle.OrderAsc ? ActionGroupType.UseSkillViewLeft : ActionGroupType.UseSkillViewRight), false);
            }
            else
            {
                // The enum member must be the skill name plus the side suffix: a skill named S
                // cast by the left side parses "SLeft". Enum.Parse throws ArgumentException when
                // no such member exists.
                var actGroupType = (ActionGroupType)Enum.Parse(typeof(ActionGroupType), skill.Name + actionName);
                skillPlayBattle.attachGc.ActionGroup = new ActionGroup(actGroupType, false);
            }
        }

        /// <summary>
        /// Layout offsets per resolution, set in the constructor. backPos shifts the character grid
        /// and the banners, backPos0 the header row, and backPos1 the bottom controls.
        /// </summary>
        Vector2 backPos,backPos0,backPos1,backPos2;

        /// <summary>
        /// drawScale stretches the top and bottom bars, and drawScale1 the middle field image.
        /// </summary>
        Vector2 drawScale,drawScale1;

        Vector2 vecCon, vecBottom;

        /// <summary>
        /// Sixteen 46×46 cells of the Fade-360 sheet, laid out row by row in a 4×4 grid. Draw picks
        /// a cell from a skill's elapsed share of its UseTime.
        /// </summary>
        private static Rectangle[] FadeRecs;

        /// <summary>
        /// While set, Update gives the frame to this panel and skips the battle, and Draw paints it
        /// last so it sits on top.
        /// </summary>
        public PopUpPanel PopUpPanel;

        /// <summary>
        /// Chooses the layout for the session resolution, decides which side is the player's, sets
        /// every general's Skill to 100, and sorts both sides into eight-slot grids. LoadContent
        /// relies on the sorted lists and offsets produced here.
        /// </summary>
        public BattleFieldScreen(GameDataExpand.BattleField tempField)
        {
            // The three named resolutions keep the 800-pixel layout with small shifts. For
            // example, 1136*640 widens the bars by 1.183 and moves the grid right by 75 px.
            if (Session.Resolution == "800*480")
            {
                drawScale = drawScale1 = new Vector2(1f, 1f);
                vecCon = new Vector2(0, 61);
                vecBottom = new Vector2(0, 410);
                backPos = Vector2.Zero;
                backPos0 = Vector2.Zero;
                backPos1 = Vector2.Zero;
                this.backPos2 = Vector2.Zero;
            }
            else if (Session.Resolution == "960*640")
            {
                drawScale = new Vector2(1f, 1f);
                drawScale1 = new Vector2(1f, 1.2f);
                vecCon = new Vector2(0, 61);
                vecBottom = new Vector2(0, 463);
                backPos = Vector2.Zero;
                backPos0 = Vector2.Zero;
                backPos1 = new Vector2(0, 53);
                backPos2 = Vector2.Zero;
            }
            else if (Session.Resolution == "1136*640")
            {
                drawScale = new Vector2(1.183f, 1f);
                drawScale1 = new Vector2(1.183f, 1.2f);
                vecCon = new Vector2(0, 61);
                vecBottom = new Vector2(0, 463);
                backPos = new Vector2(75, 0);
                backPos0 = new Vector2(30, 0);
                backPos1 = new Vector2(55, 53);
                backPos2 = new Vector2(75, 0);
            }
            else
            {
                // Any other resolution scales everything by 1.28. vecCon becomes (0, 78.08), and
                // vecBottom is placed against a 768-pixel height: 768 − 70 × 1.28 = 678.4.
                drawScale = new Vector2(1.28f, 1.28f);
                drawScale1 = new Vector2(1.28f, 1.8252149f);
                vecCon = new Vector2(0, 61) * drawScale;
                vecBottom = new Vector2(0, 768 - 70 * drawScale.Y);
                backPos = new Vector2(112, 140);
                backPos0 = new Vector2(76, 6);
                backPos1 = new Vector2(10, 280);
                backPos2 = new Vector2(112, 288);
            }

            battleField = tempField;
            // When AttachTravel.IsOwn, the attacking travel is the player's side. Otherwise the
            // defenders are, and their captain and brain man are found by name in
            // DefendGeneralDataList.
            if (battleField.AttachTravel.IsOwn)
            {
                ownCaptain = battleField.AttachTravel.CaptainGeneralData;
                ownBrainMan = battleField.AttachTravel.BrainManGeneralData;
                ownGeneralList = battleField.AttachTravel.GeneralDataList;
                eneCaptain = battleField.DefendGeneralDataList.FirstOrDefault(ge => ge != null && ge.Name == battleField.DefendCaptain);
                eneBrainMan = battleField.DefendGeneralDataList.FirstOrDefault(ge => ge != null && ge.Name == battleField.DefendBrainMan);
                eneGeneralList = battleField.DefendGeneralDataList;
            }
            else
            {
                ownCaptain = battleField.DefendGeneralDataList.FirstOrDefault(ge => ge != null && ge.Name == battleField.DefendCaptain);
                ownBrainMan = battleField.DefendGeneralDataList.FirstOrDefault(ge => ge != null && ge.Name == battleField.DefendBrainMan);
                ownGeneralList = battleField.DefendGeneralDataList;
                eneCaptain = battleField.AttachTravel.CaptainGeneralData;
                eneBrainMan = battleField.AttachTravel.BrainManGeneralData;
                eneGeneralList = battleField.AttachTravel.GeneralDataList;
            }
            // A missing captain is only reported, with both captain names and both sides' general
            // names. Construction carries on, which is why later code checks ownCaptain and
            // eneCaptain for null.
            if (ownCaptain == null || eneCaptain == null)
            {
                var ownInfo = String.Join(",", tempField.AttachTravel.Generals.NullToEmptyArray());
                var eneInfo = eneGeneralList == null ? "" : String.Join(",", eneGeneralList.Select(en=>en.Name).ToList().NullToEmptyList());
                SeasonTools.SendErrMsg("OwnCaptainOrEneCaptainNull", new Exception(tempField.AttachCaptain.NullToString() + "-" + tempField.DefendCaptain.NullToString()+"-"+ ownInfo + "-" + eneInfo));
            }
            // Sets Skill to 100 for every general on both sides. ProcessSkillUseView caps
            // CurrentSkill at generalData.Skill.
            ownGeneralList.ForEach(so =>
            {
                so.Skill = 100;
            });
            eneGeneralList.ForEach(so =>
            {
                so.Skill = 100;
            });
            // Sorting has to follow the side choice, because ReSortGeneralDataList1 lays out the
            // left grid and ReSortGeneralDataList2 the mirrored right grid.
            ownGeneralList = ReSortGeneralDataList1(ownGeneralList);
            eneGeneralList = ReSortGeneralDataList2(eneGeneralList);
        }

        /// <summary>
        /// Orders a side so that role holders come first: captain, then brainMan, then subCaptain,
        /// then everyone else by SoldierNumber, largest first. Each key is tested with string
        /// Contains, so a general matches when its name appears anywhere in the key; key "A-B"
        /// matches generals A and B. Each role takes only the first match, and a general that
        /// matches any key is left out of the rest even if it did not get the role.
        /// </summary>
        public List<GameDataExpand.GeneralData> PreSortGeneralList(List<GameDataExpand.GeneralData> list,string captain,string brainMan,string subCaptain)
        {
            var tempList = list.Where(
                ge => !captain.Contains(ge.Name)
                  && !brainMan.Contains(ge.Name)
                  && !subCaptain.Contains(ge.Name)).ToList();
            // The remaining generals, largest army first, fill the free slots in this order later
            // on.
            tempList = tempList.OrderByDescending(ge => ge.SoldierNumber).ToList();
            // Inserting at index 0 in reverse role order leaves the captain first, then brainMan,
            // then subCaptain.
            GameDataExpand.GeneralData sc = null;
            sc = list.FirstOrDefault(ge => subCaptain.Contains(ge.Name));
            if (sc != null)
            {
                tempList.Insert(0, sc);
            }
            sc = list.FirstOrDefault(ge => brainMan.Contains(ge.Name));
            if (sc != null)
            {
                tempList.Insert(0, sc);
            }
            sc = list.FirstOrDefault(ge => captain.Contains(ge.Name));
            if (sc != null)
            {
                tempList.Insert(0, sc);
            }
            return tempList;
        }

        /// <summary>
        /// Lays out the left side's eight slots. Slots 0–3 form the outer column and 4–7 the inner
        /// one (see SetPositions). The captain goes to slot 2, the sub-captain to 1 and the brain
        /// man to 3, each matched against either side's role names. Other generals fill free slots
        /// in the order 1, 3, 0, 6, 5, 7, 4, and any past the eighth are dropped.
        /// </summary>
        public List<GameDataExpand.GeneralData> ReSortGeneralDataList1(List<GameDataExpand.GeneralData> list)
        {
            var bc = battleField.AttachTravel.Captain;
            var dc = battleField.DefendCaptain;
            var ds = battleField.DefendSubCaptain;
            var bb = battleField.AttachTravel.BrainMan;
            var db = battleField.DefendBrainMan;
            // Each name key joins an attacking and a defending name with a dash, and
            // PreSortGeneralList matches the keys by substring.
            var srcList = PreSortGeneralList(list, bc + "-" + dc, bc + "-" + ds, bb + "-" + db);
            List<GameDataExpand.GeneralData> resultList = new List<GameDataExpand.GeneralData>();
            // Eight null entries so that slots can be assigned by index. Slots left unfilled stay
            // null and become empty places on the field.
            for (int i = 0; i < 8; i++)
            {
                resultList.Add(null);
            }
            resultList[2] = srcList.FirstOrDefault(ge => ge != null && (ge.Name == battleField.AttachTravel.Captain || ge.Name == battleField.DefendCaptain));
            resultList[1] = srcList.FirstOrDefault(ge => ge != null && (ge.Name == battleField.AttachTravel.SubCaptain || ge.Name == battleField.DefendSubCaptain));
            resultList[3] = srcList.FirstOrDefault(ge => ge != null && (ge.Name == battleField.AttachTravel.BrainMan || ge.Name == battleField.DefendBrainMan));
            // Role holders were placed above and are skipped here, so each general takes at most
            // one slot.
            foreach (var item in srcList)
            {
                if (item.Name == battleField.AttachTravel.Captain || item.Name == battleField.DefendCaptain || item.Name == battleField.AttachTravel.SubCaptain || item.Name == battleField.DefendSubCaptain || item.Name == battleField.AttachTravel.BrainMan || item.Name == battleField.DefendBrainMan)
                {
                    continue;
                }
                if (resultList[1] == null)
                {
                    resultList[1] = item; continue;
                }
                if (resultList[3] == null)
                {
                    resultList[3] = item; continue;
                }
                if (resultList[0] == null)
                {
                    resultList[0] = item; continue;
                }
                if (resultList[6] == null)
                {
                    resultList[6] = item; continue;
                }
                if (resultList[5] == null)
                {
                    resultList[5] = item; continue;
                }
                if (resultList[7] == null)
                {
                    resultList[7] = item; continue;
                }
                if (resultList[4] == null)
                {
                    resultList[4] = item; continue;
                }
            }
            return resultList;
        }

        /// <summary>
        /// Mirror of ReSortGeneralDataList1 for the right side, where slots 4–7 are the outer
        /// column. The captain goes to 6, the sub-captain to 5 and the brain man to 7, so each role
        /// sits in the same row of the outer column as on the left. Other generals fill free slots
        /// in the order 5, 7, 4, 2, 1, 3, 0.
        /// </summary>
        public List<GameDataExpand.GeneralData> ReSortGeneralDataList2(List<GameDataExpand.GeneralData> list)
        {
            var bc = battleField.AttachTravel.Captain;
            var dc = battleField.DefendCaptain;
            var bs = battleField.AttachTravel.SubCaptain;
            var ds = battleField.DefendSubCaptain;
            var bb = battleField.AttachTravel.BrainMan;
            var db = battleField.DefendBrainMan;
            // Unlike ReSortGeneralDataList1, this call builds the second key from the two
            // sub-captain names.
            var srcList = PreSortGeneralList(list, bc + "-" + dc, bs + "-" + ds, bb + "-" + db);
            List<GameDataExpand.GeneralData> resultList = new List<GameDataExpand.GeneralData>();
            for (int i = 0; i < 8; i++)
            {
                resultList.Add(null);
            }
            resultList[6] = srcList.FirstOrDefault(ge => ge != null && (ge.Name == battleField.AttachTravel.Captain || ge.Name == battleField.DefendCaptain));
            resultList[5] = srcList.FirstOrDefault(ge => ge != null && (ge.Name == battleField.AttachTravel.SubCaptain || ge.Name == battleField.DefendSubCaptain));
            resultList[7] = srcList.FirstOrDefault(ge => ge != null && (ge.Name == battleField.AttachTravel.BrainMan || ge.Name == battleField.DefendBrainMan));
            foreach (var item in srcList)
            {
                if (item.Name == battleField.AttachTravel.Captain || item.Name == battleField.DefendCaptain || item.Name == battleField.AttachTravel.SubCaptain || item.Name == battleField.DefendSubCaptain || item.Name == battleField.AttachTravel.BrainMan || item.Name == battleField.DefendBrainMan)
                {
                    continue;
                }
                if (resultList[5] == null)
                {
                    resultList[5] = item; continue;
                }
                if (resultList[7] == null)
                {
                    resultList[7] = item; continue;
                }
                if (resultList[4] == null)
                {
                    resultList[4] = item; continue;
                }
                if (resultList[2] == null)
                {
                    resultList[2] = item; continue;
                }
                if (resultList[1] == null)
                {
                    resultList[1] = item; continue;
                }
                if (resultList[3] == null)
                {
                    resultList[3] = item; continue;
                }
                if (resultList[0] == null)
                {
                    resultList[0] = item; continue;
                }
            }
            return resultList;
        }

        /// <summary>
        /// Builds one character per slot and appends it to gcList, adding null for empty slots so
        /// indices stay aligned with the sorted data. Left-side characters start in PrepareLeft and
        /// run ProcessExt; right-side ones start in PrepareRight.
        /// </summary>
        public void PrepareGeneralCharacterList(List<GeneralCharacter> gcList, List<GameDataExpand.GeneralData> genList, bool isleft)
        {
            for (int i = 0; i < genList.Count; i++)
            {
                var general = genList[i];
                if (general == null)
                {
                    gcList.Add(null); continue;
                }
                var generalCharacter = new GeneralCharacter(general, "", isleft ? ActionType.PrepareLeft : ActionType.PrepareRight);
                if (isleft)
                {
                    generalCharacter.ProcessExt();
                }
                // A press on any character of this list clears Selected on every non-null
                // character of the same list, which is captured by the closure. Round1 then reads
                // the own character still marked Selected as SelectedGen1.
                generalCharacter.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
                {
                    gcList.ForEach(gec => { if (gec != null) gec.Selected = false; });
                };
                gcList.Add(generalCharacter);
            }
        }

        /// <summary>
        /// Places every character in a two-column grid. Slot i &lt; 4 goes to row i of the first
        /// column, and slot i ≥ 4 to row i − 4 of a column 85 px further right, with rows 83 px
        /// apart. The left grid starts at backPos + (−15, 45) and the right at backPos + (610, 45);
        /// own slot 5 lands at backPos + (70, 128). It runs after loading and after each duel to
        /// snap survivors back into their slots.
        /// </summary>
        public void SetPositions()
        {
            for (int i = 0; i < ownGeneralCharacterList.Count; i++)
            {
                var gc = ownGeneralCharacterList[i];
                if (gc != null) gc.SetPositions(backPos + new Vector2(-15, 45) + (i < 4 ? new Vector2(0, 83 * i) : new Vector2(85, 83 * (i - 4))));
            }
            for (int i = 0; i < eneGeneralCharacterList.Count; i++)
            {
                var gc = eneGeneralCharacterList[i];
                if (gc != null) gc.SetPositions(backPos + new Vector2(610, 45) + (i < 4 ? new Vector2(0, 83 * i) : new Vector2(85, 83 * (i - 4))));
            }
        }

        /// <summary>
        /// Rebuilds btSkillButtons from gen's skills in the BattleSkill category, one button per
        /// skill, named after it and carrying the Skill as Sender. The starting x of 230 + i × 75
        /// is overwritten every Update by the position of the paged slot.
        /// </summary>
        public void ProcessSkills(GeneralCharacter gen)
        {
            btSkillButtons.Clear();
            var skillOwnersTemp = gen.generalData.SkillOwnerList.Where(so => so.Skill != null && so.Skill.SkillCategory == SkillCategory.BattleSkill).ToList();
            if (skillOwnersTemp != null && skillOwnersTemp.Count > 0)
            {
                var skillNames = skillOwnersTemp.Select(sk=>sk.Skill.Name).ToArray();
                for (int i = 0; i < skillOwnersTemp.Count; i++)
                {
                    var skillName = skillNames[i];
                    ButtonTexture skillButton = new ButtonTexture("BattleField\\Flag-Skills", skillName, new Vector2(230 + i * 75, 428));
                    skillButton.Sender = skillOwnersTemp[i].Skill;
                    // A press starts the skill for SelectedGen1 against SelectedGen2 unless that
                    // general already has a running play of the same skill, so a skill cannot
                    // stack on itself. OrderAsc true marks the player's side, and the effect is
                    // anchored at SelectedGen1.Position − (142, 123).
                    skillButton.OnButtonPress += (sender, e) =>
                    {
                        string skname = (sender as ButtonTexture).Name;
                        if (SkillPlayBattleList.FirstOrDefault(sk => sk.SkillOwner.Skill.Name == skname && sk.SkillOwner.GeneralData == SelectedGen1.generalData) == null)
                        {
                            if (SelectedGen1 != null && SelectedGen1.generalData != null && !String.IsNullOrEmpty(SelectedGen1.generalData.Name) && SelectedGen2 != null)
                            {
                                SkillPlayBattle skillPlay = new SkillPlayBattle(new SkillOwner(skname, SelectedGen1.generalData.Name), SelectedGen1, SelectedGen2, true, SelectedGen1.Position - new Vector2(142, 123));
                                AddSkillPlayBattle(skillPlay);
                            }
                        }
                    };
                    btSkillButtons.Add(skillButton);
                }
            }
        }

        /// <summary>
        /// Creates the error panel, textures and buttons, then builds both character lists from the
        /// sorted data and places them. It reads ownGeneralList, eneGeneralList and the backPos
        /// offsets, so it has to run after the constructor.
        /// </summary>
        public override void LoadContent()
        {
            String[] errWords = new String[] {"启禀主公，大事不好了....游戏运行出错，我们会尽力修复，请读取最近自动保存档……点击将返回菜单页！" };
            String[] errRoles = new String[] { "Navy Commander" };
            errPanel = new PopUpPanel(errWords, errRoles, GameManager.ShowScenePicType.ShouJiangLaiBao.ToString());
            // Accepting the error panel reports CoreGame.Current.err, exits the game through
            // ActionManager and closes this screen.
            errPanel.Accepted += new EventHandler<EventArgs>((object sender, EventArgs e) =>
            {
                SeasonTools.SendErrMsg("errPanel:" + CoreGame.Current.err);
                ActionManager.ExitGame();
                ExitScreen();
            });
            // Random.Next excludes its upper bound, so the index stays within weathers.
            currentWeatherIndex = random.Next(0, weathers.Length);
            weatherTextures = new List<AnimatedTexture>();
            foreach (String weather in weathers)
            {
                // Every weather animation is built up front at the same header position, and only
                // the one at currentWeatherIndex is updated and drawn.
                AnimatedTexture animaTexture = new AnimatedTexture("BattleField\\Weathers", weather, ".jpg", true, 4);
                animaTexture.Position = backPos0 + posWeather;
                weatherTextures.Add(animaTexture);
            }

            string[] flagArray = new string[] { "Liu Bei", "Cao Cao", "Sun Quan", "Commander", "General" };
            flagTravels = new Dictionary<string, AnimatedTexture>();
            foreach (String flag in flagArray)
            {
                // Each flag is loaded with its LeftUp frame set. The dictionary key is the plain
                // flag name, which GetOwnerFlag results are matched against.
                flagTravels.Add(flag, new AnimatedTexture("Share\\Flag-Travel", flag + "LeftUp", null, true, 3));
            }

            btMenuScroll = new ButtonTexture("Share\\MenuScroll", "MenuScroll") { Position = new Vector2(-5, 406) + backPos1 };
            // Opening the menu pauses the battle and the menu's AfterExiting resumes it, so the
            // battle stays frozen while the popup is on top.
            btMenuScroll.OnButtonPress += (sender, e) =>
            {
                isPaused = true;
                GameMenuScreen gameMenu = new GameMenuScreen();
                gameMenu.AfterExiting += (sender0, e0) => { isPaused = false; };
                gameMenu.IsPopup = true;
                CoreGame.Current.ScreenManager.AddScreen(gameMenu);
            };
            btStart = new ButtonTexture("BattleField\\Controls", "Start2", new Vector2(705, 422) + backPos1);
            btStart.Visible = false;
            // Start and Pause share one position and toggle each other's visibility together with
            // isPaused. The end of Update refreshes only the visible one.
            btStart.OnButtonPress += (sender, e) =>
            {
                btStart.Visible = false;
                btPause.Visible = true;
                isPaused = false;
            };
            btPause = new ButtonTexture("BattleField\\Controls", "Pause2", new Vector2(705, 422) + backPos1);
            btPause.OnButtonPress += (sender, e) =>
            {
                btStart.Visible = true;
                btStart.Selected = true;
                btPause.Visible = false;
                isPaused = true;
            };
            // The Fight button's own press handler does nothing; Round1 reads btFight.MouseOver
            // together with InputManager.IsPressed. The button is centred horizontally and stays
            // disabled until a visible duelist is chosen.
            btFight = new ButtonTexture("BattleField\\Controls", "Fight", new Vector2(SeasonTools.ComputeCenterBasePosition(87, 47).X, 422) + backPos1);
            btFight.OnButtonPress += (sender, e) =>
            {

            };
            btFight.Enable = false;
            // All three battle controls start hidden. Round1 shows Fight, and Round1Start swaps it
            // for Pause.
            btStart.Visible = btPause.Visible = btFight.Visible = false;

            btSkillPre = new ButtonTexture("Share\\LeftAndRight", "Left", new Vector2(153, 428) + backPos1);
            // The arrows only change pageid. Update disables Previous on page 1 and Next on the
            // last page, which keeps pageid in range.
            btSkillPre.OnButtonPress += (sender, e) =>
            {
                pageid--;
            };
            btSkillNext = new ButtonTexture("Share\\LeftAndRight", "Right", new Vector2(588, 428) + backPos1);
            btSkillNext.OnButtonPress += (sender, e) =>
            {
                pageid++;
            };
            // The page arrows appear once a duel reaches Fighting and are hidden again when it
            // ends.
            btSkillPre.Visible = btSkillNext.Visible = false;

            ownGeneralCharacterList = new List<GeneralCharacter>();
            eneGeneralCharacterList = new List<GeneralCharacter>();
            PrepareGeneralCharacterList(ownGeneralCharacterList, ownGeneralList, true);
            PrepareGeneralCharacterList(eneGeneralCharacterList, eneGeneralList, false);

            // Cell i sits at column i % 4 and row i / 4, 46 px each; for example, i = 6 gives the
            // cell at (92, 46).
            var recs = new List<Rectangle>();
            for (int i = 0; i < 16; i++)
            {
                recs.Add(new Rectangle((i % 4) * 46, (i / 4) * 46, 46, 46));
            }
            FadeRecs = recs.ToArray();
            // Five slots 75 px apart, matching the page size of btSkillsPaged.
            for (int i = 0; i < 5; i++)
            {
                ButtonTexture btSkillBack = new ButtonTexture("BattleField\\SkillBack", "SkillBack", new Vector2(222 + i * 75, 428) + backPos1);
                btSkillBacks.Add(btSkillBack);
            }
            // Characters need their grid positions before the first frame, and GoToBattle1/2 start
            // marches from them.
            SetPositions();
            base.LoadContent();
        }
        /// <summary>
        /// Ignores input while an error is pending, marks the screen as opened, and sends the back
        /// key to the menu scroll button so it acts like a tap on it.
        /// </summary>
        public override void HandleInput(object sender, float gameTime)
        {
            if (!String.IsNullOrEmpty(CoreGame.Current.err))
            {
                return;
            }
            if (!IsOpening)
            {
                IsOpening = true;
            }
            if (InputManager.IsBackPressed)
            {
                btMenuScroll.PressButton();
            }
            base.HandleInput(sender, gameTime);
        }
        /// <summary>
        /// Advances one frame, with a fixed order. A pending error, UpdatePre and a PopUpPanel each
        /// take the whole frame if present. Flags, weather and the menu then animate, and the skill
        /// bar updates before the pause check. After that the characters and the SceneProcess step
        /// run, and the current talk ticks last.
        /// </summary>
        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (!String.IsNullOrEmpty(CoreGame.Current.err))
            {
                errPanel.Update(Vector2.Zero, gameTime);
                return;
            }
            if (UpdatePre(gameTime)) return;
            if (PopUpPanel != null)
            {
                PopUpPanel.Update(Vector2.Zero, gameTime);
                return;
            }
            // Flags animate only for captains with an Emperor whose flag name exists in
            // flagTravels.
            if (ownCaptain != null && !String.IsNullOrEmpty(ownCaptain.Emperor))
            {
                var ownerFlag = CountryManager.GetOwnerFlag(ownCaptain.Emperor);
                if (flagTravels.ContainsKey(ownerFlag))
                {
                    flagTravels[ownerFlag].UpdateFrame(gameTime);
                }
            }
            if (eneCaptain != null && !String.IsNullOrEmpty(eneCaptain.Emperor))
            {
                var ownerFlag = CountryManager.GetOwnerFlag(eneCaptain.Emperor);
                if (flagTravels.ContainsKey(ownerFlag))
                {
                    flagTravels[ownerFlag].UpdateFrame(gameTime);
                }
            }
            weatherTextures[currentWeatherIndex].UpdateFrame(gameTime);
            // The menu scroll is inactive while another screen covers this one.
            if (!coveredByOtherScreen)
            {
                btMenuScroll.Update();
            }
            // Skill-bar handling runs only while both duelists are in Battle status, and it comes
            // before the pause check, so the arrows and skill buttons still update while paused.
            if (SceneProcess == SceneProcess.Fighting || SceneProcess == SceneProcess.FightingSkill)
            {
                if (SelectedGen1.battleStatus == GeneralBattleStatus.Battle && SelectedGen2.battleStatus == GeneralBattleStatus.Battle)
                {
                    btSkillPre.Enable = btSkillNext.Enable = true;
                    if (pageid == 1)
                    {
                        btSkillPre.Enable = false;
                    }
                    // Next is disabled when pageid equals count or when count is 1 or less.
                    if (pageid == count || count <= 1)
                    {
                        btSkillNext.Enable = false;
                    }
                    btSkillPre.Update();
                    btSkillNext.Update();
                    // Backgrounds past the current page's button count are disabled, and each
                    // shown skill button is pinned at its background + (3, 3).
                    for (int i = 0; i < btSkillBacks.Count;i++ )
                    {
                        ButtonTexture skillBack = btSkillBacks[i];
                        if (i < btSkillsPaged.Count)
                        {
                            skillBack.Update();
                            var sk = btSkillsPaged[i];
                            sk.Position = (Vector2)skillBack.Position + new Vector2(3, 3);
                            skillBack.Enable = true;
                        }
                        else
                        {
                            skillBack.Enable = false;
                        }
                    }
                    // A skill button is enabled only when SelectedGen1 has CurrentSkill at least
                    // equal to its Consume and fewer than four plays are running. For example,
                    // CurrentSkill 20 against Consume 25 disables it.
                    for (int i = 0; i < btSkillsPaged.Count; i++)
                    {
                        ButtonTexture bt = btSkillsPaged[i];
                        var skill = Session.GameData.SkillList.FirstOrDefault(sk => sk == (Skill)bt.Sender);
                        if (skill.Consume > SelectedGen1.CurrentSkill || SkillPlayBattleList.Count >= 4)
                        {
                            bt.Enable = false;
                        }
                        else
                        {
                            bt.Enable = true;
                        }
                        bt.Update();
                    }
                }
            }
            // While paused only the Start button is live; characters, the state machine and
            // dialogue do not advance.
            if (isPaused)
            {
                btStart.Update();
                return;
            }
            // Own characters take input only while visible, and enemy characters whenever they
            // exist.
            foreach (var gc in ownGeneralCharacterList)
            {
                if (gc != null && gc.Visible)
                {
                    gc.HandleInput(poX, poY, InputManager.IsPressed);
                    gc.Update(gameTime);
                }
            }
            foreach (var gc in eneGeneralCharacterList)
            {
                if (gc != null)
                {
                    gc.HandleInput(poX, poY, InputManager.IsPressed);
                    gc.Update(gameTime);
                }
            }
            // Intro step: once at least 2 seconds have passed, a press starts the one-second
            // Starting step. Draw fades the intro card over that second with alpha 1 − sceneTime.
            if (SceneProcess == SceneProcess.None)
            {
                sceneTime += gameTime;
                if (sceneTime >= 2 && InputManager.IsPressed)
                {
                    sceneTime = 0;
                    SceneProcess = SceneProcess.Starting;
                }
            }
            else if (SceneProcess == SceneProcess.Starting)
            {
                sceneTime += gameTime;
                if (sceneTime >= 1)
                {
                    sceneTime = 0;
                    SceneProcess = SceneProcess.CaptainTalk;
                }
            }
            else
            {
                if (SceneProcess == SceneProcess.CaptainTalk)
                {
                    // Queues the captains' opening exchange once, then moves straight on to
                    // CaptainTalking, which waits for the queue to empty.
                    StartTalkRound();
                    SeasonBase.Current.PlayEffect("Sound\\Alert");
                    SceneProcess = SceneProcess.CaptainTalking;
                }
                else if (SceneProcess == SceneProcess.CaptainTalking)
                {
                    // A press in the top-right 20 px corner (x ≥ 780, y ≤ 20) forces a win, and
                    // one in the top-left corner forces a defeat. Every character on the losing
                    // side gets 0 soldiers and is hidden. Winner comes from the winning captain
                    // slot, own slot 2 or enemy slot 6: its Emperor, or its Name when Emperor is
                    // empty.
                    if (InputManager.PoX >= 780 && InputManager.PoY <= 20 && InputManager.IsPressed)
                    {
                        bossMode = BossMode.FullBattleWin;
                        foreach (var en in eneGeneralCharacterList)
                        {
                            if (en != null)
                            {
                                en.generalData.SoldierNumber = 0;
                                en.Visible = false;
                            }
                        }
                        var captain = ownGeneralCharacterList[2].generalData;
                        battleField.Winner = String.IsNullOrEmpty(captain.Emperor) ? captain.Name : captain.Emperor;
                    }
                    else if (InputManager.PoX <= 20 && InputManager.PoY <= 20 && InputManager.IsPressed)
                    {
                        bossMode = BossMode.FullBattleDefeated;
                        foreach (var own in ownGeneralCharacterList)
                        {
                            if (own != null)
                            {
                                own.generalData.SoldierNumber = 0;
                                own.Visible = false;
                            }
                        }
                        var captain = eneGeneralCharacterList[6].generalData;
                        battleField.Winner = String.IsNullOrEmpty(captain.Emperor) ? captain.Name : captain.Emperor;
                    }
                    // After a forced result, random non-null duelists are picked and the flow
                    // jumps to Fighting, where the result check can run.
                    if (bossMode == BossMode.FullBattleWin || bossMode == BossMode.FullBattleDefeated)
                    {
                        var ownGens = ownGeneralCharacterList.Where(gc => gc != null).ToList();
                        SelectedGen1 = ownGens.GetListRandom();
                        var eneGens = eneGeneralCharacterList.Where(gc => gc != null).ToList();
                        SelectedGen2 = eneGens.GetListRandom();
                        SceneProcess = SceneProcess.Fighting;
                    }
                    // Each press advances the current talk. Round1 begins once nothing is left to
                    // show.
                    if (CurrentTalk != null)
                    {
                        if (InputManager.IsPressed)
                        {
                            CurrentTalk.MoveNext();
                        }
                    }
                    else
                    {
                        SceneProcess = SceneProcess.Round1;
                        sceneTime = 0;
                    }
                }
                else if (SceneProcess == SceneProcess.Round1)
                {
                    // Round1 shows Fight and follows the player's current selection. Fight takes
                    // effect only while the selected own general is visible.
                    sceneTime += gameTime;
                    btFight.Visible = true;
                    SelectedGen1 = ownGeneralCharacterList.FirstOrDefault(gc => gc != null && gc.Selected);
                    if (SelectedGen1 != null && SelectedGen1.Visible)
                    {
                        btFight.Enable = true;
                        if (btFight.MouseOver && InputManager.IsPressed)
                        {
                            // The previous enemy selection is cleared, and the opponent is drawn
                            // at random from the visible enemy characters.
                            eneGeneralCharacterList.ForEach(oc => { if (oc != null) oc.Selected = false; });
                            var ownGens = eneGeneralCharacterList.Where(gc => gc != null && gc.Visible).ToList();
                            if (ownGens != null && ownGens.Count > 0)
                            {
                                SelectedGen2 = ownGens.GetListRandom();
                            }
                            SelectedGen2.Selected = true;
                            sceneTime = 0;
                            SceneProcess = SceneProcess.Round1Start;
                            // The skill bar is built for the chosen duelist before the march, so
                            // it is ready when Fighting begins.
                            ProcessSkills(SelectedGen1);
                            SelectedGen1.ActionGroup = null;
                            SelectedGen1.ActionType = ActionType.PrepareLeft;
                            SelectedGen2.ActionGroup = null;
                            SelectedGen2.ActionType = ActionType.PrepareRight;
                            // Both characters restart from their first move in PrepareMove status,
                            // with no action group left over from an earlier duel.
                            SelectedGen1.MoveIndex = SelectedGen2.MoveIndex = 0;
                            SelectedGen2.battleStatus = SelectedGen1.battleStatus = GeneralBattleStatus.PrepareMove;
                        }
                    }
                }
                else if (SceneProcess == SceneProcess.Round1Start)
                {
                    sceneTime += gameTime;
                    // After one second, Fight is replaced by Pause. IsInBattle is cleared so that
                    // Round1ing waits for both duelists to arrive again.
                    if (sceneTime > 1)
                    {
                        btFight.Visible = false;
                        btFight.Enable = false;
                        btPause.Visible = btPause.Enable = true;
                        SceneProcess = SceneProcess.Round1Talking;
                        SelectedGen1.IsInBattle = SelectedGen2.IsInBattle = false;
                        string[] leftStr, rightStr;
                        // The challenge lines depend on whether SelectedGen1 holds a captain role
                        // on either side. Each speaker's side follows its generalData.IsOwn.
                        if (SelectedGen1.generalData.Name == battleField.AttachTravel.Captain || SelectedGen1.generalData.Name == battleField.DefendCaptain)
                        {
                            leftStr = new String[] { "看我亲自出马！" };
                            rightStr = new String[] { "既已日暮图穷。", "汝何不早降？" };
                        }
                        else
                        {
                            leftStr = new String[] { "且看我的本事！" };
                            rightStr = new String[] { "来将不要猖狂。", "挑马来战！" };
                        }
                        TalkTexture talk1 = new TalkTexture(SelectedGen1.generalData.IsOwn == true ? TalkMode.Left1 : TalkMode.Right2, SelectedGen1, leftStr);
                        AddTalk(talk1);
                        TalkTexture talk2 = new TalkTexture(SelectedGen2.generalData.IsOwn == true ? TalkMode.Left1 : TalkMode.Right2, SelectedGen2, rightStr);
                        AddTalk(talk2);
                        sceneTime = 0;
                    }
                }
                else if (SceneProcess == SceneProcess.Round1Talking)
                {
                    sceneTime += gameTime;
                    // Presses advance the exchange. When it ends, both duelists go to Prepare, old
                    // skill plays are cleared, and the marches start from each duelist's slot
                    // index.
                    if (CurrentTalk != null)
                    {
                        if (InputManager.IsPressed)
                        {
                            CurrentTalk.MoveNext();
                        }
                    }
                    else
                    {
                        SceneProcess = SceneProcess.Round1ing;
                        sceneTime = 0;
                        SelectedGen1.ActionGroup = SelectedGen2.ActionGroup = null;
                        SelectedGen2.battleStatus = SelectedGen1.battleStatus = GeneralBattleStatus.Prepare;
                        SkillPlayBattleList.Clear();
                        GoToBattle1(ownGeneralCharacterList.IndexOf(SelectedGen1));
                        GoToBattle2(eneGeneralCharacterList.IndexOf(SelectedGen2));
                    }
                }
                else if (SceneProcess == SceneProcess.Round1ing)
                {
                    // Waits until both duelists report IsInBattle. Then both start attacking in
                    // Battle status, and the opponent's Y is aligned to SelectedGen1 so they meet
                    // on one line.
                    if (SelectedGen1 != null && SelectedGen1.IsInBattle && SelectedGen2 != null && SelectedGen2.IsInBattle)
                    {
                        SeasonBase.Current.PlayEffect("Sound\\MixBattle");
                        SelectedGen1.generalData.ComputeAttach();
                        SelectedGen1.generalData.EffectAttach(0.2f);
                        SelectedGen2.generalData.ComputeAttach();
                        SelectedGen2.generalData.EffectAttach(0.2f);
                        SelectedGen1.ActionGroup = new ActionGroup(ActionGroupType.CommonAttachLeft, true);
                        SelectedGen1.battleStatus = GeneralBattleStatus.Battle;
                        SelectedGen2.ActionGroup = new ActionGroup(ActionGroupType.CommonAttachRight, true);
                        SelectedGen2.battleStatus = GeneralBattleStatus.Battle;
                        SelectedGen2.Position.Y = SelectedGen1.Position.Y;
                        SceneProcess = SceneProcess.Fighting;
                        sceneTime = 0;
                        // The skill bar opens on page 1 for every new duel.
                        pageid = 1;
                        btSkillPre.Visible = btSkillNext.Visible = true;
                    }
                }
                else if (SceneProcess == SceneProcess.Fighting || SceneProcess == SceneProcess.FightingSkill)
                {
                    sceneTime += gameTime;
                    // Skill plays update newest first. The bound is rechecked each step so an
                    // entry removed during the pass is not read out of range.
                    for (int i = SkillPlayBattleList.Count - 1; i >= 0; i--)
                    {
                        if (i < SkillPlayBattleList.Count)
                        {
                            var skillPlay = SkillPlayBattleList[i];
                            if (skillPlay != null) skillPlay.Update(gameTime);
                        }
                    }
                    // Fighting becomes FightingSkill after one second; Draw uses that second to
                    // slide in the skill bar.
                    if (SceneProcess == SceneProcess.Fighting)
                    {
                        if (sceneTime >= 1)
                        {
                            SceneProcess = SceneProcess.FightingSkill;
                        }
                    }
                    // The current talk can be skipped only after it has shown for more than 0.5 s,
                    // so a press meant for a skill button does not skip it at once.
                    if (CurrentTalk != null && CurrentTalk.elapsedTime > 0.5f)
                    {
                        if (InputManager.IsPressed)
                        {
                            CurrentTalk.MoveNext();
                        }
                    }
                    if (SelectedGen1 != null && SelectedGen2 != null)
                    {
                        // The duel is over once SelectedGen1 leaves Battle status and no dialogue
                        // remains. Characters return to standing, the loser is hidden (both on a
                        // Deuce), and the visible characters left on each side decide whether the
                        // battle goes on.
                        if (SelectedGen1.battleStatus != GeneralBattleStatus.Battle && CurrentTalk == null)
                        {
                            btSkillPre.Visible = btSkillNext.Visible = false;
                            btStart.Visible = false;
                            btPause.Visible = false;
                            ProcessBattleResult();
                            SelectedGen1.IsInBattle = SelectedGen2.IsInBattle = false;
                            if (SelectedGen1.battleStatus == GeneralBattleStatus.Victory)
                            {
                                SeasonBase.Current.PlayEffect("Sound\\SuccessShout");
                            }
                            else
                            {
                                SelectedGen1.Visible = false;
                            }
                            if (SelectedGen2.battleStatus != GeneralBattleStatus.Victory)
                            {
                                SelectedGen2.Visible = false;
                            }
                            if (SelectedGen1.battleStatus == GeneralBattleStatus.Deuce)
                            {
                                SelectedGen2.Visible = SelectedGen1.Visible = false;
                            }
                            // Survivors snap back to their grid slots, and skill markers from the
                            // finished duel are dropped.
                            SetPositions();
                            SelectedGen1.CharacterEffect = SelectedGen2.CharacterEffect = null;
                            var ownLeft = ownGeneralCharacterList.Where(gc => gc != null && gc.Visible).ToList();
                            var eneLeft = eneGeneralCharacterList.Where(gc => gc != null && gc.Visible).ToList();
                            if (ownLeft.Count == 0 || eneLeft.Count == 0)
                            {
                                // If both sides are empty, Winner is "None". Otherwise Winner is
                                // the winning captain's Emperor, or the first survivor's Emperor
                                // when that captain is null, and the winning captain's slot is
                                // shown again to speak.
                                if (ownLeft.Count == 0 && eneLeft.Count == 0)
                                {
                                    battleField.Winner = "None";
                                }
                                else if (ownLeft.Count == 0)
                                {
                                    battleField.Winner = eneCaptain != null ? eneCaptain.Emperor : eneLeft[0].generalData.Emperor;
                                    SeasonBase.Current.PlayEffect("Sound\\FailedSound");
                                    eneGeneralCharacterList.ForEach(ge => { if (ge != null) ge.ActionType = ActionType.PrepareLeft; });
                                    if (eneGeneralCharacterList[6] != null)
                                    {
                                        eneGeneralCharacterList[6].Visible = true;
                                        TalkTexture talk = new TalkTexture(TalkMode.Right2, eneGeneralCharacterList[6], new String[] { "耶，我军胜利。", "当乘胜追击！" });
                                        AddTalk(talk);
                                    }
                                }
                                else if (eneLeft.Count == 0)
                                {
                                    battleField.Winner = ownCaptain != null ? ownCaptain.Emperor : ownLeft[0].generalData.Emperor;
                                    SeasonBase.Current.PlayEffect("Sound\\BattleSuccess");
                                    ownGeneralCharacterList.ForEach(ge => { if (ge != null) ge.ActionType = ActionType.PrepareLeft; });
                                    if (ownGeneralCharacterList[2] != null)
                                    {
                                        ownGeneralCharacterList[2].Visible = true;
                                        TalkTexture talk = new TalkTexture(TalkMode.Left1, ownGeneralCharacterList[2], new String[] { "耶，我军胜利。", "当乘胜追击！" });
                                        AddTalk(talk);
                                    }
                                }
                                // Returning here skips the rest of the frame's step logic, so
                                // BattleEnd starts cleanly next frame.
                                SceneProcess = SceneProcess.BattleEnd;
                                sceneTime = 0;
                                return;
                            }
                            // Otherwise the round ends and AfterFight slides in the duel result.
                            SceneProcess = SceneProcess.AfterFight;
                            sceneTime = 0;
                            btFight.Visible = false;
                            return;
                        }
                        else if (SelectedGen1.battleStatus == GeneralBattleStatus.Battle && SelectedGen2.battleStatus == GeneralBattleStatus.Battle)
                        {
                            // The per-second exchange runs only while both duelists are still in
                            // Battle status.
                            UpdateBattle(gameTime);
                        }
                    }
                }
                else if (SceneProcess == SceneProcess.AfterFight)
                {
                    sceneTime += gameTime;
                    // AfterFight waits more than one second and then for a press. AfterFighting
                    // slides the banner out over one second, after which the selection clears and
                    // the next round starts.
                    if (sceneTime > 1 && InputManager.IsPressed)
                    {
                        SceneProcess = SceneProcess.AfterFighting;
                        sceneTime = 0;
                    }
                }
                else if (SceneProcess == SceneProcess.AfterFighting)
                {
                    sceneTime += gameTime;
                    if (sceneTime > 1)
                    {
                        SelectedGen1 = SelectedGen2 = null;
                        SceneProcess = SceneProcess.Round1;
                        sceneTime = 0;
                        // roundIndex grows only here, so the final duel's round number is the one
                        // shown at the battle end.
                        roundIndex++;
                    }
                }
                else if (SceneProcess == SceneProcess.BattleEnd)
                {
                    sceneTime += gameTime;
                    // BattleEnd and BattleEnding follow the same press-then-slide timing as
                    // AfterFight and AfterFighting.
                    if (sceneTime > 1 && InputManager.IsPressed)
                    {
                        SceneProcess = SceneProcess.BattleEnding;
                        sceneTime = 0;
                    }
                }
                else if (SceneProcess == SceneProcess.BattleEnding)
                {
                    sceneTime += gameTime;
                    if (sceneTime > 1)
                    {
                        SceneProcess = SceneProcess.BattleExit;
                        sceneTime = 0;
                    }
                }
                else if (SceneProcess == SceneProcess.BattleExit)
                {
                    // Closes this screen and adds a FlyAway loading screen. Its second event
                    // raises AfterBattleFieldExiting, and when it exits, map music starts on a
                    // SeasonTask, where any exception is reported instead of thrown.
                    ExitScreen();
                    LoadingScreen loadScreen = new LoadingScreen() { LoadingMode = LoadingMode.FlyAway };
                    loadScreen.LoadScreenEvent1 += new EventHandler((object sender0, EventArgs event0) =>
                    {

                    });
                    loadScreen.LoadScreenEvent2 += new EventHandler((object sender1, EventArgs event1) =>
                    {
                        if (AfterBattleFieldExiting != null) AfterBattleFieldExiting(null, null);
                    });
                    loadScreen.AfterExiting += new EventHandler((object sender2, EventArgs event2) =>
                    {
                        new SeasonTask(() =>
                        {
                            try
                            {
                                Session.PlayMusic(MusicType.Map.ToString());
                            }
                            catch (Exception ep)
                            {
                                SeasonTools.SendErrMsg("Session.PlayMusic", ep);
                            }
                        }).Start();
                    });
                    CoreGame.Current.ScreenManager.AddScreen(loadScreen);
                }
                // Start and Pause share a spot, so only the visible one is updated.
                if (btStart.Visible)
                {
                    btStart.Update();
                }
                else
                {
                    btPause.Update();
                }
                if (btFight.Visible)
                {
                    btFight.Update();
                }
            }
            // CurrentTalk ticks on every unpaused frame, after the step logic that may have queued
            // or advanced it.
            if (CurrentTalk != null)
            {
                CurrentTalk.Update(gameTime);
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        /// <summary>
        /// Runs one frame of a duel between SelectedGen1 (side 1, left) and SelectedGen2 (side 2,
        /// right). The opponent may act every 5 seconds, and once per whole second both sides lose
        /// soldiers until one or both fall.
        /// </summary>
        public void UpdateBattle(float elapsedTime)
        {
            // GamerWin empties the opponent and ComputerWin the player's duelist on every call, so
            // the next damage tick settles the duel.
            if (this.bossMode == BossMode.GamerWin)
            {
                this.SelectedGen2.generalData.SoldierNumber = 0;
            }
            else if (this.bossMode == BossMode.ComputerWin)
            {
                this.SelectedGen1.generalData.SoldierNumber = 0;
            }
            // The side-1 timers only count up to 5 here.
            if (WaitSkillPerform1 < 5)
            {
                WaitSkillPerform1 += elapsedTime;
            }
            if (WaitTreasurePerform1 < 5)
            {
                WaitTreasurePerform1 += elapsedTime;
            }
            if (WaitSkillPerform2 < 5)
            {
                WaitSkillPerform2 += elapsedTime;
            }
            else
            {
                // With more than 10 CurrentSkill, the opponent rolls 0–49. 0–9 (20%) only plays a
                // sound; 10–39 (60%) tries a random affordable battle skill not already running
                // for it; 40–43 (8%) takes the common stance; 44–46 (6%) full attack; 47–49 (6%)
                // defend.
                if (SelectedGen2.CurrentSkill > 10)
                {
                    int rd = random.Next(0, 50);
                    if (0 <= rd && rd < 10)
                    {
                        SeasonBase.Current.PlayEffect("Sound\\ChopSound");
                    }
                    else if (10 <= rd && rd < 40)
                    {
                        var skillTemp = SelectedGen2.generalData.SkillOwnerList
                            .Where(so => so.Skill.SkillCategory == SkillCategory.BattleSkill && so.Skill.Consume <= SelectedGen2.CurrentSkill && SkillPlayBattleList.FirstOrDefault(sk0 => sk0.attachGc == SelectedGen2 && sk0.SkillOwner.Skill == so.Skill) == null)
                            .Select(so => so.Skill).ToList();
                        // A skill is started only when one qualifies and fewer than four plays are
                        // running, the same cap the player's buttons use.
                        if (skillTemp != null && skillTemp.Count > 0 && SkillPlayBattleList.Count < 4)
                        {
                            int index = random.Next(0, skillTemp.Count);
                            Skill sk = skillTemp[index];
                            bool b = false;
                            // The opponent's plays use OrderAsc false and are anchored at
                            // SelectedGen1.Position + (283, −123).
                            Vector2 p = new Vector2(-283, 123);
                            p = SelectedGen1.Position - p;
                            SkillPlayBattle skillPlay = new SkillPlayBattle(new SkillOwner(sk.Name, SelectedGen2.generalData.General.English), SelectedGen1, SelectedGen2, b, p);
                            AddSkillPlayBattle(skillPlay);
                        }
                    }
                    else if (40 <= rd && rd < 44)
                    {
                        SeasonBase.Current.PlayEffect("Sound\\Stick");
                        PerformCommonAttach(SelectedGen2);
                    }
                    else if (44 <= rd && rd < 47)
                    {
                        SeasonBase.Current.PlayEffect("Sound\\BattleSound");
                        PerformFullAttach(SelectedGen2);
                    }
                    else if (47 <= rd)
                    {
                        SeasonBase.Current.PlayEffect("Sound\\ChopSound");
                        PerformDefendAttach(SelectedGen2);
                    }
                }
                // The timer resets even when nothing was done, so the next roll comes 5 seconds
                // later.
                WaitSkillPerform2 = 0;
            }
            //Process Battle Per Seconds
            this.battlePerSecond += elapsedTime;
            if (this.battlePerSecond >= 1f)
            {
                // Subtracting one rather than zeroing keeps the leftover time, so ticks stay one
                // second apart on average.
                this.battlePerSecond -= 1;
                float IncreaseAttach1 = 0;
                float IncreaseAttach2 = 0;
                float IncreaseDefend1 = 0;
                float IncreaseDefend2 = 0;
                ProcessSkillUseView(ref IncreaseAttach1, ref IncreaseAttach2, ref IncreaseDefend1, ref IncreaseDefend2);
                // Loss dealt = attacker Attach × Health/100 × Morale/100 × (1 + stance + skill
                // attack bonus) − defender Defend × (1 + stance + skill defend bonus).
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even. For
                // example, Attach 100, Health 100 and Morale 80 with no bonuses, against Defend
                // 30, give 80 − 30 = 50 soldiers.
                int dSoldier1 = Convert.ToInt32(SelectedGen1.generalData.Attach * ((float)(SelectedGen1.generalData.Health)/100) * ((float)(SelectedGen1.generalData.SoldierMorale)/100) * (1f +  SelectedGen1.CommonEffectAttach + IncreaseAttach1) - SelectedGen2.generalData.Defend * (1f + SelectedGen2.CommonEffectDefend + IncreaseDefend2));
                int dSoldier2 = Convert.ToInt32(SelectedGen2.generalData.Attach * ((float)(SelectedGen2.generalData.Health) / 100) * ((float)(SelectedGen2.generalData.SoldierMorale) / 100) * (1f + SelectedGen2.CommonEffectAttach + IncreaseAttach2) - SelectedGen1.generalData.Defend * (1f + SelectedGen1.CommonEffectDefend + IncreaseDefend1));
                // A floor of 5 keeps a duel moving even when defence outweighs attack.
                if (dSoldier1 < 5)
                {
                    dSoldier1 = (int)5;
                }
                if (dSoldier2 < 5)
                {
                    dSoldier2 = (int)5;
                }
                //Process Battle End
                if (SelectedGen1.generalData.SoldierNumber <= dSoldier2 && SelectedGen2.generalData.SoldierNumber <= dSoldier1 && SelectedGen1.battleStatus != GeneralBattleStatus.Deuce && SelectedGen2.battleStatus != GeneralBattleStatus.Deuce)
                {
                    SelectedGen1.battleStatus = SelectedGen2.battleStatus = GeneralBattleStatus.Deuce;
                    SelectedGen1.generalData.SoldierNumber = SelectedGen2.generalData.SoldierNumber = 0;
                    SelectedGen1.ActionGroup = SelectedGen2.ActionGroup = null;
                    SelectedGen1.ActionType = ActionType.StandLeft;
                    SelectedGen2.ActionType = ActionType.StandRight;
                    AddTalk(new TalkTexture(TalkMode.Left1, SelectedGen2, new String[] { "纵横沙场多年，", "未曾遇此对手。" }, 3));
                    AddTalk(new TalkTexture(TalkMode.Right2, SelectedGen1, new String[] { "棋逢对手。", "真乃人生快事！", "下次再会！" }, 3));
                    return;
                }
                // When SelectedGen1 falls there is no return, so SelectedGen2 still loses
                // dSoldier1 this tick; both cannot fall here, because that case took the draw
                // branch.
                if (SelectedGen1.generalData.SoldierNumber <= dSoldier2)
                {
                    // The status checks stop a decided duel from being decided again on later
                    // ticks.
                    if (SelectedGen1.battleStatus != GeneralBattleStatus.Defeated && SelectedGen2.battleStatus != GeneralBattleStatus.Victory)
                    {
                        SelectedGen1.generalData.SoldierNumber = 0;
                        SelectedGen1.battleStatus = GeneralBattleStatus.Defeated;
                        SelectedGen2.battleStatus = GeneralBattleStatus.Victory;
                        SelectedGen1.ActionGroup = SelectedGen2.ActionGroup = null;
                        SelectedGen1.ActionType = ActionType.StandLeft;
                        SelectedGen2.ActionType = ActionType.StandRight;
                        this.AddTalk(new TalkTexture(TalkMode.Right2, SelectedGen1, new String[] { Session.IsEnglish ? "Oh, shit! I was defeated!" : "天，我居然败了" }, 3));
                        this.AddTalk(new TalkTexture(TalkMode.Left1, SelectedGen2, new String[] { "输于本将军之手", "你虽败犹荣！" }, 3));
                    }
                }
                else
                {
                    SelectedGen1.generalData.SoldierNumber -= dSoldier2;
                }
                if (SelectedGen2.generalData.SoldierNumber <= dSoldier1)
                {
                    if (SelectedGen1.battleStatus != GeneralBattleStatus.Victory && SelectedGen2.battleStatus != GeneralBattleStatus.Defeated)
                    {
                        SelectedGen2.generalData.SoldierNumber = 0;
                        SelectedGen2.battleStatus = GeneralBattleStatus.Defeated;
                        SelectedGen1.battleStatus = GeneralBattleStatus.Victory;
                        SelectedGen1.ActionGroup = SelectedGen2.ActionGroup = null;
                        SelectedGen1.ActionType = ActionType.StandLeft;
                        SelectedGen2.ActionType = ActionType.StandRight;
                        AddTalk(new TalkTexture(TalkMode.Left1, SelectedGen2, new String[] { Session.IsEnglish ? "Oh, shit! I was defeated!" : "天，我居然败了" }, 3));
                        AddTalk(new TalkTexture(TalkMode.Right2, SelectedGen1, new String[] { "输于本将军之手", "你虽败犹荣！" }, 3));
                        return;
                    }
                }
                else
                {
                    SelectedGen2.generalData.SoldierNumber -= dSoldier1;
                }
            }
        }
        /// <summary>
        /// Stances feed UpdateBattle's damage formula through CommonEffectAttach and
        /// CommonEffectDefend. Common resets both to 0, full attack sets +0.2 attack and −0.2
        /// defence, and defend sets −0.2 attack and +0.3 defence. For example, Attach 100 under
        /// full attack gives 120 before defence. The talk goes to Right2 for SelectedGen1 and to
        /// Left1 otherwise.
        /// </summary>
        public void PerformCommonAttach(GeneralCharacter gc)
        {
            gc.CommonEffectAttach = 0;
            gc.CommonEffectDefend = 0;
            gc.ActionGroup = gc == SelectedGen1 ? new ActionGroup(ActionGroupType.CommonAttachLeft, true) : new ActionGroup(ActionGroupType.CommonAttachRight, true);
            AddTalk(new TalkTexture(gc == SelectedGen1 ? TalkMode.Right2 : TalkMode.Left1, gc, new String[] { Session.IsEnglish ? "Let me think of a way...." : "本将军自有章法" }, 1.2f));
        }
        /// <summary>
        /// Raises the attack factor to 1.2 and lowers the defence factor to 0.8 until another
        /// stance replaces them.
        /// </summary>
        public void PerformFullAttach(GeneralCharacter gc)
        {
            gc.CommonEffectAttach = 0.2f;
            gc.CommonEffectDefend = -0.2f;
            gc.ActionGroup = gc == SelectedGen1 ? new ActionGroup(ActionGroupType.FullAttachLeft, false) : new ActionGroup(ActionGroupType.FullAttachRight, false);
            AddTalk(new TalkTexture(gc == SelectedGen1 ? TalkMode.Right2 : TalkMode.Left1, gc, new String[] { "虽是恶战……","然无可惧也。" }, 1.2f));
        }
        /// <summary>
        /// Lowers the attack factor to 0.8 and raises the defence factor to 1.3 until another
        /// stance replaces them.
        /// </summary>
        public void PerformDefendAttach(GeneralCharacter gc)
        {
            gc.CommonEffectAttach = -0.2f;
            gc.CommonEffectDefend = 0.3f;
            gc.ActionGroup = gc == SelectedGen1 ? new ActionGroup(ActionGroupType.DefendAttachLeft, false) : new ActionGroup(ActionGroupType.DefendAttachRight, false);
            AddTalk(new TalkTexture(gc == SelectedGen1 ? TalkMode.Right2 : TalkMode.Left1, gc, new String[] { "此战小心……", "保存力量为先！" }, 1.2f));
        }
        /// <summary>
        /// Sets every character on both sides to StandLeft or StandRight, clears action groups and
        /// IsInBattle, and puts all of them back in their slot positions.
        /// </summary>
        public void ProcessBattleResult()
        {
            foreach (var ge in ownGeneralCharacterList)
            {
                if (ge != null)
                {
                    ge.ActionGroup = null;
                    ge.ActionType = ActionType.StandLeft;
                    ge.IsInBattle = false;
                }
            }
            foreach (var ge in eneGeneralCharacterList)
            {
                if (ge != null)
                {
                    ge.ActionGroup = null;
                    ge.ActionType = ActionType.StandRight;
                    ge.IsInBattle = false;
                }
            }
            SetPositions();
        }
        /// <summary>
        /// Applies every running skill play once per damage tick and sums its flat attack and
        /// defence modifiers into the ref arguments, which UpdateBattle sets to 0 before each call.
        /// OrderAsc makes SelectedGen1 the benefiting first side and SelectedGen2 the target;
        /// otherwise the roles swap.
        /// </summary>
        public void ProcessSkillUseView(ref float skillEffectAttach1, ref float skillEffectAttach2, ref float skillEffectDefend1, ref float skillEffectDefend2)
        {
            for (int i = 0; i < SkillPlayBattleList.Count; i++)
            {
                if (i < SkillPlayBattleList.Count)
                {
                    var spb = SkillPlayBattleList[i];
                    if (spb != null)
                    {
                        GeneralCharacter orderFirst, orderSecond;
                        if (spb.OrderAsc)
                        {
                            orderFirst = SelectedGen1;
                            orderSecond = SelectedGen2;
                        }
                        else
                        {
                            orderFirst = SelectedGen2;
                            orderSecond = SelectedGen1;
                        }
                        Skill skill = spb.SkillOwner.Skill;
                        if (skill.MultiAttach)
                        {
                            // MultiAttach skills also change soldiers and CurrentSkill every tick
                            // until AttachTime seconds have passed; an AttachTime of −1 means no
                            // limit. Once expired, a play clears its own markers and skips its
                            // flat modifiers as well.
                            if (skill.AttachTime != -1 && spb.TimePassed >= skill.AttachTime)
                            {
                                if (orderFirst.CharacterEffect != null && orderFirst.CharacterEffect.Skill == skill && orderFirst.CharacterEffect.Increase)
                                {
                                    orderFirst.CharacterEffect = null;
                                }
                                if (orderSecond.CharacterEffect != null && orderSecond.CharacterEffect.Skill == skill && !orderSecond.CharacterEffect.Increase)
                                {
                                    orderSecond.CharacterEffect = null;
                                }
                                continue;
                            }
                            if (skill.IncreaseOwnSoldier > 0)
                            {
                                // Gain = soldiers × IncreaseOwnSoldier × (Intellect +
                                // SkillEffectIntellect)/100, clamped to 1–15 and to the room left
                                // below MaxSoldier. For example, 500 soldiers, a rate of 0.05 and
                                // intellect 80 give 20, which is clamped to 15.
                                int incSoldier = Convert.ToInt32(((orderFirst.generalData.SoldierNumber) * skill.IncreaseOwnSoldier) * ((orderFirst.generalData.Intellect + orderFirst.SkillEffectIntellect) / 100f));
                                incSoldier = (incSoldier) > 1 ? incSoldier : 1;
                                if (incSoldier > 15)
                                {
                                    incSoldier = (int)15;
                                }
                                // The first effect of a tick creates the character's marker, and
                                // later effects of the same tick add their amounts to its Now.
                                if (orderFirst.CharacterEffect == null)
                                {
                                    orderFirst.CharacterEffect = new CharacterEffect(new CharacterEffectType[] { CharacterEffectType.SoldierNumber }, true, skill);
                                    orderFirst.SetPositions(orderFirst.Position);
                                }
                                if (orderFirst.generalData.SoldierNumber + incSoldier > orderFirst.generalData.MaxSoldier)
                                {
                                    incSoldier = orderFirst.generalData.MaxSoldier - orderFirst.generalData.SoldierNumber;
                                    if (incSoldier < 0)
                                    {
                                        incSoldier = (int)0;
                                    }
                                }
                                orderFirst.CharacterEffect.Now += incSoldier;
                                orderFirst.generalData.SoldierNumber += incSoldier;
                                if (orderFirst.generalData.SoldierNumber > orderFirst.generalData.MaxSoldier)
                                {
                                    orderFirst.generalData.SoldierNumber = orderFirst.generalData.MaxSoldier;
                                }
                            }
                            if (skill.DecreaseEnemySoldier > 0)
                            {
                                // The loss uses the target's own soldiers and intellect. It is at
                                // least 1 with no cap, and soldiers never go below 0.
                                int decSoldier = Convert.ToInt32(((orderSecond.generalData.SoldierNumber) * skill.DecreaseEnemySoldier) * ((orderSecond.generalData.Intellect + orderSecond.SkillEffectIntellect) / 100f));
                                decSoldier = (decSoldier) > 1 ? decSoldier : 1;
                                if (orderSecond.CharacterEffect == null)
                                {
                                    orderSecond.CharacterEffect = new CharacterEffect(new CharacterEffectType[] { CharacterEffectType.SoldierNumber }, false, skill);
                                    orderSecond.SetPositions(orderSecond.Position);
                                }
                                orderSecond.CharacterEffect.Now += decSoldier;
                                orderSecond.generalData.SoldierNumber -= decSoldier;
                                if (orderSecond.generalData.SoldierNumber < 0)
                                {
                                    orderSecond.generalData.SoldierNumber = (int)0;
                                }
                            }
                            if (skill.IncreaseOwnSkill > 0)
                            {
                                // Skill gain does not depend on soldiers: IncreaseOwnSkill ×
                                // intellect/100, at least 1, capped at generalData.Skill.
                                int incSkill = Convert.ToInt32((skill.IncreaseOwnSkill) * ((orderFirst.generalData.Intellect + orderFirst.SkillEffectIntellect) / 100f));
                                incSkill = (incSkill) > 1 ? incSkill : 1;
                                if (orderFirst.CharacterEffect == null)
                                {
                                    orderFirst.CharacterEffect = new CharacterEffect(new CharacterEffectType[] { CharacterEffectType.Skill }, true, skill);
                                    orderFirst.SetPositions(orderFirst.Position);
                                }
                                orderFirst.CharacterEffect.Now += incSkill;
                                orderFirst.CurrentSkill += incSkill;
                                if (orderFirst.CurrentSkill > orderFirst.generalData.Skill)
                                {
                                    orderFirst.CurrentSkill = orderFirst.generalData.Skill;
                                }
                            }
                            if (skill.DecreaseEnemySkill > 0)
                            {
                                // Skill drain scales with the target's intellect, is at least 1
                                // and never leaves CurrentSkill below 0.
                                int decSkill = Convert.ToInt32((skill.DecreaseEnemySkill) * ((orderSecond.generalData.Intellect + orderSecond.SkillEffectIntellect) / 100f));
                                decSkill = (decSkill) > 1 ? decSkill : 1;
                                if (orderSecond.CharacterEffect == null)
                                {
                                    orderSecond.CharacterEffect = new CharacterEffect(new CharacterEffectType[] { CharacterEffectType.Skill }, false, skill);
                                    orderSecond.SetPositions(orderSecond.Position);
                                }
                                orderSecond.CharacterEffect.Now += decSkill;
                                orderSecond.CurrentSkill -= decSkill;
                                if (orderSecond.CurrentSkill < 0)
                                {
                                    orderSecond.CurrentSkill = 0;
                                }
                            }
                        }
                        // Flat modifiers from all running plays add up. For example, two plays
                        // each with IncreaseOwnAttach 0.1 raise the caster's attack factor by 0.2
                        // for this tick.
                        if (spb.OrderAsc)
                        {
                            skillEffectAttach1 += skill.IncreaseOwnAttach;
                            skillEffectAttach2 -= skill.DecreaseEnemyAttach;
                            skillEffectDefend1 += skill.IncreaseOwnDefend;
                            skillEffectDefend2 -= skill.DecreaseEnemyDefend;
                        }
                        else
                        {
                            skillEffectAttach2 += skill.IncreaseOwnAttach;
                            skillEffectAttach1 -= skill.DecreaseEnemyAttach;
                            skillEffectDefend2 += skill.IncreaseOwnDefend;
                            skillEffectDefend1 -= skill.DecreaseEnemyDefend;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Marches the chosen own duelist to the centre and picks a new weather. Outer slots 0–3
        /// move 289 px right in total, shifting to the captain's row on the way; slot 0 goes right
        /// 170, down 170, then right 119. Inner slots 4–7 move 204 px, which is 289 − 85. Every
        /// call passes 85 as the last argument.
        /// </summary>
        private void GoToBattle1(int generalIndex1)
        {
            currentWeatherIndex = random.Next(0, weathers.Length);
            SeasonBase.Current.PlayEffect("Sound\\HorseRun");
            if (generalIndex1 == 0)
            {
                this.ownGeneralCharacterList[0].Move(new MoveType[] { MoveType.Right, MoveType.Down, MoveType.Right, MoveType.StopLeft }, new float[] { 170, 170, 119, 0 }, 85);
                // An outer-slot duelist would pass the inner general in its row (slot + 4). That
                // general is set to Move and steps out and back so the path is clear.
                if (ownGeneralCharacterList[4] != null)
                {
                    ownGeneralCharacterList[4].battleStatus = GeneralBattleStatus.Move;
                    this.ownGeneralCharacterList[4].Move(new MoveType[] { MoveType.Right, MoveType.Left, MoveType.StopLeft }, new float[] { 170, 170, 0 }, 85);
                }
            }
            else if (generalIndex1 == 1)
            {
                this.ownGeneralCharacterList[1].Move(new MoveType[] { MoveType.Right, MoveType.Down, MoveType.Right, MoveType.StopLeft }, new float[] { 170, 85, 119, 0 }, 85);
                if (ownGeneralCharacterList[5] != null)
                {
                    ownGeneralCharacterList[5].battleStatus = GeneralBattleStatus.Move;
                    this.ownGeneralCharacterList[5].Move(new MoveType[] { MoveType.Right, MoveType.Left, MoveType.StopLeft }, new float[] { 170, 170, 0 }, 85);
                }
            }
            else if (generalIndex1 == 2)
            {
                this.ownGeneralCharacterList[2].Move(new MoveType[] { MoveType.Right, MoveType.StopLeft }, new float[] { 289f, 0 }, 85);
                // The captain's row neighbour steps up and back instead, since the captain crosses
                // its row straight on.
                if (ownGeneralCharacterList[6] != null)
                {
                    ownGeneralCharacterList[6].battleStatus = GeneralBattleStatus.Move;
                    this.ownGeneralCharacterList[6].Move(new MoveType[] { MoveType.Right, MoveType.Up, MoveType.Down, MoveType.Left, MoveType.StopLeft }, new float[] { 85, 85, 85, 85, 0 }, 85);
                }
            }
            else if (generalIndex1 == 3)
            {
                this.ownGeneralCharacterList[3].Move(new MoveType[] { MoveType.Right, MoveType.Up, MoveType.Right, MoveType.StopLeft }, new float[] { 170, 85, 119, 0 }, 85);
                if (ownGeneralCharacterList[7] != null)
                {
                    ownGeneralCharacterList[7].battleStatus = GeneralBattleStatus.Move;
                    this.ownGeneralCharacterList[7].Move(new MoveType[] { MoveType.Right, MoveType.Left, MoveType.StopLeft }, new float[] { 170, 170, 0 }, 85);
                }
            }
            else if (generalIndex1 == 4)
            {
                this.ownGeneralCharacterList[4].Move(new MoveType[] { MoveType.Right, MoveType.Down, MoveType.Right, MoveType.StopLeft }, new float[] { 85, 170, 119, 0 }, 85);
            }
            else if (generalIndex1 == 5)
            {
                this.ownGeneralCharacterList[5].Move(new MoveType[] { MoveType.Right, MoveType.Down, MoveType.Right, MoveType.StopLeft }, new float[] { 85, 85, 119, 0 }, 85);
            }
            else if (generalIndex1 == 6)
            {
                this.ownGeneralCharacterList[6].Move(new MoveType[] { MoveType.Right, MoveType.StopLeft }, new float[] { 204.00002f, 0 }, 85);
            }
            else if (generalIndex1 == 7)
            {
                this.ownGeneralCharacterList[7].Move(new MoveType[] { MoveType.Right, MoveType.Up, MoveType.Right, MoveType.StopLeft }, new float[] { 85, 85, 119, 0 }, 85);
            }
        }
        /// <summary>
        /// Mirror of GoToBattle1 for the opponent moving left. Inner slots 0–3 move 204 px, and
        /// outer slots 4–7 move 289 px while the inner general of the same row (slot − 4) steps
        /// aside and back.
        /// </summary>
        private void GoToBattle2(int generalIndex2)
        {
            if (generalIndex2 == 0)
            {
                this.eneGeneralCharacterList[0].Move(new MoveType[] { MoveType.Left, MoveType.Down, MoveType.Left, MoveType.StopRight }, new float[] { 85, 170, 119, 0 }, 85);
            }
            else if (generalIndex2 == 1)
            {
                this.eneGeneralCharacterList[1].Move(new MoveType[] { MoveType.Left, MoveType.Down, MoveType.Left, MoveType.StopRight }, new float[] { 85, 85, 119, 0 }, 85);
            }
            else if (generalIndex2 == 2)
            {
                this.eneGeneralCharacterList[2].Move(new MoveType[] { MoveType.Left, MoveType.StopRight }, new float[] { 204.00002f, 0 }, 85);
            }
            else if (generalIndex2 == 3)
            {
                this.eneGeneralCharacterList[3].Move(new MoveType[] { MoveType.Left, MoveType.Up, MoveType.Left, MoveType.StopRight }, new float[] { 85, 85, 119, 0 }, 85);
            }
            else if (generalIndex2 == 4)
            {
                this.eneGeneralCharacterList[4].Move(new MoveType[] { MoveType.Left, MoveType.Down, MoveType.Left, MoveType.StopRight }, new float[] { 170, 170, 119, 0 }, 85);
                if (eneGeneralCharacterList[0] != null)
                {
                    eneGeneralCharacterList[0].battleStatus = GeneralBattleStatus.Move;
                    this.eneGeneralCharacterList[0].Move(new MoveType[] { MoveType.Left, MoveType.Right, MoveType.StopRight }, new float[] { 170, 170, 0 }, 85);
                }
            }
            else if (generalIndex2 == 5)
            {
                this.eneGeneralCharacterList[5].Move(new MoveType[] { MoveType.Left, MoveType.Down, MoveType.Left, MoveType.StopRight }, new float[] { 170, 85, 119, 0 }, 85);
                if (eneGeneralCharacterList[1] != null)
                {
                    eneGeneralCharacterList[1].battleStatus = GeneralBattleStatus.Move;
                    this.eneGeneralCharacterList[1].Move(new MoveType[] { MoveType.Left, MoveType.Up, MoveType.Down, MoveType.Right, MoveType.StopRight }, new float[] { 85, 85, 85, 85, 0 }, 85);
                }
            }
            else if (generalIndex2 == 6)
            {
                this.eneGeneralCharacterList[6].Move(new MoveType[] { MoveType.Left, MoveType.StopRight }, new float[] { 289f, 0 }, 85);
                if (eneGeneralCharacterList[2] != null)
                {
                    eneGeneralCharacterList[2].battleStatus = GeneralBattleStatus.Move;
                    this.eneGeneralCharacterList[2].Move(new MoveType[] { MoveType.Left, MoveType.Up, MoveType.Down, MoveType.Right, MoveType.StopRight }, new float[] { 85, 85, 85, 85, 0 }, 85);
                }
            }
            else if (generalIndex2 == 7)
            {
                this.eneGeneralCharacterList[7].Move(new MoveType[] { MoveType.Left, MoveType.Up, MoveType.Left, MoveType.StopRight }, new float[] { 170, 85, 119, 0 }, 85);
                if (eneGeneralCharacterList[3] != null)
                {
                    eneGeneralCharacterList[3].battleStatus = GeneralBattleStatus.Move;
                    this.eneGeneralCharacterList[3].Move(new MoveType[] { MoveType.Left, MoveType.Right, MoveType.StopRight }, new float[] { 170, 170, 0 }, 85);
                }
            }
        }
        /// <summary>
        /// Queues the opening exchange between the captain slots, own slot 2 and enemy slot 6, with
        /// the enemy captain speaking first. Nothing is queued if either slot is empty, and
        /// CaptainTalking then passes straight to Round1.
        /// </summary>
        private void StartTalkRound()
        {
            var gen1 = ownGeneralCharacterList[2];
            var gen2 = eneGeneralCharacterList[6];
            if (gen2 != null && gen1 != null)
            {
                TalkTexture talk12 = new TalkTexture(gen2.generalData.IsOwn == true ? TalkMode.Left1 : TalkMode.Right2, gen2, StartRoundWords1 == null ? new String[] { gen1.generalData.General.Name + "！", "敢与我军作战。", "何其不自量力！", "不如速退！" } : StartRoundWords1);
                AddTalk(talk12);
                TalkTexture talk11 = new TalkTexture(gen1.generalData.IsOwn == true ? TalkMode.Left1 : TalkMode.Right2, gen1, StartRoundWords2 == null ? new String[] { gen2.generalData.General.Name + "此言差矣。", "我军声威浩荡。", "汝何不早降？", "一战便知！" } : StartRoundWords2);
                AddTalk(talk11);
            }
        }
        /// <summary>
        /// Appends to the queue and shows the talk at once only when nothing is showing, so talks
        /// play strictly in the order added.
        /// </summary>
        public void AddTalk(TalkTexture talk)
        {
            this.TalkList.Add(talk);
            if (this.CurrentTalk == null)
            {
                this.NextTalk();
            }
        }
        /// <summary>
        /// Moves to the next queued talk. With an empty queue CurrentTalk stays null, which Update
        /// reads as the end of dialogue.
        /// </summary>
        public void NextTalk()
        {
            this.CurrentTalk = null;
            if (this.TalkList.Count > 0)
            {
                this.CurrentTalk = this.TalkList[0];
                this.TalkList.Remove(this.CurrentTalk);
            }
        }
        /// <summary>
        /// Draws the background, header, characters and dialogue, then an overlay chosen by
        /// SceneProcess; a pending error returns right after the background. Opening steps slide
        /// their banner in over one second, with alpha = sceneTime and the banner raised by 334 ×
        /// (1 − sceneTime) px. Closing steps run the same curve backwards.
        /// </summary>
        public override void Draw()
        {
            base.DrawPre();
            CacheManager.Draw("BattleField\\BattleField-Top", Vector2.Zero, null, Color.White, SpriteEffects.None, drawScale);
            CacheManager.Draw("BattleField\\BattleField", vecCon, null, Color.White, SpriteEffects.None, drawScale1);
            CacheManager.Draw("BattleField\\BattleField-Bottom", vecBottom, null, Color.White, SpriteEffects.None, drawScale);
            
            if (!String.IsNullOrEmpty(CoreGame.Current.err))
            {
                errPanel.Draw();
                return;
            }
            // The header shows the battle name, both flags, the captains and brain men, and the
            // round number.
            if (battleField != null && !String.IsNullOrEmpty(battleField.BattleName))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, battleField.BattleName, backPos0 + posBattleName, Color.Black);
            }
            if (ownCaptain != null && !String.IsNullOrEmpty(ownCaptain.Emperor))
            {
                var ownerFlag = CountryManager.GetOwnerFlag(ownCaptain.Emperor);
                if (flagTravels.ContainsKey(ownerFlag))
                {
                    flagTravels[ownerFlag].DrawFrame(backPos0 + posOwnFlag, Color.White);
                }
            }
            if (ownCaptain != null)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "主将 " + ownCaptain.ViewName, backPos0 + posOwnFlag + new Vector2(35, 2), Color.DarkRed);
            }
            CacheManager.DrawString(CoreGame.Current.LightAncient, "军师 " + (ownBrainMan != null ? ownBrainMan.ViewName : ""), backPos0 + posOwnFlag + new Vector2(35, 28), Color.DarkRed);
            if (eneCaptain != null)
            {
                if (!String.IsNullOrEmpty(eneCaptain.Emperor))
                {
                    var ownerFlag = CountryManager.GetOwnerFlag(eneCaptain.Emperor);
                    if (flagTravels.ContainsKey(ownerFlag))
                    {
                        flagTravels[ownerFlag].DrawFrame(backPos0 + posEneFlag, Color.White);
                    }
                }
                CacheManager.DrawString(CoreGame.Current.LightAncient, "主将 " + eneCaptain.ViewName, backPos0 + posEneFlag + new Vector2(35, 2), Color.DarkRed);
            }
            CacheManager.DrawString(CoreGame.Current.LightAncient, "军师 " + (eneBrainMan != null ? eneBrainMan.ViewName : ""), backPos0 + posEneFlag + new Vector2(35, 28), Color.DarkRed);
            CacheManager.DrawString(CoreGame.Current.LightAncient, "回合" + CultureDate.ChineseNumber[this.roundIndex], backPos0 + posCircle, Color.Black);
            // The weather texture already holds its position from LoadContent, so no position is
            // passed here.
            weatherTextures[currentWeatherIndex].DrawFrame((int?)null);
            if (ownGeneralCharacterList != null && ownGeneralCharacterList.Count > 0)
            {
                foreach (GeneralCharacter gc in ownGeneralCharacterList)
                {
                    if (gc != null)
                    {
                        gc.Draw();
                    }
                }
            }
            if (eneGeneralCharacterList != null && eneGeneralCharacterList.Count > 0)
            {
                foreach (GeneralCharacter gc in eneGeneralCharacterList)
                {
                    if (gc != null)
                    {
                        gc.Draw();
                    }
                }
            }
            if (CurrentTalk != null)
            {
                CurrentTalk.Draw();
            }
            // Intro card: full alpha during None, fading as 1 − sceneTime across the one-second
            // Starting step.
            if (SceneProcess == SceneProcess.None || SceneProcess == SceneProcess.Starting)
            {
                float tAlpha;
                if (SceneProcess == SceneProcess.None)
                {
                    tAlpha = 1;
                }
                else
                {
                    tAlpha = 1 - sceneTime;
                }
                CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * 0.35f * tAlpha); 
                CacheManager.Draw("Share\\Start", backPos + new Vector2(184, 150), Color.White * tAlpha);
                if (battleField != null && !String.IsNullOrEmpty(battleField.BattleName))
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncientL, battleField.BattleName, backPos + new Vector2(222, 165), SeasonColor.DarkOrange * tAlpha);
                }
                CacheManager.DrawString(CoreGame.Current.LightAncient, "目标：击溃敌军！", backPos + new Vector2(300, 270), SeasonColor.DarkGreen * tAlpha);
                CacheManager.Draw("Share\\GeneralBorder1", backPos + new Vector2(210, 250), Color.Silver * tAlpha);
                if (ownCaptain != null && !String.IsNullOrEmpty(ownCaptain.Name))
                {
                    CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(ownCaptain.Name, Session.Singleton.GameDataExpand), backPos + new Vector2(213, 253) + new Vector2(-3, -3), tAlpha,0.72f);
                }
                CacheManager.Draw("Share\\GeneralBorder1", backPos + new Vector2(532, 250), Color.Silver * tAlpha);
                if (eneCaptain != null && !String.IsNullOrEmpty(eneCaptain.Name))
                {
                    CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(eneCaptain.Name, Session.Singleton.GameDataExpand), backPos + new Vector2(535, 253) + new Vector2(-3, -3), tAlpha , 0.72f);
                }
            }
            else
            {
                float alpha1 = 0, yPositionReverse = 0;
                // Round1 slides the banner in and Round1Start slides it out. For example, at
                // sceneTime 0.25 in Round1 the alpha is 0.25 and the banner sits 250.5 px above
                // its resting place.
                if (SceneProcess == SceneProcess.Round1 || SceneProcess == SceneProcess.Round1Start)
                {
                    if (SceneProcess == SceneProcess.Round1)
                    {
                        if (sceneTime <= 1)
                        {
                            alpha1 = sceneTime;
                            yPositionReverse = 1 - sceneTime;
                        }
                        else
                        {
                            alpha1 = 1;
                            yPositionReverse = 0;
                        }
                    }
                    else
                    {
                        if (sceneTime <= 1)
                        {
                            alpha1 = 1 - sceneTime;
                            yPositionReverse = sceneTime;
                        }
                        else
                        {
                            alpha1 = 0;
                            yPositionReverse = 1;
                        }
                    }
                    CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * 0.35f * alpha1);
                    CacheManager.Draw("Share\\Start", backPos + new Vector2(184, 150) - new Vector2(0, 334 * yPositionReverse), Color.White);
                    if (battleField != null && !String.IsNullOrEmpty(battleField.BattleName))
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncientL, battleField.BattleName, backPos + new Vector2(222, 165 - 334 * yPositionReverse), SeasonColor.DarkOrange);
                    }
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "第" + CultureDate.ChineseNumber[this.roundIndex] + "回合", backPos + new Vector2(340, 255 - 334 * yPositionReverse), SeasonColor.DarkGreen);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "请选择出战武将", backPos + new Vector2(305, 290 - 334 * yPositionReverse), SeasonColor.DarkRed);
                    CacheManager.Draw("Share\\GeneralBorder1", backPos + new Vector2(210, 250 - 334 * yPositionReverse), Color.Silver);
                    if (ownCaptain != null && !String.IsNullOrEmpty(ownCaptain.Name))
                    {
                        CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(ownCaptain.Name, Session.Singleton.GameDataExpand), backPos + new Vector2(213, 253 - 334 * yPositionReverse) + new Vector2(-3, -3),1,0.72f);
                    }
                    CacheManager.Draw("Share\\GeneralBorder1", backPos + new Vector2(532, 250 - 334 * yPositionReverse), Color.Silver);
                    if (eneCaptain != null && !String.IsNullOrEmpty(eneCaptain.Name))
                    {
                        CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(eneCaptain.Name, Session.Singleton.GameDataExpand), backPos + new Vector2(535, 253 - 334 * yPositionReverse) + new Vector2(-3, -3),1,0.72f);
                    }
                }
                else if (SceneProcess == SceneProcess.Fighting || SceneProcess == SceneProcess.FightingSkill)
                {
                    if (sceneTime <= 1)
                    {
                        alpha1 = sceneTime;
                        yPositionReverse = 1 - sceneTime;
                    }
                    else
                    {
                        alpha1 = 1;
                        yPositionReverse = 0;
                    }
                    // The skill bar fades in with alpha1 during the first second of Fighting.
                    btSkillPre.Alpha = btSkillNext.Alpha = alpha1;

                    if (SelectedGen1.battleStatus == GeneralBattleStatus.Battle && SelectedGen2.battleStatus == GeneralBattleStatus.Battle)
                    {
                        btSkillPre.Draw();
                        btSkillNext.Draw();
                        btSkillBacks.ForEach(bt => { if (bt != null) { bt.Alpha = alpha1; bt.Draw(); } });
                        btSkillsPaged.ForEach(bt =>
                        {
                            if (bt != null)
                            {
                                bt.Alpha = alpha1;
                                bt.Draw();
                                String skill = bt.Name;
                                // Finds the player's running play of this skill by name, matched
                                // on attachGc == SelectedGen1.
                                var skillPlay = SkillPlayBattleList.FirstOrDefault(sk => sk.attachGc == SelectedGen1 && sk.Skill == skill);
                                if (skillPlay != null && skillPlay.SkillOwner != null && skillPlay.SkillOwner.Skill != null)
                                {
                                    // Progress overlay: order = TimePassed × 16 / UseTime,
                                    // rounded. For example, 1.5 s of a 6 s skill gives 4, drawn
                                    // from the cell at (0, 46). From 16 on nothing is drawn.
                                    var order = Convert.ToInt32(skillPlay.TimePassed * 16 / skillPlay.SkillOwner.Skill.UseTime);
                                    if (order < 16)
                                    {
                                        CacheManager.Draw("BattleField\\Fade-360", bt.Position - new Vector2(3, 3), FadeRecs[order], Color.White);

                                    }
                                }
                            }
                        });
                    }
                    if (SkillPlayBattleList != null && SkillPlayBattleList.Count > 0)
                    {
                        // Skill plays draw newest first, with the same bounds recheck as in
                        // Update.
                        for (int i = SkillPlayBattleList.Count - 1; i >= 0; i--)
                        {
                            if (i < SkillPlayBattleList.Count)
                            {
                                var skillPlay = SkillPlayBattleList[i];
                                if (skillPlay != null) skillPlay.Draw();
                            }
                        }
                    }
                }
                else if (SceneProcess == SceneProcess.AfterFight || SceneProcess == SceneProcess.AfterFighting)
                {
                    if (SceneProcess == SceneProcess.AfterFight)
                    {
                        if (sceneTime <= 1)
                        {
                            alpha1 = sceneTime;
                            yPositionReverse = 1 - sceneTime;
                        }
                        else
                        {
                            alpha1 = 1;
                            yPositionReverse = 0;
                        }
                    }
                    else
                    {
                        if (sceneTime <= 1)
                        {
                            alpha1 = 1 - sceneTime;
                            yPositionReverse = sceneTime;
                        }
                        else
                        {
                            alpha1 = 0;
                            yPositionReverse = 1;
                        }
                    }
                    CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * 0.35f * alpha1);
                    CacheManager.Draw("Share\\Start", backPos + new Vector2(184, 150) - new Vector2(0, 334 * yPositionReverse), Color.White);
                    if (battleField != null && !String.IsNullOrEmpty(battleField.BattleName))
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncientL, battleField.BattleName, backPos + new Vector2(222, 165 - 334 * yPositionReverse), SeasonColor.DarkOrange);
                    }
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "第" + CultureDate.ChineseNumber[this.roundIndex] + "回合", backPos + new Vector2(340, 255 - 334 * yPositionReverse), SeasonColor.DarkGreen);
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "回合结束", backPos + new Vector2(340, 290 - 334 * yPositionReverse), SeasonColor.DarkRed);
                    if (SelectedGen1 != null)
                    {
                        // Duel result marks: Victory, Deuce, or anything else as a loss, in red
                        // only for a victory.
                        CacheManager.DrawString(CoreGame.Current.LightAncientL, SelectedGen1.battleStatus == GeneralBattleStatus.Victory ? "胜" : SelectedGen1.battleStatus == GeneralBattleStatus.Deuce ? "平" : "负", backPos + new Vector2(275, 262 - 334 * yPositionReverse), SelectedGen1.battleStatus == GeneralBattleStatus.Victory ? Color.Red : Color.Black);
                    }
                    if (SelectedGen2 != null)
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncientL, SelectedGen2.battleStatus == GeneralBattleStatus.Victory ? "胜" : SelectedGen2.battleStatus == GeneralBattleStatus.Deuce ? "平" : "负", backPos + new Vector2(466, 262 - 334 * yPositionReverse), SelectedGen2.battleStatus == GeneralBattleStatus.Victory ? Color.Red : Color.Black);
                    }

                    CacheManager.Draw("Share\\GeneralBorder1", backPos + new Vector2(205, 250 - 334 * yPositionReverse), Color.Silver * alpha1);
                    if (ownCaptain != null && !String.IsNullOrEmpty(ownCaptain.Name))
                    {
                        CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(ownCaptain.Name, Session.Singleton.GameDataExpand), backPos + new Vector2(208, 253 - 334 * yPositionReverse) + new Vector2(-3, -3), alpha1, 0.72f);
                    }
                    CacheManager.Draw("Share\\GeneralBorder1", backPos + new Vector2(537, 250 - 334 * yPositionReverse), Color.Silver * alpha1);
                    if (eneCaptain != null && !String.IsNullOrEmpty(eneCaptain.Name))
                    {
                        CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(eneCaptain.Name, Session.Singleton.GameDataExpand), backPos + new Vector2(540, 253 - 334 * yPositionReverse) + new Vector2(-3, -3), alpha1, 0.72f);
                    }
                }
                else if (SceneProcess == SceneProcess.BattleEnd || SceneProcess == SceneProcess.BattleEnding)
                {
                    if (SceneProcess == SceneProcess.BattleEnd)
                    {
                        if (sceneTime <= 1)
                        {
                            alpha1 = sceneTime;
                            yPositionReverse = 1 - sceneTime;
                        }
                        else
                        {
                            alpha1 = 1;
                            yPositionReverse = 0;
                        }
                    }
                    else
                    {
                        if (sceneTime <= 1)
                        {
                            alpha1 = 1 - sceneTime;
                            yPositionReverse = sceneTime;
                        }
                        else
                        {
                            alpha1 = 0;
                            yPositionReverse = 1;
                        }
                    }
                    CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * 0.35f * alpha1);
                    CacheManager.Draw("Share\\Start", backPos + new Vector2(184, 150) - new Vector2(0, 334 * yPositionReverse), Color.White);
                    if (battleField != null && !String.IsNullOrEmpty(battleField.BattleName))
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncientL, battleField.BattleName, backPos + new Vector2(222, 165 - 334 * yPositionReverse), SeasonColor.DarkOrange);
                    }
                    CacheManager.DrawString(CoreGame.Current.LightAncient, "战斗结束", backPos + new Vector2(340, 275 - 334 * yPositionReverse), SeasonColor.DarkRed);
                    if (battleField != null && ownCaptain != null && SelectedGen1 != null)
                    {
                        // The battle result compares Winner with each captain's Emperor, and
                        // "None" marks a draw. The colour still follows the last duel's status.
                        CacheManager.DrawString(CoreGame.Current.LightAncientL, battleField.Winner == ownCaptain.Emperor ? "胜" : battleField.Winner == "None" ? "平" : "负", backPos + new Vector2(275, 262 - 334 * yPositionReverse), SelectedGen1.battleStatus == GeneralBattleStatus.Victory ? Color.Red : Color.Black);
                    }
                    if (battleField != null && eneCaptain != null && SelectedGen2 != null)
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncientL, battleField.Winner == eneCaptain.Emperor ? "胜" : battleField.Winner == "None" ? "平" : "负", backPos + new Vector2(466, 262 - 334 * yPositionReverse), SelectedGen2.battleStatus == GeneralBattleStatus.Victory ? Color.Red : Color.Black);
                    }

                    CacheManager.Draw("Share\\GeneralBorder1", backPos + new Vector2(205, 250 - 334 * yPositionReverse), Color.Silver * alpha1);
                    if (ownCaptain != null && !String.IsNullOrEmpty(ownCaptain.Name))
                    {
                        CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(ownCaptain.Name, Session.Singleton.GameDataExpand), backPos + new Vector2(208, 253 - 334 * yPositionReverse) + new Vector2(-3, -3), 1, 0.72f);
                    }
                    CacheManager.Draw("Share\\GeneralBorder1", backPos + new Vector2(537, 250 - 334 * yPositionReverse), Color.Silver * alpha1);
                    if (eneCaptain != null && !String.IsNullOrEmpty(eneCaptain.Name))
                    {
                        CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(eneCaptain.Name, Session.Singleton.GameDataExpand), backPos + new Vector2(540, 253 - 334 * yPositionReverse) + new Vector2(-3, -3), 1, 0.72f);
                    }
                }
                // The controls are drawn in every step after the intro; their visibility flags
                // decide what shows, and Fight fades with alpha1.
                btMenuScroll.Draw();
                btStart.Draw();
                btPause.Draw();
                btFight.Draw(null, Color.White * alpha1);
            }
            // The popup panel draws last so it covers the battle.
            if (PopUpPanel != null)
            {
                PopUpPanel.Draw();
            }
            base.Draw();
        }
    }
}
