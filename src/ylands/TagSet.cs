/*
 * Interned sets of tags. Each set stores its canonical members and a bit array with a bit for
 * every member and each of its ancestors, so membership tests also accept supertypes. Single-tag
 * sets are cached in an array indexed by tag value, and multi-tag sets in a dictionary keyed by
 * their canonized member array, so equal requests return the same instance. DynamicTagSet is a
 * mutable variant that fills only the bit array.
 */
using UnityEngine;
using ylands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using ylands.persistence;

namespace ylands
{
	[HandleAsSealed]
	public class TagSet
	{
		[SerializeAsReference(Target = RAT.Elements)]
		public readonly Tag[] Members;

		public readonly BitArray m_Types;

		protected TagSet(Tag[] members, BitArray supertypes)
		{
			Members = members;
			m_Types = supertypes;
		}

		static TagSet()
		{
			m_SingleClassSets = new TagSet[Tag.MaxValue + 1];
			_multiTagSets = new Dictionary<Tag[], TagSet>(new TagSetCmp());
		}

		public Tag Representative
		{
			// The first member; for multi-tag sets, Canonize has sorted the members.
			get { return Members[0]; }
		}

		public int Count
		{
			// This is the bit array length, Tag.MaxValue + 1, not the number of members.
			get { return m_Types.Count; }
		}

		public bool Contains(Tag tag)
		{
			return this[tag];
		}

		public bool ContainsOrIvalid(Tag tag)
		{
			// A tag with value 0 is also accepted.
			return tag.Value == 0 || this[tag];
		}

		public bool this[Tag id]
		{
			get { return m_Types[id.Value]; }
		}

		public bool Contains(TagSet tagSet)
		{
			// True when the sets share any tag: each member of the other set is tested against
			// this set's bits, which include ancestors.
			foreach (var item in tagSet.Members)
			{
				if (Contains(item))
				{
					return true;
				}
			}

			return false;
		}

		public static TagSet Get(params Tag[] members)
		{
			if (members.Length == 1)
			{
				return Get(members[0]);
			}

			// Canonizing first makes equal requests map to the same dictionary key, whatever their
			// order or redundant ancestors.
			members = Canonize(members);
			TagSet pset;
			if (!_multiTagSets.TryGetValue(members, out pset))
			{
				var supertypes = new BitArray(Tag.MaxValue + 1);

				for (var memberIdx = 0; memberIdx < members.Length; memberIdx++)
				{
					// The union of each member's single-tag bits gives all members and their
					// ancestors.
					supertypes.Or(Get(members[memberIdx]).m_Types);
				}

				_multiTagSets[members] = pset = new TagSet(members, supertypes);
			}
			return pset;
		}

		public static TagSet Get(Tag clazz)
		{
			var i = clazz.Value;
			if (m_SingleClassSets[i] == null)
			{
				var supertypes = new BitArray(Tag.MaxValue + 1);
				// Follows Parent links until a tag with value 0 is reached, so a tag with value 0
				// gets no bits set.
				for (var cl = clazz; cl.Value != 0; cl = cl.Parent)
				{
					supertypes[cl.Value] = true;
				}

				var members = new[] { clazz };
				m_SingleClassSets[i] = new TagSet(members, supertypes);
			}

			return m_SingleClassSets[i];
		}

		public override string ToString()
		{
			if (Members.Length == 0)
				return string.Empty;
			var builder = new StringBuilder(Members[0].Info.Name);
			for (var i = 1; i < Members.Length; i++)
				builder.Append(' ').Append(Members[i].Info.Name);
			return builder.ToString();
		}

		/// <summary>
		/// Get string representation of tag set with more user-readable format, similar to toString().
		/// </summary>
		/// <param name="classDivider">string that separates tag class names.</param>
		/// <returns>String representation of class set in format: "tagClassName1|tagClassName2|...|tagClassNameN"</returns>
		public string GetFullClassNames(string classDivider = " | ")
		{
			if (Members.Length == 0)
				return string.Empty;
			var builder = new StringBuilder(Members[0].Info.Name);
			for (var i = 1; i < Members.Length; i++)
				builder.Append(classDivider).Append(Members[i].Info.Name);
			return builder.ToString();
		}

		private sealed class TagSetCmp : IEqualityComparer<Tag[]>
		{
			public bool Equals(Tag[] x, Tag[] y)
			{
				if (x == y)
				{
					return true;
				}

				if (x.Length != y.Length)
				{
					return false;
				}

				for (var c = 0; c < x.Length; c++)
				{
					if (x[c].Value != y[c].Value)
					{
						return false;
					}
				}

				return true;
			}

			public int GetHashCode(Tag[] obj)
			{
				var hash = 0;
				for (var c = 0; c < obj.Length; c++)
				{
					// Example: values 2 then 5 give 2 * 13 + 5 = 31; order matters here, and the
					// sort in Canonize keeps it consistent.
					hash = hash*13 + obj[c].Value;
				}

				return hash;
			}
		}

		[UsedImplicitly]
		private static XmlCodec GetCustomXmlCodec()
		{
			var arraycodec = XmlCodecRegistry.GetCodec(typeof(Tag[]), EmptyArray<SerializationBindingAttribute>.Instance);
			return new XmlCodec
			{
				Writer = (obj, writer) =>
				{
					var tags = (TagSet)obj;
					arraycodec.Writer(tags.Members, writer);
				},
				Reader = (reader, context) =>
				{
					// Reading goes through Get, so a deserialized set is the shared interned
					// instance.
					return Get((Tag[])arraycodec.Reader(reader, context));
				}
			};
		}

		private static TagSet[] m_SingleClassSets;
		private static Dictionary<Tag[], TagSet> _multiTagSets;

		private static Tag[] Canonize(Tag[] tags)
		{
			return Canonize(new List<Tag>(tags)).ToArray();
		}

		private static List<Tag> Canonize(List<Tag> tags)
		{
			// Sorts, then drops any tag that another kept tag IsA; for example, a tag together
			// with its parent reduces to just the tag.
			tags.Sort();
			for (var i = 0; i < tags.Count; i++)
			{
				for (var j = i+1; j < tags.Count; j++)
				{
					if (tags[i].IsA(tags[j]))
					{
						tags.RemoveAt(j);
						j--;
					}
					else if (tags[j].IsA(tags[i]))
					{
						tags.RemoveAt(i);
						i--;
						break;
					}
				}
			}

			return tags;
		}
	}

	public class DynamicTagSet : TagSet
	{
		/// <summary>
		/// Members stays null; only the bit array is used.
		/// </summary>
		private DynamicTagSet(BitArray arr)
			: base(null, arr)
		{
		}

		public void AddSet(TagSet cls)
		{
			m_Types.Or(cls.m_Types);
		}

		public void AddSet(Tag cls)
		{
			// Sets only this tag's bit, unlike AddSet(TagSet), which also brings in the ancestor
			// bits that the other set carries.
			m_Types.Set(cls.Value, true);
		}

		[PublicAPI]
		public static DynamicTagSet CreateEmpty()
		{
			return new DynamicTagSet(new BitArray(Tag.MaxValue + 1));
		}
	}
}
