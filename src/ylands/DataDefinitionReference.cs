using System;

namespace ylands
{
	/// <summary>
	/// Names one data definition by its kind and id.
	/// </summary>
	public struct DataDefinitionReference : IEquatable<DataDefinitionReference>
	{
		public readonly DataDefinitionType Type;
		public readonly AssetID ID;

		public DataDefinitionReference(DataDefinitionType type, AssetID id)
		{
			Type = type;
			ID = id;
		}

		/// <summary>
		/// True when the id is invalid: the reference names nothing.
		/// </summary>
		public bool IsEmpty
		{
			get { return !ID.IsValid; }
		}

		public bool Equals(DataDefinitionReference other)
		{
			return Type == other.Type && ID == other.ID;
		}

		public override bool Equals(object obj)
		{
			return obj is DataDefinitionReference && Equals((DataDefinitionReference)obj);
		}

		public override int GetHashCode()
		{
			return ((int)Type * 397) ^ ID.GetHashCode();
		}

		public override string ToString()
		{
			return Type + ":" + ID;
		}
	}
}
