/*
 * Lists the PMS integrations a company can pick through IntegrationConfiguration.Pms.
 */
namespace RaldeNo.Services.Core.Entities
{
    /// <summary>
    /// Values are numbered from zero in declaration order, so Txt is the default; if these are
    /// stored or sent as numbers, new entries must go only at the end.
    /// </summary>
    public enum IntegrationPms
    {
        Txt,
        Cm,
        Volux,
        Queops,
        CmWeb,
        Checkin,
        Lotus,
        Sesc,
        CmSqlServer,
        LotusApi,
        Desbravador,
        App,
        Engenho,
        PcSystem,
        Xenius,
        AppHits,
        DesbravadorLightWeb,
        ConceptPrime,
        DesbravadorFrontOffice,
        Erbon,
        Silbeck,
        Fusion,
        InnMaster,
        Anhembi,
        Synchro,
        Volare,
        Wincash,
        DUO,
        Sencinet,
        Hosting,
        HDTotvs,
        TotvsPms,
        Princess,
        EVO,
        OpenHotel
    }
}
