// Stand-in for the commercial VisualHint SmartPropertyGrid, which no registry here serves. It has
// only the members that LiveForm's properties dialog calls and hands the editing on to
// System.Windows.Forms.PropertyGrid: every appended property is one row of that grid.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
    public class PropertyGrid : Panel, ISupportInitialize
    {
        public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly System.Windows.Forms.PropertyGrid _grid = new System.Windows.Forms.PropertyGrid();
        private readonly List<PropertyEnumerator> _rows = new List<PropertyEnumerator>();

        public PropertyGrid()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.ToolbarVisible = false;
            Controls.Add(_grid);
        }

        public Color PropertyLabelBackColor
        {
            get { return _grid.LineColor; }
            set { _grid.LineColor = value; }
        }

        public Color PropertyValueBackColor
        {
            get { return _grid.ViewBackColor; }
            set { _grid.ViewBackColor = value; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Clear()
        {
            _rows.Clear();
            ShowRows();
        }

        /// <summary>
        /// A category: the rows appended under it are grouped by its label.
        /// </summary>
        public PropertyEnumerator AppendRootCategory(int id, string label)
        {
            return new PropertyEnumerator(new PropertyValue(this, label, null, null, null, null));
        }

        public PropertyEnumerator AppendManagedProperty(PropertyEnumerator parent, int id, string label, Type type, object value, string comment)
        {
            var row = new PropertyEnumerator(new PropertyValue(this, label, type, value, comment, parent.Property.Value.Name));
            _rows.Add(row);
            ShowRows();
            return row;
        }

        internal void ShowRows()
        {
            _grid.SelectedObject = new RowSet(_rows);
        }

        internal void OnPropertyChanged(PropertyEnumerator row)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(row));
        }

        /// <summary>
        /// The object that the framework's grid shows: one property a row.
        /// </summary>
        private class RowSet : CustomTypeDescriptor
        {
            private readonly PropertyDescriptorCollection _properties;

            public RowSet(IEnumerable<PropertyEnumerator> rows)
            {
                var properties = new List<PropertyDescriptor>();
                foreach (PropertyEnumerator row in rows)
                    properties.Add(new RowDescriptor(row));
                _properties = new PropertyDescriptorCollection(properties.ToArray());
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                return _properties;
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return _properties;
            }

            public override object GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }
        }

        /// <summary>
        /// Reads and writes one row's value; a write from the grid is the user's edit.
        /// </summary>
        private class RowDescriptor : PropertyDescriptor
        {
            private readonly PropertyEnumerator _row;

            public RowDescriptor(PropertyEnumerator row)
                : base(row.Property.Value.Name, new Attribute[]
                {
                    new CategoryAttribute(row.Property.Value.Category),
                    new DescriptionAttribute(row.Property.Value.Comment ?? "")
                })
            {
                _row = row;
            }

            public override Type ComponentType
            {
                get { return typeof(RowSet); }
            }

            public override bool IsReadOnly
            {
                get { return _row.Property.Value.ReadOnly; }
            }

            public override Type PropertyType
            {
                get { return _row.Property.Value.UnderlyingType; }
            }

            public override object GetValue(object component)
            {
                return _row.Property.Value.GetValue();
            }

            public override void SetValue(object component, object value)
            {
                _row.Property.Value.SetValue(value);
                _row.Property.Value.Grid.OnPropertyChanged(_row);
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
