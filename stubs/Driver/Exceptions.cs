// Stand-in for the test-driver SDK's exceptions and its queue of callbacks run on the caller's thread.
using System;
using System.Collections.Generic;

namespace AltTester.AltTesterSDK.Driver
{
    public class AltException : Exception
    {
        public AltException() { }
        public AltException(string message) : base(message) { }
    }

    /// <summary>The server refused the connection or could not be reached; the message is the server's reason.</summary>
    public class ConnectionException : AltException
    {
        public ConnectionException(string message) : base(message) { }
    }

    public class ConnectionTimeoutException : AltException
    {
        public ConnectionTimeoutException() { }
    }

    public class CommandResponseTimeoutException : AltException
    {
        public CommandResponseTimeoutException() { }
    }

    public class NotFoundException : AltException
    {
        public NotFoundException(string message) : base(message) { }
    }

    public class FormatException : AltException
    {
        public FormatException(string message) : base(message) { }
    }

    public delegate void SendResponse();

    /// <summary>Callbacks queued from any thread, run by Cycle on the thread that calls it.</summary>
    public class AltResponseQueue
    {
        private readonly Queue<SendResponse> queue = new Queue<SendResponse>();

        public void ScheduleResponse(SendResponse response)
        {
            lock (queue) queue.Enqueue(response);
        }

        /// <summary>Runs the callbacks queued so far; those they queue run on the next Cycle.</summary>
        public void Cycle()
        {
            SendResponse[] due;
            lock (queue)
            {
                due = queue.ToArray();
                queue.Clear();
            }
            foreach (var response in due) response();
        }
    }
}
