using System.Threading;
using System.Collections.Concurrent;

namespace ZalveTor
{
    /// <summary>
    /// Pin connections manager manages the order of request sending.
    /// It also updates the Pin window with responses.
    /// The manager creates a separate thread for sending requests and getting responses.
    /// The main thread is used to update the Pin window when the manager is set to "push" a response.
    /// </summary>
    public class PinConnectionsManager
    {
        /// <summary>
        /// This is the container for requests to Pin.
        /// We have a PRODUCER-CONSUMER situation here: the main thread PRODUCES requests as the commands
        /// that the client (the user) enters into the Pin window, and the requests are CONSUMED by a separate thread
        /// -- the request handler.
        /// We need a thread-safe queue for this purpose. Typical List is not used because the list needs to
        /// be locked as a whole (preventing race conditions as the main thread tries to write the buffer while
        /// the request handler tries to read it). Locking whole list will result in constantly waiting to access it.
        /// This is a collection aimed at exactly the situation of producer/consumer (see https://msdn.microsoft.com/en-us/library/dd381779.aspx).
        /// In the primary usage it's a buffer between producing and consuming threads, while a lock is needed only to
        /// write/read the buffer itself. The amount of time block lasts is negligently small.
        /// </summary>
        private static ConcurrentQueue<PinRequest> _requestQueue;
        private static SynchronizationContext _uiContext;
        private static Thread _requestHandler;
        private static readonly object _locker = new object();

        /// <summary>
        /// Must run on the UI thread, because the captured context is where replies are posted;
        /// calling it again starts another handler thread.
        /// </summary>
        public static void Init()
        {
            _requestQueue = new ConcurrentQueue<PinRequest>();
            _uiContext = SynchronizationContext.Current;
            // The handler runs an endless loop; as a foreground thread it keeps running until the
            // process ends.
            _requestHandler = new Thread(ProcessRequests);
            _requestHandler.Start();
        }
        /// <summary>
        /// This function appends a request to the queue. It's called from the main thread.
        /// </summary>
        /// <param name="pinRequest">A request to append</param>
        public static void AppendRequest(PinRequest pinRequest)
        {
            // Enqueue and Pulse share the lock with the handler's wait loop, so a request added
            // between its empty check and Wait still wakes it.
            lock (_locker)
            {
                _requestQueue.Enqueue(pinRequest);
                Monitor.Pulse(_locker);
            }
        }
        /// <summary>
        /// This is a function run on a separate thread.
        /// It processes requests in the order they were appended to the queue (FIFO).
        /// As soon as the request handler has the response, it sets the Pin window.
        /// The synchronization context effects updating the Pin window in the main thread.
        /// </summary>
        private static void ProcessRequests()
        {
            while (true)
            {
                lock (_locker)
                {
                    // The loop rechecks emptiness so a wake-up without a new item waits again.
                    while (_requestQueue.IsEmpty)
                        Monitor.Wait(_locker);
                }

                // Dequeue happens outside the lock, so a slow send never blocks producers.
                PinRequest head;
                if (!_requestQueue.TryDequeue(out head))
                    continue;

                // Get response from Pin and update the Pin window
                string pinResponse = string.Empty;
                bool noerror = false;

                // Requests are sent one at a time in order, and each call blocks this thread until
                // its reply arrives.
                SendReceive(head, ref pinResponse, ref noerror);
                // The result reaches the window on the UI thread through the captured context,
                // because WPF controls may only be touched there.
                _uiContext.Post(c => head.RequestHandler.OnResult(pinResponse, noerror), null);
            }
        }

        private static void SendReceive(PinRequest request, ref string pinResponse, ref bool noerror)
        {
            // Reset so a send that writes nothing yields an empty reply.
            pinResponse = string.Empty;
            PinMessageService.Send(request, ref pinResponse, ref noerror);
        }
    }
}
