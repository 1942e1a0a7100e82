/*
 * Fixed-capacity ring buffer: Add writes at _head and advances it, overwriting the oldest item
 * once Count reaches capacity, while the indexer reads from oldest (0) to newest (Count - 1).
 */
using System;

namespace BetterInfoUI.Common;

public class CircularBuffer<T>
{
    private readonly T[] _buffer;
    private int _head = 0;
    public int Count { get; private set; } = 0;

    public CircularBuffer(int capacity)
    {
        _buffer = new T[capacity];
    }

    public int Capacity => _buffer.Length;

    public void Add(T item)
    {
        _buffer[_head] = item;
        _head = (_head + 1) % _buffer.Length;
        if (Count < _buffer.Length)
            Count++;
    }

    public T this[int index]
    {
        get
        {
            if (index < 0 || index >= Count)
                throw new IndexOutOfRangeException();
            // Counts back Count slots from _head, and adding the length keeps the sum
            // non-negative: capacity 4 after 6 adds gives _head 2, Count 4, so index 0 maps to (2
            // - 4 + 0 + 4) % 4 = 2, the oldest kept item.
            int actualIndex = (_head - Count + index + _buffer.Length) % _buffer.Length;
            return _buffer[actualIndex];
        }
    }

    public void Clear()
    {
        _head = 0;
        Count = 0;
        Array.Clear(_buffer, 0, _buffer.Length);
    }
}
