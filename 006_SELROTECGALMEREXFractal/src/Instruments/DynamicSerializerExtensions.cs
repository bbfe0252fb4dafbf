/*
 * Converts dictionaries of string keys and object values to and from an XML string made of
 * DynamicSerializer records, which hold a key, a short type name and a text value. Serialize skips
 * null values, turns each remaining pair into a record with ToDynamicSerializer, and writes the
 * array through one shared XmlSerializer. Deserialize reads that array back and rebuilds each pair
 * with ToKeyValuePair, which parses the text by type name using the invariant culture. Float
 * arrays and read-only string collections are stored as tab-joined text. A value whose type is
 * unknown or whose text fails to parse comes back as its raw string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public static class DynamicSerializerExtensions
    {
        /// <summary>
        /// The invariant culture makes numbers round-trip on any machine locale, so 2/3 as a double
        /// is written and read with '.' as the decimal separator.
        /// </summary>
        private static readonly CultureInfo CultureInfo = CultureInfo.InvariantCulture;
        /// <summary>
        /// One serializer serves both directions, and its root is the record array.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DynamicSerializer[]));

        public static string Serialize(this IReadOnlyDictionary<string, object> dictionary)
        {
            var serializables = new List<DynamicSerializer>();
            foreach (var keyValuePair in dictionary)
            {
                // ToDynamicSerializer calls GetType on the value and cannot take null, so a null
                // entry is left out here and is simply absent after a round trip.
                if (keyValuePair.Value == null)
                    continue;
                serializables.Add(keyValuePair.ToDynamicSerializer());
            }
            return Serialize(serializables.ToArray());
        }

        public static string Serialize(this IDictionary<string, object> dictionary)
        {
            var serializables = new List<DynamicSerializer>();
            foreach (var keyValuePair in dictionary)
            {
                if (keyValuePair.Value == null)
                    continue;
                serializables.Add(keyValuePair.ToDynamicSerializer());
            }
            return Serialize(serializables.ToArray());
        }

        public static IReadOnlyDictionary<string, object> Deserialize(this string serialized)
        {
            var result = new Dictionary<string, object>();

            // Null or empty input yields an empty read-only dictionary instead of reaching the XML
            // parser.
            if (string.IsNullOrEmpty(serialized))
                return new Helper.ReadOnlyDictionary<string, object>(result);

            var serializables = Serializer.Deserialize(new StringReader(serialized)) as DynamicSerializer[];
            if (serializables == null || !serializables.Any())
                return new Helper.ReadOnlyDictionary<string, object>(result);

            foreach (var serializable in serializables)
            {
                var keyValuePair = serializable.ToKeyValuePair();
                // Add throws if the serialized text holds the same key twice.
                result.Add(keyValuePair.Key, keyValuePair.Value);
            }

            return new Helper.ReadOnlyDictionary<string, object>(result);
        }

        public static KeyValuePair<string, object> ToKeyValuePair(this DynamicSerializer dynamicSerializer)
        {
            var key = dynamicSerializer.K;
            var type = dynamicSerializer.T;
            var serializedValue = dynamicSerializer.V;

            try
            {
                // The cases match the short names that ToDynamicSerializer takes from
                // GetType().Name, so any other type, such as Int64, falls to the default case.
                switch (type)
                {
                    case "Boolean":
                        var boolean = Convert.ToBoolean(serializedValue, CultureInfo);
                        return new KeyValuePair<string, object>(key, boolean);
                    case "Byte":
                        var byteValue = Convert.ToByte(serializedValue, CultureInfo);
                        return new KeyValuePair<string, object>(key, byteValue);
                    case "Int32":
                        var int32Value = Convert.ToInt32(serializedValue, CultureInfo);
                        return new KeyValuePair<string, object>(key, int32Value);
                    case "Double":
                        var doubleValue = Convert.ToDouble(serializedValue, CultureInfo);
                        return new KeyValuePair<string, object>(key, doubleValue);
                    case "Single":
                        var singleValue = Convert.ToSingle(serializedValue, CultureInfo);
                        return new KeyValuePair<string, object>(key, singleValue);
                    case "Decimal":
                        var decimalValue = Convert.ToDecimal(serializedValue, CultureInfo);
                        return new KeyValuePair<string, object>(key, decimalValue);
                    case "String":
                        var stringValue = Convert.ToString(serializedValue, CultureInfo);
                        return new KeyValuePair<string, object>(key, stringValue);
                    case "Single[]":
                        // An empty value splits into one empty element, and Convert.ToSingle
                        // throws on that, so the catch below returns the raw string rather than a
                        // float array.
                        var serializedValuesArray = serializedValue.Split('\t');
                        var floatArray = new float[serializedValuesArray.Length];
                        for (var index = 0; index < serializedValuesArray.Length; index++)
                        {
                            floatArray[index] = Convert.ToSingle(serializedValuesArray[index], CultureInfo);
                        }
                        return new KeyValuePair<string, object>(key, floatArray);
                    // "ReadOnlyCollection`1" is the name of every ReadOnlyCollection<T>, and the
                    // elements are always rebuilt as strings.
                    case "ReadOnlyCollection`1":
                        var readOnlyCollection = new ReadOnlyCollection<string>(serializedValue.Split('\t'));
                        return new KeyValuePair<string, object>(key, readOnlyCollection);
                    // An unsupported type is logged, and the stored text is kept as a string
                    // value.
                    default:
                        Trace.WriteLine("Could not convert key '" + key + "' with value '" + serializedValue + "' because type '" + type + "' is not supported");
                        return new KeyValuePair<string, object>(key, serializedValue);
                }
            }
            catch (Exception ex)
            {
                // Parse failures such as "abc" for Int32, or "300" for Byte (which overflows), are
                // logged, and the caller gets the string instead of a number.
                Trace.WriteLine("Could not convert key '" + key + "' with value '" + serializedValue + "' to type '" + type + "': " + ex.Message);
                return new KeyValuePair<string, object>(key, serializedValue);
            }
        }

        public static DynamicSerializer ToDynamicSerializer(this KeyValuePair<string, object> keyValuePair)
        {
            var name = keyValuePair.Key;
            string serializedValue;
            // Float arrays are tested first, then string collections, and everything else goes to
            // dynamic ToString. An element that contains a tab comes back as two elements.
            var floatArray = keyValuePair.Value as float[];
            if (floatArray != null)
            {
                serializedValue = string.Join("\t", floatArray.Select(f => f.ToString(CultureInfo)));
            }
            else
            {
                var readOnlyCollection = keyValuePair.Value as ReadOnlyCollection<string>;
                if (readOnlyCollection != null)
                {
                    serializedValue = string.Join("\t", readOnlyCollection.Select(f => f.ToString(CultureInfo)));
                }
                else
                {
                    // The dynamic call binds at runtime to the value's ToString(IFormatProvider)
                    // overload. A type without that overload throws a binder exception.
                    serializedValue = ((dynamic)keyValuePair.Value).ToString(CultureInfo);
                }
            }
            // The short name, for example "Int32", "Single[]" or "ReadOnlyCollection`1", is what
            // the switch in ToKeyValuePair matches.
            var type = keyValuePair.Value.GetType().Name;

            return new DynamicSerializer(name, type, serializedValue);
        }

        public static IDictionary<string, object> GetTestDictionary()
        {
            // The dictionary holds one value for each type that ToKeyValuePair handles.
            var dictionary = new Dictionary<string, object> {{"anInt", 1}, {"aDouble", 2d/3d}, {"aFloat", 2f/3f}, {"aDecimal", 2.0m/3.0m}, {"aString", "This is a string"}, {"aBool", true}, {"aByte", (byte) 1}};
            var floatsArray = new[] {1.0f, 2.0f};
            dictionary.Add("aFloatArray", floatsArray);
            var readOnlyCollection = new ReadOnlyCollection<string>(new[] { "A", "B" });
            dictionary.Add("aCollection", readOnlyCollection);
            return dictionary;
        }

        private static string Serialize(this DynamicSerializer[] array)
        {
            var builder = new StringBuilder();
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the xsi and xsd declarations
            // from being written on the root element.
            namespaces.Add("", "");
            // Because StringWriter reports UTF-16, the XML declaration names that encoding.
            Serializer.Serialize(new StringWriter(builder), array, namespaces);
            return builder.ToString();
        }
    }
}
