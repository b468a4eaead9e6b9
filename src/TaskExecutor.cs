using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Runs ITasks on worker threads, one TaskThread each. Tasks wait in one queue per
/// TaskExecutionPriority and are taken from the most urgent queue first, in the order they were
/// added. Start creates the workers (one fewer than the processors, at least one); Shutdown ends
/// them and drops the tasks still waiting.
/// </summary>
public static class TaskExecutor
{
	static readonly object _lock = new object();
	static readonly Queue<ITask>[] _queues = CreateQueues();
	static readonly List<Thread> _threads = new List<Thread>();
	static bool _running;

	static Queue<ITask>[] CreateQueues()
	{
		var queues = new Queue<ITask>[Enum.GetValues(typeof(TaskExecutionPriority)).Length];
		for (int i = 0; i < queues.Length; i++)
		{
			queues[i] = new Queue<ITask>();
		}
		return queues;
	}

	public static void Start()
	{
		lock (_lock)
		{
			if (_running)
			{
				return;
			}
			_running = true;
			int count = Math.Max(1, Environment.ProcessorCount - 1);
			for (int i = 0; i < count; i++)
			{
				var thread = new Thread(Work) { IsBackground = true, Name = "TaskExecutor " + i };
				_threads.Add(thread);
				thread.Start(new TaskThread());
			}
		}
	}

	public static void Shutdown()
	{
		Thread[] threads;
		lock (_lock)
		{
			_running = false;
			foreach (var queue in _queues)
			{
				queue.Clear();
			}
			threads = _threads.ToArray();
			_threads.Clear();
			Monitor.PulseAll(_lock);
		}
		foreach (var thread in threads)
		{
			thread.Join();
		}
	}

	public static void AddTask(ITask task, TaskExecutionPriority priority)
	{
		lock (_lock)
		{
			_queues[(int)priority].Enqueue(task);
			Monitor.Pulse(_lock);
		}
	}

	public static void AddTasks(List<ITask> tasks, TaskExecutionPriority priority)
	{
		lock (_lock)
		{
			for (int i = 0; i < tasks.Count; i++)
			{
				_queues[(int)priority].Enqueue(tasks[i]);
			}
			Monitor.PulseAll(_lock);
		}
	}

	static void Work(object state)
	{
		var thread = (TaskThread)state;
		for (;;)
		{
			ITask task = null;
			lock (_lock)
			{
				while (_running && (task = Dequeue()) == null)
				{
					Monitor.Wait(_lock);
				}
				if (!_running)
				{
					return;
				}
			}
			try
			{
				task.Execute(thread);
			}
			catch (Exception error)
			{
				UnityEngine.Debug.LogException(error);
			}
		}
	}

	static ITask Dequeue()
	{
		foreach (var queue in _queues)
		{
			if (queue.Count > 0)
			{
				return queue.Dequeue();
			}
		}
		return null;
	}
}
