// Stand-in for ObjectListView (BrightIdeasSoftware), which NuGet does not serve here: a WinForms
// ListView that shows one row per model object, written from the calls GaldaRia's Form1 makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class OLVColumn : ColumnHeader
    {
        public OLVColumn()
        {
        }

        public OLVColumn(string title, string aspectName)
        {
            Text = title;
            AspectName = aspectName;
        }

        /// <summary>
        /// A property path on the model object, such as "MivolixNetDevice.IPAddress".
        /// </summary>
        public string AspectName { get; set; }

        public Func<object, object> AspectGetter { get; set; }

        /// <summary>
        /// Returns the image key (a string) or index (an int) of the row, for the first column.
        /// </summary>
        public Func<object, object> ImageGetter { get; set; }

        private object GetAspectByName(object model)
        {
            if (string.IsNullOrEmpty(AspectName))
            {
                return null;
            }
            foreach (var name in AspectName.Split('.'))
            {
                if (model == null)
                {
                    return null;
                }
                // Only public properties are looked up, so a segment that names a field or a
                // method gives null here, unlike ObjectListView, whose aspect names can also reach
                // fields and parameterless methods.
                model = model.GetType().GetProperty(name)?.GetValue(model);
            }
            return model;
        }

        internal object GetValue(object model) => AspectGetter != null ? AspectGetter(model) : GetAspectByName(model);
    }

    public class BeforeSortingEventArgs : EventArgs
    {
        public BeforeSortingEventArgs(OLVColumn columnToSort)
        {
            ColumnToSort = columnToSort;
        }

        public OLVColumn ColumnToSort { get; }

        public bool Handled { get; set; }
    }

    public class ObjectListView : ListView, ISupportInitialize
    {
        private List<object> _objects;

        public ObjectListView()
        {
            AllColumns = new List<OLVColumn>();
        }

        public event EventHandler<BeforeSortingEventArgs> BeforeSorting;

        public List<OLVColumn> AllColumns { get; }

        /// <summary>
        /// Stored only: this stub has no cell editing, so the value changes nothing, unlike
        /// ObjectListView, where it sets how much of the cell the editor covers.
        /// </summary>
        public bool CellEditUseWholeCell { get; set; }

        /// <summary>
        /// When set, a row is redrawn whenever its model object raises PropertyChanged.
        /// </summary>
        public bool UseNotifyPropertyChanged { get; set; }

        /// <summary>
        /// Null until the first object is added.
        /// </summary>
        public IEnumerable Objects => _objects?.ToList();

        public IList SelectedObjects => SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).ToList();

        /// <summary>
        /// The selected model object when exactly one row is selected, else null.
        /// </summary>
        public object SelectedObject => SelectedItems.Count == 1 ? SelectedItems[0].Tag : null;

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        public void AddObject(object model)
        {
            (_objects = _objects ?? new List<object>()).Add(model);
            var item = new ListViewItem { Tag = model };
            Fill(item);
            Items.Add(item);
            if (UseNotifyPropertyChanged && model is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += Model_PropertyChanged;
            }
        }

        public void RemoveObjects(ICollection models)
        {
            foreach (var model in models)
            {
                _objects?.Remove(model);
                var item = ItemOf(model);
                if (item != null)
                {
                    Items.Remove(item);
                }
                if (model is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged -= Model_PropertyChanged;
                }
            }
        }

        public void SelectObjects(IList models)
        {
            foreach (ListViewItem item in Items)
            {
                item.Selected = models.Contains(item.Tag);
            }
        }

        /// <summary>
        /// Sorts the rows by the values the column gives for their objects, in ascending order.
        /// </summary>
        public void Sort(OLVColumn column)
        {
            ListViewItemSorter = new ValueComparer(column);
            Sort();
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            var column = (OLVColumn)Columns[e.Column];
            var args = new BeforeSortingEventArgs(column);
            BeforeSorting?.Invoke(this, args);
            if (!args.Handled)
            {
                // Always sorts ascending, so a second click on the same header does not reverse
                // the order, unlike ObjectListView, which flips the sort order when the sorted
                // column is clicked again.
                Sort(column);
            }
        }

        private ListViewItem ItemOf(object model) => Items.Cast<ListViewItem>().FirstOrDefault(i => ReferenceEquals(i.Tag, model));

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Model_PropertyChanged(sender, e)));
                return;
            }
            var item = ItemOf(sender);
            if (item != null)
            {
                Fill(item);
            }
        }

        private void Fill(ListViewItem item)
        {
            var columns = Columns.Cast<OLVColumn>().ToList();
            var texts = columns.Select(c => c.GetValue(item.Tag)?.ToString() ?? "").ToList();
            item.Text = texts.FirstOrDefault() ?? "";
            for (var i = 1; i < texts.Count; i++)
            {
                if (i < item.SubItems.Count)
                {
                    item.SubItems[i].Text = texts[i];
                }
                else
                {
                    item.SubItems.Add(texts[i]);
                }
            }
            var image = columns.FirstOrDefault()?.ImageGetter?.Invoke(item.Tag);
            if (image is string key)
            {
                item.ImageKey = key;
            }
            else if (image is int index)
            {
                item.ImageIndex = index;
            }
        }

        private sealed class ValueComparer : IComparer
        {
            private readonly OLVColumn _column;

            public ValueComparer(OLVColumn column)
            {
                _column = column;
            }

            public int Compare(object x, object y)
            {
                var a = _column.GetValue(((ListViewItem)x).Tag) ?? "";
                var b = _column.GetValue(((ListViewItem)y).Tag) ?? "";
                if (a.GetType() == b.GetType() && a is IComparable comparable)
                {
                    return comparable.CompareTo(b);
                }
                return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
            }
        }
    }
}
