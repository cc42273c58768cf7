/*
 * Abstract base for entity type descriptors that ties each descriptor to its CLR type T, which it
 * exposes through the explicit EntityType member.
 */
using System;
using Cyriren.SearchEngine;

namespace Cyriren.Mdm
{
    public abstract class EntityTypeDescriptor<T> : IEntityTypeDescriptor
    {
        public abstract string TypeName { get; }

        public abstract ISearchIndexDefinition SearchIndexDefinition { get; }
        
        public abstract Query BuildSimpleSearchQuery(string term);
        
        Type IEntityTypeDescriptor.EntityType => typeof(T);
    }
}
