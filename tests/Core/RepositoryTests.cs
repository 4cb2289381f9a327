using System;
using System.Linq;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;
using RaldeNo.Services.Core;
using RaldeNo.Services.Core.Entities;
using RaldeNo.Services.Core.Repositories;
using RaldeNo.Services.Core.Services;
using Xunit;

namespace RaldeNo.Tests.Core
{
    public class RepositoryTests
    {
        /// <summary>
        /// The handlers below compare request paths and counters, so each test builds its
        /// repository on a fresh server URL.
        /// </summary>
        private static InternalApiCredential Credential(LoopbackServer server)
        {
            return new InternalApiCredential(server.Url, 3, "pw");
        }

        [Fact]
        public void AccessWritesTryThreeTimesAndStopAtTheFirstOk()
        {
            var calls = 0;
            // Only the second request gets 200 and every other one gets 500, so Add must retry
            // once and then stop: two calls.
            using (var server = new LoopbackServer((request, body) => Tuple.Create(++calls == 2 ? 200 : 500, "")))
            {
                var repository = new AccessRepository(Credential(server));
                repository.Add(new Access { Login = "ana", EndDate = new DateTime(2026, 12, 31, 12, 0, 0) });
                Assert.Equal(2, calls);

                // From 10 the counter never hits 2 again, so every answer is 500: Update makes all
                // three tries (10 to 13) and returns false.
                calls = 10;
                Assert.False(repository.Update(new Access { Id = 5 }));
                Assert.Equal(13, calls);

                // Back to 0, so Close gets 500 then 200. Add made 2 requests and Update 3, so
                // Skip(5) leaves just the two PUTs from Close.
                calls = 0;
                Assert.True(repository.Close(5));
                Assert.Equal(new[] { "PUT", "PUT" }, server.Requests.Skip(5).Select(r => r.Split(' ')[0]));
                Assert.StartsWith("PUT /api/integration/accesses/close/5", server.Requests.Last());
            }
        }

        [Fact]
        public void AccessesForLoginParseDatesAndFailureGivesEmptyList()
        {
            // The date is day/month/year and must come back as 31 December, not fail or swap day
            // and month.
            var answer = "[{\"Id\":1,\"Login\":\"ana\",\"EndDate\":\"31/12/2026 12:00:00\"}]";
            using (var server = new LoopbackServer((request, body) => Tuple.Create(200, answer)))
            {
                var repository = new AccessRepository(Credential(server));
                var access = Assert.Single(repository.GetCurrentAccessesForLogin("ana"));
                Assert.Equal(new DateTime(2026, 12, 31, 12, 0, 0), access.EndDate);
                Assert.Contains("login=ana", server.Requests.Last());

                // A 200 whose body is not JSON must give an empty list, not an exception.
                answer = "<html>erro</html>";
                Assert.Empty(repository.GetCurrentAccessesForLogin("ana"));
            }
        }

        [Fact]
        public void CompanyRepositoryFailuresBecomeCleanExceptions()
        {
            // Every path gets 401 except the status update, which gets 409, so each call exercises
            // a different failure.
            using (var server = new LoopbackServer((request, body) => Tuple.Create(request.Url.AbsolutePath.EndsWith("pmscommunicationstatus") ? 409 : 401, "")))
            {
                var repository = new CompanyRepository(Credential(server));
                // Assert.Throws matches the exact type, so GetById must throw a plain Exception,
                // not a subclass.
                var error = Assert.Throws<Exception>(() => repository.GetById(3));
                Assert.Contains("HTTP 401", error.Message);

                Assert.Throws<InvalidOperationException>(() =>
                    repository.UpdatePmsCommunicationStatus(PmsCommunicationStatus.Error, PmsCommunicationMessageCode.DatabaseConnectionFailed));
                // The body is still sent before the 409; Error is serialised as the number 2.
                Assert.Contains("\"Status\":2", server.Requests.Last());
            }
        }

        /// <summary>
        /// Only GetQueueUrl is overridden; the loopback ServiceURL keeps any other call away from a
        /// real AWS endpoint.
        /// </summary>
        private class FakeSqs : AmazonSQSClient
        {
            public FakeSqs() : base(new BasicAWSCredentials("a", "b"), new AmazonSQSConfig { ServiceURL = "http://127.0.0.1:1" })
            { }

            public override GetQueueUrlResponse GetQueueUrl(GetQueueUrlRequest request)
            {
                // Any other name throws QueueDoesNotExistException, which AwsSqsService must turn
                // into false or null.
                if (request.QueueName != "existe")
                {
                    throw new QueueDoesNotExistException("não existe");
                }

                return new GetQueueUrlResponse { QueueUrl = "http://fila/existe" };
            }
        }

        [Fact]
        public void SqsQueueLookupsTurnMissingQueueIntoFalseAndNull()
        {
            var service = new AwsSqsService(new FakeSqs());

            Assert.True(service.QueueExists("existe"));
            Assert.False(service.QueueExists("outra"));
            Assert.Equal("http://fila/existe", service.GetQueueUrl("existe"));
            Assert.Null(service.GetQueueUrl("outra"));
        }
    }
}
