using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class CFrameInputCollector : CSingleton<CFrameInputCollector>
	{
		public int IgnoreNextNFrames { get; set; }

		public FrameInput ThisFrame { get; private set; }

		private readonly List<Queue<FrameInput>> InputQueues = new List<Queue<FrameInput>>();
		private Keybind[] _lastBindings = new Keybind[(int)ActionTrigger._COUNT];

		public void AddInputQueue(Queue<FrameInput> queue)
		{
			if (!InputQueues.Contains(queue))
				InputQueues.Add(queue);
		}

		public void RemoveInputQueue(Queue<FrameInput> queue)
		{
			if (queue != null)
			{
				InputQueues.Remove(queue);
				DrainQueue(queue);
			}
		}

		private void Update()
		{
			PollFrameInput();
		}

		public void PollFrameInput()
		{
			if (ThisFrame != null)
				ThisFrame.Release();

			ThisFrame = FrameInput.Acquire();
			ThisFrame.AddRef();

			ThisFrame.CaptureTimeAndFrameCount();

			if (IgnoreNextNFrames <= 0)
			{
				CController controller = CControls.Instance.PollControllers();
				ThisFrame.CaptureKeysAndAxes( controller, _lastBindings);
			}
			else
			{
				// when we are not looking at the game window, poll() will return false and no key or axis events will be collected.
				// however, move deltas don't actually trigger events so we need to explicitly discard them.
				ThisFrame.SetInterruptFrame();
				IgnoreNextNFrames--;
			}

			Array.Copy(ThisFrame._bindings, _lastBindings, _lastBindings.Length);

			for (int i = 0; i < InputQueues.Count; i++)
			{
				InputQueues[i].Enqueue(ThisFrame);
				ThisFrame.AddRef();
			}
		}

		private void OnApplicationFocus(bool bFocused)
		{
			// ignore first frame after regaining focus
			IgnoreNextNFrames = 1;

			// if the user task-switches the app, poll() will start returning events as soon as it's back in the foreground.
			// this avoids spurious label events or button animations.
			// keyboard/axis events are thrown away.
			// however, move deltas don't actually trigger events so we need to explicitly discard them.
			if (ThisFrame != null)
			{
				IgnoreNextNFrames--;
				ThisFrame.SetInterruptFrame();
			}
		}

		// client-side processors need to dequeue in a special way in order to handle replayed input.
		// input goes on the queue during FUN, but has to wait around until we actually need it, which is during Replay.
		// since replaying involves re-processing frames we've already seen, we can't just CPopFront everything in FUN.
		public static FrameInput GetNextInput(Queue<FrameInput> queue, ref int lastFrameProcessed)
		{
			// get rid of frames we've already processed, or frames with no events (like invisible poll() booboo frames)
			while (queue.Count > 1)
			{
				FrameInput frame = queue.Peek();

				// if input has already been processed, or has no events, kill it.
				if (frame.Frame <= lastFrameProcessed || !frame.HasEvents)
				{
					queue.Dequeue();
					frame.Release();
				}
				else
				{
					break;
				}
			}

			if (queue.Count > 0)
			{
				FrameInput result = queue.Peek();
				result.TimeDelta = Time.fixedDeltaTime;
				result.FirstTime = lastFrameProcessed < result.Frame;
				lastFrameProcessed = result.Frame;
				return result;
			}
			return null;
		}

		public static void DrainQueue(Queue<FrameInput> queue)
		{
			while (queue.Count > 0)
			{
				FrameInput frame = queue.Dequeue();
				frame.Release();
			}
		}

		private void OnDestroy()
		{
			SingletonDestroy();
		}

		private void Awake()
		{
			SingletonInit(this, true, true);
		}
	}
}
