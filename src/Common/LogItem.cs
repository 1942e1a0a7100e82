/*
 * Holds one log message with its type, module name and local creation time, and renders them as a
 * single text line.
 */
using System;
using System.Globalization;

namespace BetterInfoUI.Common;

public class LogItem
{
    public LogItem(string content, string type, string moduleName)
    {
        Content = content;
        Type = type;
        ModuleName = moduleName;
        Timestamp = DateTime.Now;
    }

    private string Content { get; }

    public string Type { get; }

    private string ModuleName { get; }

    private DateTime Timestamp { get; }

    public string GetLine()
    {
        // Invariant culture keeps the dd.MM.yyyy|HH:mm:ss layout and separators the same on every
        // system locale.
        string timeStamp = Timestamp.ToString("dd.MM.yyyy|HH:mm:ss", CultureInfo.InvariantCulture);
        // An empty module name drops the bracketed module prefix entirely.
        string module = string.Empty.Equals(ModuleName) ? "" : $"[{ModuleName}]: ";

        return $"[{timeStamp}][{Type}]{module}{Content}";
    }
}
