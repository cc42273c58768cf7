namespace Cyriren.Mdm;

/// <summary>
/// The server's operations on stored models; the HTTP handlers and the interceptor chains call it.
/// </summary>
public interface IMdmServer
{
    Task<GetModelResponse> Get(GetModelRequest request, CancellationToken cancellation);

    Task<GetManyModelsResponse> GetMany(GetManyModelsRequest request, CancellationToken cancellation);

    Task<LoadAllModelsResponse> LoadAll(LoadAllModelsRequest request, CancellationToken cancellation);

    Task<SearchModelsResponse> Search(SearchModelsRequest request, CancellationToken cancellation);

    Task<SaveModelResponse> Save(SaveModelRequest request, CancellationToken cancellation);

    Task<DeleteModelResponse> Delete(DeleteModelRequest request, CancellationToken cancellationToken);

    Task<GetAllVersionsResponse> GetAllVersions(GetAllVersionsRequest request, CancellationToken cancellationToken);
}

/// <summary>
/// The rest of the save chain, as an interceptor sees it.
/// </summary>
public interface IMdmSaveCommand
{
    Task<SaveModelResponse> Save(SaveModelRequest request, CancellationToken cancellationToken);
}

/// <summary>
/// Registered by the host; may change the request or the response, or stop the save by not calling
/// the command.
/// </summary>
public interface IMdmSaveCommandInterceptor
{
    Task<SaveModelResponse> Save(SaveModelRequest request, IMdmSaveCommand command, CancellationToken cancellationToken);
}

public interface IMdmDeleteCommand
{
    Task<DeleteModelResponse> Delete(DeleteModelRequest request, CancellationToken cancellationToken);
}

public interface IMdmDeleteCommandInterceptor
{
    Task<DeleteModelResponse> Delete(DeleteModelRequest request, IMdmDeleteCommand command, CancellationToken cancellationToken);
}

public interface IMdmSearchQuery
{
    Task<SearchModelsResponse> Search(SearchModelsRequest request, CancellationToken cancellationToken);
}

public interface IMdmSearchQueryInterceptor
{
    Task<SearchModelsResponse> Search(SearchModelsRequest request, IMdmSearchQuery query, CancellationToken cancellationToken);
}
