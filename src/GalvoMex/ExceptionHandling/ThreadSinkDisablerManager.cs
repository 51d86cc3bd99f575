/*
 * Tracks, per managed thread, a stack of disabler objects ordered by sequence number. A
 * ThreadSinkDisabler records the id of the thread that constructs it, but it is not registered
 * until RegisterHelper is called. RegisterHelper files it under that thread with the next sequence
 * number. Disposing a disabler removes it together with every disabler registered after it on the
 * same thread. HasDisablersForThread reports whether a thread has any registered disablers left.
 * One lock guards the shared map for every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalvoMex.ExtensionMethods;

// ReSharper disable CheckNamespace

namespace GalvoMex.ExceptionHandling
{
	internal static class ThreadSinkDisablerManager
	{
		#region Fields

		/// <summary>
		/// The outer key is the managed thread id and the inner key is the sequence number.
		/// </summary>
		private static readonly Dictionary<int, Dictionary<int, ThreadSinkDisabler>> _ThreadSinkDisablers = new Dictionary<int, Dictionary<int, ThreadSinkDisabler>>();
		private static readonly object _ThreadSinkDisablersLock = new object();

		#endregion

		#region Methods

		public static bool HasDisablersForThread(int threadId)
		{
			lock (_ThreadSinkDisablersLock) return _ThreadSinkDisablers.ContainsKey(threadId);
		}

		public static void RegisterHelper(ThreadSinkDisabler helper)
		{
			lock (_ThreadSinkDisablersLock)
			{
				Dictionary<int, ThreadSinkDisabler> disablers;
				if (!_ThreadSinkDisablers.TryGetValue(helper.ThreadId, out disablers))
				{
					disablers = new Dictionary<int, ThreadSinkDisabler>();
					_ThreadSinkDisablers.Add(helper.ThreadId, disablers);
				}
				// Disposal only removes keys at or above a given number, so the keys stay
				// 0..Count-1 and Count is always the next free key; with 0 and 1 registered, the
				// next disabler gets 2.
				helper.SequenceNumber = disablers.Count;
				disablers.Add(helper.SequenceNumber, helper);
			}
		}

		private static void RemoveNewerHelpers(int threadId, int minimumSeqno)
		{
			lock (_ThreadSinkDisablersLock)
			{
				Dictionary<int, ThreadSinkDisabler> disablers;
				if (!_ThreadSinkDisablers.TryGetValue(threadId, out disablers)) return;
				// The keys are copied with ToList so the dictionary can be changed while
				// filtering; with keys 0, 1 and 2, disposing number 1 removes 1 and 2 and leaves
				// 0.
				disablers.Keys.ToList().Where(k => k >= minimumSeqno).ForEach(m => _ThreadSinkDisablers[threadId].Remove(m));
				// An emptied thread entry is removed, so HasDisablersForThread returns false for
				// that thread again.
				if (_ThreadSinkDisablers[threadId].Count == 0) _ThreadSinkDisablers.Remove(threadId);
			}
		}

		#endregion

		#region Nested Types

		internal class ThreadSinkDisabler : IDisposable
		{
			#region Properties

			public int ThreadId { get; private set; }
			public int SequenceNumber { get; internal set; }
			public string Label { get; private set; }

			#endregion

			#region Constructors

			public ThreadSinkDisabler(string label = "")
			{
				Label = label;
				// Records the constructing thread, so Dispose acts on that thread's entries even
				// when it is called from another thread.
				ThreadId = Thread.CurrentThread.ManagedThreadId;
			}

			#endregion

			#region IDisposable Implementation

			public void Dispose()
			{
				// Disposing an older disabler also drops every newer one registered on the same
				// thread.
				RemoveNewerHelpers(ThreadId, SequenceNumber);
			}

			#endregion
		}

		#endregion
	}
}
