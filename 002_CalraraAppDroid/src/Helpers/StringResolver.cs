using Android.App;
using Calrara.App.Services;

namespace Calrara.App.Droid.Helpers
{
    /// <summary>
    /// A StringEnum id stands for the string resource of the same name.
    /// </summary>
    public class StringResolver : IStringResolver
    {
        public string GetString(int id)
        {
            return Application.Context.GetString(ResolveStringID(id));
        }

        public int ResolveStringID(int id)
        {
            var context = Application.Context;
            return context.Resources.GetIdentifier(((StringEnum)id).ToString(), "string", context.PackageName);
        }
    }
}
