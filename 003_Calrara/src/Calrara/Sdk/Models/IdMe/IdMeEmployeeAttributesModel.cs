namespace Calrara.Sdk.Models.IdMe
{
    /// <summary>
    /// Base for employee models
    /// </summary>
    public class IdMeEmployeeAttributesModel : IdMeCommonAttributesModel
    {

    }
}
