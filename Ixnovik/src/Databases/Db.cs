/*
 * Static helpers over the app's SQLite connection: each call opens its own connection, then loads
 * records by key, expression or raw SQL, or reloads them with their children. Callers holding only
 * a model or a Type reach the generic calls through hard-coded type lists. At startup Create
 * builds tables for every model in IxnovikDatabase.AllModels, and Migrate then applies newer
 * IDbMigration classes found by reflection, storing progress in AppConfig.DatabaseVersion.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;

using Ixnovik.Helpers;
using Ixnovik.Databases.Models;
using CustomForm = Ixnovik.Databases.Models.CustomForm;

using System.Collections.Generic;
using Ixnovik.Databases.Migrations;
using System.IO;
using System.Linq;

namespace Ixnovik.Databases
{
	public static class Db
	{
		public static Task Save(IDbModel entity)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection())
			{
				return conn.Save(entity);
			}
		}

		/// <summary>
		/// A null id yields default(T) without a query; an InvalidOperationException thrown while
		/// starting the lookup is also turned into default(T).
		/// </summary>
		public static Task<T> Get<T>(int? id) where T : IDbModel, new()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection())
			{
				try
				{
					if (id == null)
					{
						return Task.Run(() => default(T));
					}

					return conn.Find<T>(id);

				}
				catch (InvalidOperationException)
				{
					return Task.Run(() => default(T));
				}
			}
		}
		/// <summary>
		/// An InvalidOperationException from the awaited lookup becomes default(T); other
		/// exceptions still reach the caller.
		/// </summary>
		public static async Task<T> Get<T>(Expression<Func<T, bool>> expr) where T : IDbModel, new()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection())
			{
				try
				{
					return await conn.Get(expr);
				}
				catch (InvalidOperationException)
				{
					return default(T);
				}
			}
		}
		

		public static Task<T> GetWithChildren<T>(int? pk) where T : new()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection())
			{
				return GetWithChildren<T>(pk, conn);
			}
		}

		/// <summary>
		/// Uses the caller's connection; a null pk or an InvalidOperationException during the load
		/// gives default(T).
		/// </summary>
		public static async Task<T> GetWithChildren<T>(int? pk, IxnovikDatabase conn) where T : new()
		{
			try
			{
				if (pk == null)
				{
					return default(T);
				}

				return await conn.GetWithChildren<T>(pk);
			}
			catch (InvalidOperationException)
			{
				return default(T);
			}
		}

		/// <summary>
		/// Reads entry.Id before any call, so entry must not be null.
		/// </summary>
		public static Task<T> GetWithChildren<T>(T entry) where T : IDbModel, new()
		{
			return GetWithChildren<T>(entry.Id);
		}

		/// <summary>
		/// Reloads a model and its children by Id, using the first is test that matches. Because is
		/// also matches subclasses, the order of the tests decides which generic call runs if one
		/// listed type derives from another. Any other type throws. This list is separate from the
		/// one in Query.
		/// </summary>
		public static async Task<IDbModel> DiscoverAndGetWithChildren(IDbModel model)
		{
			if (model is AccountWorkingDay) return await Db.GetWithChildren<AccountWorkingDay>(model.Id);
			if (model is Address) return await Db.GetWithChildren<Address>(model.Id);
			if (model is Appointment) return await Db.GetWithChildren<Appointment>(model.Id);
			if (model is Company) return await Db.GetWithChildren<Company>(model.Id);
			if (model is CompanyPermission) return await Db.GetWithChildren<CompanyPermission>(model.Id);
			if (model is Contact) return await Db.GetWithChildren<Contact>(model.Id);
			if (model is KeepAliveInfo) return await Db.GetWithChildren<KeepAliveInfo>(model.Id);
			if (model is Note) return await Db.GetWithChildren<Note>(model.Id);
			if (model is Opportunity) return await Db.GetWithChildren<Opportunity>(model.Id);
			if (model is OpportunityInvite) return await Db.GetWithChildren<OpportunityInvite>(model.Id);
			if (model is PhoneCall) return await Db.GetWithChildren<PhoneCall>(model.Id);
			if (model is Proposal) return await Db.GetWithChildren<Proposal>(model.Id);
			if (model is ProposalAppraisal) return await Db.GetWithChildren<ProposalAppraisal>(model.Id);
			if (model is SendEmail) return await Db.GetWithChildren<SendEmail>(model.Id);
			if (model is Suggestion) return await Db.GetWithChildren<Suggestion>(model.Id);
			if (model is Tag) return await Db.GetWithChildren<Tag>(model.Id);
			if (model is UserInOfficeEvent) return await Db.GetWithChildren<UserInOfficeEvent>(model.Id);
			if (model is UserBreakInfo) return await Db.GetWithChildren<UserBreakInfo>(model.Id);
			if (model is Visit) return await Db.GetWithChildren<Visit>(model.Id);
			if (model is CustomForm) return await Db.GetWithChildren<CustomForm>(model.Id);
			if (model is CustomFormData) return await Db.GetWithChildren<CustomFormData>(model.Id);
			if (model is CustomFormDataMedia) return await Db.GetWithChildren<CustomFormDataMedia>(model.Id);
			if (model is AppointmentFormData) return await Db.GetWithChildren<AppointmentFormData>(model.Id);
			if (model is CompanyContext) return await Db.GetWithChildren<CompanyContext>(model.Id);
			
			throw new Exception("can't refresh this type");
		}

		/// <summary>
		/// Resolves the property on the static type E rather than on the entity's runtime type; an
		/// unknown name gives a null PropertyInfo.
		/// </summary>
		public static Task GetChild<E>(E entity, string property)
		{
			return GetChild<E>(entity, typeof(E).GetRuntimeProperty(property));
		}

		/// <summary>
		/// Returns null, not a Task, for a null entity or an InvalidOperationException, so callers
		/// must check the result before awaiting it.
		/// </summary>
		static Task GetChild<E>(E entity, PropertyInfo property)
		{
			if (entity == null) {
                return null;
			}

			using (var conn = IxnovikDatabase.GetAsyncConnection())
			{
				try
				{
					return conn.GetChild(ref entity, property);
				}
				catch (InvalidOperationException)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Matches model by exact Type equality, so subclasses of listed types are rejected;
		/// typeof(Note) runs conn.Query&lt;Note&gt;(query, args), while an unlisted type throws an
		/// ArgumentException naming it.
		/// </summary>
		public static async Task<System.Collections.IEnumerable> Query(Type model, string query, object[] args)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection())
			{
				if (model == typeof(Account)) return await conn.Query<Account>(query, args);
				if (model == typeof(AccountWorkingDay)) return await conn.Query<AccountWorkingDay>(query, args);
				if (model == typeof(User)) return await conn.Query<User>(query, args);
				if (model == typeof(Company)) return await conn.Query<Company>(query, args);
				if (model == typeof(CompanyPermission)) return await conn.Query<CompanyPermission>(query, args);
				if (model == typeof(Address)) return await conn.Query<Address>(query, args);
				if (model == typeof(Contact)) return await conn.Query<Contact>(query, args);
				if (model == typeof(Opportunity)) return await conn.Query<Opportunity>(query, args);
				if (model == typeof(OpportunityInvite)) return await conn.Query<OpportunityInvite>(query, args);
				if (model == typeof(OpportunityRevoke)) return await conn.Query<OpportunityRevoke>(query, args);
				if (model == typeof(Proposal)) return await conn.Query<Proposal>(query, args);
				if (model == typeof(ProposalAppraisal)) return await conn.Query<ProposalAppraisal>(query, args);
				if (model == typeof(Appointment)) return await conn.Query<Appointment>(query, args);
				if (model == typeof(Visit)) return await conn.Query<Visit>(query, args);
				if (model == typeof(PhoneCall)) return await conn.Query<PhoneCall>(query, args);
				if (model == typeof(ExtraInfoMetadata)) return await conn.Query<ExtraInfoMetadata>(query, args);
				if (model == typeof(ProposalExtraInfo)) return await conn.Query<ProposalExtraInfo>(query, args);
				if (model == typeof(Suggestion)) return await conn.Query<Suggestion>(query, args);
				if (model == typeof(Tag)) return await conn.Query<Tag>(query, args);
				if (model == typeof(Note)) return await conn.Query<Note>(query, args);
				if (model == typeof(KeepAliveInfo)) return await conn.Query<KeepAliveInfo>(query, args);
				if (model == typeof(UserBreakInfo)) return await conn.Query<UserBreakInfo>(query, args);
				if (model == typeof(UserInOfficeEvent)) return await conn.Query<UserInOfficeEvent>(query, args);
				if (model == typeof(CustomForm)) return await conn.Query<CustomForm>(query, args);
				if (model == typeof(CustomFormData)) return await conn.Query<CustomFormData>(query, args);
				if (model == typeof(CustomFormDataMedia)) return await conn.Query<CustomFormDataMedia>(query, args);
				if (model == typeof(CompanyContext)) return await conn.Query<CompanyContext>(query, args);
				if (model == typeof(AppointmentFormData)) return await conn.Query<AppointmentFormData>(query, args);

				throw new ArgumentException("Cannot get object using type " + model.FullName);
			}
		}

		public static async Task Create()
		{
			using (var connection = IxnovikDatabase.GetAsyncConnection())
			{
				Type[] models = IxnovikDatabase.AllModels.ToArray();
				await connection.CreateTables(models);
			}
		}

		/// <summary>
		/// Runs migrations newer than AppConfig.DatabaseVersion in ascending order, each on a new
		/// connection, and stores each version as soon as its migration finishes. With version 3
		/// stored and migrations 2, 4 and 5, it runs 4 then 5; if 5 throws, the stored version
		/// stays 4 and the next call retries 5.
		/// </summary>
		public static async Task Migrate()
		{
			// Exceptions from Create are outside the try and reach the caller.
			await Create();

			// Names the failing migration in the error report; it stays 0 if discovery fails
			// before any migration starts.
			int migrationVersion = 0;

			try {
				foreach (var migration in FindMigrations())
				{
					if (migration.Version > AppConfig.DatabaseVersion)
					{
						migrationVersion = migration.Version;
						using (var connection = IxnovikDatabase.GetAsyncConnection())
						{
							AppConfig.IsMigrating = true;
							await migration.Run(connection);
							AppConfig.DatabaseVersion = migrationVersion;
						}
					}
				}
			} catch (DatabaseResetRequiredException) {
				// A migration can demand a full reset; the data is reset and refetched, and no
				// further migrations run.
				App.ResetData(refetchData: true);
			} catch (Exception exception) {
				// Other failures are reported and swallowed, so the caller sees Migrate complete
				// normally.
				Helpers.ExceptionTracker.Track(exception, new Dictionary<string, string> {
					{"migration", migrationVersion.ToString()},
					{"error", "Db.Migrate"}
				});
			} finally {
				// Cleared here on every exit path, including after a failed migration.
				AppConfig.IsMigrating = false;
			}
		}

		/// <summary>
		/// Stores the highest known migration version without running anything, so a later Migrate
		/// skips all current migrations; with none found, the version is unchanged.
		/// </summary>
		public static void FakeMigrations()
        {
			var lastVersion = FindMigrations().LastOrDefault();
			if (lastVersion != null) {
				AppConfig.DatabaseVersion = lastVersion.Version;
			}
        }

		/// <summary>
		/// Collects every type in this assembly that implements IDbMigration, directly or through a
		/// base class, and instantiates it. Each such type must be concrete with a public
		/// parameterless constructor, or Activator.CreateInstance throws. Sorting by Version puts
		/// the newest last, which FakeMigrations relies on.
		/// </summary>
		static List<IDbMigration> FindMigrations()
		{
			List<IDbMigration> migrations = new List<IDbMigration>();
			foreach (var type in System.Reflection.Assembly.GetExecutingAssembly().GetTypes())
			{
				if (type.GetInterfaces().Any(i => i == typeof(IDbMigration)))
				{
					IDbMigration migration = Activator.CreateInstance(type) as IDbMigration;
					if (migration != null)
					{
						migrations.Add(migration);
					}
				}
			}

			return migrations.OrderBy(m => m.Version).ToList();
		}

		public static async Task TruncateTables()
		{
			using (var connection = IxnovikDatabase.GetAsyncConnection())
			{
				// Runs the connection's TruncateTables over all of AllModels, keeping the
				// ixnovik.db file.
				await connection.TruncateTables(IxnovikDatabase.AllModels.ToArray());
			}
		}

		public static async Task DeleteFile()
		{
			// File.Delete is silent when ixnovik.db is absent but throws when the folder is
			// missing.
			File.Delete(Path.Combine(await FileManager.GetDatabaseFolder(), "ixnovik.db"));
		}

		public static async Task<FileStream> GetFile()
		{
			// Returns a stream on the same ixnovik.db path that DeleteFile uses; dispose it when
			// done.
			return await FileManager.GetFile(Path.Combine(await FileManager.GetDatabaseFolder(), "ixnovik.db"));
		}
	}
}
