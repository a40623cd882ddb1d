/*
 * A Unity component whose per-frame Update drives the static session and catches whatever it
 * throws. Each distinct failure, keyed by exception type and message, is logged once, up to
 * twenty, after which a single notice says further ones are silenced. Session and Log are static
 * and are set from outside. Until then Update does nothing and Log discards messages.
 */
using System;
using System.Collections.Generic;
using InfoPack.Core;
using UnityEngine;

namespace InfoPack.Adapters
{
    /// <summary>
    /// The component whose Update drives the session once a frame, reporting each
    /// distinct failure once.
    /// </summary>
    public sealed class InfoTicker : MonoBehaviour
    {
        /// <summary>
        /// The pointer constructor lets the IL2CPP runtime create the managed wrapper for this
        /// component.
        /// </summary>
        public InfoTicker(IntPtr pointer) : base(pointer)
        {
        }

        // Update runs on the game's own main thread, once a frame.
        private void Update()
        {
            try
            {
                // With no session assigned yet, nothing runs.
                Session?.Update();
            }
            catch (Exception ex)
            {
                ReportFailure(ex);
            }
        }

        private static void ReportFailure(Exception ex)
        {
            // Once twenty keys are held, nothing more is added. Add returning false also means a
            // repeat is silently ignored.
            if (ReportedFailures.Count >= MaxReportedFailures
                || !ReportedFailures.Add(ex.GetType().FullName + ": " + ex.Message))
                return;
            Log("update failed (each distinct failure reported once): " + ex);
            // The notice is logged exactly once, on the failure that fills the set to the cap.
            if (ReportedFailures.Count == MaxReportedFailures)
                Log($"{MaxReportedFailures} distinct update failures reported; further ones are not logged");
        }

        private const int MaxReportedFailures = 20;

        internal static InfoSession? Session;
        internal static Action<string> Log = _ => { };
        private static readonly HashSet<string> ReportedFailures = new HashSet<string>();
    }
}
