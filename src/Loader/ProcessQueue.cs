/*
 * Runs loading processes one at a time on a Unity coroutine. AddProcess enqueues a process with
 * its completion callback, and starts the coroutine when the queue goes from empty to one item
 * while idle. Each pass starts, updates and, once the head process is done, dequeues it and then
 * waits for its poll delay.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using Loader.Processes;

namespace Loader
{

public class ProcessQueue : MonoBehaviour
{
	#region Variables
	private Queue<ProcessQueueItem> _items;
	private bool _running;
	#endregion
	#region Constructor methods
	#endregion
	#region Class methods
	/// <summary>
	/// Must be called before AddProcess, because the queue only exists after Reset.
	/// </summary>
	public void Init()
	{
		Reset();
	}
	
	public void Reset()
	{
		_items = new Queue<ProcessQueueItem>();
		_running = false;
	}
	
	public void AddProcess( Process process, Action<Process> onProcessDone )
	{
		ProcessQueueItem item = new ProcessQueueItem(process, onProcessDone);
		_items.Enqueue( item );

		if( _items.Count == 1 && !_running )
		{
			_running = true;
			StartCoroutine( StartImpl() );
		}
	}

	private IEnumerator StartImpl()
	{
		OnStart();

		while( _items.Count > 0 )
		{
			Process process = _items.Peek().process;

			if( process.State == Process.ProcessState.Initial )
			{
				process.Start();
			}

			if( process.State == Process.ProcessState.Started )
			{
				process.Update();
			}

			// An error stops the loop with the item still queued and _running left true, so
			// nothing runs again until Reset is called.
			if( process.State == Process.ProcessState.Error )
			{
				OnError();
				break;
			}

			if( process.State == Process.ProcessState.Done )
			{
				_items.Dequeue().onProcessDone( process );
			}

			yield return ( process.progressCheckDelay > 0.0f ) ? new WaitForSeconds( process.progressCheckDelay ) : null;
		}

		_running = false;
		OnDone();
	}

	protected virtual void OnStart()
	{}

	protected virtual void OnDone()
	{}
	
	protected virtual void OnCancel()
	{}
	
	protected virtual void OnError()
	{}

	#endregion

	private class ProcessQueueItem
	{
		public readonly Process process;
		public readonly Action<Process> onProcessDone;
			
		public ProcessQueueItem( Process process, Action<Process> onProcessDone )
		{
			this.process = process;
			this.onProcessDone = onProcessDone;
		}
	}
}

}
