/*
 * Runs JavaScript in the game's web UI view to keep an embedded page script installed and to hand
 * data to it. A check every two seconds asks the page for the script's global handle, and each
 * data setter becomes a call on that handle. Every run shares one path that skips quietly when no
 * view exists and logs only the first failure.
 */
using System;
using System.Globalization;
using System.IO;
using GameCore.HotUpdate.ReduxUI;
using InfoPack.Core;

namespace InfoPack.Adapters
{
    // Pushes data into the shared web UI page.
    internal sealed class WebPage
    {
        const float CheckSeconds = 2f;

        const string ScriptResource = "InfoPack.page.js";
        const string Handle = "window.__slinfopack";
        const string NoScriptReply = "window.vuplex&&window.vuplex.postMessage('slmod|infopack|noscript')";
        /// <summary>
        /// The || evaluates the reply only when the handle is falsy, so the noscript message is
        /// posted only while the script is absent.
        /// </summary>
        const string InstallCheck = Handle + "||" + NoScriptReply;

        private readonly Action<string> _log;
        private string _script;
        private float _nextCheckAt;
        private bool _hasReportedRunFailure;

        public WebPage(Action<string> log)
        {
            _log = log;
        }

        // Asks the page whether its script is installed, no more than once
        // every CheckSeconds. Returns whether a check ran this time.
        public bool KeepInstalled(float now)
        {
            if (now < _nextCheckAt) return false;
            // The next deadline counts from now, not from the previous deadline, so a long pause
            // yields one check instead of a burst.
            _nextCheckAt = now + CheckSeconds;
            Run(InstallCheck);
            return true;
        }

        // Sends the page script to the web UI.
        public void Install()
        {
            if (Run(Script())) _log("page script sent to the web UI");
        }

        public void Features(string json) => Call("setFeatures(" + json + ")");
        public void Facts(string json) => Call("setFacts(" + json + ")");
        public void Counts(string json) => Call("setCounts(" + json + ")");
        public void Instance(long itemId, int configId)
        {
            // The item id goes as a quoted literal, because a long can exceed the integers a
            // JavaScript number holds exactly; configId is an int and goes bare.
            Call("setInstance(" + JsText.Literal(itemId.ToString(CultureInfo.InvariantCulture)) +
                "," + configId.ToString(CultureInfo.InvariantCulture) + ")");
        }
        public void Wanted(string json) => Call("setWanted(" + json + ")");
        public void Stats(string json) => Call("setStats(" + json + ")");
        public void Keys(string json) => Call("setKeys(" + json + ")");
        public void Where(int configId, string rows)
        {
            Call("setWhere(" + JsText.Literal(configId.ToString(CultureInfo.InvariantCulture)) + "," + rows + ")");
        }

        private void Call(string call)
        {
            // The && guard makes the call do nothing while the handle is missing, e.g.
            // window.__slinfopack&&window.__slinfopack.setFacts({...}).
            Run(Handle + "&&" + Handle + "." + call);
        }

        private bool Run(string javaScript)
        {
            Vuplex.WebView.IWebView view = GameSingleton.Existing<ReduxUISystem>()?.GetWebUILayer()?.canvasWebViewPrefab?.WebView;
            if (view == null) return false;

            try
            {
                view.ExecuteJavaScript(javaScript, null);
                return true;
            }
            catch (Exception ex)
            {
                // Later failures still return false but are not logged again.
                if (!_hasReportedRunFailure) _log("could not run script in the web UI (reported once): " + ex.Message);
                _hasReportedRunFailure = true;
                return false;
            }
        }

        private string Script()
        {
            // The script is read from the assembly once and cached, and a missing resource throws
            // out of Install.
            if (_script != null) return _script;
            using (Stream stream = typeof(WebPage).Assembly.GetManifestResourceStream(ScriptResource)
                ?? throw new InvalidOperationException("InfoPack.page.js is not embedded"))
            using (var reader = new StreamReader(stream)) return _script = reader.ReadToEnd();
        }
    }
}
