// Stand-in for the maker's serialization helpers (Versionable, RequiredApplicationVersion,
// SerializationVersion, TextFormatter): a small formatter that writes ISerializable objects as
// readable XML and reads them back through their deserializing constructors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Vector.CANalyzer.Serialization
{
    /// <summary>
    /// The version of a class's stream format; the formatter stores it with each object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VersionableAttribute : Attribute
    {
        public VersionableAttribute(int major, int minor, int build)
        {
            Version = new SerializationVersion(major, minor, build);
        }

        public SerializationVersion Version { get; }
    }

    /// <summary>
    /// The host version that a component needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequiredApplicationVersionAttribute : Attribute
    {
        public RequiredApplicationVersionAttribute(int version)
        {
        }
    }

    /// <summary>
    /// The stream format version that an object was written with.
    /// </summary>
    [Serializable]
    public class SerializationVersion
    {
        private readonly int mMajor;
        private readonly int mMinor;
        private readonly int mBuild;

        public SerializationVersion(int major, int minor, int build)
        {
            mMajor = major;
            mMinor = minor;
            mBuild = build;
        }

        public bool IsGreaterOrEqualTo(int major, int minor, int build)
        {
            if (mMajor != major)
            {
                return mMajor > major;
            }
            if (mMinor != minor)
            {
                return mMinor > minor;
            }
            return mBuild >= build;
        }

        public override string ToString()
        {
            return mMajor + "." + mMinor + "." + mBuild;
        }
    }

    /// <summary>
    /// Writes an object graph of ISerializable objects, lists and simple values as XML text,
    /// and reads it back.
    /// </summary>
    public class TextFormatter
    {
        private const string VersionEntry = "SerializationVersion";

        private readonly StreamingContext mContext = new StreamingContext(StreamingContextStates.File);
        private readonly List<IDeserializationCallback> mCallbacks = new List<IDeserializationCallback>();

        public void Serialize(Stream stream, object graph)
        {
            new XDocument(WriteValue("Graph", graph)).Save(stream);
        }

        /// <summary>
        /// Rebuilds the graph; every IDeserializationCallback is called once the whole graph is read.
        /// </summary>
        public object Deserialize(Stream stream)
        {
            mCallbacks.Clear();
            object graph = ReadValue(XDocument.Load(stream).Root);
            foreach (IDeserializationCallback callback in mCallbacks)
            {
                callback.OnDeserialization(this);
            }
            return graph;
        }

        private XElement WriteValue(string name, object value)
        {
            XElement element = new XElement(name);
            if (value == null)
            {
                element.SetAttributeValue("null", true);
            }
            else if (value is ISerializable serializable)
            {
                SerializationInfo info = new SerializationInfo(value.GetType(), new FormatterConverter());
                serializable.GetObjectData(info, mContext);
                element.SetAttributeValue("object", info.ObjectType.AssemblyQualifiedName);
                VersionableAttribute versionable = info.ObjectType.GetCustomAttribute<VersionableAttribute>();
                if (versionable != null)
                {
                    element.SetAttributeValue("version", versionable.Version);
                }
                foreach (SerializationEntry entry in info)
                {
                    XElement entryElement = WriteValue("Entry", entry.Value);
                    entryElement.SetAttributeValue("name", entry.Name);
                    element.Add(entryElement);
                }
            }
            else if (value is IList list && value.GetType().IsGenericType)
            {
                element.SetAttributeValue("list", value.GetType().AssemblyQualifiedName);
                foreach (object item in list)
                {
                    element.Add(WriteValue("Item", item));
                }
            }
            else
            {
                element.SetAttributeValue("type", value.GetType().FullName);
                element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return element;
        }

        private object ReadValue(XElement element)
        {
            if ((bool?)element.Attribute("null") == true)
            {
                return null;
            }
            if (element.Attribute("object") != null)
            {
                return ReadObject(element);
            }
            if (element.Attribute("list") != null)
            {
                IList list = (IList)Activator.CreateInstance(GetType(element, "list"));
                foreach (XElement item in element.Elements("Item"))
                {
                    list.Add(ReadValue(item));
                }
                return list;
            }
            return Convert.ChangeType(element.Value, GetType(element, "type"), CultureInfo.InvariantCulture);
        }

        private object ReadObject(XElement element)
        {
            Type type = GetType(element, "object");
            SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
            string version = (string)element.Attribute("version");
            if (version != null)
            {
                int[] parts = version.Split('.').Select(int.Parse).ToArray();
                info.AddValue(VersionEntry, new SerializationVersion(parts[0], parts[1], parts[2]));
            }
            foreach (XElement entry in element.Elements("Entry"))
            {
                object value = ReadValue(entry);
                info.AddValue((string)entry.Attribute("name"), value, value == null ? typeof(object) : value.GetType());
            }

            ConstructorInfo constructor = type.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new Type[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
            if (constructor == null)
            {
                throw new SerializationException("The type " + type.FullName + " has no deserializing constructor.");
            }
            object result = constructor.Invoke(new object[] { info, mContext });

            if (result is IDeserializationCallback callback)
            {
                mCallbacks.Add(callback);
            }
            if (result is IObjectReference reference)
            {
                result = reference.GetRealObject(mContext);
            }
            return result;
        }

        private static Type GetType(XElement element, string attribute)
        {
            return Type.GetType((string)element.Attribute(attribute), true);
        }
    }
}
