/*
 * Shows a chat cell for another user's message that cannot be displayed. Each time the binding
 * context becomes a ChatMessage, the cell shows fixed fallback text, the time and date, the
 * sender's image and a shout marker. A single tap on the profile image opens the sender's profile
 * page. A double tap anywhere in the cell offers to copy the message text. OnAppearing and
 * OnDisappearing copy the cell's on-screen state into ChatMessage.IsVisible. InitializeComponent
 * fills the four named fields that the other methods read.
 */
namespace MivoVan.UserControls {
    using global::System;
    using global::System.Reflection;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("UserControls/ChatOtherErrorTemplate.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class ChatOtherErrorTemplate : global::Xamarin.Forms.ViewCell {
        
        /// <summary>
        /// Per-cell guard for Text_Tapped: while the options dialog is open, further double taps on
        /// this cell return at once instead of stacking dialogs.
        /// </summary>
        private bool _textTappedLock;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::FFImageLoading.Forms.CachedImage ProfileImage;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Label lblMessagetext;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Label lblDateTime;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::FFImageLoading.Forms.CachedImage ShoutImage;
        
        public ChatOtherErrorTemplate() {
            this.InitializeComponent();
        }
        
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            // If the context is null or not a ChatMessage, the labels and images keep whatever
            // they showed before.
            MivoVan.Models.Api.Profile.ChatMessage c = this.BindingContext as MivoVan.Models.Api.Profile.ChatMessage;
            if ((c == null)) {
                return;
            }
            // The message body is never shown here, yet Text_Tapped still copies c.Message.
            this.lblMessagetext.Text = "Message cannot be displayed. (Try updating the application).";
            // For example, Time "t" and Date "d" give "t d".
            this.lblDateTime.Text = (c.Time + (" " + c.Date));
            this.ProfileImage.Source = c.User.ImageUrl;
            this.ShoutImage.IsVisible = c.IsShout;
        }
        
        private async void ProfileImage_Tapped(object sender, EventArgs e) {
            // App.IsProfileLoading is one static flag shared by every cell, so only one profile
            // navigation runs at a time across the whole list.
            if (App.IsProfileLoading) {
                return;
            }
            App.IsProfileLoading = true;
            App.NLogLogger.Info("{0} => Entering: {1}", "ChatOtherErrorTemplate", "ProfileImage_Tapped");
            try {
                MivoVan.Models.Api.Profile.ChatMessage c = this.BindingContext as MivoVan.Models.Api.Profile.ChatMessage;
                if ((c == null)) {
                    return;
                }
                // If the new page's BindingContext is not a ProfileViewModel, viewModel is null
                // and the next line throws; the catch below logs that and swallows it.
                global::Xamarin.Forms.Page profilePage = ((global::Xamarin.Forms.Page)(Activator.CreateInstance(typeof(MivoVan.Views.ProfilePage))));
                profilePage.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                MivoVan.ViewModels.ProfileViewModel viewModel = profilePage.BindingContext as MivoVan.ViewModels.ProfileViewModel;
                viewModel.UserGuid = c.User.UserId;
                await ((App)(global::Xamarin.Forms.Application.Current)).OnNavigationPush(new MivoVan.Helpers.Messaging.NavigationPushMessageArgs {
                            Page = profilePage,
                            IsModal = false});
            }
            catch (Exception error) {
                App.NLogLogger.Info("{0} => Exiting {1} with error: {2}", "ChatOtherErrorTemplate", "ProfileImage_Tapped", error.Message);
            }
            finally {
                // Runs on every exit path: the null-context return, success and error. Without it,
                // the flag would stay set and block every later tap.
                App.IsProfileLoading = false;
                App.NLogLogger.Info("{0} => Exiting {1}", "ChatOtherErrorTemplate", "ProfileImage_Tapped");
            }
        }
        
        private async void Text_Tapped(object sender, EventArgs e) {
            if (_textTappedLock) {
                return;
            }
            _textTappedLock = true;
            // There is no catch, so an exception from the dialog or clipboard leaves the method
            // only after the finally releases the lock.
            try {
                System.Collections.Generic.List<MivoVan.Models.OptionsResult> buttons = new System.Collections.Generic.List<MivoVan.Models.OptionsResult>();
                buttons.Add(MivoVan.Models.OptionsResult.CopyText);
                buttons.Add(MivoVan.Models.OptionsResult.Cancel);
                MivoVan.Models.OptionsResult mediaOption = await MivoVan.Services.ModalDialogService.ShowOptionsDialog(buttons);
                if ((mediaOption 
                            == MivoVan.Models.OptionsResult.CopyText)) {
                    MivoVan.Models.Api.Profile.ChatMessage chat;
                    // The binding context is read after the dialog closes, so the text copied is
                    // the message bound to the cell at that moment.
                    if ((null != (chat = this.BindingContext as MivoVan.Models.Api.Profile.ChatMessage))) {
                        MivoVan.Services.IClipboardService clipboard = global::Xamarin.Forms.DependencyService.Get<MivoVan.Services.IClipboardService>();
                        clipboard.CopyToClipboard(chat.Message);
                    }
                }
            }
            finally {
                _textTappedLock = false;
            }
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            MivoVan.Models.Api.Profile.ChatMessage c = this.BindingContext as MivoVan.Models.Api.Profile.ChatMessage;
            if ((c == null)) {
                return;
            }
            // Marks the bound message as on screen; OnDisappearing clears the same flag.
            c.IsVisible = true;
        }
        
        protected override void OnDisappearing() {
            base.OnDisappearing();
            MivoVan.Models.Api.Profile.ChatMessage c = this.BindingContext as MivoVan.Models.Api.Profile.ChatMessage;
            if ((c == null)) {
                return;
            }
            c.IsVisible = false;
        }
        
        /// <summary>
        /// When a resource provider or XAML file provider supplies the XAML, the layout loads at
        /// runtime. Otherwise it is built in code: rows 18, Auto, 22, 18 and 5, and columns 50, 7*
        /// and 3*. A two-tap recognizer on the whole grid calls Text_Tapped, and a one-tap
        /// recognizer on the profile image calls ProfileImage_Tapped. The rounded box spans rows
        /// 0–3 of column 1, behind the message label in row 1 and the date-and-shout stack in row
        /// 2.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent() {
            if (((global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider != null) 
                        && (global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider(typeof(ChatOtherErrorTemplate).GetTypeInfo().Assembly.GetName(), "UserControls/ChatOtherErrorTemplate.xaml") != null))) {
                this.__InitComponentRuntime();
                return;
            }
            if (((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null) 
                        && (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null))) {
                this.__InitComponentRuntime();
                return;
            }
            global::Xamarin.Forms.TapGestureRecognizer __tapGestureRecognizer5 = new global::Xamarin.Forms.TapGestureRecognizer();
            global::Xamarin.Forms.RowDefinition __row6 = new global::Xamarin.Forms.RowDefinition();
            global::Xamarin.Forms.RowDefinition __row7 = new global::Xamarin.Forms.RowDefinition();
            global::Xamarin.Forms.RowDefinition __row8 = new global::Xamarin.Forms.RowDefinition();
            global::Xamarin.Forms.RowDefinition __row9 = new global::Xamarin.Forms.RowDefinition();
            global::Xamarin.Forms.RowDefinition __row10 = new global::Xamarin.Forms.RowDefinition();
            global::Xamarin.Forms.ColumnDefinition __column11 = new global::Xamarin.Forms.ColumnDefinition();
            global::Xamarin.Forms.ColumnDefinition __column12 = new global::Xamarin.Forms.ColumnDefinition();
            global::Xamarin.Forms.ColumnDefinition __column13 = new global::Xamarin.Forms.ColumnDefinition();
            global::Xamarin.Forms.Xaml.StaticResourceExtension __resource_2 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::RoundedBoxView.Forms.Plugin.Abstractions.RoundedBoxView __roundedBoxView1 = new global::RoundedBoxView.Forms.Plugin.Abstractions.RoundedBoxView();
            global::FFImageLoading.Transformations.RoundedTransformation __transformation1 = new global::FFImageLoading.Transformations.RoundedTransformation();
            global::Xamarin.Forms.TapGestureRecognizer __tapGestureRecognizer2 = new global::Xamarin.Forms.TapGestureRecognizer();
            global::FFImageLoading.Forms.CachedImage __cachedImage2 = new global::FFImageLoading.Forms.CachedImage();
            global::Xamarin.Forms.Xaml.StaticResourceExtension __resource_3 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Label __label4 = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.Xaml.StaticResourceExtension __resource_4 = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
            global::Xamarin.Forms.Label __label5 = new global::Xamarin.Forms.Label();
            global::FFImageLoading.Forms.CachedImage __cachedImage3 = new global::FFImageLoading.Forms.CachedImage();
            global::Xamarin.Forms.StackLayout __stackLayout2 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Grid __namereferenceonly0 = new global::Xamarin.Forms.Grid();
            ChatOtherErrorTemplate __rootQualifier = this;
            global::Xamarin.Forms.Internals.NameScope __namescope;
            __namescope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(__rootQualifier, __namescope);
            ((global::Xamarin.Forms.Internals.INameScope)(__namescope)).RegisterName("ProfileImage", __cachedImage2);
            if ((__cachedImage2.StyleId == null)) {
                __cachedImage2.StyleId = "ProfileImage";
            }
            ((global::Xamarin.Forms.Internals.INameScope)(__namescope)).RegisterName("lblMessagetext", __label4);
            if ((__label4.StyleId == null)) {
                __label4.StyleId = "lblMessagetext";
            }
            ((global::Xamarin.Forms.Internals.INameScope)(__namescope)).RegisterName("lblDateTime", __label5);
            if ((__label5.StyleId == null)) {
                __label5.StyleId = "lblDateTime";
            }
            ((global::Xamarin.Forms.Internals.INameScope)(__namescope)).RegisterName("ShoutImage", __cachedImage3);
            if ((__cachedImage3.StyleId == null)) {
                __cachedImage3.StyleId = "ShoutImage";
            }
            this.ProfileImage = __cachedImage2;
            this.lblMessagetext = __label4;
            this.lblDateTime = __label5;
            this.ShoutImage = __cachedImage3;
            __namereferenceonly0.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(0));
            __namereferenceonly0.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0, 5));
            __namereferenceonly0.SetValue(global::Xamarin.Forms.Grid.ColumnSpacingProperty, 0d);
            __namereferenceonly0.SetValue(global::Xamarin.Forms.Grid.RowSpacingProperty, 0d);
            __tapGestureRecognizer5.SetValue(global::Xamarin.Forms.TapGestureRecognizer.NumberOfTapsRequiredProperty, 2);
            __tapGestureRecognizer5.Tapped += this.Text_Tapped;
            __namereferenceonly0.GestureRecognizers.Add(__tapGestureRecognizer5);
            __row6.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("18"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)(__namereferenceonly0.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty))).Add(__row6);
            __row7.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)(__namereferenceonly0.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty))).Add(__row7);
            __row8.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("22"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)(__namereferenceonly0.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty))).Add(__row8);
            __row9.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("18"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)(__namereferenceonly0.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty))).Add(__row9);
            __row10.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("5"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)(__namereferenceonly0.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty))).Add(__row10);
            __column11.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("50"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.ColumnDefinition>)(__namereferenceonly0.GetValue(global::Xamarin.Forms.Grid.ColumnDefinitionsProperty))).Add(__column11);
            __column12.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("7*"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.ColumnDefinition>)(__namereferenceonly0.GetValue(global::Xamarin.Forms.Grid.ColumnDefinitionsProperty))).Add(__column12);
            __column13.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("3*"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.ColumnDefinition>)(__namereferenceonly0.GetValue(global::Xamarin.Forms.Grid.ColumnDefinitionsProperty))).Add(__column13);
            __roundedBoxView1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
            __roundedBoxView1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            __roundedBoxView1.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 4);
            __resource_2.Key = "otherChatBoxStyle";
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __serviceProvider2 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider __valueTarget2 = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] {
                        __roundedBoxView1,
                        __namereferenceonly0,
                        __rootQualifier}, global::Xamarin.Forms.VisualElement.StyleProperty, ((global::Xamarin.Forms.Internals.INameScope)(__namescope)));
            __serviceProvider2.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __valueTarget2);
            __serviceProvider2.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __valueTarget2);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver __namespaces2 = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            __namespaces2.Add("", "http://xamarin.com/schemas/2014/forms");
            __namespaces2.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            __namespaces2.Add("ffil", "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
            __namespaces2.Add("ffilTransform", "clr-namespace:FFImageLoading.Transformations;assembly=FFImageLoading.Transformations");
            __namespaces2.Add("abstractions", "clr-namespace:RoundedBoxView.Forms.Plugin.Abstractions;assembly=RoundedBoxView.Forms.Plugin.Abstractions");
            __serviceProvider2.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(__namespaces2, typeof(ChatOtherErrorTemplate).GetTypeInfo().Assembly));
            __serviceProvider2.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(31, 13)));
            object __resource_2_value = ((global::Xamarin.Forms.Xaml.IMarkupExtension)(__resource_2)).ProvideValue(__serviceProvider2);
            __roundedBoxView1.Style = ((global::Xamarin.Forms.Style)(__resource_2_value));
            __roundedBoxView1.SetValue(global::RoundedBoxView.Forms.Plugin.Abstractions.RoundedBoxView.CornerRadiusProperty, 10.0);
            __roundedBoxView1.SetValue(global::RoundedBoxView.Forms.Plugin.Abstractions.RoundedBoxView.BorderThicknessProperty, 1);
            __roundedBoxView1.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10, 0, 0, 0));
            __namereferenceonly0.Children.Add(__roundedBoxView1);
            __cachedImage2.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
            __cachedImage2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            __cachedImage2.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 3);
            __cachedImage2.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
            __cachedImage2.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
            __cachedImage2.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 50.0);
            __cachedImage2.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 50.0);
            __cachedImage2.SetValue(global::FFImageLoading.Forms.CachedImage.AspectProperty, global::Xamarin.Forms.Aspect.AspectFill);
            __cachedImage2.SetValue(global::FFImageLoading.Forms.CachedImage.LoadingPlaceholderProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loading.png"));
            __cachedImage2.SetValue(global::FFImageLoading.Forms.CachedImage.ErrorPlaceholderProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loading_error.png"));
            __transformation1.Radius = 60.0;
            __cachedImage2.Transformations.Add(__transformation1);
            __tapGestureRecognizer2.SetValue(global::Xamarin.Forms.TapGestureRecognizer.NumberOfTapsRequiredProperty, 1);
            __tapGestureRecognizer2.Tapped += this.ProfileImage_Tapped;
            __cachedImage2.GestureRecognizers.Add(__tapGestureRecognizer2);
            __namereferenceonly0.Children.Add(__cachedImage2);
            __label4.SetValue(global::Xamarin.Forms.VisualElement.IsEnabledProperty, false);
            __label4.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
            __label4.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            __label4.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(30, 0, 0, 10));
            __resource_3.Key = "ChatMessageTextColor";
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __serviceProvider3 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider __valueTarget3 = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] {
                        __label4,
                        __namereferenceonly0,
                        __rootQualifier}, global::Xamarin.Forms.Label.TextColorProperty, ((global::Xamarin.Forms.Internals.INameScope)(__namescope)));
            __serviceProvider3.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __valueTarget3);
            __serviceProvider3.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __valueTarget3);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver __namespaces3 = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            __namespaces3.Add("", "http://xamarin.com/schemas/2014/forms");
            __namespaces3.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            __namespaces3.Add("ffil", "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
            __namespaces3.Add("ffilTransform", "clr-namespace:FFImageLoading.Transformations;assembly=FFImageLoading.Transformations");
            __namespaces3.Add("abstractions", "clr-namespace:RoundedBoxView.Forms.Plugin.Abstractions;assembly=RoundedBoxView.Forms.Plugin.Abstractions");
            __serviceProvider3.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(__namespaces3, typeof(ChatOtherErrorTemplate).GetTypeInfo().Assembly));
            __serviceProvider3.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(59, 13)));
            object __resource_3_value = ((global::Xamarin.Forms.Xaml.IMarkupExtension)(__resource_3)).ProvideValue(__serviceProvider3);
            __label4.TextColor = ((global::Xamarin.Forms.Color)(__resource_3_value));
            __namereferenceonly0.Children.Add(__label4);
            __stackLayout2.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
            __stackLayout2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            __stackLayout2.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(30, 0, 0, 10));
            __stackLayout2.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __serviceProviderFontSize = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider __valueTargetFontSize = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] {
                        __label5,
                        __stackLayout2,
                        __namereferenceonly0,
                        __rootQualifier}, global::Xamarin.Forms.Label.FontSizeProperty, ((global::Xamarin.Forms.Internals.INameScope)(__namescope)));
            __serviceProviderFontSize.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __valueTargetFontSize);
            __serviceProviderFontSize.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __valueTargetFontSize);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver __namespacesFontSize = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            __namespacesFontSize.Add("", "http://xamarin.com/schemas/2014/forms");
            __namespacesFontSize.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            __namespacesFontSize.Add("ffil", "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
            __namespacesFontSize.Add("ffilTransform", "clr-namespace:FFImageLoading.Transformations;assembly=FFImageLoading.Transformations");
            __namespacesFontSize.Add("abstractions", "clr-namespace:RoundedBoxView.Forms.Plugin.Abstractions;assembly=RoundedBoxView.Forms.Plugin.Abstractions");
            __serviceProviderFontSize.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(__namespacesFontSize, typeof(ChatOtherErrorTemplate).GetTypeInfo().Assembly));
            __serviceProviderFontSize.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(65, 17)));
            __label5.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)(new global::Xamarin.Forms.FontSizeConverter())).ConvertFromInvariantString("10", __serviceProviderFontSize));
            __resource_4.Key = "ColorLightText";
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __serviceProvider4 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider __valueTarget4 = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] {
                        __label5,
                        __stackLayout2,
                        __namereferenceonly0,
                        __rootQualifier}, global::Xamarin.Forms.Label.TextColorProperty, ((global::Xamarin.Forms.Internals.INameScope)(__namescope)));
            __serviceProvider4.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __valueTarget4);
            __serviceProvider4.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __valueTarget4);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver __namespaces4 = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            __namespaces4.Add("", "http://xamarin.com/schemas/2014/forms");
            __namespaces4.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            __namespaces4.Add("ffil", "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
            __namespaces4.Add("ffilTransform", "clr-namespace:FFImageLoading.Transformations;assembly=FFImageLoading.Transformations");
            __namespaces4.Add("abstractions", "clr-namespace:RoundedBoxView.Forms.Plugin.Abstractions;assembly=RoundedBoxView.Forms.Plugin.Abstractions");
            __serviceProvider4.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(__namespaces4, typeof(ChatOtherErrorTemplate).GetTypeInfo().Assembly));
            __serviceProvider4.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(67, 17)));
            object __resource_4_value = ((global::Xamarin.Forms.Xaml.IMarkupExtension)(__resource_4)).ProvideValue(__serviceProvider4);
            __label5.TextColor = ((global::Xamarin.Forms.Color)(__resource_4_value));
            __stackLayout2.Children.Add(__label5);
            __cachedImage3.SetValue(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("shout_accent"));
            __cachedImage3.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 10.0);
            __cachedImage3.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 10.0);
            __stackLayout2.Children.Add(__cachedImage3);
            __namereferenceonly0.Children.Add(__stackLayout2);
            __rootQualifier.View = __namereferenceonly0;
        }
        
        private void __InitComponentRuntime() {
            // The names passed to FindByName must match the element names in the XAML, or the
            // fields that OnBindingContextChanged uses will not be filled.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ChatOtherErrorTemplate));
            this.ProfileImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::FFImageLoading.Forms.CachedImage>(this, "ProfileImage");
            this.lblMessagetext = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblMessagetext");
            this.lblDateTime = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblDateTime");
            this.ShoutImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::FFImageLoading.Forms.CachedImage>(this, "ShoutImage");
        }
    }
}
