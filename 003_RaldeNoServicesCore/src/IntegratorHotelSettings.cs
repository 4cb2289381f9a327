using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// Credenciais "id da empresa/senha" da integração interna de um hotel.
    /// Vêm do frame descriptografado "id_senha" e são usadas para criar os RestSharp clients.
    /// </summary>
    public sealed class InternalApiCredential
    {
        public InternalApiCredential(string baseUrl, int companyId, string password)
        {
            BaseUrl   = baseUrl;
            CompanyId = companyId;
            Password  = password;
        }

        /// <summary>URL interna base da instância (config-internal.ini [Server]).</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Id da empresa (usuário Basic Auth da integração).</summary>
        public int CompanyId { get; private set; }

        /// <summary>Senha da integração (segredo — nunca logar).</summary>
        public string Password { get; private set; }

        /// <summary>Credencial do modo legado: chave simples [Key] + [Server] carregadas pelo bootstrap.</summary>
        public static InternalApiCredential FromBootstrapper()
        {
            return new InternalApiCredential(
                ApplicationBootStrapper.WebServerUrl,
                ApplicationBootStrapper.CompanyId,
                ApplicationBootStrapper.WebServerPassword);
        }

        /// <summary>
        /// Decodifica o frame descriptografado "id_senha". A senha pode conter "_"
        /// (separa só no primeiro) e o separador é obrigatório. Devolve false em vez de lançar
        /// exceção para o chamador decidir o que fazer.
        /// </summary>
        public static bool TryParseKey(string baseUrl, string decryptedKey, out InternalApiCredential credential)
        {
            credential = null;

            if (String.IsNullOrEmpty(decryptedKey))
            {
                return false;
            }

            int separator = decryptedKey.IndexOf('_');
            // Rejects a missing separator, a leading "_" (empty id) and a trailing "_" (empty
            // password).
            if (separator <= 0 || separator == decryptedKey.Length - 1)
            {
                return false;
            }

            int companyId;
            // Ids below 1 are rejected, matching the Hotel.<id> key rule.
            if (!int.TryParse(decryptedKey.Substring(0, separator), out companyId) || companyId < 1)
            {
                return false;
            }

            // Splits at the first "_": "123_a_b" gives company 123 and password "a_b".
            credential = new InternalApiCredential(baseUrl, companyId, decryptedKey.Substring(separator + 1));
            return true;
        }

        /// <summary>Cliente da instância com Basic Auth desta credencial.</summary>
        public RestSharp.RestClient CreateClient()
        {
            return CreateClient(BaseUrl);
        }

        /// <summary>Cliente com o base URL informado e Basic Auth desta credencial.</summary>
        public RestSharp.RestClient CreateClient(string baseUrl)
        {
            // The Basic Auth user name is the company id as a decimal string.
            return new RestSharp.RestClient(baseUrl)
            {
                Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(CompanyId.ToString(), Password)
            };
        }

        /// <summary>
        /// Shows only the company id, so the credential can be logged without the password.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Empresa {0}", CompanyId);
        }
    }

    /// <summary>
    /// Leitura/escrita tipada da seção "Integrator.Hotels" do config.ini e dos limites multi-hotel
    /// em [Integrator]. As credenciais de integração ficam em Hotel.&lt;id da empresa&gt;,
    /// cifradas com Cripto, no frame "id_senha":
    ///   [Integrator.Hotels]
    ///   Hotel.123 = 123_senha_da_integracao
    ///
    ///   [Integrator]
    ///   MaxParallelHotels = 3
    ///
    /// Leitura tolerante: entradas malformadas são ignoradas e reportadas. Seção ausente/vazia =
    /// bootstrap legado intacto.
    /// </summary>
    public sealed class IntegratorHotelSettings
    {
        public const string Section = "Integrator.Hotels";
        public const string KeyPrefix = "Hotel.";
        public const string IntegratorSection = "Integrator";
        public const string MaxParallelHotelsKey = "MaxParallelHotels";

        private IntegratorHotelSettings(IList<InternalApiCredential> hotels, IList<string> errors, bool configured, int? maxParallelHotels)
        {
            Hotels            = hotels;
            Errors            = errors;
            IsConfigured      = configured;
            MaxParallelHotels = maxParallelHotels;
        }

        /// <summary>
        /// Máximo de hotéis sincronizados em paralelo (chave MaxParallelHotels na seção
        /// [Integrator]); null quando ausente ou inválida. Independe de IsConfigured.
        /// </summary>
        public int? MaxParallelHotels { get; private set; }

        public IList<InternalApiCredential> Hotels { get; private set; }

        public IList<string> Errors { get; private set; }

        /// <summary>True quando a seção Integrator.Hotels tem alguma entrada (modo multi-hotel).</summary>
        public bool IsConfigured { get; private set; }

        /// <summary>
        /// Lê a seção do IniFile informado, descriptografando com Cripto.Decrypt.
        /// </summary>
        public static IntegratorHotelSettings Read(IniFile iniFile, string baseUrl)
        {
            return Read(iniFile, baseUrl, Cripto.Decrypt);
        }

        /// <summary>Overload testável: injeta o decodificador (produção usa Cripto.Decrypt).</summary>
        public static IntegratorHotelSettings Read(IniFile iniFile, string baseUrl, Func<string, string> decrypt)
        {
            var hotels = new List<InternalApiCredential>();
            var errors = new List<string>();

            // Ordem determinística das chaves
            var keys = iniFile.EnumSection(Section)
                              .Where(key => !String.IsNullOrWhiteSpace(key))
                              .OrderBy(key => key, StringComparer.Ordinal)
                              .ToList();

            // Keys are processed in ordinal order, which keeps "first entry" stable. For example,
            // "Hotel.07" sorts before "Hotel.7"; both map to 7, and only "Hotel.07" is kept.
            foreach (var key in keys)
            {
                int companyId;
                // Keys are trimmed and the prefix check is case-sensitive, so "hotel.7" or
                // "Hotel.0" end up here.
                if (!TryReadCompanyId(key, out companyId))
                {
                    errors.Add(String.Format("Entrada '{0}' ignorada: use Hotel.<id da empresa>.", key.Trim()));
                    continue;
                }

                var raw = iniFile.GetSetting(Section, key);

                // Credencial ilegível (Base64 inválido etc.) ignora só este hotel.
                string decrypted;
                try
                {
                    // Blank values and any decrypt exception both become null, which TryParseKey
                    // rejects; only this hotel is skipped.
                    decrypted = String.IsNullOrWhiteSpace(raw) ? null : decrypt(raw.Trim());
                }
                catch (Exception)
                {
                    decrypted = null;
                }

                InternalApiCredential credential;
                if (!InternalApiCredential.TryParseKey(baseUrl, decrypted, out credential))
                {
                    errors.Add(String.Format("Empresa {0} ignorada: credencial ilegível.", companyId));
                    continue;
                }

                // The id inside the encrypted frame must equal the id in the key, so a value
                // copied under another Hotel.<id> is rejected.
                if (credential.CompanyId != companyId)
                {
                    errors.Add(String.Format("Empresa {0} ignorada: a credencial pertence à empresa {1}.",
                                             companyId, credential.CompanyId));
                    continue;
                }

                if (hotels.Any(hotel => hotel.CompanyId == credential.CompanyId))
                {
                    errors.Add(String.Format("Empresa {0} repetida; mantida só a primeira entrada.", credential.CompanyId));
                    continue;
                }

                hotels.Add(credential);
            }

            // Read even when there are no hotel entries; MaxParallelHotels does not depend on
            // IsConfigured.
            string maxParallelRaw = iniFile.GetSetting(IntegratorSection, MaxParallelHotelsKey);
            int? maxParallelHotels = null;

            if (!String.IsNullOrWhiteSpace(maxParallelRaw))
            {
                int parsedMaxParallelHotels;
                // NumberStyles.None rejects signs, separators and inner spaces. "3" gives 3, while
                // "0", "-1" or "1,000" are reported and leave the value null.
                if (int.TryParse(maxParallelRaw.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out parsedMaxParallelHotels) && parsedMaxParallelHotels > 0)
                {
                    maxParallelHotels = parsedMaxParallelHotels;
                }
                else
                {
                    errors.Add(String.Format("MaxParallelHotels '{0}' inválido; usado o padrão.", maxParallelRaw.Trim()));
                }
            }

            // The list is returned sorted by company id, whatever the key order. IsConfigured
            // counts keys, not accepted hotels, so a section holding only invalid entries still
            // counts as configured.
            return new IntegratorHotelSettings(
                hotels.OrderBy(hotel => hotel.CompanyId).ToList(),
                errors,
                keys.Count > 0,
                maxParallelHotels);
        }

        /// <summary>
        /// Substitui o conteúdo da seção. As senhas chegam em claro e são gravadas cifradas
        /// no frame "id_senha".
        /// </summary>
        public static void Write(IniFile iniFile, IEnumerable<KeyValuePair<int, string>> hotels)
        {
            Write(iniFile, hotels, Cripto.Encrypt);
        }

        /// <summary>Overload testável: injeta o cifrador (produção usa Cripto.Encrypt).</summary>
        public static void Write(IniFile iniFile, IEnumerable<KeyValuePair<int, string>> hotels, Func<string, string> encrypt)
        {
            // All existing keys are removed first, so the section ends up holding exactly the
            // given hotels.
            foreach (var existing in iniFile.EnumSection(Section))
            {
                iniFile.DeleteSetting(Section, existing);
            }

            foreach (var hotel in hotels ?? Enumerable.Empty<KeyValuePair<int, string>>())
            {
                // Checks run per entry after the old keys are gone, so entries before a failing
                // one are already added.
                if (hotel.Key < 1)
                {
                    throw new ArgumentException("O id da empresa precisa ser maior que zero.");
                }

                if (String.IsNullOrEmpty(hotel.Value))
                {
                    throw new ArgumentException(String.Format("Informe a senha da empresa {0}.", hotel.Key));
                }

                // Key and frame share the id: company 7 with password "pw" is stored as Hotel.7 =
                // encrypt("7_pw"), which is what Read requires.
                iniFile.AddSetting(Section,
                                   KeyPrefix + hotel.Key.ToString(CultureInfo.InvariantCulture),
                                   encrypt(hotel.Key.ToString(CultureInfo.InvariantCulture) + "_" + hotel.Value));
            }
        }

        /// <summary>
        /// Valida as linhas da tela (empresa, senha — como digitadas):
        /// devolve a mensagem de erro (null = válido) e, por referência, os hotéis únicos em
        /// ordem digitada. Hotéis informados com modo diferente de PmsOnly são inválidos.
        /// </summary>
        public static string ValidateEntries(IEnumerable<KeyValuePair<string, string>> rows,
                                             string integratorMode,
                                             out List<KeyValuePair<int, string>> hotels)
        {
            hotels = new List<KeyValuePair<int, string>>();
            // Counts every row, blank ones included, so messages point to the row as shown on
            // screen.
            int linha = 0;

            foreach (var row in rows ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                linha++;
                var company  = (row.Key ?? string.Empty).Trim();
                var password = row.Value ?? string.Empty;

                if (company.Length == 0 && password.Length == 0)
                {
                    continue; // linha em branco
                }

                int companyId;
                // NumberStyles.None applies to the trimmed text: "12" passes, while "+12", "1.2"
                // and "0" fail.
                if (!int.TryParse(company, NumberStyles.None, CultureInfo.InvariantCulture, out companyId) || companyId < 1)
                {
                    // Returns at the first problem; hotels then holds only the rows accepted
                    // before it.
                    return String.Format("Linha {0}: informe o id numérico da empresa.", linha);
                }

                // A whitespace-only password is rejected, but an accepted password is kept
                // untrimmed.
                if (password.Trim().Length == 0)
                {
                    return String.Format("Linha {0}: informe a senha de integração da empresa {1}.", linha, companyId);
                }

                if (hotels.Any(hotel => hotel.Key == companyId))
                {
                    return String.Format("A empresa {0} aparece mais de uma vez.", companyId);
                }

                hotels.Add(new KeyValuePair<int, string>(companyId, password));
            }

            // The mode rule applies only when at least one hotel was entered. The comparison
            // ignores case and surrounding spaces.
            if (hotels.Count > 0 && !String.Equals((integratorMode ?? string.Empty).Trim(), "PmsOnly", StringComparison.OrdinalIgnoreCase))
            {
                return "Hotéis do modo multi-hotel exigem o modo Somente PMS.";
            }

            return null;
        }

        /// <summary>Aceita só chaves no formato Hotel.&lt;número positivo&gt;.</summary>
        private static bool TryReadCompanyId(string key, out int companyId)
        {
            companyId = 0;
            var trimmed = key.Trim();

            return trimmed.StartsWith(KeyPrefix, StringComparison.Ordinal)
                   && int.TryParse(trimmed.Substring(KeyPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out companyId)
                   && companyId > 0;
        }
    }
}
