/*
 * Runs the story events triggered while a fleet moves along a travel route. With an empty area it
 * matches exact boat coordinates to show scenic dialogues and push Index one step on; with a named
 * area, progress picks the case. RiverVision cases switch travel mode, offer to enter a river, or
 * turn the fleet at route ends, and SeaVision cases show encounters and may grant a sea treasure
 * recorded in Country.AlreadySeaTreasures. For the campaign it also starts multi-panel story
 * chains on two islands through Session.CurrentGameAI.SeasonEvent, guarded by ActionManager event
 * IDs and advancing CurrentSection. Shared state lives on the Travel object (Index, MoveBack,
 * TravelMode, BoatSeaPos, Channel), the session data and MainGameScreen.Current's panels.
 */
using System;
using System.Linq;
using SeasonContracts;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.GameScreens;
using SanguoSeason.GamePanels;


namespace SanguoSeasonGame.GameManager
{
    /// <summary>
    /// 剧情管理
    /// </summary>
    public static partial class StoryManager
    {
       
        /// <summary>
        /// 激活出海路线移动的节点，显示对话，增加神奇物品相关
        /// </summary>
        /// <param name="travel"></param>
        /// <param name="area"></param>
        /// <param name="progress"></param>
        public static void ActiveTravelViewEvent(Travel travel, string area, TravelProgress progress)
        {
            // picType is the scene picture for the shared sea-vision display near the end. It
            // stays XianHeXianShi unless a southern encounter sets SouthestSea. The river-vision
            // panels name their pictures directly, so changing it there has no effect on what they
            // show.
            ShowScenePicType picType = ShowScenePicType.XianHeXianShi;

                    #region 行进到特定海域时
                    // An empty area selects the scenic stops, which are keyed only on exact boat
                    // coordinates. Any non-empty area goes to the else branch, where progress
                    // decides between the river-vision and sea-vision cases and the story chains
                    // are checked afterwards.
                    if (string.IsNullOrEmpty(area))
                    {
                        // Both coordinates must match exactly, with no tolerance, so the stop
                        // fires only on a call where BoatSeaPos equals this point. A position one
                        // unit away matches none of these branches and nothing happens.
                        if (travel.BoatSeaPos.X == 559 && travel.BoatSeaPos.Y == 1776)
                        {
                            // Each line is picked by Session.IsEnglish. The speaker array passed
                            // with it pairs with these lines by position, so the two arrays must
                            // keep the same length: two lines here, two names below.
                            string[] content_str = new string[]{
                                Session.IsEnglish ? "Magnificent rivers and mountains, like a peerless beauty, also seem to have a million bold warriors!" :
                                "此地崇山峻岭，神女屹立，气象万千，好似雄兵百万，真令人悚然动容！",
                                Session.IsEnglish ? "....Imagination is really rich!" :"……主公多虑了。"};

                            // Assigning PopUp2Panel on the current screen is what displays the
                            // dialogue. These scenic stops use this panel type without a scene
                            // picture, except the sea departure further down.
                            MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(content_str,
                                new string[] { travel.Owner, travel.BrainMan });
                            // Index moves one further step in the current direction: down when
                            // MoveBack is set, up otherwise. Travelling forward at Index 40, it
                            // becomes 41.
                            if (travel.MoveBack)
                                travel.Index--;
                            else travel.Index++;
                        }
                        else if (travel.BoatSeaPos.X == 1198 && travel.BoatSeaPos.Y == 1639)
                        {
                            string[] content_str = new string[]{
                            Session.IsEnglish ? "Boatman, here has warm wind, and a whistle came, where are we?" :
                            "船家，此处暖风拂面，笛声悠扬，炊烟袅袅，是何地界？",
                            Session.IsEnglish ? "Here is the south of the Yangtze River, there are numerous gentleman and beauty, you will love here." :
                            "此乃江南水乡，大江南北，风情人物各有不同。", 
                            Session.IsEnglish ? "英雄豪杰，文人墨客，美人如玉，全凭君之喜好。" :"英雄豪杰，文人墨客，美人如玉，全凭君之喜好。"};

                            // The owner asks, and the literal name "Traveller" is used for both
                            // replies, giving three speakers for the three lines.
                            MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(content_str,
                                new string[] { travel.Owner, "Traveller", "Traveller" });
                            if (travel.MoveBack)
                                travel.Index--;
                            else travel.Index++;
                        }
                        else if (travel.BoatSeaPos.X == 1739 && travel.BoatSeaPos.Y == 1381)
                        {
                            string[] content_str = new string[]{
                            "此地依山傍水，气象非凡，莫非已到建业城下？",
                           "正是，主公，石头城自古王气颇重。",
                           "自东汉以来，一直有应运东南之说。" };

                            // These three lines have no language choice and appear in both modes.
                            // The owner asks and the BrainMan answers twice, matching the three
                            // entries.
                            MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(content_str,
                                new string[] { travel.Owner, travel.BrainMan, travel.BrainMan });
                            if (travel.MoveBack)
                                travel.Index--;
                            else travel.Index++;
                        }
                        else if (travel.BoatSeaPos.X == 1965 && travel.BoatSeaPos.Y == 1435 && !travel.MoveBack)
                        {
                            #region 出海故事情节
                            string[] content_str = new string[]{
                            Session.IsEnglish? "Do general want to sail out to the foreign sea?" :
                            "将军可要出海远航？",
                            Session.IsEnglish? "Yeah....Do you have any suggestions?" :
                            "是啊，可有良言相告？",
                            Session.IsEnglish? "Risk and opportunity, need to do more to prepare, will find rumors of East China sea anchor, I wish you all the best!" :
                            "远航风险与机遇并存，有备犹不能无患，需多备司盘丹药。",
                            "传闻东海有定海神针，静候将军佳音。",
                            Session.IsEnglish? "Thanks a lot!" :"借你吉言！"};
                            // This stop uses PopUpPanel with the KongMingJiFeng picture instead of
                            // PopUp2Panel. Its five speaker names line up one to one with the five
                            // dialogue entries built above.
                            MainGameScreen.Current.PopUpPanel = new PopUpPanel(content_str, new string[] { "Traveller", travel.Owner, travel.Owner, "Traveller", travel.Owner },
                                ShowScenePicType.KongMingJiFeng.ToString());
                            #endregion
                            if (travel.MoveBack)
                                travel.Index--;
                            else travel.Index++;
                        }
                        else if (travel.BoatSeaPos.X == 1127 && travel.BoatSeaPos.Y == 1015)
                        {
                            #region 长江渡口剧情
                            // The array holds five entries in either language mode, because two of
                            // them are plain strings outside any conditional. That keeps it
                            // aligned with the five speaker names passed below.
                            string[] content_str = new string[]{
                            Session.IsEnglish? "Here the river rapids, the scenes, like the gods bless, the chronicles may have a legend?" :
                            "此处河流湍急，气象不凡……",
                            "似有神灵庇佑，不知历代可有传说？",
                            Session.IsEnglish? "Legend in ancient times, the water comes into a magic picture, one expert painted a map of the evolution words of sky." :
                            "上古伏羲氏时，此地浮出龙马，背负河图，伏羲依此而演成八卦。",
                            Session.IsEnglish?"Long long ago, Luoyang river rises turtles, piggyback a magic book, someone named Dayu guided the flood to the sea, then the peace reigns over the land." :
                            "大禹时，洛阳境见洛河中浮出神龟，背驮洛书。",
                            "大禹依此治水成功，遂划天下为九州。"
                            };
                            MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(content_str, new string[] { travel.Owner, travel.Owner, travel.BrainMan, travel.BrainMan, travel.BrainMan });
                            #endregion
                            if (travel.MoveBack)
                                travel.Index--;
                            else travel.Index++;
                        }
                    #endregion
                    #region 途径不同区域时
                    }else
                    {
                        #region 航道视野时，激活行驶方向
                        // RiverVision covers the river mouths, the river sources and the outer sea
                        // edges. Each case either changes TravelMode or turns the fleet by
                        // adjusting Index and MoveBack. An area not listed here falls through with
                        // no dialogue.
                        if (progress == TravelProgress.RiverVision)
                        {
                            // Both estuary cases also require travel.BoatSea. If that flag is
                            // false, reaching the estuary does nothing in this branch, and only
                            // the story checks further down can still run.
                            if (area == "EstuaryOfChangjiang" && travel.BoatSea)
                            {
                                #region 长江出海口
                                // A fleet coming down the river in BoatRiver mode is released into
                                // open sea. Its mode becomes BoatSea and a one-line report from
                                // the BrainMan is shown.
                                if (travel.TravelMode == TravelMode.BoatRiver)
                                {
                                    travel.TravelMode = TravelMode.BoatSea;
                                    // {0} is filled with the captain's display name, obtained by
                                    // passing travel.Captain to GeneralManager.ConvertGeneralName.
                                    string popUpText = string.Format(Session.IsEnglish? "Report master, our general {0} forces is out of Yangtze River Estuary, we can freely explore channel now." :
                                        "报告主公，我军{0}部队驶出长江出海口，现可以自由探索航道，双击可快速前进。", GeneralManager.ConvertGeneralName(travel.Captain));
                                    MainGameScreen.Current.PopUpPanel = new PopUpPanel(new string[] { popUpText }, new string[] { travel.BrainMan },
                                       ShowScenePicType.KongMingJiFeng.ToString());
                                    // X is moved 10 units from its current value and Y is left as
                                    // it is. The Yellow River mouth below moves both axes instead.
                                    travel.BoatSeaPos.X = travel.BoatSeaPos.X + 10;
                                }
                                else if (travel.TravelMode == TravelMode.BoatSeaCoast)
                                {
                                    string popUpText = "";
                                    string[] bottomText = null;
                                    popUpText = string.Format(Session.IsEnglish? "Report master, our general {0} forces has arrived at the Yangtze River Estuary, whether to enter the channel of the Yangtse River?" :
                                        "报告主公，我军{0}部队抵达长江出海口，是否进入长江航道？",
                                        GeneralManager.ConvertGeneralName(travel.Captain));
                                    bottomText = new string[] { "进入长江", "继续前进" };
                                    PopUpPanel panel = new PopUpPanel(new string[] { popUpText }, new string[] { travel.BrainMan },
                                    ShowScenePicType.KongMingJiFeng.ToString(), null, bottomText);
                                    if (bottomText != null)
                                    {
                                        panel.Accepted += ((sender,e)=>{
                                            // Accepting replaces the route with the
                                            // ChangJiangRiver line from Session.TravelLineList,
                                            // converted to an array for Channel.
                                            travel.Channel = Session.TravelLineList["ChangJiangRiver"].ToArray();
                                            travel.MoveBack = true;
                                            // Index is set to the summed Distance of every
                                            // segment, which is the end of the new line, and
                                            // MoveBack is set so that Index counts down from
                                            // there. Segments of 120, 300 and 80 give an Index of
                                            // 500.
                                            travel.Index = travel.Channel.Sum(ch => ch.Distance);
                                        }); 
                                        // The second button raises Cancelled, which is wired
                                        // straight to travel.MoveOnTravel. Channel, Index and
                                        // MoveBack are therefore not touched here on that choice.
                                        panel.Cancelled += travel.MoveOnTravel;
                                    }
                                    // The panel is put on screen only after both the Accepted and
                                    // the Cancelled handlers have been attached.
                                    MainGameScreen.Current.PopUpPanel = panel;
                                }
                                #endregion
                            }
                            else if (area == "EstuaryOfHuang" && travel.BoatSea)
                            {
                                #region 黄河出海口
                                // The Yellow River mouth mirrors the Yangtze case: in BoatRiver
                                // mode the fleet is switched to BoatSea and the captain's release
                                // report is shown.
                                if (travel.TravelMode == TravelMode.BoatRiver)
                                {
                                    travel.TravelMode = TravelMode.BoatSea;
                                    string popUpText = "";
                                    popUpText = string.Format(Session.IsEnglish? "Report master, our general {0} forces is out of the Yellow River sea, now can free explore the channel." :
                                        "报告主公，我军{0}部队驶出黄河出海口，现可以自由探索航道，双击可快速前进。", GeneralManager.ConvertGeneralName(travel.Captain));
                                    MainGameScreen.Current.PopUpPanel = new PopUpPanel(new string[] { popUpText }, new string[] { travel.BrainMan },
                                        ShowScenePicType.KongMingJiFeng.ToString());
                                    travel.BoatSeaPos.X = travel.BoatSeaPos.X + 10;
                                    // Besides X +10, Y is lowered by 18, so a boat at (1000, 500)
                                    // ends at (1010, 482).
                                    travel.BoatSeaPos.Y = travel.BoatSeaPos.Y - 18;
                                }
                                // This is a separate if, not else-if. It cannot also fire in the
                                // same call after the block above, because that block has just set
                                // TravelMode to BoatSea.
                                if (travel.TravelMode == TravelMode.BoatSeaCoast)
                                {
                                    string popUpText = "";
                                    string[] bottomText = null;
                                    popUpText = string.Format(Session.IsEnglish?"Report master, our general {0} arrived the Yellow River Estuary, whether to enter the the Yellow River channel?" :
                                        "报告主公，我军{0}部队抵达黄河出海口，是否进入黄河航道？",
                                        GeneralManager.ConvertGeneralName(travel.Captain));
                                    bottomText = new string[] { "进入黄河", "继续前进" };

                                    PopUpPanel panel = new PopUpPanel(new string[] { popUpText }, new string[] { travel.BrainMan },
                                     ShowScenePicType.KongMingJiFeng.ToString(), null, bottomText);
                                    if (bottomText != null)
                                    {
                                        panel.Accepted += ((sender, e) =>
                                        {
                                            // Accepting loads the YellowRiver line and places the
                                            // fleet at its summed-distance end with MoveBack set,
                                            // exactly as the Yangtze choice does.
                                            travel.Channel = Session.TravelLineList["YellowRiver"].ToArray();
                                            travel.MoveBack = true;
                                            travel.Index = travel.Channel.Sum(ch => ch.Distance);
                                        });
                                        panel.Cancelled += travel.MoveOnTravel;
                                    }
                                    MainGameScreen.Current.PopUpPanel = panel;
                                }
                                #endregion
                            }
                            else if (area == "HeadwatersOfHuanghe")
                            {
                                #region 到达黄河源头
                                // At a river source the BrainMan reports and the owner answers,
                                // over the HuShanChunXiao picture.
                                string[] content_str = new string[] { Session.IsEnglish? "Report master, here is the headwaters of the Huanghe River." :
                            "主公，我军已寻航至黄河源头。",
                            Session.IsEnglish? "Indeed majestic, majestic and grand!" :
                            "果然山川纵横，华夏源流啊！"};
                                MainGameScreen.Current.PopUpPanel = new PopUpPanel(content_str, new string[] { travel.BrainMan, travel.Owner },
                                    ShowScenePicType.HuShanChunXiao.ToString());
                                #endregion
                                // Index steps back one and MoveBack is cleared. Later steps then
                                // increment Index, which reverses the count-down direction set
                                // when the river was entered.
                                travel.Index--;
                                travel.MoveBack = false;
                            }
                            else if (area == "HeadwatersOfChangjiang")
                            {
                                #region 到达长江源头
                                string[] content_str = new string[] { Session.IsEnglish? "Report master, here is the headwaters of the Yangtze River." :
                            "主公，我军已寻航至长江源头。",
                            Session.IsEnglish? "Indeed majestic, majestic and grand!" :"果然雄伟壮观，气象万千啊！"};
                                MainGameScreen.Current.PopUpPanel = new PopUpPanel(content_str, new string[] { travel.BrainMan, travel.Owner },
                                    ShowScenePicType.HuShanChunXiao.ToString());
                                #endregion
                                // Same turnaround as at the Yellow River source: one step back,
                                // then MoveBack cleared so Index increases again.
                                travel.Index--;
                                travel.MoveBack = false;
                            }
                            else if (area == "OverseaMountain")
                            {
                                #region 到达海外无人山
                                string[] content_str = new string[] { Session.IsEnglish? "Here is the remotest corners of the globe, in legend?" :
                            "这里便是传说中的天涯海角么？",
                            Session.IsEnglish? "Er...if we continue to explore it, maybe can find a new continent, a new world!" :
                            "未必啊，主公，若不断探索下去，说不定能发现新大陆呢！",Session.IsEnglish?"Ha ha....Maybe you are right!" : "哈哈，是嘛！"};
                                MainGameScreen.Current.PopUpPanel = new PopUpPanel(content_str, new string[] { travel.Owner, travel.BrainMan, travel.Owner },
                                    ShowScenePicType.JiangShanRuHua.ToString());
                                #endregion
                                // The far mountain edge also turns the fleet the same way: Index
                                // back one, then MoveBack false.
                                travel.Index--;
                                travel.MoveBack = false;
                            }
                            else if (area == "NortheastSea")
                            {
                                #region 到达东北异国海域
                                string[] content_str = new string[] { Session.IsEnglish? "Report master, we have come to the NorthEast overseas." :
                            "主公，已经到了辽东海外了。",
                            Session.IsEnglish? "Here has some very strange things, the prophet has said the unrest will be in the northeast, is really worth worrying about!" :
                            "此地烟波诡谲，先贤尝言汉家烟尘在东北，真深可忧也！"};
                                MainGameScreen.Current.PopUpPanel = new PopUpPanel(content_str, new string[] { travel.BrainMan, travel.Owner },
                                    ShowScenePicType.KongMingJiFeng.ToString());
                                #endregion
                                // Unlike the other edges, this one sets MoveBack to true after the
                                // decrement, so the fleet keeps counting Index down from here.
                                travel.Index--;
                                travel.MoveBack = true;
                            }
                            else if (area == "SouthestSea")
                            {
                                #region 到达东南异国海域
                                // picType is assigned here, but this panel passes
                                // ShowScenePicType.SouthestSea directly. The variable is only read
                                // in the sea-vision display, which this call does not reach.
                                picType = ShowScenePicType.SouthestSea;
                                string[] content_str = new string[] { Session.IsEnglish? "Report master, we have come to the Southest Sea." :
                            "主公，已经到了南海边缘了。",
                            Session.IsEnglish? "Here has some very strange things, the prophet has said the unrest will be in the northeast, is really worth worrying about!" :
                            "天气愈加炎热……此地已是涨海，中浅而多磁石，交趾七郡贡献皆从涨海出入。前方可见，或是珊瑚洲！"};
                                MainGameScreen.Current.PopUpPanel = new PopUpPanel(content_str, new string[] { travel.BrainMan, travel.Owner },
                                    ShowScenePicType.SouthestSea.ToString());
                                #endregion
                                travel.Index--;
                                travel.MoveBack = false;
                                // Besides the turnaround, this edge is the only case that also
                                // resets TravelState, setting it to NormalSpeed.
                                travel.TravelState = TravelState.NormalSpeed;
                            }
                        }
                        #endregion
                        #region 视野海域时:历险到达某海域时
                        else if (progress == TravelProgress.SeaVision)
                        {
                            // In this branch bottomText holds the speaker names passed as the
                            // second PopUpPanel argument, not button labels as in the estuary
                            // prompts. treasureKey stays empty for encounters that give nothing.
                            string[] content_str=null;
                             string[] bottomText = null;
                             string treasureKey = "";
                            #region 到确定海区时
                            if (area == "OverseaMountainIsland")
                            {
                                #region 访问仙山岛
                                // The key is the identifier stored in AlreadySeaTreasures and
                                // handed to TreasureOwner; the trailing comment gives the item's
                                // display names.
                                treasureKey = "Gown-Phoenix";//鸾羽鹤衣|凤凰羽衣
                                content_str = new string[] { Session.IsEnglish? "Report master, we found a place of interest, is called the Oversea Mountain Island." :
                            "主公，我军发现一处名胜，名曰海外仙山岛。",
Session.IsEnglish? "Cloud cover fog wind, immortal wind up, let's go to visit the legend place!" :
                                "云遮雾缭，仙风飘飘，必是神仙住处，我等上去访之！",
                                Session.IsEnglish? "In the island's peak, we have found the World End Pot!" :
                            "于岛上山顶发现上古宝物凤凰羽衣！"
                                };
                                // Three speakers for the three lines: the BrainMan reports, the
                                // captain answers, and the BrainMan announces the find.
                                bottomText = new string[] { travel.BrainMan, travel.Captain, travel.BrainMan};
                                #endregion
                            }
                            else if (area == "RyukyuIslands")
                            {
                                #region 访问琉球岛
                                // Each island case follows the same shape: a treasure key, three
                                // lines and three matching speakers.
                                treasureKey = "Horse-Quhuang";//天骅骐骥|飞黄渠黄
                                content_str = new string[] { Session.IsEnglish? "Report master, we found a place of interet, is called RyukyuIslands." :
                            "主公，我军发现一处名胜，名曰琉球岛。",
Session.IsEnglish? "The king in this place has been China canonized, we should go to see him." :
                                "此地国王世受朝廷册封，乃中国属邦，当前往见之！",
                                Session.IsEnglish? "The king of Ryukyu Islands give us a treasure called Rosefinch!":
                            "琉球国王敬献上古宝物渠黄！"
                                };
                                bottomText = new string[] { travel.BrainMan, travel.Captain, travel.BrainMan};
                                #endregion
                            }
                            else if (area == "PenglaiIslands")
                            {
                                #region 访问蓬莱仙岛
                                treasureKey = "Fan-Void";//灵虚
                                content_str = new string[] { Session.IsEnglish? "Report master, we found a place of interet, is called Penglai Islands." :
                            "主公，我军发现一处名胜，名曰蓬莱仙岛。",
Session.IsEnglish? "It's in the legend....When I saw it today, really have a well-deserved reputation!" :
                                "传说中的神仙去处，今日一见，果然名不虚传！",
                                Session.IsEnglish? "We have found a treasure called Elder Scrolls!" :
                            "于岛上山顶发现宝物灵虚宝扇！"
                                };
                                bottomText = new string[] { travel.BrainMan, travel.Captain, travel.BrainMan};
                                #endregion
                            }
                            else if (area == "DiaoyuIslands")
                            {
                                #region 访问钓鱼岛
                                treasureKey = "Shoe-Cloud";//流云
                                content_str = new string[] { Session.IsEnglish? "Report master, we found a place of interest, is called Diaoyu Islands." :
                            "主公，我军发现一处名胜，名曰钓鱼岛。",
                            Session.IsEnglish? "It's really a good place for fishing!":
                                "噫，姜太公莫非也曾在此钓鱼？今上钩矣！",
                                Session.IsEnglish? "We have found a treasure called Diamond Tower!" :
                            "于岛上山顶发现宝物流云履！"
                                };
                                bottomText = new string[] { travel.BrainMan, travel.Captain, travel.BrainMan};
                                #endregion
                            }
                            else if (area == "YellowSeaIsland")
                            {
                                #region 访问黄海外岛
                                treasureKey = "Lance-City";//天龙破城戟
                                content_str = new string[] { Session.IsEnglish? "Report master, we found a place of interest, is called Yellow Sea Island." :
                            "主公，我军发现一处名胜，名曰黄海外岛。",
                            Session.IsEnglish? "The light shines, connecting the north and south, famous linger, will have extraordinary people!" :
                                "此处天光照耀，地接南北，名士流连，民风杂揉，必有不凡之人！",
                                Session.IsEnglish? "We have found a treasure called Godward Hammer!" :
                            "于岛上山顶发现宝物天龙破城戟！"
                                };
                                bottomText = new string[] { travel.BrainMan, travel.Captain, travel.BrainMan};
                                #endregion
                            }
                            else if (area == "YellowSeaFishingVessels")
                            {
                                #region 中原渔民船
                                // The fishing vessel sets no treasureKey, so only the two-line
                                // exchange is shown and no treasure panel follows it.
                                content_str = new string[] { Session.IsEnglish? "Oh...my friend, are you fishing?" :
                            "兄弟，打渔哪？",
                            Session.IsEnglish? "Yeah....Recently the weather is fine, all the best!" :
                            "是啊，近来风调雨顺，海宇澄清，渔歌互答，此乐何极！"
                                };
                                bottomText = new string[] { travel.Captain, "Traveller" };
                                #endregion
                            }
                            else if (area == "NortheastShip")
                            {
                                #region 东北货船
                                content_str = new string[] { Session.IsEnglish? "Far away from the Central Plains, nice to meet you, my friends!" :
                                "此地远离中原，得遇将军，幸会之至，特赠大鱼数条，请笑纳！",
                            Session.IsEnglish? "Thanks a lot!" :"多谢大伯！"
                                };
                                // "Old Man" speaks first and the captain answers; no treasure is
                                // given.
                                bottomText = new string[] { "Old Man", travel.Captain };
                                #endregion
                            }
                            else if (area == "YellowSeaShip")
                            {
                                #region 黄海货船
                                content_str = new string[] { Session.IsEnglish? "Boatman, are there many people went out to do fishing?" :
                                "船家，家乡父老出海谋生者可多？",
                            Session.IsEnglish? "Yes, general....The war continues, people become destitute and homeless, everybody has lose self-control!" :
                                "回禀将军，中原战乱不断，百姓流离失所，地老天荒，悲痛不能自己！",
                                Session.IsEnglish? "Please don't be sad, we will soon unify the land, end the war, so the peace will return!" :
                            "大伯不要难过，我等不久将一统华夏，重现太平盛世！"
                                };
                                // Three lines alternate between the captain and "Old Man", again
                                // with no treasure.
                                bottomText = new string[] { travel.Captain, "Old Man", travel.Captain };
                                #endregion
                            }
                            else if (area == "TaiwanShip")
                            {
                                #region 台湾商船
                                treasureKey = "Weapon-Golden";//如意金箍棒
                                content_str = new string[] { Session.IsEnglish? "General....In the legend, there is The East China Sea Dragon King's palace, rumors here below, why don't you go to find it out?" :
                            "将军，传闻东海龙宫就在此地下方，何不下去寻访？",
Session.IsEnglish? "Er....We need to save the world, so leave the immortal medicine to others!" :
                            "唔……孤尚有天下苍生急需拯救，求仙问药还是留予他人吧！",
                            Session.IsEnglish? "We have found a treasure called Godward Hammer!" :
                            "于岛上山顶发现宝物如意金箍棒！"
                                };
                                // A "Traveller" speaks first here, before the captain and the
                                // BrainMan; the treasure handling is the same as on the islands.
                                bottomText = new string[] { "Traveller", travel.Captain, travel.BrainMan };
                                #endregion
                            }
                            else if (area == "EastSeaCloudShip")
                            {
                                #region 东海飞云大船
                                treasureKey = "Sword-Peace";//泰阿宝剑
                                content_str = new string[] { Session.IsEnglish? "Wow, nice big ships." :
                                "哇，好大的船啊。",
                            Session.IsEnglish? "Such a big ship, we dream of it, try our best!" :
                            "如此飞云大船，不知我等何时才能拥有，诸君努力！",
                            Session.IsEnglish? "We have found a treasure called Magic brush!" :
                            "于船上发现上古宝物泰阿剑！"
                                };
                                bottomText = new string[] { travel.BrainMan, travel.Captain, travel.BrainMan };
                                #endregion
                            }
                            else if (area == "WestSeaShip")
                            {
                                #region 异国探险商船
                                // The southern encounters set picType so that the shared display
                                // uses the SouthestSea picture. This one gives no treasure.
                                picType = ShowScenePicType.SouthestSea;
                                content_str = new string[]{
                                "气候如何炎热……船家远离中原至此，可觉辛苦？",
                                "此地风轻云淡，阳光和熙，无帝王将相，亦无苛政，悠闲自在之极！",
                                "如此说来，真不知吾等在为何而战。"
                                };
                                bottomText = new string[] { travel.Captain, "Traveller", travel.BrainMan };
                                #endregion
                            }
                            else if (area == "SouthEastShip")
                            {
                                #region 异国探险舰队
                                picType = ShowScenePicType.SouthestSea;
                                // This encounter both switches the picture and grants a treasure.
                                treasureKey = "Treasure-Compass";//翠罗玄黄|定南针
                                content_str = new string[]{
                                "咦，此地竟有另一支探险船队……却不知是敌是友？",
                                "哈哈，非敌非友，吾虽身披甲胄，却藏闲云野鹤之心，防海盗也。",
                                "既是同道中人，且来饮尽这杯酒……",
                                "兄台美酒甚佳，弟且送此物以为报，待日后回中原再相见。"
                                };
                                // Four speakers for four lines, with the fixed name "Navy
                                // Commander" used twice.
                                bottomText = new string[] { travel.BrainMan, "Navy Commander", travel.Captain, "Navy Commander" };
                                #endregion
                            }
                            else if (area == "SouthEastIsland")
                            {
                                #region a异国探险岛
                                picType = ShowScenePicType.SouthestSea;
                                treasureKey = "Book-RockStar";//甘石星经
                                content_str = new string[]{                                                                      
                                "此岛秀丽非凡，前方风平浪静，然夜幕沉沉，或已至大洋的尽头，传说中的天涯海角？",
                                "未必啊，主公，据古籍记载，海的尽头，乃有新的大陆！",
                                "说的是，然所在绝远，卒不得至。风云已晦暗，然此岛深处似有霞光……",
                                "前方竟有紫竹林，难道此处乃是观音大士之所在？",
                                "在山洞中发现了失传已久的《甘石星经》。"
                                };
                                // Five lines and five speakers; "Civilian" is a fixed name, not a
                                // travel field.
                                bottomText = new string[] { travel.Captain, "Civilian", travel.BrainMan, travel.Captain, travel.BrainMan };
                                #endregion
                            }
                            else if (area == "SouthSeaEye")
                            {
                                #region a异国探险岛
                                picType = ShowScenePicType.SouthestSea;
                                treasureKey = "Book-SouthestSea";//静海南奏
                                content_str = new string[]{                                                                      
                                "南海浩瀚乎……碧波深处，丛屿星罗棋布；水天边际，犹有祖国河山。",
                                "咦，主公，此处为浅海，然底下却有一蓝色深洞。",
                                "传说此处乃大禹治水定海神针之所在，孙悟空拔去定海神针做如意金箍棒，留下此深不可测的龙洞。",
                                "也有渔民说龙洞是南海之眼，藏有南海的镇海之宝。看，海上漂浮一物……"
                                };
                                // Four lines and four speakers, three of them fixed names.
                                bottomText = new string[] { travel.Captain, "Civilian", "Traveller", "Navy Commander" };
                                #endregion
                            }
                            #endregion

                            #region 获得宝物
                            // treaPanel stays null when there is no treasure. It is only used
                            // inside the AfterExiting handler below, which is attached under the
                            // same treasureKey check.
                            TreasurePanel treaPanel = null;
                            if (!string.IsNullOrEmpty(treasureKey))
                            {
                                // One TreasureOwner is built from the key and serves both the
                                // treasure panel and, on a first find, the country's holdings.
                                TreasureOwner treasureOwner = new TreasureOwner(treasureKey, 1, 0);

                                // The item is presented by the BrainMan, or by "Civilian" when
                                // BrainMan is null or empty.
                                treaPanel= new TreasurePanel(treasureOwner, string.IsNullOrEmpty(travel.BrainMan) ? "Civilian" : travel.BrainMan, 
                                     "主公，此物相当了得，甚为有用！");

                                // Keys already taken are kept as one comma-joined string. It is
                                // passed through NullToString before Contains searches it for this
                                // key.
                                if (Session.Singleton.GameDataExpand.Country.AlreadySeaTreasures.NullToString().Contains(treasureKey))
                                {
                                    // On a repeat find the dialogue gains a closing line declining
                                    // the item, and the captain is appended to the speakers. Both
                                    // arrays keep equal length, for example three becoming four.
                                    content_str = content_str.Concat(new string[] { "我军已取过此宝物，贪多恐有违天道，还是罢了！" }).ToArray();
                                    bottomText = bottomText.Concat(new string[] { travel.Captain }).ToArray();
                                }
                                else
                                {
                                    //已有宝藏
                                    if (string.IsNullOrEmpty(Session.Singleton.GameDataExpand.Country.AlreadySeaTreasures))
                                        Session.Singleton.GameDataExpand.Country.AlreadySeaTreasures = treasureKey;
                                    else Session.Singleton.GameDataExpand.Country.AlreadySeaTreasures += ", " + treasureKey;
                                    //添加神物品
                                    Session.Singleton.GameDataExpand.Country.AddTreasureOwner(treasureOwner);
                                }
                            }
                            #endregion
                            #region 显示
                            // The encounter is shown with picType, which is XianHeXianShi by
                            // default and SouthestSea for the southern encounters. bottomText
                            // supplies the speakers.
                            MainGameScreen.Current.PopUpPanel = new PopUpPanel(content_str, bottomText, picType.ToString());
                            // The treasure panel is chained to AfterExiting of the dialogue just
                            // assigned, so it appears only once that dialogue closes. The check
                            // depends only on treasureKey being set.
                            if (!string.IsNullOrEmpty(treasureKey))
                            {
                                MainGameScreen.Current.PopUpPanel.AfterExiting += ((sender, e) =>
                                {
                                    // The main content view switches to ViewTreasure, and the
                                    // panel's entryTime and tranTime are set to 0 and 1.5 before
                                    // it is shown.
                                    MainGameScreen.Current.MainContentView = MainContentView.ViewTreasure;
                                    treaPanel.entryTime = 0f;
                                    treaPanel.tranTime = 1.5f;
                                    // OnExit undoes the switch: it clears treasurePanel and
                                    // returns the content view to None.
                                    treaPanel.OnExit += ((sender0, e0) =>
                                    {
                                        MainGameScreen.Current.treasurePanel = null;
                                        MainGameScreen.Current.MainContentView = MainContentView.None;
                                    });
                                    // treasurePanel is assigned last, after its OnExit handler is
                                    // attached.
                                    MainGameScreen.Current.treasurePanel = treaPanel;
                                });
                            }
                            #endregion
                        }
                        #endregion

                        #region 仙山岛相关
                        // This block sits outside the progress checks, so it runs for any progress
                        // value once area is non-empty. The mountain-island chain requires the
                        // GeneralCampaign game type.
                        if (Session.Singleton.GameDataExpand.GameType == GameType.GeneralCampaign
                            && area == "OverseaMountainIsland")
                        {
                            //访问仙山
                            if (Session.Singleton.GameDataExpand.CurrentSection == "第四节 寻访三神山")
                            {
                                // The event key gates the chain: once ActionManager reports it as
                                // recorded, later arrivals skip the chain entirely.
                                string area_event_key = "三神山求扭转乾坤之法";
                                if (!ActionManager.AlreadyEventID(area_event_key))
                                {
                                    #region 寻山
                                    // The ID is recorded before anything is shown, so an arrival
                                    // while the chain is still queued does not queue it a second
                                    // time.
                                    ActionManager.AddEventID(area_event_key);
                                    //访问三神山
                                    Session.CurrentGameAI.SeasonEvent += ((sender0, e0) =>
                                    {
                                        // Each step uses the same pattern: a SeasonEvent handler
                                        // builds a panel, its AfterExiting handler subscribes the
                                        // next step and sets SeasonEventTime, and then the panel
                                        // is assigned to the screen. Speakers are fixed campaign
                                        // names, not travel fields.
                                        PopUpPanel panel1 = new PopUpPanel(new string[]{
                                            "此山壁上刻有“海外仙山”四字，想必这便是传说中的三神山了，却不知神仙在哪呢？",
                                            "孔子曾言敬鬼神而远之……神仙之事，主公真以为有么？",
                                            "未知也，然当信世间有大贤，其必有出神入化之术，穷尽自然之理。",
                                            "……此岛不大，不如沿岛绕行一圈，细细寻找吧！"
                                        }, new string[]{"Liu Bei","Zhuge Liang","Liu Bei","Pang Tong"
                                        }, ShowScenePicType.JiangShanRuHua.ToString());

                                        // The next step is subscribed only when panel1 closes, so
                                        // the panels appear in strict order.
                                        panel1.AfterExiting += ((sender1, e1) =>
                                        {
                                            Session.CurrentGameAI.SeasonEvent += ((sender2, e2) =>
                                            {
                                                // Eight lines and eight speakers; "Corydon" is the
                                                // name used for the boy at the hut.
                                                PopUpPanel panel2 = new PopUpPanel(new string[]{
                                                    "咦，主公，前方竟有一小木屋。",
                                                    "哦，前去看看！",
                                                    "……山下有一童子。",
                                                    "这位仙童，你家主人可在？",
                                                    "我家师傅上山采药去了，不知贵客从何而来？",
                                                    "从夷洲往西会稽而来，你师傅在山中何处，何时回来？",
                                                    "只在此山中，云深不知处……",
                                                    "既如此，我等不妨沿山路上去寻访吧！"
                                                },
                                                new string[]{"Xu Shu","Liu Bei","Zhuge Liang","Liu Bei","Corydon","Liu Bei","Corydon","Liu Bei"
                                                }, ShowScenePicType.ErTongFangNiu.ToString());

                                                // Closing panel2 queues panel3 the same way.
                                                panel2.AfterExiting += ((sender3, e3) =>
                                                {
                                                    Session.CurrentGameAI.SeasonEvent += ((sender4, e4) =>
                                                    {
                                                        // Thirteen lines alternate between "Virtual Purple
                                                        // Lord" and "Liu Bei", with thirteen names to match.
                                                        PopUpPanel panel3 = new PopUpPanel(new string[]{
                                                            "呵呵……前方可是刘玄德刘使君？",
                                                            "咦……这位老先生如何知吾姓名？",
                                                            "从此处往向下望，有大船停靠……蓬莱仙翁曾与吾谈论天下大事，观君气宇不凡，可知也。",
                                                            "……果是高人哪！",
                                                            "观几位皆是乱世之奇才，治世之能臣，不知使君缘何冒大险而出航海外？",
                                                            "今汉室倾颓，奸臣当道，备欲伸大义於天下，复兴汉室，光复中原，特来寻求扭转乾坤之法。",
                                                            "……人间之世势变换，早已由上古大贤一一算定，岂可更改？此事恐不可行，徒费心力罢了。",
                                                            "世间既有得道之人，则当担当起人世兴衰，救民於水火之中，岂可空老山林，坐守荒凉？还请老先生不吝指教。",
                                                            "呵呵……也罢，帮忙亦可，然需答应一个条件。",
                                                            "定无不允，请先生言之。",
                                                            "待神州平定之後第五年，请玄德再携两三谋士前来此间居住，满八年再归，不知可否？",
                                                            "寻道访仙亦是备之夙愿，此备求之不得也！",
                                                            "好……好……且待老夫算来……"
                                                        }
                                                        ,new string[]{"Virtual Purple Lord","Liu Bei","Virtual Purple Lord","Liu Bei", "Virtual Purple Lord"
                                                        ,"Liu Bei", "Virtual Purple Lord","Liu Bei","Virtual Purple Lord"
                                                        ,"Liu Bei","Virtual Purple Lord","Liu Bei","Virtual Purple Lord"}, ShowScenePicType.XianHeXianShi.ToString());

                                                        // Closing panel3 queues panel4.
                                                        panel3.AfterExiting += ((sender5, e5) =>
                                                        {
                                                            Session.CurrentGameAI.SeasonEvent += ((sender6, e6) =>
                                                            {
                                                                // Ten lines with ten speakers, including single
                                                                // lines for "Zhuge Liang" and "Pang Tong".
                                                                PopUpPanel panel4 = new PopUpPanel(new string[]{
                                                                    "蓬莱仙山上有几位高人，山顶上大树之下，常有两人弈棋，一人向南，一人向北。",
                                                                    "此乃仙酒一瓶及仙果若干，吾先赠送於你。汝可乘其弈兴浓时，将酒与果跑进之。待其饮食毕，汝可告求扭转乾坤之法。",
                                                                    "……传言渤海之中有蓬莱仙山，经仙人指点，真令备等眼界顿开啊。",
                                                                    "呵呵，世间是否果有仙人，老夫亦未能确信。战国之末，邹衍之门徒漂行海外，吾乃其人之後也。",
                                                                    "那，不知蓬莱仙山上之高人亦是何来历？",
                                                                    "前所言二人弈棋，向北者，南斗也，向南者，北斗也。",
                                                                    "吾闻北斗九星，何止一人？",
                                                                    "散而为九，合而为一也。北斗注死，南斗注生。此二老先生深通奇门遁甲之术，有定鼎乾坤之物。",
                                                                    "如此则足矣，备等先请告辞。待平定天下之後，再来求访先生，真不枉此生也！",
                                                                    "呵呵，好说，好说……"
                                                                }
                                                                ,new string[]{"Virtual Purple Lord","Virtual Purple Lord","Liu Bei","Virtual Purple Lord","Zhuge Liang"
                                                                ,"Virtual Purple Lord","Pang Tong","Virtual Purple Lord","Liu Bei","Virtual Purple Lord"}, 
                                                                ShowScenePicType.XianRenDuiYi.ToString());
                                                                // Closing panel4 queues panel5.
                                                                panel4.AfterExiting += ((sender7, e7) =>
                                                                {
                                                                    Session.CurrentGameAI.SeasonEvent += ((sender8, e8) =>
                                                                    {
                                                                        // Five lines and five speakers, over the
                                                                        // JiangShanRuHua picture.
                                                                        PopUpPanel panel5 = new PopUpPanel(new string[]{
                                                                            "主公，吾等现当去哪？直奔蓬莱还是先回夷洲休整？",
                                                                            "……诸位以为如何？",
                                                                            "海外仙山岛老先生有赠大量水果干粮，吃喝不愁……现今东南风之盛，不如乘风直往蓬莱？",
                                                                            "也好，扬帆直往蓬莱！",
                                                                            "传说中，蓬莱仙山，在华夏北方海域，岛上多是亭台楼阁。"
                                                                        }
                                                                        ,new string[]{"Xu Shu","Liu Bei","Zhuge Liang","Liu Bei", "Zhuge Liang"}, 
                                                                        ShowScenePicType.JiangShanRuHua.ToString());
                                                                        // Closing panel5 queues panel6, the last panel of
                                                                        // this chain.
                                                                        panel5.AfterExiting += ((sender9, e9) =>
                                                                        {
                                                                            Session.CurrentGameAI.SeasonEvent += ((sender10, e10) =>
                                                                            {
                                                                                // Three lines and three speakers, over the
                                                                                // XianHeXianShi picture.
                                                                                PopUpPanel panel6 = new PopUpPanel(new string[]{
                                                                                    "……此去蓬莱无多路，不知玄德平安否？",
                                                                                    "师傅，蓬莱仙山在北方……今有东南季风相助，温润平和，可不为玄德担心也。",
                                                                                    "嗯……童子所言甚是！"
                                                                                }
                                                                                ,new string[]{"Virtual Purple Lord","Corydon","Virtual Purple Lord"}, 
                                                                                ShowScenePicType.XianHeXianShi.ToString());
                                                                                panel6.AfterExiting += ((sender11, e11) =>
                                                                                {
                                                                                    // Closing the last panel moves CurrentSection to the
                                                                                    // fifth section. That text is exactly what the
                                                                                    // Penglai branch below tests, so the next chain
                                                                                    // becomes reachable only after this one finishes.
                                                                                    Session.Singleton.GameDataExpand.CurrentSection = "第五节 寻访蓬莱山";
                                                                                });
                                                                                MainGameScreen.Current.PopUpPanel = panel6;
                                                                            });
                                                                            // The delays set along this chain are 3, 2, 2, 2, 5
                                                                            // and 3, in the order the panels appear.
                                                                            Session.CurrentGameAI.SeasonEventTime = 3f;
                                                                        });
                                                                        MainGameScreen.Current.PopUpPanel = panel5;
                                                                    });
                                                                    Session.CurrentGameAI.SeasonEventTime = 5f;
                                                                });
                                                                MainGameScreen.Current.PopUpPanel = panel4;
                                                            });
                                                            Session.CurrentGameAI.SeasonEventTime = 2f;
                                                        });
                                                        MainGameScreen.Current.PopUpPanel = panel3;
                                                    });
                                                    Session.CurrentGameAI.SeasonEventTime = 2f;
                                                });
                                                MainGameScreen.Current.PopUpPanel = panel2;
                                            });
                                            Session.CurrentGameAI.SeasonEventTime = 2f;
                                        });
                                        MainGameScreen.Current.PopUpPanel = panel1;
                                    });
                                    // The first step is queued with a SeasonEventTime of 3, set
                                    // right after its handler is subscribed.
                                    Session.CurrentGameAI.SeasonEventTime = 3f;
                                    #endregion
                                }
                            }
                        }
                        else if (area == "PenglaiIslands" && Session.Singleton.GameDataExpand.CurrentSection == "第五节 寻访蓬莱山")
                        {
                            // A separate event key gates this chain, so it can run after the first
                            // chain has recorded its own key.
                            string area_event_key = "蓬莱仙岛求扭转乾坤之物";
                            if (!ActionManager.AlreadyEventID(area_event_key))
                            {
                                #region 寻山
                                // As above, the ID is recorded before the chain is queued.
                                ActionManager.AddEventID(area_event_key);
                                //访问三神山
                                Session.CurrentGameAI.SeasonEvent += ((sender0, e0) =>
                                {
                                    // Four lines, four speakers.
                                    PopUpPanel panel1 = new PopUpPanel(new string[]{
                                        "主公，想必这就是传说中的蓬莱仙山了。",
                                        "蓬莱仙山离陆地并不算远，传说凡夫俗子登此山，见识与一般山并无不同。若有大德大贤之人，方可见得非凡之景。",
                                        "吾等俱是世之奇才，又兼有美酒仙果，定可访得高人。",
                                        "哈哈，主公所言极是，现不如弃舟登岸，爬往山顶。"
                                    },new string[]{"Zhuge Liang","Pang Tong","Liu Bei","Xu Shu"}
                                    , ShowScenePicType.JiangShanRuHua.ToString());
                                    // Closing panel1 queues panel2.
                                    panel1.AfterExiting += ((sender1, e1) =>
                                    {
                                        Session.CurrentGameAI.SeasonEvent += ((sender2, e2) =>
                                        {
                                            // Two lines, two speakers, over the XianRenDuiYi
                                            // picture.
                                            PopUpPanel panel2 = new PopUpPanel(new string[]{
                                                "主公，前方大松树下，果有两人鹤发童颜，正弈棋呢！",
                                                "嘘……我等且小声说话。且待我扮成仆人模样，进献美酒与仙果。"
                                            },new string[]{"Xu Shu","Liu Bei"}
                                            , ShowScenePicType.XianRenDuiYi.ToString());
                                            // Closing panel2 queues the long exchange in panel3.
                                            panel2.AfterExiting += ((sender3, e3) =>
                                            {
                                                Session.CurrentGameAI.SeasonEvent += ((sender4, e4) =>
                                                {
                                                    // Sixteen lines with sixteen speakers spread across
                                                    // the two star lords and Liu Bei; the names must
                                                    // stay in the same order as the lines.
                                                    PopUpPanel panel3 = new PopUpPanel(new string[]{
                                                        "咦？今日之美酒味道甘美异常，却又似曾相识。",
                                                        "是啊，此仙果似乎是海外仙山所产，难道是那老家伙来了……咦，汝乃何人？",
                                                        "在下刘备刘玄德，蒙海外仙山老先生所荐，来此仙境求教世间大道。",
                                                        "……哦，原来如此……玄德乃世间之英雄，来此清幽之地，所求何道？",
                                                        "今世间兵纷不止，百姓生灵途炭……备欲兴复汉室，平定北方，然力有未逮，故来海外寻求平世之道。",
                                                        "……汉室不可兴，已明矣！玄德有众贤士辅佐，足可称霸一方，亦不枉此生矣。何必非要统一天下？",
                                                        "地方割据为乱世之根源……为王者当敬天保民。今曹操所行，悖於天道，备身为汉室後裔，当匡扶正道。",
                                                        "孟子尝言：民为贵，社稷次之，君为轻。天下乃人人之天下，非一家一姓之天下，何必非姓刘？",
                                                        "此事却未曾深思……请先生不吝赐教。",
                                                        "唉……也罢，感君之意诚，可授汝此《上古卷轴》……",
                                                        "此书共分天、地、人三卷，分讲上古时期圣贤治世之法，有农桑、器物、典章、选举、教化等等。",
                                                        "如何运用，用到何等程度，且看汝等众人之造化了。",
                                                        "那是自然，备必将此书用於造福百姓，不步张角等人後尘……",
                                                        "……",
                                                        "还有一事，帝乃神号，非凡人可用……汝若平定天下，不可再称此号，甚至可不称王。须遵循古礼。",
                                                        "在下谨记於心……"
                                                    },new string[]{"South Star Lord","North Star Lord","Liu Bei",
                                                    "North Star Lord","Liu Bei","North Star Lord","Liu Bei",
                                                    "South Star Lord", "Liu Bei", "North Star Lord", "North Star Lord", 
                                                    "North Star Lord", "Liu Bei","South Star Lord", "North Star Lord", "Liu Bei"}
                                                    , ShowScenePicType.XianRenDuiYi.ToString());
                                                    // Closing panel3 queues panel4.
                                                    panel3.AfterExiting += ((sender5, e5) =>
                                                    {
                                                        Session.CurrentGameAI.SeasonEvent += ((sender6, e6) =>
                                                        {
                                                            // Three lines, three speakers.
                                                            PopUpPanel panel4 = new PopUpPanel(new string[]{
                                                                "主公，今已访求得大道及治世之术，当速回会稽，不然曹兵南下，恐难持久。",
                                                                "是啊……不过吾等是否当先回夷洲，求得诸葛直与卫温等原吴将之助？",
                                                                "时间不等人哪，在海外漂了那么久，该回去了……速速扬帆起航，返回夷洲！"
                                                            },new string[]{"Pang Tong","Zhuge Liang","Liu Bei"}
                                                            , ShowScenePicType.JiangShanRuHua.ToString());
                                                            panel4.AfterExiting += ((sender7, e7) =>
                                                            {
                                                                // Closing the final panel moves CurrentSection to
                                                                // the sixth section. The Penglai branch stops
                                                                // matching after that, because it requires the fifth
                                                                // section.
                                                                Session.Singleton.GameDataExpand.CurrentSection = "第六节 回归夷洲议";
                                                            });
                                                            MainGameScreen.Current.PopUpPanel = panel4;
                                                        });
                                                        // The delays along this chain are 3, 3, 3 and 5, in
                                                        // the order the panels appear.
                                                        Session.CurrentGameAI.SeasonEventTime = 5f;
                                                    });
                                                    MainGameScreen.Current.PopUpPanel = panel3;
                                                });
                                                Session.CurrentGameAI.SeasonEventTime = 3f;
                                            });
                                            MainGameScreen.Current.PopUpPanel = panel2;
                                        });
                                        Session.CurrentGameAI.SeasonEventTime = 3f;
                                    });
                                    MainGameScreen.Current.PopUpPanel = panel1;
                                });
                                // The first step of this chain is queued with a SeasonEventTime of
                                // 3.
                                Session.CurrentGameAI.SeasonEventTime = 3f;
                                #endregion
                            }
                        }
                        #endregion
                    }
                    #endregion         
        }

    }
}
