/*
 * Base shape of a mapped ID.me result. CopyToModel fills properties whose names exactly match an
 * attribute handle, then overwrites the status fields from the first status entry.
 */
namespace Calrara.Sdk.Models.IdMe
{
    /// <summary>
    /// Base model for all ID.me handlers
    /// </summary>
    public class IdMeCommonAttributesModel
    {
        #region ID.me model base

        public string fname { get; set; }
        public string lname { get; set; }
        public string email { get; set; }
        public string uuid { get; set; }
        public string zip { get; set; }

        #endregion

        #region Status model base

        public string group { get; set; }
        /// <summary>
        /// Status subgroups joined with commas, so ["A","B"] becomes "A,B". It is null when the
        /// status has no subgroups.
        /// </summary>
        public string subgroups { get; set; }
        public bool verified { get; set; }

        #endregion
    }
}
