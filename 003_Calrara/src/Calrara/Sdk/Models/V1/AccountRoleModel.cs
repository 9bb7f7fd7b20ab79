/*
 * Pairs an account id with one StandardRoles value; the derived model adds nothing.
 */
using System;

namespace Calrara.Sdk.Models.V1
{

    public class AccountRoleBase
    {
        public Guid account_id { get; set; }

        public StandardRoles role_id { get; set; }
    }

    public class AccountRoleModel : AccountRoleBase
    {
    }
}
