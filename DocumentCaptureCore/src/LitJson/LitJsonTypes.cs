/*
 * Shared LitJson types: writer-context conditions, exporter and importer delegates, member
 * metadata and wrapper factories.
 */
namespace LitJson
{
	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
	internal delegate void ExporterFunc(object obj, JsonWriter writer);
	public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
	internal delegate object ImporterFunc(object input);
	public delegate TValue ImporterFunc<TJson, TValue>(TJson input);
	/// <summary>
	/// IsField marks whether Info describes a field, and Type holds that member's type.
	/// </summary>
	internal struct PropertyMetadata
	{
		public System.Reflection.MemberInfo Info;
		public bool IsField;
		public System.Type Type;
	}
	public delegate IJsonWrapper WrapperFactory();
}
