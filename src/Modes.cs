using System;

/// <summary>
/// The look that CloudWorkspace.CreateLayout gives a rendered layout (plain, none, light, shadow).
/// </summary>
public enum AngleSetting {
    Default,
    None,
    Light,
    Shadow
}

/// <summary>
/// What CloudEditorPage.ApplyBackground does with the page's background: restore the default,
/// take a light or dark one, or hide, show or toggle the background image.
/// </summary>
public enum BackgroundSettings {
    Default,
    Light,
    Dark,
    Hide,
    Show,
    Toggle
}

/// <summary>
/// The ink brush of the image-shape editor: black follows the image (lime on dark pixels, blue on
/// light ones), lime and blue paint one value, red marks pixels.
/// </summary>
public enum BrushMode {
    kBlack,
    kBrightLime,
    kBrightBlue,
    kRed
}

/// <summary>
/// The HTML export of a cloud: full colour, or two colours.
/// </summary>
public enum CloudFormat {
    Html,
    TwoColorHtml
}

/// <summary>
/// Which list of palettes a ColourLovers search asks for.
/// </summary>
public enum ColourLoversSource {
    kKeyword,
    kPaged,
    kPopular,
    kRandom
}

/// <summary>
/// What a generation request changes. The values are bits: a request that sets shape, angle, font
/// and palette passes 8, 16, 128 and 256 (CloudEditorPage.Contexts.cs).
/// </summary>
[Flags]
public enum FilterFlag {
    None = 0,
    Text = 1,
    Words = 2,
    Layout = 4,
    Shape = 8,
    Angle = 16,
    Aspect = 32,
    Auto = 64,
    Font = 128,
    Theme = 256
}

/// <summary>
/// Which side of an image-shape drawing becomes the shape; the page starts inverted.
/// </summary>
public enum InteriorMode {
    kInverted,
    kMasked
}

/// <summary>
/// What a layer button does to a layer: toggle it (mode 0), show it (1) or hide it (2).
/// </summary>
public enum ToggleMode {
    Toggle,
    Show,
    Hide
}
