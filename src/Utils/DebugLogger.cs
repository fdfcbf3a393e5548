/*
 * Keeps the ten most recent timestamped messages in a concurrent queue and mirrors them into a
 * bound Label. Before Initialize binds a label, Log only collects entries.
 */
using System.Collections.Concurrent;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;

namespace AgenciaVirtualApp.Utils;

public static class DebugLogger
{
    private static readonly ConcurrentQueue<string> _logs = new();
    private static Label? _outputLabel;

    public static void Initialize(Label label)
    {
        _outputLabel = label;
        UpdateLabel();
    }

    public static void Log(string message)
    {
        try
        {
             // Uses local time and trims the queue back to ten entries after each enqueue. Any
             // error is swallowed, so logging never throws to the caller.
             var timestamp = DateTime.Now.ToString("HH:mm:ss");
             var entry = $"[{timestamp}] {message}";
             _logs.Enqueue(entry);
             
             while (_logs.Count > 10) _logs.TryDequeue(out _);
             
             UpdateLabel();
        }
        catch { /* Ignore logging errors */ }
    }

    private static void UpdateLabel()
    {
        if (_outputLabel == null) return;

        // Rebuilds the whole text on the main thread from an enumeration of the queue.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var sb = new System.Text.StringBuilder();
            foreach (var log in _logs)
            {
                sb.AppendLine(log);
            }
            _outputLabel.Text = sb.ToString();
        });
    }
}
