/*
 * Persists IDatabaseEntity records in a single SQLite file in the app directory, one table per
 * entity type. Each operation runs inside a transaction on the async connection and first creates
 * the type's table if needed. Reads stamp LastAccessed, which DeleteAllAsync(TimeSpan) uses to
 * purge entries not read within the given span.
 */
using SQLite;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Services
{
	public class SQLiteStorageService : IStorageService
	{
		
		private static readonly string TAG = "SQLiteStorageService";
		private readonly SQLiteAsyncConnection _databaseConnection;

		public SQLiteStorageService()
		{
			string path = Path.Combine(
				ServiceLocator.Instance.Get<IStringResources>().AppDirectory, 
				"com.calvanix.dalverix.storage.db3");
			_databaseConnection = new SQLiteAsyncConnection(path, true);
		}

		public async Task<T> GetAsync<T>(int id) where T : class, IDatabaseEntity, new()
		{
			T entity = default(T);
			await _databaseConnection.RunInTransactionAsync((databaseConnection) =>
			{
				// sqlite-net's CreateTable creates the table only when it is absent and adds
				// missing columns. Calling it on every operation means no caller needs a separate
				// setup step.
				databaseConnection.CreateTable<T>();
				databaseConnection.Commit();

				try
				{
					// sqlite-net's Get throws InvalidOperationException when no row matches. The
					// UPDATE below is then skipped, and the method returns null.
					entity = databaseConnection.Get<T>(id);
					// A read bumps LastAccessed so entries in use survive the age-based cleanup;
					// the bound DateTimeOffset is stored as ticks, as the column holds it.
					databaseConnection.Execute($"UPDATE {typeof(T).Name} SET {nameof(IDatabaseEntity.LastAccessed)} = ? WHERE {nameof(IDatabaseEntity.Id)} = {entity.Id}", DateTimeOffset.Now);
                }
                catch (InvalidOperationException e) // Nothing was found
				{
					LogHelper.E(TAG,"InvalidOperationException: Error: " + e.Message + " " +e.StackTrace);
					// Nothing was found
				}
			});
			return entity;
		}

		public async Task<T> GetAsync<T>(string key) where T : class, IDatabaseEntity, new()
		{
			T entity = default(T);
			await _databaseConnection.RunInTransactionAsync((databaseConnection) =>
			{
				databaseConnection.CreateTable<T>();
				databaseConnection.Commit();

				try
				{
					// With duplicate keys, Get returns the first matching row, and only that row's
					// LastAccessed is updated.
					entity = databaseConnection.Get<T>(x => x.Key == key);
					databaseConnection.Execute($"UPDATE {typeof(T).Name} SET {nameof(IDatabaseEntity.LastAccessed)} = ? WHERE {nameof(IDatabaseEntity.Id)} = {entity.Id}", DateTimeOffset.Now);
                }
                catch (InvalidOperationException e) // Nothing was found
				{
					LogHelper.E(TAG,"InvalidOperationException: Error: " + e.Message + " " +e.StackTrace);
					// Nothing was found
				}
			});
			return entity;
		}

		public async Task<T> CreateOrUpdateAsync<T>(T entity) where T : class, IDatabaseEntity, new()
		{
			await _databaseConnection.RunInTransactionAsync((databaseConnection) =>
			{
				databaseConnection.CreateTable<T>();
				databaseConnection.Commit();
				// InsertOrReplace returns the number of affected rows, not the row key; it sets Id to
				// the stored row's key itself.
				databaseConnection.InsertOrReplace(entity);
			});
			// Returns the same instance that was passed in.
			return entity;
		}

		public async Task DeleteAsync<T>(string key) where T : class, IDatabaseEntity, new()
		{
			await _databaseConnection.RunInTransactionAsync((databaseConnection) =>
			{
				databaseConnection.CreateTable<T>();
				databaseConnection.Commit();
				// Deletes every row with this key; an unknown key deletes nothing.
				databaseConnection.Table<T>().Delete(x => x.Key == key);
			});
		}

		public async Task DeleteAllAsync<T>() where T : class, IDatabaseEntity, new()
		{
			await _databaseConnection.RunInTransactionAsync((databaseConnection) =>
			{
				databaseConnection.CreateTable<T>();
				databaseConnection.Commit();
				databaseConnection.DeleteAll<T>();
			});
		}

		public async Task DeleteAllAsync<T>(TimeSpan timeSpan) where T : class, IDatabaseEntity, new()
		{
			// The cutoff is fixed before the transaction. For example, a 7-day span removes rows
			// whose LastAccessed is more than 7 days before the call.
			DateTimeOffset timestamp = DateTimeOffset.Now - timeSpan;
			await _databaseConnection.RunInTransactionAsync((databaseConnection) =>
			{
				databaseConnection.CreateTable<T>();
				databaseConnection.Commit();
				databaseConnection.Table<T>().Delete(x => x.LastAccessed < timestamp);
			});
		}
	}
}
