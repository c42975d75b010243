/*
 * Holds a selection of items of type T: a collection of selected items plus a separate current
 * item with an active flag, whose changes are announced through the base model's PropertyChanged.
 * Setting CurrentItem moves the current item and leaves it inactive, while SetCurrentItemActivate
 * moves it and marks it active in one call. Item equality uses object.Equals, so reference types
 * without an Equals override compare by identity.
 */
using Braveren.ObjectModel;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// SelectionModel manages a list of selected objects.  It also manages a 'current item' which is used for keyboard-based
    /// operations (via arrow keys).  The current item does not have to be selected (if multi-select is allowed).
    /// </summary>
    public class SelectionModel<T> : Model
    {
        /// <summary>
        /// True if an item is the current item
        /// </summary>
        private bool _hasCurrentItem = false;
        /// <summary>
        /// Current item
        /// </summary>
        private T _currentItem;
        /// <summary>
        /// flag for the current item being "selected" with Enter
        /// </summary>
        private bool _isCurrentItemActive = false;
        /// <summary>
        /// list of selected items
        /// </summary>
        private BraverenObservableCollection<T> _selectedItems = new BraverenObservableCollection<T>();

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public BraverenObservableCollection<T> SelectedItems
        {
            // Returns the live collection; the selection changes by adding to or removing from it
            // directly, and this model raises no notification of its own for that.
            get { return _selectedItems; }
        }

        /// <summary>
        /// True if an item is the current item; false if no item is current
        /// </summary>
        public bool HasCurrentItem
        {
            get { return this._hasCurrentItem; }
        }

        /// <summary>
        /// Gets/Sets the current item
        /// </summary>
        public T CurrentItem
        {
            get { return this._currentItem; }
            set
            {
                // _hasCurrentItem lets the first assignment through even when the value equals the
                // unset field. For T as int, setting 0 first stores it and raises CurrentItem
                // although _currentItem was already 0. Setting an equal value again does nothing.
                if (!_hasCurrentItem || !object.Equals(_currentItem, value))
                {
                    this._currentItem = value;
                    this._hasCurrentItem = true;
                    // Moving the current item clears the active flag; IsCurrentItemActive is
                    // announced after CurrentItem when it was set.
                    bool wasActive = _isCurrentItemActive;
                    _isCurrentItemActive = false;
                    this.OnPropertyChanged("CurrentItem");
                    if (wasActive)
                        this.OnPropertyChanged("IsCurrentItemActive");
                }
            }
        }

        /// <summary>
        /// This method sets the current item to an item, with no caching of what the current item was before
        /// and with a check for "IsCurrentItemActive" for speed when switching through items (i.e. no need to
        /// fire events when IsCurrentItemActive goes from true to true)
        ///
        /// This method will be useful in the implementation of keyboard navigation of lists and grids.
        /// </summary>
        public void SetCurrentItemActivate(T item)
        {
            bool itemChanged = false;
            bool itemActiveChanged = false;

            if (!_hasCurrentItem || !object.Equals(_currentItem, item))
            {
                _currentItem = item;
                _hasCurrentItem = true;
                itemChanged = true;
            }
            if (!_isCurrentItemActive)
            {
                _isCurrentItemActive = true;
                itemActiveChanged = true;
            }
            // Both fields are updated before either notification, so a CurrentItem handler already
            // sees the new active flag. Example: with X current and inactive, passing X raises
            // only IsCurrentItemActive; passing Y while active raises only CurrentItem.
            if (itemChanged)
                this.OnPropertyChanged("CurrentItem");
            if (itemActiveChanged)
                this.OnPropertyChanged("IsCurrentItemActive");
        }

        /// <summary>
        /// This property indicates whether the CurrentItem is really "current", in other words a visual
        /// indication of selection ("underlining" for TextBlock widgets) should be made.
        ///
        /// This separates the user hitting up and down ("changing" the item) from hitting Enter ("activating" the item).
        /// </summary>
        public bool IsCurrentItemActive
        {
            get { return _isCurrentItemActive; }
        }

        /// <summary>
        /// Returns whether or not the element is in the _selectedItems list
        /// </summary>
        public bool IsSelected( T elem )
        {
            // Tests membership in the same collection that SelectedItems returns, using that
            // collection's Contains.
            return _selectedItems.Contains(elem);
        }
    }
}
