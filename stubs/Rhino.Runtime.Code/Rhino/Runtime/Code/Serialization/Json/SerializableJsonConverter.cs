// Stand-in for the host scripting core (Rhino.Runtime.Code): lets JsonStream read and write the objects that serialize themselves (ISerializable).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Serialization.Json;

sealed class SerializableJsonConverter : JsonConverterFactory
{
  // An abstract type (an interface) is read and written by the serializer of it (IDataSerializer<T>) its [DataSerializer] names.
  public override bool CanConvert(Type typeToConvert) => typeof(ISerializable).IsAssignableFrom(typeToConvert)
    && (!typeToConvert.IsAbstract || typeof(IDataSerializer<>).MakeGenericType(typeToConvert).IsAssignableFrom(GetSerializerType(typeToConvert)));

  static Type GetSerializerType(Type type)
    => System.Reflection.CustomAttributeExtensions.GetCustomAttribute<DataSerializerAttribute>(type, true)?.SerializerType;

  public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    => (JsonConverter)Activator.CreateInstance(typeof(Converter<>).MakeGenericType(typeToConvert));

  sealed class Converter<T> : JsonConverter<T> where T : ISerializable
  {
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
      using var document = JsonDocument.ParseValue(ref reader);
      return JsonStreamReader.Create<T>(document.RootElement);
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
      => new JsonStreamWriter(writer).WriteObject(value);
  }
}
