using System.Collections.Generic;

/// <summary>
/// List of all font entries and font groups
/// </summary>
public sealed partial class EntryRegistry
{
    /// <summary>
    /// All loaded font entries
    /// </summary>
    public List<GlyphSpec> Entries;

    /// <summary>
    /// All font groups
    /// </summary>
    public List<EntryGroup> Groups;

    /// <summary>
    /// The group the random choices are taken from
    /// </summary>
    public EntryGroup ActiveGroup;

    private EntryChangedHandler mContentChanged;

    /// <summary>
    /// The singleton instance
    /// </summary>
    private static EntryRegistry mInstance;

    /// <summary>
    /// Handler for font entry changes
    /// </summary>
    /// <param name="entry">changed font entry</param>
    /// <param name="isAdded">indicates whether entry is added or its source updated</param>
    public delegate void EntryChangedHandler(GlyphSpec entry, bool isAdded);

    /// <summary>
    /// Entry registry constructor
    /// </summary>
    public EntryRegistry()
    {
        // Both lists start empty, so the lookups and the random picks can run over them before any
        // font is loaded.
        this.Entries = new List<GlyphSpec>();
        this.Groups = new List<EntryGroup>();
    }

    static EntryRegistry()
    {
    }

    /// <summary>
    /// Adds a change handler, thread safe
    /// </summary>
    /// <param name="funcToAdd">change handler to add</param>
    public void AddChangeHandler(EntryChangedHandler funcToAdd)
    {
        // Lock-free add: the combined delegate is stored only if no other thread replaced the
        // field since it was read; otherwise the loop retries with the newer value.
        EntryChangedHandler startValue;
        EntryChangedHandler comparand;
        do
        {
            startValue = this.mContentChanged;
            comparand = (EntryChangedHandler)System.Delegate.Combine(startValue, funcToAdd);
        } while ((object)startValue != (object)System.Threading.Interlocked.CompareExchange(
            ref this.mContentChanged, comparand, startValue));
    }

    /// <summary>
    /// Removes a change handler, thread safe
    /// </summary>
    /// <param name="funcToRemove">change handler to remove</param>
    public void RemoveChangeHandler(EntryChangedHandler funcToRemove)
    {
        // Same compare-and-swap retry as AddChangeHandler, so a concurrent add or remove is never
        // lost.
        EntryChangedHandler startValue;
        EntryChangedHandler comparand;
        do
        {
            startValue = this.mContentChanged;
            comparand = (EntryChangedHandler)System.Delegate.Remove(startValue, funcToRemove);
        } while ((object)startValue != (object)System.Threading.Interlocked.CompareExchange(
            ref this.mContentChanged, comparand, startValue));
    }

    /// <summary>
    /// Instance singleton getter
    /// </summary>
    /// <returns>instance singleton</returns>
    static public EntryRegistry GetInstance()
    {
        // Lazy creation without a lock, so two threads arriving here at once could each create an
        // instance.
        if (mInstance == null)
        {
            mInstance = new EntryRegistry();
        }

        return mInstance;
    }

    /// <summary>
    /// Gets a font entry by name, returns null if not found
    /// </summary>
    /// <param name="name">font name</param>
    public GlyphSpec FindByName(string name)
    {
        // Linear search by display name; the first match wins and a miss returns null.
        foreach (GlyphSpec entry in this.Entries)
        {
            if (entry.GetName() == name)
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets a font entry by its source name, returns null if not found
    /// </summary>
    /// <param name="name">source name</param>
    public GlyphSpec FindByKey(string name)
    {
        // Matches on the source name, not the display name, so unresolved entries whose source
        // name is null only match a null argument.
        foreach (GlyphSpec entry in this.Entries)
        {
            if (entry.sourceName == name)
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Creates a font group from an array of font names
    /// </summary>
    /// <param name="name">display name</param>
    /// <param name="fontnames">array of font names</param>
    /// <return>font group</return>
    public EntryGroup CreateGroup(string name, string[] fontnames)
    {
        // A null or empty list of names is rejected before any lookup.
        if (fontnames == null || fontnames.Length == 0)
        {
            throw new System.Exception();
        }

        List<GlyphSpec> subs = new List<GlyphSpec>();

        for (int i = 0; i < fontnames.Length; i++)
        {
            // Names not found in the registry are skipped silently, so the group may hold fewer
            // fonts than were asked for.
            GlyphSpec font = this.FindByName(fontnames[i]);
            if (font != null)
            {
                subs.Add(font);
            }
        }

        // Throws when none of the names resolved, so a group never ends up empty.
        if (subs.Count == 0)
        {
            throw new System.Exception();
        }

        // The first font that resolved becomes the representative. For names {"A","X","B"} where X
        // is unknown, the group holds [A, B] and its representative is A.
        return new EntryGroup(name, subs[0], subs.ToArray());
    }

    /// <summary>
    /// Gets the group holding just the named font, returns null if not found
    /// </summary>
    /// <param name="name">font name</param>
    public EntryGroup FindSingleGroup(string name)
    {
        if (name == null)
        {
            return null;
        }

        foreach (EntryGroup group in this.Groups)
        {
            // Only groups of exactly one entry count, so combined groups that contain the font are
            // never returned.
            if (group.GetCount() == 1 && group.GetEntryAt(0).GetName() == name)
            {
                return group;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds a loaded font making sure there are no duplicates,
    /// fires content changed
    /// </summary>
    /// <param name="entry">font entry to add</param>
    /// <returns>true if entry added or merged</returns>
    public bool TryAddEntry(GlyphSpec entry)
    {
        // Duplicates are detected by display name. When a duplicate is found, whichever of the two
        // has a real font lends it to the other as fallbackFont.
        GlyphSpec existsAlready = this.FindByName(entry.GetName());
        if (existsAlready != null)
        {
            // The stored entry gains the new entry's font and the new entry is dropped; no change
            // event is fired.
            if (!existsAlready.HasFont() && entry.HasFont())
            {
                existsAlready.fallbackFont = entry.font;
                return true;
            }
            else if (existsAlready.HasFont() && !entry.HasFont())
            {
                // The new entry borrows the stored font and then goes on to the checks below,
                // which reject the duplicate name unless the source can be taken over.
                entry.fallbackFont = existsAlready.font;
            }
            else
            {
                // Both or neither have a font: nothing changes, yet the call still reports
                // success.
                return true;
            }
        }

        string name = entry.GetName();
        // Empty names and names that contain any of the three listed substrings are rejected.
        if (name == null || name == string.Empty || name.Contains(StringTable.Get(-1126998009)) ||
            name.Contains(StringTable.Get(-1127010547)) || name.Contains(StringTable.Get(-1127011527)))
        {
            return false;
        }

        foreach (GlyphSpec oldEntry in this.Entries)
        {
            // Only an entry with the same name takes part in the source takeover below.
            if (oldEntry.GetName() != entry.GetName())
            {
                continue;
            }

            // An entry without a source takes over the source of the new entry
            if (oldEntry.kind == GlyphSpec.SourceKind.Installed &&
                oldEntry.sourceName == null && entry.sourceName != null)
            {
                oldEntry.kind = GlyphSpec.SourceKind.File;
                oldEntry.sourceName = entry.sourceName;
                if (this.mContentChanged != null)
                {
                    this.mContentChanged(oldEntry, false);
                }
            }

            // A same-named entry is never added twice, whether or not its source was taken over.
            return false;
        }

        this.Entries.Add(entry);
        // The label is numbered by the list count after adding, so the first entry gets the suffix
        // 1.
        entry.label = StringTable.Get(-1127020515) + this.Entries.Count;
        // Every new entry also gets its own single-font group, which is what FindSingleGroup looks
        // up.
        EntryGroup group = EntryGroup.FromEntry(entry);
        this.Groups.Add(group);
        CloudEditorPage.Instance.ApplyFont(group);
        CloudEditorPage.Instance.AddFontEntry(entry);

        // Fired only after the entry, its group and the page updates are in place, so handlers see
        // a complete state.
        if (this.mContentChanged != null)
        {
            this.mContentChanged(entry, true);
        }

        return true;
    }

    /// <summary>
    /// Adds a font group
    /// </summary>
    /// <param name="group">font group to add</param>
    public EntryGroup AddGroup(EntryGroup group)
    {
        this.Groups.Add(group);
        CloudEditorPage.Instance.ApplyFont(group);
        return group;
    }

    /// <summary>
    /// Sets the active font group
    /// </summary>
    /// <param name="group">chosen font group</param>
    public void SetActiveGroup(EntryGroup group)
    {
        this.ActiveGroup = group;
    }

    /// <summary>
    /// Chooses the active font group from the selection mode
    /// </summary>
    /// <param name="choice">user's selection mode</param>
    /// <param name="r">random object if available</param>
    public void ChooseGroup(SelectionMode choice, System.Random r)
    {
        // Modes One to Three take a random sample of that many fonts; any mode not listed throws.
        switch (choice)
        {
            // All fonts
            case SelectionMode.All:
                {
                    this.ActiveGroup = EntryGroup.CreateAllGroup();
                    break;
                }

            case SelectionMode.One:
                {
                    this.ActiveGroup = EntryGroup.CreateRandomSample(r, 1);
                    break;
                }

            case SelectionMode.Two:
                {
                    this.ActiveGroup = EntryGroup.CreateRandomSample(r, 2);
                    break;
                }

            case SelectionMode.Three:
                {
                    this.ActiveGroup = EntryGroup.CreateRandomSample(r, 3);
                    break;
                }

            default:
                {
                    throw new System.Exception();
                }
        }
    }

    /// <summary>
    /// Chooses a font entry from the active group
    /// </summary>
    /// <param name="randGenerator">random number generator</param>
    /// <returns>randomly chosen font entry</returns>
    public GlyphSpec PickRandomEntry(System.Random randGenerator)
    {
        // Maybe they did not choose a group yet
        if (this.ActiveGroup == null)
        {
            // Falls back to the mode stored in the app state when nothing was chosen yet.
            this.ChooseGroup((SelectionMode)CloudWorkspace.AppState.FontPreference, randGenerator);
        }

        // Throws if ChooseGroup failed to set a group; see also the empty-group fallback in
        // PickEntry.
        return this.ActiveGroup.PickEntry(randGenerator);
    }
}
