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
