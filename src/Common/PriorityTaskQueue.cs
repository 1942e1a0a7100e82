/*
 * Orders TaskItems by their Priority value in a SortedDictionary of FIFO queues. The smallest key,
 * which TaskItem sets to its due time in milliseconds, comes out first, and equal keys leave in
 * insertion order. A non-recursive ReaderWriterLockSlim guards every access: reads share the lock,
 * while Enqueue, TryDequeue and Remove take it exclusively. Empty buckets are deleted, so First
 * always lands on a non-empty queue.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BetterInfoUI.Common;


/// <summary>
/// 优先级任务队列
/// </summary>
internal sealed class PriorityTaskQueue
{
    private readonly SortedDictionary<long, Queue<TaskItem>> _priorityQueues = new();
    private readonly ReaderWriterLockSlim _lock = new(LockRecursionPolicy.NoRecursion);

    /// <summary>
    /// Returns false when the task is not in the queue.
    /// </summary>
    public bool Remove(TaskItem task)
    {
        _lock.EnterWriteLock();
        try
        {
            // Buckets are found by task.Priority, so a task whose Priority changed after Enqueue
            // is reported as absent.
            if (!_priorityQueues.TryGetValue(task.Priority, out var queue))
                return false;

            // 检查任务是否存在
            if (!queue.Contains(task))
                return false;

            // 这是关键：设置取消标记，让任务在执行前检查此标记
            if (!task.IsRemoved)
            {
                task.MarkAsRemoved();
            }

            // 创建新队列并添加非移除任务
            queue = new Queue<TaskItem>(queue.Where(t => !t.IsRemoved));
            _priorityQueues[task.Priority] = queue;

            // 清理空队列
            if (queue.Count == 0)
            {
                _priorityQueues.Remove(task.Priority);
            }

            return true;
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    public List<string> GetTasksInfo()
    {
        _lock.EnterReadLock();
        try
        {
            // Entries read like "name: True", where True means the task is not marked removed;
            // order follows ascending priority, then queue order.
            return _priorityQueues.SelectMany(pair =>
                pair.Value.Select(task => $"{task.Name}: {!task.IsRemoved}")
            ).ToList();
        }
        finally
        {
            _lock.ExitReadLock();
        }
    }

    public int Count
    {
        get
        {
            _lock.EnterReadLock();
            try
            {
                // Counts distinct priority keys, not tasks: three tasks sharing one due time give
                // 1.
                return _priorityQueues.Count;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }
    }
    /// <summary>
    /// 将任务入队
    /// </summary>
    /// <param name="task">要入队的任务</param>
    public void Enqueue(TaskItem task)
    {
        // 优先级值是预先计算的，这里直接使用
        long priority = task.Priority;

        _lock.EnterWriteLock();
        try
        {
            // 获取或创建该优先级的队列
            if (!_priorityQueues.TryGetValue(priority, out var queue))
            {
                queue = new Queue<TaskItem>();
                _priorityQueues[priority] = queue;
            }

            queue.Enqueue(task);
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }


    /// <summary>
    /// 出队最高优先级的任务
    /// </summary>
    /// <param name="task">出队的任务</param>
    /// <returns>是否成功出队</returns>
    public bool TryDequeue(out TaskItem? task)
    {
        _lock.EnterWriteLock();
        try
        {
            if (_priorityQueues.Count == 0)
            {
                task = null;
                return false;
            }

            // The first pair of a SortedDictionary has the lowest key, so the earliest due task
            // leaves first. A dequeued task may still carry the removed flag, which Execute
            // checks.
            var (priority, queue) = _priorityQueues.First();
            task = queue.Dequeue();

            if (queue.Count == 0)
            {
                _priorityQueues.Remove(priority);
            }

            return true;
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// 查看最高优先级的任务但不移除
    /// </summary>
    /// <param name="task">查看的任务</param>
    /// <returns>是否成功查看</returns>
    public bool TryPeek(out TaskItem? task)
    {
        _lock.EnterReadLock();
        try
        {
            if (_priorityQueues.Count == 0)
            {
                task = null;
                return false;
            }

            var queue = _priorityQueues.First().Value;
            // Peek does not change the bucket, so the shared read lock is enough here.
            task = queue.Peek();
            return true;
        }
        finally
        {
            _lock.ExitReadLock();
        }
    }
}
