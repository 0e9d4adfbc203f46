/*
 * Reply to a logout request; only its Status is acted on.
 */
namespace SoldaFen.Model.Twitch
{
    public class LogoutResponse : ResponseBase
    {
    }
}
