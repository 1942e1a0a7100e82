using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Threading;
using BetterInfoUI.Common;
using BetterInfoUI.Services.Infrastructure;

namespace BetterInfoUI.Framework;

/// <summary>
/// TaskRunner with the addition of Async task support
/// </summary>
public static class TaskRunner
{
    #region Private Infrastructure

    // Performance optimized collections
    private static readonly ObjectPool<TaskItem> TaskPool = new ObjectPool<TaskItem>(200, null);
    /// <summary>
    /// Tasks are keyed by name, so a second task with a name already present stays queued but is
    /// not registered here and cannot be removed or found by name.
    /// </summary>
    private static readonly ConcurrentDictionary<string, TaskItem> NamedTasks = new ConcurrentDictionary<string, TaskItem>();

    // Task queues with priority queue for better performance
    private static readonly PriorityTaskQueue HighPriorityQueue = new PriorityTaskQueue();
    private static readonly PriorityTaskQueue NormalPriorityQueue = new PriorityTaskQueue();

    // Time caching for performance
    private static long _cachedTimeMs;
    /// <summary>
    /// Held in a static field so the timer stays referenced while the runner is alive; Shutdown
    /// stops it and Initialize starts it again.
    /// </summary>
    private static readonly Timer TimeCacheUpdater;

    // Reusable collections to avoid allocations
    private static readonly ThreadLocal<List<TaskItem>> HighPriorityBatch =
        new ThreadLocal<List<TaskItem>>(() => new List<TaskItem>(64));
    private static readonly ThreadLocal<List<TaskItem>> NormalPriorityBatch =
        new ThreadLocal<List<TaskItem>>(() => new List<TaskItem>(128));

    // Initialization state
    private static volatile bool _isInitialized = false;
    /// <summary>
    /// Zero means idle and one means a pass is running; set and cleared with Interlocked so two
    /// callers never process the queues at once.
    /// </summary>
    private static int _processingLock = 0;

    /// <summary>
    /// The timer starts with zero due time, so the cached clock is filled soon after first use;
    /// until its first tick the cached time reads zero.
    /// </summary>
    static TaskRunner()
    {
        // Update cached time every 16ms (60 FPS) for better performance
        TimeCacheUpdater = new Timer(UpdateTimeCache, null, 0, 16);
    }

    /// <summary>
    /// Updates cached time for performance optimization
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void UpdateTimeCache(object? _)
    {
        // Interlocked keeps the 64-bit write atomic, since readers on the frame thread read the
        // field without a lock.
        Interlocked.Exchange(ref _cachedTimeMs, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    #endregion

    #region Initialization and Shutdown

    /// <summary>
    /// Initializes the TaskRunner and hooks it into the game frame update
    /// </summary>
    public static void Initialize()
    {
        // Guards against subscribing ProcessAllTasks twice, which would run every task twice per
        // frame.
        if (_isInitialized) return;

        // Subscribe to GameFrame update with optimized processing
        GameFrame.OnUpdate += ProcessAllTasks;
        // Starts the clock again after a Shutdown stopped it.
        TimeCacheUpdater.Change(0, 16);

        _isInitialized = true;
        LoggerService.Info("Initialized successfully", moduleName: "TaskRunner");
    }

    /// <summary>
    /// Shuts down the TaskRunner and cleans up all resources
    /// </summary>
    public static void Shutdown()
    {
        if (!_isInitialized) return;

        // Cleared before unsubscribing so a second Shutdown call returns early.
        _isInitialized = false;
        GameFrame.OnUpdate -= ProcessAllTasks;

        ClearAllTasks();
        // The clock stops until Initialize starts it again; the batches stay for the next pass.
        TimeCacheUpdater?.Change(Timeout.Infinite, Timeout.Infinite);

        LoggerService.Info("Shutdown completed", moduleName: "TaskRunner");
    }
    #endregion

    #region Performance Monitoring and Debugging

    /// <summary>
    /// Snapshot of TaskRunner health and load:
    /// task counts, queue sizes, pool usage,
    /// plus server-frame metrics.
    /// </summary>
    public struct TaskRunnerStats
    {
        public int ActiveTasks { get; set; }
        public int HighPriorityQueueSize { get; set; }
        public int NormalPriorityQueueSize { get; set; }
        public int PooledTasksAvailable { get; set; }

        public string CurrentFrameLevel { get; set; }
        public string FrameCounterDetails { get; set; }
        public int ResetCount { get; set; }
        public double CycleProgress { get; set; }

        // Initialization and monitoring state
        public bool IsInitialized { get; set; }
        public bool IsServerMonitoringEnabled { get; set; }
        public FramePerformanceData LastFramePerformance { get; set; }
        public ServerPerformanceStats ServerPerformanceStats { get; set; }

        public int MaxHighPriorityBatchSize { get; set; }
        public int MaxNormalPriorityBatchSize { get; set; }
        public int CurrentHighPriorityBatchCount { get; set; }
        public int CurrentNormalPriorityBatchCount { get; set; }
    }

    /// <summary>
    /// Gets current task count for monitoring performance
    /// </summary>
    public static int ActiveTaskCount => NamedTasks.Count;

    /// <summary>
    /// Gets detailed performance statistics including server frame monitoring
    /// </summary>
    public static TaskRunnerStats GetDetailedStats()
    {
        // Batch values come from the calling thread's ThreadLocal, so from any thread other than
        // the frame thread they show a separate, unused list.
        return new TaskRunnerStats
        {
            ActiveTasks = NamedTasks.Count,
            HighPriorityQueueSize = HighPriorityQueue.Count,
            NormalPriorityQueueSize = NormalPriorityQueue.Count,
            PooledTasksAvailable = TaskPool.AvailableCount,
            IsInitialized = _isInitialized,
            IsServerMonitoringEnabled = Core.IsFrameMonitoringEnabled,
            LastFramePerformance = Core.LastFramePerformance,
            ServerPerformanceStats = Core.IsFrameMonitoringEnabled ? Core.FrameMonitor.GetPerformanceStats() : default,
            MaxHighPriorityBatchSize = HighPriorityBatch.Value?.Capacity ?? 0,
            MaxNormalPriorityBatchSize = NormalPriorityBatch.Value?.Capacity ?? 0,
            CurrentHighPriorityBatchCount = HighPriorityBatch.Value?.Count ?? 0,
            CurrentNormalPriorityBatchCount = NormalPriorityBatch.Value?.Count ?? 0
        };
    }

    /// <summary>
    /// Gets TaskRunner status and monitoring data formatted as text lines
    /// </summary>
    private static string GetTaskRunnerBlock()
    {
        var stats = GetDetailedStats();
        string header = $"[TaskRunner| Init: {stats.IsInitialized}]:";
        string queueLine = $"- Tasks: {stats.ActiveTasks} | HPQueue: {stats.HighPriorityQueueSize}, NQueue: {stats.NormalPriorityQueueSize} | Pool: {stats.PooledTasksAvailable}";
        string batchLine = $"- HPBatch Size: {stats.MaxHighPriorityBatchSize} ({stats.CurrentHighPriorityBatchCount}) | NBatch Size: {stats.MaxNormalPriorityBatchSize} ({stats.CurrentNormalPriorityBatchCount})";
        return $"{header}\n{queueLine}\n{batchLine}";
    }

    /// <summary>
    /// Gets a detailed list of all tasks in the high priority queue.
    /// </summary>
    public static string PrintHpTasksList()
    {
        var tasks = HighPriorityQueue.GetTasksInfo();
        var result = string.Join("\n", tasks);
        return result;
    }

    /// <summary>
    /// Gets a detailed list of all tasks in the normal priority queue.
    /// </summary>
    public static string PrintNTasksList()
    {
        var tasks = NormalPriorityQueue.GetTasksInfo();
        var result = string.Join("\n", tasks);
        return result;
    }
    #endregion

    #region Async Task Scheduling API

    /// <summary>
    /// Schedules a synchronous action with optimized async infrastructure using per-task timing
    /// </summary>
    public static void AddTask(Action action, int frameDelay = 0, float timeDelay = 0f,
        bool highPriority = false, bool loop = false, bool runNow = false, string name = null)
    {
        // The item comes from the pool and is queued whether or not it has a name; unnamed tasks
        // can only end by finishing or failing.
        var taskItem = CreateAndConfigureTask(action, frameDelay, timeDelay, highPriority, loop, name);
        AddTaskToSystem(taskItem, runNow);
    }

    /// <summary>
    /// Schedules an asynchronous action with optimized async infrastructure using per-task timing
    /// </summary>
    public static void AddTask(Func<Task> asyncAction, int frameDelay = 0, float timeDelay = 0f,
        bool highPriority = false, bool loop = false, bool runNow = false, string name = null)
    {
        var taskItem = CreateAndConfigureTask(asyncAction, frameDelay, timeDelay, highPriority, loop, name);
        AddTaskToSystem(taskItem, runNow);
    }

    /// <summary>
    /// Schedules a parameterized synchronous action with optimized async infrastructure
    /// </summary>
    public static void AddTask<T>(Action<T> action, T parameter, int frameDelay = 0, float timeDelay = 0f,
        bool highPriority = false, bool loop = false, bool runNow = false, string name = null)
    {
        // The parameter is captured once here; the same value is passed on every run of a looping
        // task.
        var wrappedAction = CreateParameterizedAction(action, parameter);
        var taskItem = CreateAndConfigureTask(wrappedAction, frameDelay, timeDelay, highPriority, loop, name);
        AddTaskToSystem(taskItem, runNow);
    }

    /// <summary>
    /// Schedules a unique synchronous action (removes existing task with same name)
    /// </summary>
    public static void AddUniqueTask(Action action, string name, int frameDelay = 0, float timeDelay = 0f,
        bool highPriority = false, bool loop = false, bool runNow = false)
    {
        // Throws for a null or empty name before any pool item is taken.
        ValidateUniqueTaskName(name);
        var taskItem = CreateAndConfigureTask(action, frameDelay, timeDelay, highPriority, loop, name);
        AddTaskToSystem(taskItem, runNow, uniqueCheck: true);
    }

    /// <summary>
    /// Schedules a unique asynchronous action (removes existing task with same name)
    /// </summary>
    public static void AddUniqueTask(Func<Task> asyncAction, string name, int frameDelay = 0, float timeDelay = 0f,
        bool highPriority = false, bool loop = false, bool runNow = false)
    {
        ValidateUniqueTaskName(name);
        var taskItem = CreateAndConfigureTask(asyncAction, frameDelay, timeDelay, highPriority, loop, name);
        AddTaskToSystem(taskItem, runNow, uniqueCheck: true);
    }

    /// <summary>
    /// Schedules a unique parameterized synchronous action (removes existing task with same name)
    /// </summary>
    public static void AddUniqueTask<T>(Action<T> action, T parameter, string name, int frameDelay = 0, float timeDelay = 0f,
        bool highPriority = false, bool loop = false, bool runNow = false)
    {
        ValidateUniqueTaskName(name);
        var wrappedAction = CreateParameterizedAction(action, parameter);
        var taskItem = CreateAndConfigureTask(wrappedAction, frameDelay, timeDelay, highPriority, loop, name);
        AddTaskToSystem(taskItem, runNow, uniqueCheck: true);
    }

    /// <summary>
    /// Removes a named task by name with optimized pool return
    /// </summary>
    public static bool RemoveTask(string name)
    {
        if (string.IsNullOrEmpty(name)) return false;
        // TryRemove makes only one caller win when two remove the same name concurrently.
        if (!NamedTasks.TryRemove(name, out var taskItem)) return false;

        // A task missing from its queue is in the batch being run: it is only marked, and that
        // batch skips it or cleans it up once after it runs.
        var queue = taskItem.IsHighPriority ? HighPriorityQueue : NormalPriorityQueue;
        if (!queue.Remove(taskItem))
        {
            taskItem.MarkAsRemoved();
            return true;
        }

        // Cleanup returns the item to the pool, so the caller must not touch it afterwards.
        CleanupTask(taskItem);

        return true;
    }

    /// <summary>
    /// Checks if a task with the specified name exists and is not removed
    /// </summary>
    public static bool HasTask(string name)
    {
        if (string.IsNullOrEmpty(name)) return false;
        if (!NamedTasks.TryGetValue(name, out _)) return false;

        return true;
    }

    /// <summary>
    /// Clears all tasks with optimized pool return for better memory management
    /// </summary>
    public static void ClearAllTasks()
    {
        // Names are dropped first, so the cleanup of each dequeued task finds nothing left to
        // remove from the dictionary.
        NamedTasks.Clear();
        ClearQueue(HighPriorityQueue);
        ClearQueue(NormalPriorityQueue);
    }

    #endregion

    #region Task Processing Engine

    /// <summary>
    /// Optimized task processing with performance main loop: time caching, and bulk operations
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ProcessAllTasks()
    {
        // Prevent re-entrant calls
        if (Interlocked.CompareExchange(ref _processingLock, 1, 0) != 0)
            return;

        try
        {
            // One timestamp is used for the whole pass, so both queues judge readiness against the
            // same instant, which may be up to about one timer tick old.
            long currentTime = _cachedTimeMs;

            // Process high priority tasks first with optimized batch size
            ProcessTaskQueue(HighPriorityQueue, HighPriorityBatch.Value, currentTime);

            // Process normal priority tasks
            ProcessTaskQueue(NormalPriorityQueue, NormalPriorityBatch.Value, currentTime);
        }
        finally
        {
            Interlocked.Exchange(ref _processingLock, 0);
        }
    }

    /// <summary>
    /// Optimized queue processing with bulk collection and better cleanup
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ProcessTaskQueue(PriorityTaskQueue queue, List<TaskItem> batch, long currentTime)
    {
        // Collect ready tasks in batch with optimized limits
        CollectReadyTasks(queue, batch, currentTime);

        // Skips execution and the batch clear when nothing is due.
        if (batch.Count == 0) return;

        // Process tasks in batch with optimized error handling
        ExecuteTaskBatch(batch);

        // Clear batch for reuse
        batch.Clear();
    }

    /// <summary>
    /// Collects ready tasks with optimized limits and bulk removal detection
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CollectReadyTasks(PriorityTaskQueue queue, List<TaskItem> batch, long currentTime)
    {
        // Caps per frame: at most 100 tasks run and 50 removed items are cleaned, so a large
        // backlog spreads over several frames.
        int executedCount = 0;
        int cleanedUpCount = 0;

        // The peeked item is unused; TryPeek only tests that the queue is non-empty before
        // dequeuing.
        while (executedCount < 100 && cleanedUpCount < 50 && queue.TryPeek(out _))
        {
            // Check if we can dequeue this task
            if (!queue.TryDequeue(out var task)) continue;

            // Check if task was removed - if so, cleanup regardless of timing
            if (task.IsRemoved)
            {
                CleanupTask(task);
                cleanedUpCount++;
                continue;
            }

            // Check if task is ready to execute
            if (!task.IsReadyToExecute(currentTime))
            {
                // A task that is not yet due goes back and the scan stops, relying on the queue
                // returning the earliest execution time first.
                queue.Enqueue(task); // Put back in queue
                break; // Queue is ordered by ExecutionTime, so stop here
            }

            // Task is ready and not removed, add to batch
            batch.Add(task);
            // Only tasks added to the batch count toward the limit of 100.
            executedCount++;
        }
    }

    /// <summary>
    /// Optimized task batch execution with improved error handling using LINQ
    /// </summary>
    private static void ExecuteTaskBatch(IEnumerable<TaskItem> batch)
    {
        // Filter out removed tasks upfront for better performance
        var validTasks = batch.Where(task => !task.IsRemoved);

        // Removed items are skipped lazily while iterating, so a task removed by an earlier task
        // in the same batch does not run.
        foreach (var task in validTasks)
        {
            try
            {
                task.Execute();
                // Completion runs inside the try, so an exception while re-queuing is also logged
                // and the task cleaned up.
                HandleTaskCompletion(task);
            }
            catch (Exception ex)
            {
                LoggerService.Error($"Task execution failed: {ex.Message}", moduleName: "TaskRunner");
                // A failing task is returned to the pool even if it was set to loop, so one
                // exception ends a looping task.
                CleanupTask(task);
            }
        }
    }

    /// <summary>
    /// Optimized task completion handling with cached time usage
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void HandleTaskCompletion(TaskItem task)
    {
        // Removal takes precedence over looping so a task removed while running is not re-queued.
        if (task.IsRemoved || !task.ShouldLoop)
        {
            CleanupTask(task);
            return;
        }

        // Prepare for next loop with cached time
        task.PrepareForNextLoop(_cachedTimeMs);

        // Re-queue for next execution
        var queue = task.IsHighPriority ? HighPriorityQueue : NormalPriorityQueue;
        // Looping tasks go back into the queue matching their priority with a fresh execution time
        // from the cached clock.
        queue.Enqueue(task);
    }

    #endregion

    #region Optimized Helper Methods

    /// <summary>
    /// Optimized parameterized action wrapper with aggressive inlining
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Action CreateParameterizedAction<T>(Action<T> action, T parameter)
    {
        return () => { action(parameter); };
    }

    /// <summary>
    /// Optimized unique task validation
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ValidateUniqueTaskName(string name)
    {
        // An empty name counts as no name, since named registration skips empty names.
        if (string.IsNullOrEmpty(name))
            throw new ArgumentException("Unique tasks must have a name", nameof(name));
    }

    /// <summary>
    /// Creates and configures a task item with optimized pool acquisition
    /// </summary>
    private static TaskItem CreateAndConfigureTask(Action action, int frameDelay, float timeDelay,
        bool highPriority, bool loop, string name)
    {
        // Checked before taking from the pool so a null argument does not consume a pooled item.
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        var taskItem = TaskPool.Get();
        // Delays are measured from the cached time at creation, not from the moment the task is
        // first seen by the frame loop.
        taskItem.Initialize(action, frameDelay, timeDelay, highPriority, loop, name, _cachedTimeMs);

        return taskItem;
    }

    /// <summary>
    /// Creates and configures a task item with optimized pool acquisition for async actions
    /// </summary>
    private static TaskItem CreateAndConfigureTask(Func<Task> asyncAction, int frameDelay, float timeDelay,
        bool highPriority, bool loop, string name)
    {
        // Same rule as the synchronous overload: a null delegate throws before any pool item is
        // taken.
        if (asyncAction == null)
            throw new ArgumentNullException(nameof(asyncAction));

        var taskItem = TaskPool.Get();
        taskItem.Initialize(asyncAction, frameDelay, timeDelay, highPriority, loop, name, _cachedTimeMs);

        return taskItem;
    }

    /// <summary>
    /// Adds task to the appropriate queue with optimized registration
    /// </summary>
    private static void AddTaskToSystem(TaskItem taskItem, bool runNow, bool uniqueCheck = false)
    {
        // Handle unique task removal
        if (uniqueCheck && HasTask(taskItem.Name))
            RemoveTask(taskItem.Name);

        // Execute immediately if requested; a one-off task has then had its run.
        if (runNow)
        {
            ExecuteTaskImmediately(taskItem);
            if (!taskItem.ShouldLoop)
            {
                CleanupTask(taskItem);
                return;
            }
        }

        // Register named tasks
        RegisterNamedTask(taskItem);

        // Add to appropriate queue
        var queue = taskItem.IsHighPriority ? HighPriorityQueue : NormalPriorityQueue;
        // A looping task that ran immediately is queued for its next run.
        queue.Enqueue(taskItem);
    }

    /// <summary>
    /// Optimized immediate task execution
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ExecuteTaskImmediately(TaskItem taskItem)
    {
        // A failure here is only logged; a looping task is still registered and queued afterwards.
        try
        {
            taskItem.Execute();
        }
        catch (Exception ex)
        {
            LoggerService.Error($"Immediate task execution failed: {ex.Message}", moduleName: "TaskRunner");
        }
    }

    /// <summary>
    /// Optimized named task registration
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void RegisterNamedTask(TaskItem taskItem)
    {
        if (string.IsNullOrEmpty(taskItem.Name)) return;

        // TryAdd keeps the first task under a name and silently ignores later ones.
        NamedTasks.TryAdd(taskItem.Name, taskItem);
    }

    /// <summary>
    /// Optimized task cleanup with pool return
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CleanupTask(TaskItem task)
    {
        // Remove from named tasks, only where the name is registered to this task
        if (!string.IsNullOrEmpty(task.Name))
            NamedTasks.TryRemove(new KeyValuePair<string, TaskItem>(task.Name, task));

        // Removing from the queue lets cleanup work for tasks removed by name while still queued.
        PriorityTaskQueue targetQueue = task.IsHighPriority ? HighPriorityQueue : NormalPriorityQueue;
        targetQueue.Remove(task);

        // Return to pool (after reset)
        TaskPool.Return(task.Reset());
    }

    /// <summary>
    /// Optimized queue clearing helper
    /// </summary>
    private static void ClearQueue(PriorityTaskQueue queue)
    {
        // Each dequeued task is also passed to Remove in cleanup, which finds it already gone.
        while (queue.TryDequeue(out var task))
        {
            CleanupTask(task);
        }
    }

    #endregion
}
