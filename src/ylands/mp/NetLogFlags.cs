namespace ylands.mp
{
	/// <summary>
	/// Level thresholds for NetLog: a message prints when "netloglevel" is at least its level.
	/// Start-up and connection messages print at the default level 1, per-entity replication at 2
	/// and per-packet stream traffic at 3.
	/// </summary>
	public static class NetLogFlags
	{
		public const int Generic = 1;
		public const int Net = 1;
		public const int Replication = 2;
		public const int Streams = 3;
	}
}
