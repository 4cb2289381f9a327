using RaldeNo.Services.Core.Entities;

namespace RaldeNo.Services.IntegratorValidator.Runner
{
    /// <summary>
    /// Estado compartilhado entre os validadores de uma execução: o CloudApiValidator preenche a
    /// empresa, e os seguintes dependem dela.
    /// </summary>
    public class ValidationContext
    {
        /// <summary>config-internal.ini e config.ini estão na pasta do programa.</summary>
        public bool ConfigLoaded { get; set; }

        public bool CloudReachable { get; set; }

        public Company Company { get; set; }
    }
}
