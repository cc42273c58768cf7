/*
 * Collects the C# type declarations generated for one entity, plus the usings they need.
 */
using System.Collections.Generic;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;

internal class EntityAssociatedTypesScript : BaseScriptWithUsing
{
    public List<CSharpCodeFactory.TypeFactory> Types { get; } = new List<CSharpCodeFactory.TypeFactory>();
}
