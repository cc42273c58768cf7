/*
 * Provides the Entity Framework implementation of the MDM storage, where each model row points
 * through CurrentVersionId to one row of its version history. Reads join each model that is not
 * deleted with its current version and attach that version through BuildModelEntity.
 * InsertModelVersion creates or revives a model and appends a version only when the JSON changed.
 * DeleteModel sets IsDeleted and appends a marker version with empty ModelJson, leaving
 * CurrentVersionId on the last data version. Every query except UpdateSchema logs any failure,
 * including cancellation, and rethrows it with the original stack trace.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Cyriren.Mdm.Storage.EF;

/// <summary>Реализация абстрактного интерфейса хранилища на EF.</summary>
internal class MdmStorage(MdmDbContext dbContext, ILogger<MdmStorage> logger) : IMdmStorage
{
    private readonly MdmDbContext _dbContext = dbContext;
    
    private readonly ILogger<MdmStorage> _logger = logger;

    /// <inheritdoc/>
    public async Task<ModelEntity?> GetEntityById(string modelType, Guid id, CancellationToken cancellation)
    {
        var db = _dbContext;

        // Delegates to the private overload that takes the context explicitly, so
        // InsertModelVersion can run the same read inside its open transaction.
        return await GetEntityById(db, modelType, id, cancellation);
    }

    /// <inheritdoc/>
    public async Task<(ModelEntity, ModelVersionEntity)?> GetModelReference(string modelType, Guid id, CancellationToken cancellation)
    {
        try
        {
            // This is an inner join, so a model whose CurrentVersionId matches no version row is
            // treated as not found, the same as a deleted model.
            var data = await _dbContext.Models.AsNoTracking()
                .Where(x => x.Type == modelType && x.Id == id && !x.IsDeleted)
                .Join(
                    _dbContext.ModelsVersions,
                    model => model.CurrentVersionId,
                    version => version.Id,
                    (model, version) => new
                    {
                        Model = model,
                        Version = version
                    }
                )
                .FirstOrDefaultAsync(cancellation);

            if (data == null) return null;

            // The returned version is the same object that BuildModelEntity sets as the model's
            // CurrentVersion.
            var model = BuildModelEntity(data.Model, data.Version);
            var version = data.Version;

            return (model, version);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при запросе сущности по идентификатору из СУБД");
            
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<List<ModelEntity>> GetEntitiesByIds(string modelType, List<Guid> ids, CancellationToken cancellation)
    {
        try
        {
            // ids.Contains becomes an IN filter, so an empty list yields an empty result.
            // Duplicate ids give one row per model, unknown ids are dropped silently, and result
            // order is not tied to the order of ids.
            var data = await _dbContext.Models.AsNoTracking()
                .Where(x => x.Type == modelType && ids.Contains(x.Id) && !x.IsDeleted)
                .Join(
                    _dbContext.ModelsVersions,
                    model => model.CurrentVersionId,
                    version => version.Id,
                    (model, version) => new
                    {
                        Model = model,
                        Version = version
                    }
                )
                .ToListAsync(cancellation);

            return [.. data.Select(x => BuildModelEntity(x.Model, x.Version))];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при запросе сущностей по списку идентификаторов из СУБД");

            throw;
        }
    }

    /// <summary>Получить модель по идентификатору.</summary>
    /// <param name="id">Идентификатор модели.</param>
    /// <returns>Модель с текущей версией или <see langword="null"/>, если модель с заданным идентификатором не найдена.</returns>
    private async Task<ModelEntity?> GetEntityById(MdmDbContext db, string modelType, Guid id, CancellationToken cancellation)
    {
        try
        {
            // AsNoTracking keeps the returned model detached, so setting CurrentVersion on it in
            // BuildModelEntity is never saved by a later SaveChangesAsync.
            var modelWithVersion = await db.Models.AsNoTracking()
                .Where(x => x.Type == modelType && x.Id == id && !x.IsDeleted)
                .Join(
                    db.ModelsVersions,
                    model => model.CurrentVersionId,
                    version => version.Id,
                    (model, version) => new
                    {
                        Model = model,
                        Version = version
                    }
                )
                .FirstOrDefaultAsync(cancellation);

            if (modelWithVersion == null) return null;

            return BuildModelEntity(modelWithVersion.Model, modelWithVersion.Version);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при запросе сущности по идентификатору из СУБД");

            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<ModelEntity> InsertModelVersion(string modelType, ModelVersionEntity version, CancellationToken cancellation)
    {
        try
        {
            var db = _dbContext;

            // The read, the change and the final re-read share one transaction. Leaving through an
            // exception disposes it without a commit, which rolls the work back.
            using var transaction = await db.Database.BeginTransactionAsync(cancellation);
            // This query is tracked and ignores IsDeleted, so a deleted model is found and
            // revived, and edits to it are written by SaveChangesAsync below.
            var model = await db.Models.FirstOrDefaultAsync(x => x.Type == modelType && x.Id == version.ModelId, cancellation);

            var skipVersion = false;

            if (model == null)
            {
                // For a new model, the first version's Created becomes the model's Created, which
                // LoadAllEntities later sorts by.
                model = new ModelEntity
                {
                    Id = version.ModelId,
                    Type = modelType,
                    Created = version.Created,
                    CurrentVersionId = version.Id,
                };
                await db.Models.AddAsync(model, cancellation);
            }
            else
            {
                // Сравнение данных версии с данными текущей версии. Если данные совпадают, то пропускаем вставку.
                var currentModelVersion = await db.ModelsVersions.AsNoTracking()
                    .Where(x => x.Id == model.CurrentVersionId)
                    .FirstOrDefaultAsync(cancellation);

                // ModelJson is compared as exact text, so a change only in whitespace or key order
                // still counts as new data. Example: current "{\"a\":1}" and incoming "{\"a\":1}"
                // on a live model skip the insert, and the existing current version is returned.
                // On a deleted model, the same JSON is still stored and the model is revived.
                if (!model.IsDeleted && currentModelVersion != null && currentModelVersion.ModelJson == version.ModelJson)
                {
                    skipVersion = true;
                }
                else
                {
                    // Обновление данных в сущности верхнего уровня
                    model.CurrentVersionId = version.Id;
                    model.IsDeleted = false;
                }
            }

            if (!skipVersion)
            {
                // The new version is saved in the same SaveChangesAsync as the model insert or
                // update, so a model is never committed pointing at a version that does not exist.
                await db.ModelsVersions.AddAsync(version, cancellation);

                await db.SaveChangesAsync(cancellation);
            }

            // Runs on the same context inside the uncommitted transaction, so it sees the rows
            // just written and returns them in the shape that readers get.
            var modelWithVersion = await GetEntityById(db, modelType, model.Id, cancellation)
                ?? throw new Exception("Error while reading entity.");

            await transaction.CommitAsync(cancellation);

            return modelWithVersion;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при вставке или обновлении сущности в СУБД");

            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<List<ModelEntity>> LoadAllEntities(string entityType, CancellationToken cancellation)
    {
        try
        {
            // Ordered by the model's Created value, which is the creation time of its first
            // version and not of its current one.
            var data = await _dbContext.Models.AsNoTracking()
            .Where(x => x.Type == entityType && !x.IsDeleted)
            .Join(
                _dbContext.ModelsVersions,
                model => model.CurrentVersionId,
                version => version.Id,
                (model, version) => new
                {
                    Model = model,
                    Version = version
                }
            )
            .OrderBy(x => x.Model.Created)
            .ToListAsync(cancellation);

            return [.. data.Select(x => BuildModelEntity(x.Model, x.Version))];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при чтении всех сущностей заданного типа из СУБД");

            throw;
        }
    }

    /// <inheritdoc/>
    public async Task UpdateSchema(CancellationToken cancellation)
    {
        // Applies any pending EF migrations to the database. Unlike the other methods, this one
        // has no logging wrapper.
        await _dbContext.Database.MigrateAsync(cancellation);
    }

    /// <summary>Построение сущности модели с версией.</summary>
    /// <param name="model">Модель.</param>
    /// <param name="version">Версия модели.</param>
    /// <returns>Модель с заполненной версией.</returns>
    private static ModelEntity BuildModelEntity(ModelEntity model, ModelVersionEntity version)
    {
        // Changes the instance passed in and returns it, with no copy made.
        model.CurrentVersion = version;

        return model;
    }

    /// <inheritdoc/>
    public async Task<ModelVersionEntity?> GetVersionById(string modelType, Guid id, CancellationToken cancellation)
    {
        try
        {
            // Looks the version up by its id alone. modelType is not part of this query, and
            // versions of deleted models are returned as well.
            var modelVersion = await _dbContext.ModelsVersions
                .AsNoTracking()
                .Where(x => x.Id == id)
                .FirstOrDefaultAsync(cancellation);

            if (modelVersion == null) return null;

            return modelVersion;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при запросе версии сущности по идентификатору из СУБД");

            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<List<Guid>> GetAllVersions(string modelType, Guid id, CancellationToken cancellation)
    {
        try
        {
            // The subquery only checks that a model with this id has the requested type. Every
            // version is listed, including deletion markers, oldest first, and an unknown or
            // mismatched model gives an empty list.
            return await _dbContext.ModelsVersions.AsNoTracking()
                .Where(x => x.ModelId == id && _dbContext.Models.Any(m => m.Id == id && m.Type == modelType))
                .OrderBy(x => x.Created)
                .Select(x => x.Id)
                .ToListAsync(cancellation);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при запросе версий сущности из СУБД");

            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<ModelVersionEntity?> DeleteModel(DeleteModelCommand command, CancellationToken cancellationToken)
    {
        try
        {
            var db = _dbContext;
            using var transaction = await db.Database.BeginTransactionAsync(cancellationToken);

            // Tracked, so setting IsDeleted below is written by SaveChangesAsync.
            var model = await db.Models
                .Where(x => x.Type == command.ModelType && x.Id == command.ModelId)
                .FirstOrDefaultAsync(cancellationToken);

            // Returning here disposes the transaction without a commit; nothing has been changed
            // at this point.
            if (model == null) return null;

            if (model.IsDeleted)
                return await db.ModelsVersions.AsNoTracking()
                    .Where(x => x.ModelId == model.Id && (x.Id == model.CurrentVersionId || x.ModelJson == string.Empty))
                    .OrderBy(x => x.ModelJson == string.Empty ? 0 : 1)
                    .ThenBy(x => x.Id == model.CurrentVersionId ? 0 : 1)
                    .ThenByDescending(x => x.Created)
                    .ThenByDescending(x => x.Id)
                    .FirstOrDefaultAsync(cancellationToken);

            // The marker version has empty ModelJson and becomes the tombstone in the history.
            // CurrentVersionId is left as it was, so a later InsertModelVersion compares against
            // the last real data.
            var version = new ModelVersionEntity
            {
                Id = Guid.NewGuid(),
                ModelId = command.ModelId,
                Created = DateTime.UtcNow,
                CreatorLogin = command.RequestorLogin,
                SourceApp = command.RequestorApp,
                ModelJson = string.Empty,
            };
            // Once this is saved, the IsDeleted filters in every read method hide the model.
            model.IsDeleted = true;

            await db.ModelsVersions.AddAsync(version, cancellationToken);

            await db.SaveChangesAsync(cancellationToken);

            await transaction.CommitAsync(cancellationToken);

            return version;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Ошибка при удалении сущности в СУБД");

            throw;
        }
    }
}
