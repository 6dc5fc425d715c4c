// Stand-in for the host's SDK: project content, the saved form of components ([Saved] members), as JSON text.
using System;
using System.Linq;
using System.Reflection;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cognex.Designer.Core.Internal.Serialization
{
    public static class ProjectContentFactories
    {
        internal static string TypeId(Type type) => type.FullName + ", " + type.Assembly.GetName().Name;

        /// <summary>The saved form of a component: what its Export gives, else its name and [Saved] members.</summary>
        public static ProjectContent ToContent(IProjectComponent component, ExportContext context, bool includeChildren)
        {
            return component is IExportable exportable ? exportable.Export(context ?? new ExportContext()) : SavedContent(component);
        }

        public static ProjectContent SavedContent(object component)
        {
            var content = new ProjectContent { ContentTypeId = TypeId(component.GetType()) };
            if (component is IProjectComponent named)
                content.Content["Name"] = named.Name;
            if (component is IBlock block)
            {
                content.Content["OffsetX"] = block.OffsetX;
                content.Content["OffsetY"] = block.OffsetY;
            }
            foreach (var property in SavedProperties(component.GetType()))
                content.Content[property.Name] = property.GetValue(component);
            return content;
        }

        /// <summary>Builds the component that the content was made from and gives it back its saved values.</summary>
        public static IProjectComponent CreateInstance(ProjectContent content)
        {
            var type = Type.GetType(content.ContentTypeId, true);
            if (type == typeof(SequenceLink))
                return (IProjectComponent)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { content }, null);
            var instance = HostApplication.Create(type);
            foreach (var pair in content.Content)
            {
                var property = pair.Key == "Name" || pair.Key == "OffsetX" || pair.Key == "OffsetY"
                    ? type.GetProperty(pair.Key)
                    : SavedProperties(type).FirstOrDefault(p => p.Name == pair.Key);
                property?.SetValue(instance, ConvertTo(pair.Value, property.PropertyType));
            }
            return (IProjectComponent)instance;
        }

        private static PropertyInfo[] SavedProperties(Type type) =>
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && Attribute.IsDefined(p, typeof(SavedAttribute), true))
                .ToArray();

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            return JToken.FromObject(value).ToObject(type);
        }
    }

    public static class ObjectSerialization
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
        };

        public static string Serialize(object value) => JsonConvert.SerializeObject(value, Settings);

        public static T Deserialize<T>(string text) => JsonConvert.DeserializeObject<T>(text, Settings);
    }
}
