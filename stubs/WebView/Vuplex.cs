/*
 * Stand-in for the web view's API (Vuplex.WebView): the interface the plug-in runs scripts
 * through, and the base class whose message handler the plug-in patches.
 */
using System.Runtime.CompilerServices;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        /// <summary>Runs a script in the page; the callback, when given, gets its result as text.</summary>
        void ExecuteJavaScript(string javaScript, Action<string>? callback);
    }
}

namespace Vuplex.WebView.Internal
{
    public abstract class BaseWebView : IWebView
    {
        public abstract void ExecuteJavaScript(string javaScript, Action<string>? callback);

        /// <summary>Every message the page posts with window.vuplex.postMessage comes here.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleMessageEmitted(string serializedMessage)
        {
            MessageEmitted?.Invoke(serializedMessage);
        }

        /// <summary>The messages that reach the web view's own handler.</summary>
        public event Action<string>? MessageEmitted;
    }
}
