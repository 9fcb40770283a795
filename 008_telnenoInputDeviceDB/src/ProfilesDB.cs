/*
 * Converts objects to and from JSON with Newtonsoft.Json, writing camelCase names, and rewrites
 * JSON text by reading it into a type and writing it back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace telneno.InputDeviceDB
{
    public static class Tools
    {
        public static T JsonToObject<T>(string sValue)
        {
            return JsonConvert.DeserializeObject<T>(sValue);
        }

        /// <summary>
        /// Extension method; a property such as ProfileType is written as profileType.
        /// </summary>
        public static string ObjectToJson<T>(this T oValue, Formatting oFormatting = Formatting.None)
        {
            return JsonConvert.SerializeObject(oValue, new JsonSerializerSettings
            {
                Formatting = oFormatting,
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            });
        }

        /// <summary>
        /// Load Source , Formating and return it
        /// </summary>
        public static string JsonFormating<T>(this string sValue)
        {
            T oData = JsonToObject<T>(sValue); /// Format!
            // Uses the default Formatting.None, so the result is compact, and any data T does not
            // map is dropped.
            return ObjectToJson(oData);
        }
    }



    public enum eProfileType
    { 
        /// <summary>
        /// Later members count up from here: Template is 1, Tutorial 2, Test 3.
        /// </summary>
        Custom = 0,
        Template,
        Tutorial,
        Test
    }
}
