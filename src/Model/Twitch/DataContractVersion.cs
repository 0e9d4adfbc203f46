/*
 * Version number stamped into every Package and PackageRequest that is sent.
 */
namespace SoldaFen.Model.Twitch
{
    public class DataContractVersion
    {
        #region Public Fields

        public const int CurrentVersion = 3;

        #endregion
    }
}
