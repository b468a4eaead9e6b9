using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using ylands.ValueHolderExt;

namespace ylands.persistence
{
	/// <summary>
	/// Builds the XML codec of a class or struct from its auto-serialized fields (PersistenceUtil): each field is
	/// an element named after it that holds what the field's codec writes. Reading takes the fields in any order and
	/// also under their FieldNameAlias names; a missing field keeps the value a new instance has, and an unknown one
	/// is skipped with a warning, so definitions written by older or newer versions of a class still load.
	/// </summary>
	public class XmlVersionedSerializerBuilder
	{
		/// <summary>
		/// What PostDeserialize is given: the object just read and the read's context.
		/// </summary>
		public class PostDeserializeContext
		{
			public object Instance;
			public Context Context;
		}

		/// <summary>
		/// Called after an object's fields are read.
		/// </summary>
		public Action<PostDeserializeContext> PostDeserialize;

		/// <summary>
		/// What CustomDeserializer is given: the reader at the first element that is not a field, the read's
		/// context and the object read so far. Instance may be replaced: the codec returns what it holds then.
		/// </summary>
		public class CustomDeserializeContext
		{
			public XmlReader Reader;
			public Context xmlContext;
			public object Instance;
		}

		/// <summary>
		/// Writes what the fields do not hold, after them: the object, the writer and the codec.
		/// </summary>
		public Action<object, XmlWriter, Serializer> CustomSerializer;

		/// <summary>
		/// Reads what CustomSerializer wrote; the elements after the fields are left to it.
		/// </summary>
		public Action<CustomDeserializeContext> CustomDeserializer;

		/// <summary>
		/// The fields written and read; when left null, every auto-serialized field of the type.
		/// </summary>
		public FieldInfo[] SerializedFields;

		readonly Type _type;

		public XmlVersionedSerializerBuilder(Type type)
		{
			_type = type;
		}

		public Serializer Build()
		{
			return new Serializer(_type, SerializedFields, PostDeserialize, CustomSerializer, CustomDeserializer);
		}

		/// <summary>
		/// The built codec. The fields' codecs are looked up on first use, so a type may contain itself.
		/// </summary>
		public class Serializer
		{
			readonly Type _type;
			readonly Action<PostDeserializeContext> _postDeserialize;
			readonly Action<object, XmlWriter, Serializer> _customSerializer;
			readonly Action<CustomDeserializeContext> _customDeserializer;
			readonly FieldInfo[] _fields;
			readonly Dictionary<string, int> _fieldByName = new Dictionary<string, int>();
			XmlCodec[] _codecs;

			internal Serializer(Type type, FieldInfo[] fields, Action<PostDeserializeContext> postDeserialize,
				Action<object, XmlWriter, Serializer> customSerializer, Action<CustomDeserializeContext> customDeserializer)
			{
				_type = type;
				_postDeserialize = postDeserialize;
				_customSerializer = customSerializer;
				_customDeserializer = customDeserializer;
				_fields = fields ?? PersistenceUtil.GetAutoSerializedFields(type);
				for (int i = 0; i < _fields.Length; i++)
				{
					_fieldByName[_fields[i].Name] = i;
					var alias = _fields[i].GetAttribute<FieldNameAliasAttribute>();
					if (alias != null)
						_fieldByName[alias.Name] = i;
				}
			}

			XmlCodec[] Codecs
			{
				get
				{
					if (_codecs == null)
					{
						var codecs = new XmlCodec[_fields.Length];
						for (int i = 0; i < _fields.Length; i++)
							codecs[i] = XmlCodecRegistry.GetCodec(_fields[i]);
						_codecs = codecs;
					}
					return _codecs;
				}
			}

			public void Serialize(object value, XmlWriter writer)
			{
				var codecs = Codecs;
				for (int i = 0; i < _fields.Length; i++)
				{
					writer.WriteStartElement(_fields[i].Name);
					codecs[i].Writer(_fields[i].GetValue(value), writer);
					writer.WriteFullEndElement();
				}
				if (_customSerializer != null)
					_customSerializer(value, writer, this);
			}

			public object Deserialize(XmlReader reader, Context context)
			{
				var codecs = Codecs;
				object instance = Activator.CreateInstance(_type, true);
				while (reader.NodeType == XmlNodeType.Element)
				{
					int index;
					if (!_fieldByName.TryGetValue(reader.LocalName, out index))
					{
						if (_customDeserializer != null)
							break;
						context.LogWarning("{0} has no field {1}", _type.Name, reader.LocalName);
						reader.Skip();
						continue;
					}
					if (reader.IsEmptyElement)
					{
						reader.Read();
						continue;
					}

					var field = _fields[index];
					reader.ReadStartElement();
					object fieldValue;
					using (context.Graph.PushField(instance, field))
					{
						fieldValue = codecs[index].Reader(reader, context);
					}
					field.SetValue(instance, fieldValue);
					reader.ReadEndElement();
				}

				if (_customDeserializer != null)
				{
					var custom = new CustomDeserializeContext { Reader = reader, xmlContext = context, Instance = instance };
					_customDeserializer(custom);
					instance = custom.Instance;
				}
				if (_postDeserialize != null)
					_postDeserialize(new PostDeserializeContext { Instance = instance, Context = context });
				return instance;
			}
		}
	}
}
