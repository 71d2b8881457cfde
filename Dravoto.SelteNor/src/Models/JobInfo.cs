/*
 * Plain data holder pairing a job code with free-text notes.
 */
using Xamarin.Forms;

namespace Dravoto.SelteNor.Models
{
    #region JobInfo

    public class JobInfo
    {
        public string Code { get; set; }

        public string Notes { get; set; }
    }

    #endregion
}
