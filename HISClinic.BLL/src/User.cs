/*
 * Authenticates users and lists doctors. Login looks the user up by login name and hashes the
 * supplied password, salted with that user's UserID, through the nested Password class. It then
 * compares that hash byte by byte with the stored value fetched from UserMapper. The out
 * LoginResult carries the outcome: the dataset is returned both on success and on a wrong
 * password, and null only when no user has that login name. The nested Doctor class fetches all
 * doctors or one by ID, returning null for an empty result.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using t_UserRow = HISClinic.DataModel.Users.t_UserRow;
using HISClinic.DataServices;
using HISClinic.DataModel;
using System.Text;
using System.Security.Cryptography;

namespace HISClinic.BLL
{
    public class User
    {
        public enum LoginResult
        {
            InvalidLoginName = 1,
            InvalidPassword = 2,
            Success = 3
        }	

        public User()
        { }

        /// <summary>
        /// User login
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <param name="loginResult"></param>
        /// <returns>UsersEx</returns>
        public UsersEx Login(string loginName, string password, out LoginResult loginResult)
        {
            UsersEx usersEx = new UserMapper().FindUser(loginName);
            if (usersEx.t_User.Rows.Count > 0)
            {
                // Only the first matching row is checked if several rows share the login name.
                t_UserRow userRow = (t_UserRow)usersEx.t_User.Rows[0];
                // The UserID string is the salt, so the same password hashes differently for
                // different users.
                Password pwd = new Password(userRow.UserID.ToString(), password);
                //Valid password
                if (pwd.Equals((new UserMapper()).GetPassword(userRow.UserID)))
                {                    
                    loginResult = LoginResult.Success;
                    return usersEx;
                }
                //Invalid password
                loginResult = LoginResult.InvalidPassword;
                // The dataset is still returned here, so callers must read loginResult rather than
                // treat a non-null result as success.
                return usersEx;
            }
            //Invalid loginName
            loginResult = LoginResult.InvalidLoginName;
            return null;
        }

        public class Password
        {
            private byte[] _password;

            public Password(string salt, string password)
            {
                _password = Encrypt(salt, password);
            }

            /// <summary>
            /// Encrypt Password
            /// </summary>
            /// <param name="salt">the primary key of the user</param>
            /// <param name="password">newly input password</param>
            /// <returns>encrypted password byte[]</returns>
            private byte[] Encrypt(string salt, string password)
            {                
                // The salt is prefixed: UserID 42 with password abc hashes the text 42abc.
                string saltedPwd = salt + password;
                // The bytes come from Encoding.Default, the machine's default code page, and SHA-1
                // turns them into a 20-byte hash.
                using (HashAlgorithm sha = new SHA1CryptoServiceProvider())
                    return sha.ComputeHash(Encoding.Default.GetBytes(saltedPwd));
            }            

            public override bool Equals(object obj)
            {
                // The argument must be a byte array; any other type makes this cast throw
                // InvalidCastException.
                byte[] pwd = (byte[])obj;
                return Equals(pwd);
            }
            public bool Equals(byte[] pwd)
            {
                return Compare2Bytes(_password, pwd);                
            }

            private bool Compare2Bytes(byte[] bts1, byte[] bts2)
            {
                // Different lengths never match. Otherwise every position must be equal, and the
                // loop returns false at the first difference.
                if (bts1.Length != bts2.Length)
                    return false;
                for (int i = 0; i < bts1.Length; i++)
                {
                    if (bts1[i] != bts2[i])
                        return false;
                }
                return true;
            }
        }
        
        public class Doctor
        {
            public Doctor()
            { }

           /// <summary>
            /// Get all doctors
           /// </summary>
            /// <returns></returns>
            public DoctorsEx GetDoctor()
            {
                DoctorsEx doctorsEx = new UserMapper.Doctor().GetDoctor();
                // Null when t_Doctor has no rows.
                return doctorsEx.t_Doctor.Rows.Count > 0 ? doctorsEx : null;
            }

           /// <summary>
            /// Get special doctor
           /// </summary>
            /// <param name="doctorID"></param>
            /// <returns></returns>
            public DoctorsEx GetDoctor(int doctorID)
            {
                DoctorsEx doctorsEx = new UserMapper.Doctor().GetDoctor(doctorID);
                // Also null when the given doctorID matches no doctor.
                return doctorsEx.t_Doctor.Rows.Count > 0 ? doctorsEx : null;
            }

        }
    }
}
