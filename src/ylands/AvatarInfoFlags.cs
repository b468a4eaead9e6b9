/*
 * Bit flags that combine by OR; for example, Dead with CanRespawn gives 5.
 */
namespace ylands
		{
			public enum AvatarInfoFlags
			{
				None = 0,

				Dead = 1 << 0,

				PlayerConnected = 1 << 1,

				CanRespawn = 1 << 2
			}
		}
