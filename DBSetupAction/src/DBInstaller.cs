/*
 * Restores a SQL Server database from a backup file during setup. Install builds a connection
 * string to the master catalog from the DBSERVER, UID and PWD parameters and finds a Data folder
 * beside the executing assembly. It passes DBInstallAssist the backup path, database name and a
 * 2×2 table of logical file names and target paths. DBInstallAssist formats one RESTORE ... WITH
 * MOVE statement and runs it on a connection it opens and closes around that command.
 */
namespace DBSetupAction
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Data.SqlClient;
	using System.Configuration.Install;
	using System.IO;
	using System.Reflection;	

	public class DBInstallAssist 
	{
		/// <summary>
		/// Created once in the constructor and reused. ExecSql opens it only when it is not already
		/// open and closes it in finally, so it never stays open between calls.
		/// </summary>
		private SqlConnection cn;

        // Constructor
		public DBInstallAssist(string strCnStr)
		{
			cn= new SqlConnection(strCnStr);		
		}

		// Open connection
		private void OpenConnection()
		{
            if(cn.State != ConnectionState.Open)
                cn.Open();
		}	

		// Close connection
		private void CloseConnection()
		{
            if (cn.State == ConnectionState.Open)
                cn.Close();
		}

		public void ExecSql(string sql)
		{
			try
            {
				OpenConnection();
				SqlCommand sqlcmd = new SqlCommand(sql,cn);
                sqlcmd.ExecuteNonQuery();
			}
			catch(Exception e)
            {
				throw new ApplicationException("Exec sql error!" , e);
			}
			finally
			{
				CloseConnection();
			}
		}
        /// <summary>
        /// descfiles must be at least 2×2. Rows 0 and 1 each hold a logical file name and then its
        /// new physical path, which feed the two MOVE clauses. A smaller array throws, and that
        /// error comes back wrapped as Install DB Error.
        /// </summary>
        public void RestoreDB(string backupfile, string dbname, string[,] descfiles)
		{
			try
			{
                string restoresql = "RESTORE DATABASE {0} FROM DISK = '{1}' WITH MOVE '{2}' TO '{3}',MOVE '{4}' TO '{5}'";
                restoresql = string.Format(restoresql, QuoteName(dbname), EscapeLiteral(backupfile), EscapeLiteral(descfiles[0,0]), EscapeLiteral(descfiles[0,1]), EscapeLiteral(descfiles[1,0]), EscapeLiteral(descfiles[1,1]));
                this.ExecSql(restoresql);
			}
			catch(Exception e)
            {
                throw new ApplicationException("Install DB Error!", e);
			}
		}

		private static string QuoteName(string name)
		{
			// Example: a]b becomes [a]]b], so the name cannot close the bracketed identifier
			// early. A null name gives [].
			return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
		}

		private static string EscapeLiteral(string value)
		{
			// Doubles single quotes, so O'Neil.bak is sent as O''Neil.bak inside the quoted
			// literal.
			return (value ?? string.Empty).Replace("'", "''");
		}
	}

    public class InstallerPath
    {
        public static string GetCurrent()
        {
           // Location is the assembly file's path, and its parent is the folder that holds it. The
           // result has no trailing separator, which is why callers append one.
           return (new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent.FullName) ;
        }
    }

    [RunInstaller(true)]
	public class DBInstaller : System.Configuration.Install.Installer
	{
		private System.ComponentModel.Container components = null;

		public DBInstaller()
		{
            // This call is required by the Designer.
            InitializeComponent();						
		}

		// When the installer will install.
		public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // 安装数据库
            try
            {
                string DBServer = this.Context.Parameters["DBSERVER"];
                string UID = this.Context.Parameters["UID"];
                string PWD = this.Context.Parameters["PWD"];

                SqlConnectionStringBuilder cnBuilder = new SqlConnectionStringBuilder();
                // Missing parameters become empty strings rather than null.
                cnBuilder.DataSource = DBServer ?? string.Empty;
                cnBuilder.InitialCatalog = "master";
                cnBuilder.UserID = UID ?? string.Empty;
                cnBuilder.Password = PWD ?? string.Empty;
                string strCnStr = cnBuilder.ConnectionString;
                string dbfilepath = InstallerPath.GetCurrent() +"\\Data\\";
                string[,] descfile = new string[2,2];
                {
                    descfile[0,0] = @"DBHISClinic_Data" ;
                    descfile[0,1] = dbfilepath + @"DBHISClinic_Data.mdf" ;
                    descfile[1,0] = @"DBHISClinic_Log" ;
                    descfile[1,1] = dbfilepath + @"DBHISClinic_Log.ldf" ;
                }


                DBInstallAssist dbIns = new DBInstallAssist(strCnStr);

                dbIns.RestoreDB(dbfilepath + @"HisClinic.bak", "HISClinic", descfile);
            }
            catch (Exception e)
            {
                // Any failure here, including wrapped restore errors, ends up as an
                // InstallException for setup to report.
                throw new InstallException("安装数据库时产生错误！请检查你的用户名密码等设置！", e);
            }

		}

		/// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
                    components.Dispose(); //组件
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// Required method for Designer support
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
