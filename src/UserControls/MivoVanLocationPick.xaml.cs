/*
 * A location field built on AbsoluteLayout that shows its value in the Input element and a hint in
 * LblPlaceholder, and opens a location-picking page when it gains focus. Text is bindable, and its
 * change callback copies each new value into Input. LocationPageTitle is read only when the page
 * is built. The placeholder and color properties are not bindable and write straight to the named
 * XAML elements. Focus handling uses a busy flag, so another page cannot be pushed while one push
 * is still pending.
 */
using System;
using MivoVan.Helpers.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoVan.Views;

namespace MivoVan.UserControls
{
    public partial class MivoVanLocationPick : AbsoluteLayout
    {
        #region Bindable Properties


        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                propertyName: "Text",
                returnType: typeof(string),
                declaringType: typeof(MivoVanLocationPick),
                defaultValue: "Select Location",
                propertyChanged: OnTextPropertyChanged);

        /// <summary>
        /// No change callback is registered, and the value is read only when the page is created on
        /// focus, so a change affects only the next page that opens.
        /// </summary>
        public static readonly BindableProperty LocationPageTitleProperty =
            BindableProperty.Create(
                propertyName: "LocationPageTitle",
                returnType: typeof(string),
                declaringType: typeof(MivoVanLocationPick),
                defaultValue: string.Empty);


        #endregion Bindable Properties

        #region DataBinding

        /// <summary>
        /// Set when a page push is scheduled, and cleared when that push finishes or fails to
        /// schedule.
        /// </summary>
        private bool isControlFocusedBusy = false;
        private string _placeholderText = string.Empty;

        public MivoVanLocationPick()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// The getter returns the backing field, not the label, so it reflects only values set
        /// through this property.
        /// </summary>
        public string PlaceholderText
        {
            get => _placeholderText;
            set
            {
                _placeholderText = value;
                LblPlaceholder.Text = value;
            }
        }

        /// <summary>
        /// Reads and writes go directly to the label, so this property works only after
        /// InitializeComponent has run.
        /// </summary>
        public Color PlaceholderTextColor
        {
            get => LblPlaceholder.TextColor;
            set { LblPlaceholder.TextColor = value; }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get => Input.TextColor;
            set { Input.TextColor = value; }
        }

        public string LocationPageTitle
        {
            get { return (string)GetValue(LocationPageTitleProperty); }
            set { SetValue(LocationPageTitleProperty, value); }
        }

        public static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is MivoVanLocationPick control))
                return;

            // A null value is shown as an empty string, so setting Text to null clears Input.
            control.Input.Text = newValue == null ? string.Empty : newValue.ToString();
        }

        public static void OnLocationPageTitlePropertyChanged(
            BindableObject bindable,
            object oldValue,
            object newValue)
        {
            if(!(bindable is MivoVanLocationPick control))
                return;

            if (newValue is string val)
                control.LocationPageTitle = val;
        }

        #endregion DataBinding

        #region Event Handlers

        void ControlFocused(object sender, EventArgs e)
        {
            // A second focus event that arrives while a push is pending returns here without
            // opening another page.
            if (isControlFocusedBusy)
                return;

            isControlFocusedBusy = true;
            try
            {
                // The lambda returns at its first await, so the outer catch sees only errors
                // raised while scheduling, not errors raised during navigation.
                Device.BeginInvokeOnMainThread(async () => 
                {
                    try
                    {
                        await ((App)Application.Current)
                            .OnNavigationPush(new NavigationPushMessageArgs()
                            {
                                IsModal = false,
                                Page = new LocationPickPage(LocationPageTitle)
                                {
                                    BackgroundColor = Color.Transparent
                                }
                            });

                    }
                    finally
                    {
                        // This runs whether navigation succeeds or throws, so the control can open
                        // the page again on its next focus.
                        isControlFocusedBusy = false;
                    }
                });
            }
            catch 
            {
                // If scheduling itself throws, the inner finally never runs, so the flag is reset
                // here instead.
                isControlFocusedBusy = false;
            }
        }

        #endregion Event Handlers

    }
}
