/*
 * Lets a fragment be told when it has become visible.
 */
using AndroidX.Fragment.App;

namespace Calrara.App.Droid
{
	interface IFragmentVisible
	{
		void BecameVisible();	
	}
}
