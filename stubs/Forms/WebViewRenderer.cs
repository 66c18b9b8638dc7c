// Stands in for Xamarin.Forms' Android WebView renderer (Xamarin.Forms.Platform.Android.WebViewRenderer)
// and the Android WebView it drives. There is no browser engine: a page is fetched through the
// device's network (AndroidClientHandler) and its redirects followed by hand, raising Navigating for
// every URL (a handler may cancel it) and then Navigated (Success, Failure, or Cancel as Android
// reports a cancelled load); the scripts the app asks to run are recorded and answer null, but for
// document.body.innerHTML, which answers the body of the page; back and forward walk a plain history
// of URLs. LoadApplication gives one to every WebView in the app's tree.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public class WebViewRenderer : IWebViewDelegate
    {
        static readonly ConditionalWeakTable<WebView, WebViewRenderer> renderers = new ConditionalWeakTable<WebView, WebViewRenderer>();

        readonly HttpClient client = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler { AllowAutoRedirect = false });
        readonly IWebViewController controller;
        WebNavigationEvent navigationEvent = WebNavigationEvent.NewPage;
        int loads;
        int index = -1;

        WebViewRenderer(WebView element)
        {
            Element = element;
            controller = element;
            controller.EvaluateJavaScriptRequested += script =>
            {
                Scripts.Add(script);
                return Task.FromResult(script == "document.body.innerHTML" && Html != null ? Regex.Match(Html, "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value : null);
            };
            controller.EvalRequested += (s, e) => Scripts.Add(e.Script);
            controller.ReloadRequested += (s, e) => Load(WebNavigationEvent.Refresh);
            controller.GoBackRequested += (s, e) => Go(-1);
            controller.GoForwardRequested += (s, e) => Go(1);
            element.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                {
                    Load(WebNavigationEvent.NewPage);
                }
            };
            Load(WebNavigationEvent.NewPage);
        }

        public WebView Element { get; }

        /// <summary>The URL of the current page (the last one a load reached).</summary>
        public string Url { get; private set; }

        /// <summary>The HTML of the current page; null when its load failed.</summary>
        public string Html { get; private set; }

        /// <summary>Every script EvaluateJavaScriptAsync or Eval was asked to run, in order.</summary>
        public List<string> Scripts { get; } = new List<string>();

        public List<string> History { get; } = new List<string>();

        /// <summary>The renderer of a WebView in the app's tree, or null.</summary>
        public static WebViewRenderer Get(WebView webView)
        {
            return renderers.TryGetValue(webView, out var renderer) ? renderer : null;
        }

        /// <summary>Gives a WebView its renderer, as the platform does when the view is shown.</summary>
        public static void Attach(Element element)
        {
            if (element is WebView webView && Get(webView) == null)
            {
                renderers.Add(webView, new WebViewRenderer(webView));
            }
        }

        public void LoadUrl(string url)
        {
            _ = Navigate(url, navigationEvent);
        }

        public void LoadHtml(string html, string baseUrl)
        {
            loads++;
            Url = baseUrl;
            Html = html;
            controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, Element.Source, baseUrl, WebNavigationResult.Success));
        }

        void Load(WebNavigationEvent navigation)
        {
            navigationEvent = navigation;
            Element.Source?.Load(this);
        }

        void Go(int step)
        {
            if (index + step >= 0 && index + step < History.Count)
            {
                SetIndex(index + step);
                _ = Navigate(History[index], step < 0 ? WebNavigationEvent.Back : WebNavigationEvent.Forward);
            }
        }

        void SetIndex(int value)
        {
            index = value;
            controller.CanGoBack = index > 0;
            controller.CanGoForward = index < History.Count - 1;
        }

        async Task Navigate(string url, WebNavigationEvent navigation)
        {
            var load = ++loads;
            var result = WebNavigationResult.Failure;
            string html = null;
            for (int hop = 0; hop < 20; hop++)
            {
                var navigating = new WebNavigatingEventArgs(navigation, new UrlWebViewSource { Url = url }, url);
                controller.SendNavigating(navigating);
                if (navigating.Cancel)
                {
                    result = WebNavigationResult.Cancel;
                    break;
                }
                try
                {
                    var uri = new Uri(url);
                    if (uri.AbsoluteUri == "about:blank")
                    {
                        html = string.Empty;
                        result = WebNavigationResult.Success;
                    }
                    else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        using (var response = await client.GetAsync(uri))
                        {
                            if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null && load == loads)
                            {
                                var location = response.Headers.Location;
                                url = location.IsAbsoluteUri ? location.OriginalString : new Uri(uri, location).AbsoluteUri;
                                continue;
                            }
                            html = await response.Content.ReadAsStringAsync();
                            result = WebNavigationResult.Success;
                        }
                    }
                }
                catch (Exception)
                {
                }
                break;
            }
            if (load != loads)
            {
                return;
            }
            if (result != WebNavigationResult.Cancel)
            {
                Url = url;
                Html = html;
            }
            if (result == WebNavigationResult.Success && navigation == WebNavigationEvent.NewPage)
            {
                History.RemoveRange(index + 1, History.Count - index - 1);
                History.Add(url);
                SetIndex(History.Count - 1);
            }
            controller.SendNavigated(new WebNavigatedEventArgs(navigation, new UrlWebViewSource { Url = url }, url, result));
        }
    }
}
