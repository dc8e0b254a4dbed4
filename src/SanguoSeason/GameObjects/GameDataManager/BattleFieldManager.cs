/*
 * Static extension methods that run battles on a BattleField and apply their outcome.
 * ComputeSimpleBattle sets the per-tick losses PerAttach and PerDefend from each side's soldiers
 * and general stats. SimpleUpdate then calls ProcessSimpleBattle once per two units of elapsed
 * time; each call subtracts those losses until one side has no soldiers left and sets Winner.
 * ProcessBattleResult reads Winner to transfer cities, generals, money and provender, to relocate
 * capitals and to award Credit through UpgradeGenerals. It also shows pop-up messages and drops
 * finished travels from the shared TravelList. Shared game state is reached through Session, and
 * TravelList and CountryList are locked while they are searched or changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SanguoSeasonGame.GameManager;
using SeasonContracts;

namespace SanguoSeason.GameObjects.GameDataManager
{
    /// <summary>
    /// UpgradeGenerals and MoveEmperorToCapital are plain static helpers; every other public method
    /// is an extension on BattleField. ProcessSimpleBattle applies the PerAttach and PerDefend
    /// values that ComputeSimpleBattle stores, so that computation has to happen before ticks
    /// start.
    /// </summary>
    public static class BattleFieldManager
    {
        /// <summary>
        /// Elapsed-time threshold for one simple-battle tick. SimpleUpdate subtracts it rather than
        /// resetting to zero, so leftover time carries into the next tick.
        /// </summary>
        private const float FloatPerHour = 2;

        /// <summary>
        /// ProcessSimpleBattle never recomputes the two values stored here, so each side's loss per
        /// tick stays fixed while its soldiers die.
        /// </summary>
        public static void ComputeSimpleBattle(this BattleField battleField)
        {
            // Attackers come from the attacking travel and defenders from the field's own list.
            // Both lists are read without null checks, so both must exist when this runs.
            var atGeneralList = battleField.AttachTravel.GeneralDataList;
            var defGeneralList = battleField.DefendGeneralDataList;
            //计算总兵力，确定每秒损失值
            var totalAtColdier = atGeneralList.Sum(ge => ge.SoldierNumber);
            var totalDefColdier = defGeneralList.Sum(ge => ge.SoldierNumber);
            //计算总战斗力，决定损失速度
            var totalAt = atGeneralList.Sum(ge => Convert.ToInt32(ge.SoldierNumber*(ge.SoldierMorale/100f)*(ge.Force/100f)*(ge.Intellect/100f)*(ge.Health/100f)));
            var totalDef = defGeneralList.Sum(ge => Convert.ToInt32(ge.SoldierNumber*(ge.SoldierMorale/100f)*(ge.Force/100f)*(ge.Intellect/100f)*(ge.Health/100f)));

            // pcount is roughly how many ticks the stronger side needs to wipe out the weaker one.
            // It is 12 when both sides exceed 5000 soldiers, 8 when both have at least 1000 but
            // not both exceed 5000, and 5 when either side has under 1000.
            int pcount = 8;
            if (totalAtColdier >= 1000 && totalDefColdier >= 1000)
            {
                if (totalAtColdier > 5000 && totalDefColdier > 5000)
                    pcount = 12;
                else
                    pcount = 8;
            }
            else
            {
                pcount = 5;
            }
            // A tie in strength counts as the attacker being the stronger side.
            bool isAtBoss = totalAt >= totalDef;
            // Per-tick loss that would empty each side in pcount ticks. It is floored at 1 so the
            // divisions below never divide by zero.
            int defServer = totalDefColdier/pcount;
            int atServer = totalAtColdier/pcount;
            if (defServer == 0)
                defServer = 1;
            if (atServer == 0)
                atServer = 1;

            // coef turns strength into losses: the stronger side's strength divided by coef equals
            // the opponent's per-tick loss, and the weaker side's loss is scaled by the same
            // factor. E.g. 6000 soldiers each (pcount 12, servers 500) with totalAt 3000 and
            // totalDef 2400 give coef 6, PerAttach 500 and PerDefend 400.
            int coef = isAtBoss ? totalAt/defServer : totalDef/atServer;
            // coef is 0 when the stronger strength is below the opponent's server value, e.g.
            // strength 300 against 500. Setting it to 1 makes each side's loss equal the other's
            // raw strength.
            if (coef == 0)
                coef = 1;

            // PerAttach is what the attackers take from the defenders each tick, and PerDefend
            // what the defenders take back. ProcessSimpleBattle splits each over the living
            // generals.
            battleField.PerAttach = totalAt/coef;
            battleField.PerDefend = totalDef/coef;
        }

        public static void DetailUpdate(this BattleField field, float time)
        {
            // Only elapsed time is tracked here. Once it passes 15, the defending owner is set as
            // Winner with no soldier losses applied.
            field.ElapsedTime += time;
            if (field.ElapsedTime <= 15) return;
            field.Winner = field.DefendOwner;
        }
        /// <summary>
        /// 简单战争计算每2秒处理一次
        /// </summary>
        /// <param name="field"></param>
        /// <param name="time"></param>
        public static void SimpleUpdate(this BattleField field, float time)
        {
            // Time accumulates across calls and nothing happens until a full tick is available. At
            // most one tick is processed per call even if several have built up, e.g. a first call
            // with 5 processes one tick and leaves 3.
            field.ElapsedTime += time;
            if (field.ElapsedTime < FloatPerHour) return;
            // ProcessTravelGovern runs on the attacking travel every tick. It runs on the
            // defending travel only when the field type is AttachTravel and a defending travel
            // exists.
            if (field.AttachTravel != null)
                TravelManager.ProcessTravelGovern(field.AttachTravel);
            if (field.BattleFieldType == BattleFieldType.AttachTravel && field.DefendTravel != null)
                TravelManager.ProcessTravelGovern(field.DefendTravel);

            ProcessSimpleBattle(field);
            field.ElapsedTime -= FloatPerHour;
        }

        /// <summary>
        /// One battle tick. It first checks whether either side is already wiped out and sets
        /// Winner; otherwise it deals PerAttach to the defenders and PerDefend to the attackers in
        /// the same tick. A side emptied this tick is therefore only declared beaten on the
        /// following tick.
        /// </summary>
        private static void ProcessSimpleBattle(this BattleField battleField)
        {
            List<GeneralData> atList = null;
            if (battleField.AttachTravel != null)
            {
                // Only generals with soldiers left take part. With none left, the defending owner
                // wins and this tick deals no damage.
                atList = battleField.AttachTravel.GeneralDataList.Where(ge => ge.SoldierNumber > 0).ToList();
                if (atList == null || atList.Count == 0)
                {
                    battleField.Winner = battleField.DefendOwner;
                    return;
                }
            }
            //防守方全军覆没，城市战只血减少20
            List<GeneralData> defList = null;
            // With a null defender list, defList stays null and the defender-elimination check is
            // skipped. The defenders then take no soldier losses this tick, though the attackers
            // still lose PerDefend.
            if (battleField.DefendGeneralDataList != null)
            {
                defList = battleField.DefendGeneralDataList.Where(ge => ge.SoldierNumber > 0).ToList();
                if (defList==null || defList.Count == 0)
                {
                    // The attacking owner is named winner only when an attacking travel exists;
                    // otherwise the tick just ends with Winner unchanged.
                    if (battleField.AttachTravel != null)
                        battleField.Winner = battleField.AttachTravel.Owner;
                    return;
                }
            }

            // While a defended city's CityDefence is above 10, the walls take the hit: defence
            // drops by 20 and the defending generals lose nothing, while the attackers below still
            // take losses. E.g. 50 goes to 30, then 10, and soldiers are hit from the third tick.
            if (battleField.BattleFieldType == BattleFieldType.CityBattleField && battleField.DefendCityData != null && battleField.DefendCityData.CityDefence > 10)
            {
                battleField.DefendCityData.CityDefence -= 20;
            }
            else if(defList!=null && defList.Count>0)
            {
                // The attackers' per-tick loss is shared evenly over the living defending generals
                // by integer division, with at least 1 each. E.g. PerAttach 500 over 3 generals
                // takes 166 from each, and a general with only 100 left drops to 0 rather than
                // below.
                var server = battleField.PerAttach/defList.Count;
                if (server == 0)
                    server = 1;
                defList.ForEach(ge =>
                    {
                        if (ge == null) return;
                        if (ge.SoldierNumber >= server)
                            ge.SoldierNumber -= server;
                        else
                            ge.SoldierNumber = 0;
                    });
            }
            if (atList != null && atList.Count > 0) {
                // The same split of PerDefend over the living attacking generals. It applies even
                // on ticks where the city walls absorbed the defenders' share.
                var server = battleField.PerDefend / atList.Count;
                if (server == 0)
                    server = 1;
                atList.ForEach(ge =>
                    {
                        if (ge == null) return;
                        if (ge.SoldierNumber >= server)
                            ge.SoldierNumber -= server;
                        else
                            ge.SoldierNumber = 0;
                    });
            }
            
        }


        /// <summary>
        /// Adds credit to each general, may teach each one a random new skill, and returns report
        /// lines. Each line covers three generals; at most four full lines are kept and later full
        /// lines are dropped, but a final partial line is still added, so the result holds at most
        /// five lines. E.g. 14 generals give four lines plus one for generals 13 and 14, while 15
        /// give just four. Returns null for a null or empty list.
        /// </summary>
        public static string[] UpgradeGenerals(List<GeneralData> list, int credit)
        {
            if (list == null || list.Count == 0)
                return null;
            
            string result = "";
            Random random=new Random();
            List<string> strList=new List<string>();
            int n = 0;
            foreach (var general in list)
            {
                general.Credit += credit;
                // Skills whose names contain "Spirit" neither count toward the skill limit nor
                // stop a candidate from being offered, because only this filtered list is checked
                // below.
                var oldList = general.SkillOwnerList.Where(sk=>!sk.Name.Contains("Spirit")).ToList();
                var count = oldList == null ? 0 : oldList.Count;
                result += string.Format(Session.IsEnglish ? "{0}'s experience value is increased to {1}" : "{0}功勋值增加至{1}",
                    general.ViewName, general.Credit);

                //首先判断武将符合添加新技能几率
                if (general.Grade + 4 > count)
                {
                    //抽取武将未学会的所有技能
                    var skList = Session.GameData.SkillList.Where(sk => sk.SkillCategory != SkillCategory.Other
                        && sk.Type != SkillType.TurboSpeed 
                        && sk.Type != SkillType.DaoistMagic 
                                                                                 && !sk.Type.ToString().Contains("信念")
                        && oldList.FirstOrDefault(sl => sl.Name == sk.Type.ToString())==null).ToList();
                    // Candidates exclude category Other, types TurboSpeed and DaoistMagic, type
                    // names containing "信念", and any type the general already owns by name. A
                    // skill is learned only while owned non-Spirit skills are fewer than Grade +
                    // 4, so Grade 2 can reach 6 such skills.
                    if (skList.Count > 0)
                    {
                        //获取随机技能
                        var skill = skList[random.Next(0, skList.Count)];
                        var add = general.SkillOwnerList;
                        add.Add(new SkillOwner(skill.Name, general.Name));
                        general.SkillOwnerList = add;
                        result += (Session.IsEnglish ? ", learned new skill " : "，学会新技能 ") + skill.Display;
                    }
                }
                result += Session.IsEnglish ? "." : "。";
                n++;
                // Every third general closes a line. Once four lines are stored, further full
                // lines are discarded, and the buffer is cleared either way.
                if (n==3)
                {
                    n = 0;
                    if(strList.Count<4)
                        strList.Add(result);
                    result = "";
                }
            }
            // Generals left over after the last full group of three form a final line that the
            // four-line cap does not limit.
            if (!string.IsNullOrEmpty(result))
                strList.Add(result); 
            return strList.ToArray();
        }

        /// <summary>
        /// Moves the country's emperor out of a city that holds them. From the capital the emperor
        /// goes to cdNext; from any other city they go to the country's capital instead, and cdNext
        /// only acts as a gate. Nothing moves when cdNext is null, or when the capital is unknown.
        /// </summary>
        public static void MoveEmperorToCapital(CityData cityData, CityData cdNext)
        {
            if (cityData.Generals.Contains(cityData.Country.Emperor))
            {
                var gd = cityData.Country.EmperorGeneralData;
                if (cityData.IsCapital)
                {
                    //君主所在城市被攻陷，君主
                    //Next中有城池
                    if (cdNext != null)
                    {
                        cityData.RemoveGeneralData(gd);
                        cdNext.AddGeneralData(gd);
                    }
                }
                else
                {
                    if (cdNext != null)
                    {
                        CityData capital = cityData.Country.CapitalCityData;
                        if (capital != null)
                        {
                            cityData.RemoveGeneralData(gd);
                            capital.AddGeneralData(gd);
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Applies a finished battle's outcome from Winner. In order it runs a first Credit award,
        /// a reward to the session country's cities in hero mode, and fatigue for both sides. Then
        /// comes either attacker-win handling (city capture or defeat of an army) or defender-win
        /// handling (retreat of the attackers), and finally clearing of country offices held by
        /// generals who left. Any exception is caught and reported with loc, and earlier changes
        /// stay in place.
        /// </summary>
        public static void ProcessBattleResult(this BattleField battleField)
        {
            //战败方忠诚度减5，士气减少5
            //胜利方获得技能
            string loc="";
            try
            {
                // loc names the stage being run so the catch block can report where processing
                // stopped.
                loc = "skill";
                // This first Credit award runs for battles without a hero (BattleHeroType.Null) or
                // when the player's hero won.
                if (battleField.BattleHeroType == BattleHeroType.Null || battleField.Winner == Session.Singleton.GameDataExpand.BattleHeroName)
                {
                    //战斗模式下玩家是进攻方自动获胜，秀行为
                    if (battleField.AttachTravel != null)
                    {
                        //胜利军升级
                        if (battleField.Winner == battleField.AttachTravel.Owner)
                        {
                            if (battleField.DefendGeneralDataList != null && battleField.DefendGeneralDataList.Count > 0)
                            {
                                UpgradeGenerals(battleField.DefendGeneralDataList, 50);
                            }
                        }
                        else
                        {
                            //毕竟部队，暂时可以得到部队功勋
                            if (battleField.AttachTravel.GeneralDataList != null &&
                                battleField.AttachTravel.GeneralDataList.Count > 0)
                            {
                                // ToList hands over a new list holding the same generals, so their
                                // credit and skills still change. The returned lines are not used.
                                UpgradeGenerals(battleField.AttachTravel.GeneralDataList.ToList(), 50);
                            }
                        }
                    }
                }
               

                loc = "hero";
                #region 胜利

                //如果就是攻城，玩家选择并胜利
                //如果玩家选择攻城且胜利武将得到奖励，但没有城市
                //玩家攻城战，如果为真实武将得到一定奖励
                if (Session.Singleton.GameDataExpand.GameType == GameType.Real &&
                    Session.Singleton.GameDataExpand.HeroTypeStatus >= HeroTypeStatus.CaoCaoWin &&
                    Session.Singleton.GameDataExpand.HeroTypeStatus <= HeroTypeStatus.ZhouYuWin
                    && battleField.Winner == Session.Singleton.GameDataExpand.BattleHeroName)
                {
                    // Reached only in Real games whose HeroTypeStatus lies between CaoCaoWin and
                    // ZhouYuWin inclusive, when the player's hero won. Each city of the session's
                    // country then gains 5000 money, and its population (10000), security (80) and
                    // credit (80) are set outright.
                    var citys = Session.Singleton.GameDataExpand.Country.OwnCityList;
                    if (citys != null && citys.Count > 0)
                    {
                        citys.ForEach(cd =>
                            {
                                cd.Money += 5000;
                                cd.Population = 10000;
                                cd.PublicSecurity = 80;
                                cd.Credit = 80;
                            });
                    }
                }

                #endregion

                #region 进攻方武将属性减少

                // Both sides, winners included, lose 5 Fealty, SoldierMorale and Health per
                // battle, but only on values of at least 10. So 12 becomes 7 while 9 is left as
                // is, and this step never pushes a value below 5.
                loc = "attach";
                if (battleField.AttachTravel != null)
                {
                    if (battleField.AttachTravel.GeneralDataList != null &&
                        battleField.AttachTravel.GeneralDataList.Count > 0)
                    {
                        battleField.AttachTravel.GeneralDataList.ForEach(ge =>
                        {
                            if (ge.Fealty >= 10)
                                ge.Fealty -= 5;
                            if (ge.SoldierMorale >= 10)
                                ge.SoldierMorale -= 5;
                            if (ge.Health >= 10)
                                ge.Health -= 5;
                        });
                    }
                }

                #endregion

                #region 防守方武将属性减少

                // Same fatigue applied to every general in the defenders' list.
                loc = "defend";
                if (battleField.DefendGeneralDataList != null && battleField.DefendGeneralDataList.Count > 0)
                {
                    battleField.DefendGeneralDataList.ForEach(ge =>
                        {
                            if (ge.Fealty >= 10)
                                ge.Fealty -= 5;
                            if (ge.SoldierMorale >= 10)
                                ge.SoldierMorale -= 5;
                            if (ge.Health >= 10)
                                ge.Health -= 5;
                        });
                }

                #endregion

                #region 进攻方取得胜利，更改各类属性，发送消息

                // ministor is the session country's premier minister, or empty when there is no
                // country. It is paired with each line passed to the pop-ups below.
                var country = Session.Singleton.GameDataExpand.Country;
                var ministor = country != null ? country.PremierMinister : ""; //国相
                // The attackers won: city fields hand the city over, and other field types send
                // the beaten army to a retreat city.
                if (battleField.AttachTravel != null && battleField.Winner == battleField.AttachTravel.Owner)
                {
                    #region 胜利

                    loc = "success1";
                    // Credit for the winning attackers; these lines follow the victory line in the
                    // pop-ups below.
                    var upResult = UpgradeGenerals(battleField.AttachTravel.GeneralDataList, 50);
                    var cptId = "";
                    var bbName = "";
                    if (battleField.BattleFieldType == BattleFieldType.CityBattleField)
                    {
                        loc = "success2";
                        if (battleField.DefendCityData != null)
                        {
                            #region 攻取城

                            // A captured city is reset to fixed values: 280 soldiers, 50 in each
                            // of six stats, and 1000 provender and money. It also loses 20% of its
                            // population, rounded, so 12345 loses 2469 and keeps 9876.
                            battleField.DefendCityData.Soldier = 280;
                            battleField.DefendCityData.Agriculture = battleField.DefendCityData.Commerce = battleField.DefendCityData.CityDefence
                                = battleField.DefendCityData.Technology = battleField.DefendCityData.Morale = battleField.DefendCityData.PublicSecurity = 50;
                            battleField.DefendCityData.Provender = battleField.DefendCityData.Money = 1000;
                            battleField.DefendCityData.Population -= Convert.ToInt32(battleField.DefendCityData.Population*0.2);

                            #endregion
                        }
                        //攻下前君主所在
                        CityData cd = null;
                        string name = "";
                        if (battleField.DefendCityData != null
                            && !string.IsNullOrEmpty(battleField.DefendCityData.Owner)
                            && battleField.DefendCityData.Country != null)
                        {
                            #region 国家城市数排序

                            CityData lastCity = null;
                            // Fallback destination: the defender's other city with the fewest own
                            // generals, or null when the fallen city was its last.
                            var alList = battleField.DefendCityData.Country.OwnCityList.Where(ci => ci!=battleField.DefendCityData).OrderBy(ci => ci.OwnGeneralDataList.Count).ToList();
                            if (alList != null && alList.Count > 0)
                                lastCity = alList[0];

                            #endregion

                            #region 君主是否挪动

                            // With the ToRunAway strategy, the strong generals flee before the
                            // capture: any with Force, Politics or Intellect of 80 or more, the
                            // holder of the 君主 degree, or one whose Emperor is their own name.
                            // They go to the nearest own city, which takes the defender as owner
                            // if it had none and gets officers if it had no Satrap. Generals left
                            // behind are later listed as captured.
                            if (battleField.DefendCityData.CityDefenceStrategy == CityDefenceStrategy.ToRunAway)
                            {
                                var gens = battleField.DefendCityData.OwnGeneralDataList;
                                if (gens != null && gens.Count > 0)
                                {
                                    //找到最近的城市
                                    cd = battleField.DefendCityData.GetNearestOwnCityData();
                                    // When no nearest own city exists, and under every other
                                    // strategy, only the emperor is moved, through
                                    // MoveEmperorToCapital with lastCity as destination or gate.
                                    if (cd != null)
                                    {
                                        gens = gens.Where(ge => ge.General.Force >= 80
                                            || ge.General.Politics >= 80
                                            || ge.General.Intellect >= 80
                                            || ge.Degree == "君主"
                                            || ge.Emperor == ge.Name)
                                            .ToList();
                                        if (string.IsNullOrEmpty(cd.Owner))
                                            cd.Owner = battleField.DefendCityData.Owner;
                                        battleField.DefendCityData.RemoveGeneralDataList(gens);
                                        cd.AddGeneralDataList(gens);
                                        if (string.IsNullOrEmpty(cd.Satrap))
                                            cd.AutoSetOfficers(true);
                                    }
                                    else
                                    {
                                        //如果君主死，转移到最后城市
                                        MoveEmperorToCapital(battleField.DefendCityData, lastCity);
                                    }
                                }
                            }
                            else
                            {
                                //如果君主死，转移到最后城市
                                MoveEmperorToCapital(battleField.DefendCityData, lastCity);
                            }

                            #endregion

                            #region 迁都对都城判断

                            // If the fallen city was the capital, the capital moves to the
                            // emperor's current city, or to lastCity when the emperor has none.
                            // name records the new capital for the messages and stays empty when
                            // the capital did not change.
                            if (battleField.DefendCityData.IsCapital)
                            {
                                var defCountry = battleField.DefendCityData.Country;
                                if (defCountry != null)
                                {
                                    var ge = defCountry.EmperorGeneralData;
                                    if (ge != null)
                                    {
                                        var city = ge.AtCityData ?? lastCity;
                                        //所在城市发生变化
                                        if (city != null && city.Name != battleField.DefendCityData.Name)
                                        {
                                            name = city.Name;
                                            var c = battleField.DefendCityData.Country;
                                            if (c != null)
                                                c.Capital = name;
                                        }
                                    }
                                }
                            }

                            #endregion

                        }
                        #region 俘虏武将
                        //俘虏武将
                        if (battleField.DefendCityData != null)
                        {
                            // The captured list is built after any flight, so only generals still
                            // in the city are named. Their names pass through GetListRange(0, 5)
                            // and are joined with 、 and followed by 等.
                            if (battleField.DefendCityData.OwnGeneralDataList != null && battleField.DefendCityData.OwnGeneralDataList.Count > 0)
                            {
                                cptId = string.Join("、",
                                    battleField.DefendCityData.OwnGeneralDataList.
                                        GetListRange(0, 5).Select(ge => ge.ViewName).ToArray())+"等";
                            }
                            if (battleField.DefendCityData.GeneralDataList != null)
                            {
                                // Every general in the fallen city has Emperor and Degree cleared
                                // before ownership changes.
                                battleField.DefendCityData.GeneralDataList.ForEach(gen =>
                                    {
                                        gen.Emperor = "";
                                        gen.Degree = "";
                                    });
                            }
                            // The previous owner is saved before Owner is overwritten, because the
                            // defeat message below needs it to tell whether the player lost the
                            // city.
                            bbName = battleField.DefendCityData.Owner;
                            if (battleField.AttachTravel != null)
                            {
                                // Ownership passes to the attacking owner and its captain becomes
                                // Satrap. The travel's money and provender are added to the city's
                                // and its generals move in; the travel itself is removed further
                                // below.
                                battleField.DefendCityData.Owner = battleField.AttachTravel.Owner;
                                battleField.DefendCityData.Satrap = battleField.AttachTravel.Captain;
                                battleField.DefendCityData.Money += battleField.AttachTravel.Money;
                                battleField.DefendCityData.Provender += battleField.AttachTravel.Provender;
                                battleField.DefendCityData.AddGeneralDataList(battleField.AttachTravel.GeneralDataList);
                            }
                        }
                        #endregion

                        #region 胜利消息
                        
                        // With a hero in play, a PopUpPanel is shown when the player's hero either
                        // won or was the previous owner. Battles without a hero report through
                        // PopUp2Panel.
                        if (battleField.BattleHeroType != BattleHeroType.Null)
                        {
                            if (battleField.Winner == Session.Singleton.GameDataExpand.BattleHeroName)
                            {
                                // In Battle mode a player capture caps the city at 100 soldiers
                                // and sets its Credit to 50, overriding the 280 set above.
                                if (Session.Singleton.GameDataExpand.GameType == GameType.Battle
                                    && battleField.DefendCityData.Soldier > 100)
                                {
                                    battleField.DefendCityData.Credit = 50;
                                    battleField.DefendCityData.Soldier = 100;
                                }
                                var result = "";
                                if (cd != null)
                                {
                                    var at = battleField.AttachTravel.Captain.
                                        ConvertGeneralName();
                                    var city= battleField.DefendCityData.Name.ConvertCityName();
                                    var city2 = name.ConvertCityName();
                                    result = string.Format(Session.IsEnglish ? "Congratulations to my master, our general {0} forces smoothly, in the recently captured {1}, the enemy retreated to the city {2}! {3}" : "恭喜主公，我军{0}部队进展顺利，于日前攻占{1}城，敌军退守{2}城！{3}",
                                        at, city, cd.Name.ConvertCityName(), String.IsNullOrEmpty(name) ? "" : (Session.IsEnglish ? "They change there capital to " : "其都城迁至") + city2 + (Session.IsEnglish ? "." : "。"));
                                }
                                else
                                {
                                    result = string.Format(Session.IsEnglish ? "Congratulations to my master, our general {0} forces smoothly, in the recently captured {1} city! {2 }" : "恭喜主公，我军{0}部队进展顺利，于日前攻占{1}城！{2}",
                                        battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendCityData.Name.ConvertCityName(), (String.IsNullOrEmpty(name) ? "" : (Session.IsEnglish ? "They change there capital to " : "其都城迁至") + name.ConvertCityName() + (Session.IsEnglish ? "." : "。")));
                                }
                                if (!String.IsNullOrEmpty(cptId))
                                {
                                    result += (Session.IsEnglish ? "Captured enemy" : "俘虏敌将") + cptId + (Session.IsEnglish ? "." : "。");
                                }
                                // UpgradeGenerals returns at most five lines, so the victory line
                                // plus the Credit lines fit the six ministor entries.
                                MainGameScreen.Current.PopUpPanel =
                                    new PopUpPanel(new[] { result }.Concat(upResult).ToArray(),
                                        new[] { ministor, ministor, ministor, ministor, ministor, ministor }, ShowScenePicType.BingLinChengXia.ToString());
                            }
                            else if (bbName == Session.Singleton.GameDataExpand.BattleHeroName)
                            {
                                // When the player lost the city and the attacking travel has
                                // ChangeSoldiers set, ChangeSoldiersWithNearCity runs on the
                                // captured city.
                                if (battleField.AttachTravel.ChangeSoldiers)
                                {
                                    //确定防守方武将
                                    battleField.DefendCityData.ChangeSoldiersWithNearCity();
                                }
                                var result = "";
                                if (cd != null)
                                {
                                    result = string.Format(
                                        Session.IsEnglish
                                            ? "Report master, the enemy general {0} captured {1}, our forces retreated to the {2} city! {3}"
                                            : "报告主公，敌军{0}部队攻占{1}城，我军退守{2}城！{3}",
                                        battleField.AttachTravel.Captain.ConvertGeneralName(),
                                        battleField.DefendCityData.Name.ConvertCityName(),
                                        cd.Name.ConvertCityName(),
                                        (String.IsNullOrEmpty(name)
                                            ? ""
                                            : (Session.IsEnglish ? "They change there capital to " : "其都城迁至") +
                                              name.ConvertCityName() + (Session.IsEnglish ? "." : "。")));
                                }
                                else
                                {
                                    result = string.Format(
                                        Session.IsEnglish
                                            ? "Report master, the enemy general {0} captured {1} city! {2}"
                                            : "敌军{0}部攻占{1}城！{2}",
                                        battleField.AttachTravel.Captain.ConvertGeneralName(),
                                        battleField.DefendCityData.Name.ConvertCityName(),
                                        (String.IsNullOrEmpty(name)
                                            ? ""
                                            : (Session.IsEnglish ? "They change there capital to " : "其都城迁至") +
                                              name.ConvertCityName() + (Session.IsEnglish ? "." : "。")));
                                }
                                if (!String.IsNullOrEmpty(cptId))
                                {
                                    result += (Session.IsEnglish ? "Captured enemy" : "俘虏敌将") + cptId + (Session.IsEnglish ? "." : "。");
                                }
                                MainGameScreen.Current.PopUpPanel =
                                    new PopUpPanel(new[] { result }, new[] { ministor }, ShowScenePicType.BingLinChengXia.ToString());
                            }
                        }
                        else
                        {
                            var result = "";
                            if (cd != null)
                            {
                                result = String.Format(Session.IsEnglish ? "Report master, {0}'s general {1} forces smoothly, in the recently captured {2} city, {3}'s army retreated to the {4} city! {5}" : "{0}军{1}部队进展顺利，于日前攻占{2}城，{3}军退守{4}城！{5}",
                                    battleField.AttachTravel.Owner.ConvertGeneralName(), battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendCityData.Name.ConvertCityName(), battleField.DefendOwner.ConvertGeneralName(), cd.Name.ConvertCityName(), (String.IsNullOrEmpty(name) ? "" : (Session.IsEnglish ? "They change there capital to " : "其都城迁至") + name.ConvertCityName() + (Session.IsEnglish ? "." : "。")));
                            }
                            else
                            {
                                result = string.Format(Session.IsEnglish ? "Report master, {0}'s general {1} forces smoothly, in the recently captured {2} city! {3}" : "{0}军{1}部进展顺利，于日前攻占{2}城！{3}",
                                    battleField.AttachTravel.Owner.ConvertGeneralName(), battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendCityData.Name.ConvertCityName(), (String.IsNullOrEmpty(name) ? "" : ((battleField.DefendOwner.ConvertGeneralName()) + (Session.IsEnglish ? "They change there capital to " : "其都城迁至") + name.ConvertCityName() + (Session.IsEnglish ? "." : "。"))));
                            }
                            if (!String.IsNullOrEmpty(cptId))
                            {
                                result += (Session.IsEnglish ? "Captured enemy" : "俘虏敌将") + cptId + (Session.IsEnglish ? "." : "。");
                            }
                            // Union, unlike Concat, also drops duplicate lines.
                            MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(
                                new[] { result }.Union(upResult).ToArray(),
                                new[] { ministor, ministor, ministor, ministor, ministor, ministor });
                        }
                        #endregion

                        #region 战争结束，处理战场Transel
                        //处理战场Transel
                        Travel passTra = null;
                        // The attacking travel is looked up by captain under the TravelList lock.
                        // Its arrival event is fired outside the lock, and it is then removed
                        // under the lock again, since its generals now sit in the captured city.
                        lock (Session.Singleton.GameDataExpand.TravelList)
                        {
                            passTra =Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Captain == battleField.AttachCaptain);
                        }
                        
                        if (passTra != null)
                        {
                            //处理进攻方通过城池事件
                            if (!String.IsNullOrEmpty(passTra.OnTravelArrivedEventId))
                            {
                                //处理军队到达事件
                                StoryManager.ActiveTravelEvent(passTra, null, passTra.OnTravelArrivedEventId,
                                    TravelProgress.None);
                            }
                            //删除通过城池的战斗进攻方的Travel
                            lock (Session.Singleton.GameDataExpand.TravelList)
                            {
                                Session.Singleton.GameDataExpand.TravelList.Remove(passTra);
                            }
                        }

                        #endregion
                    }
                    #endregion

                    #region 移动战争

                    else
                    {
                        loc = "success3";
                        //如果是移动进攻，且战争胜利(武将允许攻下防守方军队)攻下一座城池
                        //处理进攻方通过城池事件
                        var cl = battleField.DefendTravel.GetCityLine();
                        var addCd = cl.City1.InOwnCountry(battleField.DefendTravel.Owner) ? cl.City1.GetCityData() : cl.City2.GetCityData();
                        if (addCd.Owner != battleField.DefendTravel.Owner)
                        {
                            addCd = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Owner == battleField.DefendTravel.Owner && ci.IsCapital);
                        }
                        if (addCd != null)
                        {
                            addCd.AddGeneralDataList(battleField.DefendTravel.GeneralDataList);
                            //城市没有官员
                            if (string.IsNullOrEmpty(addCd.Satrap))
                            {
                                // A city without a Satrap gets the first general of the retreating
                                // army.
                                if (battleField.DefendTravel.Generals.Length > 0)
                                    addCd.Satrap = battleField.DefendTravel.Generals[0];
                            }
                        }
                        // The winning army takes all of the loser's money and provender and
                        // resumes NormalSpeed.
                        battleField.AttachTravel.Money += battleField.DefendTravel.Money;
                        battleField.AttachTravel.Provender += battleField.DefendTravel.Provender;
                        battleField.AttachTravel.TravelState = TravelState.NormalSpeed;


                        #region 发送消息

                        // Army-battle messages follow the same hero/no-hero split as the city
                        // case, adding the retreat city when addCd was found.
                        if (battleField.BattleHeroType != BattleHeroType.Null)
                        {
                            if (battleField.Winner == Session.Singleton.GameDataExpand.BattleHeroName)
                            {
                                var result = String.Format(Session.IsEnglish ? "Congratulations to my master, our general {0} forces smoothly, in the recently defeated {1}'s general {2}!" : "恭喜主公，我军{0}部队进展顺利，于日前战败{1}部队{2}！",
                                    battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendTravel.Captain.ConvertGeneralName(), (addCd != null ? (Session.IsEnglish ? ", the enemy retreated to the {2} " : "，敌军退守") + addCd.Name.ConvertCityName() + (Session.IsEnglish ? " city" : "城") : ""));
                                if (!String.IsNullOrEmpty(cptId))
                                {
                                    result += (Session.IsEnglish ? "Captured enemy" : "俘虏敌将") + cptId + (Session.IsEnglish ? "." : "。");
                                }
                                MainGameScreen.Current.PopUpPanel = new PopUpPanel(
                                    new[] { result }.Union(upResult).ToArray(),
                                    new[] { ministor, ministor, ministor, ministor, ministor, ministor }, ShowScenePicType.QinMengDa.ToString());
                            }
                            else if (battleField.DefendTravel.Owner == Session.Singleton.GameDataExpand.BattleHeroName)
                            {
                                var result = String.Format(Session.IsEnglish ? "Report master, our general {1} has been defeated by {1}'s general {2} !" : "{1}部被敌军{0}部队击败{2}！",
                                    battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendTravel.Captain.ConvertGeneralName(), (addCd != null ? (Session.IsEnglish ? ", our forces retreated to " : "，我军退守") + addCd.Name.ConvertCityName() + (Session.IsEnglish ? " city" : "城") : ""));
                                if (!String.IsNullOrEmpty(cptId))
                                {
                                    result += (Session.IsEnglish ? "Captured enemy" : "俘虏敌将") + cptId + (Session.IsEnglish ? "." : "。");
                                }
                                MainGameScreen.Current.PopUpPanel = new PopUpPanel(new[] { result }, new[] { ministor },
                                    ShowScenePicType.BingLinChengXia.ToString());
                            }
                        }
                        else
                        {
                            var result = string.Format(Session.IsEnglish ? "Report master, {0}'s general {1} forces smoothly, in the recently defeated {2}'s general {3} {4}!" : "{0}军{1}部队进展顺利，于日前战败{2}军{3}部队{4}！",
                                battleField.AttachTravel.Owner.ConvertGeneralName(), battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendTravel.Owner.ConvertGeneralName(),
                                battleField.DefendTravel.Captain.ConvertGeneralName(), addCd != null ? (Session.IsEnglish ? ", retreated to the " : "，退守") + addCd.Name.ConvertCityName() + (Session.IsEnglish ? " city" : "城") : "");
                            if (!String.IsNullOrEmpty(cptId))
                            {
                                result += (Session.IsEnglish ? "Captured enemy" : "俘虏敌将") + cptId + (Session.IsEnglish ? "." : "。");
                            }
                            MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(
                                new[] { result }.Union(upResult).ToArray(),
                                new[] { ministor, ministor, ministor, ministor, ministor, ministor });
                        }

                        #endregion


                        #region 处理失败方撤退确定坐标位置

                        //处理战争失败军队
                        
                        //处理防守方通过城池事件
                        Travel passTra = null;
                        // The event id is read inside the lock, and the Contains check makes
                        // Remove act only on a travel still in the list.
                        var passresult = "";
                        lock (Session.Singleton.GameDataExpand.TravelList)
                        {
                            passTra =Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Captain == battleField.DefendCaptain);
                            passresult = passTra != null ? passTra.OnTravelArrivedEventId : "";
                        }
                        if (passTra != null)
                        {
                            //处理进攻方通过城池事件
                            if (!String.IsNullOrEmpty(passresult))
                            {
                                //处理军队到达事件
                                StoryManager.ActiveTravelEvent(passTra, null, passresult,
                                    TravelProgress.None);
                            }
                            //删除通过城池的战斗进攻方的Travel
                            lock (Session.Singleton.GameDataExpand.TravelList)
                            {
                                if(passTra!=null && Session.Singleton.GameDataExpand.TravelList.Contains(passTra))
                                    Session.Singleton.GameDataExpand.TravelList.Remove(passTra);
                            }
                        }

                        #endregion

                    }
                    #endregion
                }

                #endregion

                    #region 防守方获得胜利移动到相临城市
                else if (battleField.AttachTravel != null)
                {
                    loc = "success4";
                    // Merit goes to the defenders here. The list can be null in a battle between
                    // armies, in which case UpgradeGenerals returns null and no merit line is shown.
                    var upResult = UpgradeGenerals(battleField.DefendGeneralDataList, 50) ?? new string[0];
                    //进攻方获得失败
                    //1、攻城战,进攻方给积分给攻方城池
                    if (battleField.BattleFieldType == BattleFieldType.CityBattleField)
                    {
                        // In a city battle the defending city takes half the attackers' money,
                        // capped at 1000, plus half their provender, and the attackers' own
                        // amounts are left unchanged. E.g. 3000 money yields 1000, and 1200 yields
                        // 600.
                        int addMoney = 0;
                        if (battleField.AttachTravel.Money / 2 >= 1000)
                            addMoney = 1000;
                        else
                        {
                            addMoney = battleField.AttachTravel.Money/2;
                        }
                        battleField.DefendCityData.Money += addMoney;
                        battleField.DefendCityData.Provender += battleField.AttachTravel.Provender /2;
                    }
                //2、移动战争,防守方获得积分
                    else
                    {
                        // Between armies the defending travel gets half the attackers' money and
                        // provender without a cap, and resumes NormalSpeed.
                        battleField.DefendTravel.Money += battleField.AttachTravel.Money/2;
                        battleField.DefendTravel.Provender += battleField.AttachTravel.Provender /2;
                        battleField.DefendTravel.TravelState = TravelState.NormalSpeed;
                    }

                    // The beaten attackers retreat by the same rule as a beaten defending army:
                    // the owned end of their city line, otherwise their owner's capital.
                    var cl = battleField.AttachTravel.GetCityLine();
                    var addCd = cl.City1.InOwnCountry(battleField.AttachTravel.Owner) ? cl.City1.GetCityData() : cl.City2.GetCityData();
                    if (addCd.Owner != battleField.AttachTravel.Owner)
                    {
                        addCd = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Owner == battleField.AttachTravel.Owner && ci.IsCapital);
                    }
                    if (addCd != null)
                    {
                        addCd.AddGeneralDataList(battleField.AttachTravel.GeneralDataList);
                    }
                //攻方失败
                    if (battleField.BattleHeroType != BattleHeroType.Null)
                    {
                        // Messages for a defender win cover the player's own failed attack, the
                        // player's city or army holding out, and a report for battles without a
                        // hero.
                        if (battleField.AttachTravel.Owner == Session.Singleton.GameDataExpand.BattleHeroName)
                        {
                            var result = "";
                            if (battleField.BattleFieldType == BattleFieldType.CityBattleField)
                            {
                                // After the player's failed attack on a city,
                                // ChangeSoldiersWithNearCity runs unless the city's strategy is
                                // ToDefendTheCity. In Battle mode, or from HeroTypeStatus
                                // CaoCaoVSYuanShaoWin onward, the city also gets 100 FootMan.
                                if (battleField.DefendCityData.CityDefenceStrategy !=
                                    CityDefenceStrategy.ToDefendTheCity)
                                {
                                    //确定防守方武将
                                    battleField.DefendCityData.ChangeSoldiersWithNearCity();
                                }
                                if (Session.Singleton.GameDataExpand.GameType == GameType.Battle ||
                                    Session.Singleton.GameDataExpand.HeroTypeStatus >=
                                    HeroTypeStatus.CaoCaoVSYuanShaoWin)
                                {
                                    battleField.DefendCityData.AddSoldier(SoldierType.FootMan, 100);
                                }
                                result = string.Format(Session.IsEnglish ? "Report master, our general {0} forces to attack the {1} city failed {2}!" : "我军{0}部队进攻{1}城失败{2}！", battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendCityData.Name.ConvertCityName(),
                                    addCd != null ? (Session.IsEnglish ? ", retreated to the " : "，退守") + addCd.Name.ConvertCityName() + (Session.IsEnglish ? " city" : "城") : "");
                            }
                            else
                            {
                                result = string.Format(Session.IsEnglish ? "Report master, our general {0} forces to attack the {1} city failed {2}!" : "我军{0}部进攻{1}部队失败{2}！", battleField.AttachTravel.Captain.ConvertGeneralName(),
                                    battleField.DefendTravel.Captain.ConvertGeneralName(), addCd != null ? (Session.IsEnglish ? ", retreated to the " : "，退守") + addCd.Name.ConvertCityName() + (Session.IsEnglish ? " city" : "城") : "");
                            }
                            MainGameScreen.Current.PopUpPanel = new PopUpPanel(new[] { result }, new[] { ministor },
                                ShowScenePicType.YeJianShiBian.ToString());
                        }
                        //防守方战败
                        else if (battleField.BattleFieldType == BattleFieldType.CityBattleField
                            && battleField.DefendCityData.Owner == Session.Singleton.GameDataExpand.BattleHeroName)
                        {
                            var result = String.Format(Session.IsEnglish ? "Report master, the enemy's general {0} forces to attach our {1} city failed {2}!" : "敌军{0}部进攻我{1}城失败{2}！",
                                battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendCityData.Name.ConvertCityName(), (addCd != null ? (Session.IsEnglish ? ", retreated to the " : "，退守") + addCd.Name.ConvertCityName() + (Session.IsEnglish ? " city" : "城") : ""));
                            MainGameScreen.Current.PopUpPanel = new PopUpPanel(
                                new[] { result }.Union(upResult).ToArray(),
                                new[] { ministor, ministor, ministor, ministor, ministor, ministor }, ShowScenePicType.YeJianShiBian.ToString());
                        }
                        else if (battleField.BattleFieldType == BattleFieldType.AttachTravel
                            && battleField.DefendOwner == Session.Singleton.GameDataExpand.BattleHeroName)
                        {
                            var result = String.Format(Session.IsEnglish ? "Report master, the enemy's general {0} forces to attach our general {1} failed {2}!" : "敌军{0}部进攻我{1}部队失败{2}！",
                                battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendTravel.Captain.ConvertGeneralName(), (addCd != null ? (Session.IsEnglish ? ", retreated to the " : "，退守") + addCd.Name.ConvertCityName() + (Session.IsEnglish ? " city" : "城") : ""));
                            MainGameScreen.Current.PopUpPanel = new PopUpPanel(
                                new[] { result }.Union(upResult).ToArray(),
                                new[] { ministor, ministor, ministor, ministor, ministor, ministor }, ShowScenePicType.YeJianShiBian.ToString());
                        }
                    }
                    else
                    {
                        var result = "";
                        if (battleField.BattleFieldType == BattleFieldType.CityBattleField)
                        {
                            // In city battles without a hero, ChangeSoldiersWithNearCity runs on
                            // the defending city whatever its strategy.
                            battleField.DefendCityData.ChangeSoldiersWithNearCity();
                            result = string.Format(Session.IsEnglish ? "Report master, {0}'s general {1} forces to attach {2}'s {3} city failed {4}!" : "{0}军{1}部进攻{2}军{3}城失败{4}！", battleField.AttachTravel.Owner.ConvertGeneralName(), battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendOwner.ConvertGeneralName(), battleField.DefendCityData.Name.ConvertCityName(),
                                addCd != null ? (Session.IsEnglish ? ", retreated to the " : "，退守") + addCd.Name.ConvertCityName() + (Session.IsEnglish ? " city" : "城") : "");
                        }
                        else
                        {
                            result = string.Format(Session.IsEnglish ? "Report master, {0}'s general {1} forces to attach {2}'s general {3} failed {4}!" : "{0}军{1}部进攻{2}军{3}部队失败{4}！", battleField.AttachTravel.Owner.ConvertGeneralName(), battleField.AttachTravel.Captain.ConvertGeneralName(), battleField.DefendOwner.ConvertGeneralName(),
                                battleField.DefendTravel.Captain.ConvertGeneralName(), addCd != null ? (Session.IsEnglish ? ", retreated to the " : "，退守") + addCd.Name.ConvertCityName() + (Session.IsEnglish ? " city" : "城") : "");
                        }
                        MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(new[] { result },
                            new[] { ministor });
                    }
                    //处理进攻方传播事件
                    //找到可以发生传播事件的军队
                    Travel atTravel = null;
                    // Same lookup, event and removal as after an attacker win, here for the beaten
                    // attacking travel, whose generals went to addCd when one was found.
                    lock (Session.Singleton.GameDataExpand.TravelList)
                    {
                        atTravel =Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.Captain == battleField.AttachCaptain);
                    }
                    
                    if (atTravel != null)
                    {
                        //处理进攻方通过城池事件
                        if (!String.IsNullOrEmpty(atTravel.OnTravelArrivedEventId))
                        {
                            //处理军队到达事件
                            StoryManager.ActiveTravelEvent(atTravel, null, atTravel.OnTravelArrivedEventId,
                                TravelProgress.None);
                        }
                        //删除通过城池的战斗进攻方的Travel
                        lock (Session.Singleton.GameDataExpand.TravelList)
                        {
                            Session.Singleton.GameDataExpand.TravelList.Remove(atTravel);
                        }
                    }
                }
                #endregion

                #region 战争结果总结

                //战争结果总结
                lock (Session.Singleton.GameDataExpand.CountryList)
                {
                    // Battles move generals between countries, so each country's premier minister,
                    // general and censor are cleared when the named general is no longer in that
                    // country's GeneralDataList.
                    loc = "officer";
                    foreach (var ce in Session.Singleton.GameDataExpand.CountryList)
                    {
                        var list = ce.GeneralDataList;
                        if (!string.IsNullOrEmpty(ce.PremierMinister))
                        {
                            if (list.FirstOrDefault(ge => ge.Name == ce.PremierMinister) == null)
                                ce.PremierMinister = "";
                        }
                        if (!string.IsNullOrEmpty(ce.PremierGeneral))
                        {
                            if (list.FirstOrDefault(ge => ge.Name == ce.PremierGeneral) == null)
                                ce.PremierGeneral = "";
                        }
                        if (!string.IsNullOrEmpty(ce.PremierCensor))
                        {
                            if (list.FirstOrDefault(ge => ge.Name == ce.PremierCensor) == null)
                                ce.PremierCensor = "";
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Failures are not rethrown. The game environment, loc, both captains and the
                // defended city (via NullToString) go to WebTools.TakeWarnMsg, and the battle
                // state stays however far processing got.
                var en = GameAI.GetGameEnvironment();
                var other = battleField.AttachCaptain.NullToString() + " " + battleField.DefendCaptain.NullToString() + " " + battleField.DefendCity.NullToString();
                WebTools.TakeWarnMsg("处理战争结果失败:" + loc + other, "ProcessBattleResult:" + en, ex);
            }
        }
    }
}
