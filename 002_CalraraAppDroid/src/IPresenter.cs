/*
 * Presenter contract: attach a typed view asynchronously, detach, close, dispose.
 */
using System;
using System.Threading.Tasks;

namespace Calrara.App.Droid
{
	public interface IPresenter<T> : IDisposable where T : IView
	{
		Task AttachViewAsync(T view);
		void DetachView();

		void Close();
	}
}
