/*
 * Marks methods to run at a given invocation point. On first use, all game assemblies are scanned
 * once, and the methods for each point are combined into one multicast delegate that
 * ExecuteCallbacks invokes.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ylands
{
	[AttributeUsage(AttributeTargets.Method)]
	public class AutoInvokeMethod: Attribute
	{
		public readonly AutoInvocationPoint When;

		public AutoInvokeMethod(AutoInvocationPoint when)
		{
			this.When = when;
		}

		#region Registration and invocation implementation

		private static Action[] _registeredStartupHooks = null;

		private static void Initialize()
		{
			// This null check makes the scan run only once; every later call reuses the built
			// table.
			if (_registeredStartupHooks != null)
			{
				return;
			}

			// First, we'll find all the types in all the assemblies which we interested in
			_registeredStartupHooks = new Action[2];

			foreach (var gameAssembly in ReflectionUtil.GameAssemblies)
			{
				foreach (var type in gameAssembly.GetTypes())
				{
					var methodInfosWithAttributes = ReflectionUtil.ListMethods(type, true, null, typeof(AutoInvokeMethod), typeof(void), EmptyArray<Type>.Instance);
					foreach (var methodInfoWithAttribute in methodInfosWithAttributes)
					{
						var action = (Action)Delegate.CreateDelegate(typeof(Action), methodInfoWithAttribute._1);
						// The point's integer value indexes the two-slot table, so it must be 0 or
						// 1.
						var phase = (int)(methodInfoWithAttribute._2 as AutoInvokeMethod).When;
						if (_registeredStartupHooks[phase] == null)
						{
							_registeredStartupHooks[phase] = action;
						}
						else
						{
							// Combining keeps the earlier hooks, so every method for a point runs
							// in the order it was found.
							_registeredStartupHooks[phase] = _registeredStartupHooks[phase] + action;
						}
					}
				}
			}
		}

		public static void ExecuteCallbacks(AutoInvocationPoint phase)
		{
			Initialize();

			// A point with no registered methods leaves its slot null and is skipped.
			var callback = _registeredStartupHooks[(int)phase];
			if (callback != null)
			{
				callback.Invoke();
			}
		}
		#endregion
	}

	public sealed class ExecuteOnYlandSceneStartup : AutoInvokeMethod
	{
		public ExecuteOnYlandSceneStartup() : base(AutoInvocationPoint.YlandsSceneStartup) { }
	}
}
