/*
 * Describes one cosmetic option for a caveman and turns it on or off by showing or hiding a named
 * node under that caveman. Every constructor takes the next byte Id from one shared static
 * counter, so Ids follow creation order. The four constructors differ only in whether a Guid key
 * and a list of disallowed types are supplied. Add and Remove search the caveman's node tree for
 * TargetName and set that node's IsVisible. They do nothing when TargetName is null or empty, or
 * when no node is found.
 */
using System;
using Bismuth.Framework.SceneGraph;
using MeIsland.Actors;

namespace MeIsland.Repositories
{
    public class CustomizationItem
    {
        /// <summary>
        /// Shared zero-length array that the constructors without a disallowed-types parameter use,
        /// so DisallowedTypes is empty there rather than null.
        /// </summary>
        private static CustomizationType[] _empty = new CustomizationType[0];
        /// <summary>
        /// Every constructor increments this counter. Being a byte, it wraps from 255 back to 0, so
        /// after 256 items the Ids repeat.
        /// </summary>
        private static byte _idCounter = 0;

        public byte Id { get; private set; }
        public Guid Key { get; private set; }
        public CustomizationType Type { get; private set; }
        public string Name { get; private set; }
        public string TargetName { get; private set; }
        public CustomizationType[] DisallowedTypes { get; private set; }

        public CustomizationItem(CustomizationType type, string name, string targetName)
        {
            Id = _idCounter++;
            Type = type;
            Name = name;
            TargetName = targetName;
            Key = Guid.Empty;
            DisallowedTypes = _empty;
        }

        public CustomizationItem(CustomizationType type, string name, string targetName, Guid key)
        {
            Id = _idCounter++;
            Type = type;
            Name = name;
            TargetName = targetName;
            Key = key;
            DisallowedTypes = _empty;
        }

        public CustomizationItem(CustomizationType type, string name, string targetName, params CustomizationType[] disallowedTypes)
        {
            Id = _idCounter++;
            Type = type;
            Name = name;
            TargetName = targetName;
            Key = Guid.Empty;
            DisallowedTypes = disallowedTypes;
        }

        public CustomizationItem(CustomizationType type, string name, string targetName, Guid key, params CustomizationType[] disallowedTypes)
        {
            Id = _idCounter++;
            Type = type;
            Name = name;
            TargetName = targetName;
            Key = key;
            DisallowedTypes = disallowedTypes;
        }

        /// <summary>
        /// Looks up the node by name starting at the caveman and makes it visible. Remove does the
        /// reverse with the same guards.
        /// </summary>
        public virtual void Add(Caveman caveman)
        {
            if (string.IsNullOrEmpty(TargetName))
                return;

            var item = NodeTree.Find<INode>(caveman, TargetName);
            if (item != null)
            {
                item.IsVisible = true;
            }
        }

        public virtual void Remove(Caveman caveman)
        {
            if (string.IsNullOrEmpty(TargetName))
                return;

            var item = NodeTree.Find<INode>(caveman, TargetName);
            if (item != null)
            {
                item.IsVisible = false;
            }
        }
    }
}
