/*
 * Stand-in for the game's concrete web view: a headless Debian chromium page driven by PuppeteerSharp.
 * Scripts run one at a time, in order, on one worker thread; window.vuplex.postMessage(text) in the
 * page reaches HandleMessageEmitted(text). The host members (hover, text, evaluate, reload,
 * screenshot) block and run in the same queue, after the scripts given before them.
 */
using System.Collections.Concurrent;
using PuppeteerSharp;

namespace Vuplex.WebView
{
    public sealed class ChromiumWebView : Internal.BaseWebView, IDisposable
    {
        const string Run = "s => { const r = (0, eval)(s); return r === undefined ? '' : String(r); }";

        /// <summary>The stand-in game page, copied next to the binaries.</summary>
        public static string DefaultPage => Path.Combine(AppContext.BaseDirectory, "webui", "index.html");

        readonly BlockingCollection<Action> _queue = new();
        readonly string _profile = Directory.CreateTempSubdirectory("webview-").FullName;
        readonly IBrowser _browser;
        readonly IPage _page;
        readonly Thread _worker;

        public ChromiumWebView(string? pageFile = null)
        {
            _browser = Puppeteer.LaunchAsync(new LaunchOptions
            {
                ExecutablePath = "/usr/bin/chromium",
                Headless = true,
                UserDataDir = _profile,
                DefaultViewport = new ViewPortOptions { Width = 1280, Height = 800 },
                Args = ["--no-sandbox", "--disable-gpu", "--disable-background-networking",
                    "--disable-component-update", "--disable-sync", "--no-first-run"],
            }).GetAwaiter().GetResult();
            _page = _browser.NewPageAsync().GetAwaiter().GetResult();
            _page.ExposeFunctionAsync<string, bool>("__vuplexPost", m => { HandleMessageEmitted(m); return true; })
                .GetAwaiter().GetResult();
            _page.EvaluateExpressionOnNewDocumentAsync(
                "window.vuplex = { postMessage: m => window.__vuplexPost(typeof m === 'string' ? m : JSON.stringify(m)) };")
                .GetAwaiter().GetResult();
            _worker = new Thread(() => { foreach (var a in _queue.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            _worker.Start();
            Open(pageFile ?? DefaultPage);
        }

        /// <summary>Queues the script and returns at once; a script that throws is reported to stderr.</summary>
        public override void ExecuteJavaScript(string javaScript, Action<string>? callback)
        {
            _queue.Add(() =>
            {
                string result = "";
                try { result = _page.EvaluateFunctionAsync<string>(Run, javaScript).GetAwaiter().GetResult(); }
                catch (Exception ex) { Console.Error.WriteLine("web view script failed: " + ex.Message.Split('\n')[0]); }
                callback?.Invoke(result);
            });
        }

        public void Open(string pageFile) => Do(() => _page.GoToAsync(new Uri(Path.GetFullPath(pageFile)).AbsoluteUri));
        public void Reload() => Do(() => _page.ReloadAsync());
        /// <summary>Moves the mouse onto the element's centre, so mouseenter/mouseover fire.</summary>
        public void Hover(string selector) => Do(async () => { await _page.HoverAsync(selector); return 0; });
        public void MoveMouseAway() => Do(async () => { await _page.Mouse.MoveAsync(0, 0); return 0; });
        /// <summary>The element's innerText, or "" when no element matches.</summary>
        public string Text(string selector) =>
            Do(() => _page.EvaluateFunctionAsync<string>("s => document.querySelector(s)?.innerText ?? ''", selector));
        /// <summary>Runs a script and returns its result as text; a script that throws throws here.</summary>
        public string Evaluate(string javaScript) => Do(() => _page.EvaluateFunctionAsync<string>(Run, javaScript));
        public void Screenshot(string pngFile) => Do(async () => { await _page.ScreenshotAsync(pngFile); return 0; });

        public void Dispose()
        {
            _queue.CompleteAdding();
            _worker.Join();
            _browser.CloseAsync().GetAwaiter().GetResult();
            Directory.Delete(_profile, true);
        }

        // Runs the work in the queue and blocks for its result (inline when already on the worker).
        T Do<T>(Func<Task<T>> work)
        {
            if (Thread.CurrentThread == _worker) return work().GetAwaiter().GetResult();
            var done = new TaskCompletionSource<T>();
            _queue.Add(() =>
            {
                try { done.SetResult(work().GetAwaiter().GetResult()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }
    }
}
