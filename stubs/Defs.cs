// Stand-in for the game's core: defs loaded from XML (the game's data, then each mod's Defs), the
// DefOf classes filled from them, logging, random numbers, mods and saving with Scribe.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;

        public override string ToString() => defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static List<T> AllDefsListForReading => defs;

        public static void Add(T def)
        {
            defs.RemoveAll(d => d.defName == def.defName);
            defs.Add(def);
        }

        public static T GetNamedSilentFail(string defName) => defs.Find(d => d.defName == defName);

        public static T GetNamed(string defName)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null) Log.Error("Could not find a " + typeof(T).Name + " named " + defName);
            return def;
        }
    }

    public static class GenTypes
    {
        /// <summary>
        /// A short name is looked up in the game, a full name in every loaded assembly.
        /// </summary>
        public static Type Get(string name) =>
            typeof(Def).Assembly.GetTypes().FirstOrDefault(t => t.Name == name)
            ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? throw new ArgumentException("No type named " + name);

        public static IEnumerable<Type> AllSubclassesNonAbstract(Type type) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).Where(t => t.IsSubclassOf(type) && !t.IsAbstract);
    }

    public static class PlayDataLoader
    {
        /// <summary>
        /// Loads every XML file under the folders in order into DefDatabase. A def with ParentName
        /// takes the elements of the def that has that Name, less those it sets itself; Abstract
        /// defs only serve as parents. Elements without a matching field (graphics, sounds) are
        /// skipped, and def references are resolved once everything is loaded.
        /// </summary>
        public static void LoadAllPlayData(params string[] folders)
        {
            var named = new Dictionary<string, XElement>();
            var resolvers = new List<Action>();
            foreach (string file in folders.SelectMany(f => Directory.GetFiles(f, "*.xml", SearchOption.AllDirectories).OrderBy(p => p)))
            {
                foreach (XElement node in XDocument.Load(file).Root.Elements())
                {
                    XElement merged = node;
                    string parent = (string)node.Attribute("ParentName");
                    if (parent != null)
                        merged = new XElement(node.Name, named[parent].Elements().Where(e => node.Element(e.Name) == null), node.Elements());
                    if ((string)node.Attribute("Name") != null) named[(string)node.Attribute("Name")] = merged;
                    if ((string)node.Attribute("Abstract") == "True") continue;
                    object def = Parse(GenTypes.Get(node.Name.LocalName), merged, resolvers);
                    typeof(DefDatabase<>).MakeGenericType(def.GetType()).GetMethod("Add").Invoke(null, new[] { def });
                }
            }
            resolvers.ForEach(resolve => resolve());
            foreach (Type type in typeof(Def).Assembly.GetTypes().Where(t => t.IsDefined(typeof(DefOf), false)))
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    field.SetValue(null, GetDef(field.FieldType, field.Name));
        }

        private static object GetDef(Type type, string defName) =>
            typeof(DefDatabase<>).MakeGenericType(type).GetMethod("GetNamed").Invoke(null, new object[] { defName });

        internal static object ParseValue(Type type, string text) =>
            type == typeof(string) ? text
            : type == typeof(Type) ? GenTypes.Get(text)
            : type.IsEnum ? Enum.Parse(type, text)
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        private static object Parse(Type type, XElement node, List<Action> resolvers)
        {
            if (type == typeof(string) || type == typeof(Type) || type.IsEnum || type.IsPrimitive)
                return ParseValue(type, node.Value);
            if (type == typeof(List<StatModifier>))
            {
                return node.Elements().Select(e =>
                {
                    var modifier = new StatModifier { value = float.Parse(e.Value, CultureInfo.InvariantCulture) };
                    resolvers.Add(() => modifier.stat = DefDatabase<StatDef>.GetNamed(e.Name.LocalName));
                    return modifier;
                }).ToList();
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (XElement li in node.Elements("li")) list.Add(Parse(type.GetGenericArguments()[0], li, resolvers));
                return list;
            }
            string cls = (string)node.Attribute("Class");
            object obj = Activator.CreateInstance(cls != null ? GenTypes.Get(cls) : type);
            foreach (XElement child in node.Elements())
            {
                FieldInfo field = obj.GetType().GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field == null) continue;
                if (typeof(Def).IsAssignableFrom(field.FieldType))
                    resolvers.Add(() => field.SetValue(obj, GetDef(field.FieldType, child.Value)));
                else
                    field.SetValue(obj, Parse(field.FieldType, child, resolvers));
            }
            return obj;
        }
    }

    public static class Log
    {
        public static void Message(string text) => Console.WriteLine(text);
        public static void Warning(string text) => Console.WriteLine("Warning: " + text);
        public static void Error(string text) => Console.WriteLine("Error: " + text);
    }

    public static class Rand
    {
        private static readonly Random random = new Random();

        /// <summary>The upper bound is excluded, as for the game's int ranges.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class GenCollection
    {
        public static T RandomElement<T>(this IEnumerable<T> source)
        {
            List<T> list = source.ToList();
            return list[Rand.Range(0, list.Count)];
        }
    }

    public class ModContentPack
    {
        public readonly string RootDir;

        public ModContentPack(string rootDir)
        {
            RootDir = rootDir;
        }
    }

    public abstract class Mod
    {
        public ModContentPack Content { get; }

        protected Mod(ModContentPack content)
        {
            Content = content;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    /// <summary>Text styles; the stand-in draws nothing, so it holds none.</summary>
    public static class Text
    {
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars, PostLoadInit }

    public interface IExposable
    {
        void ExposeData();
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement curNode;

        /// <summary>Runs the object's ExposeData against the node in the current mode.</summary>
        internal static void Expose(IExposable obj, XElement node)
        {
            XElement outer = curNode;
            curNode = node;
            obj.ExposeData();
            curNode = outer;
        }
    }

    public static class Scribe_Values
    {
        /// <summary>Writes the value unless it is the default; reads it back, or the default when absent.</summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (Scribe.mode == LoadSaveMode.Saving && !Equals(value, defaultValue))
                Scribe.curNode.Add(new XElement(label, value));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curNode.Element(label);
                value = node == null ? defaultValue : (T)PlayDataLoader.ParseValue(typeof(T), node.Value);
            }
        }
    }
}

// These namespaces are imported by the mod but none of their types is used; each holds one
// placeholder so that the imports resolve.
namespace Verse.Noise
{
    public static class Placeholder
    {
    }
}

namespace Verse.Sound
{
    public static class Placeholder
    {
    }
}

namespace Verse.AI.Group
{
    public static class Placeholder
    {
    }
}
