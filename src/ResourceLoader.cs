using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

#region Styles

public sealed class ResourceLoader
{
    private VisualKit.BitmapCanvas dictPath;
    private VisualKit.BitmapCanvas dictSeed2;
    private VisualKit.BitmapCanvas dictSeed;
    private VisualKit.BitmapCanvas dictLoading;
    private VisualKit.BitmapCanvas dictStartPath;

    public ResourceLoader()
    {
        // Assembly.ToString() yields the full display name; everything before the first comma is
        // the simple assembly name needed by the pack-style "/name;component/..." resource URI.
        string strAssm = base.GetType().Assembly.ToString().Substring(0, base.GetType().Assembly.ToString().IndexOf(','));
        // Each resource stream is disposed right after the canvas is built from it, so
        // BitmapCanvas must finish reading in its constructor.
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImagePath.xaml", UriKind.Relative)).Stream)
        {
            this.dictPath = new VisualKit.BitmapCanvas(stm);
        }
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImageSeed2.xaml", UriKind.Relative)).Stream)
        {
            this.dictSeed2 = new VisualKit.BitmapCanvas(stm);
        }
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImageSeed.xaml", UriKind.Relative)).Stream)
        {
            this.dictSeed = new VisualKit.BitmapCanvas(stm);
        }
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImageLoading.xaml", UriKind.Relative)).Stream)
        {
            this.dictLoading = new VisualKit.BitmapCanvas(stm);
        }
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImageStartPath.xaml", UriKind.Relative)).Stream)
        {
            this.dictStartPath = new VisualKit.BitmapCanvas(stm);
        }
    }

    /// <summary>
    /// An image of the pixels, Offset wide and Count high, at their pixel size.
    /// </summary>
    public Image CreateImage(ArraySlice pixels)
    {
        return CreateImage(pixels.Items, pixels.Offset, pixels.Count);
    }

    /// <summary>
    /// The pixels turned a quarter clockwise: a 3×2 image becomes 2×3, its bottom-left pixel on
    /// top at the left.
    /// </summary>
    public Image CreateImageRotated90(ArraySlice pixels)
    {
        int width = pixels.Offset, height = pixels.Count;
        int[] turned = new int[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                turned[x * height + (height - 1 - y)] = pixels.Items[y * width + x];
            }
        }
        return CreateImage(turned, height, width);
    }

    public Image CreateImageRotated180(ArraySlice pixels)
    {
        int count = pixels.Offset * pixels.Count;
        int[] turned = new int[count];
        for (int i = 0; i < count; i++)
        {
            turned[count - 1 - i] = pixels.Items[i];
        }
        return CreateImage(turned, pixels.Offset, pixels.Count);
    }

    /// <summary>
    /// The pixels turned a quarter anticlockwise, that is three quarters clockwise.
    /// </summary>
    public Image CreateImageRotated270(ArraySlice pixels)
    {
        int width = pixels.Offset, height = pixels.Count;
        int[] turned = new int[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                turned[(width - 1 - x) * height + y] = pixels.Items[y * width + x];
            }
        }
        return CreateImage(turned, height, width);
    }

    private static Image CreateImage(int[] pixels, int width, int height)
    {
        return new Image { Source = new VisualKit.BitmapCanvas(pixels, width, height).Bitmap, Width = width, Height = height };
    }

    /// <summary>
    /// Draws the stack of images in the canvas at the given opacity.
    /// </summary>
    public void ApplyOpacity(Canvas stack, double opacity)
    {
        stack.Opacity = opacity;
    }

    #region Animation

    /// <summary>
    /// Per-animation bookkeeping for cycling through a set of image frames with a fade.
    /// </summary>
    private sealed class ImageAnimationState
    {
        public double Progress;
        public int FrameIndex;
        public Image[] Frames;
        public int FrameCount;
        public Storyboard Story;
        public DoubleAnimation FadeAnimation;

        public ImageAnimationState()
        {
        }
    }

    #endregion
}

#endregion
