// Stand-in for the outside CookComputing.XmlRpc client: a proxy base class whose Invoke posts a methodCall
// over HTTP and maps the methodResponse back onto the wanted type (struct/array/string/int/i4/boolean/double/dateTime.iso8601/base64/nil).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace CookComputing.XmlRpc
{
    public class XmlRpcFaultException : Exception
    {
        public XmlRpcFaultException(int faultCode, string faultString) : base(faultString)
        {
            FaultCode = faultCode;
            FaultString = faultString;
        }
        public int FaultCode { get; private set; }
        public string FaultString { get; private set; }
    }

    public class XmlRpcClientProtocol
    {
        private const string DateFormat = "yyyyMMdd'T'HH':'mm':'ss";

        public string Url { get; set; }

        /// <summary>Posts one methodCall and maps the reply onto returnType.</summary>
        public object Invoke(string xmlRpcMethod, Type returnType, params object[] parameters)
        {
            var call = new XElement("methodCall", new XElement("methodName", xmlRpcMethod),
                new XElement("params", parameters.Select(p => new XElement("param", ToValue(p)))));
            var body = Encoding.UTF8.GetBytes(new XDeclaration("1.0", "utf-8", null) + call.ToString(SaveOptions.DisableFormatting));

            // Requests go out with no credentials, timeout, proxy or user agent set, where the
            // library's client protocol has properties for these and applies them to every
            // request.
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            request.ContentLength = body.Length;
            using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);

            XDocument doc;
            using (var response = request.GetResponse())
            using (var s = response.GetResponseStream())
                doc = XDocument.Load(s);

            var fault = doc.Root.Element("fault");
            if (fault != null)
            {
                var f = (Dictionary<string, object>)FromValue(fault.Element("value"), typeof(object));
                object code, text;
                f.TryGetValue("faultCode", out code);
                f.TryGetValue("faultString", out text);
                throw new XmlRpcFaultException(Convert.ToInt32(code ?? 0), Convert.ToString(text));
            }
            var value = doc.Root.Element("params")?.Element("param")?.Element("value");
            return returnType == typeof(void) || value == null ? null : FromValue(value, returnType);
        }

        private static XElement ToValue(object o)
        {
            XElement inner;
            if (o == null) inner = new XElement("nil");
            else if (o is string) inner = new XElement("string", o);
            else if (o is int || o is short || o is byte) inner = new XElement("int", o);
            else if (o is bool) inner = new XElement("boolean", (bool)o ? "1" : "0");
            else if (o is double || o is float || o is decimal) inner = new XElement("double", Convert.ToDouble(o).ToString(CultureInfo.InvariantCulture));
            else if (o is DateTime) inner = new XElement("dateTime.iso8601", ((DateTime)o).ToString(DateFormat, CultureInfo.InvariantCulture));
            else if (o is byte[]) inner = new XElement("base64", Convert.ToBase64String((byte[])o));
            else if (o is Enum) inner = new XElement("int", Convert.ToInt32(o));
            else if (o is IDictionary<string, object>)
                inner = new XElement("struct", ((IDictionary<string, object>)o).Select(kv => Member(kv.Key, kv.Value)));
            else if (o is System.Collections.IEnumerable)
                inner = new XElement("array", new XElement("data", ((System.Collections.IEnumerable)o).Cast<object>().Select(ToValue)));
            else
            {
                var ignore = MissingAction(o.GetType(), null) == MappingAction.Ignore;
                var members = new List<XElement>();
                foreach (var p in MappedMembers(o.GetType()))
                {
                    var v = p.Key.GetValue(o);
                    if (v == null && ignore) continue;
                    if (v == null) throw new InvalidOperationException("XML-RPC struct member " + p.Value + " is null");
                    members.Add(Member(p.Value, v));
                }
                inner = new XElement("struct", members);
            }
            return new XElement("value", inner);
        }

        private static XElement Member(string name, object value)
        {
            return new XElement("member", new XElement("name", name), ToValue(value));
        }

        private static IEnumerable<KeyValuePair<PropertyInfo, string>> MappedMembers(Type t)
        {
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var attr = p.GetCustomAttribute<XmlRpcMemberAttribute>();
                yield return new KeyValuePair<PropertyInfo, string>(p, attr != null && attr.Member != null ? attr.Member : p.Name);
            }
        }

        private static MappingAction MissingAction(Type t, PropertyInfo p)
        {
            var attr = (p != null ? p.GetCustomAttribute<XmlRpcMissingMappingAttribute>() : null) ?? t.GetCustomAttribute<XmlRpcMissingMappingAttribute>(true);
            return attr != null ? attr.Action : MappingAction.Error;
        }

        private static object FromValue(XElement value, Type target)
        {
            var inner = value.Elements().FirstOrDefault();
            var kind = inner == null ? "string" : inner.Name.LocalName;
            var text = inner == null ? value.Value : inner.Value;
            var nullable = Nullable.GetUnderlyingType(target);
            if (nullable != null) target = nullable;

            switch (kind)
            {
                case "nil": return null;
                case "struct":
                    var members = inner.Elements("member").ToDictionary(m => m.Element("name").Value, m => m.Element("value"));
                    if (target == typeof(object) || typeof(IDictionary<string, object>).IsAssignableFrom(target))
                        return members.ToDictionary(m => m.Key, m => FromValue(m.Value, typeof(object)));
                    var result = Activator.CreateInstance(target);
                    foreach (var p in MappedMembers(target).Where(p => p.Key.CanWrite))
                    {
                        XElement v;
                        if (members.TryGetValue(p.Value, out v)) p.Key.SetValue(result, FromValue(v, p.Key.PropertyType));
                        else if (MissingAction(target, p.Key) == MappingAction.Error)
                            throw new InvalidOperationException("XML-RPC response struct has no member " + p.Value);
                    }
                    return result;
                case "array":
                    var items = inner.Element("data")?.Elements("value").ToArray() ?? new XElement[0];
                    var elementType = target.IsArray ? target.GetElementType() : typeof(object);
                    var array = Array.CreateInstance(elementType, items.Length);
                    for (var i = 0; i < items.Length; i++) array.SetValue(FromValue(items[i], elementType), i);
                    return array;
                case "base64": return Convert.FromBase64String(text);
                case "dateTime.iso8601":
                    var date = DateTime.ParseExact(text.Trim(), new[] { DateFormat, "yyyyMMdd'T'HH':'mm':'ss'Z'", "yyyy-MM-dd'T'HH':'mm':'ss", "yyyy-MM-dd'T'HH':'mm':'ssZ", "yyyyMMdd'T'HHmmss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                    return target == typeof(string) ? (object)text : date;
                case "boolean":
                    var b = text.Trim() == "1" || text.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                    return target == typeof(string) ? (object)text : b;
                default:
                    if (target == typeof(object))
                        return kind == "int" || kind == "i4" ? int.Parse(text, CultureInfo.InvariantCulture)
                            : kind == "double" ? double.Parse(text, CultureInfo.InvariantCulture) : (object)text;
                    if (target.IsEnum) return Enum.ToObject(target, int.Parse(text, CultureInfo.InvariantCulture));
                    if (target == typeof(bool)) return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                    if (target == typeof(string)) return text;
                    return string.IsNullOrEmpty(text) && target.IsValueType ? Activator.CreateInstance(target)
                        : Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
        }
    }
}
