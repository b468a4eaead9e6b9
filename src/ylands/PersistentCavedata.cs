/*
 * Supplies two interchangeable joint containers behind one interface, and a generation step that
 * makes a block load its cached biome data. JointStack hands joints back last in, first out, and
 * JointQueue first in, first out.
 */
using System.Collections;
using System.Collections.Generic;

namespace ylands {
	public class JointStack : IJointDataStructure {
		private Stack<CaveJoint> _stack;

		public JointStack() {
			_stack = new Stack<CaveJoint>();
		}

		public bool Empty => _stack.Count == 0;

		public void Add(CaveJoint joint) {
			_stack.Push(joint);
		}

		/// <summary>
		/// Stack.Pop throws InvalidOperationException when the stack is empty, so check Empty
		/// first. Queue.Dequeue below behaves the same way.
		/// </summary>
		public CaveJoint GetAndRemoveNext() => _stack.Pop();
	}

	public class JointQueue : IJointDataStructure {
		private Queue<CaveJoint> _queue;

		public JointQueue() {
			_queue = new Queue<CaveJoint>();
		}

		public bool Empty => _queue.Count == 0;

		public void Add(CaveJoint joint) {
			_queue.Enqueue(joint);
		}

		public CaveJoint GetAndRemoveNext() => _queue.Dequeue();
	}

	public static class CachePersistentBiomeDataStep {
		public static void Generate(TerrainEngine.WorldBlockGenerationContext context, TaskThread thread, ref int cancel) {
			// Passes true, so the block's biome data is forced to exist on this task thread. The
			// cancel value is not read here.
			context.Block.GetCachedBiomeData(true, thread);
		}
	}
}
