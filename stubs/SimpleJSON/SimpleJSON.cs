// Small replacement for the SimpleJSON library: JSON.Parse and the node members that src/ calls.
// The parsing itself is done by System.Text.Json; a missing key reads as 0.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		readonly JsonElement? element;

		internal JSONNode(JsonElement? element) { this.element = element; }

		public JSONNode this[string key]
		{
			get
			{
				JsonElement value;
				if (element.HasValue && element.Value.ValueKind == JsonValueKind.Object && element.Value.TryGetProperty(key, out value))
					return new JSONNode(value);
				return new JSONNode(null);
			}
		}

		double AsDouble
		{
			get
			{
				if (!element.HasValue) return 0;
				JsonElement e = element.Value;
				double d;
				switch (e.ValueKind)
				{
					case JsonValueKind.Number: return e.GetDouble();
					case JsonValueKind.String: return double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
					case JsonValueKind.True: return 1;
					default: return 0;
				}
			}
		}

		public float AsFloat { get { return (float)AsDouble; } }
		public int AsInt { get { return (int)AsDouble; } }
	}

	public static class JSON
	{
		/// <summary>Throws on text that is not JSON.</summary>
		public static JSONNode Parse(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				return new JSONNode(doc.RootElement.Clone());
		}
	}
}
