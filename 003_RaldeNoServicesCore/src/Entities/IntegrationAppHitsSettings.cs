namespace RaldeNo.Services.Core.Entities
{
    /// <summary>
    /// Settings used only when Pms is AppHits.
    /// </summary>
    public class IntegrationAppHitsSettings
    {
        // Base URL do gateway AppHits
        public string IntegrationUrl { get; set; }
        // Subdomínio / tenant do hotel no portal AppHits
        public string TenantName { get; set; }
        // Código numérico da propriedade (PROPRIEDADE.ID no AppHits)
        public int PropertyCode { get; set; }
        // Código da aplicação gerada no admin do hotel (Menu → Parceiros → SSO-Service)
        public int ApplicationCode { get; set; }
        // Chave SSO gerada no admin do hotel ao habilitar o SSO-Service
        public string SsoKey { get; set; }
        // ID do usuário parceiro para consultas de transações (opcional)
        public string PartnerUserId { get; set; }
    }
}
