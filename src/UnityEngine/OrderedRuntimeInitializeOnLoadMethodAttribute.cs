/*
 * Runs static methods at startup in a chosen order. On the first of Unity's two load hooks, the
 * game assemblies are scanned for methods with this attribute, which are split into before-scene
 * and after-scene lists and sorted by Order. Each hook then invokes its own list, and the
 * after-scene hook drops both lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
	public sealed class OrderedRuntimeInitializeOnLoadMethodAttribute : Attribute {
		public RuntimeInitializeLoadType LoadType;
		/// <summary>
		/// Methods that leave Order unset sort last.
		/// </summary>
		public int Order = int.MaxValue;

		private static List<Tuple<int, MethodInfo>> _beforeSceneLoadMethods;
		private static List<Tuple<int, MethodInfo>> _afterSceneLoadMethods;

		public OrderedRuntimeInitializeOnLoadMethodAttribute() {
		}

		public OrderedRuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) {
			LoadType = loadType;
		}

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void RuntimeInitializeOnLoad_BeforeSceneLoad() {
			CacheMethodsToInvoke();
			InvokeMethods(_beforeSceneLoadMethods);
		}

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		static void RuntimeInitializeOnLoad_AfterSceneLoad() {
			CacheMethodsToInvoke();
			InvokeMethods(_afterSceneLoadMethods);

			// We can now clear both lists, they won't be used again (although in this specific case it didn't matter much).
			_afterSceneLoadMethods = null;
			_beforeSceneLoadMethods = null;
		}

		private static void CacheMethodsToInvoke() {
			// This guard makes the scan run once; it is undone only when the after-scene hook sets
			// both lists to null.
			if (_beforeSceneLoadMethods != null)
				return;

			_beforeSceneLoadMethods = new List<Tuple<int, MethodInfo>>();
			_afterSceneLoadMethods = new List<Tuple<int, MethodInfo>>();

			foreach (var assembly in ReflectionUtil.GameAssemblies) {
				foreach (var type in assembly.GetTypes()) {
					var methods = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
					foreach (var method in methods) {
						var fERoAttribute = ReflectionUtil.GetAttribute<OrderedRuntimeInitializeOnLoadMethodAttribute>(method, false);
						if (fERoAttribute != null) {
							if (method.ReturnType == typeof(void) && method.GetParameters().Length == 0) {
								// Any LoadType other than AfterSceneLoad, including the unset
								// default, goes into the before-scene list.
								if (fERoAttribute.LoadType == RuntimeInitializeLoadType.AfterSceneLoad)
									_afterSceneLoadMethods.Add(Tuple.Create(fERoAttribute.Order, method));
								else
									_beforeSceneLoadMethods.Add(Tuple.Create(fERoAttribute.Order, method));
							}
							else
								Debug.LogErrorFormat("Method tagged with OrderedRuntimeInitializeOnLoadAttribute must return void and take no arguments {0}.{1}", type.Name, method.Name);
						}
					}
				}
			}

			// Sort methods once so we don't have to do it again when invoking.
			Comparison<Tuple<int, MethodInfo>> compareOnOrder = (a, b) => a._1.CompareTo(b._1);
			// List.Sort is not stable, so methods with equal Order run in no guaranteed relative
			// order.
			_beforeSceneLoadMethods.Sort(compareOnOrder);
			_afterSceneLoadMethods.Sort(compareOnOrder);
		}

		private static void InvokeMethods(List<Tuple<int, MethodInfo>> methods) {
			for (int i = 0; i < methods.Count; ++i) {
				// Each call is wrapped on its own, so a throwing method is logged and the rest
				// still run; Invoke(null, null) fits the static, parameterless shape checked
				// during the scan.
				try {
					methods[i]._2.Invoke(null, null);
				}
				catch (Exception ex) // To match the errors reported by Unity.
                {
					Debug.LogException(ex);
				}
			}
		}
	}
}
