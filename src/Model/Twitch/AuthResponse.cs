/*
 * Auth reply body; on status 200 its key and channel name become the client's login.
 */
namespace SoldaFen.Model.Twitch
{
    public class AuthResponse : ResponseBase
    {
        public string Key { get; set; }

        public string ChannelName { get; set; }
    }
}
