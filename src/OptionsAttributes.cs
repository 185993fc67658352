/*
 * Declares two attribute classes that only store option values: one for types, with an enabled
 * flag and a label, and one for almost any target, with visible, searchable, default text and
 * editable values. Defaults are set when an instance is created, and each value has a Get and Set
 * method pair.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Display options of a type
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
public sealed class DisplayOptionsAttribute : Attribute
{
    /// <summary>
    /// Indicates whether display is enabled
    /// </summary>
    private bool enabled = true;

    /// <summary>
    /// Display label
    /// </summary>
    private string label = StringTable.Get(-1126977880);

    /// <summary>
    /// The values are reached only through methods, not through public properties or fields, so
    /// attribute usage cannot set them as named arguments; each applied instance keeps the defaults
    /// unless code calls the setters on a retrieved instance.
    /// </summary>
    public DisplayOptionsAttribute()
    {
    }

    public bool GetEnabled()
    {
        return this.enabled;
    }

    public void SetEnabled(bool value)
    {
        this.enabled = value;
    }

    public string GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string value)
    {
        this.label = value;
    }
}

/// <summary>
/// Options of an entry
/// </summary>
[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum |
    AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
    AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate,
    AllowMultiple = true, Inherited = false)]
internal sealed class EntryOptionsAttribute : Attribute
{
    private bool visible;
    private bool searchable;
    private string defaultText;
    private bool editable;

    /// <summary>
    /// All three flags start true and the default text comes from StringTable. AllowMultiple lets
    /// one target carry several instances, and Inherited false keeps them from being found on
    /// derived members.
    /// </summary>
    public EntryOptionsAttribute()
    {
        this.visible = true;
        this.searchable = true;
        this.defaultText = StringTable.Get(-1126977902);
        this.editable = true;
    }

    public bool GetVisible()
    {
        return this.visible;
    }

    public void SetVisible(bool value)
    {
        this.visible = value;
    }

    public bool GetSearchable()
    {
        return this.searchable;
    }

    public void SetSearchable(bool value)
    {
        this.searchable = value;
    }

    public string GetDefaultText()
    {
        return this.defaultText;
    }

    public void SetDefaultText(string value)
    {
        this.defaultText = value;
    }

    public bool GetEditable()
    {
        return this.editable;
    }

    public void SetEditable(bool value)
    {
        this.editable = value;
    }
}
