using ylands.persistence;

namespace ylands
{
	/// <summary>
	/// Version of the game: major, minor, source revision and release branch. Multiplayer sessions match on branch
	/// and minor; scenarios store the version that saved them.
	/// </summary>
	public struct GameVersion
	{
		public int Major;
		public int Minor;
		public int SvnRevision;
		public string Branch;

		public GameVersion(int major, int minor, int svnRevision, string branch)
		{
			Major = major;
			Minor = minor;
			SvnRevision = svnRevision;
			Branch = branch;
		}

		/// <summary>
		/// This build: the release's version, as ScenarioSettings names it.
		/// </summary>
		public static readonly GameVersion Current = new GameVersion(0, 15, 21275, "Production");

		public static int CurrentVersionMajor { get { return Current.Major; } }
		public static int CurrentVersionMinor { get { return Current.Minor; } }
		public static int CurrentVersionSvn { get { return Current.SvnRevision; } }
		public static string CurrentBranch { get { return Current.Branch; } }

		public static string CurrentCompleteVersionString
		{
			get { return Current.ToString(); }
		}

		public void Serialize(BinarySerializer bs)
		{
			bs.Write(Major);
			bs.Write(Minor);
			bs.Write(SvnRevision);
			bs.Write(Branch);
		}

		public static GameVersion Deserialize(BinaryDeserializer bd)
		{
			int major = bd.ReadInt();
			int minor = bd.ReadInt();
			int svnRevision = bd.ReadInt();
			return new GameVersion(major, minor, svnRevision, bd.ReadString());
		}

		public override string ToString()
		{
			return string.Format("{0}.{1}.{2}.{3}", Major, Minor, SvnRevision, Branch);
		}
	}
}
