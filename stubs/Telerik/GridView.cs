// Stand-in for Telerik UI for WPF GridView (RadGridView and its columns, rows, cells, commands
// and event arguments). The grid hands on to WPF's DataGrid: each GridViewDataColumn becomes a
// DataGrid column, rows are GridViewRows and header cells GridViewHeaderCells, and the grid raises
// the events its views handle with the arguments they read. Its Items act on the source list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public enum SortingState { None, Ascending, Descending }

    /// <summary>
    /// A column of the grid. It is a logical child of its grid, so its bindings (IsVisible) see the
    /// grid's DataContext; the grid shows it through the DataGrid column it builds.
    /// </summary>
    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(GridViewColumn),
            new PropertyMetadata(true, (d, e) =>
            {
                var column = ((GridViewColumn)d).DataGridColumn;
                if (column != null) column.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }));

        /// <summary>
        /// Header is a plain property, copied into the DataGrid column only once, by Build, so
        /// later changes to it (or to IsReadOnly) do not show. In Telerik's grid, Header is a
        /// dependency property whose changes update the column.
        /// </summary>
        public object Header { get; set; }
        public string UniqueName { get; set; }
        public bool IsReadOnly { get; set; }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>The DataGrid column that shows this one, once its grid is initialized.</summary>
        internal DataGridColumn DataGridColumn { get; private set; }

        internal DataGridColumn Build()
        {
            if (DataGridColumn == null)
            {
                DataGridColumn = CreateColumn();
                DataGridColumn.Header = Header;
                DataGridColumn.IsReadOnly = IsReadOnly;
                DataGridColumn.Visibility = IsVisible ? Visibility.Visible : Visibility.Collapsed;
            }
            return DataGridColumn;
        }

        protected virtual DataGridColumn CreateColumn() => new DataGridTextColumn();

        /// <summary>The value this column shows for the item.</summary>
        internal virtual object GetValue(object item) => null;
    }

    public class GridViewBoundColumnBase : GridViewColumn
    {
        private static readonly DependencyProperty ProbeProperty = DependencyProperty.RegisterAttached("Probe", typeof(object), typeof(GridViewBoundColumnBase));

        public Binding DataMemberBinding { get; set; }
        public string DataFormatString { get; set; }
        public DataTemplate CellEditTemplate { get; set; }

        /// <summary>The column's binding with its display format.</summary>
        private Binding DisplayBinding()
        {
            return new Binding
            {
                Path = DataMemberBinding.Path,
                Mode = DataMemberBinding.Mode,
                Converter = DataMemberBinding.Converter,
                ConverterParameter = DataMemberBinding.ConverterParameter,
                StringFormat = DataFormatString ?? DataMemberBinding.StringFormat,
            };
        }

        protected override DataGridColumn CreateColumn()
        {
            if (DataMemberBinding == null)
            {
                return base.CreateColumn();
            }
            if (CellEditTemplate == null)
            {
                return new DataGridTextColumn { Binding = DisplayBinding() };
            }
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, DisplayBinding());
            return new DataGridTemplateColumn
            {
                CellTemplate = new DataTemplate { VisualTree = text },
                CellEditingTemplate = CellEditTemplate,
                SortMemberPath = DataMemberBinding.Path?.Path,
            };
        }

        internal override object GetValue(object item)
        {
            if (DataMemberBinding == null) return null;
            var probe = new DependencyObject();
            BindingOperations.SetBinding(probe, ProbeProperty, new Binding
            {
                Path = DataMemberBinding.Path,
                Source = item,
                Mode = BindingMode.OneTime,
                Converter = DataMemberBinding.Converter,
                ConverterParameter = DataMemberBinding.ConverterParameter,
            });
            return probe.GetValue(ProbeProperty);
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase { }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>The column with this unique name, which defaults to the bound property's name.</summary>
        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(c =>
            (c.UniqueName ?? (c as GridViewBoundColumnBase)?.DataMemberBinding?.Path?.Path) == uniqueName);

        internal GridViewColumn Find(DataGridColumn column) => this.FirstOrDefault(c => c.DataGridColumn == column);
    }

    /// <summary>
    /// Nothing in this stub binds handlers to these commands, so executing one on the grid does
    /// nothing; only ExecutePendingCommand reads them, by comparing each queued command with these
    /// fields. Telerik's grid handles them as its own commands.
    /// </summary>
    public static class RadGridViewCommands
    {
        public static readonly RoutedUICommand BeginEdit = new RoutedUICommand();
        public static readonly RoutedUICommand MoveDown = new RoutedUICommand();
        public static readonly RoutedUICommand MoveEnd = new RoutedUICommand();
        public static readonly RoutedUICommand MoveFirst = new RoutedUICommand();
        public static readonly RoutedUICommand MoveNext = new RoutedUICommand();
        public static readonly RoutedUICommand MoveRight = new RoutedUICommand();
        public static readonly RoutedUICommand MoveTop = new RoutedUICommand();
        public static readonly RoutedUICommand SelectCurrentUnit = new RoutedUICommand();
    }

    public class RadRowItem : DataGridRow
    {
        public bool IsCurrent { get; set; }
    }

    public class SelectionChangeEventArgs : RadRoutedEventArgs
    {
        public IList<object> AddedItems { get; } = new List<object>();
        public IList<object> RemovedItems { get; } = new List<object>();
    }

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent id, System.Collections.IList removedItems, System.Collections.IList addedItems)
            : base(id, removedItems, addedItems) { }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            if (genericHandler is RadSelectionChangedEventHandler handler) handler(genericTarget, this);
            else base.InvokeEventHandler(genericHandler, genericTarget);
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// The grid's items as the code uses them: read from the grid's view, while Add, Remove and
    /// AddNew act on the source list when the grid is bound to one.
    /// </summary>
    public class DataItemCollection : IEnumerable
    {
        private readonly GridViewDataControl grid;

        internal DataItemCollection(GridViewDataControl grid) { this.grid = grid; }

        private ItemCollection View => ((ItemsControl)grid).Items;
        private IList Source => grid.ItemsSource as IList;

        public int Count => View.Count;
        public object this[int index] => View[index];
        public object CurrentItem => View.CurrentItem;

        /// <summary>The position of the grid's current row.</summary>
        public int CurrentPosition => View.IndexOf(grid.CurrentItem);

        public void Refresh() => View.Refresh();
        public IEnumerator GetEnumerator() => ((IEnumerable)View).GetEnumerator();

        public void Add(object item)
        {
            if (Source != null) Source.Add(item); else View.Add(item);
        }

        public void Remove(object item)
        {
            if (Source != null) Source.Remove(item); else View.Remove(item);
        }

        /// <summary>Adds the item the AddingNewDataItem handler gives, or a new item of the list's type.</summary>
        public object AddNew()
        {
            var args = new GridViewAddingNewEventArgs();
            grid.RaiseAddingNewDataItem(args);
            if (args.Cancel) return null;
            object item = args.NewObject;
            if (item == null)
            {
                Type type = Source?.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))?.GetGenericArguments()[0];
                item = type == null ? null : Activator.CreateInstance(type);
            }
            return item == null ? null : AddNewItem(item);
        }

        /// <summary>Adds the item, which becomes the grid's current row.</summary>
        public object AddNewItem(object item)
        {
            Add(item);
            grid.CurrentItem = item;
            return item;
        }
    }

    /// <summary>The column headers of the grid, as GridViewHeaderCells.</summary>
    public class GridViewHeaderPresenter : DataGridColumnHeadersPresenter
    {
        protected override DependencyObject GetContainerForItemOverride() => new GridViewHeaderCell();
    }

    [System.Windows.Markup.ContentProperty("Columns")]
    public abstract class GridViewDataControl : DataGrid
    {
        static GridViewDataControl()
        {
            RowDetailsVisibilityModeProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(DataGridRowDetailsVisibilityMode.Collapsed));
            CanUserAddRowsProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(false));
            CanUserDeleteRowsProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(false));
            HeadersVisibilityProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(DataGridHeadersVisibility.Column));
        }

        protected GridViewDataControl()
        {
            Items = new DataItemCollection(this);
            Columns.CollectionChanged += OnColumnsChanged;
            SortDescriptors.CollectionChanged += (s, e) => ApplySortDescriptors();
        }

        public new GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();
        public new DataItemCollection Items { get; }
        /// <summary>
        /// ShowGroupPanel has no effect here and defaults to false, whereas Telerik's grid shows a
        /// group panel above the headers by default.
        /// </summary>
        public bool ShowGroupPanel { get; set; }
        public IList<ICommand> PendingCommands { get; } = new List<ICommand>();
        public ObservableCollection<Telerik.Windows.Data.ColumnSortDescriptor> SortDescriptors { get; } = new ObservableCollection<Telerik.Windows.Data.ColumnSortDescriptor>();

        public event EventHandler<EventArgs> DataLoaded;
        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;
        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;
        public event EventHandler<GridViewAddingNewEventArgs> AddingNewDataItem;
        public new event EventHandler<GridViewSortingEventArgs> Sorting;
        public new event EventHandler<GridViewRowDetailsEventArgs> LoadingRowDetails;
        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded;
        public new event EventHandler<GridViewRowDetailsEventArgs> RowDetailsVisibilityChanged;

        internal void RaiseAddingNewDataItem(GridViewAddingNewEventArgs args) => AddingNewDataItem?.Invoke(this, args);

        /// <summary>The row whose details hold this grid, if any.</summary>
        public GridViewRow ParentRow
        {
            get
            {
                for (DependencyObject element = System.Windows.Media.VisualTreeHelper.GetParent(this); element != null; element = System.Windows.Media.VisualTreeHelper.GetParent(element))
                {
                    if (element is GridViewRow row) return row;
                }
                return null;
            }
        }

        /// <summary>The column of the last cell edited.</summary>
        private DataGridColumn editedColumn;

        /// <summary>The cell edited, reported as the current one while CellEditEnded or RowEditEnded is raised.</summary>
        private (object Item, DataGridColumn Column)? endingCell;

        public new GridViewColumn CurrentColumn
        {
            get { return Columns.Find(endingCell?.Column ?? base.CurrentColumn); }
            set { base.CurrentColumn = value?.DataGridColumn; }
        }

        private object CurrentCellItem => endingCell?.Item ?? base.CurrentCell.Item;

        /// <summary>The current cell, with its column, value and row.</summary>
        public new GridViewCell CurrentCell => CellOf(CurrentCellItem, CurrentColumn, null);

        public GridViewCellInfo CurrentCellInfo
        {
            get { return new GridViewCellInfo(CurrentCellItem, CurrentColumn); }
            set { base.CurrentCell = new DataGridCellInfo(value.Item, value.Column?.DataGridColumn); }
        }

        /// <summary>
        /// Each call builds a new GridViewCell that is never placed in the visual tree, so
        /// CurrentCell and a row's Cells give detached cells. In Telerik's grid, these are the cell
        /// elements the grid displays.
        /// </summary>
        internal GridViewCell CellOf(object item, GridViewColumn column, object value)
        {
            return new GridViewCell
            {
                Column = column,
                Value = value ?? column?.GetValue(item),
                DataContext = item,
                ParentRow = ItemContainerGenerator.ContainerFromItem(item) as GridViewRow,
            };
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            SyncColumns();
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (GridViewColumn column in e.OldItems ?? new GridViewColumn[0]) RemoveLogicalChild(column);
            foreach (GridViewColumn column in e.NewItems ?? new GridViewColumn[0]) AddLogicalChild(column);
            // Columns declared in XAML are complete only once the grid is initialized.
            if (IsInitialized) SyncColumns();
        }

        private void SyncColumns()
        {
            base.Columns.Clear();
            foreach (var column in Columns) base.Columns.Add(column.Build());
            ApplySortDescriptors();
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new ArrayList();
                for (var items = base.LogicalChildren; items != null && items.MoveNext();) children.Add(items.Current);
                children.AddRange(Columns);
                return children.GetEnumerator();
            }
        }

        private void ApplySortDescriptors()
        {
            var view = ((ItemsControl)this).Items;
            view.SortDescriptions.Clear();
            foreach (var column in base.Columns) column.SortDirection = null;
            foreach (var descriptor in SortDescriptors)
            {
                string path = (descriptor.Column as GridViewBoundColumnBase)?.DataMemberBinding?.Path?.Path;
                if (path == null || descriptor.Column.DataGridColumn == null) continue;
                view.SortDescriptions.Add(new SortDescription(path, descriptor.SortDirection));
                descriptor.Column.DataGridColumn.SortDirection = descriptor.SortDirection;
            }
        }

        protected override DependencyObject GetContainerForItemOverride() => new GridViewRow { GridViewDataControl = this };

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            RaiseDataLoaded();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var args = new SelectionChangeEventArgs { RoutedEvent = e.RoutedEvent, Source = this };
            foreach (object item in e.AddedItems) args.AddedItems.Add(item);
            foreach (object item in e.RemovedItems) args.RemovedItems.Add(item);
            SelectionChanged?.Invoke(this, args);
        }

        /// <summary>CellEditEnded follows the commit, with the value before it as OldData.</summary>
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            if (e.Cancel) return;
            editedColumn = e.Column;
            GridViewColumn column = Columns.Find(e.Column);
            object item = e.Row.Item;
            object oldData = column?.GetValue(item);
            GridViewEditAction action = e.EditAction == DataGridEditAction.Commit ? GridViewEditAction.Commit : GridViewEditAction.Cancel;
            RaiseEditEnded(e.Row, action, (item, e.Column), () => CellEditEnded?.Invoke(this, new GridViewCellEditEndedEventArgs
            {
                Cell = CellOf(item, column, null),
                EditAction = action,
                NewData = column?.GetValue(item),
                OldData = oldData,
            }));
        }

        protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
        {
            base.OnRowEditEnding(e);
            if (e.Cancel) return;
            GridViewEditAction action = e.EditAction == DataGridEditAction.Commit ? GridViewEditAction.Commit : GridViewEditAction.Cancel;
            var row = e.Row as GridViewRow;
            RaiseEditEnded(row, action, (row?.Item, editedColumn),
                () => RowEditEnded?.Invoke(this, new GridViewRowEditEndedEventArgs { EditAction = action, NewData = row?.Item, Row = row }));
        }

        /// <summary>
        /// Raises an edit's end once the edit is committed, with the edited cell as the current one;
        /// a commit puts the row's pending edits on its item first, as the cell's own commit does in
        /// Telerik's grid.
        /// </summary>
        private void RaiseEditEnded(DataGridRow row, GridViewEditAction action, (object Item, DataGridColumn Column) cell, Action raise)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                if (action == GridViewEditAction.Commit) row?.BindingGroup?.UpdateSources();
                endingCell = cell;
                try
                {
                    raise();
                }
                finally
                {
                    endingCell = null;
                }
            }));
        }

        /// <summary>Sorting cycles none, ascending, descending; a handler can cancel it or sort itself.</summary>
        protected override void OnSorting(DataGridSortingEventArgs e)
        {
            GridViewColumn column = Columns.Find(e.Column);
            SortingState oldState = e.Column.SortDirection == null ? SortingState.None
                : e.Column.SortDirection == ListSortDirection.Ascending ? SortingState.Ascending : SortingState.Descending;
            var args = new GridViewSortingEventArgs { Column = column, OldSortingState = oldState, NewSortingState = (SortingState)(((int)oldState + 1) % 3) };
            var descriptors = SortDescriptors.ToList();
            Sorting?.Invoke(this, args);
            // A handler that cancels, or sets the sort descriptors itself, leaves no sort to run.
            if (args.Cancel || !descriptors.SequenceEqual(SortDescriptors))
            {
                e.Handled = true;
                return;
            }
            base.OnSorting(e);
        }

        protected override void OnLoadingRowDetails(DataGridRowDetailsEventArgs e)
        {
            base.OnLoadingRowDetails(e);
            LoadingRowDetails?.Invoke(this, DetailsArgs(e));
        }

        protected override void OnRowDetailsVisibilityChanged(DataGridRowDetailsEventArgs e)
        {
            base.OnRowDetailsVisibilityChanged(e);
            RowDetailsVisibilityChanged?.Invoke(this, DetailsArgs(e));
        }

        private static GridViewRowDetailsEventArgs DetailsArgs(DataGridRowDetailsEventArgs e) =>
            new GridViewRowDetailsEventArgs { Visibility = e.Row.DetailsVisibility, DetailsElement = e.DetailsElement, Row = e.Row as GridViewRow };

        /// <summary>
        /// Runs the queued keyboard commands on the current cell: rows down, to the top or the end;
        /// columns to the first, right or next (wrapping to the next row); select the row; edit.
        /// </summary>
        public bool ExecutePendingCommand()
        {
            CommitEdit();
            var view = ((ItemsControl)this).Items;
            var columns = base.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
            int row = Math.Max(0, view.IndexOf(base.CurrentCell.Item));
            int col = Math.Max(0, columns.IndexOf(base.CurrentCell.Column));
            foreach (ICommand command in PendingCommands.ToList())
            {
                if (command == RadGridViewCommands.MoveDown) row++;
                else if (command == RadGridViewCommands.MoveTop) row = 0;
                else if (command == RadGridViewCommands.MoveEnd) row = view.Count - 1;
                else if (command == RadGridViewCommands.MoveFirst) col = 0;
                else if (command == RadGridViewCommands.MoveRight) col++;
                else if (command == RadGridViewCommands.MoveNext && ++col >= columns.Count)
                {
                    col = 0;
                    row++;
                }
                row = Math.Max(0, Math.Min(row, view.Count - 1));
                col = Math.Max(0, Math.Min(col, columns.Count - 1));
                if (view.Count == 0 || columns.Count == 0) continue;
                base.CurrentCell = new DataGridCellInfo(view[row], columns[col]);
                if (command == RadGridViewCommands.SelectCurrentUnit) SelectedItem = view[row];
                else if (command == RadGridViewCommands.BeginEdit) BeginEdit();
            }
            PendingCommands.Clear();
            return true;
        }

        /// <summary>
        /// The scroll runs synchronously, and the callback is invoked at once with the row
        /// container, which is null if the row has not been generated yet. Telerik's version
        /// scrolls asynchronously and invokes the callback once the scroll has finished.
        /// </summary>
        public void ScrollIntoViewAsync(object dataItem, GridViewColumn column, Action<FrameworkElement> scrollFinishedCallback)
        {
            ScrollIntoView(dataItem, column?.DataGridColumn);
            scrollFinishedCallback?.Invoke(ItemContainerGenerator.ContainerFromItem(dataItem) as FrameworkElement);
        }

        public void Rebind()
        {
            Items.Refresh();
            RaiseDataLoaded();
        }

        /// <summary>DataLoaded follows once the grid is bound to data.</summary>
        private void RaiseDataLoaded() =>
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (ItemsSource != null) DataLoaded?.Invoke(this, EventArgs.Empty);
            }));

        /// <summary>Edits the current cell, brought into view first.</summary>
        public new bool BeginEdit()
        {
            if (CurrentItem != null)
            {
                ScrollIntoView(CurrentItem, base.CurrentColumn);
                UpdateLayout();
            }
            return base.BeginEdit();
        }
    }

    public class GridViewRowItem : RadRowItem
    {
        public GridViewDataControl GridViewDataControl { get; set; }

        /// <summary>A cell for each of the grid's columns, in their order, with the row item's values.</summary>
        public IList<GridViewCellBase> Cells => GridViewDataControl.Columns.Select(c => (GridViewCellBase)GridViewDataControl.CellOf(Item, c, null)).ToList();
    }

    public class GridViewRow : GridViewRowItem { }

    public abstract class GridViewCellBase : ContentControl
    {
        public GridViewColumn Column { get; set; }
    }

    public class GridViewCell : GridViewCellBase
    {
        public object Value { get; set; }
        public GridViewRow ParentRow { get; set; }
    }

    public class GridViewHeaderCell : DataGridColumnHeader { }

    public class GridViewCellInfo
    {
        public GridViewCellInfo(object item, GridViewColumn column)
        {
            Item = item;
            Column = column;
        }
        public object Item { get; }
        public GridViewColumn Column { get; }
    }

    public enum GridViewEditAction { Commit, Cancel }

    public class GridViewCellEditEndedEventArgs : EventArgs
    {
        public GridViewCell Cell { get; set; }
        public GridViewEditAction EditAction { get; set; }
        public object NewData { get; set; }
        public object OldData { get; set; }
    }

    public class GridViewAddingNewEventArgs : EventArgs
    {
        public object NewObject { get; set; }
        public bool Cancel { get; set; }
    }

    public class GridViewSortingEventArgs : EventArgs
    {
        public GridViewColumn Column { get; set; }
        public SortingState OldSortingState { get; set; }
        public SortingState NewSortingState { get; set; }
        public bool Cancel { get; set; }
    }

    public class GridViewRowDetailsEventArgs : EventArgs
    {
        public Visibility Visibility { get; set; }
        public FrameworkElement DetailsElement { get; set; }
        public GridViewRow Row { get; set; }
    }

    public class GridViewRowEditEndedEventArgs : EventArgs
    {
        public GridViewEditAction EditAction { get; set; }
        public object NewData { get; set; }
        public GridViewRowItem Row { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadGridView : GridViewDataControl
    {
        static RadGridView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGridView), new FrameworkPropertyMetadata(typeof(RadGridView)));
        }
    }
}
