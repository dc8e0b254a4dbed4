/*
 * Signature of ButtonTexture.OnButtonPress handlers: a sender and ButtonPressEventArgs.
 */
namespace SanguoSeason.GamePanels
{
    public delegate void ButtonPressEventHandler(object sender, ButtonPressEventArgs e);
}
