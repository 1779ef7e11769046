/*
 * Turns a LauncherConfig into C# source text by reflection, compiles that text in memory with
 * Roslyn and writes the assembly bytes to disk. CompileConfigDll drives the steps and calls
 * GenerateSource, which walks the public instance properties and uses TypeName and Literal to turn
 * each scalar into a C# type keyword and a literal. List properties become a nested class plus a
 * static array. Only string, int and bool are mapped; any other type throws NotSupportedException,
 * which CompileConfigDll catches and returns as error text.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using MuLauncher.Core.Models;

namespace MuLauncher.Core.Services
{
    /// <summary>
    /// Writes Launcher.Config.dll in the form the client's ConfigLoader reads: class
    /// MuLauncher.Config.Settings with one public static field per LauncherConfig property
    /// (string, int, bool), and the list properties as static arrays of nested classes whose
    /// public instance fields hold the item values.
    /// </summary>
    public class ConfigCompilerService
    {
        /// <summary>
        /// Returns true once the DLL is written; on compile errors or any exception it returns
        /// false and puts the reason in error.
        /// </summary>
        public bool CompileConfigDll(LauncherConfig config, string outputDllPath, out string error)
        {
            // Starts empty, so a successful call leaves error as "".
            error = "";
            try
            {
                var source = GenerateSource(config);
                var syntaxTree = CSharpSyntaxTree.ParseText(source);

                // Both references come from the folder of the running runtime's core library, so
                // the generated code builds against the framework the service itself runs on.
                var coreDir = Path.GetDirectoryName(typeof(object).Assembly.Location)!;
                var references = new[]
                {
                    MetadataReference.CreateFromFile(typeof(object).Assembly.Location),
                    MetadataReference.CreateFromFile(Path.Combine(coreDir, "System.Runtime.dll"))
                };

                // The assembly name is the output file name without its extension, e.g.
                // "Launcher.Config" for a path ending in Launcher.Config.dll.
                var compilation = CSharpCompilation.Create(
                    Path.GetFileNameWithoutExtension(outputDllPath),
                    new[] { syntaxTree },
                    references,
                    new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));

                // Emitting to memory first means a failed compilation writes nothing at
                // outputDllPath.
                using (var stream = new MemoryStream())
                {
                    var result = compilation.Emit(stream);
                    if (!result.Success)
                    {
                        // Only error-severity diagnostics are joined, one per line; warnings alone
                        // do not fail the build.
                        error = string.Join(Environment.NewLine, result.Diagnostics
                            .Where(d => d.Severity == DiagnosticSeverity.Error)
                            .Select(d => d.ToString()));
                        return false;
                    }

                    File.WriteAllBytes(outputDllPath, stream.ToArray());
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Example: an int property LauncherWidth holding 1024 yields the line "public static int
        /// LauncherWidth = 1024;" inside MuLauncher.Config.Settings.
        /// </summary>
        private static string GenerateSource(LauncherConfig config)
        {
            var sb = new StringBuilder();
            sb.AppendLine("namespace MuLauncher.Config");
            sb.AppendLine("{");
            sb.AppendLine("    public static class Settings");
            sb.AppendLine("    {");

            foreach (var property in typeof(LauncherConfig).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = property.GetValue(config);
                // The generic check is needed because string is also IEnumerable. A null list
                // value is not IEnumerable, so it falls to the else branch, where TypeName throws
                // for the generic type.
                if (property.PropertyType.IsGenericType && value is IEnumerable items)
                {
                    // List<T> becomes a nested class named after T and a static array of it.
                    var itemType = property.PropertyType.GetGenericArguments()[0];
                    // Each item property becomes a field of the nested class and must itself be
                    // string, int or bool.
                    var itemProperties = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

                    sb.AppendLine($"        public class {itemType.Name}");
                    sb.AppendLine("        {");
                    foreach (var itemProperty in itemProperties)
                    {
                        sb.AppendLine($"            public {TypeName(itemProperty.PropertyType)} {itemProperty.Name};");
                    }
                    sb.AppendLine("        }");

                    // An empty list yields an empty array; the trailing comma after each element
                    // is valid C#.
                    sb.AppendLine($"        public static {itemType.Name}[] {property.Name} = new {itemType.Name}[]");
                    sb.AppendLine("        {");
                    foreach (var item in items)
                    {
                        // For an item with Text "Foro" and X 1 this yields Text = "Foro", X = 1
                        // inside the object initializer.
                        var assignments = itemProperties.Select(p => $"{p.Name} = {Literal(p.PropertyType, p.GetValue(item))}");
                        sb.AppendLine($"            new {itemType.Name} {{ {string.Join(", ", assignments)} }},");
                    }
                    sb.AppendLine("        };");
                }
                else
                {
                    sb.AppendLine($"        public static {TypeName(property.PropertyType)} {property.Name} = {Literal(property.PropertyType, value)};");
                }
            }

            sb.AppendLine("    }");
            sb.AppendLine("}");
            return sb.ToString();
        }

        private static string TypeName(Type type)
        {
            if (type == typeof(string)) return "string";
            if (type == typeof(int)) return "int";
            if (type == typeof(bool)) return "bool";
            throw new NotSupportedException($"Tipo no soportado en la configuración: {type.Name}");
        }

        private static string Literal(Type type, object? value)
        {
            // FormatLiteral with quoting on gives an escaped, quoted C# literal, so quotes,
            // backslashes and newlines in values survive compilation; null is written as "".
            if (type == typeof(string)) return SymbolDisplay.FormatLiteral((string?)value ?? "", true);
            // Invariant culture keeps the plain minus sign and digits, e.g. -5 becomes "-5",
            // whatever the current culture.
            if (type == typeof(int)) return ((int)value!).ToString(CultureInfo.InvariantCulture);
            // bool.ToString gives "True", which is not a C# keyword, so lowercase literals are
            // written.
            if (type == typeof(bool)) return (bool)value! ? "true" : "false";
            throw new NotSupportedException($"Tipo no soportado en la configuración: {type.Name}");
        }
    }
}
