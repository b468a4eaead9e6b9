using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace TerrainEngine
{
	/// <summary>
	/// A class of convenience used to track the progress of multiple objects loading.
	/// Also is used to display a progress bar and draw static circles as loading icons.
	/// </summary>
	public struct ProgressSystem
	{
		public string Name;

		/// <summary>
		/// A lock and of progress objects and their associated progress.
		/// </summary>
		public Dictionary<string, float> ProgressObjects;

		/// <summary>
		/// Never to be used instance of the class.
		/// </summary>
		public static ProgressSystem Instance = new ProgressSystem();

		/// <summary>
		/// Sets the progress.
		/// </summary>
		/// <param name="Name">Name.</param>
		/// <param name="Pct">Pct.</param>
		public void SetProgress(string Name, float Pct)
		{
			// A null Name is ignored silently instead of throwing on the dictionary.
			if (Name == null)
				return;

			// creation is atomic, so concurrent callers share one dictionary
			if (ProgressObjects == null)
				Interlocked.CompareExchange(ref ProgressObjects, new Dictionary<string, float>(), null);
			
			// Locking on ProgressObjects only works once the dictionary exists; the lazy creation
			// above ensures every caller sees the same one.
			lock (ProgressObjects)
			{
				if (ProgressObjects.ContainsKey(Name))
					ProgressObjects[Name] = Pct;
				else
					ProgressObjects.Add(Name, Pct);
			}

			// ProgressSystem is a struct, so Dirty, LastProgress and the dictionary reference live
			// in each copy; calls on a copy do not mark the original dirty.
			Dirty = true;
		}

		float LastProgress;
		bool Dirty;

		/// <summary>
		/// Returns the average progress of all the objects.
		/// </summary>
		/// <returns>The progress.</returns>
		public float GetProgress()
		{
			// No tracked objects reads as finished, which is why 100 is returned, not 0.
			if (ProgressObjects == null || 
				ProgressObjects.Count == 0)
				return 100;

			// only recalc progress if its dirty
			if (Dirty)
			{
				Dirty = false;
				float Progress = 0;

				// this can be changed anytime
				lock (ProgressObjects)
				{
					foreach (var P in ProgressObjects)
						Progress += P.Value;
					// Plain average on a 0 to 100 scale: entries 50 and 100 give 75.
					Progress /= ProgressObjects.Count;

					// once we reach 100 kill it
					if (Progress >= 99.9f)
						ProgressObjects.Clear();
					LastProgress = Progress;
				}
			}

			return LastProgress;
		}

		public void GetProgress(ref float progress, ref int objects)
		{
			if (ProgressObjects == null || 
			    ProgressObjects.Count == 0)
			{
				progress = 100;
				objects = 0;
				return;
			}

			// Refreshes LastProgress; if that clears the dictionary, objects reports 0 while
			// progress still holds the last average.
			GetProgress();
			progress = LastProgress;
			objects = ProgressObjects.Count;
		}

		/// <summary>
		/// Clears all the progress to a ready state.
		/// </summary>
		public void Clear()
		{
			if (ProgressObjects != null)
			{
				lock (ProgressObjects)
					ProgressObjects.Clear();
			}
		}

		Vector2 Scroll;

		/// <summary>
		/// Draws a rotating loading circle
		/// </summary>
		/// <param name="Circle">Circle.</param>
		/// <param name="Speed">Speed.</param>
		public void DrawCircle(Rect Position, Texture2D Circle, float Speed)
		{
			float Progress = GetProgress();

			// Exact comparison works because GetProgress returns the literal 100 when nothing is
			// tracked.
			if (Progress == 100)
				return;

			Vector2 PivotPoint = new Vector2(
				Position.xMin + Position.width * 0.5f,
				Position.yMin + Position.height * 0.5f);
			// The GUI matrix is saved and restored so the rotation applies only to this texture.
			Matrix4x4 Tmp = GUI.matrix;
			
			GUIUtility.RotateAroundPivot(Time.time * Speed, PivotPoint);
			GUI.DrawTexture(Position, Circle);
			
			GUI.matrix = Tmp;
		}

		/// <summary>
		/// Draws a list of progress bars
		/// </summary>
		public void DrawList(Rect Position)
		{
			if (ProgressObjects == null)
				return;

			lock (ProgressObjects)
			{
				// Count loding items
				int LoadCount = 0;
				foreach (var Progress in ProgressObjects)
					if (Progress.Value != 100)
						LoadCount++;

				// Auto adjust box 
				float Height = LoadCount * 20;
				// Shrinks the box from the top so it stays anchored to the bottom edge: 3 items
				// give a height of 60.
				if (Height < Position.height)
				{
					Position.y += Position.height - Height;
					Position.height = Height;
				}

				// Rect of the first line
				Rect rScroll = new Rect(Position.x + 5, Position.y + 5, Position.width - 10, 20);

				// Draw progress bars
				GUI.Box(Position, string.Empty);
				foreach (var Progress in ProgressObjects)
				{
					if (Progress.Value != 100)
					{
						GUI.Label(rScroll, Progress.Key + " " + Progress.Value.ToString("000") + "%");
						rScroll.y += 20;
					}
				}
			}
		}
	}
}
