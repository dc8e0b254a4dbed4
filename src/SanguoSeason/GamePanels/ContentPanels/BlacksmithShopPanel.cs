/*
 * Runs the city's blacksmith shop, where the player chats with the owner and buys or sells weapon,
 * armor and Situp treasures. LoadContent sets up the shop's dialogue in the current language, plus
 * the detail-view buttons and the quantity selector. ChangeViewState fills treasureOwnerList: from
 * the city's stock when buying, and from the player's country when selling. HandleInput pages
 * through that list four items at a time, or runs a purchase or sale once viewTreasureOwner is
 * set, and changes the country's Budget. Draw renders whichever of the list view or the detail
 * view is active, using the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using SanguoSeason.GameScreens;
using SanguoSeason.GameObjects;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GamePanels.ControlPanels;

namespace SanguoSeason.GamePanels.ContentPanels
{
    /// <summary>
    /// The shared fields it uses (cityViewType, treasureOwnerList, viewTreasureOwner, currentPage,
    /// btTreasureList, btPagerControls, numericSetTexture) come from CityContentPanel, so the base
    /// class and this panel must agree on their meaning.
    /// </summary>
    public class BlacksmithShopPanel : CityContentPanel
    {
        /// <summary>
        /// Frame drawn around the treasure picture in the detail view; the list view uses the
        /// per-item buttons in btTreasureList instead.
        /// </summary>
        private ButtonTexture btTreasure;        
        /// <summary>
        /// Plus expands a shortened description and Minus collapses it again; both start at the
        /// same spot, and HandleInput shows at most one of them at a time.
        /// </summary>
        private ButtonTexture btPlus;
        private ButtonTexture btMinus;
        /// <summary>
        /// True while the description is shown in its short form; only in this state are the
        /// quantity selector, the stat bonuses and the buy/sell buttons active.
        /// </summary>
        bool treaDescViewLess = true;
        /// <summary>
        /// Description text after line splitting, rebuilt on every HandleInput call in the detail
        /// view and drawn as it stands by Draw.
        /// </summary>
        string treaDesc = "";

        public BlacksmithShopPanel(Building build, CityData cd)
            : base(build, cd)
        {

        }

        public override void LoadContent()
        {
            // Setting both fields makes the panel open on its own main view; ChangeViewState and
            // the Back pager button use mainViewType to tell when the user is back at the shop
            // front.
            mainViewType = cityViewType = CityViewType.BlacksmithShop;
            // ChangeViewState reads the first four of these command names as keys into diMainList
            // to show the shop's main buttons.
            this.buttonCommands = new string[] { "Chat", "BuyWeapon", "SoldWeapon", "BackToStreet", "ViewInfo", "Employee", "GoBack" };
            // Both branches assign the same five dialogue fields, so whichever language is active,
            // every field Draw and the base class use gets set.
            if (Session.IsEnglish)
            {
                this.entryDialogue = new Dialogue(0, "Blacksmith Shop Boss",
                    "Hi! This general, how is everything going recently? The world, the military forces of the time!", "", 0);
                this.generalDialogue = new Dialogue(0, "Asker", "A bad workman always blames his tools. A bird in the hand is worth than two in the bush.", "", 0);
                this.treasureDialogue = new Dialogue(0, "Blacksmith Shop Boss", "A boaster and a liar are cousins-german. A bully is always a coward.", "", 0);
                dialogueList = new List<Dialogue>() {
                    new Dialogue(0, "Blacksmith Shop Boss", "Domains under heaven, after a long period of division, tends to unite; after a long period of union, tends to divide.", "", 0),
                    new Dialogue(1, "Answer", "That's right.", "", 1),
                };
                dialogueList2 = new List<Dialogue>() {
                    new Dialogue(0, "Asker", "A faithful friend is hard to find. A friend in need is a friend indeed.", "", 0),
                    new Dialogue(1, "Answer", "A friend is easier lost than found. A friend is never known till a man has need.", "", 1),
                    new Dialogue(2, "Asker", "A fox may grow gray, but never good. A fall into a pit, a gain in your wit.", "", 0),
                    new Dialogue(3, "Answer", "Adversity makes a man wise, not rich.", "", 1),
                };
            }
            else
            {
                this.entryDialogue = new Dialogue(0, "Blacksmith Shop Boss",
                    "明公，近来一切可好啊？天下方兴，此用兵之时啊！", "", 0);
                this.generalDialogue = new Dialogue(0, "Asker", "明公，今当光复中原，兴复汉室，以平天下之乱，解黎民之难！", "", 0);
                this.treasureDialogue = new Dialogue(0, "Blacksmith Shop Boss", "今当明先圣之教，易民视听，使海内斐然向风，则远人不服可文德来之。", null, 0);
                dialogueList = new List<Dialogue>() {
                    new Dialogue(0, "Blacksmith Shop Boss", "{0}公可愿闻人主之道乎？", "Answer", 0),
                    new Dialogue(1, "Answer", "愿闻其详。", "", 1),
                    new Dialogue(2, "Blacksmith Shop Boss", "为人主者，攘灾以德，队咎以义。故汤遭大旱，身祷桑林，妖星移舍。", "", 0),
                    new Dialogue(3, "Blacksmith Shop Boss", "若不务修德，而务筑宫室，若德之不修，行之不贵……", "", 0),
                    new Dialogue(4, "Blacksmith Shop Boss", "虽殷辛之瑶台，秦皇之阿房，何止而不丧身覆国，宗庙作墟乎？", "", 0),
                    new Dialogue(5, "Answer", "谨受教！", "", 1),
                };
                this.dialogueList2 = new List<Dialogue>() {
                    new Dialogue(0, "Asker", "臣闻怀远柔服，非德不集；克难平乱，非兵不济。", "", 0),
                    new Dialogue(1, "Asker", "自古在昔，未有不扬威以弭乱，震武以止暴者也。", "", 0),
                    new Dialogue(2, "Answer", "{0}所言甚是啊！", "Asker", 1),
                };
            }
            // All positions are offsets from backPos, so moving the panel background moves these
            // controls with it.
            btTreasure = new ButtonTexture(@"MainGame\TreasureBorder", "TreasureBorder", backPos + new Vector2(39, 153));
            btPlus = new ButtonTexture(@"Share\Plus", "Plus", backPos + new Vector2(526, 271));
            btPlus.Visible = false;
            // The handler only flips the flag; HandleInput picks up the change on its next call,
            // when it splits the description again and swaps the button's visibility.
            btPlus.OnButtonPress += (object sender, ButtonPressEventArgs e) =>
                {
                    treaDescViewLess = false;
                };
            btMinus = new ButtonTexture(@"Share\Minus", "Minus", backPos + new Vector2(526, 271));
            btMinus.Visible = false;
            btMinus.OnButtonPress += (object sender, ButtonPressEventArgs e) =>
            {
                treaDescViewLess = true;
            };
            // Quantity selector; HandleInput reads its current value each frame as num and
            // multiplies it by the treasure's price for buying and selling.
            this.numericSetTexture = new NumericSetTexture(1, 100, 100, 1, backPos + new Vector2(172, 345), false);
            this.numericSetTexture.Unit = 1;
            this.numericSetTexture.NumColor = Color.Black;
            base.LoadContent();
        }

        /// <summary>
        /// The base handles shared views first; only when ChangeViewStateBase returns false does
        /// this panel run its own view setup, and base.ChangeViewState runs afterwards in every
        /// case.
        /// </summary>
        protected override void ChangeViewState(object sender, ButtonPressEventArgs e)
        {
            if (!this.ChangeViewStateBase(sender, e))
            {
                if (this.cityViewType == mainViewType)
                {
                    // Returning to the main view shows the shop's four main buttons again.
                    diMainList["Chat"].Visible = diMainList["BuyWeapon"].Visible = diMainList["SoldWeapon"].Visible = diMainList["BackToStreet"].Visible = true;
                }
                else if (this.cityViewType == CityViewType.BuyWeapon)
                {
                    // Buying offers only the city's own stock, keeping entries whose Treasure is
                    // set and whose category is Weapon, Armor or Situp, so a null Treasure never
                    // reaches Draw.
                    treasureOwnerList = cityData.TreasureOwnerList.Where(tr => tr.Treasure != null
                        && (tr.Treasure.TreasureCategory == TreasureCategory.Weapon || tr.Treasure.TreasureCategory == TreasureCategory.Armor
                        || tr.Treasure.TreasureCategory == TreasureCategory.Situp)).ToList();
                }
                else if (this.cityViewType == CityViewType.SoldWeapon)
                {
                    // The country list is filtered when it exists; otherwise treasureOwnerList is
                    // left empty.
                    if (Session.Singleton.GameDataExpand.Country.TreasureOwnerList != null)
                        treasureOwnerList = Session.Singleton.GameDataExpand.Country.TreasureOwnerList.Where(tr => tr.Treasure != null
                        && (tr.Treasure.TreasureCategory == TreasureCategory.Weapon || tr.Treasure.TreasureCategory == TreasureCategory.Armor
                        || tr.Treasure.TreasureCategory == TreasureCategory.Situp)).ToList();
                    else
                        treasureOwnerList = new List<TreasureOwner>();
                }
            }
            // Called even when ChangeViewStateBase handled the view, so the base's common view
            // handling always runs after the list is rebuilt.
            base.ChangeViewState(sender, e);
        }

        /// <summary>
        /// Adds nothing to the base update; all of this panel's per-frame logic is in HandleInput.
        /// </summary>
        public override void Update(Vector2 basePos, float elapsed)
        {
            base.Update(basePos, elapsed);
        }

        public override void HandleInput()
        {
            // The press state is read once so that every control updated in this call sees the
            // same click.
            bool isPressed = InputManager.IsPressed;
            // A true result means the base class used the input this frame, and the shop's own
            // controls are skipped.
            if (!this.HandleInputBase())
            {
                if (this.cityViewType == CityViewType.BuyWeapon || this.cityViewType == CityViewType.SoldWeapon)
                {
                    // A null viewTreasureOwner means the paged list is showing; otherwise a single
                    // treasure is open in the detail view.
                    if (viewTreasureOwner == null)
                    {
                        // Each page holds four items: page 2 covers indexes 8 to 11, and the loop
                        // stops early at the end of the list.
                        for (int i = 0; i < 4; i++)
                        {
                            if (currentPage * 4 + i == btTreasureList.Count) break;
                            btTreasureList[currentPage * 4 + i].Update(poX, poY, Position, isPressed);
                        }
                        // Pager slots 0, 1 and 2 act as previous, back and next in the list view;
                        // slots 3, 4 and 5 act as buy, sell and back in the detail view.
                        btPagerControls.ForEach(bt => bt.Visible = false);
                        btPagerControls[0].Visible = currentPage != 0;
                        btPagerControls[1].Visible = true;
                        // Next shows only while more items follow; with 9 items, page 1 gives
                        // (1+1)*4 = 8 < 9, so Next shows and page 2 holds item 8 alone.
                        btPagerControls[2].Visible = ((currentPage + 1) * 4 < treasureOwnerList.Count);
                        btPagerControls.ForEach(bt => bt.Update(poX, poY, Position, isPressed));
                        if (isPressed)
                        {
                            if (btPagerControls[0].MouseOver)
                            {
                                currentPage -= 1;
                            }
                            else if (btPagerControls[1].MouseOver)
                            {
                                // Back resets paging so the next visit starts on the first page,
                                // then returns to the shop front through ChangeViewState.
                                btPagerControls[0].Visible = false;
                                currentPage = 0;
                                this.cityViewType = CityViewType.BlacksmithShop;
                                ChangeViewState(null, null);
                            }
                            else if (btPagerControls[2].MouseOver)
                            {
                                currentPage += 1;
                            }
                        }
                    }
                    else
                    {
                        // lineCount comes back from SplitLineString and decides below whether the
                        // Plus or the Minus button is shown.
                        int lineCount = 0;
                        int stringLength = 0;
                        if (this.treaDescViewLess)
                        {
                            // The short form passes 4 where the expanded form passes 9; apart from
                            // that the two calls are the same.
                            treaDesc = WordTools.SplitLineString(viewTreasureOwner.Treasure.Description, 14, 4, out lineCount, out stringLength, 2, 28, 14);
                            int num = 0;
                            // num is the quantity chosen in the selector and applies to both
                            // buying and selling.
                            numericSetTexture.Update(this.Position, out num);
                            btPagerControls.ForEach(bt => bt.Visible = false);
                            btPagerControls[5].Visible = true;
                            // Only one of the buy or sell buttons shows, matching the current
                            // view, so a click cannot trigger the other action.
                            btPagerControls[3].Visible = (cityViewType == CityViewType.BuyWeapon);
                            btPagerControls[4].Visible = (cityViewType == CityViewType.SoldWeapon);
                            btPagerControls.ForEach(bt => bt.Update(poX, poY, Position, isPressed));
                            if (isPressed)
                            {
                                if (btPagerControls[3].MouseOver)
                                {
                                    // The total cost is checked before anything changes: a price
                                    // of 300 with num 4 costs 1200, so against a budget of 1000
                                    // only the message is set and no stock or budget changes.
                                    if (viewTreasureOwner.Treasure.Price * num > Session.Singleton.GameDataExpand.Country.Budget)
                                    {
                                        this.message = Session.IsEnglish ? "Sorry general, your current budget is not enough, try again next quarter!"
                                            : "对不起客官，您当前的预算不够啊，下个季度再来吧！";
                                    }
                                    else
                                    {
                                        SeasonBase.Current.PlayEffect(@"Sound\AncientZither");
                                        for (int i = 0; i < num; i++)
                                        {
                                            // Each unit goes to the country as its own
                                            // TreasureOwner with amount 1, created from the
                                            // treasure's name.
                                            Session.Singleton.GameDataExpand.Country.AddTreasureOwner(new TreasureOwner(viewTreasureOwner.Name, 1));
                                            // In a Battle game the city's stock gives up the entry
                                            // once per unit bought; in other game types the city's
                                            // stock stays as it is.
                                            if (Session.Singleton.GameDataExpand.GameType == GameType.Battle)
                                            {
                                                cityData.RemoveTreasureOwner(viewTreasureOwner);
                                            }
                                        }
                                        // The budget is reduced after the loop, by the total
                                        // already checked above.
                                        Session.Singleton.GameDataExpand.Country.Budget -= viewTreasureOwner.Treasure.Price * num;
                                        // Clearing the selection returns to the list view, and
                                        // going back through ChangeViewState rebuilds the list
                                        // from the updated city stock.
                                        viewTreasureOwner = null;
                                        this.message = "";
                                        this.cityViewType = CityViewType.BuyWeapon;
                                        ChangeViewState(null, null);
                                    }
                                }
                                else if (btPagerControls[4].MouseOver)
                                {
                                    SeasonBase.Current.PlayEffect(@"Sound\AncientZither");
                                    for (int i = 0; i < num; i++)
                                    {
                                        // The entry is removed from the country once per unit
                                        // sold, and in a Battle game it is given back to the city
                                        // once per unit.
                                        Session.Singleton.GameDataExpand.Country.RemoveTreasureOwner(viewTreasureOwner);
                                        if (Session.Singleton.GameDataExpand.GameType == GameType.Battle)
                                        {
                                            cityData.AddTreasureOwner(viewTreasureOwner);
                                        }
                                    }
                                    // The refund is half the total, rounded down by integer
                                    // division: a price of 75 with num 3 gives 225 / 2 = 112.
                                    Session.Singleton.GameDataExpand.Country.Budget += viewTreasureOwner.Treasure.Price * num / 2;
                                    viewTreasureOwner = null;
                                    // Going back through ChangeViewState rebuilds the sell list so
                                    // that sold items drop out of it.
                                    this.cityViewType = CityViewType.SoldWeapon;
                                    ChangeViewState(null, null);
                                }
                                else if (btPagerControls[5].MouseOver)
                                {
                                    // Leaves the detail view without any trade.
                                    viewTreasureOwner = null;
                                }
                            }
                        }
                        else
                        {
                            // In the expanded description all pager buttons are hidden, so no
                            // trade can be made until the user collapses it.
                            btPagerControls.ForEach(bt => bt.Visible = false);
                            treaDesc = WordTools.SplitLineString(viewTreasureOwner.Treasure.Description, 14, 9, out lineCount, out stringLength, 2, 28, 14);
                        }
                        if (lineCount < 4)
                        {
                            btPlus.Visible = btMinus.Visible = false;
                        }
                        if (lineCount == 4)
                        {
                            // A four-line result ending in ".." is treated as cut short, so Plus
                            // is offered; a four-line text that fits fully gets neither button.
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
                        if (lineCount > 4)
                        {
                            btPlus.Visible = false;
                            btMinus.Visible = true;
                            btMinus.Update();
                            // Minus moves down 32 pixels for each line past four: with 6 lines its
                            // y offset is 271 + 64 = 335.
                            btMinus.Position = backPos + new Vector2(526, 271 + 32 * (lineCount - 4));
                        }
                    }
                }
            }
        }

        public override void Draw()
        {
            this.DrawPre();
            if (this.cityViewType == CityViewType.BuyWeapon || this.cityViewType == CityViewType.SoldWeapon)
            {
                // The translucent backdrop is drawn before DrawBase so that the list or detail
                // content is drawn on top of it.
                CacheManager.Draw(@"MainGame\TalkContent", backPos + new Vector2(18, 134), Color.White * tranAlpha * 0.6f);
            }
            if (!this.DrawBase())
            {
                if (this.cityViewType == CityViewType.BuyWeapon || this.cityViewType == CityViewType.SoldWeapon)
                {
                    DrawDialogue(treasureDialogue, null, Session.Singleton.GameDataExpand.BattleHero);
                    if (viewTreasureOwner == null)
                    {
                        // This local shadows the field of the same name inside this block; the
                        // detail branch below uses the field.
                        ButtonTexture btTreasure = null; TreasureOwner treasureOwner = null;
                        // An empty or null list draws no items, and only the dialogue shows.
                        if (treasureOwnerList != null && treasureOwnerList.Count > 0)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                if (currentPage * 4 + i == treasureOwnerList.Count) break;
                                btTreasure = btTreasureList[currentPage * 4 + i]; treasureOwner = treasureOwnerList[currentPage * 4 + i];
                                btTreasure.Draw(Position);
                                // A placeholder image goes down first so that something shows
                                // where the treasure's own picture is drawn over it.
                                CacheManager.DrawAvatar(@"Share\None.png", Position + btTreasure.Position + new Vector2(3, 3), Color.White);
                                CacheManager.DrawAvatar(@"Avatars\Treasure\" + btTreasure.ID + ".jpg", Position + btTreasure.Position + new Vector2(3, 3), Color.White);
                                Vector2 pos = Vector2.Zero;
                                // Longer names are shifted further left: two characters move 18
                                // right, three move 4, four move -8, and anything else moves -24.
                                if (treasureOwner.Treasure.Name.Length == 2)
                                {
                                    pos = new Vector2(18, 0);
                                }
                                else if (treasureOwner.Treasure.Name.Length == 3)
                                {
                                    pos = new Vector2(4, 0);
                                }
                                else if (treasureOwner.Treasure.Name.Length == 4)
                                {
                                    pos = new Vector2(-8, 0);
                                }
                                else
                                {
                                    pos = new Vector2(-24, 0);
                                }
                                CacheManager.DrawString(CoreGame.Current.LightAncient, treasureOwner.ViewName, Position + btTreasure.Position + new Vector2(10, 175) + pos, Color.Black);
                                // The sell list shows the per-unit price halved with integer
                                // division, so a price of 75 shows as 37.
                                int price = (cityViewType == CityViewType.BuyWeapon ? treasureOwner.Treasure.Price : treasureOwner.Treasure.Price / 2);
                                CacheManager.DrawString(CoreGame.Current.LightAncient, price + (Session.IsEnglish ? "Gold" : "两"), Position + btTreasure.Position + new Vector2(10, 208), SeasonColor.DarkRed);
                            }
                        }
                    }
                    else
                    {
                        // This draws the field, the fixed frame set up in LoadContent, and not one
                        // of the list buttons.
                        this.btTreasure.Draw();
                        CacheManager.DrawAvatar(@"Share\None.png", btTreasure.Position + new Vector2(3, 3), Color.White);
                        CacheManager.DrawAvatar(@"Avatars\Treasure\" + viewTreasureOwner.Name + ".jpg", btTreasure.Position + new Vector2(3, 3), Color.White);

                        Vector2 pos = Vector2.Zero;
                        // Same name-length offsets as in the list view, but with a different base
                        // offset because this frame sits in a different place.
                        if (viewTreasureOwner.Treasure.Name.Length == 2)
                        {
                            pos = new Vector2(30, 175);
                        }
                        else if (viewTreasureOwner.Treasure.Name.Length == 3)
                        {
                            pos = new Vector2(14, 175);
                        }
                        else if (viewTreasureOwner.Treasure.Name.Length == 4)
                        {
                            pos = new Vector2(0, 175);
                        }
                        else
                        {
                            pos = new Vector2(-16, 175);
                        }
                        CacheManager.DrawString(CoreGame.Current.LightAncient, viewTreasureOwner.Treasure.Name, btTreasure.Position + pos, Color.Black);
                        int price = (cityViewType == CityViewType.BuyWeapon ? viewTreasureOwner.Treasure.Price : viewTreasureOwner.Treasure.Price / 2);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, price + (Session.IsEnglish ? "Gold" : "两"), Position + btTreasure.Position + new Vector2(10, 208), SeasonColor.DarkRed);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "剩余", btTreasure.Position + new Vector2(0, 240), Color.Black);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "预算", btTreasure.Position + new Vector2(0, 275), Color.Black);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, viewTreasureOwner.Amount.ToString(), btTreasure.Position + new Vector2(65, 240), SeasonColor.DarkRed);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, Session.Singleton.GameDataExpand.Country.Budget.ToString(), btTreasure.Position + new Vector2(65, 275), SeasonColor.DarkRed);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertEnumName(viewTreasureOwner.Treasure.TreasureDegree.ToString()), backPos + new Vector2(210, 142), Color.Green);
                        CacheManager.DrawString(CoreGame.Current.LightAncient, "【宝物简介】", backPos + new Vector2(300, 142), SeasonColor.DarkRed);
                        // Plus and Minus are drawn only while there is a description; whether each
                        // one is visible was already decided in HandleInput.
                        if (!string.IsNullOrEmpty(treaDesc))
                        {
                            CacheManager.DrawString(CoreGame.Current.LightAncient, treaDesc, backPos + new Vector2(160, 175), Color.Black);
                            btPlus.Draw();
                            btMinus.Draw();
                        }
                        // The quantity selector and stat bonuses show only in the short form,
                        // because the expanded description uses the space they would take.
                        if (treaDescViewLess)
                        {
                            numericSetTexture.Draw(Position, tranAlpha);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "政治   武力   智力   健康", backPos + new Vector2(160, 310), Color.Black);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.PoliticsPlus.ToString(), backPos + new Vector2(220, 310), SeasonColor.DarkRed);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.ForcePlus.ToString(), backPos + new Vector2(316, 310), SeasonColor.DarkRed);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.IntellectPlus.ToString(), backPos + new Vector2(412, 310), SeasonColor.DarkRed);
                            CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + viewTreasureOwner.Treasure.HealthPlus.ToString(), backPos + new Vector2(508, 310), SeasonColor.DarkRed);
                        }
                    }
                }
            }
            // Drawn last so that anything DrawAfter renders lies above the shop content.
            this.DrawAfter();
        }

        public override void Exit()
        {
            // With fade-out enabled, Exit only starts the transition and returns without clearing
            // the screen's reference to the panel.
            if (this.EnableFadeOut)
            {
                this.screenState = ScreenState.TransitionOff;
                return;
            }
            base.Exit();
            // Clearing the screen's reference lets CityViewScreen treat the shop as closed.
            CityViewScreen.Current.blacksmithShopPanel = null;
        }
    }
}
