/*
 * Lists eight group names, valued 0 through 7 in declaration order.
 */
namespace Calrara.Sdk.Models.V1
{
    public enum IdMeGroup
    {
        military,
        government,
        responder,
        teacher,
        student,
        alumni,
        employee,
        login
    }
}
