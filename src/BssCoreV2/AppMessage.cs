/*
 * Indonesian format strings for result messages. Each {0} is filled by string.Format, and the FAIL
 * strings often take another formatted message: CORE_UPDATE_FAIL with CORE_DATA_NOT_FOUND and key
 * X gives "Data gagal diubah: Data X tidak ditemukan".
 */
namespace BssCoreV2.Localization
{
    /// <summary>The format strings the controllers and services answer with.</summary>
    public static class AppMessage
    {
        public const string CORE_LOGIN_SUCCESS = "Login berhasil, selamat datang {0}";
        public const string CORE_LOGIN_FAIL = "Login gagal: {0}";
        public const string CORE_ACCESS_INVALID = "Anda tidak memiliki akses ke halaman {0}";
        public const string CORE_GET_SUCCESS = "Data {0} berhasil diambil";
        public const string CORE_GET_FAIL = "Data gagal diambil: {0}";
        public const string CORE_SAVE_SUCCESS = "Data {0} berhasil disimpan";
        public const string CORE_SAVE_FAIL = "Data gagal disimpan: {0}";
        public const string CORE_UPDATE_SUCCESS = "Data {0} berhasil diubah";
        public const string CORE_UPDATE_FAIL = "Data gagal diubah: {0}";
        public const string CORE_DELETE_SUCCESS = "Data {0} berhasil dihapus";
        public const string CORE_DELETE_FAIL = "Data gagal dihapus: {0}";
        public const string CORE_DATA_EXIST = "Data {0} sudah ada";
        /// <summary>
        /// Filled with a field label, for example "Kode dan nama" in ReferenceService.Insert.
        /// </summary>
        public const string CORE_DATA_EMPTY = "{0} tidak boleh kosong";
        public const string CORE_DATA_NOT_FOUND = "Data {0} tidak ditemukan";
        public const string AMS_GENERATE_REQ_SUCCESS = "Form pengajuan {0} berhasil dibuat";
        public const string AMS_GENERATE_HANDOUT_SUCCESS = "Form serah terima {0} berhasil dibuat";
        /// <summary>
        /// Takes two arguments, the letter and the reason; formatting it with only one argument
        /// throws a FormatException.
        /// </summary>
        public const string AMS_GENERATE_HANDOUT_FAIL = "Form serah terima {0} gagal dibuat: {1}";
    }
}
