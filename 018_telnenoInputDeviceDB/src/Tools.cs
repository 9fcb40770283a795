/*
 * Converts objects to and from JSON with Newtonsoft.Json, and normalizes a JSON string by passing
 * it through a typed object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace telneno.InputDeviceDB {
	public static class Tools
	{
		public static T JsonToObject<T>( string sValue )
		{             
			return JsonConvert.DeserializeObject<T>(sValue);
		}
		public static string ObjectToJson<T>( T oValue, Formatting oFormatting = Formatting.None )
		{ 
			// Property names come out in camelCase, so Name is written as name.
			return JsonConvert.SerializeObject(oValue, new JsonSerializerSettings{ Formatting = oFormatting, ContractResolver = new DefaultContractResolver{ NamingStrategy = new CamelCaseNamingStrategy() } });
		}
		public static string JsonFormating<T>(string sValue)
		{
			// The round trip gives compact camelCase JSON and drops properties that T does not
			// have.
			return ObjectToJson<T>( JsonToObject<T>( sValue ), Formatting.None );
		}	
	}
}
