/*
 * Builds the app's shared resource dictionary in code. It holds fixed strings, colours, paddings
 * and spacings, then styles for buttons, entries, pickers, labels and chat boxes. Derived styles
 * chain through BasedOn, for example reportButton on loginButton on buttonStyle. A setter changed
 * on a base style therefore reaches every style below it unless a lower style sets that property
 * again.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoVan.UserControls;
using RoundedBox = global::RoundedBoxView.Forms.Plugin.Abstractions.RoundedBoxView;

namespace MivoVan.Helpers.Resources
{
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Helpers\\Resources\\MivoVanResources.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MivoVanResources : ResourceDictionary
    {
        public MivoVanResources()
        {
            // Loads the XAML entries; without it the dictionary stays empty.
            InitializeComponent();
        }

        
        /// <summary>
        /// Order matters: later styles read earlier entries through this[...] (MediumPadding,
        /// Accent, buttonStyle, loginButton), so each key must be added before any style that uses
        /// it, or the indexer throws.
        /// </summary>
        private void InitializeComponent() {
            Add("Appname", "MivoVan");
            Add("EmailAdmin", "admin@app.example");
            Add("EmailSupport", "support@app.example");
            Add("Shoutout", "Shout-Out!!");
            Add("UrlHome", "http://www.app.example/");
            Add("UrlHomePretty", "www.app.example");
            Add("UrlHomeShort", "app.example");
            Add("UrlPrivacyPolicy", "http://app.example/Home/privacyPolicy");
            Add("UrlTermsOfUse", "http://app.example/Home/TermsOfUse/");
            Add("AppVersion", "2.0");
            Add("GoldMembership1", "£3.99");
            Add("GoldMembership3", "£10.99");
            Add("GoldMembership6", "£20.99");
            Add("GoldMembership12", "£40.99");

            Add("Primary", Color.FromHex("#2196F3"));
            Add("PrimaryDark", Color.FromHex("#1976D2"));
            Add("SplashTextColor", Color.White);
            Add("Accent", Color.FromHex("#03FFFF"));
            Add("Inactive", Color.FromHex("#758A81"));
            Add("LightBackgroundColor", Color.FromHex("#FAFAFA"));
            Add("DarkBackgroundColor", Color.FromHex("#000000"));
            Add("MediumGrayTextColor", Color.FromHex("#4D4D4D"));
            Add("LightTextColor", Color.FromHex("#758A81"));
            Add("TransparentBlack", Color.FromHex("#77000000"));
            Add("HighTransparentBlack", Color.FromHex("#55000000"));
            Add("MenuPageBackgroundColor", Color.Black);
            Add("MenuPageBoxLineColor", Color.White);
            Add("PictureFrame", Color.White);
            Add("ColorLightText", Color.White);
            Add("AccentOrWhite", Color.White);
            Add("BackgroundColorPages", Color.FromHex("#55000000"));
            Add("WelcomePageBackground", Color.FromHex("#77000000"));
            Add("AccentOrGrayish", Color.FromHex("#9E9495"));
            Add("chatMenuBackground", Color.FromHex("#A0000000"));
            Add("ChatMessageTextColor", Color.White);
            Add("MyChatBoxColor", Color.FromHex("#20FFFFFF"));
            Add("OtherChatBoxColor", Color.FromHex("#80002035"));
            Add("LightPurpleOrTrans", Color.Transparent);
            Add("PopupBackground", Color.FromHex("#F7F7F7"));
            Add("PopupTextColor", Color.Black);
            Add("PopupButtonsTextColor", Color.FromHex("#007AFF"));
            Add("PopupOptionsBackground", Color.Black);
            Add("PurpleOrTransparentBlack", Color.FromHex("#77000000"));
            Add("ChatTextColor", Color.White);
            Add("ColorBarText", Color.White);
            Add("WhiteOrTransparent", Color.Transparent);
            Add("ChatRoomsBoxLine", Color.FromHex("#4D7D76"));
            Add("BlackOrWhite", Color.Black);

            Add("GoldPageGradientVisible", true);
            Add("bgImgVisible", false);

            Add("EntryPadding", new Thickness(0d, 20d, 0d, 20d));
            Add("NoPadding", new Thickness(0d));
            Add("SmallPadding", new Thickness(4d));
            Add("MediumPadding", new Thickness(8d));
            Add("StandardPadding", new Thickness(16d));
            Add("HomePageNameOnImageMargin", new Thickness(0d));
            Add("HomePageIconOnImageMargin", new Thickness(0d));
            Add("HasBackgroundOnProfileEditors", true);
            Add("SmallSpacing", 4d);
            Add("MediumSpacing", 8d);
            Add("StandardSpacing", 16d);
            Add("BarTheme", 1);

            Add("HomePageImagesFrame", CreateStyle(typeof(Frame), null,
                CreateSetter(Frame.CornerRadiusProperty, 0f),
                CreateSetter(VisualElement.BackgroundColorProperty, Color.Transparent)));

            Add(CreateStyle(typeof(NavigationPage), null,
                CreateSetter(NavigationPage.BarTextColorProperty, Color.White)));

            Add("buttonStyle", CreateStyle(typeof(MivoVanButton), null,
                CreateSetter(Button.TextColorProperty, Color.White),
                CreateSetter(Button.BorderColorProperty, Color.White),
                CreateSetter(Button.BorderRadiusProperty, 5),
                CreateSetter(View.MarginProperty, this["MediumPadding"]),
                CreateSetter(Button.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(MivoVanButton))),
                CreateSetter(VisualElement.BackgroundColorProperty, Color.Transparent),
                CreateSetter(VisualElement.HeightRequestProperty, new OnPlatform<double> { iOS = 40d, Android = 50d })));

            Add("imageButton", CreateStyle(typeof(MivoVanButton), (Style)this["buttonStyle"],
                CreateSetter(Button.BorderRadiusProperty, 0),
                CreateSetter(Button.BorderWidthProperty, 0d),
                CreateSetter(Button.TextColorProperty, Color.Transparent),
                CreateSetter(Button.BorderColorProperty, Color.Transparent)));

            Add("loginButton", CreateStyle(typeof(MivoVanButton), (Style)this["buttonStyle"],
                CreateSetter(Button.BorderColorProperty, this["Accent"]),
                CreateSetter(Button.TextColorProperty, this["Accent"]),
                CreateSetter(Button.BorderWidthProperty, 1d),
                CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#66000000"))));

            Add("reportButton", CreateStyle(typeof(MivoVanButton), (Style)this["loginButton"],
                CreateSetter(VisualElement.BackgroundColorProperty, Color.Transparent)));

            Add("blockedUsersButton", CreateStyle(typeof(MivoVanButton), (Style)this["reportButton"]));
            Add("forgotPassButton", CreateStyle(typeof(MivoVanButton), (Style)this["loginButton"]));
            Add("purchaseButton", CreateStyle(typeof(MivoVanButton), (Style)this["loginButton"]));
            Add("signupButton", CreateStyle(typeof(MivoVanButton), (Style)this["loginButton"]));
            Add("upgradeToGoldButton", CreateStyle(typeof(MivoVanButton), (Style)this["loginButton"]));

            Add("buyButton", CreateStyle(typeof(MivoVanButton), (Style)this["buttonStyle"],
                CreateSetter(Button.BorderColorProperty, this["Accent"]),
                CreateSetter(Button.TextColorProperty, this["Accent"]),
                CreateSetter(Button.BorderWidthProperty, 1d),
                CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#66000000")),
                CreateSetter(VisualElement.WidthRequestProperty, 80d),
                CreateSetter(View.MarginProperty, this["SmallPadding"])));

            Add("buyBlackButton", CreateStyle(typeof(MivoVanButton), (Style)this["buyButton"],
                CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#66000000"))));

            Add("buyBlueButton", CreateStyle(typeof(MivoVanButton), (Style)this["buyButton"],
                CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#80053E52"))));

            Add("myChatBoxStyle", CreateStyle(typeof(RoundedBox), null,
                CreateSetter(RoundedBox.BorderColorProperty, Color.White),
                CreateSetter(VisualElement.BackgroundColorProperty, this["MyChatBoxColor"])));

            Add("otherChatBoxStyle", CreateStyle(typeof(RoundedBox), null,
                CreateSetter(RoundedBox.BorderColorProperty, Color.FromHex("#00FFFF")),
                CreateSetter(VisualElement.BackgroundColorProperty, this["OtherChatBoxColor"])));

            Add("myImageChatBoxStyle", CreateStyle(typeof(RoundedBox), null,
                CreateSetter(RoundedBox.BorderColorProperty, Color.FromHex("#FFFFFF")),
                CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#20FFFFFF"))));

            Add("otherImageChatBoxStyle", CreateStyle(typeof(RoundedBox), null,
                CreateSetter(RoundedBox.BorderColorProperty, Color.FromHex("#00FFFF")),
                CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#80002035"))));

            Add("loginEntryWP", CreateStyle(typeof(MivoVanEntryWithPlaceholder), null));

            Add("unblockButtonStyle", CreateStyle(typeof(MivoVanButton), (Style)this["loginButton"],
                CreateSetter(Button.TextColorProperty, Color.White),
                CreateSetter(Button.BorderColorProperty, Color.FromHex("#9E9495"))));

            Add("deleteButton", CreateStyle(typeof(MivoVanButton), (Style)this["buttonStyle"],
                CreateSetter(Button.TextColorProperty, this["MediumGrayTextColor"]),
                CreateSetter(Button.BorderRadiusProperty, 0),
                CreateSetter(Button.BorderWidthProperty, 0d),
                CreateSetter(Button.BorderColorProperty, Color.Transparent)));

            Add("entryStyle", CreateStyle(typeof(MivoVanEntry), null,
                CreateSetter(Entry.TextColorProperty, Color.White),
                CreateSetter(View.MarginProperty, this["NoPadding"]),
                CreateSetter(Entry.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Entry))),
                CreateSetter(VisualElement.BackgroundColorProperty, this["TransparentBlack"]),
                CreateSetter(VisualElement.HeightRequestProperty, new OnPlatform<double> { iOS = 40d, Android = 50d })));

            Add("editProfileLabel", CreateStyle(typeof(MivoVanLabel), null,
                CreateSetter(MivoVanLabel.TextColorProperty, Color.White)));

            Add("pickerStyle", CreateStyle(typeof(MivoVanPicker), null,
                CreateSetter(Picker.TextColorProperty, Color.White),
                CreateSetter(View.MarginProperty, this["NoPadding"]),
                CreateSetter(VisualElement.BackgroundColorProperty, this["TransparentBlack"]),
                CreateSetter(VisualElement.HeightRequestProperty, new OnPlatform<double> { iOS = 40d, Android = 50d })));

            Add("loginEntry", CreateStyle(typeof(MivoVanEntry), (Style)this["entryStyle"],
                CreateSetter(Entry.TextColorProperty, this["LightTextColor"]),
                CreateSetter(View.MarginProperty, new Thickness(0d, 0d, 0d, 0d))));

            Add("profilePicker", CreateStyle(typeof(MivoVanPicker), (Style)this["pickerStyle"],
                CreateSetter(Picker.TextColorProperty, this["LightTextColor"]),
                CreateSetter(View.MarginProperty, new Thickness(0d, 0d, 0d, 0d))));

            Add("placeholderStyle", CreateStyle(typeof(Label), null,
                CreateSetter(View.MarginProperty, new Thickness(20d, 12d, 0d, 0d)),
                CreateSetter(Label.TextColorProperty, this["LightTextColor"])));

            Add("upgradetoGoldStyle", CreateStyle(typeof(Label), null,
                CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.Center),
                CreateSetter(Label.HorizontalTextAlignmentProperty, TextAlignment.Center),
                CreateSetter(Label.FontSizeProperty, 25d),
                CreateSetter(Label.TextColorProperty, Color.White)));

            Add("starPageButtons", CreateStyle(typeof(MivoVanButton), (Style)this["loginButton"]));

            Add("profileDatPickerColor", CreateStyle(typeof(MivoVanDatPickerWithPlaceholder), null));

            Add("profilePHPickerColor", CreateStyle(typeof(MivoVanDatPickerWithPlaceholder), null,
                CreateSetter(MivoVanDatPickerWithPlaceholder.TextColorProperty, Color.Black)));

            Add("entryWithIconStyle", CreateStyle(typeof(Entry), null,
                CreateSetter(Entry.TextColorProperty, this["LightTextColor"]),
                CreateSetter(View.MarginProperty, new Thickness(0d, 0d, 0d, 0d)),
                CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center),
                CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand)));

            Add("chatMediaMenuLabel", CreateStyle(typeof(Label), null,
                CreateSetter(View.MarginProperty, new Thickness(10d, 2d, 0d, 2d)),
                CreateSetter(Label.FontSizeProperty, 20d),
                CreateSetter(Label.TextColorProperty, Color.FromHex("#ffffff")),
                CreateSetter(Label.VerticalTextAlignmentProperty, TextAlignment.Center),
                CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand)));

            Add("checkboxPlaceholderStyle", CreateStyle(typeof(Label), null,
                CreateSetter(View.MarginProperty, new Thickness(20d, 0d, 0d, 0d)),
                CreateSetter(Label.TextColorProperty, this["LightTextColor"]),
                CreateSetter(Label.VerticalTextAlignmentProperty, TextAlignment.Center),
                CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand)));

            Add("checkboxImageStyle", CreateStyle(typeof(Image), null,
                CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.End),
                CreateSetter(View.MarginProperty, new Thickness(0d, 0d, 10d, 0d))));

            Add("ucEntryPlaceholderStyle", CreateStyle(typeof(AbsoluteLayout), null,
                CreateSetter(VisualElement.HeightRequestProperty, 70d),
                CreateSetter(View.MarginProperty, new Thickness(0d, 10d, 0d, 0d))));

            Add("menuLabelStyle", CreateStyle(typeof(Label), null,
                CreateSetter(Label.FontSizeProperty, 20d),
                CreateSetter(View.MarginProperty, new Thickness(10d, 0d, 0d, 0d)),
                CreateSetter(Label.TextColorProperty, Color.White),
                CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center)));

            Add("ucNoPlaceholderStyle", CreateStyle(typeof(AbsoluteLayout), null,
                CreateSetter(VisualElement.HeightRequestProperty, 46d),
                CreateSetter(View.MarginProperty, new Thickness(0d, 10d, 0d, 0d))));

            Add("ucCheckboxStyle", CreateStyle(typeof(AbsoluteLayout), null,
                CreateSetter(VisualElement.HeightRequestProperty, 46d),
                CreateSetter(View.MarginProperty, new Thickness(0d, 30d, 0d, 0d))));

            Add("ucMivoVanCheckboxStyle", CreateStyle(typeof(MivoVanCheckbox), null,
                CreateSetter(View.MarginProperty, this["NoPadding"]),
                CreateSetter(VisualElement.BackgroundColorProperty, this["TransparentBlack"]),
                CreateSetter(VisualElement.HeightRequestProperty, new OnPlatform<double> { iOS = 40d, Android = 50d })));

            Add("labelStyle", CreateStyle(typeof(MivoVanLabel), null,
                CreateSetter(View.MarginProperty, this["NoPadding"]),
                CreateSetter(VisualElement.BackgroundColorProperty, this["TransparentBlack"]),
                CreateSetter(VisualElement.HeightRequestProperty, new OnPlatform<double> { iOS = 40d, Android = 50d })));

            Add("feedEditorStyle", CreateStyle(typeof(MivoVanFeedEditor), null,
                CreateSetter(Editor.TextColorProperty, Color.White),
                CreateSetter(View.MarginProperty, new OnPlatform<Thickness> {
                    iOS = new Thickness(10d, 10d, 40d, 10d),
                    Android = new Thickness(10d, 0d, 40d, 0d)
                })));

            Add("labelTextStyle", CreateStyle(typeof(MivoVanLabel), null,
                CreateSetter(View.MarginProperty, this["NoPadding"])));

            Add("aboutHeaderStyle", CreateStyle(typeof(Label), null,
                CreateSetter(Label.TextColorProperty, this["Accent"]),
                CreateSetter(View.MarginProperty, this["NoPadding"]),
                CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label)))));

            Add("maxProfilesHeaderStyle", CreateStyle(typeof(Label), (Style)this["aboutHeaderStyle"]));

            Add("aboutTextStyle", CreateStyle(typeof(Label), null,
                CreateSetter(Label.TextColorProperty, Color.White)));

            Add("labelHeaderStyle", CreateStyle(typeof(MivoVanLabel), null,
                CreateSetter(View.MarginProperty, this["NoPadding"])));

            Add("profileLabel", CreateStyle(typeof(MivoVanLabel), (Style)this["labelStyle"],
                CreateSetter(View.MarginProperty, new Thickness(0d, 50d, 0d, 40d)),
                CreateSetter(VisualElement.BackgroundColorProperty, Color.Transparent)));

            Add("reportLabelStyle", CreateStyle(typeof(Label), null,
                CreateSetter(Label.TextColorProperty, Color.Gray),
                CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                CreateSetter(View.MarginProperty, new Thickness(20d, 0d, 0d, 0d))));

            Add("profileLabelStyle", CreateStyle(typeof(Label), null,
                CreateSetter(Label.TextColorProperty, Color.Gray),
                CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                CreateSetter(VisualElement.WidthRequestProperty, 180d),
                CreateSetter(View.MarginProperty, new Thickness(20d, 0d, 0d, 0d))));

            Add("profileHiglightLabelStyle", CreateStyle(typeof(Label), null,
                CreateSetter(Label.TextColorProperty, Color.White),
                CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                CreateSetter(View.MarginProperty, new Thickness(20d, 0d, 0d, 0d))));

            Add("profileTextLabelStyle", CreateStyle(typeof(Label), null,
                CreateSetter(Label.TextColorProperty, Color.White),
                CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Small, typeof(Label))),
                CreateSetter(View.MarginProperty, new Thickness(20d, 0d, 10d, 10d))));

            Add("profileHiglightStyle", CreateStyle(typeof(Label), null,
                CreateSetter(Label.TextColorProperty, Color.White),
                CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label)))));
        }

        /// <summary>
        /// Pairs a bindable property with the value a style gives it.
        /// </summary>
        private static Setter CreateSetter(BindableProperty property, object value) {
            return new Setter { Property = property, Value = value };
        }

        /// <summary>
        /// A null basedOn leaves the style standalone; an empty setters list gives a style with no
        /// setters.
        /// </summary>
        private static Style CreateStyle(Type targetType, Style basedOn, params Setter[] setters) {
            var style = new Style(targetType);
            if (basedOn != null)
                style.BasedOn = basedOn;
            foreach (var setter in setters)
                style.Setters.Add(setter);
            return style;
        }
    }
}
