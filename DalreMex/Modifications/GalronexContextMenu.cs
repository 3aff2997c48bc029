/*
 * A context menu whose items are found by header text, so they can be shown, hidden, enabled or
 * created by label.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalreMex.Modifications
{
    public class GalronexContextMenu : ContextMenu
    {
        /// <summary>
        /// Only the first item whose header matches is changed. Every item is cast to MenuItem, so
        /// any other kind of item throws.
        /// </summary>
        public void ChangeVisibility(string text, Visibility visibility)
        {
            foreach (MenuItem item in Items)
            {
                if(item.Header.ToString() == text)
                {
                    item.Visibility = visibility;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null when no header matches.
        /// </summary>
        public MenuItem GetMenuItem(string text)
        {
            return Items.Cast<MenuItem>().FirstOrDefault(item => item.Header.ToString() == text);
        }

        /// <summary>
        /// Unlike ChangeVisibility, this updates every item with a matching header.
        /// </summary>
        public void EnableDisableItem(string text, bool isEnabled)
        {
            foreach (MenuItem item in Items)
            {
                if (item.Header.ToString() == text)
                {
                    item.IsEnabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// The item is added last and returned so the caller can attach handlers.
        /// </summary>
        public MenuItem CreateItem(string text)
        {
            var menuItem = new MenuItem
            {
                Header = text
            };
            Items.Add(menuItem);
            return menuItem;
        }
    }
}
