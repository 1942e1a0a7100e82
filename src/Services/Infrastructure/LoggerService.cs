/*
 * Buffers log lines in memory and appends them to .log files under
 * BepInEx/config/betterinfoui/Logs beneath the working directory. Each line can also be echoed to
 * the Core.Logger console. The constructor stores itself as the static instance used by Info,
 * Warning, Debug, Error, Fatal and Custom, and registers the five built-in types, each with a
 * category. Initialize must then run once to archive older logs, create the files and start a
 * looping flush task. Shutdown writes what remains and stops further logging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BetterInfoUI.Common;
using BetterInfoUI.Framework;

namespace BetterInfoUI.Services.Infrastructure;

public class LoggerService
{
  private const string DefaultLogType = "BetterInfoUI";
  private const int MaxLogFiles = 5;
  private readonly Dictionary<string, string> _registeredLogTypes = [];
  private readonly List<LogItem> _logBuffer = [];
  private bool _isInitialized;
  private bool _splitLogMode;

  /// <summary>
  /// All paths are built from the process working directory when the type loads, not from where the
  /// plugin assembly lies.
  /// </summary>
  private static readonly string PluginPath = Directory.GetCurrentDirectory();
  private static readonly string BepInExConfigsPath = Path.Combine(PluginPath, "BepInEx", "config");
  private static readonly string ConfigsPath = Path.Combine(BepInExConfigsPath, DefaultLogType.ToLower());
  private static readonly string LogsPath = Path.Combine(ConfigsPath, "Logs");
  private static readonly string ArchiveLogsPath = Path.Combine(LogsPath, "ArchiveLogs");
  /// <summary>
  /// Set by the constructor. Every static logging method dereferences it, so a LoggerService must
  /// be constructed before any of them is called.
  /// </summary>
  private static LoggerService _instance;

  public LoggerService()
  {
    _instance = this;
    // The split mode is applied where the files are chosen, so these registrations made before
    // Initialize follow it too.
    RegisterLogType("Info", DefaultLogType);
    RegisterLogType("Warning", "DEBUG");
    RegisterLogType("Debug", "DEBUG");
    RegisterLogType("Error", DefaultLogType);
    RegisterLogType("Fatal", DefaultLogType);
  }

  /// <summary>
  /// Returns the existing instance, so a second Create neither registers the types again nor
  /// replaces the static instance.
  /// </summary>
  public static LoggerService Create() => _instance ?? new LoggerService();

  public LoggerService Initialize(bool splitLogMode = false)
  {
    // A second Initialize is an error, not a no-op: it logs to the console and then throws.
    if (_isInitialized)
    {
      Core.Logger.LogError("LoggerService is already initialized. Skipping initialization...");
      throw new InvalidOperationException("LoggerService is already initialized.");
    }

    // Split mode has to be set before InitializeLogFiles, because that method chooses the files
    // from it.
    _splitLogMode = splitLogMode;

    try
    {
      // CreateDirectory also builds missing parent folders, so creating ArchiveLogs creates Logs
      // too. When Logs already exists, its .log files are first moved to a new archive folder, so
      // each session starts with fresh files.
      if (!Directory.Exists(LogsPath))
      {
        Directory.CreateDirectory(ArchiveLogsPath);
      }
      else
      {
        ArchiveOldLogFiles();
      }

      InitializeLogFiles();
      // Registers WriteLogBuffer with TaskRunner as a looping task under a fixed name. This way
      // buffered lines are also written when fewer than 50 are pending.
      TaskRunner.AddUniqueTask(
        WriteLogBuffer,
        "LoggerService::WriteBuffer",
        0,
        5f,
        loop: true
      );

      _isInitialized = true;
      return this;
    }
    catch (Exception ex)
    {
      // After any failure here _isInitialized stays false, so Log keeps refusing messages. The
      // cause is wrapped as the inner exception.
      Core.Logger.LogError($"Failed to initialize LoggerService: {ex.Message}\n{ex.StackTrace}");
      throw new InvalidOperationException("LoggerService initialization failed.", ex);
    }
  }

  /// <summary>
  /// The static shortcuts pass a fixed type name. That type decides the file category in split mode
  /// and the console method used in LogToConsole.
  /// </summary>
  public static void Info(
    string content,
    string moduleName = null,
    bool printToConsole = false
  ) => _instance.Log("Info", content, moduleName, printToConsole);

  public static void Warning(
    string content,
    string moduleName = null,
    bool printToConsole = false
  ) => _instance.Log("Warning", content, moduleName, printToConsole);

  public static void Debug(
    string content,
    string moduleName = null,
    bool printToConsole = false
  ) => _instance.Log("Debug", content, moduleName, printToConsole);

  public static void Error(
    string content,
    string moduleName = null,
    bool printToConsole = false
  ) => _instance.Log("Error", content, moduleName, printToConsole);

  public static void Fatal(
    string content,
    string moduleName = null,
    bool printToConsole = false
  ) => _instance.Log("Fatal", content, moduleName, printToConsole);

  public static Action<string, bool> CreateCustomTypeLogger(string type) => CreateCustomTypeLogger(type, null);

  /// <summary>
  /// The type is checked once when the delegate is made. The returned delegate still goes through
  /// Custom, which checks again on each call and logs an error instead of throwing.
  /// </summary>
  public static Action<string, bool> CreateCustomTypeLogger(string type, string moduleName)
  {
    if (string.IsNullOrWhiteSpace(type))
    {
      throw new ArgumentException("Log type cannot be null or empty.", nameof(type));
    }

    if (!_instance._registeredLogTypes.ContainsKey(type))
    {
      throw new InvalidOperationException($"Log type '{type}' is not registered. Use RegisterLogType to register it first.");
    }

    return (content, printToConsole) => Custom(type, content, moduleName, printToConsole);
  }

  public static void Custom(
    string type,
    string content,
    string moduleName = null,
    bool printToConsole = false
  )
  {
    if (string.IsNullOrWhiteSpace(type))
    {
      Core.Logger.LogError("Log type cannot be null or empty.");
      return;
    }

    // Unregistered types are rejected with a console error and never reach the buffer.
    if (!_instance._registeredLogTypes.ContainsKey(type))
    {
      Core.Logger.LogError($"Log type '{type}' is not registered. Use RegisterLogType to register it first.");
      return;
    }

    _instance.Log(type, content, moduleName, printToConsole);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private void Log(
      string type,
      string content,
      string moduleName = null,
      bool printToConsole = false
  )
  {
    // Messages sent before Initialize or after Shutdown are dropped with a console error instead
    // of being buffered.
    if (!_isInitialized)
    {
      Core.Logger.LogError("LoggerService is not initialized. Cannot log messages.");
      return;
    }

    // A null module name becomes an empty string before it is passed to LogItem.
    var log = new LogItem(content, type, moduleName ?? string.Empty);
    _logBuffer.Add(log);

    // The console echo happens at once, while the file write waits for the buffer to be flushed.
    if (printToConsole)
    {
      LogToConsole(type, log.GetLine());
    }

    // Flushes synchronously once 50 lines are pending, without waiting for the looping task.
    if (_logBuffer.Count >= 50)
    {
      WriteLogBuffer();
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public LoggerService RegisterLogType(string name, string category)
  {
    // The first registration wins: a duplicate name keeps its earlier category, and the new call
    // only reports an error.
    if (_registeredLogTypes.ContainsKey(name))
    {
      Core.Logger.LogError($"Log type '{name}' is already registered. Skipping registration...");
      return this;
    }

    _registeredLogTypes[name] = category;
    return this;
  }

  private void InitializeLogFiles()
  {
    // Without split mode every type maps to BetterInfoUI, so only BetterInfoUI.log is created. In
    // split mode the built-in types give BetterInfoUI.log and DEBUG.log. Files that already exist
    // keep their content.
    var categories = _registeredLogTypes.Values.Select(category => _splitLogMode ? category : DefaultLogType).Distinct();
    foreach (var category in categories)
    {
      var path = GetLogFilePath(category);
      if (!File.Exists(path))
      {
        InitializeLogFile(category);
      }
    }
  }

  private void WriteLogBuffer()
  {
    if (_logBuffer.Count == 0) { return; }

    // For example, in split mode Info, Error and Fatal lines go to BetterInfoUI, while Warning and
    // Debug lines go to DEBUG; a type missing from the dictionary falls back to BetterInfoUI.
    // ToDictionary copies the groups into lists, so clearing the buffer next does not empty them.
    var groupedLogs = _logBuffer
      .GroupBy(log => _splitLogMode && _registeredLogTypes.TryGetValue(log.Type, out var categoryForGroup) ? categoryForGroup : DefaultLogType)
      .ToDictionary(
        group => group.Key,
        group => group.ToList()
      );
    _logBuffer.Clear();

    foreach (var category in groupedLogs.Keys)
    {
      var logFilePath = GetLogFilePath(category);
      // A file that was deleted or moved since Initialize is recreated with its header before
      // lines are appended.
      if (!File.Exists(logFilePath))
      {
        InitializeLogFile(category);
      }

      var lines = groupedLogs[category].Select(log => log.GetLine());
      File.AppendAllLines(logFilePath, lines);
    }
  }

  public static void Shutdown()
  {
    // Returns quietly when logging never started or was already shut down.
    if (!_instance._isInitialized) { return; }

    try
    {
      // Запись буфера логов перед завершением *только* в случае, когда работа завершается, а в буфере все еще что-то есть в "простое"
      if (_instance._logBuffer.Count > 0)
      {
        _instance.WriteLogBuffer();
      }

      Core.Logger?.LogInfo("LoggerService shutdown completed successfully.");
      // Clearing the flag makes later Log calls drop their messages with a console error.
      _instance._isInitialized = false;
    }
    catch (Exception ex)
    {
      Core.Logger?.LogError($"LoggerService shutdown error: {ex.Message}\n{ex.StackTrace}");
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static string GetLogFilePath(
    string category
  ) => Path.Combine(LogsPath, $"{category}.log");

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static void InitializeLogFile(string category)
  {
    // Overwrites any existing file with a header made of the timestamp, a separator line and a
    // blank line.
    var header = CurrentTime + " [BetterInfoUI] [LoggerService]";
    header += Environment.NewLine;
    header += "-----------------------------------------------";
    header += Environment.NewLine + Environment.NewLine;

    File.WriteAllText(GetLogFilePath(category), header);
  }

  private static string CurrentTime => GetFormatTime();

  private static string GetFormatTime()
  {
    // D2 pads each value to two digits, so 7 becomes 07. The result has the shape
    // [dd.MM.yyyy|HH:mm:ss] in local time.
    string GetTwoDigit(int value) => value.ToString("D2");

    var currTime = DateTime.Now;
    var date = $"{GetTwoDigit(currTime.Day)}.{GetTwoDigit(currTime.Month)}.{currTime.Year}";
    var time = $"{GetTwoDigit(currTime.Hour)}:{GetTwoDigit(currTime.Minute)}:{GetTwoDigit(currTime.Second)}";
    return $"[{date}|{time}]";
  }

  private static void ArchiveOldLogFiles()
  {
    if (!Directory.Exists(ArchiveLogsPath))
    {
      Directory.CreateDirectory(ArchiveLogsPath);
    }

    // The archive folder is named from local time in the dd-MM-yyyy_HH-mm-ss pattern. GetFiles
    // looks only at the top level of Logs, so earlier archives under ArchiveLogs are not moved
    // again.
    var archiveFolderPath = Path.Combine(ArchiveLogsPath, DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss"));
    var logFiles = Directory.GetFiles(LogsPath, "*.log");

    if (!Directory.Exists(archiveFolderPath))
    {
      Directory.CreateDirectory(archiveFolderPath);
    }

    foreach (var logFile in logFiles)
    {
      var fileName = Path.GetFileName(logFile);
      var archivePath = Path.Combine(archiveFolderPath, fileName);
      File.Move(logFile, archivePath);
    }
  }

  /// <summary>
  /// Keeps the five most recently written .log files in Logs and deletes the rest. A failed delete
  /// is reported and the loop goes on.
  /// </summary>
  private static void DeleteOldLogFiles()
  {
    var logFiles = Directory.GetFiles(LogsPath, "*.log");

    if (logFiles.Length <= MaxLogFiles)
    {
      return;
    }

    var filesToDelete = logFiles
      .Select(file => new FileInfo(file))
      .OrderByDescending(fileInfo => fileInfo.LastWriteTime)
      .Skip(MaxLogFiles)
      .ToList();

    foreach (var fileInfo in filesToDelete)
    {
      try
      {
        fileInfo.Delete();
      }
      catch (Exception ex)
      {
        Core.Logger.LogError($"Failed to delete old log file '{fileInfo.FullName}': {ex.Message}");
      }
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static void LogToConsole(string type, string content)
  {
    // Normalizes the case, so WARNING or warning becomes Warning before the switch. Any other
    // type, including custom ones, prints as info. A non-empty type is needed, and callers pass
    // fixed names or types that Custom has already checked.
    var normalizedType = char.ToUpper(type[0]) + type[1..].ToLower();
    switch (normalizedType)
    {
      case "Info":
        Core.Logger.LogInfo(content);
        break;
      case "Warning":
        Core.Logger.LogWarning(content);
        break;
      case "Debug":
        Core.Logger.LogDebug(content);
        break;
      case "Error":
        Core.Logger.LogError(content);
        break;
      case "Fatal":
        Core.Logger.LogFatal(content);
        break;
      default:
        Core.Logger.LogInfo(content);
        break;
    }
  }
}
