/*
 * Immutable request and response shapes for fetching one, many or all `MdmEntity` records of a
 * type by `EntityType` name, and for deleting one with the requesting login and source application
 * recorded. Every entity carries a single `MdmEntityVersion` whose model is held as raw JSON text,
 * along with who created it, from which application, and when.
 */
using System;
using System.Collections.Generic;

namespace Cyriren.Mdm;

public class GetModelResponse
{
    /// <summary>
    /// Required, so a response cannot be built without an entity, a matched version and an explicit
    /// choice for the deletion flag.
    /// </summary>
    public required MdmEntity Entity { get; init; }

    public required MdmEntityVersion MatchedVersion { get; init; }

    public bool IsDeleted { get; init; }
}

public class GetModelRequest
{
    public string EntityType { get; init; }

    public Guid EntityId { get; init; }

    public bool IncludeDeleted { get; init; }
}

public class GetManyModelsRequest
{
    public string EntityType { get; init; }

    public List<Guid> EntityIds { get; init; }
}

public class GetManyModelsResponse
{
    public required List<MdmEntity> Entities { get; init; }
}

public class LoadAllModelsRequest
{
    public string EntityType { get; init; }
}

public class LoadAllModelsResponse
{
    public List<MdmEntity> Entities { get; init; }
}

public class DeleteModelRequest
{
    public string EntityType { get; init; }

    public string SourceApplication { get; init; }

    public string RequestorLogin { get; init; }

    public Guid EntityId { get; init; }
}

public class DeleteModelResponse
{
    /// <summary>
    /// Nullable, so a delete response can be built without any version id.
    /// </summary>
    public Guid? VersionId { get; init; }
}

public class MdmEntity
{
    public required Guid Id { get; init; }

    /// <summary>
    /// Each entity holds exactly one version object; any history of earlier versions is not part of
    /// this shape.
    /// </summary>
    public required MdmEntityVersion Version { get; init; }

    public required DateTime Created { get; init; }
}

public class MdmEntityVersion
{
    public required Guid Id { get; init; }

    /// <summary>
    /// The model as serialized JSON text, left for the caller to deserialize into a concrete type.
    /// </summary>
    public required string ModelJson { get; init; }

    public required DateTime Created { get; init; }

    public required string CreatorLogin { get; init; }

    public required string SourceApplication { get; init; }
}
