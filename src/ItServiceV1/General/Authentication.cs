/*
 * Checks logins against hashed passwords in it_user of AmsDb and lists the roles a nik holds for
 * the app. AccessService shares its App key and Hash. Login first proves the password, then loads
 * the employee from HR to build the returned user. GetRoleByNik is a separate call that lists that
 * user's roles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BssCoreV2.Constant;
using BssCoreV2.Data;
using BssCoreV2.Extension;
using BssCoreV2.Localization;
using Dapper;
using HrServiceV1.Service.Erp;
using ItServiceV1.ViewModel.General;

namespace ItServiceV1.ViewModel.General
{
    public class LoginViewModel
    {
        public string username { get; set; }
        public string password { get; set; }
        public string new_password { get; set; }
        public string role_id { get; set; }
        public string role_name { get; set; }
        public string name { get; set; }
        public string site { get; set; }
        public string dept { get; set; }
        public string jab { get; set; }
    }
}

namespace ItServiceV1.Service.General
{
    public class AuthenticationService
    {
        public const string App = "Ams";

        /// <summary>Passwords are stored as the lower-case hex SHA-256 of their text.</summary>
        public static string Hash(string password)
        {
            // The UTF-8 bytes of the text are hashed and each byte is written as two lower-case
            // hex digits, giving 64 characters. A null argument makes GetBytes throw.
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
        }

        public ResultModel<LoginViewModel> Login(LoginViewModel model)
        {
            if (string.IsNullOrEmpty(model.username) || string.IsNullOrEmpty(model.password))
                return ResultModel<LoginViewModel>.Fail(AppRespondCode.STATUS_BAD_REQUEST, string.Format(AppMessage.CORE_LOGIN_FAIL, "Nik dan password wajib diisi"));

            return Database.Run("AmsDb", AppMessage.CORE_LOGIN_FAIL, db =>
            {
                // Hashes are compared in SQL, so the nik needs an it_user row for App whose stored
                // hash equals Hash(password).
                var found = db.ExecuteScalar<int>("SELECT COUNT(*) FROM it_user WHERE nik = @nik AND app = @App AND password = @hash",
                    new { nik = model.username, App, hash = Hash(model.password) });
                if (found == 0)
                    return ResultModel<LoginViewModel>.Fail(AppRespondCode.STATUS_UNAUTHORIZED, string.Format(AppMessage.CORE_LOGIN_FAIL, "Nik atau password salah"));

                // A correct password is not enough, because the nik must also be known to HR's
                // EmployeeService. The returned user is built wholly from that employee record,
                // and role_id and role_name stay null.
                var emp = new EmployeeService().GetByNik(model.username).Value;
                if (emp == null)
                    return ResultModel<LoginViewModel>.Fail(AppRespondCode.STATUS_NOT_FOUND, string.Format(AppMessage.CORE_LOGIN_FAIL, "Nik tidak terdaftar di HR"));

                var user = new LoginViewModel { username = emp.nik, name = emp.name, site = emp.site, dept = emp.dept, jab = emp.jabatan };
                return ResultModel<LoginViewModel>.Ok(user, string.Format(AppMessage.CORE_LOGIN_SUCCESS, emp.name));
            });
        }

        /// <summary>The roles that nik holds in this app, code and name.</summary>
        public ResultModel<List<LoginViewModel>> GetRoleByNik(string nik)
        {
            // DISTINCT merges a role granted at several sites or depts into one entry. Unlike Get
            // in AccessService, the name is taken by indexing DcItAccess directly, with no
            // fallback to the code.
            return Database.Run("AmsDb", AppMessage.CORE_GET_FAIL, db => ResultModel<List<LoginViewModel>>.Ok(
                db.Query<string>("SELECT DISTINCT role_id FROM it_access WHERE nik = @nik AND app = @App ORDER BY role_id", new { nik, App })
                  .Select(r => new LoginViewModel { role_id = r, role_name = ITConstant.AccessItCode.DcItAccess[r] }).ToList(),
                string.Format(AppMessage.CORE_GET_SUCCESS, "role")));
        }
    }
}
