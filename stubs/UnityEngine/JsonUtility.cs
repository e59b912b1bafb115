// Stand-in for the engine's JsonUtility: not the engine. Newtonsoft.Json with the engine's rules: the fields that
// the engine serializes (public, or private with [SerializeField]; not static, readonly or [NonSerialized]) and
// never properties; primitives, enums (as numbers), strings, [Serializable] classes and structs, and arrays and
// List<T> of them. On writing, a null string is "", a null array or list [] and a null class an empty one. Fields
// holding engine objects are left out (the stand-in has no instance IDs to write).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings {
			ContractResolver = new FieldResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		/// <summary>Null gives ""; engine objects other than MonoBehaviour and ScriptableObject are refused.</summary>
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			if (obj is Object && !(obj is MonoBehaviour) && !(obj is ScriptableObject)) throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
			var text = new StringWriter(CultureInfo.InvariantCulture);
			using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 }) {
				JsonSerializer.Create(s_Settings).Serialize(writer, obj);
			}
			return text.ToString();
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		/// <summary>Null or "" gives null; engine objects and abstract types cannot be made from JSON.</summary>
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (type.IsAbstract || type.IsSubclassOf(typeof(Object))) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			return JsonConvert.DeserializeObject(json, type, s_Settings);
		}

		/// <summary>Sets the fields named in json; the others keep their values.</summary>
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
		}

		sealed class FieldResolver : DefaultContractResolver
		{
			/// <summary>Base class fields first, as the engine writes them.</summary>
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var types = new Stack<Type>();
				for (var t = objectType; t != null && t != typeof(object); t = t.BaseType) types.Push(t);
				var fields = new List<MemberInfo>();
				foreach (var t in types) {
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized && IsSerialized(f.FieldType)) fields.Add(f);
					}
				}
				return fields;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				property.ValueProvider = new NotNull(property.ValueProvider, ((FieldInfo)member).FieldType);
				return property;
			}

			static bool IsList(Type type)
			{
				return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
			}

			static bool IsSerialized(Type type)
			{
				Type item = type.IsArray ? type.GetElementType() : IsList(type) ? type.GetGenericArguments()[0] : null;
				if (item != null) return (!type.IsArray || type.GetArrayRank() == 1) && !item.IsArray && !IsList(item) && IsSerialized(item);
				return type.IsPrimitive || type.IsEnum || type == typeof(string)
					|| (type.IsSerializable && !type.IsAbstract && !type.IsGenericType && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type));
			}
		}

		/// <summary>Writes a null field as the engine does: "" for a string, an empty array or list, an empty object.</summary>
		sealed class NotNull : IValueProvider
		{
			readonly IValueProvider m_Inner;
			readonly Type m_Type;

			public NotNull(IValueProvider inner, Type type)
			{
				m_Inner = inner;
				m_Type = type;
			}

			public object GetValue(object target)
			{
				var value = m_Inner.GetValue(target);
				if (value != null) return value;
				if (m_Type == typeof(string)) return "";
				if (m_Type.IsArray) return Array.CreateInstance(m_Type.GetElementType(), 0);
				return Activator.CreateInstance(m_Type, true);
			}

			public void SetValue(object target, object value)
			{
				m_Inner.SetValue(target, value);
			}
		}
	}
}
