/*
 * ModuleOutput is a float array plus a start offset. ModuleComputeContext hands out Count-sized
 * slices of one pooled array like a stack: AllocateTempOutput moves a cursor forward and
 * FreeTempOutput rewinds it to the freed slice's start, so slices must be released in reverse
 * order. Contexts are passed by ref through GetValue, so the cursor is shared along a call chain.
 */
using System;
namespace LibNoise
{
	using UnityEngine;
	public struct ModuleOutput {
		public readonly float[] Data;
		public readonly int Begin;
		
		public ModuleOutput(float[] data, int begin)
		{
			this.Data = data;
			this.Begin = begin;
		}
		
		public ModuleOutput Slice(int offset)
		{
			return new ModuleOutput(Data, Begin + offset);
		}
	};
	public struct ModuleComputeContext {
		const int kDefaultBranchFactor = 12; // this factor controls amount of buffer space required
		
		public readonly int Count;
		int _begin;
		float[]  _tempArray;
		
		public ModuleComputeContext(int count, int branchFactor = kDefaultBranchFactor)
		{
			Count = count;
			_tempArray = Allocator.MallocArray<float>(count * branchFactor);
			_begin = 0;
		}
		
		public ModuleComputeContext(float[] pool, int count, int begin)
		{
			Count = count;
			_tempArray = pool;
			_begin = begin;
		}
		/// <summary>
		/// A child shares the pool and starts at the parent's cursor. Because it is a copied
		/// struct, its allocations move only its own cursor.
		/// </summary>
		public ModuleComputeContext(ModuleComputeContext parent, int newCount)
		{
			Count = newCount;
			this._tempArray = parent._tempArray;
			this._begin = parent._begin;
		}
		public ModuleComputeContext MakeChild(int size)
		{
			return new ModuleComputeContext (this, size);
		}
		
		public ModuleOutput AllocateTempOutput()
		{
			var end = _begin + Count;
			if (end <= _tempArray.Length) {
				_begin = end;
				return new ModuleOutput(_tempArray, end - Count);
			}
			
			// Once the pool is full, a separate array is allocated instead, for example the
			// thirteenth slice of a root context at the default factor of 12. FreeTempOutput
			// releases such an array through Allocator.
			return new ModuleOutput(Allocator.MallocArray<float>(Count), 0);
		}
		
		// in reverse order to the corresponding create method
		public void FreeTempOutput(ModuleOutput output)
		{
			if (output.Data == _tempArray) {
				_begin = output.Begin;
				return;
			} else {
				Allocator.FreeArray(output.Data);
			}
		}
		public void DisposeRootContext() {
			// Dont dispose child contexts
			// child contexts dont free their memory, dispose them at the end of the application
			if (_tempArray != null) {
				Allocator.FreeArray(_tempArray);
				_tempArray = null;
			}
		}
	}
	
	public abstract class IModule : Math
	{
		public IModule ()
		{
			Name = string.Empty;
		}
		
		public virtual string Name {
			get;
			set;
		}
		
		public abstract void GetValue (ModuleInput input, ModuleOutput output, ref ModuleComputeContext context);
		public abstract void GetValue (Vector3[] input,  float[] output, int start, int end);	
		public virtual double GetValue (double x, double y, double z)
		{
			return 0.0;
		}
	}
}
