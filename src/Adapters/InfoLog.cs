/*
 * Sends each message to the BepInEx log, as an error when HookFailure recognises it and as info
 * otherwise. It also appends the message with a millisecond local timestamp to a file that is
 * opened on first use. The lock serialises file writes. A failed write closes the file so the next
 * message tries to open it again.
 */
using System;
using BepInEx.Logging;
using InfoPack.Core;

namespace InfoPack.Adapters
{
    /// <summary>
    /// The sink every message goes through: the BepInEx log, and a copy appended to
    /// a file of the mod's own that can be read while the game is running.
    /// </summary>
    internal sealed class InfoLog
    {
        private readonly ManualLogSource _bepinex;
        private readonly string _path;
        private System.IO.StreamWriter? _file;
        private readonly object _gate = new object();

        public InfoLog(ManualLogSource bepinex, string path)
        {
            _bepinex = bepinex;
            _path = path;
        }

        public void Write(string message)
        {
            try
            {
                // Any throw from the BepInEx logger is swallowed, and the file copy is still
                // written.
                if (HookFailure.Is(message))
                    _bepinex.LogError(message);
                else
                    _bepinex.LogInfo(message);
            }
            catch (Exception)
            {
                // Reporting must not be what breaks the page.
            }
            // The lock keeps lines from interleaving and guards the lazily opened writer when
            // Write is called concurrently.
            lock (_gate)
                AppendToFile(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }

        private void AppendToFile(string line)
        {
            try
            {
                // The file is opened on first use and again after any failure closed it.
                if (_file == null)
                    _file = OpenFile();
                _file.WriteLine(line);
            }
            catch (Exception)
            {
                // Dropping the writer means the next Write reopens the file instead of retrying a
                // broken stream.
                CloseFile();
            }
        }

        private System.IO.StreamWriter OpenFile()
        {
            // Append mode keeps earlier runs' lines. ReadWrite sharing lets the file be read while
            // it is open.
            var stream = new System.IO.FileStream(
                _path, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
            // AutoFlush puts each line on disk as soon as it is written.
            return new System.IO.StreamWriter(stream) { AutoFlush = true };
        }

        private void CloseFile()
        {
            try
            {
                _file?.Dispose();
            }
            catch (Exception)
            {
            }
            _file = null;
        }
    }
}
