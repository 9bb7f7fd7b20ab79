/*
 * Base for local-first services. Callers supply delegates that do the actual storage, and these
 * methods only choose the ClientStatus to record. An update keeps CreatedOffline for a row never
 * uploaded and otherwise records UpdatedOffline. A delete hard-removes a row never uploaded and
 * soft-deletes any other row as DeletedOffline.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Calrara.App.Helpers;
using Calrara.Sdk;

namespace Calrara.App.Services
{
    public class DbService
    {
        protected INetworkHelper _networkHelper;
        public DbService(INetworkHelper networkHelper)
        {
            _networkHelper = networkHelper;
        }
        /// <summary>
        /// Pass-through that only awaits the delegate.
        /// </summary>
        public async Task<T> ReadAllAsync<T>(Func<Task<T>> readLocal)
        {
            return await readLocal();
        }

        public async Task<T> ReadAsync<S, T>(S id, Func<S, Task<T>> readLocal)
        {
            return await readLocal(id);
        }

        public  async Task<T> CreateAsync<T>(T model, Func<T, ClientStatus, Task> storeLocalAsync)
        {
            await storeLocalAsync(model, ClientStatus.CreatedOffline);
            return model;
        }

        public async Task<T> UpdateAsync<T,U>(T model, Func<T, Task<U>> readLocalAsync, Func<T, U, ClientStatus, Task> storeLocalAsync) where U:IClientTemporal
        {
            var local = await readLocalAsync(model);

            // A row still CreatedOffline keeps that status, so it will be uploaded as a create. A
            // synced or UpdatedOffline row becomes UpdatedOffline. readLocalAsync must return a
            // row, because null would throw here.
            var clientStatus = (local.client_status == ClientStatus.CreatedOffline) ? ClientStatus.CreatedOffline : ClientStatus.UpdatedOffline;

            await storeLocalAsync(model, local, clientStatus);
            return model;
        }

        public async Task DeleteAsync<T,U>(T model, Func<T, Task<U>> readLocalAsync, Func<U, Task> hardDeleteLocalAsync, Func<T, U, ClientStatus, Task> softDeleteLocalAsync) where U:IClientTemporal
        {
            var local = await readLocalAsync(model);

            // A row created offline has never reached the server, so it is removed outright and no
            // delete needs to be recorded.
            if (local.client_status == ClientStatus.CreatedOffline)
            {
                await hardDeleteLocalAsync(local);
            }
            else
            {
                await softDeleteLocalAsync(model, local, ClientStatus.DeletedOffline);
            }
        }


    }
}
