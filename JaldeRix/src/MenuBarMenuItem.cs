/*
 * Describes one menu entry: its title, nested sub-items, a clickability flag, and an event that
 * Clicked raises.
 */
using System.Collections.Generic;

namespace JaldeRix
{
    public class MenuBarMenuItem
    {
        public delegate void MenuBarMenuItemClicked();
        public string Title { get; set; }

        public List<MenuBarMenuItem> SubItems { get; set; }
        public event MenuBarMenuItemClicked MenuBarMenuItemClickedEvent;

        public bool CanClick { get; set; } // Should this item be clickable?

        public MenuBarMenuItem()
        {
            CanClick = true;
            SubItems = new List<MenuBarMenuItem>();
        }

        /// <summary>
        /// Returns true only when a handler was attached and invoked; false means there was no
        /// subscriber.
        /// </summary>
        public bool Clicked()
        {
            if(MenuBarMenuItemClickedEvent != null)
            {
                MenuBarMenuItemClickedEvent();
                return true;
            }
            return false;
        }
    }
}
