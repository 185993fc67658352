using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// font group, a set of font entries the random choices are taken from
/// </summary>
public sealed class EntryGroup
{
    /// <summary>
    /// Font entries of the group
    /// </summary>
    private GlyphSpec[] mEntries;

    /// <summary>
    /// Indicates whether this group stands for all fonts
    /// </summary>
    public bool IsAllEntries;

    /// <summary>
    /// Group name
    /// </summary>
    private string mName;

    /// <summary>
    /// Representative font entry
    /// </summary>
    private GlyphSpec mRepresentative;

    /// <summary>
    /// Text block used to measure the line height
    /// </summary>
    private TextBlock mMeasureBlock = new TextBlock() { Text = StringTable.Get(-1127020326), FontSize = 14 };

    /// <summary>
    /// EntryGroup constructor
    /// </summary>
    /// <param name="name">name of the font group</param>
    /// <param name="representative">representative font entry</param>
    /// <param name="entries">font entries</param>
    public EntryGroup(string name, GlyphSpec representative, GlyphSpec[] entries)
    {
        // A null representative is replaced by a placeholder entry built on a fixed font family,
        // so GetRepresentative never returns null after construction.
        this.SetName(name);
        if (representative != null)
        {
            this.SetRepresentative(representative);
        }
        else
        {
            this.SetRepresentative(new GlyphSpec(null, null, new VisualKit.FontSettings(
                new FontFamily(StringTable.Get(-1127020308))), false, null));
        }

        if (entries != null)
        {
            // The array is copied, so later changes to the caller's array do not change the group.
            this.mEntries = FrameworkExtensions.CastOrThrow<GlyphSpec[]>(entries.Clone());
        }
        else
        {
            this.mEntries = null;
        }
    }

    /// <summary>
    /// Gets the group name
    /// </summary>
    /// <returns>group name</returns>
    public string GetName()
    {
        return this.mName;
    }

    /// <summary>
    /// Sets the group name
    /// </summary>
    /// <param name="name">group name</param>
    private void SetName(string name)
    {
        this.mName = name;
    }

    /// <summary>
    /// Creates a group holding just one font entry
    /// </summary>
    /// <param name="entry">font entry</param>
    static public EntryGroup FromEntry(GlyphSpec entry)
    {
        // The single entry is both the representative and the only member.
        return new EntryGroup(entry.GetName(), entry, new GlyphSpec[] { entry });
    }

    /// <summary>
    /// Creates a group that is a combination of many fonts
    /// </summary>
    /// <param name="list">fonts to combine</param>
    static public EntryGroup FromEntries(List<GlyphSpec> list)
    {
        // No representative is given, so the placeholder font family is used.
        return new EntryGroup(StringTable.Get(-1127020353), null, list.ToArray());
    }

    /// <summary>
    /// Creates a group of randomly chosen font entries
    /// </summary>
    /// <param name="r">random generator, null keeps the order</param>
    /// <param name="count">number of entries</param>
    static public EntryGroup CreateRandomSample(System.Random r, int count)
    {
        // Picks count fonts at random, taking only ready fonts when enough of them exist.
        string name = StringTable.Get(-1127020338) + count.ToString() + StringTable.Get(-1127020350);
        GlyphSpec[] fonts = EntryRegistry.GetInstance().Entries.ToArray();

        int numberReadyFonts = 0;
        for (int i = fonts.Length - 1; i >= 0; i--)
        {
            if (fonts[i].IsReady())
            {
                numberReadyFonts++;
            }
        }

        // When fewer fonts are ready than requested, readiness is ignored and any fonts are taken.
        bool returnAnyFonts = numberReadyFonts < count;
        // Capped at the registry size. For count 3 with 2 fonts, the array has length 2.
        int returnLength = System.Math.Min(count, fonts.Length);

        // Shuffles
        for (int i = fonts.Length - 1; i >= 0; i--)
        {
            // Fisher-Yates shuffle over indices 0..i. With r null, each step swaps with index 0, a
            // fixed order rather than the original one.
            int shuffleTo = r == null ? 0 : r.Next() % (i + 1);
            if (i != shuffleTo)
            {
                GlyphSpec temp = fonts[i];
                fonts[i] = fonts[shuffleTo];
                fonts[shuffleTo] = temp;
            }
        }

        // On the ready-only path the loop stops at count, so no slots stay null as long as the
        // ready count is at least count.
        GlyphSpec[] arr = new GlyphSpec[returnLength];
        if (returnAnyFonts)
        {
            System.Array.Copy(fonts, 0, arr, 0, returnLength);
        }
        else
        {
            // Walks the shuffled array and takes the first count ready fonts.
            int doneIndex = 0;
            for (int i = 0; i < fonts.Length; i++)
            {
                if (fonts[i].IsReady())
                {
                    arr[doneIndex++] = fonts[i];
                    if (doneIndex == count)
                    {
                        break;
                    }
                }
            }
        }

        return new EntryGroup(name, null, arr);
    }

    /// <summary>
    /// Produces the group standing for all fonts
    /// </summary>
    /// <returns>a group of all ready fonts</returns>
    static public EntryGroup CreateAllGroup()
    {
        GlyphSpec[] fonts = EntryRegistry.GetInstance().Entries.ToArray();
        int numberReadyFonts = 0;
        for (int i = fonts.Length - 1; i >= 0; i--)
        {
            if (fonts[i].IsReady())
            {
                numberReadyFonts++;
            }
        }

        // With the count set to the number of ready fonts, the ready-only path is taken and every
        // ready font is included; a null generator skips randomness.
        EntryGroup ret = EntryGroup.CreateRandomSample(null, numberReadyFonts);
        ret.IsAllEntries = true;
        return ret;
    }

    /// <summary>
    /// Number of entries
    /// </summary>
    public int GetCount()
    {
        // Throws if the group was built with null entries.
        return this.mEntries.Length;
    }

    /// <summary>
    /// Gets an entry
    /// </summary>
    /// <param name="i">entry number</param>
    public GlyphSpec GetEntryAt(int i)
    {
        return this.mEntries[i];
    }

    /// <summary>
    /// Indicates whether the group holds exactly one entry
    /// </summary>
    public bool IsSingle()
    {
        return this.GetCount() == 1;
    }

    /// <summary>
    /// Representative font entry
    /// </summary>
    public GlyphSpec GetRepresentative()
    {
        return this.mRepresentative;
    }

    /// <summary>
    /// Sets the representative font entry
    /// </summary>
    /// <param name="font">representative font entry</param>
    private void SetRepresentative(GlyphSpec font)
    {
        this.mRepresentative = font;
    }

    /// <summary>
    /// Gets a string joining all the font names of the group
    /// </summary>
    /// <returns>joined font names</returns>
    public string GetJoinedNames()
    {
        if (this.IsAllEntries)
        {
            // The all-fonts group shows a fixed label instead of listing every name.
            return StringTable.Get(-1127020294);
        }

        // Returns null for a group with no entries.
        string strFontNameCollection = null;
        foreach (GlyphSpec font in this.mEntries)
        {
            if (strFontNameCollection == null)
            {
                strFontNameCollection = font.GetName();
            }
            else
            {
                strFontNameCollection = strFontNameCollection + StringTable.Get(-1126997491) + font.GetName();
            }
        }

        return strFontNameCollection;
    }

    /// <summary>
    /// Builds the element showing the group, used in listboxes for example
    /// </summary>
    public FrameworkElement BuildView()
    {
        if (this.IsAllEntries)
        {
            return new TextBlock() { Text = StringTable.Get(-1127020294) };
        }

        StackPanel strPanel = new StackPanel() { Orientation = Orientation.Horizontal };
        foreach (GlyphSpec sub in this.mEntries)
        {
            // Black means the font has a source or has neither a source nor data, blue means it is
            // inline, and red means it has data but no source name.
            bool hasNoSource = sub.sourceName == null && sub.data == null;
            bool hasSource = sub.sourceName != null;
            bool isInline = sub.isInline;
            Color color = hasNoSource || hasSource ?
                (isInline ? Colors.Blue : Colors.Black) : Colors.Red;

            // Separators go only between items, never before the first one.
            bool isFirst = strPanel.Children.Count == 0;
            if (!isFirst)
            {
                FrameworkExtensions.AddChildren(strPanel, new FrameworkElement[]
                {
                    new TextBlock()
                    {
                        Text = StringTable.Get(-1127020530),
                        FontFamily = new FontFamily(StringTable.Get(-1127020308)),
                        FontSize = 14,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                });
            }

            if (sub.HasFont())
            {
                VisualKit.IDirtyRenderable outline = Animator.GetOrCreateOutline(null, sub.GetName(), (VisualKit.ArgbColor)color,
                    14f, null, sub.font, null);

                // The first item has no left padding, so the strip starts flush.
                Border border = new Border() { Padding = new Thickness(isFirst ? 0 : 3, 0, 3, 0), Child = outline.FrameworkElement };
                FrameworkExtensions.AddChildren(strPanel, new FrameworkElement[] { border });
            }
            else
            {
                TextBlock text = new TextBlock()
                {
                    Text = sub.GetName(),
                    FontSize = 14,
                    FontSource = null,
                    FontFamily = new FontFamily(StringTable.Get(-1127020308)),
                    VerticalAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(isFirst ? 0 : 3, 0, 3, 0),
                    Foreground = new SolidColorBrush(color),
                };

                // The reference block is measured each time so that its line height is current at
                // the moment the size is queued.
                this.mMeasureBlock.Measure(new Size(double.MaxValue, double.MaxValue));
                this.mMeasureBlock.Arrange(new Rect());

                // The typeface is not loaded yet, so the text is queued with a size derived from
                // the measured line height, scaled by 14.
                FontSizeQueue.GetInstance().Enqueue(text, sub.typeface, 14 * this.mMeasureBlock.ActualHeight);

                FrameworkExtensions.AddChildren(strPanel, new FrameworkElement[] { text });
            }
        }

        return strPanel;
    }

    /// <summary>
    /// Gets a random entry, taken from all fonts if the group is empty
    /// </summary>
    /// <param name="r">random generator</param>
    /// <returns>random font entry</returns>
    public GlyphSpec PickEntry(System.Random r)
    {
        // A group without entries draws from the whole registry instead.
        if (this.mEntries == null || this.mEntries.Length == 0)
        {
            List<GlyphSpec> temp = EntryRegistry.GetInstance().Entries;
            if (temp == null)
            {
                throw new System.Exception();
            }

            int count = temp.Count;
            if (count == 0)
            {
                throw new System.Exception();
            }

            // r must not be null here. The modulo keeps the index inside 0..count-1.
            return temp[r.Next() % count];
        }
        else
        {
            return this.mEntries[r.Next() % this.mEntries.Length];
        }
    }
}
