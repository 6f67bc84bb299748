/*
 * Shows UI windows one at a time, using a stack of opened windows, a queue of pending ones and a
 * per-type pool of closed instances for reuse. Only the top of the stack is parented to the main
 * container, and every other window is parked under the cache container. Initialize must supply
 * both containers before any window opens. OnWindowOpen fires when the first window appears, and
 * OnWindowClose fires when the last one is closed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[PrefabAttribute("Prefabs/Managers/WindowManager")]
public class WindowManager : Singleton<WindowManager>
{

	public event Action OnWindowOpen;
	public event Action OnWindowClose;	

	Transform _mainContainer;
	Transform _cacheContainer;

	/// <summary>
	/// Closed windows are pooled by concrete type, so the next open of that type reuses one instead
	/// of instantiating a new one.
	/// </summary>
	Dictionary<Type, Stack<AbstractWindow>> _windowInstances;
	Stack<AbstractWindow> _windowsStack;
	Queue<AbstractWindow> _windowsQueue;

	void Start()
	{
		_windowInstances = new Dictionary<Type, Stack<AbstractWindow>>();
		_windowsStack = new Stack<AbstractWindow>();
		_windowsQueue = new Queue<AbstractWindow>();
	}

	public void Initialize(Transform container, Transform cache)
	{
		_mainContainer = container;
		_cacheContainer = cache;
	}

	public T OpenWindow<T>(T prefab) where T : AbstractWindow
	{
		return (T) OpenWindow(prefab, true);
	}

	public AbstractWindow OpenWindow(AbstractWindow prefab, bool over)
	{
		Stack<AbstractWindow> instances = GetInstancesStackForWindow(prefab);
		AbstractWindow window = null;

		if (instances.Count > 0)		
		{			
			window = instances.Pop();
			window.transform.SetParent(_cacheContainer, false);
		}
		else
		{
			window = Instantiate (prefab, _cacheContainer, false);
			// OnCreate runs only for fresh instances; pooled ones go straight to OnShow.
			window.OnCreate ();
		}

		_windowsQueue.Enqueue (window);
			
		// With over false and a window already showing, the new window waits in the queue until
		// the stack empties. Because the queue is first-in-first-out, a call with over true shows
		// the oldest queued window, which may not be the one just opened.
		if (ActiveWindow == null || over)
		{
			bool callOpenWindowEvent = ActiveWindow == null;
			OpenNextWindowInQueue();
			if (callOpenWindowEvent && OnWindowOpen != null)
			{
				OnWindowOpen();
			}

		}
		
		return window;
	}	

	void OpenNextWindowInQueue()
	{
		AbstractWindow window = null;

		if (_windowsQueue.Count > 0)
		{
			window = ActiveWindow;
			if (window != null)
			{
				// The covered window stays on the stack and is only moved out of view.
				window.transform.SetParent(_cacheContainer, false);
			}
			
			window = _windowsQueue.Dequeue();
			window.transform.SetParent(_mainContainer, false);
			window.OnShow();
			_windowsStack.Push( window);
		}
	}

	public void CloseWindow()
	{
		if (ActiveWindow != null)
		{
			AbstractWindow window = _windowsStack.Pop();
			window.OnClose();				
			window.transform.SetParent(_cacheContainer, false);
			
			Stack<AbstractWindow> instances = GetInstancesStackForWindow(window);
			instances.Push(window);

			// Shows the window underneath again; if none is left, the next queued window is shown.
			window = ActiveWindow;			
			
			if (window != null)
			{				
				window.transform.SetParent(_mainContainer, false);
			}
			else
			{
				OpenNextWindowInQueue();
			}
			
			if (ActiveWindow == null && OnWindowClose != null)
			{
				OnWindowClose();
			}
		}

	}

	public AbstractWindow ActiveWindow
	{
		get
		{
			return 	_windowsStack != null && _windowsStack.Count > 0 ? _windowsStack.Peek() : null;
		}
	}


	 
	Stack<AbstractWindow> GetInstancesStackForWindow(AbstractWindow window)
	{
		Type type = window.GetType();
		Stack<AbstractWindow> result = null;
		
		if (_windowInstances.ContainsKey(type))
		{
			result = _windowInstances[type];
		}
		else
		{
			result = new Stack<AbstractWindow>();
			_windowInstances.Add(type, result);
		}
		
		return result;
	}

}
