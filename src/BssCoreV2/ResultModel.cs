using BssCoreV2.Constant;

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
    }
}
