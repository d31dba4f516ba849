using System.Collections.Generic;

namespace Melledor.StreamingServer.Utility
{
    /// <summary>
    /// Whether a new reader must start at an entry point (an SI frame) or may start at any frame.
    /// </summary>
    public enum EntryBehaviour
    {
        EntryPointNotRequired,
        EntryPointRequired
    }

    /// <summary>
    /// Where a new queue position starts.
    /// </summary>
    public enum EntryMode
    {
        /// <summary> The latest buffered entry point, or (entry points not required) the oldest frame. </summary>
        BufferedFrame,
        /// <summary> The next entry point enqueued. </summary>
        WaitForNextEntryPoint
    }

    /// <summary>
    /// Bounded buffer of the encoder's frames. Each reader holds a QueuePosition and reads the
    /// frames in order from it; a reader the buffer overruns is handed back by the call that
    /// dropped its next frame.
    /// </summary>
    public class RollingDataBuffer
    {
        private readonly object _lock = new object();
        private readonly List<DataFrame> _frames = new List<DataFrame>();
        private readonly List<bool> _isEntryPoint = new List<bool>();
        private readonly List<QueuePosition> _positions = new List<QueuePosition>();
        private long _firstSeq;

        public RollingDataBuffer(int maxBufferLen)
        {
            MaxBufferLen = maxBufferLen;
            EntryBehaviour = EntryBehaviour.EntryPointNotRequired;
        }

        public int MaxBufferLen { get; private set; }

        public EntryBehaviour EntryBehaviour { get; set; }

        public QueuePosition CreateQueuePosition()
        {
            return CreateQueuePosition(EntryMode.BufferedFrame);
        }

        public QueuePosition CreateQueuePosition(EntryMode mode)
        {
            lock (_lock)
            {
                QueuePosition qp = new QueuePosition(this, mode);
                if (mode == EntryMode.BufferedFrame)
                {
                    int index = _isEntryPoint.LastIndexOf(true);
                    if (index < 0 && EntryBehaviour == EntryBehaviour.EntryPointNotRequired && _frames.Count > 0)
                    {
                        index = 0;
                    }
                    if (index >= 0)
                    {
                        qp.Next = _firstSeq + index;
                    }
                }
                _positions.Add(qp);
                return qp;
            }
        }

        /// <summary>
        /// Stops tracking a reader's position.
        /// </summary>
        public void RemoveQueuePosition(QueuePosition qp)
        {
            lock (_lock)
            {
                _positions.Remove(qp);
            }
        }

        public List<QueuePosition> Enqueue(DataFrame frame)
        {
            return Add(frame, false);
        }

        public List<QueuePosition> EnqueueEntryPoint(DataFrame frame)
        {
            return Add(frame, true);
        }

        /// <summary>
        /// Empties the buffer and hands back every position that was reading from it.
        /// </summary>
        public List<QueuePosition> Clear()
        {
            lock (_lock)
            {
                _firstSeq += _frames.Count;
                _frames.Clear();
                _isEntryPoint.Clear();
                List<QueuePosition> removed = new List<QueuePosition>(_positions);
                _positions.Clear();
                return removed;
            }
        }

        private List<QueuePosition> Add(DataFrame frame, bool isEntryPoint)
        {
            List<QueuePosition> overrun = new List<QueuePosition>();
            lock (_lock)
            {
                long seq = _firstSeq + _frames.Count;
                _frames.Add(frame);
                _isEntryPoint.Add(isEntryPoint);

                foreach (QueuePosition qp in _positions)
                {
                    if (!qp.HasPosition && (isEntryPoint || (qp.Mode == EntryMode.BufferedFrame && EntryBehaviour == EntryBehaviour.EntryPointNotRequired)))
                    {
                        qp.Next = seq;
                    }
                }

                while (_frames.Count > MaxBufferLen)
                {
                    _frames.RemoveAt(0);
                    _isEntryPoint.RemoveAt(0);
                    _firstSeq++;
                }

                foreach (QueuePosition qp in _positions)
                {
                    if (qp.HasPosition && qp.Next < _firstSeq)
                    {
                        overrun.Add(qp);
                    }
                }
                foreach (QueuePosition qp in overrun)
                {
                    _positions.Remove(qp);
                }
            }
            return overrun;
        }

        private DataFrame Dequeue(QueuePosition qp)
        {
            lock (_lock)
            {
                if (!qp.HasPosition || qp.Next < _firstSeq || qp.Next >= _firstSeq + _frames.Count)
                {
                    return null;
                }
                return _frames[(int)(qp.Next++ - _firstSeq)];
            }
        }

        /// <summary>
        /// One reader's place in the buffer.
        /// </summary>
        public class QueuePosition
        {
            private readonly RollingDataBuffer _buffer;

            internal QueuePosition(RollingDataBuffer buffer, EntryMode mode)
            {
                _buffer = buffer;
                Mode = mode;
            }

            internal EntryMode Mode { get; private set; }

            internal long Next { get; set; } = -1;

            /// <summary>
            /// False while the reader waits for its first frame.
            /// </summary>
            public bool HasPosition
            {
                get { return Next >= 0; }
            }

            /// <summary>
            /// The reader's next frame, or null when it has read everything buffered (or was
            /// overrun).
            /// </summary>
            public DataFrame Dequeue()
            {
                return _buffer.Dequeue(this);
            }
        }
    }
}
