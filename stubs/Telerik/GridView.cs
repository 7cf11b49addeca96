// Stand-in for Telerik UI for WPF GridView (RadGridView and its columns, rows, cells, commands
// and event arguments): a plain multi-selector over its ItemsSource. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public enum SortingState { None, Ascending, Descending }

    public class GridViewColumn : FrameworkContentElement
    {
        public object Header { get; set; }
        public string UniqueName { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class GridViewBoundColumnBase : GridViewColumn
    {
        public Binding DataMemberBinding { get; set; }
        public string DataFormatString { get; set; }
        public DataTemplate CellEditTemplate { get; set; }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase { }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>The column with this unique name, which defaults to the bound property's name.</summary>
        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(c =>
            (c.UniqueName ?? (c as GridViewBoundColumnBase)?.DataMemberBinding?.Path?.Path) == uniqueName);
    }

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

    public class RadRowItem : Control
    {
        public object Item { get; set; }
        public bool IsSelected { get; set; }
        public bool IsCurrent { get; set; }
    }

    public class SelectionChangeEventArgs : RoutedEventArgs
    {
        public IList<object> AddedItems { get; } = new List<object>();
        public IList<object> RemovedItems { get; } = new List<object>();
    }

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent id, System.Collections.IList removedItems, System.Collections.IList addedItems)
            : base(id, removedItems, addedItems) { }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public abstract class GridViewDataControl : MultiSelector
    {
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();
        public GridViewColumn CurrentColumn { get; set; }
        public GridViewCell CurrentCell { get; set; }
        public GridViewCellInfo CurrentCellInfo { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public bool ShowGroupPanel { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public GridViewRow ParentRow { get; set; }
        public IList<ICommand> PendingCommands { get; } = new List<ICommand>();
        public ObservableCollection<Telerik.Windows.Data.ColumnSortDescriptor> SortDescriptors { get; } = new ObservableCollection<Telerik.Windows.Data.ColumnSortDescriptor>();

        public event EventHandler<EventArgs> DataLoaded;
        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;
        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded;
        public event EventHandler<GridViewAddingNewEventArgs> AddingNewDataItem;
        public event EventHandler<GridViewSortingEventArgs> Sorting;
        public event EventHandler<GridViewRowDetailsEventArgs> LoadingRowDetails;
        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded;
        public event EventHandler<GridViewRowDetailsEventArgs> RowDetailsVisibilityChanged;
        public DataTemplate RowDetailsTemplate { get; set; }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var args = new SelectionChangeEventArgs { RoutedEvent = e.RoutedEvent, Source = this };
            foreach (object item in e.AddedItems) args.AddedItems.Add(item);
            foreach (object item in e.RemovedItems) args.RemovedItems.Add(item);
            SelectionChanged?.Invoke(this, args);
        }

        public bool ExecutePendingCommand()
        {
            PendingCommands.Clear();
            return true;
        }

        public object CurrentItem { get; set; }

        public void ScrollIntoView(object dataItem) { }
        public void ScrollIntoViewAsync(object dataItem, GridViewColumn column, Action<FrameworkElement> scrollFinishedCallback) { }
        public void Rebind() => Items.Refresh();
        public bool BeginEdit() => true;
        public bool CommitEdit() => true;
    }

    public class GridViewRowItem : RadRowItem
    {
        public GridViewDataControl GridViewDataControl { get; set; }
        public IList<GridViewCellBase> Cells { get; } = new List<GridViewCellBase>();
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

    public class GridViewHeaderCell : GridViewCellBase { }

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
    public class RadGridView : GridViewDataControl { }

    public static class DataItemCollectionExtensions
    {
        /// <summary>Adds a new item of the items' type to the grid's source, as the grid's own item collection does.</summary>
        public static object AddNew(this ItemCollection items) => ((System.ComponentModel.IEditableCollectionView)items).AddNew();

        /// <summary>Adds the given item to the grid's source.</summary>
        public static object AddNewItem(this ItemCollection items, object item) => ((System.ComponentModel.IEditableCollectionViewAddNewItem)items).AddNewItem(item);
    }
}
