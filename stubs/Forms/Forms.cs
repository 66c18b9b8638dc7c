// Stands in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), which cannot load
// off a device: Forms.Init gives Xamarin.Forms a headless platform (main-thread work runs at once on
// the calling thread, timers are real timers) and FormsAppCompatActivity.LoadApplication starts the
// app and shows its MainPage (sends Appearing, as the page renderer does), giving every WebView that
// is or comes into the app's tree its renderer (WebViewRenderer.cs), and every other view the renderer
// registered for its type (ExportRenderer), built with the activity as its context. An ItemsView's
// header and footer views are out of the logical tree, but shown with its rows: they are rendered too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
            {
                return;
            }
            IsInitialized = true;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Dialogs.Subscribe();
        }

        class HeadlessResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        class HeadlessTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => SendSignals(), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class HeadlessPlatformServices : IPlatformServices
        {
            readonly HashSet<Timer> timers = new HashSet<Timer>();

            public bool IsInvokeRequired => false;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action)
            {
                action();
            }

            public Ticker CreateTicker()
            {
                return new HeadlessTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }

            /// <summary>Android's text sizes in scaled pixels.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var client = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler());
                return await client.GetStreamAsync(uri, cancellationToken);
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                throw new NotSupportedException();
            }

            public void OpenUriAction(Uri uri)
            {
                _ = Essentials.Launcher.OpenAsync(uri.ToString());
            }

            /// <summary>Runs the callback every interval until it returns false.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (callback())
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        lock (timers)
                        {
                            timers.Remove(timer);
                        }
                        timer.Dispose();
                    }
                });
                lock (timers)
                {
                    timers.Add(timer);
                }
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
                Environment.Exit(0);
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                return new SizeRequest(Size.Zero);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        static readonly ConditionalWeakTable<Element, object> renderers = new ConditionalWeakTable<Element, object>();
        static readonly ConditionalWeakTable<Element, object> watched = new ConditionalWeakTable<Element, object>();

        /// <summary>
        /// Makes the application current, starts it and shows its main page: a page shown is
        /// platform-enabled, so its dialogs are sent; a later main page is shown the same way.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            application.PageAppearing += (s, page) => page.IsPlatformEnabled = true;
            application.DescendantAdded += (s, e) => Render(e.Element);
            application.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    application.MainPage?.SendDisappearing();
                }
            };
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    application.MainPage?.SendAppearing();
                }
            };
            application.SendStart();
            Enable(application.MainPage);
            application.MainPage?.SendAppearing();
        }

        void Enable(Element element)
        {
            Render(element);
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
            }
            // A shell section keeps its contents out of its logical children.
            foreach (var child in element is ShellSection section ? section.Items : ((IElementController)element)?.LogicalChildren ?? Enumerable.Empty<Element>())
            {
                Enable(child);
            }
        }

        void Render(Element element)
        {
            WebViewRenderer.Attach(element);
            if (element is StructuredItemsView items && Watch(items))
            {
                RenderOutside(items.Header);
                RenderOutside(items.Footer);
                items.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == StructuredItemsView.HeaderProperty.PropertyName || e.PropertyName == StructuredItemsView.FooterProperty.PropertyName)
                    {
                        RenderOutside(e.PropertyName == StructuredItemsView.HeaderProperty.PropertyName ? items.Header : items.Footer);
                    }
                };
            }
            var type = element is View ? Registrar.Registered.GetHandlerType(element.GetType()) : null;
            if (type != null && typeof(global::Android.Views.View).IsAssignableFrom(type) && !renderers.TryGetValue(element, out _))
            {
                var renderer = Activator.CreateInstance(type, this);
                renderers.Add(element, renderer);
                type.GetMethod("SetElement").Invoke(renderer, new object[] { element });
            }
        }

        /// <summary>
        /// A header or footer view: it and what comes into it later are rendered.
        /// </summary>
        void RenderOutside(object header)
        {
            if (header is View view && Watch(view))
            {
                view.DescendantAdded += (s, e) => Render(e.Element);
                Enable(view);
            }
        }

        /// <summary>True the first time an element is asked for.</summary>
        static bool Watch(Element element)
        {
            if (watched.TryGetValue(element, out _))
            {
                return false;
            }
            watched.Add(element, null);
            return true;
        }
    }
}
