using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AspNetCore.Builder;
using MivoVan.Server;
using MivoVan.Services;
using MivoVan.UserControls;
using MivoVan.ViewModels;
using MivoVan.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MivoVan.Tests
{
    /// <summary>
    /// Runs a test body as a phone process would: the app, Xamarin.Forms and the stand-ins are
    /// loaded afresh in a load context of their own, so no static state is shared with another
    /// phone. The server stand-in runs once, in-process, and is shared. A body must be a static
    /// lambda (it is run from the phone's copy of this assembly); it gets the server and the
    /// phone's files folder (the same folder gives the same phone again).
    /// </summary>
    public static class OnPhone
    {
        static readonly Lazy<WebApplication> Server = new Lazy<WebApplication>(() => BackendServer.Start("http://127.0.0.1:0"));

        public static string NewFolder() => Directory.CreateTempSubdirectory("mivovan-phone-").FullName;

        public static Task Run(Func<WebApplication, string, Task> body) => Run(NewFolder(), body);

        public static Task Run(string folder, Func<WebApplication, string, Task> body)
        {
            var process = new PhoneProcess();
            var module = process.LoadFromAssemblyPath(typeof(OnPhone).Assembly.Location).ManifestModule;
            var method = (MethodInfo)module.ResolveMethod(body.Method.MetadataToken);
            var target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType, true);
            return (Task)method.Invoke(target, new object[] { Server.Value, folder });
        }

        sealed class PhoneProcess : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                var shared = name.Name.StartsWith("xunit") || name.Name == "Server" || name.Name.StartsWith("Microsoft.TestPlatform");
                return !shared && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }

    /// <summary>
    /// What a user of the phone sees and does; used inside a phone's body.
    /// </summary>
    public static class User
    {
        static readonly StringBuilder Printed = new StringBuilder();

        /// <summary>
        /// Starts the app on the phone, recording what it prints (the phone's screen).
        /// </summary>
        public static Task<App> Start(WebApplication server, string folder)
        {
            Console.SetOut(TextWriter.Synchronized(new StringWriter(Printed)));
            return MivoVan.Droid.Phone.StartAsync(server.BaseUrl(), folder);
        }

        public static string Screen
        {
            get { lock (Printed) return Printed.ToString(); }
        }

        public static async Task Until(Func<bool> condition, string what, int seconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await Device.InvokeOnMainThreadAsync(condition))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Timed out waiting for: " + what + Environment.NewLine + Screen);
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Runs a command on the main thread as a tap would; the returned task ends with its work.
        /// </summary>
        public static Task Tap(ICommand command, object parameter = null) => Device.InvokeOnMainThreadAsync(() =>
        {
            if (command is MivoVan.Commands.IAsyncCommand asyncCommand)
                return asyncCommand.ExecuteAsync(parameter);

            command.Execute(parameter);
            return Task.CompletedTask;
        });

        public static Task Do(Action action) => Device.InvokeOnMainThreadAsync(action);

        /// <summary>
        /// The home screen's tabs: the root of the home page's navigation.
        /// </summary>
        public static MainTabbedPage Tabs(App app) => OnMain(() => (MainTabbedPage)((NavigationPage)((MasterHomePage)app.MainPage).Detail).RootPage);

        /// <summary>
        /// A 1x1 PNG image.
        /// </summary>
        public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        /// <summary>
        /// Stores <see cref="Png"/> on the server, as an upload would; returns the URL it is served under.
        /// </summary>
        public static string StoredImageUrl(WebApplication server) => server.BaseUrl() + "images/" + server.GetStore().SaveImage(Png, "image/png").Id;

        public static T OnMain<T>(Func<T> read) => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(read).GetAwaiter().GetResult() : read();

        /// <summary>
        /// The page on top of what is shown: the modal stack, else the current navigation page.
        /// </summary>
        public static Page TopPage(App app) => OnMain(() =>
        {
            var page = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            while (true)
            {
                switch (page)
                {
                    case MasterDetailPage masterDetail: page = masterDetail.Detail; break;
                    case NavigationPage navigation: page = navigation.CurrentPage; break;
                    default: return page;
                }
            }
        });

        /// <summary>
        /// Waits for the app's message dialog and returns its view model. With a title, other
        /// dialogs that come first (errors of screens behind) are closed with their first button.
        /// </summary>
        public static async Task<MivoVanModalDialogViewModel> Dialog(string title = null)
        {
            while (true)
            {
                await Until(() => PopupNavigation.PopupStack.LastOrDefault() is MivoVanModalDialog, "a dialog " + title);
                var dialog = OnMain(() => (MivoVanModalDialogViewModel)PopupNavigation.PopupStack.Last().BindingContext);

                if (title == null || dialog.Title == title)
                    return dialog;

                await Answer(dialog, ok: true);
            }
        }

        /// <summary>
        /// Closes whatever dialogs come (with their first button) until the condition holds.
        /// </summary>
        public static async Task CloseDialogsUntil(Func<bool> condition, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(15);
            while (!OnMain(condition))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Timed out waiting for: " + what + Environment.NewLine + Screen);

                if (OnMain(() => PopupNavigation.PopupStack.LastOrDefault() is MivoVanModalDialog))
                    await Answer(await Dialog(), ok: true);
                else
                    await Task.Delay(20);
            }
        }

        public static async Task Answer(MivoVanModalDialogViewModel dialog, bool ok)
        {
            await Tap(ok ? dialog.OkButtonCommand : dialog.CancelButtonCommand);
            await Until(() => !PopupNavigation.PopupStack.Any(popup => popup.BindingContext == dialog), "the dialog to close");
        }
    }

    /// <summary>
    /// Accounts on the server stand-in and logging in through the app, as a user would.
    /// </summary>
    public static class Accounts
    {
        public const string Password = "secret1";

        public static string NewUserName() => "user" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public static Account NewAccount(WebApplication server)
        {
            var name = NewUserName();
            return server.GetStore().Register(name + "@mail.example", name, Password).Account;
        }

        public static ICredentialsService Credentials => DependencyService.Get<ICredentialsService>();

        public static async Task<LoginViewModel> LoginScreen(App app)
        {
            await User.Tap(((WelcomeViewModel)User.TopPage(app).BindingContext).NavigateLoginCommand);
            await User.Until(() => User.TopPage(app) is LoginPage, "the login page");
            return (LoginViewModel)User.TopPage(app).BindingContext;
        }

        public static async Task LogIn(App app, string userName)
        {
            var login = await LoginScreen(app);
            await User.Do(() => { login.Username = userName; login.Password = Password; });
            await User.Tap(login.LoginCommand);
            await User.Until(() => app.MainPage is MasterHomePage, "the home page");
        }

        /// <summary>Starts the app on a new phone and logs the account in; the home page is shown.</summary>
        public static async Task<App> StartLoggedIn(WebApplication server, string folder, Account account)
        {
            var app = await User.Start(server, folder);
            await LogIn(app, account.UserName);
            return app;
        }

        public static MenuPageMasterViewModel Menu(App app) => User.OnMain(() => (MenuPageMasterViewModel)((MasterHomePage)app.MainPage).Master.BindingContext);
    }
}
