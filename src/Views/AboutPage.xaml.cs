/*
 * Shows an About page that sets its title on Android and counts rapid taps. When fifteen taps
 * arrive with under a second between each pair, the tap handler throws an ApplicationException.
 * The tap count and the last tap time persist between handler calls.
 */
namespace MivoVan.Views {
    
    
    /// <summary>
    /// AboutPage
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AboutPage : global::MivoVan.UserControls.MivoVanContentPage, global::MivoVan.Models.ITabPageIOS {
        
        /// <summary>
        /// Null until the first tap, which then counts as tap one.
        /// </summary>
        private System.Nullable<System.DateTime> _lastTap;
        
        private int _numberOfTaps;
        
        private const int _numberOfTapsRequired = 15;
        
        private const int _toleranceInMs = 1000;
        
        public AboutPage() {
            this.InitializeComponent();
        }
        
        public string PageTitle {
            get {
                return "About";
            }
        }
        
        protected override void OnAppearing() {
            // Title and icon are set only on Android; other platforms leave them unchanged here.
            if ((global::Xamarin.Forms.Device.RuntimePlatform == "Android")) {
                base.Title = this.PageTitle;
                base.Icon = null;
            }
            base.OnAppearing();
        }
        
        private void TapGestureRecognizer_Tapped(object sender, global::System.EventArgs e) {
            // The gap is measured from the previous tap, not the first, so fifteen taps 900 ms
            // apart still reach the limit.
            if ((this._lastTap.HasValue == false || (global::System.DateTime.Now - this._lastTap.Value).TotalMilliseconds < _toleranceInMs)) {
                this._numberOfTaps = (this._numberOfTaps + 1);
                this._lastTap = global::System.DateTime.Now;
                // Checked for equality, so later quick taps count past fifteen and do not throw
                // again until a slow tap resets the count.
                if (this._numberOfTaps == _numberOfTapsRequired) {
                    throw new global::System.ApplicationException("Log created.");
                }
            }
            else {
                // A slow tap starts a new run, counting itself as one.
                this._numberOfTaps = 1;
                this._lastTap = global::System.DateTime.Now;
            }
        }
    }
}
