/*
 * Holds one string key and its JsonData value, and both can be changed after construction.
 */
namespace LitJson
{
	public class JsonKeyValuePair
	{
		JsonData data;
		string key;

		public JsonKeyValuePair(string key, JsonData data)
		{
			this.key = key;
			this.data = data;
		}

		public JsonData Value { get { return data; } set { data = value; } }
		public string Key { get { return key; } set { key = value; } }
	}
}
