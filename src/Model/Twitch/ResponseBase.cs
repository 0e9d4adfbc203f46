/*
 * Shared Status and Message of backend replies; ToString formats both for log lines.
 */
namespace SoldaFen.Model.Twitch
{
    public abstract class ResponseBase
    {
        #region Public Properties

        public int Status { get; set; }
        public string Message { get; set; }

        #endregion

        public override string ToString() => $"<Response code: {Status}, Message: {Message}>";
    }
}
