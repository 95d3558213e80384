/*
 * A flag that one thread can set or reset while another polls it without locking.
 */
namespace Common
{
    public class Signal
    {
        private volatile bool m_bSignalSet;
        public void Set() { m_bSignalSet = true; }
        public bool IsSet { get { return m_bSignalSet; } }
        public void Reset() { m_bSignalSet = false; }
    }
}
