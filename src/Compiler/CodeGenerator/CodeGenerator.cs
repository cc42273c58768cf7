/*
 * Base for code generators: every generator accepts any content and argument, and GuardName
 * returns names unchanged unless overridden.
 */
using Cyriren.Mdm.Utils.ContentBuilder;


namespace Cyriren.Mdm.Compiler.CodeGenerator
{
    internal abstract class CodeGenerator<CONTENT, ARG> : ContentBuilder<CONTENT, ARG>
    {

        public override bool CanBuild(CONTENT content, ARG arg) 
        {
            return true;
        }

        protected virtual string GuardName(string name)
        {
            return name;
        }
    }
}
