/*
 * Immutable bundle for one command: its text, target debugger process, thread, result handler and
 * cache-invalidation flags, set once in the constructor and exposed through read-only properties.
 */
using System;
using EnvDTE;
using Microsoft.VisualStudio.Debugger;

namespace ZalveTor
{
    public class PinRequest
    {
        string _request;
        DkmProcess _process;
        int _threadID;
        IRequestHandler _requestHandler;
        UInt64 _invalidateFlags;

        /// <summary>
        /// When invalidateFlags is nonzero, a successful command is followed by a message asking
        /// the lower component to drop cached state; the default 0 skips that step.
        /// </summary>
        public PinRequest(string request, DkmProcess process, int threadID, IRequestHandler requestHandler, UInt64 invalidateFlags = 0)
        {
            _request = request;
            _process = process;
            _threadID = threadID;
            _requestHandler = requestHandler;
            _invalidateFlags = invalidateFlags;
        }

        public string Request
        {
            get
            {
                return _request;
            }
        }

        /// <summary>
        /// A null process makes sending stop early with an error message.
        /// </summary>
        public DkmProcess Process
        {
            get
            {
                return _process;
            }
        }

        public int ThreadID
        {
            get
            {
                return _threadID;
            }
        }

        public UInt64 InvalidateFlags
        {
            get
            {
                return _invalidateFlags;
            }
        }

        public IRequestHandler RequestHandler
        {
            get
            {
                return _requestHandler;
            }
        }
    }
}
