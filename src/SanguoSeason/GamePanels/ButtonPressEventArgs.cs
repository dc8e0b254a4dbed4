/*
 * Event arguments type with no data of its own beyond EventArgs.
 */
using System;

namespace SanguoSeason.GamePanels
{
	public class ButtonPressEventArgs : EventArgs
	{
        public ButtonPressEventArgs()
        {
        }
    }
}
