using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalvoMex;


namespace GalvoMex.Collections
{
  /// <summary>
  /// <para>Implements a queue in which entries that have the same priority value get dequeued in the same order they were put into it
  /// but which itself offers faster access at a specified priority, and is able to access entries of different priorities in the order
  /// they were enqueued.</para>
  /// <para>This means for example that a four-entries queue looks like the string: "E(1)A(5)B(5)C(8), where the first entry
  /// has a priority of 1, the second and third have a priority of 5 and the last one has a priority of 8.</para> 
  /// <para>This embodiment of an actual queue should not be reused over and over since the order of entries only gets 
  /// obeyed when dequeueing sequentially. Re-enqueing on the same queue will add entries at the back, whereas most queued applications used it for would
  /// either discard the queue as a whole or/and always enqueue one item at a time.</para>
  /// <para>The higher level use of entry priority has the side effect that a lower priority entry may never get enqueued if there are higher priority entries 
  /// always requiring extra processing power, whereas the lower priority one is waiting forever... there is no anti-startvation algorithm here,
  /// typical priority queues that are used by individual users whereby higher priority entries need to stay on top of the queue due to their urgency,
  /// are usually FIFO (first in first out) with one priority only by the way. For example, if you print many documents at once behind which you print one or many 'high priority' ones, 
  /// you need that document to always be on top of the list in the printing/print queue so it gets printed now... rather than waiting for a lot of others to end their print jobs...</para>
  /// <para>To implement a queue during which a same entry may 'evolve', be 'enriched' or 'be extracted into a much smaller entry' while they 
  /// travel in the queue, operations such as set, find nodes should be possible - none are available.
  /// An example being a queue  D1-D2-(C1-C2-(B1-B2-()A1-A2-()) gets derived: the contained items of the parentheses become independent entries?
  /// Or A, B, C and D merge together somehow?
  /// </para>
  /// </summary>
  /// <typeparam name="TPriority">The type of the priority value.</typeparam>
  /// <typeparam name="TQueueEntry">The type of the queue entry value.</typeparam>
  public class PriorityQueue<TPriority, TQueueEntry>
  {
    private readonly SortedDictionary<TPriority, Queue<TQueueEntry>> _list = new SortedDictionary<TPriority, Queue<TQueueEntry>>();
    private int _overallCount;
    public TPriority DefaultPriority { get; set; }


    /// <summary>
    /// Initializes a new instance of the PriorityQueue(TPriority, TQueueEntry) class
    /// that is empty and uses default as the default priority value
    /// </summary>
    public PriorityQueue()
    {
      DefaultPriority = default;
    }


    /// <summary>
    /// Initializes a new instance of the PriorityQueue(TPriority, TQueueEntry) class
    /// that is empty and uses a specific default priority value
    /// </summary>
    /// <param name="defaultPriority"></param>
    public PriorityQueue(TPriority defaultPriority)
    {
      DefaultPriority = defaultPriority;
    }


    /// <summary>
    /// Creates a new queue with the specified priority from a specified collection
    /// </summary>
    /// <param name="priority">The priority value of the entries.</param>
    public PriorityQueue(TPriority priority, IEnumerable<TQueueEntry> collection) : this()
    {
      using (IEnumerator<TQueueEntry> enumerator = collection.GetEnumerator())
        while (enumerator.MoveNext())
        {
          TQueueEntry entry = enumerator.Current;
          Enqueue(priority, entry);
        }
    }


    /// <summary> 
    /// Adds an Item to the queue with a priority value equal to DefaultPriority
    /// </summary>

    /// <param name="value">The Item...</param>
    public virtual void Enqueue(TQueueEntry value)
    {
      Enqueue(DefaultPriority, value);
    }


    /// <summary>
    /// Adds an Item to the queue with a specified priority
    /// </summary>
    /// <param name="priority">The priority.</param> 
    /// <param name="value">The Item.</param>
    public virtual void Enqueue(TPriority priority, TQueueEntry value)
    {
      lock (_list)
      {
        if (!_list.TryGetValue(priority, out Queue<TQueueEntry> queue))
        {
          queue = new Queue<TQueueEntry>();
          _list.Add(priority, queue);
        }


        // same priority entries get enqueued in the same order that the entrires themselves are added at... 
        queue.Enqueue(value);

        Interlocked.Increment(ref _overallCount);
      }
    }


    /// <summary>
    /// Adds a group of items to the queue with a specified priority
    /// </summary>
    /// <param name="priority">The priority.</param> 
    /// <param name="entries">The group of entries.</param>
    public virtual void Enqueue(TPriority priority, List<TQueueEntry> entries)
    {
      if (entries.Count > 0)
        lock (_list)
          foreach (TQueueEntry entry in entries)
            Enqueue(priority, entry);
    }


    /// <summary>
    /// Dequeues the unqueued entry from the queue with the higher priority entries, if any. If there are no individual entries remaining, the
    /// entry of the next higher priority is dequeued, and so on...
    /// </summary>
    /// <returns>The dequeued entry or queuedentry default value (typically for a string: 0 or null) if the entire queue is empty...</returns>
    public TQueueEntry Dequeue()
    {
      TQueueEntry dequeued = default;


      lock (_list)
        // if (Some entries at some priority are queued)... 
        if (IsEmpty == false)
        {
          KeyValuePair<TPriority, Queue<TQueueEntry>> pair = _list.First(); // the lowest "key" is also the higher priority value


          if (pair.Value.Count == 0) // in case we have dequeued... all of the entries at one priority... we 'lazily' remove the empty queue...
            _list.Remove(pair.Key); // this is seen by CountsPerPriority, so we want to remove chunks that have been completly discharged, when needed...
          else
          {
            dequeued = pair.Value.Dequeue();
            Interlocked.Decrement(ref _overallCount);

            if (pair.Value.Count == 0)
              _list.Remove(pair.Key);
          }
        }


      return dequeued; // might be empty if dequeue was called when everything was already empty... ~~ better than returning null from a method: explicit empty value as default... 
    }


    /// <summary>
    /// Gets the number of entries in the queue.
    /// </summary>
    /// <value>The count.</value>
    public int Count => _overallCount;


    /// <summary>
    /// Gets a value indicating whether the queue is empty.
    /// </summary>
    /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
    public bool IsEmpty => _list.Count == 0; // IF there is one or more chuunks of the queue remaining at these priorities.


    /// <summary>
    /// Clears the queue.
    /// </summary>
    public void Clear()
    {
      lock (_list)
      {
        _list.Clear();
        Interlocked.Exchange(ref _overallCount, 0);
      }
    }


    /// <summary>
    /// Return a list with the number of entries for each priority value.
    /// </summary>
    public SortedDictionary<TPriority, int> CountsPerPriority
    {
      get
      {
        SortedDictionary<TPriority, int> counts = new SortedDictionary<TPriority, int>();


        lock (_list)
          foreach (TPriority priority in _list.Keys)
            counts.Add(priority, _list[priority].Count);


        return counts;
      }
    }
  }
}
