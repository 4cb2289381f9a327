/*
 * Storage for guest accesses: add one, update or close one by id, and list current accesses,
 * either all of them, active ones for an apartment or those for a login.
 */
using System.Collections.Generic;
using RaldeNo.Services.Core.Entities;

namespace RaldeNo.Services.Core.Repositories
{
    public interface IAccessRepository
    {
        void Add(Access access);
        bool Update(Access access);
        bool Close(int accessId);
        ICollection<Access> GetActiveByApartment(int apartment);
        ICollection<Access> GetCurrentAccesses();
        ICollection<Access> GetCurrentAccessesForLogin(string login);
    }
}
