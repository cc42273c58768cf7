/*
 * Renders the collected using names and namespace factories into one C# source text through a
 * Roslyn compilation unit, with usings sorted and whitespace normalized to four-space indents and
 * CRLF line ends.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Cyriren.Mdm.Compiler.CodeGenerator
{
    internal abstract class BaseRootScript : BaseScriptWithUsing
    {
        public string BuildCodeText()
        {
            var compilationUnit = SyntaxFactory.CompilationUnit()
                .AddUsings(this.Using.ToArray().Order().Select(x => SyntaxFactory.UsingDirective(SyntaxFactory.ParseName(x))).ToArray());

            // Each factory is cast to NamespaceDeclarationSyntax, and NormalizeWhitespace then
            // rewrites all spacing, so any formatting the factories produced is not kept.
            return compilationUnit.AddMembers(Namespaces.Select(x => (NamespaceDeclarationSyntax)x).ToArray()).NormalizeWhitespace("    ", "\r\n", false).ToFullString();
        }
        public List<CSharpCodeFactory.NamespaceFactory> Namespaces { get; } = new List<CSharpCodeFactory.NamespaceFactory>();
    }
}
