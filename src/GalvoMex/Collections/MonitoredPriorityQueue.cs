using System;
using System.Threading;

namespace GalvoMex.Collections
{
  /// <summary>
  /// Implements a priority queue of which all items get dequeued automatically by an underlying queue monitor thread.
  /// Inheriting concrete classes must implement the ItemDequeued abstract method to be notified.
  /// </summary>
  public abstract class MonitoredPriorityQueue<TPriority, TQueueEntry> : PriorityQueue<TPriority, TQueueEntry>
  {
    private readonly AutoResetEvent _entryAdded = new AutoResetEvent(false);
    private readonly ManualResetEvent _stop = new ManualResetEvent(false);
    private readonly object _lockMe = new object();
    private readonly object _monitorLock = new object();
    private Thread _reader;

    protected MonitoredPriorityQueue()
    {
    }

    protected MonitoredPriorityQueue(TPriority priority, System.Collections.Generic.IEnumerable<TQueueEntry> collection)
      : base(priority, collection)
    {
    }

    /// <summary>
    /// Start monitoring the queue, triggering dequeueing of all  items to be automatically passed
    /// to the overriden ItemDequeued method in a high-priority thread.
    /// </summary>
    /// <param name="priority">Thread priority.</param>
    public void StartMonitoring(ThreadPriority priority = ThreadPriority.Normal)
    {
      lock (_monitorLock)
      {
        if (_reader != null && _reader.IsAlive)
        {
          // already running, or restarted from within ItemDequeued: keep the single reader thread...
          if (_stop.WaitOne(0) == false || _reader == Thread.CurrentThread)
          {
            _stop.Reset();
            return;
          }

          _reader.Join();
        }

        _stop.Reset();
        _reader = new Thread(QueueReaderThreaded) { Name = GetType().Name, IsBackground = true, Priority = priority };
        _reader.Start();
      }
    }

    /// <summary>
    /// Stop monitoring the queue.
    /// ItemDequeued will stop being called back.
    /// Disposing after this is advised, but this can be called as many times as wanted.
    /// </summary>
    public void StopMonitoring()
    {
      _stop.Set();
    }

    /// <summary>
    /// Adds an Item to the queue with a specified priority
    /// </summary>
    /// <param name="priority">The priority.</param> 
    /// <param name="entry">The Item.</param>
    public sealed override void Enqueue(TPriority priority, TQueueEntry entry)
    {
      lock (_lockMe)
        base.Enqueue(priority, entry);

      _entryAdded.Set();
    }

    /// <summary>
    /// Adds a group of items to the queue with a specified priority
    /// </summary>
    /// <param name="priority">The priority.</param> 
    /// <param name="entries">The group of entries.</param>
    public sealed override void Enqueue(TPriority priority, System.Collections.Generic.List<TQueueEntry> entries)
    {
      lock (_lockMe)
        base.Enqueue(priority, entries);

      _entryAdded.Set();
    }

    /// <summary>
    /// Removes all the elements of the queue by clearing the underlying queues.
    /// This method is thread-safe but can not be called in the context of ItemDequeued
    /// because the queue lock is already taken - waiting for our callback to complete
    /// so mixing these two in the same thread is likely to create a deadlock.
    /// </summary>
    public void PurgeQueue()
    {
      lock (_lockMe)
        Clear();
    }

    private TQueueEntry Dequeue()
    {
      TQueueEntry dequeued = default;

      if (Count > 0)
        lock (_lockMe)
          if (Count > 0)
            dequeued = base.Dequeue();


      return dequeued;
    }

    private void QueueReaderThreaded()
    {
      try
      {
        // loop until Stop is signaled...
        while (_stop.WaitOne(0) == false && WaitHandle.WaitAny(new WaitHandle[] { _stop, _entryAdded }) == 1)

          try
          {
            // stop when Stop is signaled either right after the Set or even in between dequeue...
            while (Count > 0 && _stop.WaitOne(0) == false)
            {
              TQueueEntry entry = Dequeue();
              ItemDequeued(entry);
            }
          }
          catch (ObjectDisposedException)
          {
            throw;
          }
          catch (Exception exc)
          {
            ExceptionHandler.HandleException(exc); // exception in ItemDequeued or Dequeue... try to unqueue next item but don't retry the same one...
            _entryAdded.Set();                     // signal 'empty' DID return TRUE... something has been queued in between... don't skip it...
          }
      }
      catch (ObjectDisposedException)
      {
        // exiting...
      }
      catch (Exception exc)
      {
        // exception not in ItemDequeued but elsewhere... exit...
        ExceptionHandler.HandleException(exc);
      }
    }

    /// <summary>
    /// This method will be called once per item dequeued on a worker thread.
    /// </summary>
    /// <param name="entry">The dequeued entry.</param>
    protected abstract void ItemDequeued(TQueueEntry entry);
  }
}
