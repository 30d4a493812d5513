/*
 * Editor whose height follows its text up to a cap of 100 and which forwards keyboard show and
 * hide heights to subscribers. Each text change invalidates measurement, so layout calls OnMeasure
 * again and clamps the height there. The keyboard events fire only when other code calls
 * OnKeyboardShown or OnKeyboardHidden.
 */
using System;

using Android.App;
using Android.Runtime;
using Xamarin.Forms;

namespace MivoVan.UserControls
{
    public class MivoVanChatEditor: Editor
    {
        const double _maxHeight = 100;

        public event Action<double> KeyboardShown;

        public event Action<double> KeyboardHidden;

        public MivoVanChatEditor()
        {
            // Re-measuring on each edit lets the height track the text until OnMeasure's cap.
            TextChanged += MivoVanChatEditor_TextChanged;
        }

        public void OnKeyboardShown(double height)
        {            
            // With no subscribers the call does nothing.
            KeyboardShown?.Invoke(height);
        }

        public void OnKeyboardHidden(double height)
        {
            KeyboardHidden?.Invoke(height);
        }

        void MivoVanChatEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // The base measure gets the capped constraint, e.g. 300 becomes 100. The checks below
            // still clamp any result above the cap.
            var sizeRequest = base.OnMeasure(widthConstraint, Math.Min(heightConstraint, _maxHeight));
            if (sizeRequest.Minimum.Height > _maxHeight)
            {
                sizeRequest.Minimum = new Xamarin.Forms.Size(sizeRequest.Minimum.Width, _maxHeight);
            }
            if (sizeRequest.Request.Height > _maxHeight)
            {
                sizeRequest.Request = new Xamarin.Forms.Size(sizeRequest.Request.Width, _maxHeight);
            }
            return sizeRequest;
        }
    }
}
