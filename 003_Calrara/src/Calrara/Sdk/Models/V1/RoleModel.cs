/*
 * Role record keyed by StandardRoles with a name and title; RoleModel adds nothing.
 */
namespace Calrara.Sdk.Models.V1
{
    public class RoleBase
    {
        public StandardRoles id { get; set; }

        public string name { get; set; }

        public string title { get; set; }

    }

    public class RoleModel : RoleBase
    {
    }
}
