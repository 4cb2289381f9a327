using System;
using System.Collections.Generic;
using System.IO;
using RaldeNo.Services.Core;
using RaldeNo.Services.Core.Entities;
using Xunit;

namespace RaldeNo.Tests.Core
{
    public class SettingsTests
    {
        [Fact]
        public void HotelsWrittenThenReadThroughAnIniFileOnDisk()
        {
            // The file is deleted before the asserts, so a failing assert leaves nothing in the
            // temp folder.
            var path = Path.GetTempFileName();
            var ini = new IniFile(path);
            // Written before Write; Hotel.99 must not appear in the result, which holds only 3 and
            // 7.
            ini.AddSetting(IntegratorHotelSettings.Section, "Hotel.99", "antigo");
            // The password has '=' to prove it survives the key=value format; ids go in as 7, 3
            // and come back sorted.
            IntegratorHotelSettings.Write(ini, new[]
            {
                new KeyValuePair<int, string>(7, "senha_com_="),
                new KeyValuePair<int, string>(3, "x")
            });
            // Lowercase "hotel." does not match the key prefix and is reported, not read.
            ini.AddSetting(IntegratorHotelSettings.Section, "hotel.8", Cripto.Encrypt("8_y"));
            // The key says company 5 but the credential starts with 6, so the entry is dropped
            // with an error.
            ini.AddSetting(IntegratorHotelSettings.Section, "Hotel.5", Cripto.Encrypt("6_z"));
            // A thousands separator makes the value invalid: MaxParallelHotels stays null and the
            // default applies.
            ini.AddSetting(IntegratorHotelSettings.IntegratorSection, IntegratorHotelSettings.MaxParallelHotelsKey, "1,000");
            ini.SaveSettings(path);

            var settings = IntegratorHotelSettings.Read(new IniFile(path), "http://h");
            File.Delete(path);

            Assert.True(settings.IsConfigured);
            Assert.Equal(new[] { 3, 7 }, System.Linq.Enumerable.Select(settings.Hotels, h => h.CompanyId));
            Assert.Equal("senha_com_=", settings.Hotels[1].Password);
            Assert.Null(settings.MaxParallelHotels);
            Assert.Contains("Entrada 'hotel.8' ignorada: use Hotel.<id da empresa>.", settings.Errors);
            Assert.Contains("Empresa 5 ignorada: a credencial pertence à empresa 6.", settings.Errors);
            Assert.Contains("MaxParallelHotels '1,000' inválido; usado o padrão.", settings.Errors);
            // Company id 0 is refused when writing.
            Assert.Throws<ArgumentException>(() => IntegratorHotelSettings.Write(ini, new[] { new KeyValuePair<int, string>(0, "x") }));
        }

        [Fact]
        public void ValidateEntriesReportsTheFirstProblem()
        {
            List<KeyValuePair<int, string>> hotels;
            Func<string, string, KeyValuePair<string, string>> row = (k, v) => new KeyValuePair<string, string>(k, v);

            // A fully blank row is skipped, not reported; "+12" is not accepted as an id. Rows are
            // counted from 1.
            Assert.Equal("Linha 2: informe o id numérico da empresa.",
                IntegratorHotelSettings.ValidateEntries(new[] { row("", ""), row("+12", "a") }, "PmsOnly", out hotels));
            // The id is trimmed; a whitespace-only password counts as missing.
            Assert.Equal("Linha 1: informe a senha de integração da empresa 5.",
                IntegratorHotelSettings.ValidateEntries(new[] { row(" 5 ", "  ") }, "PmsOnly", out hotels));
            Assert.Equal("A empresa 5 aparece mais de uma vez.",
                IntegratorHotelSettings.ValidateEntries(new[] { row("5", "a"), row("5", "b") }, "PmsOnly", out hotels));
            Assert.Equal("Hotéis do modo multi-hotel exigem o modo Somente PMS.",
                IntegratorHotelSettings.ValidateEntries(new[] { row("5", "a") }, "Full", out hotels));
            // The mode is trimmed and compared ignoring case, but the password is kept exactly,
            // spaces included.
            Assert.Null(IntegratorHotelSettings.ValidateEntries(new[] { row("5", " a ") }, " pmsonly ", out hotels));
            Assert.Equal(" a ", Assert.Single(hotels).Value);
        }

        [Fact]
        public void CriptoRoundTripAndCredentialKey()
        {
            var encrypted = Cripto.Encrypt("123_a_b");
            Assert.NotEqual("123_a_b", encrypted);
            Assert.Equal("123_a_b", Cripto.Decrypt(encrypted));

            InternalApiCredential credential;
            // The key is "<id>_<password>" split at the first underscore only, so "123_a_b" gives
            // password "a_b". Id 0 and an empty password both fail.
            Assert.True(InternalApiCredential.TryParseKey("u", Cripto.Decrypt(encrypted), out credential));
            Assert.Equal("a_b", credential.Password);
            Assert.False(InternalApiCredential.TryParseKey("u", "0_x", out credential));
            Assert.False(InternalApiCredential.TryParseKey("u", "12_", out credential));
        }

        [Fact]
        public void ModeParserAndPolicy()
        {
            // Blank means Full; "7" throws, so a number is not taken as an enum value.
            Assert.Equal(IntegratorMode.Full, IntegratorModeParser.Parse("  "));
            Assert.Equal(IntegratorMode.MikrotikOnly, IntegratorModeParser.Parse(" mikrotikonly "));
            Assert.Throws<ApplicationException>(() => IntegratorModeParser.Parse("7"));
            Assert.False(IntegratorModePolicy.RunsPms(IntegratorMode.MikrotikOnly));
            Assert.True(IntegratorModePolicy.RunsPms(IntegratorMode.PmsOnly));
            Assert.False(IntegratorModePolicy.RunsMikrotik(IntegratorMode.PmsOnly));
            Assert.True(IntegratorModePolicy.RunsMikrotik(IntegratorMode.Full));
        }
    }
}
