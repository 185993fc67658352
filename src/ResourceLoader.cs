using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

#region Styles

public sealed class ResourceLoader
{
    private VisualKit.BitmapCanvas pathImage;
    private VisualKit.BitmapCanvas seed2Image;
    private VisualKit.BitmapCanvas seedImage;
    private VisualKit.BitmapCanvas loadingImage;
    private VisualKit.BitmapCanvas startPathImage;

    public ResourceLoader()
    {
        // Assembly.ToString() yields the full display name; everything before the first comma is
        // the simple assembly name needed by the pack-style "/name;component/..." resource URI.
        string strAssm = base.GetType().Assembly.ToString().Substring(0, base.GetType().Assembly.ToString().IndexOf(','));
        // Each resource stream is disposed right after the canvas is built from it, so
        // BitmapCanvas must finish reading in its constructor.
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImagePath.xaml", UriKind.Relative)).Stream)
        {
            this.pathImage = new VisualKit.BitmapCanvas(stm);
        }
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImageSeed2.xaml", UriKind.Relative)).Stream)
        {
            this.seed2Image = new VisualKit.BitmapCanvas(stm);
        }
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImageSeed.xaml", UriKind.Relative)).Stream)
        {
            this.seedImage = new VisualKit.BitmapCanvas(stm);
        }
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImageLoading.xaml", UriKind.Relative)).Stream)
        {
            this.loadingImage = new VisualKit.BitmapCanvas(stm);
        }
        using (Stream stm = System.Windows.Application.GetResourceStream(new Uri("/" + strAssm + ";component/Resources/GaltevikImageStartPath.xaml", UriKind.Relative)).Stream)
        {
            this.startPathImage = new VisualKit.BitmapCanvas(stm);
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
    /// Shows the stack's images in turn, one at a time, each fading in: progress (0 to 1) is how far
    /// through the round the stack starts, so stacks given different values turn out of step. The
    /// stack itself stays fully visible.
    /// </summary>
    public void ApplyOpacity(Canvas stack, double progress)
    {
        ImageAnimationState state = new ImageAnimationState();
        state.FrameCount = stack.Children.Count;
        state.Frames = new Image[state.FrameCount];
        for (int i = 0; i < state.FrameCount; i++)
        {
            state.Frames[i] = (Image)stack.Children[i];
        }
        state.Progress = progress;
        state.FadeAnimation = new DoubleAnimation { From = 0, To = 1, Duration = new Duration(TimeSpan.FromSeconds(0.5)) };
        Storyboard.SetTargetProperty(state.FadeAnimation, new PropertyPath(UIElement.OpacityProperty));
        state.Story = new Storyboard();
        state.Story.Children.Add(state.FadeAnimation);
        DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        timer.Tick += state.ShowNext;
        state.ShowNext(timer, EventArgs.Empty);
        timer.Start();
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

        /// <summary>
        /// Fades in the frame that Progress points at, hides the others, and moves Progress on to
        /// the next frame.
        /// </summary>
        public void ShowNext(object sender, EventArgs e)
        {
            FrameIndex = (int)Math.Round(Progress * FrameCount) % FrameCount;
            for (int i = 0; i < FrameCount; i++)
            {
                Frames[i].Opacity = 0;
            }
            Story.Stop();
            Storyboard.SetTarget(FadeAnimation, Frames[FrameIndex]);
            Story.Begin();
            Progress = (FrameIndex + 1) / (double)FrameCount;
        }
    }

    #endregion
}

#endregion
