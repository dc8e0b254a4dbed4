/*
 * Story-event handlers that chain scripted scenes of a campaign: a handler moves the camera,
 * rewrites city and general state, shows a pop-up dialogue, and hooks the next handler onto the
 * panel's Accepted event or onto the game AI's SeasonEvent. Each chained handler is stored in a
 * field the first time it is subscribed, and that stored delegate is reused afterward, so the same
 * instance is attached on later runs. Troop movements are written as Action bodies, cached in a
 * field of another object, and run through a SeasonTask or started directly with
 * GameAI.StartOneTravel. Each movement is tagged with an arrival event ID. The order is fixed by
 * these subscriptions: a handler's successor runs only after the player accepts the panel or the
 * AI raises the season event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.SeasonPlugins;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameWindows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    {
        private sealed partial class ap
        {
            /// <summary>
            /// Sets up the opening: centers the view on the city found by the first lookup, resets
            /// Pingyuan through CityDataManager, applies a per-general action to the generals the
            /// filter selects, then gives two cities to Guan Hai, each with its own group of
            /// generals.
            /// </summary>
            internal void dqs(object sender3, EventArgs e3)
            {
                var filter = new ao();
                MainGameScreen.Current.SetScreenPos(Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(u.bbf ?? (u.bbf = u.axf.chh)).City.Position);
                CityDataManager.SetCityData("Pingyuan", 20000, 20000, 85, 85);
                // The name list is assigned before the Where on the next line uses the filter,
                // because that predicate only runs when ToList enumerates the list.
                filter.gens = new string[] { "Liu Bei", "Guan Yu", "Zhang Fei", "Liao Hua", "Sun Qian" };
                Session.Singleton.GameDataExpand.GeneralDataList.Where(filter.dqm).ToList().ForEach(u.bbg ?? (u.bbg = u.axf.chi));
                var firstCity = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(u.bbh ?? (u.bbh = u.axf.chj));
                var secondCity = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(u.bbi ?? (u.bbi = u.axf.chk));
                // Both cities get the same owner in one chained assignment. Each city's Satrap is
                // set only after its generals are added.
                firstCity.Owner = secondCity.Owner = "Guan Hai";
                // ToList fixes each selection now, so the ForEach calls and the later changes to
                // the generals do not re-filter these groups.
                var firstGenerals = Session.Singleton.GameDataExpand.GeneralDataList.Where(u.bbj ?? (u.bbj = u.axf.chl)).ToList();
                var secondGenerals = Session.Singleton.GameDataExpand.GeneralDataList.Where(u.bbk ?? (u.bbk = u.axf.chm)).ToList();
                firstGenerals.ForEach(u.bbl ?? (u.bbl = u.axf.chn));
                secondGenerals.ForEach(u.bbm ?? (u.bbm = u.axf.cho));
                firstCity.AddGeneralDataList(firstGenerals);
                firstCity.Satrap = "Zhang Yan";
                secondCity.AddGeneralDataList(secondGenerals);
                secondCity.Satrap = "Guan Hai";
                SeasonBase.Current.PlayEffect("Sound\\Alert");
                // The next scene is not shown here. dqt is attached to the AI's SeasonEvent and
                // SeasonEventTime is set to 2, so the game AI raises it later.
                Session.CurrentGameAI.SeasonEvent += dqp ?? (dqp = dqt);
                Session.CurrentGameAI.SeasonEventTime = 2f;
            }

            /// <summary>
            /// Shows a four-line scene. The speaker array pairs with the text array by index, so
            /// both must keep the same length and order. Accepting the panel continues to dqu.
            /// </summary>
            internal void dqt(object sender4, EventArgs e4)
            {
                var panel = new PopUpPanel(ShowScenePicType.MingShiLunShi, new string[] { "朝廷有旨，特命陈留曹操，平原刘备，及各州府都护，即日领兵各讨黄巾！", "正是我军扩张之良机，速速发兵许昌！", "主公，事不宜迟，我军也该向邺城黄巾军进攻了！", "好，二弟，三弟，我们也该出发了，攻下邺城！" }, new string[] { "Civilian", "Cao Cao", "Sun Qian", "Liu Bei" }, null, null);
                panel.Accepted += dqo ?? (dqo = dqu);
                ActionManager.PerformPopUpPanel(panel);
            }

            /// <summary>
            /// Limits the next march to Ye, forces four generals into the selection and bars Liao
            /// Hua, then starts a background task that sends Cao Cao's group toward Xuchang.
            /// </summary>
            internal void dqu(object sender5, EventArgs e5)
            {
                Session.Singleton.GameDataExpand.CanBeTravelled = "Ye";
                // The required names are joined with the ideographic comma, not an ASCII comma.
                Session.Singleton.GameDataExpand.MustSelectGenerals = "Liu Bei、Guan Yu、Zhang Fei、Sun Qian";
                Session.Singleton.GameDataExpand.CanNotSelectGenerals = "Liao Hua";
                // The body is built once and kept in dqn.dkw. Later calls reuse the stored Action
                // instead of creating a new lambda.
                Action action = dqn.dkw;
                if (action == null)
                {
                    action = dqn.dkw = () =>
                    {
                        // Chenliu's soldiers are assigned first. Then Cao Cao, Xu Chu and Dian Wei
                        // are set to serve Cao Cao and sent out together.
                        Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Chenliu").AutoSetGeneralSoldiers();
                        var genList = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Cao Cao" || ge.Name == "Xu Chu" || ge.Name == "Dian Wei").ToList();
                        genList.ForEach(ge => ge.Emperor = "Cao Cao");
                        // The travel carries dqn's event ID. Its arrival ID and a speed of 15 are
                        // set on the returned object right after it starts.
                        var travel = GameAI.StartOneTravel(genList, "Xuchang", 1000, 1000, true, dqn.eventID);
                        travel.OnTravelArrivedEventId = "曹孟德攻下黄巾军许昌";
                        travel.Speed = 15;
                    };
                }
                // task is replaced by a new SeasonTask on each call and started at once.
                task = new SeasonTask(action);
                task.Start();
            }
        }

        private sealed class aq
        {
            public SeasonTask task;
            public v dqv;
            public EventHandler<EventArgs> dqw;

            /// <summary>
            /// Shows a seven-line dispatch scene whose speakers line up with the text index by
            /// index. Accepting it runs dqy.
            /// </summary>
            internal void dqx(object sender2, EventArgs e2)
            {
                var panel = new PopUpPanel(ShowScenePicType.QianLiChuanShu, new string[] { "启禀主公，流星马飞报祸事！", "是何缘故？", "吕布率倾其本部人马攻克兖州，止有甄城、东阿、范县三处幸由荀彧、程昱设计死守得全。", "曹仁屡战，皆不能胜，特此告急。", "兖州有失，使吾无家可归矣，不可不亟图之！", "主公正好卖个人情与刘备，退军去复兖州。", "也只好先如此了，然後速速起各路部队，拔寨退兵，回军兖州！" }, new string[] { "Bodyguard", "Cao Cao", "Bodyguard", "Bodyguard", "Cao Cao", "Guo Jia", "Cao Cao" }, null, null);
                panel.Accepted += dqw ?? (dqw = dqy);
                ActionManager.PerformPopUpPanel(panel);
            }

            internal void dqy(object sender3, EventArgs e3)
            {
                // The march body is cached in dqv.dkz the same way, so it is built only once.
                Action action = dqv.dkz;
                if (action == null)
                {
                    action = dqv.dkz = () =>
                    {
                        Travel campTravel = null;
                        // The lookup holds a lock on TravelList, so the search cannot overlap with
                        // any other code holding the same lock. Only the search is guarded.
                        lock (Session.Singleton.GameDataExpand.TravelList)
                        {
                            campTravel = Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(tr => tr.Generals.Contains("Cao Cao"));
                        }
                        var chenliu = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Chenliu");
                        // A CampToCity travel is built from the first travel whose generals
                        // include Cao Cao. It takes that travel's money, provender, generals and
                        // owner and heads for Chenliu at speed 18.
                        TravelManager.Start(new Travel(TravelCategory.CampToCity, TravelMode.MainLand, null, campTravel, chenliu, null, Vector2.Zero, campTravel.Money, campTravel.Provender, campTravel.GeneralDataList, "", "", "")
                        {
                            Owner = campTravel.Owner,
                            Speed = 18,
                            OnTravelArrivedEventId = "曹操军回到陈留"
                        });
                        var qiao = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Qiao");
                        // Qiao's own generals also march to Chenliu, but only if Cao Cao still
                        // owns Qiao and at least one general belongs to it. Otherwise this step is
                        // skipped.
                        if (qiao.Owner == "Cao Cao" && qiao.OwnGeneralDataList.Count > 0)
                        {
                            GameAI.StartOneTravel(qiao.OwnGeneralDataList, "Chenliu", 1000, 1000, false, dqv.eventID);
                        }
                    };
                }
                task = new SeasonTask(action);
                task.Start();
            }
        }

        private sealed class az
        {
            public List<GeneralData> genList;
            public v drh;

            /// <summary>
            /// Starts two marches in order. The current genList goes to Runan with 1000 and 1000.
            /// Then genList is overwritten with Ji Ling and Zhang Xun, who go to Xuzhou with 500
            /// and 500, so the field holds the second group afterward.
            /// </summary>
            internal void dri()
            {
                GameAI.StartOneTravel(genList, "Runan", 1000, 1000, true, drh.eventID).OnTravelArrivedEventId = "曹操军攻下汝南";
                genList = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => ge.Name == "Ji Ling" || ge.Name == "Zhang Xun").ToList();
                GameAI.StartOneTravel(genList, "Xuzhou", 500, 500, true, drh.eventID).OnTravelArrivedEventId = "袁术军纪灵部队结束";
            }
        }

        private sealed class bd
        {
            public List<GeneralData> genList;
            public v drk;

            /// <summary>
            /// Sends genList to Xuzhou with 2000 and 2000 and tags the travel with the arrival
            /// event ID set on it.
            /// </summary>
            internal void drl()
            {
                GameAI.StartOneTravel(genList, "Xuzhou", 2000, 2000, true, drk.eventID).OnTravelArrivedEventId = "曹操军攻下徐州";
            }
        }

        private sealed class bl
        {
            public string[] gens;
            public List<GeneralData> genList;
            public v drv;

            /// <summary>
            /// Predicate for Where: true when the general's name appears in gens, so gens must be
            /// assigned before the filter runs.
            /// </summary>
            internal bool drw(GeneralData ge)
            {
                return gens.Contains(ge.Name);
            }

            /// <summary>
            /// Names the current section and sends genList to Xinye with 3000 and 3000 under Liu
            /// Bei's owner and flag. It then gives Xinye to Liu Bei and, if the city already holds
            /// generals, passes their names to SetGeneralsCityData with two empty strings.
            /// </summary>
            internal void drx()
            {
                Session.Singleton.GameDataExpand.CurrentSection = "第七节 新野诸将议";
                var travel = GameAI.StartOneTravel(genList, "Xinye", 3000, 3000, true, drv.eventID);
                travel.Owner = "Liu Bei";
                travel.OwnerFlag = "Liu Bei";
                var xinye = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == "Xinye");
                xinye.Owner = "Liu Bei";
                if (xinye.GeneralDataList.Count > 0)
                {
                    GeneralManager.SetGeneralsCityData(xinye.GeneralDataList.Select(ge => ge.Name).ToArray(), "", "");
                }
            }
        }

        private sealed partial class BrothersFightAtYe
        {
            public string eventID;
            /// <summary>
            /// Each delegate field caches one handler or action the first time it is needed. In
            /// this part, duk and duj hold the scheduled and accepted handlers.
            /// </summary>
            public Action dto;
            public Action dtp;
            public Action dtq;
            public Action dtr;
            public Action dts;
            public Action dtt;
            public Action dtu;
            public EventHandler<EventArgs> dtv;
            public EventHandler<EventArgs> dtw;
            public EventHandler<EventArgs> dtx;
            public EventHandler<EventArgs> dty;
            public EventHandler<EventArgs> dtz;
            public EventHandler<EventArgs> dua;
            public EventHandler<EventArgs> dub;
            public EventHandler<EventArgs> duc;
            public EventHandler<EventArgs> dud;
            public EventHandler<EventArgs> due;
            public EventHandler<EventArgs> duf;
            public EventHandler<EventArgs> dug;
            public EventHandler<EventArgs> duh;
            public EventHandler<EventArgs> dui;
            public EventHandler<EventArgs> duj;
            public EventHandler<EventArgs> duk;
            public EventHandler dul;
            public EventHandler<EventArgs> dum;
            public EventHandler dun;
            public EventHandler<EventArgs> duo;
            public Action dup;
            public Action duq;
            public EventHandler<EventArgs> dur;
            public EventHandler<EventArgs> dus;
            public EventHandler<EventArgs> dut;
            public EventHandler duu;
            public EventHandler<EventArgs> duv;
            public EventHandler duw;
            public EventHandler<EventArgs> dux;
            public EventHandler duy;
            public EventHandler<EventArgs> duz;
            public EventHandler dva;
            public EventHandler dvb;
            public EventHandler<EventArgs> dvc;
            public EventHandler dvd;
            public EventHandler<EventArgs> dve;
            public EventHandler dvf;
            public EventHandler dvg;
            public EventHandler dvh;
            public EventHandler<EventArgs> dvi;
            public EventHandler dvj;
            public EventHandler<EventArgs> dvk;
            public EventHandler<EventArgs> dvl;
            public EventHandler dvm;
            public EventHandler<EventArgs> dvn;
            public EventHandler dvo;
            public EventHandler dvp;
            public EventHandler<EventArgs> dvq;
            public EventHandler dvr;
            public EventHandler<EventArgs> dvs;
            public EventHandler dvt;
            public EventHandler<EventArgs> dvu;
            public Action dvv;
            public EventHandler dvw;
            public EventHandler<EventArgs> dvx;
            public EventHandler dvy;
            public EventHandler<EventArgs> dvz;
            public EventHandler dwa;
            public EventHandler<EventArgs> dwb;
            public Action dwc;
            public EventHandler dwd;
            public EventHandler<EventArgs> dwe;
            public EventHandler dwf;
            public EventHandler<EventArgs> dwg;
            public EventHandler dwh;
            public EventHandler<EventArgs> dwi;
            public Action dwj;
            public EventHandler<EventArgs> dwk;
            public EventHandler<EventArgs> dwl;
            public Action dwm;
            public EventHandler<EventArgs> dwn;
            public Action dwo;
            public EventHandler<EventArgs> dwp;
            public Action dwq;
            public EventHandler<EventArgs> dwr;
            public Action dws;
            public EventHandler<EventArgs> dwt;
            public EventHandler dwu;
            public Action dwv;
            public EventHandler dww;
            public Action dwx;
            public EventHandler dwy;
            public EventHandler dwz;
            public EventHandler<EventArgs> dxa;
            public EventHandler dxb;
            public Action dxc;
            public EventHandler dxd;
            public Action dxe;
            public EventHandler dxf;
            public EventHandler<EventArgs> dxg;
            public EventHandler dxh;
            public Action dxi;
            public EventHandler dxj;
            public EventHandler dxk;
            public Action dxl;
            public Action dxm;
            public EventHandler dxn;
            public EventHandler<EventArgs> dxo;
            public EventHandler dxp;
            public EventHandler dxq;
            public EventHandler<EventArgs> dxr;
            public EventHandler dxs;
            public Action dxt;
            public EventHandler dxu;

            /// <summary>
            /// Triggers the TurboSpeed skill owned by Liu Bei, passing travel in two of the
            /// argument positions.
            /// </summary>
            internal void dxv(object sender2, EventArgs e2)
            {
                SkillPlayManager.ProcessSkill(new SkillOwner(SkillType.TurboSpeed.ToString(), "Liu Bei"), null, travel, null, travel);
            }

            /// <summary>
            /// Sets SpeedPlus1 to 20 outright instead of adding to it, so repeated calls leave it
            /// at 20.
            /// </summary>
            internal void dxy(object sender, EventArgs e)
            {
                travel.SpeedPlus1 = 20;
            }

            /// <summary>
            /// Schedules dya through the AI's SeasonEvent with SeasonEventTime 2, the same delayed
            /// hand-off dqs uses.
            /// </summary>
            internal void dxz(object sender, EventArgs e)
            {
                Session.CurrentGameAI.SeasonEvent += duk ?? (duk = dya);
                Session.CurrentGameAI.SeasonEventTime = 2f;
            }

            /// <summary>
            /// Centers the view on the city matched by the lookup, shows a one-line scene spoken by
            /// Ma Teng, and chains dyb when the panel is accepted.
            /// </summary>
            internal void dya(object sender0, EventArgs e0)
            {
                MainGameScreen.Current.SetScreenPos(Session.GameData.CityList.FirstOrDefault(u.bpg ?? (u.bpg = u.axf.cvk)).Position);
                var panel = new PopUpPanel(ShowScenePicType.BaiQiJieYing, new string[] { "西凉太守马腾，与董贼誓不两立，即刻起兵，向许昌进发！" }, new string[] { "Ma Teng" }, null, null);
                panel.Accepted += duj ?? (duj = dyb);
                ActionManager.PerformPopUpPanel(panel);
            }
        }
    }
}
