using System;

namespace ylands {
	/// <summary>
	/// Thread save lazy value.
	/// </summary>
	public class Lazy<T> {
		private Func<T> generator;
		private T value;
		private volatile bool hasComputedValue = false;
		private object key = new object();

		public Lazy(Func<T> generator) {
			this.generator = generator;
		}

		/// <summary>
		/// Returns true is value has been generated.
		/// </summary>
		public bool HasComputedValue { get { return hasComputedValue; } }

		public T Value {
			get {
				// Every read takes the lock. If the generator throws, the flag stays false and the
				// next read calls it again.
				lock (key) {
					if (HasComputedValue)
						return this.value;
					this.value = generator();
					hasComputedValue = true;
					// Dropping the generator releases whatever it captured.
					generator = null;
					return this.value;
				}
			}
		}


	}
}
