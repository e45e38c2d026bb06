/*
 * Shows objects as a vertical stack of ListBoxItem children and tracks at most one selection.
 * AddItem wraps an object in an item labeled with its ToString text. Arrange lays the items out
 * top to bottom every frame, and a click on an item calls back into Select to move the IsSelected
 * flag.
 */
using System.Collections.Generic;
using System.Linq;
using Bismuth.Framework;
using Microsoft.Xna.Framework;

namespace MeIsland.UI
{
    public class ListBox : UIElement
    {
        private readonly List<ListBoxItem> _listBoxItems = new List<ListBoxItem>();
        private ListBoxItem _selectedListBoxItem;

        public ListBox()
        {
            Padding = 1f;
        }

        public object SelectedItem
        {
            get { return _selectedListBoxItem == null ? null : _selectedListBoxItem.Item; }
            // Setting an object that is not in the list clears the selection, because
            // GetContainerForItem then returns null.
            set { Select(GetContainerForItem(value)); }
        }

        public float Padding { get; set; }

        private ListBoxItem GetContainerForItem(object item)
        {
            for (int i = 0; i < _listBoxItems.Count; i++)
            {
                // Uses Equals, so an equal value matches, not only the same instance.
                if (Equals(_listBoxItems[i].Item, item))
                {
                    return _listBoxItems[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the IsSelected flag: the previous item loses it before the new one gains it, and
        /// the new one may be null.
        /// </summary>
        internal void Select(ListBoxItem listBoxItem)
        {
            if (_selectedListBoxItem != null)
            {
                _selectedListBoxItem.IsSelected = false;
            }

            _selectedListBoxItem = listBoxItem;

            if (_selectedListBoxItem != null)
            {
                _selectedListBoxItem.IsSelected = true;
            }
        }

        public virtual void AddItem(object item)
        {
            BoundingBox2 innerBounds = Bounds;
            innerBounds.Min += new Vector2(Padding);
            innerBounds.Max -= new Vector2(Padding);

            ListBoxItem listBoxItem = CreateListBoxItem();
            listBoxItem.Item = item;
            listBoxItem.Text = item.ToString();
            // Each row spans the padded width and is 20 units tall; Arrange decides its vertical
            // place.
            listBoxItem.Bounds = new BoundingBox2(innerBounds.Min.X, 0f, innerBounds.Max.X, 20f);
            listBoxItem.Initialize();

            _listBoxItems.Add(listBoxItem);
            Children.Add(listBoxItem);
            Arrange();
        }

        public virtual void RemoveItem(object item)
        {
            // Matches with ==, which on object compares references, unlike SelectedItem's Equals;
            // an absent item removes nothing.
            ListBoxItem itemToRemove = _listBoxItems.FirstOrDefault(i => i.Item == item);
            if (_selectedListBoxItem == itemToRemove)
            {
                _selectedListBoxItem = null;
            }

            _listBoxItems.Remove(itemToRemove);
            Children.Remove(itemToRemove);
            Arrange();
        }

        public virtual void ClearItems()
        {
            _selectedListBoxItem = null;
            _listBoxItems.ForEach(i => Children.Remove(i));
            _listBoxItems.Clear();
        }

        protected override bool ComputeIsMouseOver()
        {
            // The list never reports hover itself; items handle their own mouse input.
            return false;
        }

        protected virtual ListBoxItem CreateListBoxItem()
        {
            return new ListBoxItem();
        }

        protected virtual void Arrange()
        {
            var position = new Vector2(0f, Padding);
            for (int childrenIndex = 0; childrenIndex < Children.Count; childrenIndex++)
            {
                var item = Children[childrenIndex] as ListBoxItem;
                if (item == null)
                {
                    continue;
                }

                item.Transform.Position = position;
                // Steps down by each item's Bounds.Max.Y: with Padding 1 and 20-unit rows, items
                // sit at 1, 21 and 41.
                position.Y += item.Bounds.Max.Y;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Re-arranged every frame, so the layout follows any change to Children.
            Arrange();
        }
    }
}
