/*
 * Shares touch IDs among all key and joystick touches through static state guarded by one lock:
 * Allocate hands out an unused ID from a rotating cursor, and Release returns it.
 */
using System;
using System.Collections.Generic;

namespace ZalveLix.Foundation.AndroidTouch;

public static class TouchIdManager
{
    private static readonly object _lockObject = new();
    private static readonly HashSet<int> _activeIds = [];
    private static int _nextId = 1;
    /// <summary>
    /// The cursor wraps to 0, so IDs run from 0 to 9, ten in all, although the first ID handed out
    /// after startup or Reset is 1.
    /// </summary>
    private const int MAX_ID = 9;

    public static int Allocate()
    {
        lock (_lockObject)
        {
            // Scans forward from the cursor for at most one full lap; for example, with the cursor
            // at a free 9 it returns 9 and moves the cursor to 0. If the lap comes back to startId
            // with every ID held, it throws.
            var startId = _nextId;

            do
            {
                if (!_activeIds.Contains(_nextId))
                {
                    var id = _nextId;
                    _activeIds.Add(id);

                    _nextId++;
                    if (_nextId > MAX_ID)
                    {
                        _nextId = 0;
                    }

                    return id;
                }

                _nextId++;
                if (_nextId > MAX_ID)
                {
                    _nextId = 0;
                }
            } while (_nextId != startId);


            throw new InvalidOperationException("No available touch ID (max 10 touches)");
        }
    }

    public static void Release(int id)
    {
        lock (_lockObject)
        {
            _activeIds.Remove(id);
        }
    }

    /// <summary>
    /// Forgets every held ID without telling the objects that hold them.
    /// </summary>
    public static void Reset()
    {
        lock (_lockObject)
        {
            _activeIds.Clear();
            _nextId = 1;
        }
    }
}
