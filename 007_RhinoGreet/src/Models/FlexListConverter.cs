/*
 * Deserializes a JSON value that may be one element or an array of elements into a single
 * container type, using three factory methods that subclasses supply. Only reading is supported,
 * and Write throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RhinoGreet.Models
{
	// A setting that holds either a single value or an array of values.
	internal abstract class FlexListConverter<TElement, TContainer> : JsonConverter<TContainer>
	{
		protected readonly JsonValueKind m_tokenType;

		protected abstract TContainer CreateEmpty();
		protected abstract TContainer CreateSingle(TElement single);
		protected abstract TContainer CreateList(List<TElement> items);

		protected FlexListConverter(JsonValueKind tokenType)
		{
			m_tokenType = tokenType;
		}

		public override TContainer Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			try
			{
				if (reader.TokenType == JsonTokenType.StartArray)
				{
					List<TElement>? items = JsonSerializer.Deserialize<List<TElement>>(ref reader, options);
					return CreateList(items ?? new List<TElement>());
				}
				// A JSON null or any deserialization error falls through to CreateEmpty, so bad
				// input yields an empty container: "x" gives CreateSingle, ["x","y"] gives
				// CreateList, and null gives CreateEmpty.
				TElement? single = JsonSerializer.Deserialize<TElement>(ref reader, options);
				if (single is not null)
				{
					return CreateSingle(single);
				}
			}
			catch
			{
				// an unreadable value yields the empty container
			}
			return CreateEmpty();
		}

		public override void Write(Utf8JsonWriter writer, TContainer value, JsonSerializerOptions options)
		{
			throw new NotSupportedException();
		}
	}
}
