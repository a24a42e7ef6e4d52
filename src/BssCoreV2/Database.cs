using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Data;
using BssCoreV2.Constant;
using BssCoreV2.Extension;
using Dapper;
using Npgsql;

namespace BssCoreV2.Data
{
    /// <summary>Opens the connections named in Web.config (AmsDb for this app, ErpDb for the HR data).</summary>
    public static class Database
    {
        public static IDbConnection Open(string name)
        {
            var conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings[name].ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>The prefix and the next three-digit number after the highest value of that column starting with it.</summary>
        public static string NextNumber(IDbConnection db, string table, string column, string prefix)
        {
            var last = db.ExecuteScalar<string>($"SELECT MAX({column}) FROM {table} WHERE {column} LIKE @like", new { like = prefix + "%" });
            return prefix + ((last == null ? 0 : int.Parse(last.Substring(prefix.Length))) + 1).ToString("000");
        }

        /// <summary>A SET list where each field left null by the caller keeps the stored value.</summary>
        public static string KeepStored(IEnumerable<string> fields)
        {
            return string.Join(", ", fields.Select(f => $"{f} = COALESCE(@{f}, {f})"));
        }

        /// <summary>Runs the work on an open connection; an exception becomes a 500 answer in failFormat.</summary>
        public static ResultModel<T> Run<T>(string name, string failFormat, Func<IDbConnection, ResultModel<T>> work)
        {
            try
            {
                using (var db = Open(name))
                    return work(db);
            }
            catch (Exception ex)
            {
                return ResultModel<T>.Fail(AppRespondCode.STATUS_INTERNAL_ERROR, string.Format(failFormat, ex.Message));
            }
        }
    }
}
