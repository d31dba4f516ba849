/*
 * Extends BindingList so bound controls can sort by a property, and adds public Sort overloads for
 * code to call directly. Every path ends in ApplySortCore, which sorts the backing List<T> in
 * place, remembers the property and direction, and raises a Reset so bindings redraw. The comparer
 * compares the named property, read by reflection, on each item. When the list was created with
 * natural string sorting and the property is a string, runs of digits are compared as numbers;
 * otherwise values are compared through IComparable or their text.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Melledor.StreamingServer
{
    /// <summary>
    /// The sort fields are NonSerialized, so a deserialized list starts unsorted, ascending and
    /// with natural sorting off.
    /// </summary>
    [Serializable()]
    public class SortableBindingList<T> : BindingList<T>
    {
        [NonSerialized()]
        private bool _isSorted;
        [NonSerialized()]
        private bool _naturalStringSort;
        [NonSerialized()]
        private PropertyDescriptor _sortProperty;
        [NonSerialized()]
        private ListSortDirection _sortDirection;

        public SortableBindingList() : this(false)
        {
        }

        public SortableBindingList(bool naturalStringSort) : base()
        {
            _naturalStringSort = naturalStringSort;
        }

        public SortableBindingList(IList<T> list) : this(false, list)
        {
        }

        /// <summary>
        /// Collection&lt;T&gt; wraps the given list rather than copying it, so sorting reorders the
        /// caller's List&lt;T&gt; as well.
        /// </summary>
        public SortableBindingList(bool naturalStringSort, IList<T> list) : base(list)
        {
            _naturalStringSort = naturalStringSort;
        }

        public void Sort()
        {
            // Re-applies the last property and direction; before any successful sort the property
            // is null, so this does nothing.
            ApplySortCore(_sortProperty, _sortDirection);
        }

        public void Sort(string property)
        {
            // The property name is matched ignoring case; an unknown name yields null, so no sort
            // happens and IsSorted becomes false.
            ApplySortCore(FindPropertyDescriptor(property), _sortDirection);
        }

        public void Sort(ListSortDirection direction)
        {
            ApplySortCore(_sortProperty, direction);
        }

        public void Sort(string property, ListSortDirection direction)
        {
            ApplySortCore(FindPropertyDescriptor(property), direction);
        }

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        /// <summary>
        /// Sorts the backing list in place and raises a ListChanged Reset, so bound controls show
        /// the new order.
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            // A null property, from an unknown name or from sorting before any property was
            // chosen, clears the sorted flag without reordering.
            if (property == null)
            {
                _isSorted = false;
                return;
            }

            List<T> list = this.Items as List<T>;
            // Only a List<T> backing store can be sorted in place; a list built over an array, for
            // example, is left unsorted.
            if (list == null)
            {
                _isSorted = false;
                return;
            }

            // Natural ordering is used only when both the flag is set and the property type is
            // exactly string. List.Sort is not stable, so items that compare equal may swap
            // places.
            list.Sort(_naturalStringSort && property.PropertyType == typeof(string)
                ? (IComparer<T>)new NaturalStringPropertyComparer<T>(property, direction)
                : (IComparer<T>)new PropertyComparer<T>(property, direction));
            _sortProperty = property;
            _sortDirection = direction;
            _isSorted = true;
            // A Reset with index -1 tells bound controls to reread the whole list, since every
            // position may have changed.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override bool IsSortedCore
        {
            get { return _isSorted; }
        }

        /// <summary>
        /// Only clears the flag; the items keep their current order and the stored property stays,
        /// so Sort() can re-apply it.
        /// </summary>
        protected override void RemoveSortCore()
        {
            _isSorted = false;
        }

        private PropertyDescriptor FindPropertyDescriptor(string property)
        {
            // Find's second argument makes the lookup case-insensitive.
            return TypeDescriptor.GetProperties(typeof(T))?.Find(property, true);
        }

        private class PropertyComparer<TKey> : IComparer<TKey>
        {
            private PropertyDescriptor _property;
            private ListSortDirection _direction;

            public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
            {
                _property = property;
                _direction = direction;
            }

            /// <summary>
            /// Reads the property by its name on each item's runtime type rather than through the
            /// PropertyDescriptor, then picks the ascending or descending comparison.
            /// </summary>
            public int Compare(TKey xVal, TKey yVal)
            {
                return _direction == ListSortDirection.Descending ? CompareDescending(GetPropertyValue(xVal, _property.Name), GetPropertyValue(yVal, _property.Name))
                    : CompareAscending(GetPropertyValue(xVal, _property.Name), GetPropertyValue(yVal, _property.Name));
            }

            /// <summary>
            /// Not part of IComparer&lt;T&gt;, so List.Sort never calls this or GetHashCode.
            /// </summary>
            public bool Equals(TKey xVal, TKey yVal)
            {
                return xVal.Equals(yVal);
            }

            public int GetHashCode(TKey obj)
            {
                return obj.GetHashCode();
            }

            protected virtual int CompareAscending(object xValue, object yValue)
            {
                // A null value sorts before any non-null value, and two nulls compare equal.
                if (xValue == null)
                {
                    return yValue == null ? 0 : -1;
                }
                if (yValue == null)
                {
                    return 1;
                }
                // For values that are not IComparable, equal values give 0 and unequal ones fall
                // back to comparing their ToString text.
                if (!(xValue is IComparable))
                {
                    if (!xValue.Equals(yValue))
                    {
                        return xValue.ToString().CompareTo(yValue.ToString());
                    }
                    return 0;
                }
                // CompareTo receives the other value as an object, so both items must hold values
                // the first one's type can compare with.
                return ((IComparable)xValue).CompareTo(yValue);
            }

            protected virtual int CompareDescending(object xValue, object yValue)
            {
                // Negating the ascending result reverses the order, so nulls move to the end.
                return CompareAscending(xValue, yValue) * -1;
            }

            private object GetPropertyValue(TKey value, string property)
            {
                // A null item, or a runtime type without this property, yields null, which then
                // sorts as a null value.
                return ((object)value)?.GetType()?.GetProperty(property)?.GetValue(value, null);
            }
        }

        /// <summary>
        /// Used only for string properties when natural sorting is on, so "Item2" sorts before
        /// "Item10".
        /// </summary>
        private class NaturalStringPropertyComparer<TKey> : PropertyComparer<TKey>
        {
            public NaturalStringPropertyComparer(PropertyDescriptor property, ListSortDirection direction) : base(property, direction)
            {
            }

            /// <summary>
            /// Null property values reach Compare(string, string) as null.
            /// </summary>
            protected override int CompareAscending(object xValue, object yValue)
            {
                // Calling Compare with two strings binds to the string overload below, not to the
                // inherited Compare(TKey, TKey).
                return Compare(xValue?.ToString(), yValue?.ToString());
            }

            protected override int CompareDescending(object xValue, object yValue)
            {
                return Compare(xValue?.ToString(), yValue?.ToString()) * -1;
            }

            /// <summary>
            /// If either string is null or becomes empty once spaces are removed, the result is 0,
            /// so such items count as equal to everything. Example: "a2" vs "a10" matches 'a', then
            /// reads the digit runs 2 and 10, and returns -1 because 2 &lt; 10.
            /// </summary>
            public int Compare(string x, string y)
            {
                if (x != null && y != null)
                { 
                    // Spaces are ignored throughout, so "file 10" and "file10" compare equal.
                    x = x.Replace(" ", string.Empty);
                    if (x.Length > 0)
                    { 
                        y = y.Replace(" ", string.Empty);
                        if (y.Length > 0)
                        {
                            var ix = 0;
                            var iy = 0;

                            while (ix < x.Length)
                            {
                                // x still has characters but y is exhausted, so the longer x sorts
                                // after.
                                if (iy >= y.Length)
                                {
                                    return 1;
                                }

                                // At the same position, a digit sorts before a non-digit
                                // character.
                                if (Char.IsDigit(x[ix]))
                                {
                                    if (!Char.IsDigit(y[iy]))
                                    {
                                        return -1;
                                    }

                                    // Each side consumes its whole run of consecutive digits, so
                                    // the two indexes can move by different amounts.
                                    var lx = new System.Text.StringBuilder();
                                    var ly = new System.Text.StringBuilder();

                                    while (ix < x.Length && Char.IsDigit(x[ix]))
                                    {
                                        lx.Append(x[ix++]);
                                    }

                                    while (iy < y.Length && Char.IsDigit(y[iy]))
                                    {
                                        ly.Append(y[iy++]);
                                    }

                                    long nx = 0;
                                    long ny = 0;

                                    try
                                    {
                                        nx = Convert.ToInt64(lx.ToString());
                                    }
                                    catch (OverflowException)
                                    {
                                        // A digit run too large for a long is treated as
                                        // Int64.MaxValue, so two such runs compare equal.
                                        nx = Int64.MaxValue;
                                    }

                                    try
                                    {
                                        ny = Convert.ToInt64(ly.ToString());
                                    }
                                    catch (OverflowException)
                                    {
                                        ny = Int64.MaxValue;
                                    }

                                    // Equal numbers, such as "007" and "7", fall through and the
                                    // scan continues after both runs.
                                    if (nx < ny)
                                    {
                                        return -1;
                                    }
                                    else if (nx > ny)
                                    {
                                        return 1;
                                    }
                                }
                                else
                                {
                                    if (Char.IsDigit(y[iy]))
                                    {
                                        return 1;
                                    }
                                    else
                                    {
                                        // Non-digit characters are compared one at a time,
                                        // ignoring case under the invariant culture, so "A" and
                                        // "a" count as equal.
                                        int z = string.Compare(x[ix].ToString(), y[iy].ToString(), StringComparison.InvariantCultureIgnoreCase);
                                        if (z > 0)
                                        {
                                            return 1;
                                        }
                                        else if (z < 0)
                                        {
                                            return -1;
                                        }

                                        ix++;
                                        iy++;
                                    }
                                }
                            }

                            // x ran out first while y still has characters, so the shorter x sorts
                            // before y.
                            if (iy < y.Length)
                            {
                                return -1;
                            }
                        }
                    }
                }

                // Reached when no position decided the order, including the null and empty cases.
                return 0;
            }
        }
    }
}
