// A plain stand-in for the viewer host: its display environment (texts, fonts, colours, cursors and the
// registry of controls that follow them), its broker that creates registered components by name, and its
// logging. It is not the product.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Zentevik.PmsMip.Private.Interfaces.Viewing.GuiControls;
using Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager;

namespace Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager
{
    /// <summary>Localized texts by identifier.</summary>
    public interface ITextManager
    {
        /// <summary>The text of the identifier, or null when there is none.</summary>
        string GetText(string ident);
    }

    /// <summary>The fonts of the display.</summary>
    public interface IFontManager
    {
        Font DefaultFont { get; }
    }

    /// <summary>The places of the display that have a colour of their own.</summary>
    public enum ColorContext
    {
        ImageInformationInteractiveColor = 0
    }

    /// <summary>The colours of the display.</summary>
    public interface IColorManager
    {
        Color GetColor(ColorContext context);
    }

    /// <summary>The cursors of the display.</summary>
    public interface ICursorManager
    {
        Cursor DefaultCursor { get; }
    }
}

namespace Zentevik.PmsMip.Private.Interfaces.Viewing.GuiControls
{
    /// <summary>A control that takes its fonts, colours, texts and cursors from the display environment.</summary>
    public interface IDisplayEnvironmentNotifiable
    {
        void SetColorScheme(IColorManager colorManager);
        void SetCursor(ICursorManager cursorManager);
        void SetFont(IFontManager fontManager);
        void SetText(ITextManager textManager);
    }
}

namespace Zentevik.PmsMip.Private.Viewing.ResourceManager
{
    /// <summary>The managers of the display. The host may replace them, then call Registry.NotifyAll().</summary>
    public class DisplayEnvironment
    {
        private static readonly DisplayEnvironment instance = new DisplayEnvironment();
        private static readonly DisplayEnvironmentRegistry registry = new DisplayEnvironmentRegistry();

        public DisplayEnvironment()
        {
            TextManager = Zentevik.PmsMip.Private.Viewing.ResourceManager.TextManager.Instance;
            FontManager = new FontManager();
            ColorManager = new ColorManager();
            CursorManager = new CursorManager();
        }

        public static DisplayEnvironment Instance
        {
            get { return instance; }
        }

        public static DisplayEnvironmentRegistry Registry
        {
            get { return registry; }
        }

        public ITextManager TextManager { get; set; }
        public IFontManager FontManager { get; set; }
        public IColorManager ColorManager { get; set; }
        public ICursorManager CursorManager { get; set; }
    }

    /// <summary>The controls that follow the display environment.</summary>
    public class DisplayEnvironmentRegistry
    {
        private readonly List<IDisplayEnvironmentNotifiable> items = new List<IDisplayEnvironmentNotifiable>();

        /// <summary>Adds the item and hands it the environment's font, colour, text and cursor managers.</summary>
        public void Register(IDisplayEnvironmentNotifiable item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            lock (items)
            {
                if (!items.Contains(item))
                {
                    items.Add(item);
                }
            }
            Notify(item, DisplayEnvironment.Instance);
        }

        public void Unregister(IDisplayEnvironmentNotifiable item)
        {
            lock (items)
            {
                items.Remove(item);
            }
        }

        /// <summary>The registered items.</summary>
        public IDisplayEnvironmentNotifiable[] Items
        {
            get
            {
                lock (items)
                {
                    return items.ToArray();
                }
            }
        }

        /// <summary>Hands every registered item the current managers again (after the host replaced one).</summary>
        public void NotifyAll()
        {
            foreach (IDisplayEnvironmentNotifiable item in Items)
            {
                Notify(item, DisplayEnvironment.Instance);
            }
        }

        private static void Notify(IDisplayEnvironmentNotifiable item, DisplayEnvironment environment)
        {
            item.SetFont(environment.FontManager);
            item.SetColorScheme(environment.ColorManager);
            item.SetText(environment.TextManager);
            item.SetCursor(environment.CursorManager);
        }
    }

    /// <summary>
    /// Texts from a plain file: one "key = English text" per line; lines whose first non-blank character is
    /// '#' are comments, blank lines and lines without '=' are skipped; key and text are trimmed, and a text in
    /// double quotes loses the quotes but keeps its leading and trailing spaces; a later line wins over an
    /// earlier one with the same key. The shared instance reads the file named Texts.txt that the
    /// product ships beside its assembly (see <see cref="FindTextsFile"/>).
    /// </summary>
    public class TextManager : ITextManager
    {
        public const string FileName = "Texts.txt";

        private static readonly TextManager instance = new TextManager();

        private readonly object sync = new object();
        private Dictionary<string, string> texts;

        /// <summary>The shared manager; it reads Texts.txt at its first lookup.</summary>
        private TextManager()
        {
        }

        /// <summary>A manager over the given texts.</summary>
        public TextManager(IDictionary<string, string> texts)
        {
            this.texts = new Dictionary<string, string>(texts, StringComparer.Ordinal);
        }

        public static TextManager Instance
        {
            get { return instance; }
        }

        /// <summary>The file the texts were read from; null when there was none.</summary>
        public string SourcePath { get; private set; }

        /// <summary>A manager over the texts of a file in the format above.</summary>
        public static TextManager FromFile(string path)
        {
            TextManager manager = new TextManager(Parse(File.ReadAllLines(path)));
            manager.SourcePath = Path.GetFullPath(path);
            return manager;
        }

        /// <summary>Parses lines of the format above.</summary>
        public static Dictionary<string, string> Parse(IEnumerable<string> lines)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string line in lines)
            {
                string trimmed = line.Trim();
                int separator = trimmed.IndexOf('=');
                if (trimmed.Length == 0 || trimmed[0] == '#' || separator <= 0)
                {
                    continue;
                }
                string key = trimmed.Substring(0, separator).Trim();
                string text = trimmed.Substring(separator + 1).Trim();
                if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                {
                    text = text.Substring(1, text.Length - 2);
                }
                if (key.Length > 0)
                {
                    result[key] = text;
                }
            }
            return result;
        }

        /// <summary>
        /// The Texts.txt to read: the first found beside a loaded product assembly (one that references this host
        /// assembly), then in AppDomain.CurrentDomain.BaseDirectory, then beside this host assembly; null if none.
        /// </summary>
        public static string FindTextsFile()
        {
            Assembly host = typeof(TextManager).Assembly;
            string hostName = host.GetName().Name;
            List<string> directories = new List<string>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly == host || assembly.IsDynamic || assembly.GlobalAssemblyCache)
                {
                    continue;
                }
                try
                {
                    if (assembly.GetReferencedAssemblies().Any(name => name.Name == hostName) && !string.IsNullOrEmpty(assembly.Location))
                    {
                        directories.Add(Path.GetDirectoryName(assembly.Location));
                    }
                }
                catch (Exception)
                {
                    // An assembly without a location or references is no product.
                }
            }
            directories.Add(AppDomain.CurrentDomain.BaseDirectory);
            if (!string.IsNullOrEmpty(host.Location))
            {
                directories.Add(Path.GetDirectoryName(host.Location));
            }
            foreach (string directory in directories)
            {
                string path = string.IsNullOrEmpty(directory) ? null : Path.Combine(directory, FileName);
                if (path != null && File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>Reads Texts.txt again (shared instance) at the next lookup.</summary>
        public void Reload()
        {
            lock (sync)
            {
                if (this == instance)
                {
                    texts = null;
                    SourcePath = null;
                }
            }
        }

        /// <summary>The text of the key; null for a key the texts do not hold.</summary>
        public string GetText(string ident)
        {
            Dictionary<string, string> current;
            lock (sync)
            {
                if (texts == null)
                {
                    string path = FindTextsFile();
                    texts = path == null ? new Dictionary<string, string>() : Parse(File.ReadAllLines(path));
                    SourcePath = path;
                }
                current = texts;
            }
            string text;
            return ident != null && current.TryGetValue(ident, out text) ? text : null;
        }
    }

    /// <summary>The display fonts: one default font, replaceable by the host.</summary>
    public class FontManager : IFontManager
    {
        private Font defaultFont;

        public Font DefaultFont
        {
            get { return defaultFont ?? (defaultFont = SystemFonts.DefaultFont); }
            set { defaultFont = value; }
        }
    }

    /// <summary>The display colours: yellow for interactive image information unless the host sets another.</summary>
    public class ColorManager : IColorManager
    {
        private readonly Dictionary<ColorContext, Color> colors = new Dictionary<ColorContext, Color>
        {
            { ColorContext.ImageInformationInteractiveColor, Color.Yellow }
        };

        public void SetColor(ColorContext context, Color color)
        {
            colors[context] = color;
        }

        public Color GetColor(ColorContext context)
        {
            Color color;
            return colors.TryGetValue(context, out color) ? color : Color.White;
        }
    }

    /// <summary>The display cursors: the system default cursor unless the host sets another.</summary>
    public class CursorManager : ICursorManager
    {
        private Cursor defaultCursor;

        public Cursor DefaultCursor
        {
            get { return defaultCursor ?? Cursors.Default; }
            set { defaultCursor = value; }
        }
    }
}

namespace Zentevik.PmsMip.Private.Base.Utilities.Brokering
{
    /// <summary>
    /// Creates components by the simple name of their class, looked for in the assemblies loaded in the
    /// application domain. The key is passed to a constructor taking one string when the class has one;
    /// otherwise the public parameterless constructor is used.
    /// </summary>
    public static class Broker
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.Ordinal);
        private static readonly Dictionary<string, object> instances = new Dictionary<string, object>(StringComparer.Ordinal);
        private static int scannedAssemblies = -1;

        /// <summary>A new instance of the class of that name, or null when there is none (or it cannot be created).</summary>
        public static object CreateInstance(string name, string key)
        {
            Type type = FindType(name);
            if (type == null)
            {
                return null;
            }
            try
            {
                ConstructorInfo withKey = type.GetConstructor(new[] { typeof(string) });
                if (withKey != null)
                {
                    return withKey.Invoke(new object[] { key });
                }
                ConstructorInfo plain = type.GetConstructor(Type.EmptyTypes);
                return plain == null ? null : plain.Invoke(null);
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }

        /// <summary>As CreateInstance, but one shared instance per (name, key).</summary>
        public static object CreateInstanceFromCache(string name, string key)
        {
            string cacheKey = name + "\u0000" + key;
            lock (instances)
            {
                object instance;
                if (!instances.TryGetValue(cacheKey, out instance))
                {
                    instance = CreateInstance(name, key);
                    if (instance != null)
                    {
                        instances[cacheKey] = instance;
                    }
                }
                return instance;
            }
        }

        /// <summary>The public concrete class of that simple name; looked up again when more assemblies are loaded.</summary>
        private static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (types)
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (assemblies.Length != scannedAssemblies)
                {
                    types.Clear();
                    // Product assemblies first: a framework class never hides a component of the same name.
                    foreach (Assembly assembly in assemblies.OrderBy(a => a.GlobalAssemblyCache))
                    {
                        foreach (Type type in GetTypes(assembly))
                        {
                            if (type != null && type.IsClass && !type.IsAbstract && type.IsPublic && !types.ContainsKey(type.Name))
                            {
                                types[type.Name] = type;
                            }
                        }
                    }
                    scannedAssemblies = assemblies.Length;
                }
                Type found;
                return types.TryGetValue(name, out found) ? found : null;
            }
        }

        private static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.IsDynamic ? Type.EmptyTypes : assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types;
            }
            catch (Exception)
            {
                return Type.EmptyTypes;
            }
        }
    }
}

namespace Zentevik.PmsMip.Private.Base.Utilities.Logging
{
    public enum LogLevel
    {
        ERROR,
        WARNING,
        INFO
    }

    /// <summary>A kind of logged event: an identifier, a level and a name.</summary>
    public abstract class BaseLogEvent
    {
        public int Oid { get; private set; }
        public LogLevel Level { get; private set; }
        public string Name { get; private set; }

        public BaseLogEvent Init(int oid, LogLevel level, string name)
        {
            Oid = oid;
            Level = level;
            Name = name;
            return this;
        }

        public override string ToString()
        {
            return Name + " (" + Oid + ")";
        }
    }

    /// <summary>Writes each entry as one line to standard error.</summary>
    public static class Log
    {
        public static void LogFailed(BaseLogEvent logEvent, string message, Exception exception)
        {
            Write("FAILED", logEvent, message, exception);
        }

        public static void LogWarning(BaseLogEvent logEvent, string message, Exception exception)
        {
            Write("WARNING", logEvent, message, exception);
        }

        private static void Write(string kind, BaseLogEvent logEvent, string message, Exception exception)
        {
            string line = kind + " " + (logEvent == null ? "-" : logEvent.ToString()) + ": " + message;
            if (exception != null)
            {
                line += " [" + exception.GetType().Name + ": " + exception.Message + "]";
            }
            Console.Error.WriteLine(line.Replace("\r", " ").Replace("\n", " "));
        }
    }
}
