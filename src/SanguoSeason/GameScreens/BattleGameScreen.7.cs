/*
 * Matches expansion entries against the server's selected expansion, and fades buttons in as
 * avatarTime rises to 0.8.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameObjects;
using SanguoSeason.GamePanels;
using SeasonContracts;
using System;

namespace SanguoSeason.GameScreens
{
    partial class BattleGameScreen : MenuBaseScreen
    {
        private bool IsSelectedExpandLite(GameDataExpandLite ex)
        {
            // Strips "-Market" from the server name, and skips entries whose data file action is
            // "Del".
            return ex.English == this.serverExpandLite.English.Replace("-Market", "") && ex.DataFileLite.Action != "Del";
        }

        private bool IsSelectedExpand(GameDataExpandLite ba)
        {
            // Strips "Market-" instead and ignores the data file action.
            return ba.English == this.serverExpandLite.English.Replace("Market-", "");
        }
        private void OnAvatarPressed(ButtonTexture bt)
        {
            // Clamping at 0.8 and dividing by 0.8 gives alpha 0 to 1, so 0.4 gives 0.5 and 1.2
            // gives 1.
            bt.Alpha = (this.avatarTime > 0.8f ? 0.8f : this.avatarTime) / 0.8f;
            bt.Update(null);
        }

        private void OnOtherSelectPressed(ButtonTexture bt)
        {
            bt.Alpha = (this.avatarTime > 0.8f ? 0.8f : this.avatarTime) / 0.8f;
            bt.Update(null);
        }
    }
}
