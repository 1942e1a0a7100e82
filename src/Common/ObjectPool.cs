/*
 * Keeps reusable instances in a concurrent queue up to a size cap. Get hands out a queued
 * instance, or a new one when the queue is empty. Return runs the optional reset callback and then
 * queues the instance. A separate Interlocked counter tracks how many items are queued, and both
 * the cap and AvailableCount read it.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace BetterInfoUI.Common;

/// <summary>
/// 通用对象池实现
/// </summary>
/// <typeparam name="T">对象类型</typeparam>
internal sealed class ObjectPool<T> where T : class, new()
{
    private readonly ConcurrentQueue<T> _objects;
    private readonly int _maxPoolSize;
    private readonly System.Action<T> _resetAction;
    private int _currentCount;

    public ObjectPool(int maxPoolSize = 100, System.Action<T> resetAction = null)
    {
        _maxPoolSize = maxPoolSize;
        _resetAction = resetAction;
        _objects = new ConcurrentQueue<T>();
    }

    public int AvailableCount => _currentCount;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public T Get()
    {
        if (_objects.TryDequeue(out T item))
        {
            Interlocked.Decrement(ref _currentCount);
            return item;
        }

        return new T();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public void Return(T item)
    {
        // Null items and items over the cap are dropped and left to the garbage collector: with
        // the default cap of 100 and 100 already queued, the next returned item is discarded.
        if (item == null || _currentCount >= _maxPoolSize)
            return;

        // 先进行重置
        _resetAction?.Invoke(item);

        _objects.Enqueue(item);
        Interlocked.Increment(ref _currentCount);
    }
}
