/*
 * Extension methods serialize any object to a JSON string with JavaScriptSerializer; the second
 * overload also limits nesting depth through RecursionLimit.
 */
using System.Web.Script.Serialization;

namespace jsonopc
{
    public static class json
    {
        public static string ToJson(this object obj)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);
        }

        public static string ToJson(this object obj, int recursionDepth)
        {
            var serializer = new JavaScriptSerializer();
            serializer.RecursionLimit = recursionDepth;
            return serializer.Serialize(obj);
        }
    }
}
