using System;
using Xamarin.Forms;

namespace MimeRel.Utils
{
    /// <summary>
    /// Shows its Content and lets a pinch zoom it between 1x and 4x around the pinch point.
    /// </summary>
    public class ZoomableContentView : ContentView
    {
        const double MaxScale = 4;

        double _startScale = 1;
        double _currentScale = 1;

        public ZoomableContentView()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
            {
                return;
            }

            switch (e.Status)
            {
                case GestureStatus.Started:
                    _startScale = Content.Scale;
                    _currentScale = _startScale;
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;

                case GestureStatus.Running:
                    _currentScale = Math.Max(1, Math.Min(MaxScale, _currentScale + (e.Scale - 1) * _startScale));

                    // Keep the pinch point under the fingers: its position in the content stays
                    // where it was on screen while the scale changes.
                    double originX = e.ScaleOrigin.X * Width;
                    double originY = e.ScaleOrigin.Y * Height;
                    double contentX = (originX - Content.TranslationX) / Content.Scale;
                    double contentY = (originY - Content.TranslationY) / Content.Scale;

                    Content.TranslationX = Clamp(originX - contentX * _currentScale, Width * (1 - _currentScale), 0);
                    Content.TranslationY = Clamp(originY - contentY * _currentScale, Height * (1 - _currentScale), 0);
                    Content.Scale = _currentScale;
                    break;
            }
        }

        static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
