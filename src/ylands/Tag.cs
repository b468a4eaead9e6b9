using System;
using System.Collections.Generic;
using ylands.persistence;

namespace ylands
{
	/// <summary>
	/// Runtime handle of a tag definition (TagInfo): a small number given to each tag when the definitions are
	/// loaded, so that tag sets can be bit arrays. Value 0 is the invalid tag.
	/// </summary>
	public struct Tag : IEquatable<Tag>, IComparable<Tag>
	{
		public readonly int Value;

		public Tag(int value)
		{
			Value = value;
		}

		public static readonly Tag Invalid = new Tag(0);

		/// <summary>
		/// The highest value given to a tag.
		/// </summary>
		public static int MaxValue { get; private set; }

		static TagInfo[] _infos = new TagInfo[1];
		static Dictionary<string, Tag> _byName = new Dictionary<string, Tag>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Numbers the loaded tag definitions from 1 and stores each one's Tag in it.
		/// </summary>
		public static void InitializeRuntimeTagValues(IEnumerable<TagInfo> tags)
		{
			var infos = new List<TagInfo> { null };
			var byName = new Dictionary<string, Tag>(StringComparer.OrdinalIgnoreCase);
			foreach (var info in tags)
			{
				info.Tag = new Tag(infos.Count);
				infos.Add(info);
				byName[info.Name] = info.Tag;
			}
			_infos = infos.ToArray();
			_byName = byName;
			MaxValue = _infos.Length - 1;
		}

		/// <summary>
		/// The tag whose definition has this name, or Invalid.
		/// </summary>
		public static Tag FromName(string name)
		{
			Tag tag;
			return _byName.TryGetValue(name, out tag) ? tag : Invalid;
		}

		public bool IsValid
		{
			get { return Value != 0; }
		}

		public TagInfo Info
		{
			get { return _infos[Value]; }
		}

		/// <summary>
		/// The parent tag, or Invalid for a root tag.
		/// </summary>
		public Tag Parent
		{
			get
			{
				var info = Info;
				return info != null && info.Parent != null ? info.Parent.Tag : Invalid;
			}
		}

		/// <summary>
		/// True when this tag is other or one of its descendants.
		/// </summary>
		public bool IsA(Tag other)
		{
			for (var tag = this; tag.Value != 0; tag = tag.Parent)
			{
				if (tag.Value == other.Value)
					return true;
			}
			return false;
		}

		/// <summary>
		/// In definitions a tag is written as its name.
		/// </summary>
		public static XmlCodec GetCustomXmlCodec()
		{
			return new XmlCodec
			{
				Writer = (obj, writer) => writer.WriteString(((Tag)obj).IsValid ? ((Tag)obj).Info.Name : string.Empty),
				Reader = (reader, context) => FromName(reader.ReadContentAsString()),
			};
		}

		public override bool Equals(object obj)
		{
			return obj is Tag && ((Tag)obj).Value == Value;
		}

		public bool Equals(Tag other)
		{
			return other.Value == Value;
		}

		public override int GetHashCode()
		{
			return Value;
		}

		public int CompareTo(Tag other)
		{
			return Value.CompareTo(other.Value);
		}

		public override string ToString()
		{
			var info = Info;
			return info != null ? info.Name : Value.ToString();
		}

		public static bool operator ==(Tag x, Tag y)
		{
			return x.Value == y.Value;
		}

		public static bool operator !=(Tag x, Tag y)
		{
			return x.Value != y.Value;
		}
	}
}
