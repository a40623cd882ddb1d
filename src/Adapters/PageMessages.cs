/*
 * Installs a Harmony prefix on the web view's message handler that diverts this mod's messages
 * into a queue. The game thread drains that queue through TryTake. Apply must succeed before
 * anything is queued, and it also sets the log the handler uses for failures.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using HarmonyLib;
using InfoPack.Core;
using Vuplex.WebView.Internal;

namespace InfoPack.Adapters
{
    // Turns serialized script messages from the tooltip page into commands.
    //
    // A message emitted when a page loads can arrive on a native thread, so the handler queues it
    // and the game thread applies it later.
    //
    // Only our own messages are taken; every other message passes to the hooked method untouched.
    internal static class PageMessages
    {
        /// <summary>
        /// Concurrent because messages are added from any thread and taken on the game thread.
        /// </summary>
        private static readonly ConcurrentQueue<PageCommand> Queue = new ConcurrentQueue<PageCommand>();
        /// <summary>
        /// Given out when the queue is empty, so the out value is never null.
        /// </summary>
        private static readonly PageCommand Nothing = new PageCommand.Unknown("");
        private static Action<string> _log = _ => { };
        private static int _hasReportedFailure;

        // False when the hook cannot be installed; the message path is then left untouched.
        public static bool Apply(Harmony harmony, Action<string> log)
        {
            _log = log;
            try
            {
                // Harmony fills the prefix's serializedMessage parameter from the hooked method's
                // parameter of the same name.
                harmony.Patch(AccessTools.Method(typeof(BaseWebView), "HandleMessageEmitted"),
                    prefix: new HarmonyMethod(typeof(PageMessages), nameof(TakeOurs)));
                log("listening for page script messages");
                return true;
            }
            catch (Exception ex)
            {
                log("could not hook page script messages, Info Pack stays off: " + ex.Message);
                return false;
            }
        }

        public static bool TryTake(out PageCommand command)
        {
            if (Queue.TryDequeue(out var next)) { command = next; return true; }
            command = Nothing;
            return false;
        }

        // Returns false only for messages queued here, so the base method never sees them.
        private static bool TakeOurs(string serializedMessage)
        {
            try
            {
                // Returning true lets the hooked method run as usual.
                if (!PageCommand.IsOurs(serializedMessage)) return true;
                // Parsing happens on the calling thread; only the finished command is queued.
                Queue.Enqueue(PageCommand.Parse(serializedMessage));
                return false;
            }
            catch (Exception ex)
            {
                ReportOnce(ex);
                // On any failure the message goes on to the game as if it were not ours.
                return true;
            }
        }

        private static void ReportOnce(Exception ex)
        {
            // Exchange returns the earlier value, so only the first failing thread sees 0 and
            // logs.
            if (Interlocked.Exchange(ref _hasReportedFailure, 1) == 0)
                _log("reading a web UI message failed, it was passed on to the game (reported once): " + ex);
        }
    }
}
