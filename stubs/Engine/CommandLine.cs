// Stand-in for the engine library: command-line options ("--name value" or "--name=value"; a bool option
// given alone means true) and their parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ViDi2.Common.CommandLine;

namespace ViDi2.Common.CommandLine
{
    public abstract class CommandLineOption
    {
        protected CommandLineOption(string name) { Name = name; }

        /// <summary>The option's name on the command line, e.g. "--gpu-mode".</summary>
        public string Name { get; }

        internal abstract bool IsFlag { get; }
        internal abstract void SetFromText(string text);
    }

    public class CommandLineOption<T> : CommandLineOption
    {
        public CommandLineOption(string name, T defaultValue) : base(name) { Value = defaultValue; }

        public T Value { get; set; }

        internal override bool IsFlag => typeof(T) == typeof(bool);

        internal override void SetFromText(string text)
        {
            var type = typeof(T);
            object value = null;
            if (type == typeof(string)) value = text;
            else if (type == typeof(bool) && bool.TryParse(text, out var b)) value = b;
            else if (type == typeof(uint) && uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var u)) value = u;
            else if (type.IsEnum && !string.IsNullOrWhiteSpace(text))
            {
                try { value = Enum.Parse(type, text.Trim(), true); }
                catch (ArgumentException) { }
            }
            if (value == null) throw new InvalidArgumentException($"'{text}' is not a valid value for {Name}.");
            Value = (T)value;
        }
    }

    public class CommandLineOptionsBase
    {
        public CommandLineOption<bool> DebugLogging { get; } = new CommandLineOption<bool>("--debug-logging", false);
        public CommandLineOption<ViDi2.GpuMode> GpuMode { get; } = new CommandLineOption<ViDi2.GpuMode>("--gpu-mode", ViDi2.GpuMode.Optimal);
        /// <summary>GPU list text ("0,1", "CPU", "-1"); "" = every GPU.</summary>
        public CommandLineOption<string> GpuDevices { get; } = new CommandLineOption<string>("--gpu-devices", "");
        public CommandLineOption<string> WorkspacesDirectory { get; } = new CommandLineOption<string>("--workspaces-dir", null);
        public CommandLineOption<bool> LocalTraining { get; } = new CommandLineOption<bool>("--local-training", true);
        public CommandLineOption<uint> OptimizedGpuMemoryMegaBytes { get; } = new CommandLineOption<uint>("--optimized-gpu-memory", 0);
        public CommandLineOption<ViDi2.OptimizedGpuMemoryOverride> OptimizedGpuMemoryOverride { get; } =
            new CommandLineOption<ViDi2.OptimizedGpuMemoryOverride>("--optimized-gpu-memory-override", ViDi2.OptimizedGpuMemoryOverride.Disabled);

        public ulong OptimizedGpuMemoryBytes => (ulong)OptimizedGpuMemoryMegaBytes.Value * 1024 * 1024;
    }
}

namespace ViDi2.Common
{
    public static class CommandLineParser
    {
        /// <summary>
        /// Sets the options of <paramref name="current"/> named in <paramref name="args"/> and returns it. Words that
        /// are not options are skipped; unknown options are skipped, or refused when <paramref name="failOnUnknown"/>.
        /// </summary>
        public static T Parse<T>(string[] args, T current, bool failOnUnknown) where T : CommandLineOptionsBase
        {
            if (current == null) throw new InvalidArgumentException("The options object is null.");
            var options = current.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => typeof(CommandLineOption).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                .Select(p => (CommandLineOption)p.GetValue(current))
                .Where(o => o != null)
                .ToDictionary(o => o.Name, StringComparer.OrdinalIgnoreCase);
            args = args ?? new string[0];
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg == null || !arg.StartsWith("--", StringComparison.Ordinal)) continue;
                var eq = arg.IndexOf('=');
                var name = eq < 0 ? arg : arg.Substring(0, eq);
                var value = eq < 0 ? null : arg.Substring(eq + 1);
                if (!options.TryGetValue(name, out var option))
                {
                    if (failOnUnknown) throw new InvalidArgumentException($"Unknown option '{name}'.");
                    continue;
                }
                if (value == null)
                {
                    var next = i + 1 < args.Length ? args[i + 1] : null;
                    if (option.IsFlag && (next == null || !bool.TryParse(next, out _))) value = "true";
                    else if (next != null && !next.StartsWith("--", StringComparison.Ordinal)) value = args[++i];
                    else throw new InvalidArgumentException($"The option '{name}' needs a value.");
                }
                option.SetFromText(value);
            }
            return current;
        }
    }
}
