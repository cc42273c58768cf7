/*
 * Builds C# syntax nodes from Microsoft.CodeAnalysis for namespaces, classes, records and their
 * fields, properties, constructors, methods and parameters, using mutable fluent builders whose
 * setters return the same instance. Each builder only records strings and flags; nothing is parsed
 * until an implicit conversion to a syntax type calls its private BuildSyntax, which runs again on
 * every conversion. Conversion nests: a namespace converts its types, a type converts its fields,
 * properties, constructors, methods and inner types, and methods and constructors convert their
 * parameters. The generic entry methods turn CLR types into C# type text. Shared modifier and
 * member-list logic sits in the abstract MemberFactory and TypeFactory bases, which the concrete
 * builders shadow with methods returning their own type so chains keep the derived type.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Reflection;
using System.Text;

#nullable enable

namespace Cyriren.Mdm.Compiler
{
    /// <summary>
    /// Each static entry point creates a fresh builder. The generic overloads turn the CLR type
    /// argument into source text through GetTypeName first, while the string overloads keep the
    /// text as given until SyntaxFactory.ParseTypeName reads it at build time.
    /// </summary>
    internal static class CSharpCodeFactory
    {
        public static ClassFactory Class(string className)
        {
            return new ClassFactory(className);
        }

        /// <summary>
        /// The name given here is used only when the constructor is converted to syntax on its own;
        /// inside a class or record it is replaced by the type's identifier.
        /// </summary>
        public static ConstructorFactory Constructor(string typeName)
        {
            return new ConstructorFactory(typeName);
        }

        /// <summary>
        /// The placeholder name never reaches the output when the constructor is built through a
        /// TypeFactory, because TypeFactory.BuildSyntax renames every constructor to the enclosing
        /// type's identifier.
        /// </summary>
        public static ConstructorFactory Constructor()
        {
            return new ConstructorFactory("NotSpecified");
        }

        /// <summary>
        /// Appends a question mark to whatever name the one-argument overload produced when the
        /// flag is set, e.g. typeof(string) with true gives "string?"; the flag is applied as
        /// given, whatever the type.
        /// </summary>
        private static string GetTypeName(Type type, bool nullableReferenceType)
        {
            string propertyTypeName = GetTypeName(type);
            if (nullableReferenceType) propertyTypeName += "?";
            return propertyTypeName;
        }

        /// <summary>
        /// Produces C# type text by recursion: Nullable&lt;T&gt; becomes the underlying name plus
        /// "?", other generic types become their name without the arity suffix followed by their
        /// formatted arguments, and non-generic types become a keyword or their short Name. Trace
        /// for Dictionary&lt;string, List&lt;int?&gt;&gt;: base name Dictionary, argument string
        /// maps to "string", List`1 recurses into int?, which gives "int" plus "?", so the result
        /// is "Dictionary&lt;string, List&lt;int?&gt;&gt;".
        /// </summary>
        private static string GetTypeName(Type type)
        {
            var nullabilityInfoContext = new NullabilityInfoContext();

            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var underlyingType = type.GetGenericArguments()[0];
                    // Checked before the general generic branch so that int? comes out as "int?"
                    // rather than as "Nullable<int>".
                    return GetTypeName(underlyingType) + "?";
                }
                else
                {
                    // Convert generic type to string including its type arguments
                    var typeName = new StringBuilder();
                    var baseName = type.Name.Split('`')[0]; // Get the base name before '`'

                    typeName.Append(baseName);
                    typeName.Append("<");

                    // Arguments are formatted by the same method, so nested generics and nullable
                    // arguments come out in full, separated by ", " with no separator after the
                    // last one.
                    Type[] genericArguments = type.GetGenericArguments();
                    for (int i = 0; i < genericArguments.Length; i++)
                    {
                        var argTypeName = GetTypeName(genericArguments[i]);

                        typeName.Append(argTypeName);
                        if (i < genericArguments.Length - 1)
                        {
                            typeName.Append(", ");
                        }
                    }

                    typeName.Append(">");
                    return typeName.ToString();
                }
            }
            else
            {
                // Type.GetTypeCode returns Object for types it has no specific code for, such as
                // Guid or a user class, and those take the Name branch below.
                var typeCode = Type.GetTypeCode(type);

                // Enums report the TypeCode of their underlying type, so they are named by
                // type.Name like other non-primitive types; System.Object reaches the switch as
                // "object".
                if (type.IsEnum || typeCode == TypeCode.Empty || typeCode == TypeCode.Object && type != typeof(object))
                {
                    // Gives the short name with no namespace and no containing type, e.g.
                    // typeof(DayOfWeek) gives "DayOfWeek" and typeof(Guid) gives "Guid".
                    return type.Name;
                }
                else
                {
                    // Reached by System.Object and by types that have a specific TypeCode; the
                    // mapping throws for any code it does not list.
                    return GetTypeCodeName(typeCode);
                }
            }
        }

        /// <summary>
        /// Maps a TypeCode to its C# keyword, keeping DateTime as the type name because C# has no
        /// keyword for it; any code outside the list, such as DBNull, throws
        /// InvalidOperationException.
        /// </summary>
        private static string GetTypeCodeName(TypeCode code)
        {
            string name = code switch
            {
                TypeCode.Object => "object",
                TypeCode.Boolean => "bool",
                TypeCode.Char => "char",
                TypeCode.SByte => "sbyte",
                TypeCode.Byte => "byte",
                TypeCode.Int16 => "short",
                TypeCode.UInt16 => "ushort",
                TypeCode.Int32 => "int",
                TypeCode.UInt32 => "uint",
                TypeCode.Int64 => "long",
                TypeCode.UInt64 => "ulong",
                TypeCode.Single => "float",
                TypeCode.Double => "double",
                TypeCode.Decimal => "decimal",
                TypeCode.DateTime => "DateTime",
                TypeCode.String => "string",
                _ => throw new InvalidOperationException()
            };
            return name;
        }
        /// <summary>
        /// Field&lt;int?&gt;("_count") gives the type text "int?", and Field&lt;string&gt;("_name",
        /// true) gives "string?". The field has no modifiers until Public, Private or the others
        /// are called.
        /// </summary>
        public static FieldFactory Field<T>(string fieldName, bool isNullableReferenceFieldType = false)
        {
            var propertyTypeName = GetTypeName(typeof(T), isNullableReferenceFieldType);
            return new FieldFactory(fieldName, propertyTypeName);
        }

        /// <summary>
        /// The type text is not checked here; SyntaxFactory.ParseTypeName reads it only when the
        /// field is built.
        /// </summary>
        public static FieldFactory Field(string fieldName, string fieldType)
        {
            return new FieldFactory(fieldName, fieldType);
        }

        /// <summary>
        /// Returns a void MethodFactory whose body starts null, so it builds as a declaration
        /// ending in a semicolon until a body is set.
        /// </summary>
        public static MethodFactory Action(string methodName)
        {
            return new MethodFactory(methodName, "void");
        }

        public static MethodFactory Func(string name, string returnType)
        {
            return new MethodFactory(name, returnType);
        }

        /// <summary>
        /// Func&lt;Task&lt;int&gt;&gt;("RunAsync") gives the return type text "Task&lt;int&gt;"
        /// through GetTypeName; the async modifier still needs a separate Async() call.
        /// </summary>
        public static MethodFactory Func<T>(string methodName, bool nullableReferenceReturnType = false)
        {
            var returnTypeName = GetTypeName(typeof(T), nullableReferenceReturnType);
            return new MethodFactory(methodName, returnTypeName);
        }

        /// <summary>
        /// Type text is kept as given and parsed only when the parameter is converted.
        /// </summary>
        public static MethodParameterFactory MethodParameter(string parameterName, string parameterType)
        {
            return new MethodParameterFactory(parameterName, parameterType);
        }

        /// <summary>
        /// MethodParameter&lt;string&gt;("name", true) gives the parameter "string? name" once
        /// converted.
        /// </summary>
        public static MethodParameterFactory MethodParameter<T>(string parameterName, bool nullableReferencePropertyType = false)
        {
            var parameterTypeName = GetTypeName(typeof(T), nullableReferencePropertyType);
            return new MethodParameterFactory(parameterName, parameterTypeName);
        }

        /// <summary>
        /// The name may be dotted; it is parsed with SyntaxFactory.ParseName when the namespace is
        /// built.
        /// </summary>
        public static NamespaceFactory Namespace(string namespaceName)
        {
            return new NamespaceFactory(namespaceName);
        }

        public static PropertyFactory Property(string propertyName, string propertyType)
        {
            return new PropertyFactory(propertyName, propertyType);
        }

        /// <summary>
        /// Property&lt;List&lt;int&gt;&gt;("Items") gives the type text "List&lt;int&gt;";
        /// accessors are absent until Get, Set or Init is called.
        /// </summary>
        public static PropertyFactory Property<T>(string propertyName, bool isNullableReferencePropertyType = false)
        {
            var propertyTypeName = GetTypeName(typeof(T), isNullableReferencePropertyType);
            return new PropertyFactory(propertyName, propertyTypeName);
        }

        public static RecordFactory Record(string recordName)
        {
            return new RecordFactory(recordName);
        }

        /// <summary>
        /// Collects a class's base type, fields and nested types, while constructors, properties,
        /// methods and modifiers live in TypeFactory. Every list is replaced by a fresh array on
        /// each add, so a list read earlier keeps its old contents.
        /// </summary>
        internal sealed class ClassFactory : TypeFactory
        {
            private readonly string _name;

            public IReadOnlyList<FieldFactory> Fields { get; private set; } = Array.Empty<FieldFactory>();

            /// <summary>
            /// Nested types are emitted after all other members; each may be a ClassFactory or a
            /// RecordFactory.
            /// </summary>
            public IReadOnlyList<TypeFactory> InnerTypes { get; private set; } = Array.Empty<TypeFactory>();

            public ClassFactory(string className)
            {
                _name = className;
            }

            public override string Name => _name;

            /// <summary>
            /// Null means no base list; a value is read by SyntaxFactory.ParseTypeName at build
            /// time, and only one base type is held.
            /// </summary>
            public string? BaseTypeName { get; private set; }

            /// <summary>
            /// The base name comes from GetTypeName, so BaseType&lt;List&lt;int&gt;&gt;() records
            /// "List&lt;int&gt;" with no namespace; a later call replaces the earlier base.
            /// </summary>
            public ClassFactory BaseType<T>() where T : class
            {
                BaseTypeName = GetTypeName(typeof(T));
                return this;
            }

            public ClassFactory BaseType(string baseType)
            {
                BaseTypeName = baseType;
                return this;
            }

            /// <summary>
            /// Appends into a new array, so fields appear in call order, and adding the same
            /// FieldFactory twice emits it twice.
            /// </summary>
            public ClassFactory AddField(FieldFactory field)
            {
                Fields = Fields.Append(field).ToArray();
                return this;
            }

            public ClassFactory AddInnerType(TypeFactory innerType)
            {
                InnerTypes = InnerTypes.Append(innerType).ToArray();
                return this;
            }

            /// <summary>
            /// Has the same effect as AddConstructor; both append, so two calls give two
            /// constructors.
            /// </summary>
            public ClassFactory WithConstructor(ConstructorFactory constructor)
            {
                return (ClassFactory)base.AddConstructor(constructor);
            }

            public new ClassFactory AddConstructor(ConstructorFactory constructor)
            {
                return (ClassFactory)base.AddConstructor(constructor);
            }

            /// <summary>
            /// Appends each property in argument order through the base list; calling it again adds
            /// more rather than replacing earlier ones.
            /// </summary>
            public ClassFactory WithProperties(params PropertyFactory[] properties)
            {
                foreach (var property in properties) base.AddProperty(property);
                return this;
            }

            public new ClassFactory AddProperty(PropertyFactory property)
            {
                return (ClassFactory)base.AddProperty(property);
            }

            public ClassFactory WithMethods(params MethodFactory[] methods)
            {
                foreach (var method in methods) base.AddMethod(method);
                return this;
            }

            public new ClassFactory AddMethod(MethodFactory method)
            {
                return (ClassFactory)base.AddMethod(method);
            }

            /// <summary>
            /// Shadows TypeFactory.Public so the chain keeps returning ClassFactory; the cast holds
            /// because the base method returns this.
            /// </summary>
            public new ClassFactory Public()
            {
                return (ClassFactory)base.Public();
            }

            public new ClassFactory Internal()
            {
                return (ClassFactory)base.Internal();
            }

            public new ClassFactory Protected()
            {
                return (ClassFactory)base.Protected();
            }

            public new ClassFactory Private()
            {
                return (ClassFactory)base.Private();
            }

            /// <summary>
            /// Once set, the static flag cannot be cleared on this builder.
            /// </summary>
            public new ClassFactory Static()
            {
                return (ClassFactory)base.Static();
            }

            /// <summary>
            /// Assembles the declaration in a fixed member order: base list, then fields, then what
            /// TypeFactory.BuildSyntax adds (modifiers, properties, constructors, methods), then
            /// nested types last. Fields and nested types are converted at this moment, so edits
            /// made to them after an earlier conversion show up in the next one.
            /// </summary>
            private ClassDeclarationSyntax BuildSyntax()
            {
                var syntax = SyntaxFactory
                    .ClassDeclaration(SyntaxFactory.Identifier(_name));

                if (BaseTypeName is not null)
                {
                    syntax = syntax.AddBaseListTypes(SyntaxFactory.SimpleBaseType(SyntaxFactory.ParseTypeName(BaseTypeName)));
                }

                syntax = syntax.AddMembers(Fields.Select(x => (MemberDeclarationSyntax)x).ToArray());

                // The shared step takes and returns TypeDeclarationSyntax, so the result is cast
                // back; it also sets the braces and the access and static modifiers.
                syntax = (ClassDeclarationSyntax)BuildSyntax(syntax);

                // Nested types convert through TypeFactory's operator, which accepts only
                // ClassFactory and RecordFactory and throws NotSupportedException for any other
                // subclass.
                syntax = syntax.AddMembers(InnerTypes.Select(x => (MemberDeclarationSyntax)x).ToArray());

                return syntax;
            }

            /// <summary>
            /// Each conversion operator runs BuildSyntax afresh, so the builder stays mutable, each
            /// conversion reflects its state at that moment, and converting twice builds two
            /// separate trees.
            /// </summary>
            public static implicit operator ClassDeclarationSyntax(ClassFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator TypeDeclarationSyntax(ClassFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator BaseTypeDeclarationSyntax(ClassFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator MemberDeclarationSyntax(ClassFactory builder)
            {
                return builder.BuildSyntax();
            }
        }

        /// <summary>
        /// Holds a constructor's statements, parameters and optional base(...) arguments. It always
        /// builds a block body, so an empty statement list gives an empty block rather than a
        /// semicolon.
        /// </summary>
        internal class ConstructorFactory : MemberFactory
        {
            private readonly string _name;

            /// <summary>
            /// Entries set through WithBody each end with a semicolon; entries from
            /// AddBodyStatements are stored exactly as passed.
            /// </summary>
            public IReadOnlyList<string> MethodBody { get; private set; } = Array.Empty<string>();

            public IReadOnlyList<MethodParameterFactory> Parameters { get; private set; } = Array.Empty<MethodParameterFactory>();

            public ConstructorFactory(string typeName)
            {
                _name = typeName;
            }

            public override string Name => _name;

            /// <summary>
            /// Null means no constructor initializer at all; an empty list still produces one.
            /// </summary>
            public IReadOnlyList<string>? BaseInitializerArguments { get; private set; }

            public ConstructorFactory WithEmptyBody()
            {
                MethodBody = Array.Empty<string>();
                return this;
            }

            /// <summary>
            /// Normalises CRLF to LF, splits at each semicolon directly followed by a newline,
            /// drops empty pieces and restores the semicolon the split removed. Example: "a =
            /// 1;\r\nb();\n" becomes "a = 1;\nb();\n", splits into "a = 1" and "b()" with the empty
            /// tail dropped, and ends as "a = 1;" and "b();". Any earlier body is replaced.
            /// </summary>
            public ConstructorFactory WithBody(string methodBody)
            {
                var statements = methodBody
                    .Replace("\r\n", "\n")
                    .Split(";\n", StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.EndsWith(";") ? x : x+";")
                    .ToArray();

                MethodBody = statements;
                return this;
            }

            /// <summary>
            /// Joins the parts with newlines and re-splits them, so a part ending in a semicolon
            /// becomes its own statement while a part without one merges with the following part:
            /// ["if (x)", "y();"] becomes the single statement "if (x)\ny();".
            /// </summary>
            public ConstructorFactory WithBody(IEnumerable<string> bodyParts)
            {
                return WithBody(String.Join("\n", bodyParts));
            }

            /// <summary>
            /// Appends the strings after any existing statements with no splitting and no semicolon
            /// added; each entry is later parsed as one statement by SyntaxFactory.ParseStatement.
            /// </summary>
            public ConstructorFactory AddBodyStatements(params string[] statements)
            {
                MethodBody = (MethodBody ?? Array.Empty<string>()).Concat(statements).ToArray();
                return this;
            }

            public ConstructorFactory AddBodyStatements(IEnumerable<string> statements)
            {
                return AddBodyStatements(statements.ToArray());
            }

            /// <summary>
            /// Replaces the whole parameter list rather than appending; calling it with no
            /// arguments clears it.
            /// </summary>
            public ConstructorFactory WithParameters(params MethodParameterFactory[] parameters)
            {
                Parameters = parameters;
                return this;
            }

            /// <summary>
            /// Returns the constructor type for chaining; the flag rules are MemberFactory's.
            /// </summary>
            public new ConstructorFactory Public()
            {
                return (ConstructorFactory)base.Public();
            }

            public new ConstructorFactory Internal()
            {
                return (ConstructorFactory)base.Internal();
            }

            public new ConstructorFactory Protected()
            {
                return (ConstructorFactory)base.Protected();
            }

            public new ConstructorFactory Private()
            {
                return (ConstructorFactory)base.Private();
            }

            public new ConstructorFactory Static()
            {
                return (ConstructorFactory)base.Static();
            }

            /// <summary>
            /// Calling this with no arguments still yields ": base()"; the strings are joined with
            /// commas into one argument list when built.
            /// </summary>
            public ConstructorFactory WithBaseInitializerArguments(params string[] arguments)
            {
                BaseInitializerArguments = arguments;
                return this;
            }

            /// <summary>
            /// Adds the shared modifiers first, then the optional base initializer, the block body
            /// and the parameter list; Name is the identifier, which a containing type replaces
            /// with its own.
            /// </summary>
            private ConstructorDeclarationSyntax BuildSyntax()
            {
                var syntax = SyntaxFactory
                    .ConstructorDeclaration(SyntaxFactory.Identifier(Name));

                syntax = (ConstructorDeclarationSyntax)BuildSyntax(syntax);

                // The joined text, e.g. "id,name" from two arguments, carries no parentheses of
                // its own, so the parsed list is given explicit open and close paren tokens.
                if (BaseInitializerArguments is not null)
                {
                    syntax = syntax.WithInitializer(
                        SyntaxFactory.ConstructorInitializer(
                            SyntaxKind.BaseConstructorInitializer,
                            SyntaxFactory.ParseArgumentList(string.Join(',', BaseInitializerArguments))
                                .WithOpenParenToken(SyntaxFactory.Token(SyntaxKind.OpenParenToken))
                                .WithCloseParenToken(SyntaxFactory.Token(SyntaxKind.CloseParenToken))
                            ));
                }

                // Each stored string becomes one statement through SyntaxFactory.ParseStatement,
                // in stored order; an empty list still yields an empty block.
                syntax = syntax.WithBody(SyntaxFactory.Block(MethodBody.Select(x => SyntaxFactory.ParseStatement(x)).ToArray()));

                // With no parameters, the empty parameter list that ConstructorDeclaration creates
                // is kept, giving "()".
                if (Parameters.Count > 0)
                {
                    syntax = syntax.WithParameterList(
                        SyntaxFactory.ParameterList().WithParameters(
                            SyntaxFactory.SeparatedList(
                                Parameters.Select(x => (ParameterSyntax)x).ToArray())));
                }
                return syntax;
            }

            public static implicit operator ConstructorDeclarationSyntax(ConstructorFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator MemberDeclarationSyntax(ConstructorFactory builder)
            {
                return builder.BuildSyntax();
            }
        }

        /// <summary>
        /// Describes one field with a single declarator; readonly and an initializer are optional
        /// and are applied after the shared modifiers.
        /// </summary>
        internal sealed class FieldFactory : MemberFactory
        {
            private readonly string _name;

            public FieldFactory(string fieldName, string fieldType)
            {
                _name = fieldName;
                TypeName = fieldType;
            }

            public override string Name => _name;

            public string TypeName { get; }

            /// <summary>
            /// Set only by Readonly(), with no way to clear it.
            /// </summary>
            public bool IsReadonly { get; private set; }

            public string? InitializationExpression { get; private set; }

            /// <summary>
            /// An expression containing a newline anywhere after its first character gets CRLF
            /// appended before it is stored, e.g. "new[]\n{ 1 }" is stored as "new[]\n{ 1 }\r\n"; a
            /// newline at index 0 alone does not count, since IndexOf must be above zero.
            /// </summary>
            public FieldFactory WithInitializer(string expression)
            {
                if (expression.IndexOf("\n") > 0)
                {
                    expression += "\r\n";
                }
                InitializationExpression = expression;
                return this;
            }

            public FieldFactory Readonly()
            {
                IsReadonly = true;
                return this;
            }

            public new FieldFactory Public()
            {
                return (FieldFactory)base.Public();
            }

            public new FieldFactory Internal()
            {
                return (FieldFactory)base.Internal();
            }

            public new FieldFactory Protected()
            {
                return (FieldFactory)base.Protected();
            }

            public new FieldFactory Private()
            {
                return (FieldFactory)base.Private();
            }

            public new FieldFactory Static()
            {
                return (FieldFactory)base.Static();
            }

            /// <summary>
            /// Builds "Type Name;" from a parsed type and one declarator, then adds static and
            /// access modifiers, then readonly, so a private static readonly int field prints as
            /// "static private readonly int _x;".
            /// </summary>
            private FieldDeclarationSyntax BuildSyntax()
            {
                var syntax = SyntaxFactory
                    .FieldDeclaration(SyntaxFactory
                        .VariableDeclaration(SyntaxFactory.ParseTypeName(TypeName), SyntaxFactory
                        .SingletonSeparatedList(SyntaxFactory
                        .VariableDeclarator(SyntaxFactory.Identifier(Name)))))
                    .WithSemicolonToken(SyntaxFactory
                        .Token(SyntaxKind.SemicolonToken));

                syntax = (FieldDeclarationSyntax)BuildSyntax(syntax);

                if (IsReadonly)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.ReadOnlyKeyword));
                }

                // The declarator is rebuilt with an equals clause because syntax nodes are
                // immutable; the declaration always holds exactly one variable, so First() is that
                // variable.
                if (InitializationExpression is not null)
                {
                    var variable = syntax.Declaration.Variables.First();
                    var declaration = syntax.Declaration.WithVariables(
                        SyntaxFactory.SingletonSeparatedList(
                            variable.WithInitializer(
                                SyntaxFactory.EqualsValueClause(SyntaxFactory.ParseExpression(InitializationExpression)))));
                    syntax = syntax.WithDeclaration(declaration);
                }

                return syntax;
            }

            public static implicit operator FieldDeclarationSyntax(FieldFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator MemberDeclarationSyntax(FieldFactory builder)
            {
                return builder.BuildSyntax();
            }
        }

        /// <summary>
        /// Shared access and static flags for members, plus the step that turns them into modifier
        /// tokens; the derived builders shadow these methods to return their own type.
        /// </summary>
        internal abstract class MemberFactory
        {
            public abstract string Name { get; }

            public bool IsPrivate { get; private set; }

            public bool IsInternal { get; private set; }

            public bool IsPublic { get; private set; }

            public bool IsProtected { get; private set; }

            public bool IsStatic { get; private set; }

            /// <summary>
            /// Public and Private clear every other access flag, while Internal and Protected clear
            /// only Private and Public and leave each other set.
            /// </summary>
            public MemberFactory Public()
            {
                IsPrivate = false;
                IsPublic = true;
                IsInternal = false;
                IsProtected = false;
                return this;
            }

            public MemberFactory Internal()
            {
                IsPrivate = false;
                IsPublic = false;
                IsInternal = true;
                return this;
            }

            /// <summary>
            /// Protected().Internal() keeps both flags and builds "internal protected", whereas
            /// Private().Protected() ends as protected alone because this clears IsPrivate, so
            /// "private protected" cannot be produced.
            /// </summary>
            public MemberFactory Protected()
            {
                IsPrivate = false;
                IsPublic = false;
                IsProtected = true;
                return this;
            }

            public MemberFactory Private()
            {
                IsPrivate = true;
                IsPublic = false;
                IsInternal = false;
                IsProtected = false;
                return this;
            }

            /// <summary>
            /// There is no way to clear the static flag once set.
            /// </summary>
            public MemberFactory Static()
            {
                IsStatic = true;
                return this;
            }

            /// <summary>
            /// Adds modifiers in a fixed order, static first and then private, internal, protected,
            /// public, whatever the call order; the derived builders add their own modifiers after
            /// these, so a public static method prints as "static public".
            /// </summary>
            protected MemberDeclarationSyntax BuildSyntax(MemberDeclarationSyntax syntax)
            {
                if (IsStatic)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.StaticKeyword));
                }

                if (IsPrivate)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.PrivateKeyword));
                }
                if (IsInternal)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.InternalKeyword));
                }
                if (IsProtected)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.ProtectedKeyword));
                }
                if (IsPublic)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.PublicKeyword));
                }

                return syntax;
            }
        }

        /// <summary>
        /// Describes one method. MethodBody null means no body, so the declaration ends with a
        /// semicolon, which is the default and also what Abstract produces; any non-null list, even
        /// an empty one, gives a block.
        /// </summary>
        internal class MethodFactory : MemberFactory
        {
            private readonly string _name;

            public IReadOnlyList<MethodParameterFactory> Parameters { get; private set; } = Array.Empty<MethodParameterFactory>();

            public MethodFactory(string methodName, string returnType)
            {
                _name = methodName;
                ReturnTypeName = returnType;
            }

            public override string Name => _name;

            /// <summary>
            /// Type text kept as given, read by SyntaxFactory.ParseTypeName at build time.
            /// </summary>
            public string ReturnTypeName { get; }

            public bool IsNew { get; private set; }

            public bool IsVirtual { get; private set; }

            public bool IsAbstract { get; private set; }

            public bool IsOverride { get; private set; }

            public bool IsSealed { get; private set; }

            public bool IsAsync { get; private set; }

            public IReadOnlyList<string>? MethodBody { get; private set; }

            /// <summary>
            /// Gives an empty block "{ }", unlike the default null body, which gives a semicolon.
            /// </summary>
            public MethodFactory WithEmptyBody()
            {
                MethodBody = Array.Empty<string>();
                return this;
            }

            /// <summary>
            /// Uses the same splitting as ConstructorFactory.WithBody: CRLF becomes LF, the text
            /// splits at semicolon-newline, empty pieces are dropped and semicolons restored.
            /// "return x + 1" with no semicolon becomes the one statement "return x + 1;".
            /// </summary>
            public MethodFactory WithBody(string methodBody)
            {
                var statements = methodBody
                    .Replace("\r\n", "\n")
                    .Split(";\n", StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.EndsWith(";") ? x : x + ";")
                    .ToArray();

                MethodBody = statements;
                return this;
            }

            public MethodFactory WithBody(IEnumerable<string> bodyParts)
            {
                return WithBody(String.Join("\n", bodyParts));
            }

            /// <summary>
            /// Starts from an empty list when MethodBody is null, so this also gives a body to a
            /// method that had none, such as one after Abstract.
            /// </summary>
            public MethodFactory AddBodyStatements(params string[] statements)
            {
                MethodBody = (MethodBody ?? Array.Empty<string>()).Concat(statements).ToArray();
                return this;
            }

            public MethodFactory AddBodyStatements(IEnumerable<string> statements)
            {
                return AddBodyStatements(statements.ToArray());
            }

            /// <summary>
            /// Replaces rather than appends; no arguments clears the list.
            /// </summary>
            public MethodFactory WithParameters(params MethodParameterFactory[] parameters)
            {
                Parameters = parameters;
                return this;
            }

            public new MethodFactory Public()
            {
                return (MethodFactory)base.Public();
            }

            public new MethodFactory Internal()
            {
                return (MethodFactory)base.Internal();
            }

            public new MethodFactory Protected()
            {
                return (MethodFactory)base.Protected();
            }

            public new MethodFactory Private()
            {
                return (MethodFactory)base.Private();
            }

            public new MethodFactory Static()
            {
                return (MethodFactory)base.Static();
            }

            /// <summary>
            /// Clears abstract and virtual but leaves sealed, so Sealed().Override() and
            /// Override().Sealed() both build "sealed override".
            /// </summary>
            public MethodFactory Override()
            {
                IsAbstract = false;
                IsVirtual = false;
                IsOverride = true;
                return this;
            }

            /// <summary>
            /// Clears sealed, override and abstract, so it cancels any of those set earlier.
            /// </summary>
            public MethodFactory Virtual()
            {
                IsAbstract = false;
                IsSealed = false;
                IsVirtual = true;
                IsOverride = false;
                return this;
            }

            /// <summary>
            /// Leaves the override flag as it is, so it can be combined with Override in either
            /// order.
            /// </summary>
            public MethodFactory Sealed()
            {
                IsAbstract = false;
                IsSealed = true;
                IsVirtual = false;
                return this;
            }

            /// <summary>
            /// Also drops the body so the method builds with a semicolon; a body set before this
            /// call is lost, so set it afterwards if one is wanted.
            /// </summary>
            public MethodFactory Abstract()
            {
                IsAbstract = true;
                IsSealed = false;
                IsVirtual = false;
                IsOverride = false;
                MethodBody = null;
                return this;
            }

            public MethodFactory New()
            {
                IsNew = true;
                return this;
            }

            public MethodFactory Async()
            {
                IsAsync = true;
                return this;
            }

            /// <summary>
            /// After static and access, the remaining modifiers come out in a fixed order: new,
            /// abstract, virtual, sealed, override, async. Public().Override().Async() therefore
            /// prints "public override async", and MethodBody decides between a block and a
            /// semicolon.
            /// </summary>
            private MethodDeclarationSyntax BuildSyntax()
            {
                var syntax = SyntaxFactory
                    .MethodDeclaration(SyntaxFactory.ParseTypeName(ReturnTypeName), SyntaxFactory.Identifier(Name));

                syntax = (MethodDeclarationSyntax)BuildSyntax(syntax);

                if (IsNew)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.NewKeyword));
                }
                if (IsAbstract)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.AbstractKeyword));
                }
                if (IsVirtual)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.VirtualKeyword));
                }
                if (IsSealed)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.SealedKeyword));
                }
                if (IsOverride)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.OverrideKeyword));
                }
                if (IsAsync)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.AsyncKeyword));
                }

                if (MethodBody is not null)
                {
                    syntax = syntax.WithBody(SyntaxFactory.Block(MethodBody.Select(x => SyntaxFactory.ParseStatement(x)).ToArray()));
                }
                else
                {
                    syntax = syntax.WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken));
                }

                // With no parameters the default empty list is kept, giving "()".
                if (Parameters.Count > 0)
                {
                    syntax = syntax.WithParameterList(
                        SyntaxFactory.ParameterList().WithParameters(
                            SyntaxFactory.SeparatedList(
                                Parameters.Select(x => (ParameterSyntax)x).ToArray())));
                }
                return syntax;
            }

            public static implicit operator MethodDeclarationSyntax(MethodFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator MemberDeclarationSyntax(MethodFactory builder)
            {
                return builder.BuildSyntax();
            }
        }

        /// <summary>
        /// Holds a parameter's name and type text; conversion produces "Type name" with no
        /// modifiers or default value.
        /// </summary>
        internal class MethodParameterFactory
        {
            public MethodParameterFactory(string parameterName, string parameterType)
            {
                Name = parameterName;
                TypeName = parameterType;
            }

            public string Name { get; }

            public string TypeName { get; }

            private ParameterSyntax BuildSyntax()
            {
                return SyntaxFactory.Parameter(SyntaxFactory.Identifier(Name)).WithType(SyntaxFactory.ParseTypeName(TypeName));
            }

            public static implicit operator ParameterSyntax(MethodParameterFactory builder)
            {
                return builder.BuildSyntax();
            }
        }

        /// <summary>
        /// Collects top-level types for one block-scoped namespace; AddTypes appends, keeping
        /// earlier types and their order.
        /// </summary>
        internal class NamespaceFactory
        {
            public IReadOnlyList<TypeFactory> Types { get; private set; } = Array.Empty<TypeFactory>();

            public NamespaceFactory(string namespaceName)
            {
                Name = namespaceName;
            }

            public string Name { get; init; }

            public NamespaceFactory AddTypes(params TypeFactory[] types)
            {
                Types = Types.Concat(types).ToArray();
                return this;
            }

            /// <summary>
            /// Each type goes through TypeFactory's conversion to TypeDeclarationSyntax, which
            /// throws NotSupportedException for anything other than ClassFactory or RecordFactory.
            /// </summary>
            private NamespaceDeclarationSyntax BuildSyntax()
            {
                var syntax = SyntaxFactory.NamespaceDeclaration(SyntaxFactory.ParseName(Name));

                var members = Types.Select(x => ((TypeDeclarationSyntax)x)).ToArray();

                return syntax.AddMembers(members);
            }

            public static implicit operator NamespaceDeclarationSyntax(NamespaceFactory builder)
            {
                return builder.BuildSyntax();
            }
        }

        /// <summary>
        /// Describes a property through independent get, set and init flags, where get and set each
        /// may have expression or block text, plus an optional initializer. Later calls overwrite
        /// the accessor text set by earlier ones rather than accumulating.
        /// </summary>
        internal sealed class PropertyFactory : MemberFactory
        {
            private readonly string _name;

            public IReadOnlyList<string> GetMethodBody { get; private set; } = Array.Empty<string>();

            public IReadOnlyList<string> SetMethodBody { get; private set; } = Array.Empty<string>();

            public PropertyFactory(string propertyName, string propertyType)
            {
                _name = propertyName;
                TypeName = propertyType;
            }

            public override string Name => _name;

            public string TypeName { get; }

            public bool IsNew { get; private set; }

            public bool IsVirtual { get; private set; }

            public bool IsAbstract { get; private set; }

            public bool IsOverride { get; private set; }

            public bool IsSealed { get; private set; }

            public bool IsRequired { get; private set; }

            public bool HasGet { get; private set; }

            public bool HasSet { get; private set; }

            public bool HasInit { get; private set; }

            /// <summary>
            /// When set, this takes precedence over GetMethodBody at build time.
            /// </summary>
            public string? GetMethodExpression { get; private set; }

            public string? SetMethodExpression { get; private set; }

            public string? InitializationExpression { get; private set; }

            /// <summary>
            /// Resets the getter to an auto accessor "get;" by clearing expression and body; unlike
            /// the expression and body variants it leaves IsAbstract as it was, so it fits abstract
            /// properties.
            /// </summary>
            public PropertyFactory Get()
            {
                HasGet = true;
                GetMethodExpression = null;
                GetMethodBody = Array.Empty<string>();
                return this;
            }

            /// <summary>
            /// Clears any block body and the abstract flag, giving "get =&gt; expression;".
            /// </summary>
            public PropertyFactory GetWithExpression(string expression)
            {
                HasGet = true;
                GetMethodExpression = expression;
                GetMethodBody = Array.Empty<string>();
                IsAbstract = false;
                return this;
            }

            /// <summary>
            /// Splits the text into statements like MethodFactory.WithBody; if nothing remains
            /// after splitting, e.g. for an empty string, the getter builds as an auto "get;"
            /// because BuildSyntax checks for an empty body.
            /// </summary>
            public PropertyFactory GetWithBody(string getterBody)
            {
                var statements = getterBody
                    .Replace("\r\n", "\n")
                    .Split(";\n", StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.EndsWith(";") ? x : x + ";").ToArray();

                HasGet = true;
                GetMethodExpression = null;
                GetMethodBody = statements;
                IsAbstract = false;
                return this;
            }

            /// <summary>
            /// Each setter variant clears HasInit, so a later Set, SetWithExpression or SetWithBody
            /// removes an earlier Init.
            /// </summary>
            public PropertyFactory Set()
            {
                HasSet = true;
                HasInit = false;
                SetMethodExpression = null;
                SetMethodBody = Array.Empty<string>();
                return this;
            }

            public PropertyFactory SetWithExpression(string expression)
            {
                HasSet = true;
                HasInit = false;
                SetMethodExpression = expression;
                SetMethodBody = Array.Empty<string>();
                IsAbstract = false;
                return this;
            }

            public PropertyFactory SetWithBody(string setterBody)
            {
                var statements = setterBody
                    .Replace("\r\n", "\n")
                    .Split(";\n", StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.EndsWith(";") ? x : x + ";").ToArray();

                HasSet = true;
                HasInit = false;
                SetMethodExpression = null;
                SetMethodBody = statements;
                IsAbstract = false;
                return this;
            }

            /// <summary>
            /// Adds an auto "init;" accessor; it has no expression or body variant.
            /// </summary>
            public PropertyFactory Init()
            {
                HasInit = true;
                return this;
            }

            /// <summary>
            /// Produces " = expression;" after the accessor list; the text is parsed only when the
            /// property is built.
            /// </summary>
            public PropertyFactory WithInitializer(string expression)
            {
                InitializationExpression = expression;
                return this;
            }

            public new PropertyFactory Public()
            {
                return (PropertyFactory)base.Public();
            }

            public new PropertyFactory Internal()
            {
                return (PropertyFactory)base.Internal();
            }

            public new PropertyFactory Protected()
            {
                return (PropertyFactory)base.Protected();
            }

            public new PropertyFactory Private()
            {
                return (PropertyFactory)base.Private();
            }

            public new PropertyFactory Static()
            {
                return (PropertyFactory)base.Static();
            }

            /// <summary>
            /// The required modifier is emitted last among this builder's modifiers.
            /// </summary>
            public PropertyFactory Required()
            {
                IsRequired = true;
                return this;
            }

            /// <summary>
            /// Like MethodFactory.Override, clears abstract and virtual but leaves sealed.
            /// </summary>
            public PropertyFactory Override()
            {
                IsAbstract = false;
                IsVirtual = false;
                IsOverride = true;
                return this;
            }

            public PropertyFactory Virtual()
            {
                IsAbstract = false;
                IsSealed = false;
                IsVirtual = true;
                IsOverride = false;
                return this;
            }

            public PropertyFactory Sealed()
            {
                IsAbstract = false;
                IsSealed = true;
                IsVirtual = false;
                return this;
            }

            /// <summary>
            /// Clears every accessor body and expression but keeps HasGet, HasSet and HasInit, so
            /// declared accessors build as "get;", "set;" and "init;". Calling an expression or
            /// body variant afterwards clears the abstract flag again.
            /// </summary>
            public PropertyFactory Abstract()
            {
                IsAbstract = true;
                IsSealed = false;
                IsVirtual = false;
                IsOverride = false;
                SetMethodBody = Array.Empty<string>();
                GetMethodBody = Array.Empty<string>();
                SetMethodExpression = null;
                GetMethodExpression = null;
                return this;
            }

            public PropertyFactory New()
            {
                IsNew = true;
                return this;
            }

            /// <summary>
            /// After static and access, the remaining modifiers follow a fixed order: new,
            /// abstract, virtual, sealed, override, required. Accessors are added as get, set, init
            /// regardless of call order, and an initializer comes last.
            /// </summary>
            private PropertyDeclarationSyntax BuildSyntax()
            {
                var syntax = SyntaxFactory
                    .PropertyDeclaration(SyntaxFactory.ParseTypeName(TypeName), SyntaxFactory.Identifier(Name));

                syntax = (PropertyDeclarationSyntax)BuildSyntax(syntax);

                if (IsNew)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.NewKeyword));
                }
                if (IsAbstract)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.AbstractKeyword));
                }
                if (IsVirtual)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.VirtualKeyword));
                }
                if (IsSealed)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.SealedKeyword));
                }
                if (IsOverride)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.OverrideKeyword));
                }
                if (IsRequired)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.RequiredKeyword));
                }

                if (HasGet)
                {
                    // Per accessor: no expression and no statements gives "get;", an expression
                    // wins over a body, and otherwise the statements form a block. The set
                    // accessor below follows the same three cases.
                    if (GetMethodExpression == null && GetMethodBody.Count == 0)
                    {
                        syntax = syntax.AddAccessorListAccessors(
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                                .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
                    }
                    else if (GetMethodExpression != null)
                    {
                        syntax = syntax.AddAccessorListAccessors(
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                                .WithExpressionBody(SyntaxFactory.ArrowExpressionClause(SyntaxFactory.ParseExpression(GetMethodExpression)))
                                .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
                    }
                    else
                    {
                        syntax = syntax.AddAccessorListAccessors(
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration)
                                .WithBody(SyntaxFactory.Block(GetMethodBody.Select(x => SyntaxFactory.ParseStatement(x)).ToArray())));
                    }
                }

                if (HasSet)
                {
                    if (SetMethodExpression == null && SetMethodBody.Count == 0)
                    {
                        syntax = syntax.AddAccessorListAccessors(
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.SetAccessorDeclaration)
                                .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
                    }
                    else if (SetMethodExpression != null)
                    {
                        syntax = syntax.AddAccessorListAccessors(
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.SetAccessorDeclaration)
                                .WithExpressionBody(SyntaxFactory.ArrowExpressionClause(SyntaxFactory.ParseExpression(SetMethodExpression)))
                                .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
                    }
                    else
                    {
                        syntax = syntax.AddAccessorListAccessors(
                            SyntaxFactory.AccessorDeclaration(SyntaxKind.SetAccessorDeclaration)
                                .WithBody(SyntaxFactory.Block(SetMethodBody.Select(x => SyntaxFactory.ParseStatement(x)).ToArray())));
                    }
                }

                if (HasInit)
                {
                    syntax = syntax.AddAccessorListAccessors(
                        SyntaxFactory.AccessorDeclaration(SyntaxKind.InitAccessorDeclaration)
                            .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken)));
                }

                // C# needs a semicolon after a property initializer, so it is set along with the
                // equals clause, giving e.g. "public int Count { get; set; } = 0;".
                if (InitializationExpression is not null)
                {
                    syntax = syntax.WithInitializer(
                            SyntaxFactory.EqualsValueClause(SyntaxFactory.ParseExpression(InitializationExpression)))
                        .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken));
                }

                return syntax;
            }

            public static implicit operator PropertyDeclarationSyntax(PropertyFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator MemberDeclarationSyntax(PropertyFactory builder)
            {
                return builder.BuildSyntax();
            }
        }

        /// <summary>
        /// Mirrors ClassFactory with the record keyword: the same base type, fields, inner types
        /// and member order, and the same TypeFactory step for modifiers, properties, constructors
        /// and methods.
        /// </summary>
        internal sealed class RecordFactory : TypeFactory
        {
            private readonly string _name;

            public IReadOnlyList<FieldFactory> Fields { get; private set; } = Array.Empty<FieldFactory>();

            public IReadOnlyList<TypeFactory> InnerTypes { get; private set; } = Array.Empty<TypeFactory>();

            public RecordFactory(string recordName)
            {
                _name = recordName;
            }

            public override string Name => _name;

            public string? BaseTypeName { get; private set; }

            public RecordFactory BaseType<T>() where T : class
            {
                BaseTypeName = GetTypeName(typeof(T));
                return this;
            }

            public RecordFactory BaseType(string baseType)
            {
                BaseTypeName = baseType;
                return this;
            }

            /// <summary>
            /// Appends into a new array, so fields keep call order and come before all other
            /// members.
            /// </summary>
            public RecordFactory AddField(FieldFactory field)
            {
                Fields = Fields.Append(field).ToArray();
                return this;
            }

            public RecordFactory AddInnerType(TypeFactory innerType)
            {
                InnerTypes = InnerTypes.Append(innerType).ToArray();
                return this;
            }

            public RecordFactory WithConstructor(ConstructorFactory constructor)
            {
                return (RecordFactory)base.AddConstructor(constructor);
            }

            public new RecordFactory AddConstructor(ConstructorFactory constructor)
            {
                return (RecordFactory)base.AddConstructor(constructor);
            }

            public RecordFactory WithProperties(params PropertyFactory[] properties)
            {
                foreach (var property in properties) base.AddProperty(property);
                return this;
            }

            public new RecordFactory AddProperty(PropertyFactory property)
            {
                return (RecordFactory)base.AddProperty(property);
            }

            public RecordFactory WithMethods(params MethodFactory[] methods)
            {
                foreach (var method in methods) base.AddMethod(method);
                return this;
            }

            public new RecordFactory AddMethod(MethodFactory method)
            {
                return (RecordFactory)base.AddMethod(method);
            }

            public new RecordFactory Public()
            {
                return (RecordFactory)base.Public();
            }

            public new RecordFactory Internal()
            {
                return (RecordFactory)base.Internal();
            }

            public new RecordFactory Protected()
            {
                return (RecordFactory)base.Protected();
            }

            public new RecordFactory Private()
            {
                return (RecordFactory)base.Private();
            }

            public new RecordFactory Static()
            {
                return (RecordFactory)base.Static();
            }

            /// <summary>
            /// The declaration starts from the record keyword and name only; braces, modifiers,
            /// properties, constructors and methods come from TypeFactory.BuildSyntax, with fields
            /// added before it and nested types after it.
            /// </summary>
            private RecordDeclarationSyntax BuildSyntax()
            {
                var syntax = SyntaxFactory
                    .RecordDeclaration(SyntaxFactory.Token(SyntaxKind.RecordKeyword), SyntaxFactory.Identifier(_name));

                if (BaseTypeName is not null)
                {
                    syntax = syntax.AddBaseListTypes(SyntaxFactory.SimpleBaseType(SyntaxFactory.ParseTypeName(BaseTypeName)));
                }

                syntax = syntax.AddMembers(Fields.Select(x => (MemberDeclarationSyntax)x).ToArray());

                // Cast back because the shared step returns TypeDeclarationSyntax.
                syntax = (RecordDeclarationSyntax)BuildSyntax(syntax);

                syntax = syntax.AddMembers(InnerTypes.Select(x => (MemberDeclarationSyntax)x).ToArray());
                return syntax;
            }

            public static implicit operator RecordDeclarationSyntax(RecordFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator TypeDeclarationSyntax(RecordFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator BaseTypeDeclarationSyntax(RecordFactory builder)
            {
                return builder.BuildSyntax();
            }

            public static implicit operator MemberDeclarationSyntax(RecordFactory builder)
            {
                return builder.BuildSyntax();
            }
        }

        /// <summary>
        /// Common state for class and record builders: constructors, properties, methods, access
        /// flags and static. Derived builders call BuildSyntax between adding fields and adding
        /// nested types.
        /// </summary>
        internal abstract class TypeFactory
        {
            public abstract string Name { get; }

            public IReadOnlyList<ConstructorFactory> Constructors { get; private set; } = Array.Empty<ConstructorFactory>();

            public IReadOnlyList<PropertyFactory> Properties { get; private set; } = Array.Empty<PropertyFactory>();

            public IReadOnlyList<MethodFactory> Methods { get; private set; } = Array.Empty<MethodFactory>();

            public bool IsPrivate { get; private set; }

            public bool IsInternal { get; private set; }

            public bool IsPublic { get; private set; }

            public bool IsProtected { get; private set; }

            public bool IsStatic { get; private set; }

            /// <summary>
            /// Appends into a new array, keeping earlier entries; call order is the order the
            /// members appear in the output.
            /// </summary>
            public TypeFactory AddConstructor(ConstructorFactory constructor)
            {
                Constructors = Constructors.Append(constructor).ToArray();
                return this;
            }

            public TypeFactory AddProperty(PropertyFactory property)
            {
                Properties = Properties.Append(property).ToArray();
                return this;
            }

            public TypeFactory AddMethod(MethodFactory method)
            {
                Methods = Methods.Append(method).ToArray();
                return this;
            }

            /// <summary>
            /// Access flags behave as in MemberFactory: Public and Private clear all others,
            /// Internal and Protected clear only Private and Public.
            /// </summary>
            public TypeFactory Public()
            {
                IsPrivate = false;
                IsPublic = true;
                IsInternal = false;
                IsProtected = false;
                return this;
            }

            public TypeFactory Internal()
            {
                IsPrivate = false;
                IsPublic = false;
                IsInternal = true;
                return this;
            }

            public TypeFactory Protected()
            {
                IsPrivate = false;
                IsPublic = false;
                IsProtected = true;
                return this;
            }

            public TypeFactory Private()
            {
                IsPrivate = true;
                IsPublic = false;
                IsInternal = false;
                IsProtected = false;
                return this;
            }

            public TypeFactory Static()
            {
                IsStatic = true;
                return this;
            }

            /// <summary>
            /// Sets explicit braces, adds static and access modifiers in a fixed order, then
            /// appends properties, constructors and methods in that order after the members the
            /// caller has already added.
            /// </summary>
            protected TypeDeclarationSyntax BuildSyntax(TypeDeclarationSyntax syntax)
            {
                syntax = syntax
                    .WithOpenBraceToken(SyntaxFactory.Token(SyntaxKind.OpenBraceToken))
                    .WithCloseBraceToken(SyntaxFactory.Token(SyntaxKind.CloseBraceToken));

                if (IsStatic)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.StaticKeyword));
                }

                if (IsPrivate)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.PrivateKeyword));
                }

                if (IsInternal)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.InternalKeyword));
                }

                if (IsProtected)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.ProtectedKeyword));
                }

                if (IsPublic)
                {
                    syntax = syntax.AddModifiers(SyntaxFactory.Token(SyntaxKind.PublicKeyword));
                }

                syntax = syntax.AddMembers(Properties.Select(x => (MemberDeclarationSyntax)x).ToArray());

                // Each constructor is renamed to the type's identifier, so the name given to
                // Constructor(...), or the "NotSpecified" placeholder, never appears:
                // Class("Order").AddConstructor(Constructor()) builds "Order()".
                syntax = syntax.AddMembers(Constructors.Select(x => ((ConstructorDeclarationSyntax)x).WithIdentifier(syntax.Identifier)).ToArray());

                syntax = syntax.AddMembers(Methods.Select(x => (MemberDeclarationSyntax)x).ToArray());

                return syntax;
            }

            /// <summary>
            /// Dispatches on the runtime type to the derived builder's operator; any other
            /// TypeFactory subclass throws NotSupportedException. NamespaceFactory relies on this
            /// to convert its types.
            /// </summary>
            public static implicit operator TypeDeclarationSyntax(TypeFactory builder)
            {
                if (builder is ClassFactory classFactory)
                {
                    return classFactory;
                }
                if (builder is RecordFactory recordFactory)
                {
                    return recordFactory;
                }
                throw new NotSupportedException();
            }

            /// <summary>
            /// The same dispatch for MemberDeclarationSyntax, used when a class or record is nested
            /// through AddInnerType.
            /// </summary>
            public static implicit operator MemberDeclarationSyntax(TypeFactory builder)
            {
                if (builder is ClassFactory classFactory)
                {
                    return classFactory;
                }
                if (builder is RecordFactory recordFactory)
                {
                    return recordFactory;
                }
                throw new NotSupportedException();
            }
        }
    }
}
