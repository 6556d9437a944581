/*
 * Turns JSON text into nested ExpandoObjects and writes them back out as text. ToExpando parses
 * with JavaScriptSerializer into dictionaries, and Expando rebuilds them recursively so that
 * nested objects become ExpandoObjects and arrays become lists of ExpandoObjects. ToJson walks
 * that same shape back into JSON, while Flatten serializes each top-level value with Json.NET and
 * leaves the keys unquoted.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Collections;
using System.Text;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

// A bunch of expando object helper functions 

namespace ExpandoExtensions {
   public static class ExpandoFunctions {

     public static ExpandoObject ToExpando(this string json)  {
         // A null or empty string yields null, not an empty object.
         ExpandoObject result = null;

         if (!string.IsNullOrEmpty(json)) {
             var ser = new JavaScriptSerializer();
             var dict = ser.Deserialize<IDictionary<string, object>>(json);
             result = dict.Expando();
         }

       return result;
     }

     public static ExpandoObject Expando(this IDictionary<string, object> dictionary) {
        dynamic result = new ExpandoObject();
        var dict = result as IDictionary<string, object>;
		
        foreach (var item in dictionary) {
           bool processed = false;
           // Nested objects are converted recursively, so every depth ends up as ExpandoObject.
           if (item.Value is IDictionary<string, object>) {
              dict.Add(item.Key, ((IDictionary<string, object>)item.Value).Expando());
              processed = true;
           } else if (item.Value is ICollection) {
              var list = new List<object>();
              // Non-object elements are wrapped, so [1,2] becomes a list of two objects,
              // {Unknown:1} and {Unknown:2}.
              foreach (var o in (ICollection)item.Value)
                 if (o is IDictionary<string, object>)
                    list.Add(((IDictionary<string, object>)o).Expando());
                 else 
                    list.Add ((new Dictionary<string, object>() { { "Unknown", o } }).Expando());
              // An empty array adds nothing here and falls through to the raw add below, keeping
              // its original value.
              if (list.Count > 0) {
                 dict.Add(item.Key, list);
                 processed = true;
              }  
           }
           if (!processed) 
              dict.Add(item);
        }
        return result;
     }

     public static string ToJson(this ExpandoObject expando)  {
         var ser = new JavaScriptSerializer();
         var sb = new StringBuilder();

		 List<string> outStrList = new List<string>();

         var dict = expando as IDictionary<string, object>;
         sb.Append("{");

         foreach (var kvp in dict)
         {
            // Keys are placed between quotes as they are, and values are handled by shape:
            // ExpandoObject recurses, List<object> becomes a bracketed array, and anything else
            // goes to the serializer. For example, {a:1,b:{c:2}} gives {"a": 1,"b": {"c": 2}}.
            if (kvp.Value is ExpandoObject)  {
				outStrList.Add(string.Format("\"{0}\": {1}", kvp.Key, ToJson((ExpandoObject)kvp.Value)));
            } else if (kvp.Value is List<object>)  {
				outStrList.Add(string.Format("\"{0}\": [{1}]", kvp.Key, string.Join(",", ((List<object>)kvp.Value).ConvertAll(o => o is ExpandoObject ? ToJson((ExpandoObject)o) : ser.Serialize(o)))));
            } else {
				outStrList.Add(string.Format("\"{0}\": {1}", kvp.Key, ser.Serialize(kvp.Value)));
            }
         }
		 sb.Append(string.Join(",", outStrList.ToArray()));
         sb.Append("}");
         return sb.ToString();
        }

     public static string Flatten(this ExpandoObject expando) {
         var sb = new StringBuilder();
		 List<string> outStr = new List<string>();
         var dict = expando as IDictionary<string, object>;
         sb.Append("{");
         foreach (var kvp in dict) {
	         // Keys are not quoted, so {"a":1} becomes {a: 1}, and nested values are serialized
	         // whole by Json.NET.
	         outStr.Add(string.Format("{0}: {1}", kvp.Key, JsonConvert.SerializeObject(kvp.Value)));
         }
		 sb.Append(string.Join(",", outStr.ToArray()));
         sb.Append("}");
         return sb.ToString();
     }

   }
}
