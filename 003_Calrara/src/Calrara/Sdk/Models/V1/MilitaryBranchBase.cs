/*
 * Branch record: a MilitaryBranchId key with a name and a display title.
 */
namespace Calrara.Sdk.Models.V1
{
    public class MilitaryBranchBase
    {
        public MilitaryBranchId id { get; set; }

        public string name { get; set; }

        public string title { get; set; }
    }
}
