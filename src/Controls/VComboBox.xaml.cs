/*
 * A user control that pairs a toggle button with a list. Picking an item closes the drop-down,
 * rebuilds the shown text from the item and raises Selected, and list scrolling is passed on as
 * ScrollChanged. The data and selection properties pass through to the inner list, which holds
 * that state.
 */
using System.Collections;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZalveLix.Controls;

/// <summary>
/// Value carries the selected item itself, not its DisplayValue member.
/// </summary>
public class VComboBoxSelectedArgs : EventArgs
{
    public object Value { get; set; }
}

/// <summary>
/// Drop-down list whose shown text is a run of inlines that the owner may restyle in Selected.
/// </summary>
public partial class VComboBox : UserControl
{
    public event EventHandler<VComboBoxSelectedArgs> Selected;
    public event ScrollChangedEventHandler ScrollChanged;

    public VComboBox()
    {
        InitializeComponent();
    }

    public IList DataSource
    {
        get => lstItems.ItemsSource as IList;
        set => lstItems.ItemsSource = value;
    }

    /// <summary>Property of an item that is shown.</summary>
    public string DisplayName
    {
        get => lstItems.DisplayMemberPath;
        set => lstItems.DisplayMemberPath = value;
    }

    /// <summary>Property of an item that is its value.</summary>
    public string DisplayValue
    {
        get => lstItems.SelectedValuePath;
        set => lstItems.SelectedValuePath = value;
    }

    public int SelectedIndex
    {
        get => lstItems.SelectedIndex;
        set => lstItems.SelectedIndex = value;
    }

    public object SelectedItem
    {
        get => lstItems.SelectedItem;
        set => lstItems.SelectedItem = value;
    }

    public InlineCollection Inlines => txtShown.Inlines;

    private void lstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        btnOpen.IsChecked = false;
        // Clearing first leaves the text empty when the selection is removed, because the null
        // check then returns.
        Inlines.Clear();
        var item = SelectedItem;
        if (item == null) return;
        // With no DisplayName the item itself is formatted. Otherwise the named public property is
        // read by reflection. A missing property shows empty text: DisplayName "Name" on an item
        // without Name gives an empty run.
        var text = string.IsNullOrEmpty(DisplayName) ? item : item.GetType().GetProperty(DisplayName)?.GetValue(item);
        Inlines.Add(new Run($"{text}"));
        Selected?.Invoke(this, new VComboBoxSelectedArgs { Value = item });
    }

    private void lstItems_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        ScrollChanged?.Invoke(this, e);
    }
}
