/*
 * Restores the HISClinic database through the setup installer, with test parallelism turned off
 * assembly-wide. The "db" collection fixture does the restore once, before any test in that
 * collection runs. The test here also checks a seeded department and that a wrong sa password is
 * refused.
 */
using System.Collections;
using System.Configuration.Install;
using System.Data.SqlClient;
using DBSetupAction;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HISClinic.Tests
{
	/// <summary>Restores HISClinic through the setup action once, before the first test that needs it.</summary>
	public class RestoredDatabase
	{
		/// <summary>
		/// Restores with the sa password that every test connection string uses.
		/// </summary>
		public RestoredDatabase() { DatabaseTests.Install("sa123456"); }
	}

	[CollectionDefinition("db")]
	public class DatabaseCollection : ICollectionFixture<RestoredDatabase> { }

	[Collection("db")]
	public class DatabaseTests
	{
		internal static void Install(string password)
		{
			var installer = new DBInstaller();
			// Passes server, login and password as installer parameters, with no log file.
			installer.Context = new InstallContext(null, new[] { "DBSERVER=127.0.0.1", "UID=sa", "PWD=" + password });
			installer.Install(new Hashtable());
		}

		[Fact]
		public void InstallRestoresDatabaseAndRefusesBadLogin()
		{
			// A second restore must also succeed on a database that already exists.
			Install("sa123456");
			using (var conn = new SqlConnection("Data Source=127.0.0.1;Initial Catalog=HISClinic;User ID=sa;Password=sa123456"))
			using (var cmd = new SqlCommand("ut_GetDepartment", conn) { CommandType = System.Data.CommandType.StoredProcedure })
			{
				conn.Open();
				using (var reader = cmd.ExecuteReader())
				{
					Assert.True(reader.Read());
					Assert.Equal("内科", reader["Name"]);
				}
			}
			// A wrong password surfaces as InstallException whose message mentions the user name
			// and password.
			var e = Assert.Throws<InstallException>(() => Install("wrong"));
			Assert.Contains("用户名密码", e.Message);
		}
	}
}
