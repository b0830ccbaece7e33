/*
 * Reads and writes property lists (XML or binary, detected on read) as plain .NET values: a dictionary
 * becomes Dictionary<string, object>, an array List<object>, and the leaves string, long, double,
 * bool, DateTime or byte[]. Writing takes the same kinds of values back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Claunia.PropertyList;

namespace ToolsHelper.Plist
{
    public static class PListReadWrite
    {
        /// <summary>
        /// 读取plist文件
        /// </summary>
        public static dynamic readPlist(string path)
        {
            return ToValue(PropertyListParser.Parse(File.ReadAllBytes(path)));
        }

        /// <summary>
        /// 读取plist数据
        /// </summary>
        public static dynamic readPlist(byte[] data)
        {
            return ToValue(PropertyListParser.Parse(data));
        }

        /// <summary>
        /// 转换为xml格式的plist字符串
        /// </summary>
        public static string writeXml(object value)
        {
            return ToNSObject(value).ToXmlPropertyList();
        }

        /// <summary>
        /// 保存为xml格式的plist文件
        /// </summary>
        public static void writeXml(object value, string path)
        {
            File.WriteAllText(path, writeXml(value));
        }

        /// <summary>
        /// 保存为二进制格式的plist文件
        /// </summary>
        public static void writeBinary(object value, string path)
        {
            File.WriteAllBytes(path, BinaryPropertyListWriter.WriteToArray(ToNSObject(value)));
        }

        private static object ToValue(NSObject obj)
        {
            if (obj is NSDictionary dict)
            {
                return dict.ToDictionary(kv => kv.Key, kv => ToValue(kv.Value));
            }
            if (obj is NSArray array)
            {
                return array.Select(ToValue).ToList();
            }
            if (obj is NSSet set)
            {
                return set.AllObjects().Select(ToValue).ToList();
            }
            if (obj is NSNumber number)
            {
                if (number.isBoolean())
                {
                    return number.ToBool();
                }
                if (number.isInteger())
                {
                    return number.ToLong();
                }
                return number.ToDouble();
            }
            if (obj is NSString str)
            {
                return str.Content;
            }
            if (obj is NSDate date)
            {
                return date.Date;
            }
            if (obj is NSData data)
            {
                return data.Bytes;
            }
            if (obj is UID uid)
            {
                return uid.Bytes;
            }
            return null;
        }

        private static NSObject ToNSObject(object value)
        {
            switch (value)
            {
                case NSObject ns:
                    return ns;
                case string s:
                    return new NSString(s);
                case bool b:
                    return new NSNumber(b);
                case byte[] bytes:
                    return new NSData(bytes);
                case DateTime dt:
                    return new NSDate(dt);
                case float f:
                    return new NSNumber(f);
                case double d:
                    return new NSNumber(d);
                case decimal m:
                    return new NSNumber((double)m);
                case IDictionary dictionary:
                    NSDictionary dict = new NSDictionary();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        dict.Add(entry.Key.ToString(), ToNSObject(entry.Value));
                    }
                    return dict;
                case IEnumerable list:
                    return new NSArray(list.Cast<object>().Select(ToNSObject).ToArray());
                case System.Enum e:
                    return new NSNumber(Convert.ToInt64(e));
                case IConvertible number:
                    return new NSNumber(number.ToInt64(null));
                default:
                    throw new ArgumentException("Unsupported plist value: " + value);
            }
        }
    }
}
