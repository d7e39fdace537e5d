using System;
using System.Collections;

namespace ZalveTor
{
    /// <summary>
    /// Command history. Index 0 holds an empty entry, and an index equal to Count means the
    /// position is past the newest command.
    /// </summary>
    public class HistoryBuffer
    {
        private int _historyIndex;     //index of the last printed command
        private ArrayList _historyBuffer;  //commands history

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryBuffer" /> class.
        /// </summary>
        public HistoryBuffer()
        {
            _historyBuffer = new ArrayList();
            _historyBuffer.Add(string.Empty); //empty entry
            _historyIndex = 0;
        }

        /// <summary>
        /// Adds the last executed command at the end of History Buffer
        /// </summary>
        /// <param name="command">The command</param>
        public void AppendCommand(string command)
        {
            _historyBuffer.Add(command);
            // The index moves past the end so the next Up returns this command.
            _historyIndex = _historyBuffer.Count;
        }

        /// <summary>
        /// Gets the previous command from the history
        /// </summary>
        /// <returns> The previous command from the buffer</returns>
        public string GetPrevCommand()
        {
            // Stops at index 0, which returns the empty entry.
            if (_historyIndex != 0)
                _historyIndex--;
            return (string)_historyBuffer[_historyIndex];
        }

        /// <summary>
        /// Gets the next command from the history
        /// </summary>
        /// <returns>The next command from the buffer</returns>
        public string GetNextCommand()
        {
            // When past the end, Down gives an empty string and the index does not move.
            if (_historyIndex >= _historyBuffer.Count)
                return string.Empty;
            // At the newest entry the index stays put, so repeated Down keeps returning it.
            if (_historyIndex < (_historyBuffer.Count - 1))
                _historyIndex++;
            return (string)_historyBuffer[_historyIndex];
        }

        /// <summary>
        /// Resets the History buffer index in order to point at the end of History buffer.
        /// This is called when a new breakpoint is encountered.
        /// </summary>
        public void ResetHistoryIndex()
        {
            _historyIndex = _historyBuffer.Count;
        }
    }
}
