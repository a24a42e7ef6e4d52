/*
 * Reference tables of asset types and brands, each row a code with a name. ReferenceService holds
 * the shared list, insert, update and delete logic for the table and code column a subclass names.
 * The subclass supplies the insert and update SQL, because brands also record who changed them and
 * when. Every call runs through Database.Run on AmsDb, so a database error becomes a 500 answer.
 */
using System.Collections.Generic;
using System.Linq;
using BssCoreV2.Constant;
using BssCoreV2.Data;
using BssCoreV2.Extension;
using BssCoreV2.Localization;
using Dapper;
using ItServiceV1.ViewModel.Ams;

namespace ItServiceV1.ViewModel.Ams
{
    public class AssetTypeViewModel
    {
        public string type_code { get; set; }
        public string type_name { get; set; }
    }

    public class AssetMerkViewModel
    {
        public string merk_code { get; set; }
        public string merk_name { get; set; }
        public string created_by { get; set; }
        public string updated_by { get; set; }
    }
}

namespace ItServiceV1.Service.Ams
{
    /// <summary>Add, change and remove of a code-and-name reference table; an empty field or a known code is refused.</summary>
    public abstract class ReferenceService<T>
    {
        /// <summary>
        /// The table and column names go straight into SQL text and come only from the subclass
        /// constructors; _what is the label used in messages.
        /// </summary>
        readonly string _table, _code, _what;
        /// <summary>
        /// _key reads the code and _name reads the name from a model, so the base class never needs
        /// the subclass's property names.
        /// </summary>
        readonly System.Func<T, string> _key, _name;

        protected ReferenceService(string table, string code, string what, System.Func<T, string> key, System.Func<T, string> name)
        {
            _table = table; _code = code; _what = what; _key = key; _name = name;
        }

        protected abstract string InsertSql { get; }
        protected abstract string UpdateSql { get; }

        public ResultModel<List<T>> Get()
        {
            return Database.Run("AmsDb", AppMessage.CORE_GET_FAIL, db => ResultModel<List<T>>.Ok(
                db.Query<T>($"SELECT * FROM {_table} ORDER BY {_code}").ToList(), string.Format(AppMessage.CORE_GET_SUCCESS, _what)));
        }

        public ResultModel<T> Insert(T model)
        {
            // Checked before any connection is opened: a null, empty or whitespace-only code or
            // name gives a 400 answer.
            if (string.IsNullOrWhiteSpace(_key(model)) || string.IsNullOrWhiteSpace(_name(model)))
                return ResultModel<T>.Fail(AppRespondCode.STATUS_BAD_REQUEST, string.Format(AppMessage.CORE_SAVE_FAIL, string.Format(AppMessage.CORE_DATA_EMPTY, "Kode dan nama")));
            return Database.Run("AmsDb", AppMessage.CORE_SAVE_FAIL, db =>
            {
                // A code already present gives a 409 answer and nothing is inserted; the check and
                // the insert run on one connection without a transaction.
                if (db.ExecuteScalar<int>($"SELECT COUNT(*) FROM {_table} WHERE {_code} = @code", new { code = _key(model) }) > 0)
                    return ResultModel<T>.Fail(AppRespondCode.STATUS_CONFLICT, string.Format(AppMessage.CORE_SAVE_FAIL, string.Format(AppMessage.CORE_DATA_EXIST, _key(model))));
                db.Execute(InsertSql, model);
                return ResultModel<T>.Ok(model, string.Format(AppMessage.CORE_SAVE_SUCCESS, _what));
            });
        }

        public ResultModel<T> Update(T model)
        {
            // The code is not checked here; one that matches no row gives a 404 through Found.
            if (string.IsNullOrWhiteSpace(_name(model)))
                return ResultModel<T>.Fail(AppRespondCode.STATUS_BAD_REQUEST, string.Format(AppMessage.CORE_UPDATE_FAIL, string.Format(AppMessage.CORE_DATA_EMPTY, "Nama")));
            return Database.Run("AmsDb", AppMessage.CORE_UPDATE_FAIL, db => ResultModel<T>.Found(db.Execute(UpdateSql, model),
                model, string.Format(AppMessage.CORE_UPDATE_SUCCESS, _what), AppMessage.CORE_UPDATE_FAIL, _key(model)));
        }

        public ResultModel<T> Delete(T model)
        {
            // Deletes by code alone; zero rows deleted gives a 404 answer naming the code.
            return Database.Run("AmsDb", AppMessage.CORE_DELETE_FAIL, db => ResultModel<T>.Found(db.Execute($"DELETE FROM {_table} WHERE {_code} = @code", new { code = _key(model) }),
                model, string.Format(AppMessage.CORE_DELETE_SUCCESS, _what), AppMessage.CORE_DELETE_FAIL, _key(model)));
        }
    }

    public class AssetTypeService : ReferenceService<AssetTypeViewModel>
    {
        public AssetTypeService() : base("ams_asset_type", "type_code", "tipe aset", m => m.type_code, m => m.type_name) { }
        protected override string InsertSql => "INSERT INTO ams_asset_type (type_code, type_name) VALUES (@type_code, @type_name)";
        protected override string UpdateSql => "UPDATE ams_asset_type SET type_name = @type_name WHERE type_code = @type_code";
    }

    public class AssetMerkService : ReferenceService<AssetMerkViewModel>
    {
        public AssetMerkService() : base("ams_asset_merk", "merk_code", "merk aset", m => m.merk_code, m => m.merk_name) { }
        /// <summary>
        /// created_at and updated_at are set by the database's now(), not taken from the model.
        /// </summary>
        protected override string InsertSql => "INSERT INTO ams_asset_merk (merk_code, merk_name, created_by, created_at) VALUES (@merk_code, @merk_name, @created_by, now())";
        protected override string UpdateSql => "UPDATE ams_asset_merk SET merk_name = @merk_name, updated_by = @updated_by, updated_at = now() WHERE merk_code = @merk_code";
    }
}
