/*
 * Extends the Users data model with a user table subclass that names its table and columns as
 * constants, plus a role enumeration.
 */
namespace HISClinic.DataModel {
    public class UsersEx : Users {
        public UsersEx() {
        }
        public class t_UserDataTableEx : Users.t_UserDataTable {
            public const string TableName_User = "t_User";
            public const string FIELD_UserID = "UserID";
            public const string FIELD_Name = "Name";
            public const string FIELD_DepartmentID = "DepartmentID";
            public const string FIELD_DepartmentName = "DepartmentName";
            public const string FIELD_RoleID = "RoleID";
            public const string FIELD_RoleName = "RoleName";
            /// <summary>
            /// Internal, so only code in this assembly can create the table.
            /// </summary>
            internal t_UserDataTableEx() {
            }
        }
        /// <summary>
        /// Values start at 1, so a default of 0 matches no named role.
        /// </summary>
        public enum RoleEnum {
            Administrator=1,
            RegisterPerson=2,
            Doctor=3,
            Cashier=4
        };
    }
}
