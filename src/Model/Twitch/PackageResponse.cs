/*
 * Reply to /package; on status 200, Live drives the stream-live event.
 */
namespace SoldaFen.Model.Twitch
{
    public class PackageResponse : ResponseBase
    {
        public bool Live { get; set; }
    }
}
