using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.SceneGraph
{
    /// <summary>
    /// Base scene graph node. Children is a plain List that callers edit directly; Parent is fixed up
    /// lazily: reading Children marks the node, and the next read of any Parent compares the lists of
    /// the marked nodes with their last seen contents, setting Parent on added children and clearing
    /// it on removed ones.
    /// </summary>
    public class Node : INode
    {
        private static readonly List<Node> _pending = new List<Node>();
        private static readonly object _pendingLock = new object();

        private readonly List<INode> _children = new List<INode>();
        private bool _isPending;
        private INode[] _knownChildren = new INode[0];
        private INode _parent;

        public Node()
        {
            Transform = new Transform(this);
            IsVisible = true;
        }

        public string Name { get; set; }

        public INode Parent
        {
            get
            {
                FlushPending();
                return _parent;
            }
        }

        public List<INode> Children
        {
            get
            {
                if (!_isPending)
                {
                    lock (_pendingLock)
                    {
                        if (!_isPending)
                            _pending.Add(this);
                        _isPending = true;
                    }
                }
                return _children;
            }
        }

        public Transform Transform { get; private set; }

        public bool IsVisible { get; set; }

        public int ZIndex { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Deep copy of this node and its subtree (a new instance of the same type filled by CopyTo).
        /// </summary>
        public virtual INode Clone()
        {
            INode node = (INode)Activator.CreateInstance(GetType());
            CopyTo(node);
            return node;
        }

        /// <summary>
        /// Copies the public settable properties declared by engine (Bismuth.Framework) classes, the
        /// local transform and clones of the children. Properties declared by game classes are not
        /// copied (override Clone to copy them).
        /// </summary>
        public void CopyTo(INode target)
        {
            Type targetType = target.GetType();
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.DeclaringType.Assembly != typeof(Node).Assembly || !property.CanRead
                    || property.GetIndexParameters().Length > 0 || property.GetGetMethod() == null)
                    continue;
                PropertyInfo targetProperty = targetType.GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (targetProperty == null || targetProperty.GetSetMethod() == null
                    || !targetProperty.PropertyType.IsAssignableFrom(property.PropertyType))
                    continue;
                targetProperty.SetValue(target, property.GetValue(this));
            }

            Transform.CopyTo(target.Transform);
            foreach (INode child in Children)
                target.Children.Add(child.Clone());
        }

        private static void FlushPending()
        {
            if (_pending.Count == 0)
                return;
            lock (_pendingLock)
            {
                foreach (Node node in _pending)
                {
                    node._isPending = false;
                    node.SyncChildren();
                }
                _pending.Clear();
            }
        }

        private void SyncChildren()
        {
            if (_knownChildren.Length == _children.Count)
            {
                int i = 0;
                while (i < _knownChildren.Length && ReferenceEquals(_knownChildren[i], _children[i]))
                    i++;
                if (i == _knownChildren.Length)
                    return;
            }

            foreach (INode old in _knownChildren)
            {
                Node node = old as Node;
                if (node != null && node._parent == this && !_children.Contains(old))
                    node._parent = null;
            }

            foreach (INode child in _children)
            {
                Node node = child as Node;
                if (node != null)
                    node._parent = this;
            }

            _knownChildren = _children.ToArray();
        }
    }
}
