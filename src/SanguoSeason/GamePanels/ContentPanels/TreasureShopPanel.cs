/*
 * Runs a city treasure shop where the player buys props and books from the city's stock and sells
 * the country's own props and books back for half the price. LoadContent builds the localized
 * dialogues, the description toggle buttons and the quantity setter. ChangeViewState rebuilds
 * treasureOwnerList whenever the view moves between the shop front, buying and selling.
 * HandleInput and Draw both work in two modes: a paged list of four treasures at a time while
 * viewTreasureOwner is null, and a detail mode for that treasure where the chosen quantity is
 * traded against the country's budget. treaDescViewLess picks between a short description with
 * trade controls and a long description with no controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GamePanels.ControlPanels;

namespace SanguoSeason.GamePanels.ContentPanels
{
    /// <summary>
    /// 宝物店面板
    /// </summary>
    public class TreasureShopPanel : CityContentPanel
    {
        #region Declaration
        /// <summary>
        /// 当前购买或出售的数量
        /// </summary>
        int nowNumber;

        Texture2D texTreasure;

        /// <summary>
        /// Frame shown only in detail mode; its position anchors the name, price, remaining amount
        /// and budget text drawn in Draw.
        /// </summary>
        ButtonTexture btTreasure;
        /// <summary>
        /// Expands the description; HandleInput shows it only when the short text is cut off.
        /// </summary>
        ButtonTexture btPlus;
        /// <summary>
        /// Collapses the description again; it shares the plus button's starting position, and
        /// HandleInput shows only one of the two at a time.
        /// </summary>
        ButtonTexture btMinus;

        /// <summary>
        /// True means the collapsed detail view (four-line description, quantity setter, attribute
        /// bonuses, buy or sell); false means the expanded nine-line description with every pager
        /// control hidden.
        /// </summary>
        bool treaDescViewLess = true;
        /// <summary>
        /// Wrapped description text, rebuilt on every HandleInput pass in detail mode and drawn
        /// only when not empty.
        /// </summary>
        string treaDesc = "";
        #endregion

        #region Construction
        /// <summary>
        /// All setup happens in the base constructor and in LoadContent.
        /// </summary>
        public TreasureShopPanel(Building build, CityData cd)
            : base(build, cd)
        {
        }
        #endregion

        #region Basic Methods
        /// <summary>
        /// Load all the content in this panel.
        /// </summary>
        public override void LoadContent()
        {
            // Both the main view and the current view start as TreasureShop, so ChangeViewState
            // treats the opening state as the shop front and shows its command buttons.
            this.mainViewType = this.cityViewType = CityViewType.TreasureShop;
            // ChangeViewState looks up Chat, BuyTreasure, SoldTreasure and BackToStreet by name in
            // diMainList, so renaming an entry here also means changing those lookups.
            this.buttonCommands = new string[]{"Chat", "BuyTreasure", "SoldTreasure", "BackToStreet", 
                "ViewInfo", "Employee", "GoBack"};

            // The language is checked once when content loads, so the dialogue objects keep the
            // language that was active at that moment.
            if (GameManager.Session.IsEnglish)
            {
                //Dialogue
                this.entryDialogue = new Dialogue(0, "Treasure Shop Boss", "Hi! This general, how is everything going recently? The world, the military forces of the time!", "", 0);
                this.generalDialogue = new Dialogue(0, "Asker", "A bad workman always blames his tools. A bird in the hand is worth than two in the bush.", "", 0);
                // treasureDialogue is the line Draw shows above both the buy list and the sell
                // list.
                this.treasureDialogue = new Dialogue(0, "Treasure Shop Boss", "A boaster and a liar are cousins-german. A bully is always a coward.", "", 0);
                this.dialogueList = new List<Dialogue>
                {
                     new Dialogue(0, "Treasure Shop Boss", "Domains under heaven, after a long period of division, tends to unite; after a long period of union, tends to divide.", "", 0),
                     new Dialogue(1, "Answer", "That's right.", "", 1),
                };
                this.dialogueList2 = new List<Dialogue>
                {
                     new Dialogue(0, "Asker", "A faithful friend is hard to find. A friend in need is a friend indeed.", "", 0),
                     new Dialogue(1, "Answer", "A friend is easier lost than found. A friend is never known till a man has need.", "", 1),
                     new Dialogue(2, "Asker", "A fox may grow gray, but never good. A fall into a pit, a gain in your wit.", "", 0),
                     new Dialogue(3, "Answer", "Adversity makes a man wise, not rich.", "", 1),
                };
            }
            else
            {
                //Dialogue
                this.entryDialogue = new Dialogue(0, "Treasure Shop Boss", "明公，近来一切可好啊？天下方兴，此用兵之时啊！", "", 0);
                this.generalDialogue = new Dialogue(0, "Asker", "明公，今当光复中原，兴复汉室，以平天下之乱，解黎民之难！", "", 0);
                this.treasureDialogue = new Dialogue(0, "Treasure Shop Boss", "使贤者食於能则上尊，战士食於功则卒轻于死，二者设於国则天下治。", null, 0);
                this.dialogueList = new List<Dialogue>
                {
                     new Dialogue(0, "Treasure Shop Boss", "{0}公可愿闻志向之道乎？", "Answer", 0),
                     new Dialogue(1, "Answer", "愿闻其详。", "", 1),
                     new Dialogue(2, "Treasure Shop Boss", "正所谓人各有志，所规不同，故乃有登山而采玉者，有入海而采珠者。", "", 0),
                     new Dialogue(3, "Treasure Shop Boss", "岂可谓登山者不知海之深，入海者不知山高哉！", "", 0),
                     new Dialogue(3, "Treasure Shop Boss", "求师启学，志高者通，非若交游待分而成也。", "", 0),
                     new Dialogue(4, "Treasure Shop Boss", "书何为哉？不如藏书于家而行。", "", 0),
                     new Dialogue(4, "Answer", "谨受教！", "", 1),
                };
                this.dialogueList2 = new List<Dialogue>
                {
                     new Dialogue(0, "Asker", "明公，今雄杰并起，天下分崩，君以千里之众，当四战之地。", "", 0),
                     new Dialogue(1, "Asker", "抚剑顾眄，亦足以为人豪，而反制于人，不以鄙乎！", "", 0),
                     new Dialogue(2, "Asker", "观天下形势，俟时事之变通，此为纵横之一时也。", "", 0),
                     new Dialogue(3, "Answer", "{0}所言甚是啊！", "Asker", 1),
                };
            }

            // Placed at a fixed offset from the shared backPos, like the other controls built
            // below.
            this.btTreasure = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder",
                 ContentPanel.backPos + new Vector2(39, 153));

            btPlus = new ButtonTexture("Share\\Plus", "Plus", ContentPanel.backPos + new Vector2(526, 271));
            btPlus.Visible = false;
            // The handlers only flip treaDescViewLess; the next HandleInput pass rewraps the
            // description and hides or shows controls to match.
            btPlus.OnButtonPress += ((sender, e) =>
            {
                this.treaDescViewLess = false;
            });
            btMinus = new ButtonTexture("Share\\Minus", "Minus", ContentPanel.backPos + new Vector2(526, 271));
            btMinus.Visible = false;
            btMinus.OnButtonPress += ((sender, e) =>
            {
                this.treaDescViewLess = true;
            });

            // HandleInput reads the quantity from this setter into num each frame, and that number
            // drives both the price check and how many items are moved.
            this.numericSetTexture = new NumericSetTexture(1, 100, 100, 1,
                ContentPanel.backPos + new Vector2(172, 345), false);
            this.numericSetTexture.Unit = 1;
            this.numericSetTexture.NumColor = Color.Black;

            base.LoadContent();
        }

        protected override void ChangeViewState(object sender, ButtonPressEventArgs e)
        {
            // The panel's own view handling runs only when ChangeViewStateBase reports that it did
            // not handle the change; base.ChangeViewState runs afterwards in every case.
            if (!this.ChangeViewStateBase(sender, e))
            {
                if (cityViewType == this.mainViewType)
                {
                    this.diMainList["Chat"].Visible = true;
                    this.diMainList["BuyTreasure"].Visible = true;
                    this.diMainList["SoldTreasure"].Visible = true;
                    this.diMainList["BackToStreet"].Visible = true;
                }
                //购买宝物
                else if (cityViewType == CityViewType.BuyTreasure)
                {
                    // The buy list comes from the city's stock, keeping only Prop and Book
                    // entries; entries whose Treasure is null are dropped so Draw and HandleInput
                    // can read Treasure without a null check.
                    treasureOwnerList = cityData.TreasureOwnerList.Where(tr => tr.Treasure != null
                        && (tr.Treasure.TreasureCategory == TreasureCategory.Prop || tr.Treasure.TreasureCategory == TreasureCategory.Book)).ToList();
                }
                //出售宝物
                else if (cityViewType == CityViewType.SoldTreasure)
                {
                    // If the country has no owner list, treasureOwnerList is left empty.
                    if (Session.Singleton.GameDataExpand.Country.TreasureOwnerList != null) //当有库存时
                    {
                        // The sell list comes from the country's own holdings, using the same Prop
                        // and Book filter.
                        treasureOwnerList = Session.Singleton.GameDataExpand.Country.TreasureOwnerList.Where(tr => tr.Treasure != null
                            && (tr.Treasure.TreasureCategory == TreasureCategory.Prop || tr.Treasure.TreasureCategory == TreasureCategory.Book)).ToList();
                    }
                    else
                    {
                        // With no country holdings the list is empty rather than null, so paging
                        // and drawing see zero items.
                        treasureOwnerList = new List<TreasureOwner>();
                    }
                }
            }
            base.ChangeViewState(sender, e);
        }

        public override void Update(Vector2 basePos, float elapsed)
        {
            base.Update(basePos, elapsed);
        }

        public override void HandleInput()
        {
            // Read once so every control updated in this frame sees the same press state.
            bool isPressed = InputManager.IsPressed;

            if (!HandleInputBase())
            {
                //如果是购买或出售宝物
                if (cityViewType == CityViewType.BuyTreasure || cityViewType == CityViewType.SoldTreasure)
                {
                    //默认显示宝物的列表
                    if (this.viewTreasureOwner == null)
                    {
                        //寻找按到了哪一个宝物的按钮
                        for (int i = 0; i < 4; i++)
                        {
                            // Stops on a partial last page; with 6 buttons, page 1 updates only
                            // indices 4 and 5.
                            if (currentPage * 4 + i == btTreasureList.Count)
                                break;

                            btTreasureList[currentPage * 4 + i].Update(Panel.poX, Panel.poY, Position, isPressed, false);
                        }

                        btPagerControls.ForEach(bt => bt.Visible = false);
                        // Previous shows on any page but the first, back always shows, and next
                        // shows while items remain past this page; with 9 items next shows on
                        // pages 0 and 1 (4 < 9, 8 < 9) but not on page 2 (12 < 9 is false).
                        btPagerControls[0].Visible = (currentPage != 0 ? true : false);
                        btPagerControls[1].Visible = true;
                        btPagerControls[2].Visible = ((currentPage + 1) * 4 < treasureOwnerList.Count) ? true : false;

                        // Visibility is set before Update so every button's state this frame
                        // matches the current page.
                        btPagerControls.ForEach((bt) => bt.Update(Panel.poX, Panel.poY, this.Position, isPressed, false));
                        if (isPressed)
                        {
                            if (btPagerControls[0].MouseOver)
                            {
                                currentPage--;
                            }
                            else if (btPagerControls[1].MouseOver)
                            {
                                // Back resets the page so the next visit starts at the first page,
                                // then returns to the shop front; calling ChangeViewState makes
                                // the four command buttons visible again.
                                btPagerControls[0].Visible = false;
                                currentPage = 0;
                                this.cityViewType = CityViewType.TreasureShop;
                                this.ChangeViewState(null, null);
                            }
                            else if (btPagerControls[2].MouseOver)
                            {
                                currentPage++;
                            }
                        }
                    }
                    //显示宝物详细       
                    else
                    {
                        // SplitLineString fills sum and iIndex; sum is compared with 4 further
                        // down to decide which of the plus and minus buttons appears.
                        int sum = 0;
                        int iIndex = 0;
                        if (treaDescViewLess)
                        {
                            // The collapsed view wraps with a limit of 4 where the expanded view
                            // below uses 9, leaving room for the quantity setter and the attribute
                            // row.
                            this.treaDesc = WordTools.SplitLineString(viewTreasureOwner.Treasure.Description, 14, 4, ref sum, ref iIndex, 2, 28, 14);
                            // num starts at zero every frame and is set only by the setter's
                            // Update, so a trade always uses the quantity currently shown.
                            int num = 0;

                            this.numericSetTexture.Update(this.Position, ref num);

                            // In the collapsed detail view only leave is always shown; buy shows
                            // in the buy view and sell shows in the sell view.
                            btPagerControls.ForEach(bt => bt.Visible = false);
                            btPagerControls[5].Visible = true;
                            btPagerControls[3].Visible = cityViewType == CityViewType.BuyTreasure;
                            btPagerControls[4].Visible = cityViewType == CityViewType.SoldTreasure;

                            btPagerControls.ForEach((bt) => bt.Update(Panel.poX, Panel.poY, this.Position, isPressed, false));
                            if (isPressed)
                            {
                                //购买
                                if (btPagerControls[3].MouseOver)
                                {
                                    // The total cost is checked before anything changes; at price
                                    // 300 and quantity 3 the cost is 900, so a budget of 800 only
                                    // sets the message and the holdings stay as they are.
                                    if (viewTreasureOwner.Treasure.Price * num > Session.Singleton.GameDataExpand.Country.Budget)
                                    {
                                        this.message = Session.IsEnglish ? "Sorry sir, your current budget is not enough, you may try again next quarter!" : "对不起客官，您当前的预算不够啊，下个季度再来吧！";
                                    }
                                    else
                                    {
                                        SeasonBase.Current.PlayEffect("Sound\\AncientZither");

                                        for (int i = 0; i < num; i++)
                                        {
                                            // Each unit becomes its own TreasureOwner with amount
                                            // 1, created from the viewed treasure's name and added
                                            // to the country.
                                            var to = new TreasureOwner(viewTreasureOwner.Name, 1, 0);
                                            Session.Singleton.GameDataExpand.Country.AddTreasureOwner(to);
                                            //如果是战斗模式
                                            if (Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Battle)
                                            {
                                                //从该城市中扣除
                                                cityData.RemoveTreasureOwner(to);
                                            }
                                        }

                                        // The budget is charged once for the whole quantity, after
                                        // every unit has been added.
                                        Session.Singleton.GameDataExpand.Country.Budget -= viewTreasureOwner.Treasure.Price * num;
                                        // Clearing the viewed treasure and re-entering BuyTreasure
                                        // rebuilds the list from the city's data, so the list
                                        // shows the stock after the purchase.
                                        viewTreasureOwner = null;
                                        this.message = "";
                                        this.cityViewType = CityViewType.BuyTreasure;
                                        this.ChangeViewState(null, null);
                                    }
                                }
                                //出售
                                else if (btPagerControls[4].MouseOver)
                                {
                                    // Selling has no budget check; it plays the same sound as
                                    // buying.
                                    SeasonBase.Current.PlayEffect("Sound\\AncientZither");

                                    for (int i = 0; i < num; i++)
                                    {
                                        // The same viewTreasureOwner object is passed to the
                                        // removal once per unit sold.
                                        Session.Singleton.GameDataExpand.Country.RemoveTreasureOwner(viewTreasureOwner);

                                        if (Session.Singleton.GameDataExpand.GameType == GameObjects.GameData.GameType.Battle)
                                        {
                                            // In Battle mode each sold unit goes back into the
                                            // city's stock.
                                            this.cityData.AddTreasureOwner(viewTreasureOwner);
                                        }
                                    }

                                    // Half of the total price is credited, halving the product
                                    // rather than each unit's price; for a price of 75 and 3 units
                                    // the credit is 225 divided by 2.
                                    Session.Singleton.GameDataExpand.Country.Budget += viewTreasureOwner.Treasure.Price * num / 2;
                                    this.viewTreasureOwner = null;
                                    // Re-entering SoldTreasure rebuilds the sell list from the
                                    // country's holdings after the removal.
                                    this.cityViewType = CityViewType.SoldTreasure;
                                    this.ChangeViewState(null, null);
                                }
                                //离开
                                else if (btPagerControls[5].MouseOver)
                                {
                                    // Leave returns to the list mode without changing the view or
                                    // rebuilding the list.
                                    this.viewTreasureOwner = null;
                                    this.message = "";
                                }
                            }
                        }
                        else
                        {
                            // Every pager control is hidden, so no trade can happen until the
                            // description is collapsed again.
                            btPagerControls.ForEach(bt => bt.Visible = false);

                            this.treaDesc = WordTools.SplitLineString(viewTreasureOwner.Treasure.Description, 14, 9, ref sum, ref iIndex, 2, 28, 14);
                        }

                        // Below four lines the whole description fits, so neither toggle is
                        // needed.
                        if (sum < 4)
                        {
                            btPlus.Visible = btMinus.Visible = false;
                        }
                        if (sum == 4)
                        {
                            // At exactly four lines, a trailing ".." marks text that was cut off,
                            // so the plus button is offered to expand it.
                            if (treaDesc.EndsWith(".."))
                            {
                                btPlus.Visible = true;
                                btPlus.Update();
                                btMinus.Visible = false;
                            }
                            else
                            {
                                btPlus.Visible = btMinus.Visible = false;
                            }
                        }
                        else if (sum > 4)
                        {
                            btPlus.Visible = false;
                            btMinus.Visible = true;
                            btMinus.Update();
                            // The minus button moves down 32 pixels for each line past four; with
                            // sum 7 its y offset is 271 + 96 = 367.
                            btMinus.Position = ContentPanel.backPos + new Vector2(526, 271 + 32 * (sum - 4));
                        }
                    }
                }
            }
        }

        public override void Draw()
        {
            // The backdrop is drawn after DrawPre and before DrawBase, so it sits behind
            // everything else, at 60% of the panel's current fade alpha.
            DrawPre();
            if (cityViewType == CityViewType.BuyTreasure || cityViewType == CityViewType.SoldTreasure)
            {
                CacheManager.Draw("MainGame\\TalkContent", ContentPanel.backPos + new Vector2(18, 134), Color.White * tranAlpha * 0.60f);
            }

            if (!this.DrawBase())
            {
                if (cityViewType == CityViewType.BuyTreasure || cityViewType == CityViewType.SoldTreasure)
                {
                    // The shop keeper's line is drawn above both the buy list and the sell list.
                    DrawDialogue(treasureDialogue, null, Session.Singleton.GameDataExpand.BattleHero);

                    //宝物的列表
                    if (this.viewTreasureOwner == null)
                    {
                        ButtonTexture bt = null;
                        TreasureOwner tr = null;

                        // A null or empty list draws no cards.
                        if (treasureOwnerList != null && treasureOwnerList.Count > 0)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                // Stops at the end of the list on a partial last page, the same
                                // way the button loop in HandleInput stops.
                                if (currentPage * 4 + i == treasureOwnerList.Count)
                                    break;

                                bt = btTreasureList[currentPage * 4 + i];
                                tr = treasureOwnerList[currentPage * 4 + i];

                                bt.Draw(this.Position);
                                // The placeholder is drawn first and the treasure image is drawn
                                // over it at the same offset.
                                CacheManager.DrawAvatar("Share\\None.png", this.Position + bt.Position + new Vector2(3, 3), Color.White, 1f, false);
                                CacheManager.DrawAvatar("Avatars\\Treasure\\" + bt.ID + ".jpg", this.Position + bt.Position + new Vector2(3, 3), Color.White, 1f, false);

                                Vector2 vector2 = Vector2.Zero;
                                // The name's x offset falls by 14 for each extra character (18, 4,
                                // -10, -24 for 2, 3, 4 and 5 or more characters).
                                if (tr.Treasure.Name.Length == 2)
                                {
                                    vector2 = new Vector2(18, 0);
                                }
                                else if (tr.Treasure.Name.Length == 3)
                                {
                                    vector2 = new Vector2(4, 0);
                                }
                                else if (tr.Treasure.Name.Length == 4)
                                {
                                    vector2 = new Vector2(-10, 0);
                                }
                                else
                                {
                                    vector2 = new Vector2(-24, 0);
                                }

                                CacheManager.DrawString(CoreGame.Current.LightAncient, tr.ViewName, this.Position + bt.Position + new Vector2(10, 175) + vector2, Color.Black, false, false);
                                // Cards show the full price when buying and half the unit price
                                // when selling, which matches the half-price credit used in
                                // HandleInput.
                                var num = (cityViewType == CityViewType.BuyTreasure ? tr.Treasure.Price : tr.Treasure.Price / 2);
                                CacheManager.DrawString(CoreGame.Current.LightAncient, num + (Session.IsEnglish ? "Gold" : "两"), this.Position + bt.Position + new Vector2(10, 208), SeasonColor.DarkRed, false, false);
                            }
                        }
                    }
                    //宝物的详细
                    else
                    {
                        btTreasure.Draw();
                        CacheManager.DrawAvatar("Share\\None.png", btTreasure.Position + new Vector2(3, 3), Color.White, 1f, false);
                        // The detail image is looked up by the treasure's English name, while list
                        // cards use the button's ID.
                        CacheManager.DrawAvatar("Avatars\\Treasure\\" + viewTreasureOwner.Treasure.English + ".jpg", this.Position + btTreasure.Position + new Vector2(3, 3),
                            Color.White, 1f, false);

                        Vector2 vector = Vector2.Zero;
                        // The name is shifted 16 pixels to the left for each extra character,
                        // starting at 30 for a two-character name.
                        if (viewTreasureOwner.Treasure.Name.Length == 2)
                        {
                            vector = new Vector2(30, 175);
                        }
                        else if (viewTreasureOwner.Treasure.Name.Length == 3)
                        {
                            vector = new Vector2(14, 175);
                        }
                        else if (viewTreasureOwner.Treasure.Name.Length == 4)
                        {
                            vector = new Vector2(0, 175);
                        }
                        else
                        {
                            vector = new Vector2(-16, 175);
                        }

                        CacheManager.DrawString(CoreGame.Current.LightAncient, viewTreasureOwner.Treasure.Name, btTreasure.Position + vector, Color.Black, false, false);
                        var num = (cityViewType == CityViewType.BuyTreasure ? viewTreasureOwner.Treasure.Price : viewTreasureOwner.Treasure.Price / 2);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, num.ToString() + (Session.IsEnglish ? "Gold" : "两"), this.Position + btTreasure.Position + new Vector2(10, 208), SeasonColor.DarkRed, false, false);

                        CacheManager.DrawString(CoreGame.Current.LightAncient, "剩余", btTreasure.Position + new Vector2(0, 240), Color.Black, false, false);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "预算", btTreasure.Position + new Vector2(0, 275), Color.Black, false, false);
                        // The remaining amount and the budget are drawn next to their labels and
                        // read live every frame, so they update right after a trade.
                        CacheManager.DrawString(CoreGame.Current.LightAncient, viewTreasureOwner.Amount.ToString(), btTreasure.Position + new Vector2(65, 240), SeasonColor.DarkRed, false, false);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, Session.Singleton.GameDataExpand.Country.Budget.ToString(), btTreasure.Position + new Vector2(65, 275), SeasonColor.DarkRed, false, false);
                        //Lv
                        CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertEnumName(viewTreasureOwner.Treasure.TreasureDegree.ToString()), backPos + new Vector2(210, 142), Color.Green, false, false);

                        CacheManager.DrawString(CoreGame.Current.LightAncient, "【宝物简介】", backPos + new Vector2(300, 142), SeasonColor.DarkRed, false, false);
                        // The toggle buttons are drawn only with a description; whether each one
                        // shows was already set in HandleInput.
                        if (!string.IsNullOrEmpty(this.treaDesc))
                        {
                            CacheManager.DrawString(CoreGame.Current.LightAncient, this.treaDesc, backPos + new Vector2(160, 175), Color.Black, false, false);
                            btPlus.Draw();
                            btMinus.Draw();
                        }

                        // Only the collapsed view draws the quantity setter and the four attribute
                        // bonuses, which sit in columns 96 pixels apart starting at x 220.
                        if (treaDescViewLess)
                        {
                            numericSetTexture.Draw(this.Position, tranAlpha);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "政治   武力   智力   健康", backPos + new Vector2(160, 310), Color.Black, false, false);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.PoliticsPlus, backPos + new Vector2(220, 310), SeasonColor.DarkRed, false, false);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.ForcePlus, backPos + new Vector2(220 + 96, 310), SeasonColor.DarkRed, false, false);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.IntellectPlus, backPos + new Vector2(220 + 192, 310), SeasonColor.DarkRed, false, false);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.HealthPlus, backPos + new Vector2(220 + 288, 310), SeasonColor.DarkRed, false, false);
                        }
                    }
                }
            }
            // DrawAfter runs whatever view is shown, closing what DrawPre opened.
            this.DrawAfter();
        }
        #endregion

        #region Exit

        public override void Exit()
        {
            // With fade-out enabled the panel only starts its transition; otherwise it exits at
            // once and clears the city screen's reference to this panel, so the screen stops
            // showing it.
            if (EnableFadeOut)
            {
                screenState = ScreenState.TransitionOff;
            }
            else
            {
                base.Exit();
                //让面板不显示
                CityViewScreen.Current.treasureShopPanel = null;
            }
        }

        #endregion
    }
}
