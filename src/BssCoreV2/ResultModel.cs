using BssCoreV2.Constant;
using BssCoreV2.Localization;

namespace BssCoreV2.Extension
{
    /// <summary>The answer every service and API action gives: a status, a message and the data.</summary>
    public class ResultModel<T>
    {
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public T Value { get; set; }

        public static ResultModel<T> Ok(T value, string message)
        {
            return new ResultModel<T> { StatusCode = (int)AppRespondCode.STATUS_OK, StatusMessage = message, Value = value };
        }

        public static ResultModel<T> Fail(AppRespondCode code, string message)
        {
            return new ResultModel<T> { StatusCode = (int)code, StatusMessage = message };
        }

        /// <summary>Ok when rows were changed; else a 404 answer in failFormat saying the key was not found.</summary>
        public static ResultModel<T> Found(int rows, T value, string message, string failFormat, object key)
        {
            return rows == 0 ? Fail(AppRespondCode.STATUS_NOT_FOUND, string.Format(failFormat, string.Format(AppMessage.CORE_DATA_NOT_FOUND, key))) : Ok(value, message);
        }
    }
}
