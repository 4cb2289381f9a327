using System;
using System.IO;
using System.Reflection;
using RaldeNo.Services.Core;
using RaldeNo.Services.Core.Entities;
using RaldeNo.Services.Integrator.Integration.Repositories;
using RaldeNo.Services.IntegratorValidator.Models;
using RaldeNo.Services.IntegratorValidator.Runner;
using RaldeNo.Services.IntegratorValidator.Validators;
using RaldeNo.Tests.Core;
using Xunit;

namespace RaldeNo.Tests.Validator
{
    /// <summary>
    /// xUnit disposes each test class instance, so the config file written by a test is removed
    /// after it.
    /// </summary>
    public class ValidatorTests : IDisposable
    {
        public void Dispose()
        {
            ApplicationBootStrapperTests.DeleteConfig();
        }

        /// <summary>
        /// Console.Out is restored in finally so a throw from Main leaves later output going to the
        /// console.
        /// </summary>
        private static string RunProgram(out int exitCode)
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                exitCode = Program.Main();
            }
            finally
            {
                Console.SetOut(previous);
            }

            return output.ToString();
        }

        [Fact]
        public void ProgramSkipsAllWithoutConfigAndFailsWhenTheCloudRefuses()
        {
            // With no config, every check is skipped and the exit code is 0.
            ApplicationBootStrapperTests.DeleteConfig();
            int exitCode;
            var output = RunProgram(out exitCode);

            Assert.Equal(0, exitCode);
            Assert.Contains("[Skipped] API RaldeNo (cloud)", output);
            Assert.Contains("[Skipped] Conexão com o PMS", output);
            Assert.Contains("[Skipped] Conexão com o Mikrotik", output);
            Assert.Contains("[Skipped] Pré-check-in / Reservas CM", output);

            // A free port with nothing listening gives a refused connection: the cloud check fails
            // and the exit code is 1.
            ApplicationBootStrapperTests.WriteConfig("http://127.0.0.1:" + LoopbackServer.FreePort(), "1_pw");
            output = RunProgram(out exitCode);

            Assert.Equal(1, exitCode);
            Assert.Contains("[Error] API RaldeNo (cloud)", output);
            Assert.Contains("Conexão recusada pelo servidor da RaldeNo.", output);
            // The cloud error must be printed before the PMS check, which is skipped once the
            // cloud is unreachable.
            Assert.True(output.IndexOf("[Error] API", StringComparison.Ordinal) < output.IndexOf("[Skipped] Conexão com o PMS", StringComparison.Ordinal));
        }

        [Fact]
        public void CloudFailuresAreClassifiedByStatus()
        {
            var status = 401;
            using (var server = new LoopbackServer((request, body) => Tuple.Create(status, "")))
            {
                ApplicationBootStrapperTests.WriteConfig(server.Url, "1_pw");
                // CloudReachable starts false and must stay false after a rejected call.
                var context = new ValidationContext { ConfigLoaded = true };

                var result = new CloudApiValidator().Validate(context);
                Assert.Equal(ValidationStatus.Error, result.Status);
                Assert.Equal("Credenciais rejeitadas pela RaldeNo (401).", result.Summary);

                status = 404;
                Assert.Equal("Empresa não encontrada na RaldeNo (404).", new CloudApiValidator().Validate(context).Summary);
                Assert.False(context.CloudReachable);
            }
        }

        private static ValidationContext ContextWith(IntegrationConfiguration integration)
        {
            return new ValidationContext { ConfigLoaded = true, CloudReachable = true, Company = new Company { Id = 1, IntegrationConfiguration = integration } };
        }

        [Fact]
        public void RestEndpointIsClassifiedByItsAnswer()
        {
            var status = 200;
            using (var server = new LoopbackServer((request, body) => Tuple.Create(status, "{\"ok\":true}")))
            {
                // A REST PMS: 2xx is Ok with the body in the details, 503 a warning, and 403 names
                // the missing authentication.
                var context = ContextWith(new IntegrationConfiguration { Pms = IntegrationPms.Anhembi, IntegrationUrl = server.Url });
                var ok = new PmsValidator().Validate(context);
                Assert.Equal(ValidationStatus.Ok, ok.Status);
                Assert.Contains("Body: {\"ok\":true}", ok.Details);

                status = 503;
                Assert.Equal(ValidationStatus.Warning, new PmsValidator().Validate(context).Status);
                status = 403;
                Assert.Contains("HTTP 403 (sem autenticação", new PmsValidator().Validate(context).Summary);
            }

            // Nothing listens on this port; the summary names the PMS that could not be reached.
            var unreachable = ContextWith(new IntegrationConfiguration { Pms = IntegrationPms.Synchro, IntegrationUrl = "http://127.0.0.1:" + LoopbackServer.FreePort() });
            var error = new PmsValidator().Validate(unreachable);
            Assert.Equal(ValidationStatus.Error, error.Status);
            Assert.Equal("Não foi possível alcançar a API do Synchro.", error.Summary);
        }

        [Fact]
        public void TxtFoldersUnmappedPmsAndPasswordMask()
        {
            // A GUID under the temp folder surely does not exist. Only the missing folder is
            // reported, each followed by ". ".
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var txt = new PmsValidator().Validate(ContextWith(new IntegrationConfiguration { Pms = IntegrationPms.Volare, InputPath = Path.GetTempPath(), OutputPath = missing }));
            Assert.Equal(ValidationStatus.Error, txt.Status);
            Assert.Equal("OutputPath não existe: " + missing + ". ", txt.Diagnosis);
            // OpenHotel with no paths set still passes.
            Assert.Equal(ValidationStatus.Ok, new PmsValidator().Validate(ContextWith(new IntegrationConfiguration { Pms = IntegrationPms.OpenHotel })).Status);

            // A PMS without a validator is a warning, not an error.
            var unmapped = new PmsValidator().Validate(ContextWith(new IntegrationConfiguration { Pms = IntegrationPms.Volux }));
            Assert.Equal(ValidationStatus.Warning, unmapped.Status);
            Assert.Equal("PMS 'Volux' não tem validador automático implementado.", unmapped.Summary);

            // Mask is private and found by name, so renaming it breaks this test. Password and PWD
            // are both masked, even a value holding '=', and the space before a key is kept.
            var mask = typeof(PmsValidator).GetMethod("Mask", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal("Data Source=h:1/cm;User Id=u; Password=***;PWD=***", mask.Invoke(null, new object[] { "Data Source=h:1/cm;User Id=u; Password=s3;PWD=x=y" }));
        }

        [Fact]
        public void RoomingListOutcomesFollowTheStatus()
        {
            var status = 200;
            // Only rooming-list uses status; every other path returns an AppHits company so
            // Initialize succeeds.
            using (var server = new LoopbackServer((request, body) => request.Url.AbsolutePath.EndsWith("rooming-list")
                ? Tuple.Create(status, "[]")
                : Tuple.Create(200, "{\"Id\":1,\"IntegrationConfiguration\":{\"Pms\":\"AppHits\"}}")))
            {
                ApplicationBootStrapperTests.WriteConfig(server.Url, "1_pw");
                // Initialize loads the company whose configuration the PmsValidator call below
                // uses.
                ApplicationBootStrapper.Initialize();

                // 401 and 403 both mean Unauthorized, 204 counts as Ok, and any unlisted code such
                // as 418 is UnexpectedStatus. StatusCode must echo the raw code.
                var expected = new[]
                {
                    Tuple.Create(204, AppHitsRoomingListOutcome.Ok), Tuple.Create(401, AppHitsRoomingListOutcome.Unauthorized),
                    Tuple.Create(403, AppHitsRoomingListOutcome.Unauthorized), Tuple.Create(409, AppHitsRoomingListOutcome.PmsMismatch),
                    Tuple.Create(502, AppHitsRoomingListOutcome.UpstreamError), Tuple.Create(418, AppHitsRoomingListOutcome.UnexpectedStatus)
                };
                foreach (var pair in expected)
                {
                    status = pair.Item1;
                    var check = new AppHitsRepository().CheckRoomingList();
                    Assert.Equal(pair.Item2, check.Outcome);
                    Assert.Equal(pair.Item1, check.StatusCode);
                }

                status = 418;
                var result = new PmsValidator().Validate(ContextWith(ApplicationBootStrapper.Company.IntegrationConfiguration));
                Assert.Equal("O JalbeZo respondeu HTTP 418 à consulta da App Hits.", result.Summary);
            }

            // With no server, Initialize throws, yet CheckRoomingList must report Unreachable
            // instead of throwing.
            var closed = "http://127.0.0.1:" + LoopbackServer.FreePort();
            ApplicationBootStrapperTests.WriteConfig(closed, "1_pw");
            Assert.Throws<Exception>(() => ApplicationBootStrapper.Initialize());
            Assert.Equal(AppHitsRoomingListOutcome.Unreachable, new AppHitsRepository().CheckRoomingList().Outcome);
        }

        [Fact]
        public void MikrotikBranchesWithoutARouter()
        {
            var validator = new MikrotikValidator();
            // With no company in the context, the check is skipped.
            Assert.Equal(ValidationStatus.Skipped, validator.Validate(new ValidationContext { CloudReachable = true }).Status);

            // A company without MikrotikConfiguration gives a warning, not an error.
            var context = ContextWith(null);
            Assert.Equal(ValidationStatus.Warning, validator.Validate(context).Status);

            // A blank password is reported as incomplete before any connection is tried.
            context.Company.MikrotikConfiguration = new MikrotikConfiguration { Ip = "127.0.0.1", Login = "admin", Password = "" };
            Assert.Equal("MikrotikConfiguration incompleta (login ou senha em branco).", validator.Validate(context).Summary);

            // No router answers on loopback, so a socket failure is expected and its
            // SocketException kept on the result.
            context.Company.MikrotikConfiguration.Password = "x";
            var refused = validator.Validate(context);
            Assert.Equal(ValidationStatus.Error, refused.Status);
            Assert.Equal("Falha de socket ao contatar o Mikrotik (127.0.0.1).", refused.Summary);
            Assert.IsAssignableFrom<System.Net.Sockets.SocketException>(refused.Exception);
        }
    }
}
