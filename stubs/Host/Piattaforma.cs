// Stand-in for the phone platform (the Android and iOS heads and their renderers can't be built
// here): the services that Xamarin.Forms asks of a platform, for a console. Work meant for the
// main thread is queued on the console's own loop (CodaPrincipale).
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenbeRo.Host
{
    class Piattaforma : IPlatformServices, ISystemResourcesProvider
    {
        public static void Prepara()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture =
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(Environment.GetEnvironmentVariable("ZENBERO_LINGUA") ?? "it-IT");
            var piattaforma = new Piattaforma();
            Device.PlatformServices = piattaforma;
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new InfoDispositivo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(piattaforma);
        }

        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => "Console";

        public void BeginInvokeOnMainThread(Action action)
        {
            SynchronizationContext.Current.Post(_ => action(), null);
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("Apertura di " + uri);
        }

        public Ticker CreateTicker() => new TickerConsole();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20, _ => 14
        };
        /// <summary>
        /// Every view measures as a fixed 100 by 20 here, whatever its content, while a phone
        /// platform measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void QuitApplication() => Environment.Exit(0);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var contesto = SynchronizationContext.Current;
            Timer timer = null;
            timer = new Timer(_ => contesto.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        class InfoDispositivo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class TickerConsole : Ticker
        {
            /// <summary>
            /// Both hooks are empty, so the Ticker never ticks and animations never advance. A
            /// phone platform drives the Ticker from the display's frame callbacks.
            /// </summary>
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }

    // The console's main thread: what the app posts to it (continuations, BeginInvokeOnMainThread,
    // the errors of async void handlers) runs after each command, in order.
    class CodaPrincipale : SynchronizationContext
    {
        readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object)> coda = new();

        public override void Post(SendOrPostCallback d, object state) => coda.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state) => d(state);

        public void Svuota()
        {
            while (coda.TryDequeue(out var lavoro))
            {
                try { lavoro.Item1(lavoro.Item2); }
                catch (Exception ex) { Console.WriteLine("Errore dell'app: " + ex.Message); }
            }
        }
    }
}
