/*
 * Holds namespace names for using directives as a set, so merging scripts into one another never
 * duplicates a name.
 */
namespace Cyriren.Mdm.Compiler.CodeGenerator
{
    internal abstract class BaseScriptWithUsing
    {
        public void MergeUsing(BaseScriptWithUsing script)
        {
            this.Using.UnionWith(script.Using);
        }
        public HashSet<string> Using { get; } = new ();
    }
}
