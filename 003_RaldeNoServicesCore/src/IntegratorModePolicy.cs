using System;
using RaldeNo.Services.Core.Entities;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// Decide quais partes do ciclo de sync cada modo do Integrator executa: "Full" roda
    /// tudo, "PmsOnly" não roda a sincronização Mikrotik e "MikrotikOnly" não roda a integração PMS.
    /// </summary>
    public static class IntegratorModePolicy
    {
        /// <summary>True quando o modo executa a integração PMS no ciclo.</summary>
        public static bool RunsPms(IntegratorMode mode)
        {
            // Full and PmsOnly both run PMS.
            return mode != IntegratorMode.MikrotikOnly;
        }

        /// <summary>True quando o modo executa a sincronização Mikrotik local no ciclo.</summary>
        public static bool RunsMikrotik(IntegratorMode mode)
        {
            // Full and MikrotikOnly both run the Mikrotik sync.
            return mode != IntegratorMode.PmsOnly;
        }
    }

    /// <summary>
    /// Lê o valor bruto de Integrator:Mode do config.ini. Valor ausente ou vazio resulta no
    /// padrão Full; valor inválido falha cedo com mensagem clara.
    /// </summary>
    public static class IntegratorModeParser
    {
        public static IntegratorMode Parse(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return IntegratorMode.Full;
            }

            IntegratorMode mode;
            // Matching ignores case and surrounding spaces, so " pmsonly " gives PmsOnly.
            // Enum.TryParse also accepts numeric strings; IsDefined rejects numbers that have no
            // named member.
            if (Enum.TryParse(value.Trim(), true, out mode) && Enum.IsDefined(typeof(IntegratorMode), mode))
            {
                return mode;
            }

            throw new ApplicationException(
                String.Format("Modo do Integrator inválido: '{0}'. Valores aceitos: Full, PmsOnly ou MikrotikOnly.", value));
        }
    }
}
