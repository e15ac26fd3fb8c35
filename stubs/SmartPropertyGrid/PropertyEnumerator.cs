// Stand-in for the commercial VisualHint SmartPropertyGrid, which no registry here serves: a row
// of the grid, its value, and the event arguments that name a row.
using System;

namespace VisualHint.SmartPropertyGrid
{
    public class PropertyEnumerator
    {
        private readonly Property _property;

        internal PropertyEnumerator(PropertyValue value)
        {
            _property = new Property(value);
        }

        public Property Property
        {
            get { return _property; }
        }
    }

    public class Property
    {
        private readonly PropertyValue _value;

        internal Property(PropertyValue value)
        {
            _value = value;
        }

        public PropertyValue Value
        {
            get { return _value; }
        }
    }

    public class PropertyValue
    {
        internal readonly PropertyGrid Grid;
        internal readonly string Comment;
        internal readonly string Category;
        private readonly string _name;
        private readonly Type _underlyingType;
        private object _value;
        private bool _readOnly;

        internal PropertyValue(PropertyGrid grid, string name, Type type, object value, string comment, string category)
        {
            Grid = grid;
            _name = name;
            _underlyingType = type;
            _value = value;
            Comment = comment;
            Category = category;
        }

        public string Name
        {
            get { return _name; }
        }

        public Type UnderlyingType
        {
            get { return _underlyingType; }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                Grid.ShowRows();
            }
        }

        public object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// A row holds one value, whatever the index.
        /// </summary>
        public object GetValue(int index)
        {
            return _value;
        }

        /// <summary>
        /// Null blanks the row.
        /// </summary>
        public void SetValue(object value)
        {
            _value = value;
            Grid.ShowRows();
        }
    }

    public class PropertyEventArgs : EventArgs
    {
        private readonly PropertyEnumerator _propertyEnum;

        public PropertyEventArgs(PropertyEnumerator propertyEnum)
        {
            _propertyEnum = propertyEnum;
        }

        public PropertyEnumerator PropertyEnum
        {
            get { return _propertyEnum; }
        }
    }

    public class PropertyChangedEventArgs : PropertyEventArgs
    {
        public PropertyChangedEventArgs(PropertyEnumerator propertyEnum) : base(propertyEnum)
        {
        }
    }
}
