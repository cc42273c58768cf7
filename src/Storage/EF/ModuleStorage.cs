using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Cyriren.Mdm.Exceptions;
using Cyriren.Mdm.Storage.EF;
using Cyriren.SearchEngine;
using System.Linq.Expressions;

namespace Cyriren.Mdm.Storage.EF
{
    /// <summary>
    /// Хранилище данных об опубликованных моделях
    /// </summary>
    internal class ModuleStorage : IModulesStorage
    {
        /// <summary>
        /// The context is shared by every method here and runs one operation at a time, so the lock
        /// below serialises every call made through this instance; another instance or process is
        /// not held back by it.
        /// </summary>
        private readonly MdmDbContext _dbContext;
        private readonly ILogger<ModuleStorage> _logger;
        /// <summary>
        /// Контроллер блокировок
        /// </summary>
        private readonly AsyncReaderWriterLock _lock;

        public ModuleStorage(MdmDbContext dbContext, ILogger<ModuleStorage> logger)
        {
            _dbContext = dbContext;
            // The lock is created per storage instance, so two instances sharing one database do
            // not exclude each other.
            _lock = new AsyncReaderWriterLock();
            _logger = logger;
        }

        /// <summary>
        /// Загрузка всех опубликованных модулей вместе с данными модуля
        /// </summary>
        public async Task<List<ModulePublicationEntity>> LoadAllPublishedModules(CancellationToken cancellationToken)
        {
            // The shared context takes one operation at a time, so loads hold the write lock too.
            await _lock.EnterWriteLock();
            try
            {
                // Only non-archived publications are returned, so each module contributes its
                // current publication; AsNoTracking keeps the results detached from the shared
                // context.
                return await _dbContext.ModulesPublications
                    .Include(x => x.Module)
                    .AsNoTracking()
                    .Where(x => !x.IsArchived)
                    .OrderBy(x => x.ModuleName)
                    .ToListAsync(cancellationToken: cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Ошибка при чтении всех опубликованных модулей из СУБД");
                throw;
            }
            finally
            {
                // Released in finally so a failed query or cancellation never leaves later writers
                // waiting.
                _lock.ReleaseWriteLock();
            }
        }


        /// <summary>
        /// Сохранение или обновление модуля в СУБД
        /// </summary>
        public async Task SaveModulePublication(ModulePublicationEntity publication, CancellationToken cancellationToken)
        {
            // The write lock is taken before the transaction and released only after commit or
            // failure, so no reader here sees the half-applied archive and insert.
            await _lock.EnterWriteLock();
            try
            {
                var dataContext = this._dbContext;
                using var transaction = await dataContext.Database.BeginTransactionAsync(cancellationToken);

                // The module row must already exist; a draft save creates it, and publishing an
                // unknown bundle throws.
                var module = await dataContext.Modules.Where(x => x.BundleId == publication.ModuleBundleId).FirstOrDefaultAsync(cancellationToken);
                if (module == null)
                    throw new UnregisteredModuleException(publication.ModuleBundleId);
                // The new number is derived from the module row, not from the publications table:
                // a module at version 4 gets publication 5.
                publication.VersionNumber = module.VersionNumber + 1;

                // проверяем актуальность блокировки (90 минут)
                if (module.LockedForPublicationBy != null && module.LockedForPublicationBy != publication.Publisher)
                    if ((DateTime.UtcNow - module.LockedForPublicationAt!.Value).TotalMinutes < 90)
                        throw new ModuleIsLockedException(module.BundleId, module.LockedForPublicationBy);

                // проверяем возможность обновления модулей
                var latestPublication = await _dbContext.ModulesPublications.Where(x => x.ModuleBundleId == publication.ModuleBundleId).OrderByDescending(x => x.VersionNumber).FirstOrDefaultAsync(cancellationToken);
                // Content that is exactly the same counts as unchanged; in that case nothing is
                // saved, the version stays and the lock is not cleared.
                if (latestPublication != null)
                {
                    // игнорируем модуль без изменений
                    if (publication.ContentJson.Equals(latestPublication.ContentJson, StringComparison.Ordinal))
                        return;
                    // помечаем предыдущую модель как архивную
                    latestPublication.IsArchived = true;
                }

                // обновляем таблицу с информацией о публикациях
                publication.CreationDate = DateTime.UtcNow;
                // Adding the new row and archiving the previous one are saved in one SaveChanges
                // inside the transaction, so both happen or neither does.
                dataContext.ModulesPublications.Add(publication);

                // обновляем таблицу с информацией о модулях
                module.Name = publication.ModuleName;
                // Keeping the module's version equal to the newest publication is what makes the
                // next publication number follow on.
                module.VersionNumber = publication.VersionNumber;
                // A successful publication clears any lock, including one held by another user
                // that had already run past 90 minutes.
                module.LockedForPublicationBy = null;
                module.LockedForPublicationAt = null;

                // выполняем транзакцию и завершаем
                await dataContext.SaveChangesAsync(cancellationToken);
                // If commit is not reached, disposing the transaction rolls back, and the
                // exception is logged and rethrown.
                await transaction.CommitAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Ошибка при вставке или обновлении сущности в СУБД");
                throw;
            }
            finally
            {
                _lock.ReleaseWriteLock();
            }
        }


        /// <summary>
        /// Загрузка черновика
        /// </summary>
        public async Task<ModuleDraftEntity> LoadDraft(string moduleBundleId, string userName, CancellationToken cancellationToken)
        {
            // A draft is keyed by bundle and owner, and the result is null when that user has no
            // draft.
            await _lock.EnterWriteLock();
            try
            {
                return await _dbContext.ModulesDrafts
                    .AsNoTracking()
                    .Where(x => x.ModuleBundleId == moduleBundleId && x.Owner == userName).FirstOrDefaultAsync(cancellationToken);
            }
            finally
            {
                _lock.ReleaseWriteLock();
            }
        }


        /// <summary>
        /// Сохранение черновика
        /// </summary>
        public async Task SaveModuleDraft(ModuleDraftEntity draft, CancellationToken cancellationToken)
        {
            await _lock.EnterWriteLock();
            try
            {
                var dataContext = this._dbContext;
                using var transaction = await dataContext.Database.BeginTransactionAsync(cancellationToken);

                // The same timestamp is used as the creation date of a module row created below.
                draft.LastUpdateDate = DateTime.UtcNow;

                var module = await dataContext.Modules.Where(x => x.BundleId == draft.ModuleBundleId).FirstOrDefaultAsync(cancellationToken);
                // Saving a draft creates the module row on first use, which is what later allows
                // the module to be published.
                if (module == null)
                    dataContext.Modules.Add(module = new ModuleEntity { BundleId = draft.ModuleBundleId, Name = "Черновик " + draft.ModuleBundleId, CreationDate = draft.LastUpdateDate });

                // An existing draft for the same bundle and owner is overwritten rather than
                // duplicated, since Update marks every column of the detached entity modified.
                var isNew = !await dataContext.ModulesDrafts.AnyAsync(x => x.ModuleBundleId == draft.ModuleBundleId && x.Owner == draft.Owner, cancellationToken: cancellationToken);
                if (isNew)
                    dataContext.ModulesDrafts.Add(draft);
                else
                    dataContext.ModulesDrafts.Update(draft);

                await dataContext.SaveChangesAsync(cancellationToken);

                await transaction.CommitAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                // Braces are doubled inside the interpolated string so the logger receives named
                // placeholders filled from the arguments.
                _logger.LogError(ex, $"Ошибка при вставке черновика модуля {{bundleId}} в СУБД. Автор {{owner}}.", draft.ModuleBundleId, draft.Owner);
                throw;
            }
            finally
            {
                _lock.ReleaseWriteLock();
            }
        }

        /// <summary>
        /// Вычисляет хэш данных модели для сравнения
        /// </summary>
        /// <param name="contentJson">Json модели</param>
        /// <returns>Хэш модели</returns>
        private static long CalculateModuleHash(string contentJson)
        {
            // Returns a 64-bit hash of the JSON text, so different texts may in rare cases share a
            // value.
            return Cyriren.SearchEngine.SearchEngine.GenerateValueId(contentJson);
        }

    }
}
