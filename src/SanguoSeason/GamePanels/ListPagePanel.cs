/*
 * Pages a list of string IDs as selectable buttons, with up and down buttons to change page.
 * CreateList builds one button per ID and forwards its press through AfterPress; btSelectListPaged
 * then cuts the current page out with GenericTools.GetPageList and lays out its buttons in one,
 * two or three columns. That paging call is also what fills pageCount, so Update's enabling of the
 * next button depends on a page having been processed. SetPosition must run after BtPrePosition
 * and BtNextPosition are set, because the constructor places the buttons at those fields' values
 * at that time.
 */
namespace SanguoSeason.GamePanels
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SanguoSeason.GameManager;
    using SanguoSeason.Tools;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class ListPagePanel
    {
        private List<ButtonTexture> btSelectList = new List<ButtonTexture>();
        /// <summary>
        /// Number of pages, written by GetPageList through its perPageCount argument; stays 0 until
        /// a page is processed.
        /// </summary>
        private int pageCount;
        /// <summary>
        /// Page number after GetPageList clamps pageIndex into 1..pageCount; pageIndex itself is
        /// never clamped here.
        /// </summary>
        private int page;
        private int pageid = 1;
        private int prePageIndex = 1;
        private int prePageid = 1;
        private string[] selectList;
        public Microsoft.Xna.Framework.Vector2 Position = Microsoft.Xna.Framework.Vector2.Zero;
        public Microsoft.Xna.Framework.Vector2 BtPrePosition = Microsoft.Xna.Framework.Vector2.Zero;
        public Microsoft.Xna.Framework.Vector2 BtNextPosition = Microsoft.Xna.Framework.Vector2.Zero;
        public ListPageMode ListPageMode;
        private ButtonTexture btPre;
        private ButtonTexture btNext;
        /// <summary>
        /// Items per page; each layout mode fills it as rows of one, two or three.
        /// </summary>
        public int PageCount = 6;
        public int pageIndex = 1;

        public event ButtonPressEventHandler AfterPress;

        public ListPagePanel(string[] list)
        {
            this.selectList = list;
            this.btPre = new ButtonTexture("Share\\UpAndDown", "Up", new Microsoft.Xna.Framework.Vector2?(this.BtPrePosition));
            // The page buttons only change pageIndex; the visible page changes the next time
            // btSelectListPaged is read.
            this.btPre.OnButtonPress += delegate (object sender, ButtonPressEventArgs e) {
                if (this.pageIndex > 1)
                {
                    this.pageIndex--;
                }
            };
            this.btPre.Enable = false;
            this.btNext = new ButtonTexture("Share\\UpAndDown", "Down", new Microsoft.Xna.Framework.Vector2?(this.BtNextPosition));
            this.btNext.OnButtonPress += delegate (object sender, ButtonPressEventArgs e) {
                if (this.pageIndex < this.pageCount)
                {
                    this.pageIndex++;
                }
            };
            this.btNext.Enable = false;
        }

        public void CreateList()
        {
            this.CreateList(this.selectList);
        }

        public void CreateList(string[] list)
        {
            this.selectList = list;
            // Replaces all buttons, so handlers on the old ones no longer reach AfterPress through
            // this list.
            this.btSelectList = new List<ButtonTexture>();
            foreach (string str in this.selectList)
            {
                ButtonTexture item = null;
                if (this.ListPageMode == ListPageMode.Default)
                {
                    item = new ButtonTexture("MainGame\\CheckBox", "CheckBox", new Microsoft.Xna.Framework.Vector2?(Microsoft.Xna.Framework.Vector2.Zero));
                }
                else if (this.ListPageMode == ListPageMode.Two)
                {
                    item = new ButtonTexture("MainMenu\\ListSelect", "ListSelect", new Microsoft.Xna.Framework.Vector2?(Microsoft.Xna.Framework.Vector2.Zero));
                }
                else if (this.ListPageMode == ListPageMode.Three)
                {
                    item = new ButtonTexture("MainMenu\\ListSelect", "ListSelect", new Microsoft.Xna.Framework.Vector2?(Microsoft.Xna.Framework.Vector2.Zero));
                }
                // The button's ID holds the list string, so AfterPress handlers can tell the
                // pressed item from the sender.
                item.ID = str;
                item.OnButtonPress += delegate (object sender0, ButtonPressEventArgs e0) {
                    if (this.AfterPress != null)
                    {
                        this.AfterPress(sender0, e0);
                    }
                };
                this.btSelectList.Add(item);
            }
        }

        public List<ButtonTexture> ProcessPage(List<ButtonTexture> btSelectList)
        {
            if (btSelectList == null)
            {
                return new List<ButtonTexture>();
            }
            // Example: 14 buttons, PageCount 6 and pageIndex 3 give pageCount 3 and a page holding
            // items 12 and 13. An empty list gives pageCount 0 and an empty page.
            List<ButtonTexture> list = GenericTools.GetPageList<ButtonTexture>(btSelectList, this.pageIndex.ToString(), this.PageCount, ref this.pageCount, ref this.page);
            for (int i = 0; i < list.Count; i++)
            {
                if (this.ListPageMode == ListPageMode.Default)
                {
                    list[i].Position = this.Position + new Microsoft.Xna.Framework.Vector2(0f, (float) (50 * i));
                }
                else if (this.ListPageMode == ListPageMode.Two)
                {
                    // Two columns 360 apart and rows 100 apart; in mode Three, item 4 lands at
                    // (250, 100).
                    list[i].Position = this.Position + new Microsoft.Xna.Framework.Vector2((float) (360 * (i % 2)), (float) (100 * (i / 2)));
                }
                else if (this.ListPageMode == ListPageMode.Three)
                {
                    list[i].Position = this.Position + new Microsoft.Xna.Framework.Vector2((float) (250 * (i % 3)), (float) (100 * (i / 3)));
                }
            }
            return list;
        }

        public void SetPosition()
        {
            this.btPre.Position = this.BtPrePosition;
            this.btNext.Position = this.BtNextPosition;
        }

        public void Update()
        {
            this.btPre.Update();
            this.btNext.Update();
            this.btPre.Enable = (this.pageIndex > 1) ? true : false;
            // While pageCount is still 0, next stays disabled.
            this.btNext.Enable = (this.pageIndex < this.pageCount) ? true : false;
        }

        public void Draw()
        {
            this.btPre.Draw();
            this.btNext.Draw();
            // Only the paging buttons are drawn here, plus a fixed message when the current page
            // is empty.
            if ((this.btSelectListPaged != null) && (this.btSelectListPaged.Count == 0))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "当前数据为空。", new Microsoft.Xna.Framework.Vector2(35f, 110f) + new Microsoft.Xna.Framework.Vector2(0f, 100f), SeasonColor.DarkRed, false, false);
            }
        }

        /// <summary>
        /// Recomputed on every read, which also refreshes pageCount and page.
        /// </summary>
        public List<ButtonTexture> btSelectListPaged
        {
            get
            {
                return this.ProcessPage(this.btSelectList);
            }
        }
    }
}
