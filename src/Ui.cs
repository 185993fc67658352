/*
 * Builds WPF menu panels in code. CollapsibleMenu wraps a content element in a bordered panel with
 * a title row and a close button, and can attach that panel to a parent. TabStrip lays out a
 * horizontal row of tab borders above one shared grid row that holds every tab's content, and
 * shows one content at a time through opacity and hit testing. Clicking a tab calls Select, which
 * recolors the tabs, swaps the visible content and notifies registered listeners. Both classes
 * first detach an incoming element from a Grid or StackPanel parent, because a WPF element can
 * have only one logical parent.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;

public sealed class CollapsibleMenu
{
    /// <summary>
    /// When false, the constructor routes mouse enter and leave on the border to the page instance.
    /// The flag is read only during construction, so changing it later neither attaches nor
    /// detaches those handlers.
    /// </summary>
    public bool IsCompact;

    private Border m_border;
    private TabStrip m_tabStrip;

    public Border GetBorder()
    {
        return m_border;
    }

    private void SetBorder(Border border)
    {
        m_border = border;
    }

    public TabStrip GetTabStrip()
    {
        return m_tabStrip;
    }

    /// <summary>
    /// The selected tab of the menu's tab strip; null for a menu without one.
    /// </summary>
    public string GetSelectedTab()
    {
        // SelectedTag holds the tab name without its "$" prefix, as set by the constructor or by
        // Select.
        return m_tabStrip == null ? null : m_tabStrip.SelectedTag;
    }

    private void SetTabStrip(TabStrip tabStrip)
    {
        m_tabStrip = tabStrip;
    }

    /// <summary>
    /// Builds Border &gt; vertical StackPanel &gt; [title grid, content]. The tabStrip argument is
    /// only stored here and is not placed in the visual tree.
    /// </summary>
    public CollapsibleMenu(FrameworkElement parent, bool isCompact, string title, FrameworkElement content, TabStrip tabStrip)
    {
        SetTabStrip(tabStrip);
        IsCompact = isCompact;

        Button closeBtn;

        Border border = new System.Windows.Controls.Border();
        border.Style = (Style)System.Windows.Application.Current.Resources["MenuBorder"];
        border.BorderThickness = new Thickness(1);
        border.BorderBrush = new SolidColorBrush(Colors.Black);
        SetBorder(border);

        if (!IsCompact)
        {
            // The handlers look up CloudEditorPage.Instance when the event fires, so that instance
            // must exist when the mouse crosses the menu, not when the menu is built.
            GetBorder().MouseEnter += (sender, args) => { CloudEditorPage.Instance.GaltevikMenu_MouseEnter(sender, args); };
            GetBorder().MouseLeave += (sender, args) => { CloudEditorPage.Instance.GaltevikMenu_MouseLeave(sender, args); };
        }

        // The title takes the Auto column 0 by default. The close button goes in the Star column 1
        // with right alignment, so it sits at the far edge.
        Grid grid = new System.Windows.Controls.Grid() { Background = new SolidColorBrush(Colors.White) };
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
        {
            Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto)
        });
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
        {
            Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star)
        });
        FrameworkExtensions.AddChildren(grid, new FrameworkElement[]
        {
            new System.Windows.Controls.TextBlock()
            {
                Text = title,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Margin = new Thickness(4)
            }
        });
        closeBtn = new Button()
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Content = new Border() { BorderBrush = new SolidColorBrush(Colors.Black), BorderThickness = new Thickness(1), Child = new TextBlock() { Text = "X", FontFamily = new FontFamily("Arial"), Padding = new Thickness(2, 0, 2, 0) } },
            Style = (Style)System.Windows.Application.Current.Resources["MenuBorderCloseButton"],
            Margin = new System.Windows.Thickness(4),
            Padding = new Thickness(0)
        };
        closeBtn.Click += (sender, args) => { CloudEditorPage.Instance.MenuCloseButton_Click(sender, args); };
        closeBtn.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
        FrameworkExtensions.AddChildren(grid, new FrameworkElement[] { closeBtn });
        // This check runs before anything is attached to parent, so a throw leaves the parent
        // unchanged.
        if (content == null)
        {
            throw new Exception();
        }

        // Only Grid and StackPanel parents are detached; content under any other parent type is
        // left where it is.
        if (content.Parent is Grid)
        {
            ((Grid)content.Parent).Children.Remove(content);
        }
        else if (content.Parent is StackPanel)
        {
            ((StackPanel)content.Parent).Children.Remove(content);
        }
        content.Visibility = Visibility.Visible;
        StackPanel stackPanel = FrameworkExtensions.AddChildren(
            new System.Windows.Controls.StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical },
            new FrameworkElement[] { grid });
        GetBorder().Child = FrameworkExtensions.AddChildren(stackPanel, new FrameworkElement[] { content });
        // Tag points back to this wrapper, so code that holds only the border, such as an event
        // sender, can reach the menu object.
        GetBorder().Tag = this;
        if (parent != null)
        {
            FrameworkExtensions.AddChildren(parent, new FrameworkElement[] { GetBorder() });
        }
    }
}

/// <summary>
/// Tab headers sit in row 0 of the root grid, and every tab's content is stacked in row 1.
/// </summary>
public sealed class TabStrip
{
    public string SelectedTag;
    private Action<string> m_onSelectionChanged;
    private Grid m_grid;

    /// <summary>
    /// Each entry is the name as passed (it may keep a leading "$"), the tab border, and the
    /// content, which may be null. The order follows the constructor arguments.
    /// </summary>
    List<Tuple<string, Border, FrameworkElement>> m_menus = new List<Tuple<string, Border, FrameworkElement>>();

    SolidColorBrush m_selColor = new SolidColorBrush(Color.FromArgb(255, 221, 221, 255));
    SolidColorBrush m_grayColor = new SolidColorBrush(Color.FromArgb(255, 170, 170, 255));

    /// <summary>
    /// In each pair, the first item is the tab name, where a leading "$" marks it preselected, and
    /// the second item is its content or null. With no pairs the constructor throws.
    /// </summary>
    public TabStrip(params Pair2<string, FrameworkElement>[] args)
    {
        SetRootGrid(new Grid());
        var rowDef = new System.Windows.Controls.RowDefinition
        {
            Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto)
        };
        RowDefinition rowDef2 = new System.Windows.Controls.RowDefinition
        {
            Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star)
        };
        ColumnDefinition colDef = new System.Windows.Controls.ColumnDefinition
        {
            Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto)
        };

        GetRootGrid().RowDefinitions.Add(rowDef);
        GetRootGrid().RowDefinitions.Add(rowDef2);
        GetRootGrid().ColumnDefinitions.Add(colDef);

        StackPanel stackPanel = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, Background = new SolidColorBrush(Colors.Gray) };
        GetRootGrid().Children.Add(stackPanel);

        Border initialBorder = null;
        FrameworkElement initialMenu = null;
        foreach (Pair2<string, FrameworkElement> kvp in args)
        {
            Action fitMaxHeight = null;

            string value = kvp.GetFirst();
            bool preselected = value.StartsWith("$");
            if (preselected)
            {
                value = value.Substring(1);
            }

            TextBlock tb = new TextBlock();
            tb.Text = value;
            tb.TextAlignment = System.Windows.TextAlignment.Center;
            tb.Style = (Style)System.Windows.Application.Current.Resources["SubMenuTextPanel"];
            tb.InvalidateArrange();
            tb.InvalidateMeasure();
            tb.Measure(new Size(Double.MaxValue, Double.MaxValue));

            Border border = new Border();
            border.Padding = new Thickness(10, 5, 10, 5);
            border.Margin = new Thickness(5, 5, 0, 0);
            // This start color is the selected color; the gray set below overwrites it for every
            // tab.
            border.Background = new SolidColorBrush(Color.FromArgb(255, 221, 221, 255));
            border.Child = tb;
            // Tag stores the name without "$". The click handler passes it to Select, which
            // matches stored names with or without the prefix.
            border.Tag = value;

            border.MouseLeftButtonUp += (sender, args2) =>
            {
                Select(value: ((Border)sender).Tag as string);
            };

            stackPanel.Children.Add(border);

            FrameworkElement menu = kvp.GetSecond();
            // Every tab starts gray and hidden; only the chosen initial tab is switched on after
            // the loop.
            border.Background = m_grayColor;
            if (menu != null)
            {
                menu.Opacity = 0;
                menu.IsHitTestVisible = false;
            }

            // The first tab is chosen unless a later one is preselected, and the last "$" tab
            // wins. For "A","$B","C" the initial tab is B; for "$A","$C" it is C.
            if (preselected || initialBorder == null)
            {
                initialBorder = border;
                initialMenu = menu;
            }

            if (menu != null)
            {
                menu.Visibility = Visibility.Visible;
                // Hidden content gets MaxHeight 0 and shown content is unbounded. This runs once
                // now and again on every SizeChanged, reading the current hit-test state each
                // time.
                fitMaxHeight = () =>
                    {
                        menu.MaxHeight = menu.IsHitTestVisible ? double.PositiveInfinity : 0;
                    };
                fitMaxHeight();
                menu.SizeChanged += (sender, args3) =>
                                        {
                                            fitMaxHeight();
                                        };
                if (menu.Parent is Grid)
                {
                    ((Grid)menu.Parent).Children.Remove(menu);
                }
                else if (menu.Parent is StackPanel)
                {
                    ((StackPanel)menu.Parent).Children.Remove(menu);
                }
                GetRootGrid().Children.Add(menu);
                menu.SetValue(System.Windows.Controls.Grid.RowProperty, 1);
            }
            // The raw name keeps its "$" here, which Select relies on when it matches the prefixed
            // form.
            m_menus.Add(new Tuple<string, Border, FrameworkElement>(kvp.GetFirst(), border, menu));
        }

        if (initialBorder == null)
        {
            throw new Exception();
        }

        // The initial selection is applied directly instead of through Select, so no listener is
        // notified for it.
        initialBorder.Background = m_selColor;
        SelectedTag = (string)initialBorder.Tag;
        if (initialMenu != null)
        {
            initialMenu.Opacity = 1;
            initialMenu.IsHitTestVisible = true;
        }
    }

    public Grid GetRootGrid()
    {
        return m_grid;
    }

    private void SetRootGrid(Grid grid)
    {
        m_grid = grid;
    }

    /// <summary>
    /// Lock-free add: if another thread swaps the delegate between the read and CompareExchange,
    /// the loop retries with the new value.
    /// </summary>
    public void AddSelectionListener(Action<string> action)
    {
        Action<string> current = m_onSelectionChanged;
        Action<string> initial;
        do
        {
            initial = current;
            Action<string> changed = (Action<string>)Delegate.Combine(initial, action);
            current = System.Threading.Interlocked.CompareExchange(ref m_onSelectionChanged, changed, initial);
        } while (current != initial);
    }

    /// <summary>
    /// Lock-free remove: it retries the same way as AddSelectionListener. Removing an action that
    /// was never added leaves the delegate as it is.
    /// </summary>
    public void RemoveSelectionListener(Action<string> action)
    {
        Action<string> current = m_onSelectionChanged;
        Action<string> initial;
        do
        {
            initial = current;
            Action<string> changed = (Action<string>)Delegate.Remove(initial, action);
            current = System.Threading.Interlocked.CompareExchange(ref m_onSelectionChanged, changed, initial);
        } while (current != initial);
    }

    /// <summary>
    /// Finds the first entry whose stored name equals value or "$" + value, then shows it and hides
    /// all the others.
    /// </summary>
    public void Select(string value)
    {
        Tuple<string, Border, FrameworkElement> selectedMenu = new Tuple<string, Border, FrameworkElement>(null, null, null);
        string prefixedValue = "$" + value;
        foreach (Tuple<string, Border, FrameworkElement> menu in m_menus)
        {
            if (menu.Item1 == value || menu.Item1 == prefixedValue)
            {
                selectedMenu = menu;
                break;
            }
        }
        // The placeholder tuple has a null border, so an unknown name reaches this throw.
        if (selectedMenu.Item2 == null)
        {
            throw new Exception();
        }

        SelectedTag = value;
        // When the matched tab has no content, colors and visibility stay as they were, yet
        // SelectedTag still changes and listeners still fire.
        if (selectedMenu.Item3 != null)
        {
            foreach (Tuple<string, Border, FrameworkElement> menu in m_menus)
            {
                if (menu.Item2 == selectedMenu.Item2)
                {
                    menu.Item2.Background = m_selColor;
                    if (menu.Item3 != null)
                    {
                        menu.Item3.Opacity = 1;
                        menu.Item3.IsHitTestVisible = true;
                    }
                }
                else
                {
                    menu.Item2.Background = m_grayColor;
                    if (menu.Item3 != null)
                    {
                        menu.Item3.Opacity = 0;
                        menu.Item3.IsHitTestVisible = false;
                    }
                }
            }
        }

        if (m_onSelectionChanged != null)
        {
            // Listeners receive the stored name, which keeps the "$" for a preselected tab, while
            // SelectedTag holds the bare value.
            m_onSelectionChanged(selectedMenu.Item1);
        }
    }
}
