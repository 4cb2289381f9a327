/*
 * Per-company integration settings: which PMS is read, how to reach it through paths, a URL, a
 * connection string or custom queries, and how guest access is built and timed. The nested
 * settings objects are separate per-provider blocks, and each stays null until it is set.
 */
using System;

namespace RaldeNo.Services.Core.Entities
{
    public class IntegrationConfiguration
    {
        public IntegrationPms Pms { get; set; }
        public string InputPath { get; set; }
        public string OutputPath { get; set; }
        public int ConnectionPlanId { get; set; }  
        /// <summary>
        /// Login and password each pick their source from LoginPasswordType on their own, so they
        /// can come from different guest fields.
        /// </summary>
        public LoginPasswordType LoginType { get; set; }
        public LoginPasswordType PasswordType { get; set; }
        public TimeSpan EndTime { get; set; }
        public bool AllowMultipleCheckin { get; set; }
        public string IntegrationUrl { get; set; }
        public string ConnectionString { get; set; }
        public string CustomSelect { get; set; }
        public string AccountExtractCustomSelect { get; set; }
        /// <summary>
        /// Nullable, so a missing id stays distinct from zero.
        /// </summary>
        public int? CmHotelId { get; set; }
        public IntegrationLotusApiSettings LotusApi { get; set; }
        public IntegrationAppHitsSettings AppHitsApi { get; set; }
        public IntegrationDesbravadorLightWebSettings DesbravadorLightWebApi { get; set; }
        public IntegrationErbonSettings Erbon { get; set; }
        public IntegrationSilbeckSettings Silbeck { get; set; }
    }
}
