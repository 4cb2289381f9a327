using System;
using System.Collections.Generic;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// Outcome of an operation: it starts as Success with an empty LoginList, and callers set Error
    /// and add logins through AddLogin.
    /// </summary>
    public class ExecutionResult
    {
        public bool Success { get; set; }

        public List<String> LoginList { get; }

        public Exception Error { get; set; }

        public ExecutionResult()
        {
            Success   = true;
            LoginList = new List<string>();
        }

        public void AddLogin(String login)
        {
            LoginList.Add(login);
        }
    }
}
