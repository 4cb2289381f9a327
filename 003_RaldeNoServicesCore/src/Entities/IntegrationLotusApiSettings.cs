namespace RaldeNo.Services.Core.Entities
{
    /// <summary>
    /// Four endpoint URLs, one each to read and to update guests and account statements, for the
    /// LotusApi integration.
    /// </summary>
    public class IntegrationLotusApiSettings
    {
        public string UpdateGuestsApiUrl { get; set; }
        public string GetGuestsApiUrl { get; set; }
        public string UpdateAccountStatementsApiUrl { get; set; }
        public string GetAccountStatementsApiUrl { get; set; }
    }
}
