using System;
using System.Collections.Generic;
using System.Threading;


namespace GalvoMex.Collections
{
  /// <summary>
  /// Implements a queue of which all items get dequeued automatically by an underlying queue monitor thread.
  /// Inheriting concrete classes must implement the ItemDequeued abstract method to be notified.
  /// </summary>
  public abstract class MonitoredQueue<TQueueEntry> : IDisposable
  {
    private readonly AutoResetEvent _entryAdded = new AutoResetEvent(false);
    private readonly ManualResetEvent _stop = new ManualResetEvent(false);
    private readonly object _lockMe = new object();
    private volatile bool _isDisposed;
    private bool _isActive;
    private Thread _reader;
    private readonly Queue<TQueueEntry> _queue;

    protected MonitoredQueue()
    {
      _queue = new Queue<TQueueEntry>();
    }

    protected MonitoredQueue(int capacity)
    {
      _queue = new Queue<TQueueEntry>(capacity);
    }

    protected MonitoredQueue(IEnumerable<TQueueEntry> collection)
    {
      _queue = new Queue<TQueueEntry>(collection);
    }


    /// <summary>
    /// Start monitoring the queue, triggering dequeueing of all  items to be automatically passed
    /// to the overriden ItemDequeued method in a high-priority thread.
    /// This can not be called many times without calling StopMonitoring in between.
    /// </summary>
    /// <param name="priority">Thread priority.</param>
    public void StartMonitoring(ThreadPriority priority = ThreadPriority.Normal)
    {
      if (_isDisposed)
        throw new ObjectDisposedException("MonitoredQueue");

      lock (_lockMe)
      {
        // return on attempt to start again if already started... 
        if (_isActive)
          return;

        _isActive = true;
      }


      // let a previous reader observe the stop signal and exit before re-arming it...
      Thread previous = _reader;
      if (previous != null && previous == Thread.CurrentThread)
      {
        // restarted from within ItemDequeued: the current reader keeps reading...
        _stop.Reset();
        return;
      }
      if (previous != null)
        previous.Join();

      _stop.Reset();


      _reader = new Thread(QueueReaderThreaded) { Name = GetType().Name, IsBackground = true, Priority = priority };
      _reader.Start();
    }


    /// <summary>
    /// Stop monitoring the queue.
    /// ItemDequeued will stop being called back.
    /// Disposing after this is advised, but this can be called as many times as wanted.
    /// </summary>
    public void StopMonitoring()
    {
      _stop.Set();

      lock (_lockMe)
        _isActive = false;
    }


    /// <summary>
    /// Gets the number of items in the queue.
    /// </summary>
    public int Count => _queue.Count;


    /// <summary>
    /// Adds an entry to the queue.
    /// </summary>
    /// <param name="entry">The entry to add.</param>
    public virtual void Enqueue(TQueueEntry entry)
    {
      lock (_lockMe)
        _queue.Enqueue(entry);

      try
      {
        _entryAdded.Set(); // be careful if this queue object is released before monitor thread exits...
      }
      catch (ObjectDisposedException)
      {
        // ignore this exception here...
      }
    }


    /// <summary>
    /// Adds some entries to the queue.
    /// </summary>
    /// <param name="entries">The entries to be added after object's last element</param>
    public virtual void Enqueue(List<TQueueEntry> entries)
    {
      if (entries.Count > 0)
      {
        lock (_lockMe)
          foreach (TQueueEntry entry in entries)
            _queue.Enqueue(entry);

        try
        {
          _entryAdded.Set();
        }
        catch (ObjectDisposedException)
        {
          // ignore this exception here...
        }
      }
    }


    /// <summary>
    /// Removes all the elements of the queue by calling Clear on the underlying queue.
    /// This method is thread-safe but can not be called in the context of ItemDequeued
    /// because the queue lock is already taken - waiting for our callback to complete
    /// so mixing these two in the same thread is likely to create a deadlock.
    /// </summary>
    public void PurgeQueue()
    {
      lock (_lockMe)
        _queue.Clear();
    }


    private TQueueEntry Dequeue()
    {
      TQueueEntry dequeued = default;

      if (_queue.Count > 0)
        lock (_lockMe)
          if (_queue.Count > 0)
            dequeued = _queue.Dequeue();


      return dequeued;
    }


    private void QueueReaderThreaded()
    {
      TQueueEntry entry = default;

      try
      {
        // loop until Stop is signaled...
        while (_isDisposed == false && _stop.WaitOne(0) == false && WaitHandle.WaitAny(new WaitHandle[] { _stop, _entryAdded }) == 1)

          try
          {
            // stop when Stop is signaled either right after the Set or even in between dequeue...
            while (_queue.Count > 0 && _stop.WaitOne(0) == false)
            {
              entry = Dequeue();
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
    /// The method must process items as fast as possible since the queue does not continue dequeuing and monitoring
    /// the queue input until the method returns (any inherited access will... block).
    /// </summary>
    /// <param name="entry">The dequeued entry.</param>
    protected abstract void ItemDequeued(TQueueEntry entry);


    /// <summary>
    /// Releases the unmanaged resources used by the queue and stops call-backs.
    /// </summary>
    ~MonitoredQueue()
    {
      Dispose();
    }


    public void Dispose() // can be called multiple times...
    {
      if (_isDisposed == false)
        lock (this)
          if (_isDisposed == false)
          {
            _isDisposed = true;
            GC.SuppressFinalize(this);


            _entryAdded.TryDispose(false);
            StopMonitoring();
            _stop.TryDispose(false);
          }
    }
  }
}
