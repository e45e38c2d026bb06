/*
 * Tracks the customization items one caveman wears and keeps which of them are attached in step
 * with whether a helmet is worn. Items are attached with item.Add(owner) and detached with
 * item.Remove(owner). While HasHelmet is true, every item that is neither clothes nor a helmet
 * stays listed but detached. Toggling HasHelmet applies that rule again to all items.
 */
using System;
using System.Collections.Generic;
using MeIsland.Repositories;

namespace MeIsland.Actors
{
    public class CustomizationCollection
    {
        private readonly List<CustomizationItem> _items = new List<CustomizationItem>();
        private readonly Caveman _owner;
        private bool _hasHelmet;

        public CustomizationCollection(Caveman owner)
        {
            _owner = owner;
        }

        public void Add(CustomizationItem item)
        {
            // Duplicates are rejected so an item is never attached twice.
            if (_items.Contains(item))
                throw new ArgumentException("Item is already in the collection.");

            _items.Add(item);

            // A hidden item is recorded but only attached once the helmet is removed.
            if (!IsHidden(item))
                item.Add(_owner);
        }

        public void AddRange(IEnumerable<CustomizationItem> items)
        {
            foreach (var item in items)
                Add(item);
        }

        public void Remove(CustomizationItem item)
        {
            if (!_items.Contains(item))
                throw new ArgumentException("Item is not in the collection.");

            // Hidden items are not attached, so they are only dropped from the list.
            if (!IsHidden(item))
                item.Remove(_owner);

            _items.Remove(item);
        }

        public void Clear()
        {
            // Calls Remove on every item, hidden ones included.
            for (int i = 0; i < _items.Count; i++)
                _items[i].Remove(_owner);

            _items.Clear();
        }

        public int Count { get { return _items.Count; } }

        public CustomizationItem this[int index]
        {
            get { return _items[index]; }
        }

        public bool HasHelmet
        {
            get { return _hasHelmet; }
            set
            {
                // Only a real change triggers the pass over all items.
                if (_hasHelmet != value)
                {
                    _hasHelmet = value;
                    UpdateIsHidden();
                }
            }
        }

        private bool IsHidden(CustomizationItem item)
        {
            // With a helmet on, a Clothes or Helmet item stays visible and any other type is
            // hidden.
            return _hasHelmet && item.Type != CustomizationType.Clothes && item.Type != CustomizationType.Helmet;
        }

        private void UpdateIsHidden()
        {
            // Detaches every hidden item and attaches every visible one, regardless of its
            // previous state.
            for (int i = 0; i < _items.Count; i++)
            {
                if (IsHidden(_items[i]))
                    _items[i].Remove(_owner);
                else
                    _items[i].Add(_owner);
            }
        }
    }
}
