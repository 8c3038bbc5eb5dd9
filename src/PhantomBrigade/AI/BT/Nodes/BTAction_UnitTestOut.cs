/*
 * UnitTestText is a single shared text buffer backed by a StringWriter. BTAction_UnitTestOut
 * stores output strings, a wait count and a result, but its update returns Success on every tick,
 * and its initialize and terminate hooks do nothing.
 */
using System.IO;

namespace PhantomBrigade.AI.BT.Nodes
{
    public class UnitTestText
    {
        public static UnitTestText ins { get; } = new UnitTestText();
        private StringWriter sw;
        /// <summary>
        /// sw starts null, so Value needs a prior Clear or Write.
        /// </summary>
        public string Value => sw.ToString();

        public void Clear()
        {
            // Replaces the writer, which discards everything written before.
            sw = new StringWriter();
        }

        public void Write(string p_str)
        {
            // The first Write creates the writer, so callers need not call Clear first.
            if (sw == null)
            {
                Clear();
            }
            sw.Write(p_str);
        }
    }

    public class BTAction_UnitTestOut : BTNodeWithoutState
    {
        private string m_outInit;
        private string m_outUpdate;
        private string m_outTerminate;

        private int m_waitMax;
        private int m_waitCurrent;

        private bool m_result;

        public BTAction_UnitTestOut(string p_outInit, string p_outUpdate, string p_outTerminate, int p_numCallsToWait, bool p_result)
        {
            m_outInit = p_outInit;
            m_outUpdate = p_outUpdate;
            m_outTerminate = p_outTerminate;
            m_waitMax = p_numCallsToWait;
            m_result = p_result;
        }

        protected override void OnInitialize(AIEntity p_myEntity)
        {
            
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            return BTStatus.Success;
        }

        protected override void OnTerminate(AIEntity p_myEntity)
        {
            
        }
    }
}
