using System.Collections.Generic;
using System.Windows;

/// <summary>
/// The shapes of one kind in the catalog.
/// </summary>
public sealed class ShapeGroup {
    public SvgPath.ShapeKind Kind;
    public List<SvgPath> Items = new List<SvgPath>();
}

/// <summary>
/// The shapes the editor offers, grouped by kind. Each shape added gets a button in the page's
/// shape menu. This is a lazy singleton for the UI thread, as PaletteStore is.
/// </summary>
public sealed class ShapeCatalog {
    private static ShapeCatalog instance;

    private readonly List<ShapeGroup> groups = new List<ShapeGroup>();

    public static ShapeCatalog GetInstance() {
        if (instance == null) instance = new ShapeCatalog();
        return instance;
    }

    /// <summary>
    /// The box that a renderable takes up, from its origin.
    /// </summary>
    public static Rect MeasureBounds(VisualKit.IRenderable item) {
        return new Rect(0, 0, item.ActualWidth, item.ActualHeight);
    }

    /// <summary>
    /// Puts the shape into the group of its kind and hands it to the page's shape menu.
    /// </summary>
    public void AddItem(SvgPath shape) {
        ShapeGroup group = groups.Find(g => g.Kind == shape.Kind);
        if (group == null) {
            group = new ShapeGroup { Kind = shape.Kind };
            groups.Add(group);
        }
        group.Items.Add(shape);
        shape.Group = group;
        CloudEditorPage.Instance.AddShapeButton(shape);
    }

    /// <summary>
    /// The latest shape added under the name, or null.
    /// </summary>
    public SvgPath FindItem(string name) {
        SvgPath found = null;
        foreach (ShapeGroup group in groups) {
            foreach (SvgPath shape in group.Items) {
                if (shape.Name == name && (found == null || shape.Id > found.Id)) found = shape;
            }
        }
        return found;
    }
}
