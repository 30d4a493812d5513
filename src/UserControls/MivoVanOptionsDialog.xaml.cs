/*
 * Shows a popup with one tappable row per supplied option and reports the choice through the
 * Closed event. Tapping a row closes with that option, tapping the background closes with Cancel,
 * and the back button is ignored. A shared flag lets only the first close request go through.
 */
using MivoVan.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MivoVanOptionsDialog : PopupPage
    {
        /// <summary>
        /// Set by the first close request, so later taps or background clicks neither pop again nor
        /// raise Closed a second time.
        /// </summary>
        private bool _closeRequested;

        public event EventHandler<OptionsClosedEventArgs> Closed;

        public MivoVanOptionsDialog(List<OptionsResult> optionsList)
        {
            InitializeComponent();

            CreateOptions(optionsList);

            BackgroundClicked += async (sender, args) => await CloseOptions(OptionsResult.Cancel);
        }

        private async Task CloseOptions(OptionsResult result)
        {
            if (_closeRequested)
            {
                return;
            }

            _closeRequested = true;

            // Closed is raised only after this pop completes. The pop runs without animation.
            await PopupNavigation.PopAsync(false);

            Closed?.Invoke(this, new OptionsClosedEventArgs
            {
                Result = result
            });
        }

        private void CreateOptions(List<OptionsResult> optionsList)
        { 
            for (int i = 0; i < optionsList.Count; i++)
            {
                // The option is a per-iteration local, so each row's command captures its own
                // option rather than the shared loop index.
                var option = optionsList[i];

                var row = new StackLayout
                {
                    Padding = new Thickness(20, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    HeightRequest = 45,
                    GestureRecognizers = {
                        new TapGestureRecognizer
                        {
                            NumberOfTapsRequired = 1,
                            Command = new Command(async () => await CloseOptions(option))
                        }
                    },
                    Children = {
                        new Label
                        {
                            Text = option.GetDescription(),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            TextColor = Color.White
                        }
                    }
                };

                ListStack.Children.Add(row);

                // Separators go only between rows. For three options, lines follow rows 0 and 1
                // but not row 2.
                if (i < optionsList.Count-1)
                {
                    ListStack.Children.Add(new BoxView { Color = Color.White, HeightRequest = 1 });
                }
            }
        }

        /// <summary>
        /// Returning true consumes the back press, so the dialog closes only through a row or the
        /// background.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
