/*
 * Abstract base for main content panels; its Draw paints the shared main background at backPos
 * with tranColor.
 */
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;

namespace SanguoSeason.GamePanels.ContentPanels
{
    public abstract class MainContentPanel : ContentPanel
    {
        public MainContentPanel()
            : base()
        {
        }

        public override void Draw()
        {
            CacheManager.Draw("MainGame\\MainBackground", backPos, tranColor);
        }
    }
}
