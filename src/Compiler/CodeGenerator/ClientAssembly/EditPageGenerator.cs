/*
 * Generates an internal edit page per entity, derived from EditFormPage of that entity. Each
 * property contributes one member from its default edit field. The constructor lists those members
 * as content, picks the title by whether a model was passed, and supplies a factory for new
 * models. The Setup and UpdateModel overrides each open with a local copy of Model, followed by
 * one metadata-built statement per property in property order.
 */
using System.Linq;
using System.Collections.Generic;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using Cyriren.Mdm.Compiler;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;
using System;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    internal class EditPageGenerator : CodeGenerator<EntityAssociatedTypesScript, MdmEntityType>
    {
        public sealed override void Build(EntityAssociatedTypesScript content, MdmEntityType entity)
        {
            var editPageType = Class($"{entity.Name}EditPage")
                .Internal()
                .BaseType($"EditFormPage<{entity.Name}>");

            foreach (var property in entity.Properties)
            {
                AddPropertyField(editPageType, property);
            }

            AddConstructor(editPageType, entity);

            AddSetupMethod(editPageType, entity);

            AddUpdateModelMethod(editPageType, entity);

            content.Using.Add("System");
            content.Using.Add("Cyriren.Presentation.Elements");
            content.Types.Add(editPageType);
        }

        private void AddPropertyField(ClassFactory classBuilder, MdmEntityProperty property)
        {
            var editFieldProperty = property.GetDefaultEditFieldProperty();
            
            classBuilder.AddProperty(editFieldProperty);
        }
        
        private void AddConstructor(ClassFactory type, MdmEntityType entity)
        {
            // The constructor passes the bare property names to Content.AddRange, so they resolve
            // to the page's own members of those names; for properties Name and Customer this
            // yields Content.AddRange(Name, Customer).
            var joinedPropertyArguments = string.Join(", ", entity.Properties.Select(x => x.Name));

            // Root entity records carry an init-only Id (see the record generator), so new root
            // models get a fresh Guid; nested entity records have no Id, so their factory is a
            // plain constructor call.
            var createModelDelegateBody = $"() => new {entity.Name}() {{ Id = Guid.NewGuid() }};";
            if (entity is NestedMdmEntityType)
            {
                createModelDelegateBody = $"() => new {entity.Name}();";
            }

            // A null model selects the new-object title and any other model selects the editing
            // title. The delete button is hidden, and the nested-reference statements are added as
            // further constructor statements.
            type.AddConstructor(Constructor()
                .Public()
                .WithParameters(MethodParameter("model", $"{entity.Name}?"))
                .WithBaseInitializerArguments(["model"])
                .WithBody($@"
                    Title = model is null ? ""Новый объект"": ""Редактирование объекта"";
                    Content.AddRange({joinedPropertyArguments});
                    DeleteButton.Hidden = true;
                    CreateModelDelegate = {createModelDelegateBody};")
                .AddBodyStatements(GenerateContentPropertiesInitializers(entity)));
        }

        /// <summary>
        /// Yields constructor statements only for nested-type references. A single reference gets a
        /// fixed empty text, a factory for the referenced type's edit page and an item builder; a
        /// collection gets the factory and the item builder only. Other property kinds produce
        /// nothing.
        /// </summary>
        private IEnumerable<string> GenerateContentPropertiesInitializers(MdmEntityType entity)
        {
            foreach (var property in entity.Properties)
            {
                if (property is MdmNestedTypeReferenceProperty referenceProperty)
                {
                    var referenceType = property.FindReferenceType(entity);
                    yield return $"{referenceProperty.Name}.EmptyText = \"Не указано\";";
                    yield return $"{referenceProperty.Name}.CreateItemPageDelegate = x => new {referenceProperty.ReferenceType}EditPage(x);";
                    yield return $"{referenceProperty.Name}.RegisterBuildItemDelegate({referenceType.BuildItemInitializationStatements()});";
                }
                else if (property is MdmNestedTypeReferenceCollectionProperty nestedCollection)
                {
                    var referenceType = property.FindReferenceType(entity);
                    yield return $"{nestedCollection.Name}.CreateItemPageDelegate = x => new {nestedCollection.ReferenceType}EditPage(x);";
                    yield return $"{nestedCollection.Name}.RegisterBuildItemDelegate({referenceType.BuildItemInitializationStatements()});";
                }
            }
        }

        private void AddSetupMethod(ClassFactory type, MdmEntityType entity)
        {
            // The body opens with a local named model, which is available to every property
            // statement appended after it.
            var statements = new List<string>
            {
                "var model = Model;"
            };

            AddPropertiesSetupMethodStatements(statements, entity.Properties);

            type.AddMethod(Action("Setup")
                .Protected()
                .Override()
                .WithBody(statements));
        }

        private void AddPropertiesSetupMethodStatements(List<string> statements, IReadOnlyList<MdmEntityProperty> properties)
        {
            foreach (var property in properties)
            {
                statements.Add(property.BuildSetupStatementForEditPage());
            }
        }

        private void AddUpdateModelMethod(ClassFactory type, MdmEntityType entity)
        {
            // As in Setup, the body opens with the local model, followed by one update statement
            // per property in declaration order.
            var statements = new List<string>
            {
                "var model = Model;"
            };

            AddPropertiesUpdateModelMethodStatements(statements, entity.Properties);

            type.AddMethod(Action("UpdateModel")
                .Protected()
                .Override()
                .WithBody(statements));
        }

        private void AddPropertiesUpdateModelMethodStatements(List<string> statements, IReadOnlyList<MdmEntityProperty> properties)
        {
            foreach (var property in properties)
            {
                statements.Add(property.BuildUpdateStatementForEditPage());
            }
        }
    }
}
