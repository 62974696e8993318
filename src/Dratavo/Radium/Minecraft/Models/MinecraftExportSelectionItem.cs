using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Common.Base;
using Dratavo.Radium.Extensions;

namespace Dratavo.Radium.Minecraft.Models
{
    // This is the main model for a file/folder in the export treeview.
    // In addition to name and path, it contains information about child files and a few properties that can be used to determine
    // if selection state needs to be disabled by default and if the IsSelected property may be null.
    public class MinecraftExportSelectionItem : BaseClass
    {
        // Stores whether this item is disabled.
        private bool _isDisabled;

        // Stores whether this item has an unknown initial state.
        private bool? _isUnknown;

        // Stores reference to the parent item.
        private MinecraftExportSelectionItem _parent;

        // Stores whether this item is selected, not selected or hasn't been determined.
        private bool? _isSelected = false;

        // Stores validity of this item.
        private bool _isValid = true;

        /// <summary>
        /// Children starts as an empty list, so recursive walks can read Children.Count without a
        /// null check.
        /// </summary>
        public MinecraftExportSelectionItem(string name, string path)
        {
            Name = name;
            Path = path;
            Children = new List<MinecraftExportSelectionItem>();
        }

        // Expose properties

        public string Name { get; set; }
        public string Path { get; set; }
        public FolderSelectionType Type { get; set; }

        // If true, this item is disabled.
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                _isDisabled = value;
                OnPropertyChanged("IsDisabled");
            }
        }

        // If true, this item has a checkbox that is checked
        // If false, this item has a checkbox that is not checked
        // If null, this item has a checkbox that is in an indeterminate state
        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        // If true, this file is valid for modpack contents to be exported
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                _isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        // If true, this item can have null selected values
        // This is used for mods, which should always prompt for an initial state
        public bool? IsUnknown
        {
            get { return _isUnknown; }
            set
            {
                _isUnknown = value;
                OnPropertyChanged("IsUnknown");
            }
        }

        public List<MinecraftExportSelectionItem> Children { get; set; }

        // While the view is active, the user can change the selection states of child items.
        // This method determines what the selection state of this item should be.
        // Note that this method recurses through all child items, starting at the root.
        public void RefreshNullStates()
        {
            // A leaf keeps whatever selection it was given; only folders derive their state from
            // descendants.
            if (Children.Count == 0)
            {
                return;
            }

            // Refresh all children
            foreach (var child in Children)
            {
                // Children are refreshed first so that nested folder states are current before
                // this level counts them.
                child.RefreshNullStates();
            }

            // Get the number of unselected nested children and all nested children
            int selectedCount = Children.SelectNestedChildren(t => t.Children).Count(t => t.IsSelected == false);
            // Counts every descendant at every depth, folders included. For example, 3 of 5
            // unselected gives null, 5 of 5 gives false, and 0 of 5 gives true.
            int totalCount = Children.SelectNestedChildren(t => t.Children).Count();

            // If all children are unselected, we return false state
            if (selectedCount == totalCount)
            {
                // The backing field is set directly and one notification is raised at the end, so
                // the state is never pushed back through the IsSelected setter.
                _isSelected = false;
            }
            // If all children are selected, we return true state
            else if (selectedCount == 0)
            {
                _isSelected = true;
            }
            // If some children are unselected or unknown, we return null state
            else
            {
                _isSelected = null;
            }

            OnPropertyChanged("IsSelected");
        }

        // When this object is created from a folder scan, we set the parent node.
        // This method is called after scanning is complete.
        public void Initialize()
        {
            // Parent links are set here and not in the constructor, because nodes are built
            // bottom-up before any parent exists.
            foreach (var child in Children)
            {
                child._parent = this;
                child.Initialize();
            }
        }

        // Recursively select or unselect all children
        public void SelectChildren(bool select)
        {
            // The node's own state is set before its children, so a folder with no children still
            // takes the new value.
            _isSelected = select;
            OnPropertyChanged("IsSelected");

            if (Children.Count == 0)
            {
                return;
            }

            foreach (var child in Children)
            {
                child.SelectChildren(select);
            }
        }

        // If we select a node, this re-select the parent node so it doesn't show a false state.
        public void SelectParents(bool select)
        {
            // A root node, or a node on which Initialize was never called, has no parent, and the
            // upward walk stops here.
            if (_parent == null)
            {
                return;
            }

            // Only selecting walks up the tree. Unselecting leaves ancestors unchanged until
            // RefreshNullStates recomputes them.
            if (select)
            {
                _parent.IsSelected = true;
                _parent.SelectParents(true);
            }
        }
    }
}
