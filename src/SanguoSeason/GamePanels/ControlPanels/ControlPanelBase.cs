/*
 * Base for the side control panels: a Back button that raises OnBack, plus optional Up/Down page
 * buttons that move a one-based page index. Subclasses read pageid and let their paging helper set
 * count, and the base Update enables or disables the page buttons from those two values before
 * updating them. Subclasses call base.Update and base.Draw after their own work; DisplayBack
 * controls whether the bottom strip and Back button are drawn.
 */
using System;
using SanguoSeason.GameManager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.Tools;

namespace SanguoSeason.GamePanels.ControlPanels
{
    public class ControlPanelBase : Panel
    {
        protected bool EnablePage;
        /// <summary>
        /// Total page count, written by subclasses; compared with pageid to stop paging past the
        /// end.
        /// </summary>
        protected int count;
        protected int page;
        protected ButtonTexture btBack;
        protected ButtonTexture btUp;
        protected ButtonTexture btDown;
        public event EventHandler<EventArgs> OnBack;

        protected bool DisplayBack = true;
        /// <summary>
        /// One-based current page; the Up and Down handlers change it without clamping, so the
        /// Enable flags set in Update are what keep it in range.
        /// </summary>
        protected int pageid = 1;

        /// <summary>
        /// Reflects only the Back button, not the page buttons.
        /// </summary>
        public bool MouseOver
        {
            get
            {
                return this.btBack.MouseOver;
            }
        }

        /// <summary>
        /// With enablePage false, btUp and btDown stay null, and every use of them is guarded by
        /// EnablePage.
        /// </summary>
        public ControlPanelBase(bool enablePage)
        {
            EnablePage = enablePage;
            if (EnablePage)
            {
                btUp = new ButtonTexture("Share\\UpAndDown", "Up", new Vector2(20, 433));
                btUp.OnButtonPress += new ButtonPressEventHandler((sender, e) =>
                {
                    pageid--;
                });
                btDown = new ButtonTexture("Share\\UpAndDown", "Down", new Vector2(82, 433));
                btDown.OnButtonPress += new ButtonPressEventHandler((sender, e) =>
                {
                    pageid++;
                });
            }
            btBack = new ButtonTexture("Share\\Back", "Back", new Vector2(150 + 2, 430));
            btBack.OnButtonPress += new ButtonPressEventHandler((sender, e) =>
                {
                    // Raised with null sender and null args, so handlers must not rely on either.
                    if (OnBack != null)
                        OnBack(null, null);
                });
        }

        public virtual void ClearOnBack()
        {
            OnBack = null;
        }

        public override void Update(Vector2 vecBackBase, float elapsedTime)
        {
            if (EnablePage)
            {
                // Everything is re-enabled each frame, then narrowed: for count 3 and pageid 3, Up
                // stays enabled and Down is disabled; for count 1, both are disabled.
                btUp.Enable = btDown.Enable = btBack.Enable = true;
                if (pageid == 1) btUp.Enable = false;
                if (pageid == count) btDown.Enable = false;
                if (count <= 1) btUp.Enable = btDown.Enable = false;
                btUp.Update(vecBackBase);
                btDown.Update(vecBackBase);
            }
            // The Back button is still updated when DisplayBack is false, it is just not drawn.
            btBack.Update(vecBackBase);
            base.Update(vecBackBase, elapsedTime);
        }

        public virtual void Draw(Vector2 vecBackBase, Color alphaColor, float alpha)
        {
            if (DisplayBack)
            {
                CacheManager.Draw("MainGame\\InfoBottom", vecBackBase + new Vector2(3, 430), alphaColor);
            }

            if (EnablePage)
            {
                btUp.Draw(vecBackBase, alphaColor);
                btDown.Draw(vecBackBase, alphaColor);
            }

            if (DisplayBack)
            {
                btBack.Draw(vecBackBase, alphaColor);
            }
        }
    }
}
