/*
 * Renders the battle-selection screen and its scenario-market pages each frame, drawing one of
 * several mutually exclusive views picked from the boolean mode fields. The branches are tested in
 * a fixed priority: market list, one market item, publish picker, publish editor, battle
 * selection, and finally the battle detail or create/edit view. Only the first true flag is drawn.
 * Most branches read shared state that other code fills in, such as the server market listing, the
 * selected item, the loaded detail, paging counters and the marketMessage status string. Status
 * strings are mapped to on-screen text. Overlay panels and DrawAfter always run last, so they
 * appear above whichever view was drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GamePanels;
using SanguoSeason.Tools;
using SeasonContracts;
using System;
using System.Linq;

namespace SanguoSeason.GameScreens
{
    partial class BattleGameScreen : MenuBaseScreen
    {
        public override void Draw()
        {
            // The base screen is drawn first, so everything below is layered over the common menu
            // background.
            base.Draw();           
            
            // Market list view: this shows the filter buttons, search box, a paged grid of
            // scenarios from the server, and paging buttons.
            if (marketList)
            {
                btMarketNew.Draw();
                btMarketHot.Draw();
                btMarketFree.Draw();
                btMarketPublish.Draw();

                CacheManager.DrawString(LightAncient, "最新", btMarketNew.Position + new Vector2(47,3), Color.Black);
                CacheManager.DrawString(LightAncient, "热门", btMarketHot.Position + new Vector2(47, 3), Color.Black);
                CacheManager.DrawString(LightAncient, "免费", btMarketFree.Position + new Vector2(47, 3), Color.Black);
                tbSearch.Draw();
                btSearch.Draw();
                // This draws a 710×4 separator bar 55 pixels below the official tab button. The
                // same bar is repeated in the publish and battle-selection views so the layouts
                // line up.
                CacheManager.Draw("MainMenu\\BlackDot", new Rectangle(Convert.ToInt32(btOfficial.Position.X), Convert.ToInt32(btOfficial.Position.Y + 55), 710, 4), Color.White);
                // Enable is set again on every frame. The publish button is re-enabled here and
                // disabled in the message branch, so its state always follows whether
                // marketMessage is empty.
                btMarketPublish.Enable = true;

                if (string.IsNullOrEmpty(marketMessage))
                {
                    // Only the current page of buttons is drawn, but numbering uses the full list
                    // below. If the paged list is empty, a single "market is empty" line is drawn
                    // instead of a grid.
                    var sList = btMarketSelectListPaged;
                    if (sList.Count == 0)
                    {
                        CacheManager.DrawString(LightAncient, "当前『剧本市场』为空。", btOfficial.Position + new Vector2(0, 100), Color.Black);
                    }
                    else
                    {
                        sList.ForEach(bt =>
                        {
                            bt.Draw();
                            // The label is the button's 1-based position in the full list, not in
                            // the page, so numbering continues across pages. For example, the
                            // first button of a page starting at index 8 shows "9". If the button
                            // were not in the full list, IndexOf would give -1 and the label would
                            // be "0".
                            int bI = btMarketSelectList.IndexOf(bt);
                            CacheManager.DrawString(LightAncient, (bI + 1).ToString(), bt.Position + new Vector2(-22, 13), SeasonColor.DarkRed);
                            CacheManager.Draw("MainMenu\\Fire", bt.Position + new Vector2(36, 8), Color.White);
                            // ds is the locally downloaded copy and fi is the server entry, both
                            // matched by English ID. Which ones exist decides the caption: both
                            // present gives an ownership or update line, only the server entry
                            // gives author and description, and only the local copy gives no
                            // caption.
                            GameDataExpandLite ds = SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(ex => { return ex.English == bt.ID; });
                            GameDataExpandLite fi = serverMarket.ExpandList.FirstOrDefault(ex => { return ex.English == bt.ID; });

                            if (ds != null && fi != null)
                            {
                                string con = "";
                                // Versions are compared only for equality. Any difference,
                                // including a local version newer than the server's, is shown in
                                // blue as an available update with the server version.
                                if (ds.Version == fi.Version)
                                {
                                    con = "已拥有：" + fi.Version;
                                }
                                else
                                {
                                    con = "可供更新：" + fi.Version;
                                }
                                CacheManager.DrawString(LightAncient, con, bt.Position + new Vector2(7, 55), Color.Blue, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                            }
                            else if (fi != null)
                            {
                                // A null author falls back to the anonymous name. Author and
                                // description are joined, then shortened with WordsSubString(…,
                                // 14, 2) so they fit under the button at 0.8 scale.
                                string desc = fi.UserName.NullToString("无名氏") + " " + fi.Desc;
                                desc = WordTools.WordsSubString(desc, 14, 2);
                                CacheManager.DrawString(LightAncient, desc, bt.Position + new Vector2(7, 55), Color.Black, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                            }
                        });
                    }
                }
                else
                {
                    string mess = "";
                    btMarketPublish.Enable = false;
                    // Only the exact value "Loading" shows the loading text. Any other non-empty
                    // marketMessage in this view is shown as a network failure.
                    if (marketMessage == "Loading")
                    {
                        mess = "剧本联网加载中，请稍候……";
                    }
                    else
                    {
                        mess = "剧本加载失败，请检查网络……";
                    }
                    CacheManager.DrawString(LightAncient, mess, btOfficial.Position + new Vector2(0, 100), Color.Black);
                }
                btPre.Draw();
                btNext.Draw();
            }
            else if (marketOne)
            {
                // Single market item view: this shows the content panel, title, cover thumbnail,
                // version, price, size, author, four tab buttons, and the download and delete
                // actions.
                CacheManager.Draw("MainGame\\ContentPanel", btMarketBasic.Position + new Vector2(0,45), Color.White);
                CacheManager.DrawString(LightAncient, serverExpandLite.Title.NullToString("未命名"), posXing + new Vector2(0, -115), SeasonColor.DarkRed);
                // posPicRound is declared here because the enlarged-cover overlay further down
                // reuses it.
                Vector2 posPicRound = posXing + new Vector2(3, -75);
                // The frame uses the same scale pair as non-"GameDataExpand" pictures, so those
                // covers fit the frame exactly. Pictures whose key starts with "GameDataExpand"
                // are drawn at a flat 0.5 scale and with the final flag set to true instead.
                CacheManager.Draw("MainMenu\\BattlePictureRound", "BattlePictureRound", posPicRound, Color.White, new Vector2(216f / 572f, 0.45283019f));
                if (serverExpandLite != null && !string.IsNullOrEmpty(serverExpandLite.Picture))
                {
                    if (serverExpandLite.Picture.StartsWith("GameDataExpand"))
                    {
                        CacheManager.DrawAvatar(serverExpandLite.Picture, posPicRound + new Vector2(1, 1), Color.White, new Vector2(0.5f, 0.5f), null, true);
                    }
                    else
                    {
                        CacheManager.DrawAvatar(serverExpandLite.Picture, posPicRound + new Vector2(1, 1), Color.White, new Vector2(216f / 572f, 0.45283019f), null, false);
                    }
                }

                CacheManager.DrawString(LightAncient, "版本：" + serverExpandLite.Version.NullToString(), posXing + new Vector2(0, 60), Color.Black, 0.0f, new Vector2(), 1.0f, SpriteEffects.None, 0.0f);
                // An empty Money string is shown as free. Otherwise the amount is suffixed with
                // the silver unit, for example "30" becomes "30白银".
                CacheManager.DrawString(LightAncient, "价格：" + (string.IsNullOrEmpty(serverExpandLite.Money) ? "免费" : serverExpandLite.Money + "白银"), posXing + new Vector2(0, 95), Color.Black, 0.0f, new Vector2(), 1.0f, SpriteEffects.None, 0.0f);
                CacheManager.DrawString(LightAncient, "大小：" + serverExpandLite.DataFileLite.ExtendLength + "K", posXing + new Vector2(0, 130), Color.Black, 0.0f, new Vector2(), 1.0f, SpriteEffects.None, 0.0f);
                CacheManager.DrawString(LightAncient, "作者：" + serverExpandLite.UserName.NullToString("无名氏"), posXing + new Vector2(0, 165), Color.Black, 0.0f, new Vector2(), 1.0f, SpriteEffects.None, 0.0f);
                btOnePlus.Draw();
                btOneMinus.Draw();
                btMarketBasic.Draw();
                btMarketArea.Draw();
                btMarketGenerals.Draw();
                btMarketComments.Draw();

                // The four tabs are checked in order: basic, area, generals, comments. Only the
                // first selected one draws its body, and if none is selected only the common parts
                // are drawn.
                if (btMarketBasic.Selected)//基础
                {
                    // The basic tab shows year/month and download count on one line, then the
                    // description wrapped at 18 characters per line with SplitLineString. A null
                    // description falls back to the placeholder text.
                    string basic = "时间：" + serverExpandLite.Year + "年" + serverExpandLite.Month + "月" + "         " + "下载量：" + serverExpandLite.Downloads;
                    CacheManager.DrawString(LightAncient, basic, btMarketBasic.Position + new Vector2(38, 72), Color.Black);
                    CacheManager.DrawString(LightAncient, WordTools.SplitLineString(serverExpandLite.Desc.NullToString("暂无描述"), 18), btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                }
                else if (btMarketArea.Selected)//信息
                {
                    // The area, generals and comments tabs share the same gate. An empty Detail
                    // means there are no details. A non-empty expandDetailMes means loading
                    // failed. marketOneDetailReady together with a non-null expandDetail means the
                    // content can be drawn. Anything else shows the loading text.
                    if(!string.IsNullOrEmpty(serverExpandLite.Detail))
                    {
                        if(!string.IsNullOrEmpty(expandDetailMes))
                        {
                            CacheManager.DrawString(LightAncient, "加载出错……", btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                        }
                        else if (marketOneDetailReady && expandDetail != null)
                        {
                            Vector2 scPos = btMarketBasic.Position + new Vector2(2, 48);
                            int i = 0;
                            // The map preview is drawn at scale 1 before the city markers, so the
                            // markers appear on top of it.
                            CacheManager.Draw("MainMenu\\MapPreview", "MapPreview", scPos, Color.White, new Vector2(2048.0f / 2048.0f, 2048.0f / 2048.0f));
                            // Every city in the session's base game data is visited. A marker is
                            // drawn only when the scenario's CityDatas has an entry with the same
                            // ID and that entry's Desc matches a country ID in Countries.
                            for (; i < Session.GameData.CityList.Count; i++)//全部绘制
                            {
                                City city = Session.GameData.CityList[i];
                                DetailItem cdItem = expandDetail.CityDatas.FirstOrDefault(ci => { return ci.ID == city.English; });
                                if (cdItem != null)
                                {
                                    //城市颜色等同势力色彩 
                                    DetailItem conItem = expandDetail.Countries.FirstOrDefault(co => { return co.ID == cdItem.Desc; });
                                    if (conItem != null)
                                    {
                                        // World coordinates are shrunk onto the preview by
                                        // dividing X by 6.43 and Y by 12.12, then nudged up-left
                                        // by 4 and 5 pixels. For example, a city at (643, 1212)
                                        // lands at scPos + (96, 95). The country's Desc is the
                                        // second argument to the draw call.
                                        CacheManager.Draw("MainGame\\HeroGrid-Normal", conItem.Desc, new Vector2((float)(city.Position.X / 6.43 - 4), (float)(city.Position.Y / 12.12 - 5)) + scPos, Color.White);
                                    }
                                }
                            }
                            CacheManager.DrawString(LightAncient, "主要势力", btMarketBasic.Position + new Vector2(405, 55), Color.Black);
                            // The legend lists at most the first six countries, in 40-pixel rows.
                            // Names are cut with WordsSubString(name, 4, 1) to fit beside the
                            // swatch.
                            for (int j = 0; j < expandDetail.Countries.Count && j < 6; j++)
                            {
                                DetailItem conItem = expandDetail.Countries[j];
                                CacheManager.Draw("MainGame\\HeroGrid-Border", conItem.Desc, btMarketBasic.Position + new Vector2(395, 88 + j * 40), Color.White);
                                CacheManager.DrawString(LightAncient, WordTools.WordsSubString(conItem.Name, 4, 1), btMarketBasic.Position + new Vector2(425, 90 + j * 40), Color.Black);
                            }
                        }
                        else
                        {
                            CacheManager.DrawString(LightAncient, "详细资料加载中……", btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                        }
                    }
                    else
                    {
                        CacheManager.DrawString(LightAncient, "暂无详情", btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                    }
                }
                else if (btMarketGenerals.Selected)//武将
                {
                    if (!string.IsNullOrEmpty(serverExpandLite.Detail))
                    {
                        if (!string.IsNullOrEmpty(expandDetailMes))
                        {
                            CacheManager.DrawString(LightAncient, "加载出错……", btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                        }
                        else if (marketOneDetailReady && expandDetail != null)
                        {
                            // GetPageList receives pageIndex as a string and a page size of 6, and
                            // writes pageCount and page back through ref. Drawing this tab
                            // therefore also updates the paging state shared with btPre/btNext.
                            var generalPageList = expandDetail.Generals.GetPageList(pageIndex.ToString(), 6, ref pageCount, ref page);
                            Vector2 tPos = btMarketBasic.Position + new Vector2(22, 38 + 19);
                            // Rows are 43 pixels apart. Each avatar is drawn 7 pixels above its
                            // text row at 0.43 scale so it lines up with the name.
                            const int sW = 43;
                            int x = 0;
                            foreach (var general in generalPageList)
                            {
                                // IDs starting with "Custom" are drawn with an empty avatar ID
                                // instead of their own ID.
                                if (general.ID.StartsWith("Custom"))
                                {
                                    CacheManager.DrawGeneralAvatar("", tPos + new Vector2(0, -7 + sW * x), 1, 0.43f);
                                }
                                else
                                {
                                    CacheManager.DrawGeneralAvatar(general.ID, tPos + new Vector2(0, -7 + sW * x), 1, 0.43f);
                                }
                                CacheManager.DrawString(LightAncient, general.Name, tPos + new Vector2(65, 0 + sW * x), Color.Black);
                                //配属
                                var cdi = expandDetail.CityDatas.FirstOrDefault(ci => { return ci.Name == general.Desc; });
                                if (cdi != null)
                                {
                                    //城市颜色等同势力色彩 
                                    DetailItem conItem = expandDetail.Countries.FirstOrDefault(co => { return co.ID == cdi.Desc; });
                                    if (conItem != null)
                                    {
                                        CacheManager.DrawString(LightAncient, conItem.Name, tPos + new Vector2(200, 0 + sW * x), Color.Black);
                                    }
                                }
                                CacheManager.DrawString(LightAncient, general.Desc, tPos + new Vector2(350, 0 + sW * x), Color.Black);
                                x++;
                            }
                        }
                        else
                        {
                            CacheManager.DrawString(LightAncient, "详细资料加载中……", btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                        }
                    }
                    else
                    {
                        CacheManager.DrawString(LightAncient, "暂无详情。", btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                    }
                }
                else if (btMarketComments.Selected)//评论
                {
                    if (!string.IsNullOrEmpty(serverExpandLite.Detail))
                    {
                        if (!string.IsNullOrEmpty(expandDetailMes))
                        {
                            CacheManager.DrawString(LightAncient, "加载出错……", btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                        }
                        else if (marketOneDetailReady && expandDetail != null)
                        {
                            // Comments use the same shared paging call with 5 items per page, in
                            // 47-pixel rows.
                            var generalPageList = expandDetail.Comments.GetPageList(pageIndex.ToString(), 5, ref pageCount, ref page);
                            Vector2 sPos = btMarketBasic.Position + new Vector2(22, 38 + 14);
                            int sh = 47;
                            for (int i = 0; i < generalPageList.Count; i++)
                            {
                                DetailItem item = generalPageList[i];
                                DateTime? ti = CommonTools.ToDateTime(item.Time);
                                // If item.Time cannot be converted to a DateTime, the date column
                                // is an empty string instead of a formatted date.
                                string date = ti == null ? "" : CommonTools.ToSeasonDate(ti);
                                CacheManager.DrawString(LightAncient, item.Name, sPos + new Vector2(-12, sh * i), Color.Blue, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                                bool isOverLong = false;
                                string[] sa;
                                // A comment of 14 characters or fewer stays on one line. Longer
                                // text is cut with WordsSubString(desc, 32, 1) and split into
                                // lines of 19 characters, each drawn 23 pixels below the previous
                                // one.
                                if (item.Desc.Length <= 14)
                                {
                                    sa = new string[] { item.Desc };
                                }
                                else
                                {
                                    isOverLong = true;
                                    sa = WordTools.SplitMultiLineString(WordTools.WordsSubString(item.Desc, 32, 1), 19);
                                }
                                int j = 0;
                                foreach (var s in sa)
                                {
                                    CacheManager.DrawString(LightAncient, s, sPos + new Vector2(84, sh * i + 23 * j), Color.Black, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                                    j++;
                                }
                                // When the text wrapped, the date drops by one 23-pixel line, so
                                // it sits beside the second line instead of the first.
                                CacheManager.DrawString(LightAncient, date, sPos + new Vector2(400, sh * i + (isOverLong ? 23 : 0)), Color.Black, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                            }

                            // The comment input box and send button are drawn only once the
                            // details have loaded. An error from posting, held in addCommentMes,
                            // is shown in red beside the button.
                            tbMarketAddComment.Draw();
                            btMarketAddComment.Draw();
                            if (!string.IsNullOrEmpty(addCommentMes))
                            {
                                CacheManager.DrawString(LightAncient, addCommentMes, btMarketAddComment.Position + new Vector2(100, 3), Color.Red, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                            }
                        }
                        else
                        {
                            CacheManager.DrawString(LightAncient, "详细资料加载中……", btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                        }
                    }
                    else
                    {
                        CacheManager.DrawString(LightAncient, "暂无详情。", btMarketBasic.Position + new Vector2(38, 107), Color.Black);
                    }
                }
                btMarketDown.Draw();
                btMarketDel.Draw();
                // When btOnePlus is hidden, an enlarged-cover overlay is drawn. The whole screen
                // is dimmed at 0.8 alpha, the frame is drawn at full scale, and the cover is drawn
                // at 2.65 × 2.2083333. "GameDataExpand" pictures use half that scale, matching the
                // 0.5 versus frame-scale split used for the thumbnail.
                if (!btOnePlus.Visible)
                {
                    CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * 0.8f);
                    CacheManager.Draw("MainMenu\\BattlePictureRound", "BattlePictureRound", posPicRound, Color.White, new Vector2(1, 1f));
                    // The enlarged cover waits for marketOnePicReady, unlike the thumbnail above,
                    // which is drawn as soon as Picture is set.
                    if (!string.IsNullOrEmpty(serverExpandLite.Picture) && marketOnePicReady)
                    {
                        if (serverExpandLite.Picture.StartsWith("GameDataExpand"))
                        {
                            CacheManager.DrawAvatar(serverExpandLite.Picture, posPicRound + new Vector2(1, 1), Color.White, new Vector2(2.65f / 2, 2.2083333f / 2), null, true);
                        }
                        else
                        {
                            CacheManager.DrawAvatar(serverExpandLite.Picture, posPicRound + new Vector2(1, 1), Color.White, new Vector2(2.65f, 2.2083333f), null, false);
                        }
                    }

                }

                // Paging buttons are shown only on the generals and comments tabs, because those
                // are the tabs that call GetPageList.
                if (btMarketGenerals.Selected || btMarketComments.Selected)
                {
                    btPre.Draw();
                    btNext.Draw();
                }
                btClose.Draw();
                string msg = "";
                // Known marketMessage codes map to short progress, error and success texts. An
                // unrecognised non-empty code leaves msg empty, so nothing visible is drawn.
                if (marketMessage == "StartRetrieving")
                {
                    msg = "开始获取...";
                }
                else if (marketMessage == "StartRetrievingError")
                {
                    msg = "获取失败！";
                }
                else if (marketMessage == "StartDownloading")
                {
                    msg = "开始下载...";
                }
                else if (marketMessage == "StartDownloadingError")
                {
                    msg = "下载失败！";
                }
                else if (marketMessage == "StartBuying")
                {
                    msg = "开始购买...";
                }
                else if (marketMessage == "StartBuyingError")
                {
                    msg = "购买失败！";
                }
                else if (marketMessage == "StartUnZipping")
                {
                    msg = "开始解压...";
                }
                else if (marketMessage == "StartUnZippingError")
                {
                    msg = "解压失败！";
                }
                else if (marketMessage == "StartDownloadingSuccess")
                {
                    msg = "下载成功！";
                }
                else if (marketMessage == "StartBuyingSuccess")
                {
                    msg = "购买成功！";
                }
                else if (marketMessage == "StartRefreshingSuccess")
                {
                    msg = "更新成功！";
                }

                // With no market status pending, the in-app payment system's current message is
                // translated and shown in its place.
                if (string.IsNullOrEmpty(marketMessage))
                {
                    string mess = InAppPaymentBase.Current.TransMessage(InAppPaymentBase.message);
                    msg = mess;
                }
                // The status text fades with btStart.Alpha, so it appears and disappears together
                // with the start button.
                CacheManager.DrawString(LightAncient, msg, btStart.Position + new Vector2(-50, 10), Color.White * btStart.Alpha, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
            }
            else if (marketPublish)//选择
            {
                // Publish picker view: this lists the player's own created battles that can be
                // uploaded, using the same separator and numbering scheme as the market list.
                CacheManager.DrawString(LightAncient, "选取待上传至市场的自创战役", btMarketNew.Position + new Vector2(-9, 0), Color.Black);
                CacheManager.Draw("MainMenu\\BlackDot", new Rectangle(Convert.ToInt32(btOfficial.Position.X),
                    Convert.ToInt32(btOfficial.Position.Y + 55), 710, 4), Color.White);

                // The paged list comes from btCreateDownListPaged, but numbering uses the index in
                // btCreateSelectList. A paged button missing from that list is labelled "0".
                var aList = btCreateDownListPaged;
                if (aList.Count == 0)
                {
                    CacheManager.DrawString(LightAncient, "当前没有可以上传的自创战役。", btOfficial.Position + new Vector2(0, 100), Color.Black);
                }
                else
                {
                    aList.ForEach(bt =>
                    {
                        bt.Draw();
                        int bI = btCreateSelectList.IndexOf(bt);
                        CacheManager.DrawString(LightAncient, (bI + 1).ToString(), bt.Position + new Vector2(-22, 13), SeasonColor.DarkRed);
                        CacheManager.Draw("MainMenu\\Fire", bt.Position + new Vector2(36, 8), Color.White);
                        // If the server market already has an entry with this ID, the caption
                        // shows its uploaded version. Otherwise the local description is shown,
                        // shortened with WordsSubString(desc, 12, 2). If neither is found, there
                        // is no caption.
                        GameDataExpandLite gt = serverMarket.ExpandList.FirstOrDefault(ex => { return ex.English == bt.ID; });
                        if (gt != null)
                        {
                            string pub = "已上传 (Ver:" + gt.Version + ")";
                            CacheManager.DrawString(LightAncient, pub, bt.Position + new Vector2(7, 55), Color.Black, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                        }
                        else
                        {
                            GameDataExpandLite ba = SummaryManager.LocalSummary.CreateBattleList.FirstOrDefault(cb => { return cb.English == bt.ID; });
                            if (ba != null)
                            {
                                string desc = WordTools.WordsSubString(ba.Desc, 12, 2);
                                CacheManager.DrawString(LightAncient, desc, bt.Position + new Vector2(7, 55), Color.Black, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                            }
                        }
                    });
                }
                btPre.Draw();
                btNext.Draw();
            }
            else if (marketEdit)//发行
            {

                // Publish editor view: this shows the fields for uploading or updating a scenario.
                // The local battle record is used when present, and the selected server entry
                // otherwise.
                GameDataExpandLite gex = battleGameDataExpandLite;
                if (gex == null)
                {
                    gex = serverExpandLite;
                }

                CacheManager.DrawString(LightAncient, "名称", posCreate, Color.Black);
                CacheManager.DrawString(LightAncient, "描述", posCreate + new Vector2(0, 50), Color.Black);
                CacheManager.DrawString(LightAncient, "价格", posCreate + new Vector2(0, 160), Color.Black);
                CacheManager.DrawString(LightAncient, "版本", posCreate + new Vector2(0, 210), Color.Black);
                CacheManager.DrawString(LightAncient, "发布", posCreate + new Vector2(400, 210), Color.Black);
                CacheManager.DrawString(LightAncient, "提交", posCreate + new Vector2(0, 260), Color.Black);
                CacheManager.DrawString(LightAncient, "更新", posCreate + new Vector2(400, 260), Color.Black);
                CacheManager.DrawString(LightAncient, gex.Title, posCreate + new Vector2(80, 0), SeasonColor.DarkRed);
                Vector2 posPicRound = posCreate + new Vector2(530, -4);
                CacheManager.Draw("MainMenu\\BattlePictureRound", "BattlePictureRound", posPicRound, Color.White, new Vector2(216f / 572f, 0.45283019f));
                if (gex != null && !string.IsNullOrEmpty(gex.Picture))
                {
                    // Here the cover is always drawn at 0.5 scale with the flag set to true,
                    // without the "GameDataExpand" prefix check used elsewhere.
                    CacheManager.DrawAvatar(gex.Picture, posPicRound + new Vector2(1, 1), Color.White, 0.5f, true);
                }
                CacheManager.DrawString(LightAncient, gex.Year + "年" + gex.Month + "月", posCreate + new Vector2(572, 124), SeasonColor.DarkRed);
                // The description is first limited with WordsSubString(desc, 48, 2), then wrapped
                // at 16 characters per line for the area beside the labels.
                CacheManager.DrawString(LightAncient, WordTools.SplitLineString(WordTools.WordsSubString(gex.Desc, 48, 2), 16), posCreate + new Vector2(80, 50), SeasonColor.DarkRed);

                tbMoney.Draw();
                CacheManager.DrawString(LightAncient, "（0-100两白银，设为空即为免费。）", posCreate + new Vector2(200, 160), Color.Black);
                tbVersion.Draw();
                btMarketPublic.Draw();
                // Creation and refresh times appear only when the selected server entry and its
                // DataFileLite exist and the timestamp strings are non-empty. Both are formatted
                // with ToSeasonDate.
                if (serverExpandLite != null && serverExpandLite.DataFileLite != null)
                {
                    if (!string.IsNullOrEmpty(serverExpandLite.DataFileLite.CreateTime))
                    {
                        CacheManager.DrawString(LightAncient, CommonTools.ToSeasonDate(serverExpandLite.DataFileLite.CreateTime), posCreate + new Vector2(80, 260), SeasonColor.DarkRed);
                    }
                    if (!string.IsNullOrEmpty(serverExpandLite.DataFileLite.RefreshTime))
                    {
                        CacheManager.DrawString(LightAncient, CommonTools.ToSeasonDate(serverExpandLite.DataFileLite.RefreshTime), posCreate + new Vector2(480, 260), SeasonColor.DarkRed);
                    }
                }
                btMarketUpload.Draw();
                btMarketDel.Draw();
                string msg = "";
                // In this view the status line is drawn only when marketMessage is non-empty.
                // Unlike the single-item view, there is no fallback to the payment message. An
                // unrecognised code draws an empty string.
                if (!string.IsNullOrEmpty(marketMessage))
                {
                    if (marketMessage == "StartReading")
                    {
                        msg = "开始读取...";
                    }
                    else if (marketMessage == "StartReadingError")
                    {
                        msg = "读取失败！";
                    }
                    else if (marketMessage == "StartZipping")
                    {
                        msg = "开始打包...";
                    }
                    else if (marketMessage == "StartUploading")
                    {
                        msg = "开始上传...";
                    }
                    else if (marketMessage == "StartZippingError")
                    {
                        msg = "读取失败！";
                    }
                    else if (marketMessage == "StartUploadingError")
                    {
                        msg = "上传失败！";
                    }
                    else if (marketMessage == "StartUploadSuccess")
                    {
                        msg = "上传成功！";
                    }
                    else if (marketMessage == "StartSaveSuccess")
                    {
                        msg = "更新成功！";
                    }
                    else if (marketMessage == "StartSavingError")
                    {
                        msg = "更新失败！";
                    }
                    else if (marketMessage == "StartDeleting")
                    {
                        msg = "开始删除...";
                    }
                    else if (marketMessage == "StartDeletingSuccess")
                    {
                        msg = "删除成功！";
                    }
                    else if (marketMessage == "StartDeletingError")
                    {
                        msg = "删除失败！";
                    }
                    else if (marketMessage == "NotEnoughUserCredit")
                    {
                        msg = "账户银两不足！";
                    }
                    // The status line is offset 150 pixels right of btStart, further than the
                    // single-item view's -50, and also fades with btStart.Alpha.
                    CacheManager.DrawString(LightAncient, msg, btStart.Position + new Vector2(150, 10), Color.White * btStart.Alpha, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                }
            }
            else if (battleSelect)
            {
                // Battle selection view: the official, own and market tab buttons pick between
                // bundled battles, the player's created battles, and downloaded battles, which is
                // the final else branch.
                if (btOfficial.Selected)
                {
                    btBattleSelectListPaged.ForEach(bt =>
                    {
                        bt.Draw();
                        int bI = btBattleSelectList.IndexOf(bt);
                        CacheManager.DrawString(LightAncient, (bI + 1).ToString(), bt.Position + new Vector2(-22, 13), SeasonColor.DarkRed);
                        CacheManager.Draw("MainMenu\\Fire", bt.Position + new Vector2(36, 8), Color.White);
                        // Official battles are looked up in the session's BattleList by English
                        // ID. A button without a match gets no caption.
                        Battle sb = Session.GameData.BattleList.FirstOrDefault(ba => { return ba.English == bt.ID; });
                        if (sb != null)
                        {
                            string desc = "";
                            GamePay payFor = null;
                            // A battle tied to a Package that the payment system does not report
                            // as owned shows which purchase unlocks it. If no GamePay is returned,
                            // the caption is left empty. Battles without a package, or with an
                            // owned one, show their normal description.
                            if (!string.IsNullOrEmpty(sb.Package) && !InAppPaymentBase.Current.ContainProduct(sb.Package, ref payFor))
                            {
                                if (payFor != null)
                                {
                                    desc = "需开启项： 『" + payFor.Title + "』";
                                }
                            }
                            else
                            {
                                desc = sb.Description;
                            }
                            CacheManager.DrawString(LightAncient, desc, bt.Position + new Vector2(7, 55), Color.Black, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                        }
                    });
                }
                else if (btOwn.Selected)
                {
                    // An empty list shows a hint pointing to the create-battle button instead of
                    // the grid.
                    var cList = btCreateSelectListPaged;
                    if (cList.Count == 0)
                    {
                        CacheManager.DrawString(LightAncient, "当前为空，点击『创建战役』以开始。", btOfficial.Position + new Vector2(0, 100), Color.Black);
                    }
                    else
                    {
                        cList.ForEach(bt =>
                        {
                            bt.Draw();
                            int bI = btCreateSelectList.IndexOf(bt);
                            CacheManager.DrawString(LightAncient, (bI + 1).ToString(), bt.Position + new Vector2(-22, 13), SeasonColor.DarkRed);
                            CacheManager.Draw("MainMenu\\Fire", bt.Position + new Vector2(36, 8), Color.White);
                            GameDataExpandLite ba = SummaryManager.LocalSummary.CreateBattleList.FirstOrDefault(cb => { return cb.English == bt.ID; });
                            if (ba != null)
                            {
                                string desc = WordTools.WordsSubString(ba.Desc,12,2);
                                CacheManager.DrawString(LightAncient, desc, bt.Position + new Vector2(7, 55), Color.Black, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                            }
                        });
                    }
                }
                else
                {
                    // Downloaded battles are shown here. When the list is empty, the hint points
                    // to the scenario market.
                    var aList = btDownSelectListPaged;
                    if (aList.Count == 0)
                    {
                        CacheManager.DrawString(LightAncient, "当前为空，点击『剧本市场』以开始。", btOfficial.Position + new Vector2(0, 100), Color.Black);
                    }
                    else
                    {
                        aList.ForEach(bt =>
                        {
                            bt.Draw();
                            int bI = btDownSelectList.IndexOf(bt);
                            CacheManager.DrawString(LightAncient, (bI + 1).ToString(), bt.Position + new Vector2(-22, 13), SeasonColor.DarkRed);
                            CacheManager.Draw("MainMenu\\Fire", bt.Position + new Vector2(36, 8), Color.White);

                            GameDataExpandLite ds = SummaryManager.LocalSummary.DownBattleList.FirstOrDefault(ba => { return ba.English == bt.ID; });
                            if (serverMarket != null)
                            {
                                // Each drawn item overwrites the shared serverExpandLite field.
                                // After this loop, the field holds the server entry for the last
                                // button on the page, or null if there was no market data or no
                                // match.
                                serverExpandLite = serverMarket.ExpandList.FirstOrDefault(ex => { return ex.English == bt.ID; });
                            }
                            else
                            {
                                serverExpandLite = null;
                            }

                            // An update notice needs the server entry and the local copy to both
                            // exist, their versions to differ, and the server Status to be exactly
                            // "Open". Otherwise the local author and description are shown,
                            // shortened to 14 characters per line over 2 lines.
                            if (serverExpandLite != null && ds != null && serverExpandLite.Version != ds.Version && serverExpandLite.Status == "Open")
                            {
                                string desc = "可供更新：" + serverExpandLite.Version;
                                CacheManager.DrawString(LightAncient, desc, bt.Position + new Vector2(7, 55), Color.Blue, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                            }
                            else
                            {
                                if (ds != null)
                                {
                                    string desc = ds.UserName.NullToString("无名氏") + " " + ds.Desc;
                                    desc = WordTools.WordsSubString(desc, 14, 2);
                                    CacheManager.DrawString(LightAncient, desc, bt.Position + new Vector2(7, 55), Color.Black, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                                }
                            }
                        });
                    }
                }
                btPre.Draw();
                btNext.Draw();
                btCreate.Draw();
                btDownload.Draw();
                // The separator bar is drawn after the list but before the three tab buttons, so
                // the tabs appear on top of the bar.
                CacheManager.Draw("MainMenu\\BlackDot", new Rectangle(Convert.ToInt32(btOfficial.Position.X), Convert.ToInt32(btOfficial.Position.Y + 55), 710, 4), Color.White);

                btOfficial.Draw();
                btOwn.Draw();
                btMarket.Draw();
                
            }       
            else
            {
                // Fallback view, for a single battle or the create/edit form. When a battle is
                // selected, its title and author are drawn near the season title, with
                // placeholders when they are null.
                if (battleOne)
                {
                    CacheManager.DrawString(LightAncient, "标题：" + battleGameDataExpandLite.Title.NullToString("未命名"), posSeasonTitle + new Vector2(-50, -5), Color.White);
                    CacheManager.DrawString(LightAncient, "作者：" + battleGameDataExpandLite.UserName.NullToString("无名氏"), posSeasonTitle + new Vector2(-50, 30), Color.White);
                }               

                // The controls and avatar grid are drawn when the start button is visible, or
                // always when the product is "CreatorsSeason".
                if (btStart.Visible || SeasonBase.Product == "CreatorsSeason")
                {
                    btEdit.Draw();
                    btDel.Draw();
                    btStart.Draw();
                    CacheManager.DrawString(LightAncient, "展开历程", btStart.Position + new Vector2(7, 6), Color.Black);

                    // The avatar grid, paging buttons and create/edit form are drawn only at these
                    // four resolution strings. Any other resolution shows just the start, edit and
                    // delete buttons.
                    if (Session.Resolution == "800*480" || Session.Resolution == "960*640" || Session.Resolution == "1136*640"||Session.Resolution == "1024*768")
                    {
                        btPre.Draw();
                        btNext.Draw();
                        if (btAvatarSelectListPaged != null)
                        {
                            // Avatar buttons are all drawn first. The loop below then paints each
                            // general's portrait and name over its button.
                            btAvatarSelectListPaged.ForEach(bt =>
                            {
                                bt.Draw();
                                return;
                            });
                            for (int i = 0; i < btAvatarSelectListPaged.Count; i++)
                            {
                                string genId = btAvatarSelectListPaged[i].ID;
                                if (!string.IsNullOrEmpty(genId))
                                {
                                    string avatar = "Custom";
                                    General genb = null;
                                    // A general is looked up first in the loaded scenario's own
                                    // GeneralList, then in the global list. If it is found, its
                                    // Avatar is used, or its English ID when Avatar is null. If it
                                    // is not found, the "Custom" avatar key is kept.
                                    if (Session.Singleton != null && Session.Singleton.GameDataExpand != null)
                                    {
                                        genb = Session.Singleton.GameDataExpand.GeneralList.FirstOrDefault(ge => { return ge.English == genId; });
                                    }
                                    if (genb == null)
                                    {
                                        genb = Session.AllGeneralList.FirstOrDefault(ge => { return ge.English == genId; });
                                    }
                                    if (genb != null)
                                    {
                                        avatar = genb.Avatar.NullToString(genb.English);
                                    }

                                    if (!string.IsNullOrEmpty(avatar))
                                    {
                                        CacheManager.DrawGeneralAvatar(avatar, btAvatarSelectListPaged[i].Position, btAvatarSelectListPaged[i].Alpha);
                                    }
                                }

                                // This maps the on-page slot to an index in herosDis using 10
                                // items per page at 1024*768 and 5 otherwise. For example, at
                                // 1024*768 on page 3, slot 2 gives 10 × 2 + 2 = 22. Slots beyond
                                // herosDis get no name.
                                int yI = (Session.Resolution== "1024*768"?10:5) * (pageIndex - 1) + i;
                                if (herosDis.Length > yI)
                                {
                                    string genName = herosDis[yI].Trim();
                                    // The placeholder new-ruler entry stays disabled and shows a
                                    // loading label until the scenario's GameDataExpand is
                                    // available. After that it is enabled again on the next frame.
                                    if (genName == "新君主")
                                    {
                                        if (Session.Singleton.GameDataExpand == null)
                                        {
                                            genName = "加载中";
                                            btAvatarSelectListPaged[i].Enable = false;
                                        }
                                        else
                                        {
                                            btAvatarSelectListPaged[i].Enable = true;
                                        }
                                    }

                                    // Names shorter than three characters are shifted 12 pixels
                                    // right to sit centred under the avatar. The text turns dark
                                    // red on hover or selection and fades with the button's Alpha.
                                    CacheManager.DrawString(LightAncient, genName, btAvatarSelectListPaged[i].Position + new Vector2((herosDis[yI].Trim().Length < 3 ? 12 : 0), 108),
                                        (btAvatarSelectListPaged[i].MouseOver||btAvatarSelectListPaged[i].Selected? SeasonColor.DarkRed : Color.Black) * btAvatarSelectListPaged[i].Alpha);
                                }
                            }
                        }

                        // The loading notice beside the start button remains until
                        // Session.Singleton.GameDataExpand is set.
                        if (Session.Singleton.GameDataExpand == null)
                        {
                            CacheManager.DrawString(LightAncient, "加载中..", btStart.Position + new Vector2(150, 10), Color.White * btStart.Alpha, 0.0f, new Vector2(), 0.8f, SpriteEffects.None, 0.0f);
                        }
                        // Create/edit form: this draws the field labels, author, text boxes for
                        // title, description, year and month, and the cover picker controls.
                        if (battleCreate || battleEdit)
                        {
                            CacheManager.DrawString(LightAncient, "名称", posCreate, Color.Black);
                            CacheManager.DrawString(LightAncient, "封面", posCreate + new Vector2(540, 0), Color.Black);
                            CacheManager.DrawString(LightAncient, "时间", posCreate + new Vector2(0, 37), Color.Black);
                            CacheManager.DrawString(LightAncient, "年", posCreate + new Vector2(200, 37), Color.Black);
                            CacheManager.DrawString(LightAncient, "月", posCreate + new Vector2(355, 37), Color.Black);
                            CacheManager.DrawString(LightAncient, "描述", posCreate + new Vector2(0, 75), Color.Black);
                            CacheManager.DrawString(LightAncient, battleGameDataExpandLite.UserName.NullToString("无名氏"), posCreate + new Vector2(355, 0), SeasonColor.DarkRed);

                            btChange.Draw();
                            tbTitle.Draw();
                            tbDesc.Draw();
                            tbYear.Draw();
                            tbMonth.Draw();
                            btPlus.Draw();
                            btMinus.Draw();
                            // A visible btPlus means the normal form layout, with a small cover
                            // thumbnail below the change button. Otherwise the form is in
                            // cover-preview mode: the screen is dimmed and the cover is drawn
                            // large over posPicRound.
                            if (btPlus.Visible)
                            {
                                Vector2 button_pos2 = btChange.Position + new Vector2(-67, 50);
                                CacheManager.Draw("MainMenu\\BattlePictureRound", "BattlePictureRound", button_pos2, Color.White, new Vector2(216f / 572f, 0.45283019f));
                                if (battleGameDataExpandLite != null && !string.IsNullOrEmpty(battleGameDataExpandLite.Picture))
                                {
                                    if (battleGameDataExpandLite.Picture.StartsWith("GameDataExpand"))
                                    {
                                        CacheManager.DrawAvatar(battleGameDataExpandLite.Picture, button_pos2 + new Vector2(1, 1), Color.White, new Vector2(0.5f, 0.5f), null, true);
                                    }
                                    else
                                    {
                                        CacheManager.DrawAvatar(battleGameDataExpandLite.Picture, button_pos2 + new Vector2(1, 1), Color.White, new Vector2(216f / 572f, 0.45283019f), null, false);
                                    }
                                }
                            }
                            else
                            {
                                CacheManager.Draw("Share\\FadeScreen", fadeScreenDestination, Color.White * 0.8f);
                                CacheManager.Draw("MainMenu\\BattlePictureRound", "BattlePictureRound", posPicRound, Color.White, new Vector2(1, 1f));
                                if (battleGameDataExpandLite != null && !string.IsNullOrEmpty(battleGameDataExpandLite.Picture))
                                {
                                    if (battleGameDataExpandLite.Picture.StartsWith("GameDataExpand"))
                                    {
                                        CacheManager.DrawAvatar(battleGameDataExpandLite.Picture, posPicRound + new Vector2(3, 3), Color.White, new Vector2(2.65f / 2, 2.2083333f / 2), null, true);
                                    }
                                    else
                                    {
                                        // Non-"GameDataExpand" covers here are drawn at scale 1
                                        // rather than the 2.65 × 2.2083333 used in the market
                                        // overlay.
                                        CacheManager.DrawAvatar(battleGameDataExpandLite.Picture, posPicRound + new Vector2(3, 3), Color.White, 1f, false);
                                    }
                                }
                            }
                            btClose.Draw();
                        }
                    }
                }
                // The text panel is drawn in every fallback state except battle creation, and only
                // when it exists.
                if (!battleCreate)
                {
                    if(textPanel != null)
                    {
                        textPanel.Draw();
                    }
                }
            }
            // The photo chooser and cloud-sync panels are drawn after all mode content, so when
            // visible they cover the rest of the screen.
            if(choosePhoto!=null&&choosePhoto.Visible)
            {
                choosePhoto.Draw();
            }
            if (cloudSyncPanel != null && cloudSyncPanel.Visible)
            {
                cloudSyncPanel.Draw();
            }
            // DrawAfter runs at the very end of every frame, whichever view was drawn.
            DrawAfter();
        }

    }
}
