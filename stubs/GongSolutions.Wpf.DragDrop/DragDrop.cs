// Stand-in for the gong-wpf-dragdrop package (GongSolutions.Wpf.DragDrop), which no registry here
// serves: the attached properties IsDragSource / IsDropTarget / DropHandler doing a real WPF drag
// and drop of an ItemsControl's items, and the IDropTarget / IDropInfo the handler implements.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>
    /// Only Data, TargetItem and Effects are given here, while gong-wpf-dragdrop's IDropInfo also
    /// carries members such as DragInfo, InsertIndex and DropTargetAdorner, so a handler written
    /// against the library may need members this stub lacks.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>The dragged item (or the IDataObject when the drag came from elsewhere).</summary>
        object Data { get; }

        /// <summary>The item under the mouse, or null.</summary>
        object TargetItem { get; }

        DragDropEffects Effects { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; init; }
        public object TargetItem { get; init; }
        public DragDropEffects Effects { get; set; }
    }

    public static class DragDrop
    {
        private const string Format = "GongSolutions.Wpf.DragDrop";
        private static UIElement dragSource;
        private static object dragItem;
        private static Point dragStart;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(DependencyObject d) => (bool)d.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(DependencyObject d, bool value) => d.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(DependencyObject d) => (bool)d.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(DependencyObject d, bool value) => d.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(DependencyObject d) => (IDropTarget)d.GetValue(DropHandlerProperty);
        public static void SetDropHandler(DependencyObject d, IDropTarget value) => d.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseMove -= OnMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnMouseDown;
                element.PreviewMouseMove += OnMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            element.AllowDrop = (bool)e.NewValue;
            element.DragEnter -= OnDragOver;
            element.DragOver -= OnDragOver;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.DragEnter += OnDragOver;
                element.DragOver += OnDragOver;
                element.Drop += OnDrop;
            }
        }

        /// <summary>The item under the mouse: an ItemsControl's item, else the element's DataContext.</summary>
        private static object ItemAt(object sender, object originalSource)
        {
            if (sender is ItemsControl itemsControl)
            {
                if (originalSource is DependencyObject source && itemsControl.ContainerFromElement(source) is FrameworkElement container)
                    return itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                return null;
            }
            return (sender as FrameworkElement)?.DataContext;
        }

        // Tunnelling: the innermost drag source sees the press last, so its item wins.
        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing a scroll bar or a text box inside the item scrolls or edits, it does not drag.
            for (var d = e.OriginalSource as DependencyObject; d != null && d != sender; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
                if (d is ScrollBar or TextBoxBase or PasswordBox) return;
            var item = ItemAt(sender, e.OriginalSource);
            if (item == null) return;
            dragSource = (UIElement)sender;
            // Only the single item under the press is dragged, unlike gong-wpf-dragdrop, which
            // drags all the selected items of a multi-select control and hands them over as a
            // collection.
            dragItem = item;
            dragStart = e.GetPosition(dragSource);
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!ReferenceEquals(sender, dragSource) || dragItem == null) return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                dragItem = null;
                return;
            }
            var delta = e.GetPosition(dragSource) - dragStart;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            var item = dragItem;
            dragItem = null;
            // No drag adorner or drop-target adorner is shown here, unlike gong-wpf-dragdrop,
            // which can draw a preview of the dragged item and highlight or mark the insertion
            // point.
            System.Windows.DragDrop.DoDragDrop(dragSource, new DataObject(Format, item), DragDropEffects.Move | DragDropEffects.Copy);
        }

        private static DropInfo CreateDropInfo(object sender, DragEventArgs e)
        {
            return new DropInfo
            {
                Data = e.Data.GetDataPresent(Format) ? e.Data.GetData(Format) : e.Data,
                TargetItem = ItemAt(sender, e.OriginalSource),
                Effects = DragDropEffects.None,
            };
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((DependencyObject)sender);
            // With no DropHandler set, the drag is left unhandled, unlike gong-wpf-dragdrop, which
            // falls back to its default drop handler that moves or copies items between the source
            // and target collections.
            if (handler == null) return;
            var info = CreateDropInfo(sender, e);
            handler.DragOver(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((DependencyObject)sender);
            if (handler == null) return;
            var info = CreateDropInfo(sender, e);
            handler.DragOver(info);
            if (info.Effects != DragDropEffects.None) handler.Drop(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }
    }
}
