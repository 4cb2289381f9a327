/*
 * Saves a whole batch of account statements in one call.
 */
using System.Collections.Generic;
using RaldeNo.Services.Core.Entities;

namespace RaldeNo.Services.Core.Repositories
{
    public interface IAccountStatementRepository
    {
        void Update(List<AccountStatement> accountStatements);
    }
}
