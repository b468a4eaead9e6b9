/*
 * Pools Field arrays by exact length, shared across threads under a spinlock. Acquire reuses a
 * released array of that length or allocates a new one, and Release files an array under its
 * length. Only lengths 0 to 49 fit the 50-slot table, and arrays come back with their previous
 * contents.
 */
using System.Collections.Generic;

namespace ylands
{
	public static class FieldCache
	{
		private static Spinlock ms_Lock = Spinlock.INITILIZER;
		private static Queue<Field[]>[] m_Cache = new Queue<Field[]>[50];

		public static Field[] Acquire( uint count)
		{
			Field[] Fields = null;

			ms_Lock.Acquire();
			Queue<Field[]> Gekko;
			if ((Gekko = m_Cache[count]) != null && Gekko.Count > 0)
			{
				Fields = Gekko.Dequeue();
			}
			ms_Lock.Release();

			if (Fields == null)
				Fields = new Field[count];

			return Fields;
		}

		public static void Release(Field[] fields)
		{
			int key = fields.Length;
			
			ms_Lock.Acquire();
			if (m_Cache[key] == null)
			{
				m_Cache[key] = new Queue<Field[]>();
			}
			m_Cache[key].Enqueue(fields);
			ms_Lock.Release();
			
		}
	}
}
