/*
 * Extension helpers for WPF code: visual-tree searches built on the lazy depth-first Descendants
 * walk, fluent builders that set properties or add children and grid definitions and return the
 * same object, cast helpers that throw on a wrong type, and small conversions for strings, enum
 * labels and characters. FindSingle and FindSingleMatching rely on the laziness to throw as soon
 * as a second match is reached, without walking the rest of the tree.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections;

#region Delegates

public static partial class FrameworkExtensions
{
    /// <summary>
    /// Walks the visual tree depth first; a matching element comes before its own descendants, and
    /// matches nested inside matches are also returned. Enumeration is deferred: the tree is walked
    /// only when the result is iterated.
    /// </summary>
    public static IEnumerable<T> Descendants<T>(this DependencyObject parent)
    where T : DependencyObject {
        int childCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childCount; i++) {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            if (child is T) {
                yield return CastOrThrow<T>(child);
            }
            foreach (T descendant in child.Descendants<T>())
                if (descendant != null) {
                    yield return descendant;
                }
        }
    }

    #region String
    /// <summary>
    /// Only null and "" count; whitespace such as " " is not blank.
    /// </summary>
    public static bool IsBlank(this string st)
    {
        return st == null || st == string.Empty;
    }
    #endregion

    #region DependencyObject

    /// <summary>
    /// Returns obj itself, without searching, when it is already a T. Otherwise it returns its only
    /// T descendant, or null when there is none, and throws on reaching a second.
    /// </summary>
    public static T FindSingle<T>(this DependencyObject obj) where T : DependencyObject
    {
        if (obj is T)
        {
            return obj as T;
        }
        T foundObj = null;
        foreach (T child in obj.Descendants<T>())
        {
            if (foundObj == null)
            {
                foundObj = child;
            }
            else
            {
                throw new Exception();
            }
        }
        return foundObj;
    }

    /// <summary>
    /// Unlike FindSingle, obj itself is never tested; only descendants that pass the predicate
    /// count, and a second one throws.
    /// </summary>
    public static T FindSingleMatching<T>(this DependencyObject obj, Predicate<T> predicate) where T : DependencyObject
    {
        T foundObj = null;
        foreach (T child in obj.Descendants<T>())
        {
            if (!predicate.Invoke(child))
            {
                continue;
            }
            if (foundObj == null)
            {
                foundObj = child;
            }
            else
            {
                throw new Exception();
            }
        }
        return foundObj;
    }

    public static T WithProperty<T>(this T obj, DependencyProperty property, object val) where T : DependencyObject
    {
        obj.SetValue(property, val);
        return obj;
    }

    /// <summary>
    /// Each child goes into the panel's Children in array order. For a Border each child replaces
    /// the last, so only the final one stays. Any other type throws, but only once there is a
    /// child: an empty array returns obj unchanged.
    /// </summary>
    public static T AddChildren<T>(this T obj, FrameworkElement[] children)
    {
        foreach (UIElement child in children)
        {
            if (obj is StackPanel)
            {
                obj.CastOrThrow<StackPanel>().Children.Add(child);
            }
            else if (obj is Canvas)
            {
                obj.CastOrThrow<Canvas>().Children.Add(child);
            }
            else if (obj is Grid)
            {
                obj.CastOrThrow<Grid>().Children.Add(child);
            }
            else if (obj is Border)
            {
                obj.CastOrThrow<Border>().Child = child;
            }
            else
            {
                throw new Exception();
            }
        }
        return obj;
    }

    /// <summary>
    /// Definitions are appended in array order after any already present; AddRows does the same for
    /// rows.
    /// </summary>
    public static Grid AddColumns(this Grid gridObj, ColumnDefinition[] columnDefinitions)
    {
        foreach (ColumnDefinition element in columnDefinitions)
        {
            gridObj.ColumnDefinitions.Add(element);
        }
        return gridObj;
    }

    public static Grid AddRows(this Grid gridObj, RowDefinition[] rowDefinitions)
    {
        foreach (RowDefinition element in rowDefinitions)
        {
            gridObj.RowDefinitions.Add(element);
        }
        return gridObj;
    }

    #endregion

    #region CharacterMetric
    /// <summary>
    /// Midpoint of the bounds rectangle (BoundsRect), e.g. corners (2,4) and (6,8) give (4,6).
    /// </summary>
    public static PointD Center(this Animator animator)
    {
        return new PointD((animator.BoundsRect.GetFirst().X + animator.BoundsRect.GetSecond().X) / 2,
            (animator.BoundsRect.GetFirst().Y + animator.BoundsRect.GetSecond().Y) / 2);
    }
    #endregion   
    
    /// <summary>
    /// Any value outside the five named cases, such as a cast integer, throws.
    /// </summary>
    public static string ToLabel(this Galtevik.AngleType angleType)
    {
        switch (angleType)
        {
            case Galtevik.AngleType.Any: return "Any";
            case Galtevik.AngleType.Horizontal: return "Horizontal";
            case Galtevik.AngleType.Vertical: return "Vertical";
            case Galtevik.AngleType.Orthogonal: return "Orthogonal";
            case Galtevik.AngleType.Random: return "Random";
        }
        throw new Exception();
    }

    /// <summary>
    /// Throws on null; otherwise returns the same reference so calls can chain.
    /// </summary>
    public static T NotNull<T>(this T obj) where T : class
    {
        if (obj == null)
        {
            throw new Exception("Force cast on a null object");
        }
        return obj;
    }

    /// <summary>
    /// Null and a wrong type both throw, with different messages.
    /// </summary>
    public static T CastOrThrow<T>(this object obj) where T : class
    {
        if (obj == null)
        {
            throw new Exception("Cannot cast a null object");
        }
        if (!(obj is T))
        {
            throw new Exception("Force cast failed. Incorrect type");
        }
        return obj as T;
    }

    /// <summary>
    /// Null passes through as null, but a non-null object of the wrong type still throws.
    /// </summary>
    public static T CastOrNull<T>(this object obj) where T : class
    {
        if (obj == null)
        {
            return null;
        }
        if (!(obj is T))
        {
            throw new Exception("Force cast failed. Incorrect type");
        }
        return obj as T;
    }

    /// <summary>
    /// Checked in order. '~' is accepted first, before the punctuation and symbol test that would
    /// otherwise hand it to config. Letters always count, and digits only when hasNumberPrefix is
    /// set. Other punctuation and symbols ask config.GetCurInclude and are refused when config is
    /// null. Everything else, such as a space, is refused, and so is '5' without a prefix.
    /// </summary>
    public static bool IsWordChar(this char c, CloudWorkspace.LayoutOptions config, bool hasNumberPrefix)
    {
        if (c == '~')
        {
            return true;
        }
        else if (char.IsLetter(c))
        {
            return true;
        }
        else if (hasNumberPrefix && char.IsNumber(c))
        {
            return true;
        }
        else if (char.IsPunctuation(c) || char.IsSymbol(c))
        {
            if (config == null)
            {
                return false;
            }
            else
            {
                return config.GetCurInclude(c);
            }
        }
        return false;
    }
}
#endregion
