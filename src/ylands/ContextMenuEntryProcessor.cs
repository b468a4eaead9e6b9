/*
 * Builds one shared list of context-menu entries by scanning all loaded assemblies for concrete
 * ContextMenuEntry types and creating each through its parameterless constructor. The static
 * constructor runs this scan before Entries is first read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ylands
{
	public static class ContextMenuEntryProcessor
	{
		public static List<ContextMenuEntry> Entries;

		
		static ContextMenuEntryProcessor()
		{
			ContextMenuEntryProcessor.LoadProcessors();
		}

		
		public static void LoadProcessors()
		{
			// The null check makes later calls do nothing. If creating one type's instance throws,
			// the error is logged and only that type is skipped.
			if (ContextMenuEntryProcessor.Entries == null)
			{
				ContextMenuEntryProcessor.Entries = new List<ContextMenuEntry>();
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					foreach (Type type in assembly.GetLoadableTypes())
					{
						if (!type.IsAbstract)
						{
							if (typeof(ContextMenuEntry).IsAssignableFrom(type))
							{
								try
								{
									ConstructorInfo emptyArgumentConstructor = ReflectionUtil.GetEmptyArgumentConstructor(type);
									ContextMenuEntry item = emptyArgumentConstructor.Invoke(null) as ContextMenuEntry;
									ContextMenuEntryProcessor.Entries.Add(item);
								}
								catch (Exception ex)
								{
									UnityEngine.Debug.LogError("Unable to create a ContextMenuEntry instance of class " + type.Name + "\n" + ex);
								}
							}
						}
					}
				}
			}
		}
	}
}
