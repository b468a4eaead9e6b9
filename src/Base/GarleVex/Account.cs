namespace Base.GarleVex
{
	/// <summary>
	/// The account the game runs under; both values are null until AccountClient has signed in.
	/// </summary>
	public class Account
	{
		private static readonly Account _instance = new Account();

		public static Account Instance
		{
			get { return _instance; }
		}

		public string Id { get; internal set; }

		public string UserName { get; internal set; }
	}
}
