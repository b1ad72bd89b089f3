/*
 * JSON helpers built on DataContractJsonSerializer that turn text into a string dictionary, a list
 * of Item, or any contract type, and turn any object back into text. Each reader encodes the
 * string as UTF-8 into a MemoryStream, rewinds it to position 0, then lets the serializer read it.
 * FromJSON turns any failure into null. DataListFromJSON and ItemFromJSON let exceptions reach the
 * caller. Item holds a key and two numbers, and records in DataType which of them was set last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Zalrirel
{
    public static class DataHelpers
    {
        /// <summary>
        /// Serialized members are key, value and rawvalue. DataType carries no DataMember, so it is
        /// not written, and after reading it reflects whichever of the two setters ran last.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class Item
        {
            public decimal _Value = 0;
            public decimal _RawValue;

            public override string ToString()
            {
                // Always prints Value, whatever DataType says, e.g. "speed: 12 (Value)".
                return Key + ": " + Value + " (" + DataType + ")";
            }
            public enum DataTypes
            {
                Value = 0,
                RawValue = 1,
            }
            public DataTypes DataType
            {
                get;
                set;
            }

            [System.Runtime.Serialization.DataMember(Name = "key")]
            public string Key
            {
                get;
                set;
            }

            [System.Runtime.Serialization.DataMember(Name = "value")]
            public decimal Value
            {
                get
                {
                    return _Value;
                }
                // Assigning Value, even during deserialization, marks the item as a Value item.
                set
                {
                    _Value = value;
                    DataType = DataTypes.Value;
                }
            }

            [System.Runtime.Serialization.DataMember(Name = "rawvalue")]
            public decimal RawValue
            {
                get
                {
                    return _RawValue;
                }
                // Assigning RawValue marks the item as a RawValue item and overrides an earlier
                // Value assignment.
                set
                {
                    _RawValue = value;
                    DataType = DataTypes.RawValue;
                }
            }
        }


        /// <summary>
        /// Reads a flat JSON object such as {"a":"1"} into a dictionary. With
        /// UseSimpleDictionaryFormat the object's property names become keys, instead of the
        /// serializer's default array of Key/Value entries.
        /// </summary>
        public static Dictionary<string, string> DataListFromJSON(string json)
        {
            MemoryStream stream = new MemoryStream();

            byte[] jsonDataBytes = Encoding.UTF8.GetBytes(json);
            stream.Write(jsonDataBytes, 0, jsonDataBytes.Length);

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>), new DataContractJsonSerializerSettings()
            {
                UseSimpleDictionaryFormat = true
            });
            // Write leaves the position at the end of the stream, so without this rewind
            // ReadObject would find no data.
            stream.Position = 0;

            return (Dictionary<string, string>)serializer.ReadObject(stream);

        }

        /// <summary>
        /// Expects a JSON array of objects with key, value and/or rawvalue members.
        /// </summary>
        public static List<Item> ItemFromJSON(string json)
        {
            MemoryStream stream = new MemoryStream();

            byte[] jsonDataBytes = Encoding.UTF8.GetBytes(json);
            stream.Write(jsonDataBytes, 0, jsonDataBytes.Length);

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<Item>));
            stream.Position = 0;

            return (List<Item>)serializer.ReadObject(stream);
        }

        /// <summary>
        /// Only compares the first and last characters after trimming, so "{x}" passes and "{]"
        /// does not; the content is not parsed.
        /// </summary>
        public static Boolean IsItemJson(this string input)
        {
            input = input.Trim();
            return ((input.StartsWith("{") && input.EndsWith("}")) || //For object
                           (input.StartsWith("[") && input.EndsWith("]"))); //For array
        }

        /// <summary>
        /// The serializer is built for the runtime type of obj, not the static type, and it writes
        /// UTF-8. The StreamReader reads that back from the rewound stream.
        /// </summary>
        public static string ToJSON(this object obj)
        {
            MemoryStream stream = new MemoryStream();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            serializer.WriteObject(stream, obj);
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }
        /// <summary>
        /// Returns null for malformed text or a type the serializer rejects, so a null result
        /// cannot be told apart from a JSON null; callers cast the object to target.
        /// </summary>
        public static object FromJSON(this string json, Type target)
        {
            try
            {
                MemoryStream stream = new MemoryStream();

                byte[] jsonDataBytes = Encoding.UTF8.GetBytes(json);
                stream.Write(jsonDataBytes, 0, jsonDataBytes.Length);

                DataContractJsonSerializer serializer = new DataContractJsonSerializer(target);
                stream.Position = 0;

                return serializer.ReadObject(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

}
