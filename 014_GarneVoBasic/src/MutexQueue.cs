using System;
using System.Threading;
using System.Collections;

namespace GarneVo.Basic
{

	/// <summary>
	/// Queue for Connection and Conn
	/// </summary>
	public class MutexQueue
	{
		/// <summary>
		/// The semaphore counts free slots. It starts at nMaxElements; Append takes one slot and
		/// Remove gives one back.
		/// </summary>
		private readonly int _nMaxElements;
		private readonly Mutex _mutex;
		private Semaphore _sem;
		private readonly Queue _queue;

		#region Declaration

		///<summary>
		/// ThreadElement
		///</summary>
		public struct ThreadElement
		{
			///<summary>
			/// Action
			///</summary>
			public int Action;
			///<summary>
			///HwndSendTo
			///</summary>
			public IntPtr HwndSendTo;
			///<summary>
			///Values
			///</summary>
			public float[] Values;
			///<summary>
			///Save
			///</summary>
			public bool Save;
			///<summary>
			///Tries
			///</summary>
			public int Tries;
		}

	
		#endregion //declaration

		#region implementation

		// Constructor
		public MutexQueue(int nMaxElements)
		{
			_nMaxElements = nMaxElements;
			_mutex = new Mutex();
			// nMaxElements must be at least 1, otherwise Semaphore throws
			// ArgumentOutOfRangeException.
			_sem = new Semaphore(nMaxElements, nMaxElements);
			_queue = new Queue(nMaxElements);
		}

		/// <summary>
		/// return true if we have queue values
		/// </summary>
		/// <returns></returns>
		public bool HasValues()
		{
			// Reads Count without the mutex, so the result is only a snapshot.
			return _queue.Count > 0;
		}
		
		/// <summary>
		/// add an element 
		/// </summary>
		/// <param name="pElement"></param>
		/// <param name="nTimeout"></param>
		/// <returns></returns>
		public bool Append(ThreadElement pElement, int nTimeout)
		{
			var bRetVal = true;
			try
			{
				// The slot wait happens before the mutex is taken, so on a full queue Remove and
				// Reset can still run. The total wait can reach twice nTimeout.
				if (_sem.WaitOne(nTimeout, true))
				{
					if (_mutex.WaitOne(nTimeout))
					{
						lock (_queue.SyncRoot)
						{
							_queue.Enqueue(pElement);
						}
					}
					else
					{
						_sem.Release(1);
						bRetVal = false;
					}
				}
				else
				{
					bRetVal = false;
				}
			}
			catch (ObjectDisposedException)
			{
				bRetVal = false;
			}
			catch (AbandonedMutexException)
			{
				bRetVal = false;
			}
			catch (ArgumentOutOfRangeException)
			{
				bRetVal = false;
			}
			catch (InvalidOperationException)
			{
				bRetVal = false;
			}
			finally
			{
				try
				{
					// Also runs when WaitOne timed out. Releasing a mutex this thread does not own
					// throws ApplicationException, which is reported as false.
					_mutex.ReleaseMutex();
				}
				catch (ApplicationException)
				{
					bRetVal = false;
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// remove an element
		/// </summary>
		/// <param name="pElement"></param>
		/// <param name="nTimeout"></param>
		/// <returns></returns>
		public bool Remove(ref ThreadElement pElement, int nTimeout)
		{
			// Returns at once on an empty queue instead of waiting for an element.
			if (!HasValues())
				return false;

			var bRetVal = true;
			try
			{
				if (_mutex.WaitOne(nTimeout))
				{
					// The slot is handed back before the element is taken out.
					_sem.Release(1);
					lock (_queue.SyncRoot)
					{
						pElement = (ThreadElement)_queue.Dequeue();
					};
				}
				else
				{
					bRetVal = false;
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				bRetVal = false;
			}
			catch (SemaphoreFullException)
			{
				bRetVal = false;
			}
			catch (System.IO.IOException) // mutex could not be created with given name
			{
				bRetVal = false;
			}
			catch (UnauthorizedAccessException) // access control security for existing mutex denied access
			{
				bRetVal = false;
			}
			catch (InvalidOperationException)// Underflow
			{
				bRetVal = false;
			}
			catch (AbandonedMutexException)
			{
				bRetVal = false;
			}
			finally
			{
				try
				{
					_mutex.ReleaseMutex();
				}
				catch (ApplicationException)
				{
					bRetVal = false;
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// resets the queue
		/// </summary>
		/// <param name="nTimeout"></param>
		/// <returns></returns>
		public bool Reset(int nTimeout)
		{
			var bRetVal = true;
			try
			{
				if (_mutex.WaitOne(nTimeout))
				{
					// Replaces the semaphore with a new one, so all nMaxElements slots are free
					// again together with the cleared queue.
					_sem = new Semaphore(_nMaxElements, _nMaxElements);
					_queue.Clear();
				}
				else
				{
					bRetVal = false;
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				// ignored
			}
			catch (SemaphoreFullException)
			{
				// ignored
			}
			catch (System.IO.IOException) // mutex could not be created with given name
			{
				bRetVal = false;
			}
			catch (UnauthorizedAccessException) // access control security for existing mutex denied access
			{
				bRetVal = false;
			}
			catch (AbandonedMutexException)
			{
				bRetVal = false;
			}
			finally
			{
				try
				{
					_mutex.ReleaseMutex();
				}
				catch (ApplicationException)
				{
					bRetVal = false;
				}
			}
			return bRetVal;
		}
		#endregion //implementation
	}
}
