using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galtevik.Visuals {
    /// <summary>
    /// The zoom box of the editor page: zooms and pans the page's main canvas through one transform
    /// and shows the zoom in percent. The page enables it while its overlay is shown.
    /// </summary>
    public sealed class RichZoom : UserControl {
        /// <summary>
        /// Reposition fits the canvas into its view and centres it; Keep fits it about the point
        /// in the middle of the view.
        /// </summary>
        public enum FitMode {
            Reposition,
            Keep
        }

        private readonly FrameworkElement canvas;
        private readonly CompositeTransform transform = new CompositeTransform();
        private readonly TextBlock label = new TextBlock();

        public RichZoom(CloudEditorPage page) {
            canvas = FrameworkExtensions.CastOrThrow<FrameworkElement>(page.RootGrid.FindName("MainCanvas"));
            canvas.RenderTransform = transform;
            Content = label;
            Disable();
            ShowScale();
        }

        public double Scale() {
            return transform.ScaleX;
        }

        /// <summary>
        /// Zooms about the middle of the view.
        /// </summary>
        public void ZoomByFactor(double factor) {
            SetScale(transform.ScaleX * factor);
        }

        /// <summary>
        /// Moves the canvas by a distance in canvas units.
        /// </summary>
        public void Pan(double dx, double dy) {
            transform.TranslateX += dx * transform.ScaleX;
            transform.TranslateY += dy * transform.ScaleY;
        }

        public void Fit(FitMode mode) {
            FrameworkElement view = (FrameworkElement)canvas.Parent;
            double scale = Math.Min(view.ActualWidth / canvas.ActualWidth, view.ActualHeight / canvas.ActualHeight);
            // A canvas or view without a size has no fit.
            if (!(scale > 0) || double.IsInfinity(scale)) return;
            if (mode == FitMode.Keep) {
                SetScale(scale);
                return;
            }
            transform.ScaleX = transform.ScaleY = scale;
            transform.TranslateX = (view.ActualWidth - canvas.ActualWidth * scale) / 2;
            transform.TranslateY = (view.ActualHeight - canvas.ActualHeight * scale) / 2;
            ShowScale();
        }

        public void Enable() {
            IsEnabled = true;
        }

        public void Disable() {
            IsEnabled = false;
        }

        /// <summary>
        /// While the page shows its bitmap background, the box gets a dark backing.
        /// </summary>
        public void EnableBg() {
            Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
        }

        public void DisableBg() {
            Background = null;
        }

        private void SetScale(double scale) {
            FrameworkElement view = (FrameworkElement)canvas.Parent;
            double cx = view.ActualWidth / 2, cy = view.ActualHeight / 2;
            transform.TranslateX = cx - (cx - transform.TranslateX) * scale / transform.ScaleX;
            transform.TranslateY = cy - (cy - transform.TranslateY) * scale / transform.ScaleY;
            transform.ScaleX = transform.ScaleY = scale;
            ShowScale();
        }

        private void ShowScale() {
            label.Text = Math.Round(100 * transform.ScaleX).ToString() + StringTable.Get(-1127014412);
        }
    }
}
