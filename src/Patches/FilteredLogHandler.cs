using UnityEngine;
using System;

namespace DungeonSizeLimiter.Patches
{
    /// <summary>
    /// Log handler that wraps another handler and drops known harmless console messages
    /// and NullReferenceExceptions from a few vanilla scripts (ManualCameraRenderer, SpikeRoofTrap).
    ///
    /// Message filters other than the BoxCollider negative-scale one are gated behind
    /// Configuration.SuppressHarmlessConsoleSpam.
    /// </summary>
    public class FilteredLogHandler : ILogHandler
    {
        private readonly ILogHandler original;

        public FilteredLogHandler(ILogHandler original)
        {
            this.original = original;
        }

        /// <summary>
        /// Determines whether a console message is safe to suppress.
        /// Gated behind Configuration.SuppressHarmlessConsoleSpam.Value so it can be toggled at any time.
        /// </summary>
        public static bool ShouldSuppressMessage(LogType logType, string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return false;
            }

            // 1. BoxCollider negative-scale message (always suppressed)
            if (msg.Contains("BoxCollider does not support negative scale"))
            {
                return true;
            }

            // The setting is read on each message, so changing it takes effect without
            // reinstalling the handler.
            bool suppressSpam = Configuration.SuppressHarmlessConsoleSpam != null && Configuration.SuppressHarmlessConsoleSpam.Value;
            if (!suppressSpam)
            {
                return false;
            }

            // 2. Warning-level benign messages
            if (logType == LogType.Warning)
            {
                if (msg.Contains("The referenced script") && msg.Contains("is missing!"))
                {
                    return true;
                }
                if (msg.Contains("PlayOneShot was called with a null AudioClip"))
                {
                    return true;
                }
                if (msg.Contains("Only custom filters can be played"))
                {
                    return true;
                }
                if (msg.Contains("NetworkVariable is written to, but doesn't know its NetworkBehaviour yet"))
                {
                    return true;
                }
                if (msg.Contains("must be instantiated using the ScriptableObject.CreateInstance"))
                {
                    return true;
                }
                if (msg.Contains("GrabbableObject search called with inactive objects"))
                {
                    return true;
                }
            }
            // 3. Error-level benign messages
            else if (logType == LogType.Error)
            {
                if (msg.Contains("RuntimeNavMeshBuilder: Source mesh") && msg.Contains("does not allow read access"))
                {
                    return true;
                }
                if (msg.Contains("Main entrance position could not be found. Returning origin."))
                {
                    return true;
                }
            }

            return false;
        }

        public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
        {
            try
            {
                // The message is formatted only to test the filters; the original format and args
                // are forwarded, so the wrapped handler formats them itself.
                string msg = (args != null && args.Length > 0 && format != null) ? string.Format(format, args) : format;
                if (ShouldSuppressMessage(logType, msg))
                {
                    return;
                }
            }
            catch
            {
                // If string formatting fails, pass through directly to original log handler
            }

            // A format exception falls through to here, so that message is always passed on.
            original?.LogFormat(logType, context, format, args);
        }

        public void LogException(Exception exception, UnityEngine.Object context)
        {
            // Suppress known NullReferenceExceptions originating from vanilla code
            if (exception is NullReferenceException && exception.StackTrace != null)
            {
                if (exception.StackTrace.Contains("ManualCameraRenderer.LateUpdate") ||
                    exception.StackTrace.Contains("SpikeRoofTrap.GetNearEntrance"))
                {
                    return;
                }
            }

            original?.LogException(exception, context);
        }
    }
}
