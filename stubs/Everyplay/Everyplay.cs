// Stands in for the Everyplay SDK's static facade: a recording state; the host ends a recording with StopRecording().
using System;
using UnityEngine;

public static class Everyplay
{
    static bool _recording;
    static bool _paused;

    /// <summary>
    /// This stub never raises it, unlike the SDK.
    /// </summary>
    public static event Action<bool> ReadyForRecording;
    public static event Action RecordingStarted;
    public static event Action RecordingStopped;

    static Everyplay()
    {
        EngineHost.Resetting += () =>
        {
            _recording = _paused = false;
            ReadyForRecording = null;
            RecordingStarted = null;
            RecordingStopped = null;
        };
    }

    public static bool IsRecordingSupported()
    {
        // Always true here, while the SDK's answer depends on the device.
        return true;
    }

    public static bool IsRecording()
    {
        return _recording;
    }

    public static bool IsPaused()
    {
        return _paused;
    }

    public static void StartRecording()
    {
        if (_recording)
        {
            return;
        }
        _recording = true;
        RecordingStarted?.Invoke();
    }

    public static void PauseRecording()
    {
        _paused = _recording;
    }

    public static void ResumeRecording()
    {
        _paused = false;
    }

    public static void StopRecording()
    {
        if (!_recording)
        {
            return;
        }
        _recording = _paused = false;
        RecordingStopped?.Invoke();
    }
}
