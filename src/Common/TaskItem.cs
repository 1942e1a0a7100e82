/*
 * Describes one scheduled callback, sync or async, that PriorityTaskQueue orders by Priority.
 * Priority holds an absolute due time in milliseconds: the caller's current time plus the time
 * delay. Reset clears every field and returns the same instance, so it can be initialized again,
 * and Initialize throws when neither delay is positive. A caller tests IsReadyToExecute against
 * its clock and calls Execute. For looping tasks it calls PrepareForNextLoop to move the due time
 * forward before enqueuing again.
 */
using System;
using System.Threading.Tasks;
using BetterInfoUI.Services.Infrastructure;

namespace BetterInfoUI.Common;

internal enum TaskExecutionMode
{
    Time
}

/// <summary>
/// 任务项类，用于表示执行队列中的任务
/// </summary>
internal sealed class TaskItem
{
    // 任务属性
    public string Name { get; private set; }
    public bool IsHighPriority { get; private set; }
    public bool ShouldLoop { get; private set; }

    // 执行控制
    public long Priority { get; private set; }
    // 任务委托 - 可以是同步或异步
    private Action _syncAction;
    private Func<Task> _asyncAction;

    // 执行控制
    private TaskExecutionMode _executionMode = TaskExecutionMode.Time;
    private float _originalTimeDelay;
    private int _originalFrameDelay;
    /// <summary>
    /// volatile, so a flag written by one thread is seen by reads on another without taking a lock.
    /// </summary>
    private volatile bool _isRemoved;

    public bool IsRemoved => _isRemoved;
    /// <summary>
    /// 初始化同步任务
    /// </summary>
    public void Initialize(Action action, int frameDelay, float timeDelay, bool highPriority, bool loop, string name, long currentTime)
    {
        _syncAction = action;
        _asyncAction = null;
        InitializeCommon(frameDelay, timeDelay, highPriority, loop, name, currentTime);
    }

    /// <summary>
    /// 初始化异步任务
    /// </summary>
    public void Initialize(Func<Task> asyncAction, int frameDelay, float timeDelay, bool highPriority, bool loop, string name, long currentTime)
    {
        _syncAction = null;
        _asyncAction = asyncAction;
        InitializeCommon(frameDelay, timeDelay, highPriority, loop, name, currentTime);
    }

    /// <summary>
    /// 通用初始化逻辑
    /// </summary>
    private void InitializeCommon(int frameDelay, float timeDelay, bool highPriority, bool loop, string name, long currentTime)
    {
        // Only the time delay affects Priority: a task given frameDelay 2 and timeDelay 0 passes
        // this check and becomes due at currentTime.
        if (frameDelay <= 0 && timeDelay <= 0f)
        {
            throw new ArgumentException("Either frameDelay or timeDelay must be greater than 0");
        }

        _executionMode = TaskExecutionMode.Time;
        IsHighPriority = highPriority;
        ShouldLoop = loop;
        Name = name;
        _isRemoved = false;

        // 重置执行控制参数
        _originalFrameDelay = frameDelay;
        _originalTimeDelay = timeDelay;

        // 计算首次执行时间
        CalculateExecutionTime(currentTime);
    }

    /// <summary>
    /// 计算执行优先级
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private void CalculateExecutionTime(long currentTime)
    {
        if (_executionMode == TaskExecutionMode.Time)
        {
            // Seconds become milliseconds and are truncated: currentTime 5000 with a delay of 0.25
            // gives 5250, while a delay of 0.0004 adds 0.
            Priority = currentTime + (long)(_originalTimeDelay * 1000f);
        }
    }

    /// <summary>
    /// 检查任务是否准备好执行
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool IsReadyToExecute(long currentTime)
    {
        if (_isRemoved) return false;

        if (_executionMode == TaskExecutionMode.Time)
        {
            // Due as soon as the clock reaches the stored time; a task marked removed is never
            // ready.
            return currentTime >= Priority;
        }

        return false;
    }

    /// <summary>
    /// 执行任务，支持同步和异步任务
    /// </summary>
    public async void Execute()
    {
        // Exceptions cannot escape an async void method to the caller, so every failure, including
        // one after the await, is caught and logged here.
        try
        {
            // 首先检查任务是否已被标记为移除
            if (_isRemoved) return;

            // 同步任务直接执行
            if (_syncAction != null)
            {
                _syncAction();
            }
            // 异步任务需要无阻塞方式等待结果
            else if (_asyncAction != null)
            {
                // ConfigureAwait(false) lets the rest of the method, including the catch, run on a
                // thread-pool thread instead of the caller's context.
                await _asyncAction().ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            LoggerService.Error($"Task '{Name ?? "unnamed"}' execution failed: {ex.Message}", "TaskItem", false);
        }
    }

    /// <summary>
    /// 准备下一次执行
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void PrepareForNextLoop(long currentTime)
    {
        // A non-looping task keeps its old Priority.
        if (!ShouldLoop) return;

        // Call this only while the task is out of the queue, because PriorityTaskQueue finds a
        // task's bucket by its Priority.
        CalculateExecutionTime(currentTime);
    }

    /// <summary>
    /// 标记任务为待移除状态
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void MarkAsRemoved()
    {
        _isRemoved = true;
    }

    /// <summary>
    /// 重置任务状态，准备复用
    /// </summary>
    public TaskItem Reset()
    {
        // Clearing the delegates stops a reset item from keeping the callbacks, and whatever they
        // capture, alive.
        _syncAction = null;
        _asyncAction = null;
        _executionMode = TaskExecutionMode.Time;

        Priority = 0;
        _originalTimeDelay = 0;
        _originalFrameDelay = 0;

        Name = null;
        IsHighPriority = false;
        ShouldLoop = false;
        _isRemoved = false;

        return this;
    }
}
