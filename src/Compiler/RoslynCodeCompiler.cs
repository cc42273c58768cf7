/*
 * Compiles one C# source text with Roslyn into a DLL image held in memory. Each call picks the
 * server or the client set of metadata references by profile, and both sets are held in AsyncLazy
 * fields. Each set starts from a fixed list of runtime assemblies in the core library's folder,
 * then adds application assemblies from the base directory. Parsing, compiling and emitting run on
 * the thread pool, and diagnostics are split into error and warning arrays with their line spans.
 */
using System.Collections.Immutable;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren.Mdm.Compiler
{
    internal sealed class RoslynCodeCompiler : ICodeCompiler
    {
        
        private readonly AsyncLazy<MetadataReference[]> _serverReferences;
        private readonly AsyncLazy<MetadataReference[]> _clientReferences;
        
        public RoslynCodeCompiler()
        {
            // The constructor only wraps the builder methods in lambdas; they run when GetValue is
            // awaited, not here.
            this._serverReferences = new(async _ => await this.BuildServerReferences());
            this._clientReferences = new(async _ => await this.BuildClientReferences());
        }

        public async Task<CodeCompilationResult> Compile(string source, string assemblyName, CompilationProfile profile, CancellationToken cancellationToken = default)
        {
            // Any profile other than Server, Client included, gets the client references.
            MetadataReference[] references = profile == CompilationProfile.Server ? await this._serverReferences.GetValue(cancellationToken) : await this._clientReferences.GetValue(cancellationToken);
            return await CompileCore(source, assemblyName, references, cancellationToken);
        }
        
        /// <summary>
        /// Returns the zero-based index of the first line containing fragment, or -1 when no line does.
        /// </summary>
        private int GetLineNumber(string text, string fragment)
        {
            // CRLF is listed first in the alternation, so "a\r\nb" splits into 2 lines, not 3.
            var lines = Regex.Split(text, "\r\n|\r|\n");

            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains(fragment))
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Counts lines with the same split; a trailing break adds an empty last line, so "a\n"
        /// gives 2.
        /// </summary>
        private int GetLinesCount(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 1; // Если текст пуст, считаем, это одна строка
            }

            return Regex.Split(text, "\r\n|\r|\n").Length;
        }
        
        public static UsingDirectiveSyntax ToUsingDirective(string namespaceName)
        {
            // SyntaxFactory.UsingDirective puts no trivia on the using keyword, so the leading
            // space keeps "using" and the name apart, and the CRLF ends the line when directives
            // are joined without normalization.
            return SyntaxFactory.UsingDirective(SyntaxFactory.ParseName(namespaceName).WithLeadingTrivia(SyntaxFactory.Space)).WithTrailingTrivia(SyntaxFactory.CarriageReturnLineFeed);
        }
        
        private Task<CodeCompilationResult> CompileCore(string source, string assemblyName, MetadataReference[] references, CancellationToken cancel)
        {
            // The CPU-bound work runs on a thread-pool task; the token is not passed to Task.Run,
            // so it is only observed by Emit and by the check after it.
            return Task.Run(() =>
            {
                var tree = CSharpSyntaxTree.ParseText(source);
                // A single-tree library compilation with nullable annotations and warnings both
                // enabled.
                var compilation = CSharpCompilation.Create(assemblyName, new[] { tree }, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Enable));
                MemoryStream stream = new MemoryStream();
                using (stream)
                {
                    // The PDB stream receives symbols from Emit, but its content is dropped; only
                    // the DLL bytes are returned.
                    MemoryStream pdbStream = new MemoryStream();
                    using (pdbStream)
                    {
                        var emitResult = compilation.Emit(stream, pdbStream, options: null, cancellationToken: cancel);
                        // Cancellation seen after Emit returns yields Success false with no
                        // messages and no assembly.
                        if (cancel.IsCancellationRequested)
                        {
                            return new CodeCompilationResult { Success = false };
                        }
                        // On failure the partially written stream is ignored, and only errors and
                        // warnings are reported.
                        if (!emitResult.Success)
                        {
                            return new CodeCompilationResult
                            {
                                Success = false,
                                Errors = this.ConvertMessages(emitResult.Diagnostics, DiagnosticSeverity.Error),
                                Warnings = this.ConvertMessages(emitResult.Diagnostics, DiagnosticSeverity.Warning)
                            };
                        }
                        // A successful result can still carry warnings, and Errors is filled the
                        // same way, so callers read one shape in both cases.
                        return new CodeCompilationResult { Success = true, Assembly = stream.ToArray(), Errors = this.ConvertMessages(emitResult.Diagnostics, DiagnosticSeverity.Error), Warnings = this.ConvertMessages(emitResult.Diagnostics, DiagnosticSeverity.Warning) };
                    }
                }
            });
        }
        
        /// <summary>
        /// Keeps only diagnostics whose severity equals messageType exactly, so Info and Hidden
        /// diagnostics never reach either array.
        /// </summary>
        private CodeCompilationMessage[] ConvertMessages(ImmutableArray<Diagnostic> diagnostics, DiagnosticSeverity messageType)
        {
            List<CodeCompilationMessage> result = new List<CodeCompilationMessage>();
            
            foreach (var diagnostic in diagnostics)
            {
                // Diagnostics without a source location, such as reference problems, keep the
                // positions at 0.
                if (diagnostic.Severity == messageType)
                {
                    var lineSpan = diagnostic.Location.GetLineSpan();
                    result.Add(new CodeCompilationMessage
                    {
                        Description = diagnostic.GetMessage(),
                        Code = diagnostic.Id,
                        StartLine = lineSpan.StartLinePosition.Line,
                        StartLinePosition = lineSpan.StartLinePosition.Character,
                        EndLine = lineSpan.EndLinePosition.Line,
                        EndLinePosition = lineSpan.EndLinePosition.Character
                    });
                }
            }
            
            return result.ToArray();
        }
        
        /// <summary>
        /// Each name is resolved in the runtime folder; CreateFromFile throws when a listed file is
        /// not there, and building that reference set then fails.
        /// </summary>
        private static string[] _netCoreReferences = new string[]
        {
            "System.Private.CoreLib.dll",

            "System.IO.FileSystem.dll",
            "System.Console.dll",

            "mscorlib.dll",
            "netstandard.dll",

            "System.dll",

            "System.ObjectModel.dll",

            "System.Linq.dll",
            "System.Linq.Expressions.dll",
            "System.Linq.Queryable.dll",

            "System.Core.dll",

            "System.Collections.dll",
            "System.Collections.Specialized.dll",

            "System.Private.Uri.dll",
            "System.Runtime.dll",
            "System.Net.dll",
            "System.Net.Http.dll",
            "System.Net.HttpListener.dll",
            "System.Net.Mail.dll",
            "System.Net.NameResolution.dll",
            "System.Net.NetworkInformation.dll",
            "System.Net.Primitives.dll",
            "System.Net.Requests.dll",
            "System.Net.Security.dll",
            "System.Net.WebClient.dll",
            "System.Net.WebHeaderCollection.dll",
            "System.Net.WebProxy.dll",

            "System.Web.dll",
            "System.Web.HttpUtility.dll",

            "System.Text.Json.dll",
            "System.Text.Encoding.dll",
            "System.Text.Encodings.Web.dll",
            "System.Text.Encoding.Extensions.dll",
            "System.Text.RegularExpressions.dll",

            "System.Private.Xml.dll",
            "System.Private.Xml.Linq.dll",
            "System.Xml.ReaderWriter.dll",
            "System.Xml.Serialization.dll",
            "System.Xml.XmlDocument.dll",
            "System.Xml.XmlSerializer.dll",
            "System.Xml.XDocument.dll",
            "System.Xml.XPath.dll",
            "System.Xml.XPath.XDocument.dll"
        };

        /// <summary>
        /// Returns a new list on each call, so the server and client builders each append to their
        /// own copy.
        /// </summary>
        private List<MetadataReference> BuildStaticReferences()
        {
            // System.Private.CoreLib defines object, so its folder is the runtime directory that
            // holds the listed framework files.
            var netCorePath = Path.GetDirectoryName(typeof(object).Assembly.Location)!;

            var refs = new List<MetadataReference>();
            refs.AddRange(_netCoreReferences.Select(x => MetadataReference.CreateFromFile(Path.Combine(netCorePath, x))));
            return refs;
        }

        private Task<MetadataReference[]> BuildServerReferences()
        {
            return Task.Run(() =>
            {
                var refs = this.BuildStaticReferences();

                var baseDirectory = AppContext.BaseDirectory;

                // Server code compiles against the search engine and Mdm assemblies from the
                // application's base directory, not from the runtime folder.
                refs.AddRange([MetadataReference.CreateFromFile(Path.Combine(baseDirectory, "Cyriren.SearchEngine.dll")), MetadataReference.CreateFromFile(Path.Combine(baseDirectory, "Cyriren.Mdm.dll"))
                ]);
                
                return refs.ToArray();
            });
        }
        
        private Task<MetadataReference[]> BuildClientReferences()
        {
            return Task.Run(() =>
            {
                var refs = this.BuildStaticReferences();

                // The DI abstractions assembly is taken from the folder of the loaded
                // IServiceCollection assembly, which need not be the base directory.
                var depPath = Path.GetDirectoryName(typeof(IServiceCollection).Assembly.Location)!;
                var baseDirectory = AppContext.BaseDirectory;
                
                refs.AddRange([MetadataReference.CreateFromFile(Path.Combine(depPath, "Microsoft.Extensions.DependencyInjection.Abstractions.dll"))]);

                // Client code gets the search, presentation and Mdm client assemblies instead of
                // the server's search engine and Mdm assemblies.
                refs.AddRange([
                    
                    MetadataReference.CreateFromFile(Path.Combine(baseDirectory, "Cyriren.Search.dll")),
                    MetadataReference.CreateFromFile(Path.Combine(baseDirectory, "Cyriren.Presentation.dll")),
                    MetadataReference.CreateFromFile(Path.Combine(baseDirectory, "Cyriren.Mdm.Client.dll"))

                ]);
                
                return refs.ToArray();
            });
        }
    }
}
