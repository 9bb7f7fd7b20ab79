namespace Calrara.Sdk.Models.IdMe
{
    /// <summary>
    /// Single attribute in the API response
    /// </summary>
    public class IdMeAttribute
    {
        /// <summary>
        /// Compared exactly against model property names when mapping.
        /// </summary>
        public string handle { get; set; }
        public string name { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// Status of the ID.me response
    /// </summary>
    public class IdMeStatus
    {
        public string group { get; set; }
        /// <summary>
        /// May be null, in which case no military subtype is chosen.
        /// </summary>
        public string[] subgroups { get; set; }
        public bool verified { get; set; }
    }

    /// <summary>
    /// Model representing the various parts of an ID.me response
    /// </summary>
    public class IdMeAttributesResponseModel
    {
        #region API responses

        public IdMeAttribute[] attributes { get; set; }
        /// <summary>
        /// Only the first entry is consulted when mapping.
        /// </summary>
        public IdMeStatus[] status { get; set; }

        #endregion
    }
}
