/*
 * Wraps an injected Amazon SQS client to look up, create, send to and receive from queues. Both
 * lookups turn QueueDoesNotExistException into false or null, and other client exceptions
 * propagate. Creation, sending and receiving return the queue URL, message id or message list, or
 * null when the client returns no response object.
 */
using System.Collections.Generic;
using Amazon.SQS;
using Amazon.SQS.Model;

namespace RaldeNo.Services.Core.Services
{
    public class AwsSqsService
    {
        /// <summary>
        /// Service download https://aws.amazon.com/pt/sdk-for-net/
        /// </summary>
        private IAmazonSQS _client;

        public AwsSqsService(IAmazonSQS client)
        {
            _client = client;
        }

        /// <summary>
        /// Checa se a fila existe
        /// </summary>
        public bool QueueExists(string queueName)
        {
            var request = new GetQueueUrlRequest(queueName);

            try
            {
                // The URL is discarded; only whether the lookup throws matters.
                _client.GetQueueUrl(request);

                return true;
            }
            catch (QueueDoesNotExistException)
            {
                return false;
            }
        }

        /// <summary>
        /// Obtém a url da fila
        /// </summary>
        public string GetQueueUrl(string queueName)
        {
            var request = new GetQueueUrlRequest(queueName);
            try
            {
                return _client.GetQueueUrl(request)?.QueueUrl;
            }
            catch (QueueDoesNotExistException)
            {
                return null;
            }
        }

        public string CreateQueue(string queueName)
        {
            var request = new CreateQueueRequest(queueName);

            // For a queue that already exists with the same attributes, SQS returns its URL
            // instead of failing.
            return _client.CreateQueue(request)?.QueueUrl;
        }

        public string SendMessage(string message, string queueUrl)
        {
            var request = new SendMessageRequest
            {
                QueueUrl = queueUrl,
                MessageBody = message
            };
            return _client.SendMessage(request)?.MessageId;
        }
        /// <summary>
        /// Recebe mensagens da fila
        /// </summary>
        public List<Message> ReceiveMessages(string queueUrl)
        {
            var request = new ReceiveMessageRequest(queueUrl);
            // SQS returns at most 10 messages per receive, and it may return fewer or none.
            request.MaxNumberOfMessages = 10;


            return _client.ReceiveMessage(request)?.Messages;
        }
    }
}
