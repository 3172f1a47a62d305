/*
 * Checks the log filter. Listed messages are dropped whether they come through
 * Application.CallLogCallback or through Debug, but only at the level each is listed for. The
 * box-collider message is dropped even with suppression off, and a message whose format fails is
 * passed on.
 */
using System.Collections.Generic;
using DungeonSizeLimiter.Patches;
using UnityEngine;
using Xunit;

public class LogTests : World
{
    private const string BoxColliderSpam = "BoxCollider does not support negative scale or size.";
    private const string MissingScript = "The referenced script (Unknown) on this Behaviour is missing!";

    [Fact]
    public void SpamFilter_DropsListedMessagesAndPassesOthers()
    {
        Load();
        // This message goes through the log callback and the next ones through Debug; both routes
        // are filtered.
        Application.CallLogCallback(BoxColliderSpam, "", LogType.Warning);
        Debug.LogWarning(MissingScript);
        Debug.LogError("Main entrance position could not be found. Returning origin.");
        Application.CallLogCallback("RuntimeNavMeshBuilder: Source mesh Rock does not allow read access.", "", LogType.Error);
        Debug.LogWarning("A real warning");

        Assert.DoesNotContain(BoxColliderSpam, Log.ToString());
        Assert.DoesNotContain("missing!", Log.ToString());
        Assert.DoesNotContain("Returning origin", Log.ToString());
        Assert.DoesNotContain("RuntimeNavMeshBuilder", Log.ToString());
        // A warning that is not listed passes and is logged with its level and a Unity Log tag.
        Assert.Contains("[Warning: Unity Log] A real warning", Log.ToString());
    }

    [Fact]
    public void SpamFilter_WithSuppressionOff_DropsOnlyTheBoxColliderMessage()
    {
        Load("[Optimization]\nSuppressHarmlessConsoleSpam = false\n");
        Application.CallLogCallback(BoxColliderSpam, "", LogType.Warning);
        Debug.LogWarning(BoxColliderSpam);
        Debug.LogWarning(MissingScript);
        Application.CallLogCallback("PlayOneShot was called with a null AudioClip", "", LogType.Warning);

        Assert.DoesNotContain(BoxColliderSpam, Log.ToString());
        Assert.Contains(MissingScript, Log.ToString());
        Assert.Contains("null AudioClip", Log.ToString());
    }

    [Fact]
    public void SpamFilter_ChecksOnlyTheLevelEachMessageIsListedFor()
    {
        Load();
        // The missing-script message, dropped as a warning above, passes at plain Log level; the
        // entrance message, dropped as an error, passes as a warning.
        Debug.Log(MissingScript);
        Debug.LogWarning("Main entrance position could not be found. Returning origin.");

        Assert.Contains(MissingScript, Log.ToString());
        Assert.Contains("Returning origin", Log.ToString());
    }

    private class Recorder : ILogHandler
    {
        public readonly List<string> Formats = new List<string>();
        public void LogFormat(LogType logType, Object context, string format, params object[] args) => Formats.Add(format);
        public void LogException(System.Exception exception, Object context) { }
    }

    [Fact]
    public void FilteredHandler_PassesOnAMessageWhoseFormatFails()
    {
        Load();
        Recorder wrapped = new Recorder();
        FilteredLogHandler handler = new FilteredLogHandler(wrapped);

        // With a single argument, {1} cannot be formatted, yet the message is passed on with its
        // format intact; {0} formats to The referenced script x is missing!, which is listed and
        // so dropped.
        handler.LogFormat(LogType.Warning, null, "The referenced script {1} is missing!", "x");
        handler.LogFormat(LogType.Warning, null, "The referenced script {0} is missing!", "x");

        Assert.Equal(new[] { "The referenced script {1} is missing!" }, wrapped.Formats);
    }
}
