// Part of the stand-in for the Android host (a device and a renderer, not rebuilt): a headless Xamarin.Forms platform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    /// <summary>What a platform's Forms.Init() would do, minus renderers.</summary>
    public static class HeadlessForms
    {
        public static Action<Uri> OpenUriHandler { get; set; }   // Device.OpenUri lands here

        public static void Init(MainThreadDispatcher dispatcher, string runtimePlatform = "Headless")
        {
            Device.PlatformServices = new HeadlessPlatformServices(dispatcher, runtimePlatform);
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
        }

        /// <summary>Plays the renderers' part for an application: every element put on screen is enabled (so a
        /// page's DisplayAlert is shown), a Shell set as MainPage is attached, and alerts go to the host's output.</summary>
        public static void AttachApp(Application app)
        {
            if (!alertsAttached)
            {
                alertsAttached = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(HeadlessForms), Page.AlertSignalName, (page, a) =>
                {
                    Acr.UserDialogs.UserDialogs.Show($"[alert] {a.Title}: {a.Message} [{a.Accept ?? a.Cancel}]");
                    a.SetResult(a.Accept != null);
                });
            }
            app.DescendantAdded += (s, e) => Enable(e.Element);
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage)) return;
                Enable(app.MainPage);
                if (app.MainPage is Shell shell) AttachShell(shell);
            };
            Enable(app.MainPage);
        }
        static bool alertsAttached;

        static void Enable(Element element)
        {
            if (element is VisualElement v) v.IsPlatformEnabled = true;
            foreach (Element child in ((IElementController)element)?.LogicalChildren ?? (IReadOnlyList<Element>)new Element[0]) Enable(child);
        }

        /// <summary>Plays the Shell renderer's part: whenever Shell.CurrentState changes, create the visible
        /// ShellContent's page (renderers call IShellContentController.GetOrCreateContent), so Shell.CurrentPage is
        /// never null; then "show" the Shell (SendAppearing) so pages get Appearing and Shell raises Navigated.</summary>
        public static void AttachShell(Shell shell)
        {
            void Realize() { if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController c) c.GetOrCreateContent(); }
            shell.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Shell.CurrentState)) Realize(); };
            Realize();
            ((IPageController)shell).SendAppearing();
        }
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        readonly MainThreadDispatcher _d;
        public HeadlessPlatformServices(MainThreadDispatcher d, string platform) { _d = d; RuntimePlatform = platform; }

        public string RuntimePlatform { get; }
        public bool IsInvokeRequired => !_d.IsMainThread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => _d.Post(action);
        public Ticker CreateTicker() => throw new NotSupportedException("no animations in the headless host");
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => input.GetHashCode().ToString("x8");   // image-cache key; avoids OpenSSL
        public string GetMD5Hash(string input) => GetHash(input);
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)   // Android-ish sp values
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Body: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Header: return 96;
                default: return 14;   // Default
            }
        }
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken ct) => throw new NotSupportedException("no network images in the headless host");
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage in the headless host");
        public void OpenUriAction(Uri uri) => HeadlessForms.OpenUriHandler?.Invoke(uri);
        public void QuitApplication() { }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            _d.Post(async () => { do await Task.Delay(interval); while (callback()); });   // ticks on the main thread
    }

    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
