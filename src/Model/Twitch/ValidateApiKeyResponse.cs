/*
 * Reply to /auth key validation; on status 200 its ChannelName is adopted.
 */
namespace SoldaFen.Model.Twitch
{
    public class ValidateApiKeyResponse : ResponseBase
    {
        public string ChannelName { get; set; }
    }
}
