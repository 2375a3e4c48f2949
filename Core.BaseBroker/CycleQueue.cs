/*
 * Fixed-size ring buffer whose array has one slot more than the requested capacity. Begin equal to
 * end means empty, and end one step behind begin means full. Enqueue returns false instead of
 * overwriting when the buffer is full. ThreadSafeEnqueue wraps Enqueue in a lock on a private
 * object.
 */
namespace Core.BaseBroker
{
    /// <summary>
    /// 由Object組成的環形符列
    /// </summary>
    /// <example>
    /// static CycleQueue&lt;LinkedList&lt;ATask&gt;&gt; s_CaqueTopBody = new CycleQueue&lt;LinkedList&lt;ATask&gt;&gt;(1000);
    /// 另一種等效的寫法
    /// static CycleQueue s_CaqueTopBody = new CycleQueue(1000);
    /// </example>
    public class CycleQueue<T>
    {
        private object m_EnqueueLocker;
        /// <summary>
        /// Array length, which is capacity plus one. Add wraps an index back to 0 when it reaches
        /// m_iMax - 1.
        /// </summary>
        private int m_iMax;
        private T[] m_Data;
        /// <summary>
        /// m_iBeg is the next slot to read and m_iEnd the next slot to write.
        /// </summary>
        private int m_iBeg;
        private int m_iEnd;

        public CycleQueue(int iMax)
        {
            Init();
            SetMaxCount(iMax);
        }

        private void Init()
        {
            m_EnqueueLocker = new object();
            m_iMax = -1;
            m_Data = null;

            /* 暫存器初始化 */
            m_iBeg = -1;
            m_iEnd = -1;
        }

        public void SetMaxCount(int iMax)
        {
            // Example: iMax 1000 gives m_iMax 1001 and a 1001-slot array, which holds at most 1000
            // items.
            m_iMax = iMax + 1;
            if (m_Data == null)
            {
                m_Data = new T[iMax + 1];
                m_iBeg = 0;
                m_iEnd = 0;
            }
        }



        public bool Enqueue(T obj)
        {
            // Full test, with capacity 3 (array of 4): beg 0 and end 3 give Add(3) = 0 = beg, so
            // the item is refused.
            if (m_iBeg == Add(m_iEnd))
                return false;

            m_Data[m_iEnd] = obj;
            m_iEnd = Add(m_iEnd);

            return true;
        }
        public T Dequeue()
        {
            // An empty queue returns default(T), the same value a stored default would give.
            T obj = default(T);
            if (Count > 0)
            {
                obj = m_Data[m_iBeg];
                m_iBeg = Add(m_iBeg);
            }
            return obj;
        }
        public int Count
        {
            get
            {
                int iCnt = m_iEnd - m_iBeg;

                // Wrap-around example: m_iMax 4, beg 3, end 1 gives 1 - 3 = -2, plus 4 = 2 items.
                if (0 > iCnt) iCnt += m_iMax;

                return iCnt;
            }
        }

        public void Clear()
        {
            // Only the indices are reset; old references stay in the array until overwritten.
            m_iBeg = 0;
            m_iEnd = 0;
        }

        private int Add(int iIDX)
        {
            if (iIDX == m_iMax - 1)
                return 0;
            else
            {
                iIDX++;
                return iIDX;
            }
        }

        public bool ThreadSafeEnqueue(T obj)
        {
            // Monitor.Enter and Exit in try/finally work like a lock statement, so the lock is
            // released even if Enqueue throws.
            object lockTarget = m_EnqueueLocker;
            System.Threading.Monitor.Enter(lockTarget);
            try
            {
                return Enqueue(obj);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockTarget);
            }
        }
    }

    /// <summary>
    /// 由Object組成的環形符列
    /// </summary>
    /// <example>
    /// static CycleQueue s_CaqueTopBody = new CycleQueue(1000);
    /// </example>
    public class CycleQueue : CycleQueue<object>
    {
        public CycleQueue(int iMax)
            : base(iMax)
        {

        }
    }
}
