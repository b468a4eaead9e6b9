/*
 * Builds XML reader and writer delegate pairs for a runtime type. GenerateCodec sends enums,
 * arrays, Dictionary, Nullable and HashSet to dedicated builders and every other type to
 * XmlVersionedSerializerBuilder. The container builders fetch element, key or value codecs from
 * XmlCodecRegistry using their sub-bindings. They wrap these in closures that write a size
 * attribute followed by child elements, and the readers trust that size to know how many children
 * to consume. Each element or dictionary value is read inside a scope pushed onto the context's
 * graph, which records where the value will land.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using System.Collections;
using ylands.ValueHolderExt;

namespace ylands.persistence
{
	class ObjectPrototypeSerializerBase { }

	public static class XmlCodecGenerator
	{
		/// <summary>
		/// Creates the concrete set through its parameterless constructor and wraps it in a
		/// CollectionAdder of the element type, so the reader can add boxed values without knowing
		/// T. The set must implement ICollection of the element type, or the wrapper constructor
		/// call fails.
		/// </summary>
		public static ICollectionAdder CreateHashSetWrapper(Type elementType, Type hashSetType)
		{
			var hashSet = Activator.CreateInstance(hashSetType);
			var type = typeof (CollectionAdder<>).MakeGenericType(elementType);
			return (ICollectionAdder) Activator.CreateInstance(type, new object[] {hashSet});
		}

		public class CollectionAdder<T> : ICollectionAdder
		{
			public ICollection<T> _collection;
			public CollectionAdder(ICollection<T> collection)
			{
				_collection = collection;
			}

			public void Add(object obj)
			{
				// Null values are ignored rather than added.
				if (obj != null) _collection.Add((T) obj);
			}

			public object GetCollection() { return _collection; }
		}

		/// <summary>
		/// The bindings go only to the container builders; the enum builder and the fallback
		/// builder never see them.
		/// </summary>
		public static XmlCodec GenerateCodec(Type type, SerializationBindingAttribute[] tag)
		{
			if (type.IsEnum) return GenerateEnumCodec(type);
			if (type.IsArray) return GenerateArrayCodec(type, tag);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return GenerateDictionaryCodec(type, tag);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) return GenerateNullableCodec(type, tag);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>)) return GenerateHashSetCodec(type, tag);

			XmlVersionedSerializerBuilder builder = new XmlVersionedSerializerBuilder(type);
			var generator = builder.Build();

			return new XmlCodec
			{
				Writer = new XmlSerializer(generator.Serialize),
				Reader = new XmlDeserializer(generator.Deserialize),
			};
		}

		public static XmlCodec GenerateHashSetCodec(Type setType, SerializationBindingAttribute[] tag)
		{
			Type elementtype = setType.GetGenericArguments()[0];
			XmlCodec elementcodec;

			try
			{
				// Only bindings aimed at the Element subtarget are passed down, and registry
				// failures are rethrown with the element type named.
				var innerbindings = tag.ForSubtarget(RAT.Element);
				elementcodec = XmlCodecRegistry.GetDynamicCodec(elementtype, innerbindings);
			}
			catch (Exception e) { throw new Exception("Can't register array of '" + elementtype + "'", e); }

			var codec = new XmlCodec
			{
				Writer = new XmlSerializer((value, writer) =>
				{

					var setobject = (ICollection) value;
					// A null set is written as size 0 with no entries, so it reads back as an
					// empty set rather than null.
					var count = setobject == null ? 0 : setobject.Count;

					writer.WriteStartElement("entries");
					writer.WriteAttributeString("size", count.ToString());
					if (setobject != null)
					{
						foreach (var element in setobject)
						{
							writer.WriteStartElement("entry");
							elementcodec.Writer(element, writer);
							writer.WriteFullEndElement();
						}
					}
					writer.WriteFullEndElement();
				}),
				Reader = new XmlDeserializer((reader, context) =>
				{
					// The size attribute must be read before ReadStartElement moves past the
					// entries element.
					var count = int.Parse(reader.GetAttribute("size"));

					var setadder = CreateHashSetWrapper(elementtype, setType);

					reader.ReadStartElement("entries");
					for (int i = 0; i < count; i++)
					{
						reader.ReadStartElement("entry");
						// The scope is disposed before ReadEndElement, so the graph marks the
						// element only while its codec runs.
						using (context.Graph.PushCollectionElement(setadder))
						{
							var obj = elementcodec.Reader(reader, context);
							setadder.Add(obj);
						}
						reader.ReadEndElement();
					}

					reader.ReadEndElement();
					return setadder.GetCollection();
				}),
			};

			return codec;
		}

		public static XmlCodec GenerateArrayCodec(Type arraytype, SerializationBindingAttribute[] tag)
		{
			Type elementtype = arraytype.GetElementType();
			XmlCodec elementcodec;
			try
			{
				var innerbindings = tag.ForSubtarget(RAT.Element);
				elementcodec = XmlCodecRegistry.GetDynamicCodec(elementtype, innerbindings);
			}
			catch (Exception e) { throw new Exception("Can't register array of '" + elementtype + "'", e); }

			var codec = new XmlCodec
			{
				Writer = new XmlSerializer((value, writer) =>
				{
					var array = (Array) value;
					// As with sets, a null array is written as size 0 and reads back as an empty
					// array.
					var count = array == null ? 0 : array.Length;

					writer.WriteStartElement("entries");
					writer.WriteAttributeString("size", count.ToString());
					for (int i = 0; i < count; i++)
					{
						writer.WriteStartElement("entry");
						elementcodec.Writer(array.GetValue(i), writer);
						writer.WriteFullEndElement();
					}
					writer.WriteFullEndElement();
				}),
				Reader = new XmlDeserializer((reader, context) =>
				{
					Array arrayobj;

					var count = int.Parse(reader.GetAttribute("size"));
					// Size 0 takes its array from EmptyArray.InstanceOfType instead of allocating.
					// Size 3, for example, creates a length-3 array that the loop fills by index.
					if (count == 0)
						arrayobj = EmptyArray.InstanceOfType(arraytype.GetElementType());
					else
						arrayobj = (Array) Activator.CreateInstance(arraytype, count);

					reader.ReadStartElement("entries");
					for (int i = 0; i < count; i++)
					{
						reader.ReadStartElement("entry");
						// The array and index are pushed before the element is read, so the graph
						// knows the slot while the element codec runs.
						using (context.Graph.PushArrayIndex(arrayobj, i))
						{
							var obj = elementcodec.Reader(reader, context);
							SetArrayValue(arrayobj, obj, i);
						}
						reader.ReadEndElement();
					}
					reader.ReadEndElement();
					return arrayobj;
				}),
			};

			return codec;
		}

		static void SetArrayValue(Array array, object value, int index)
		{
			array.SetValue(value, index);
		}

		/// <summary>
		/// A generic helper, so the Nullable cast and constructor can use a real T;
		/// GenerateNullableCodec closes it over the underlying type by reflection.
		/// </summary>
		class NullableCodecSource<T> where T : struct
		{
			public static XmlCodec GetXmlCodec()
			{
				// Uses GetCodec rather than GetDynamicCodec and passes no bindings.
				var elementCodec = XmlCodecRegistry.GetCodec(typeof(T));

				var codec = new XmlCodec
				{
					Writer = new XmlSerializer((value, writer) =>
					{
						// Unboxing null to a Nullable gives HasValue false, so null writes
						// hasValue false with no payload after it.
						var nullable = (Nullable<T>) value;

						writer.WriteStartElement("hasValue");
						writer.WriteString(nullable.HasValue ? "true" : "false");
						writer.WriteEndElement(); //hasValue

						// The payload follows the hasValue element directly, with no wrapper
						// element around it.
						if (nullable.HasValue)
							elementCodec.Writer(nullable.Value, writer);
					}),
					Reader = new XmlDeserializer((reader, context) => 
					{
						// Reads whichever element comes first without checking its name.
						reader.ReadStartElement();
						string hasvalue = reader.ReadContentAsString();
						reader.ReadEndElement();

						// Only the exact text true restores a value; any other text gives null.
						if (hasvalue == "true")
							return new Nullable<T>((T) elementCodec.Reader(reader, context));
						return null;
					}),
				};

				return codec;
			}
		}

		public static XmlCodec GenerateNullableCodec(Type type, SerializationBindingAttribute[] tags)
		{
			Type[] args = type.GetGenericArguments();
			Type nullableType = typeof (NullableCodecSource<>).MakeGenericType(args);
			// Invoking with a null target works because GetXmlCodec is static, and the boxed
			// struct result is unboxed to XmlCodec.
			var method = nullableType.GetMethod("GetXmlCodec");
			return (XmlCodec) method.Invoke(null, null);
		}

		public static XmlCodec GenerateDictionaryCodec(Type dicttype, SerializationBindingAttribute[] tags)
		{
			Type[] args = dicttype.GetGenericArguments(); //<key,value>

			XmlCodec keycodec, valuecodec;
			try
			{
				// Keys and values get separate binding subsets through the DictionaryKey and
				// DictionaryValue subtargets.
				keycodec = XmlCodecRegistry.GetDynamicCodec(args[0], tags.ForSubtarget(RAT.DictionaryKey));
				valuecodec = XmlCodecRegistry.GetDynamicCodec(args[1], tags.ForSubtarget(RAT.DictionaryValue));
			}
			catch (Exception e) { throw new Exception("Can't register codec for dictionary '" + dicttype + "'", e); }

			XmlCodec codec = new XmlCodec
			{
				Writer = new XmlSerializer((value, writer) =>
				{
					IDictionary dictionary = (IDictionary)value;
					// A null dictionary writes size 0 and reads back empty.
					int count = (dictionary == null ? 0 : dictionary.Count);
					writer.WriteStartElement("pairs");
					writer.WriteAttributeString("size", count.ToString());

					if (count > 0)
					{
						var enumerator = dictionary.GetEnumerator();
						while (enumerator.MoveNext())
						{
							// Each pair becomes a key element and a value element, both directly
							// under pairs, so the children alternate key, value, key, value.
							var pair = enumerator.Entry;

							writer.WriteStartElement("key");
							keycodec.Writer(pair.Key, writer);
							writer.WriteFullEndElement();

							writer.WriteStartElement("value");
							valuecodec.Writer(pair.Value, writer);
							writer.WriteFullEndElement();
						}
					}

					writer.WriteFullEndElement();
				}),
				Reader = new XmlDeserializer((reader, context) =>
				{
					var count = int.Parse(reader.GetAttribute("size"));
					IDictionary dict = null;

					// Enum keys get the comparer from EnumEqualityComparer; both branches pass
					// count as the capacity argument.
					if (args[0].IsEnum)
					{
						//better that way, otherwise the runtineinitializeonload may reject them...
						dict = (IDictionary) Activator.CreateInstance(dicttype, count, EnumEqualityComparer.Get(args[0]));
					}
					else
					{
						dict = (IDictionary)Activator.CreateInstance(dicttype, count);
					}

					reader.ReadStartElement("pairs");
					for (int i = 0; i < count; i++)
					{
						reader.ReadStartElement("key");
						var key = keycodec.Reader(reader, context);
						reader.ReadEndElement();

						reader.ReadStartElement("value");
						object value;
						// Only the value read is pushed on the graph; the key is read earlier
						// without a scope and is needed to name the slot.
						using (context.Graph.PushDictionaryValue(dict, key))
						{
							value = valuecodec.Reader(reader, context);
						}

						// This uses indexer assignment, so a repeated key in the XML overwrites
						// the earlier value instead of throwing.
						dict[key] = value;
						reader.ReadEndElement();
					}

					reader.ReadEndElement();
					return dict;
				}),
			};

			return codec;
		}

		public static XmlCodec GenerateEnumCodec(Type enumtype)
		{
			// Values and names come from Enum.GetValues and GetNames in matching order and are
			// converted to int once; a value outside the Int32 range makes Convert.ToInt32 throw.
			var values = Enum.GetValues(enumtype);
			var ivalues = new int[values.Length];
			var names = Enum.GetNames(enumtype);

			for (int i = 0; i < ivalues.Length; i++)
				ivalues[i] = Convert.ToInt32(values.GetValue(i));

			if (!enumtype.HasAttribute<FlagsAttribute>(false))
			{
				return new XmlCodec
				{
					Writer = new XmlSerializer((value, writer) =>
					{
						// When several names share a value, the first name not starting with an
						// underscore wins, and an underscore name is used only if no other name
						// matches. With _Old = 1 and New = 1, writing 1 emits New.
						var ival = Convert.ToInt32(value);

						// even if we have multiple values with the same name in the ival array, the first one is written...
						int unspecialName = -1;

						for (int i = 0; i < ivalues.Length; i++)
						{
							if (ivalues[i] == ival)
							{
								if (names[i][0] == '_')
									unspecialName = i;
								else
								{
									writer.WriteValue(names[i]);
									return;
								}
							}
						}

						if (unspecialName >= 0)
						{
							writer.WriteValue(names[unspecialName]);
							return;
						}

						// A value with no named member, such as an undeclared cast, throws instead
						// of being written as a number.
						throw new Exception("unrecognized enum value: " + ival + " of type " + enumtype.Name);
					}),
					Reader = new XmlDeserializer((reader, context) =>
					{
						// Matching is by exact, case-sensitive name, and the boxed enum value is
						// returned.
						var name = reader.ReadContentAsString();

						for (int i = 0; i < ivalues.Length; i++)
							if (names[i].Equals(name))
								return values.GetValue(i);

						throw new Exception("unrecognized enum value: " + name + " of type " + enumtype.Name);
					}),
				};
			}
			else
			{
				return new XmlCodec
				{
					Writer = new XmlSerializer((value, writer) =>
					{
						var ival = Convert.ToInt32(value);
						// Zero is written as empty text; the reader splits that into no names and
						// returns 0.
						if (ival == 0)
						{
							writer.WriteValue(string.Empty);
							return;
						}

						bool space = false;
						// Every member whose bits are all set in the value is written, including
						// combined members and any member whose value is zero. With A=1, B=2,
						// AB=3, the value 3 writes A B AB. Bits that no member covers are dropped.
						for (int i = 0; i < ivalues.Length; i++)
							if ((ival & ivalues[i]) == ivalues[i])
							{
								 if (space)
									writer.WriteWhitespace(" ");
								 writer.WriteValue(names[i]);
								 space = true;
							}
					}),
					Reader = new XmlDeserializer((reader, context) =>
					{
						var name = reader.ReadContentAsString();
						// Names are split on spaces and ORed together, so redundant names such as
						// A B AB still give 3.
						var splt = name.Split(splits, StringSplitOptions.RemoveEmptyEntries);

						int z = 0;
						for (int _i = 0; _i < splt.Length; _i++)
						{
							var _name = splt[_i];

							bool found = false;
							for (int i = 0; i < ivalues.Length && !found; i++)
							{
								if (_name.Equals(names[i]))
								{
									z |= ivalues[i];
									found = true;
								}
							}

							if (!found)
								throw new Exception("unrecognized enum value: " + _name + " of type " + enumtype.Name);
						}

						return Enum.ToObject(enumtype, z);
					}),
				};
			}
		}

		static char[] splits = new char[] {' '};


		/// <summary>
		/// Only types for which DataVersionAttribute.VersionOf returns non-null get a codec. On
		/// false, codec is left as default with null delegates.
		/// </summary>
		public static bool GenerateVersionedCodec(Type type, out XmlCodec codec)
		{
			if (DataVersionAttribute.VersionOf(type) != null)
			{
				var versioned = new XmlVersionedSerializerBuilder(type);
				var gen = versioned.Build();
				codec = new XmlCodec
				{
					Writer = new XmlSerializer(gen.Serialize),
					Reader = new XmlDeserializer(gen.Deserialize),
				};

				return true;
			}

			codec = default(XmlCodec);
			return false;
		}
	}
}
