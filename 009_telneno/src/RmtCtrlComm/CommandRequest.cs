/*
 * Encodes and decodes the ASCII frames exchanged with the service: STX, fields joined by RS, an
 * optional ENQ, then ETX. The list constructor builds an outgoing frame in one exact-size array.
 * For incoming bytes, the parameterless constructor is followed by one or more ReceiveData calls,
 * which keep appending to m_aData until the frame ends in ETX; m_nRawRequestUsed counts the bytes
 * held and bounds every later read. Once IsComplete holds, GetCommand and GetArguments locate the
 * five-letter command and split the fields after it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace telneno.RmtCtrlComm
{
    public abstract class CommandMessage
    {
        public const int STX = 0x02;
        public const int ETX = 0x03;
        public const int ENQ = 0x05;
        public const int GS = 0x1D;
        public const int RS = 0x1E;
        public const int EM = 0x19;

        public const int MAX_BUFFER_SIZE = 4096;
        public const int COMMAND_SIZE = 5;
    }

    public class CommandRequest : CommandMessage
    {
        private enum PositionIndex { Start = 0, Target = 1 };

        private byte[] m_aData;
        private int m_nDataSize;
        private int m_nRawRequestUsed;

        public CommandRequest() { } // Used in TcpComm::Receive

        public CommandRequest(List<string> cValues, bool bEnquiry = false) // Used in UI Request creation
        {
            int nStart = 1;

            // The size is STX, the optional ENQ, ETX, one RS between each pair of values, plus the
            // text. For {"WEXPM", "1"} with an enquiry: 1 + 1 + 1 + 1 + 5 + 1 = 10 bytes, laid out
            // as STX WEXPM RS 1 ENQ ETX.
            m_nDataSize = nStart + (bEnquiry ? 1 : 0) + 1 + cValues.Count - 1;
            foreach (string sValue in cValues)
            {
                m_nDataSize += sValue.Length;
            }

            m_aData = new byte[m_nDataSize];
            m_nRawRequestUsed = m_nDataSize;

            m_aData[(int)PositionIndex.Start] = STX;

            int nValuesIndex = nStart;
            foreach (string sValue in cValues)
            {
                if (nValuesIndex != nStart)
                {
                    m_aData[nValuesIndex] = RS;
                    nValuesIndex++;
                }
                // ASCII gives one byte per character, so the string length is also the number of
                // bytes copied.
                Buffer.BlockCopy(Encoding.ASCII.GetBytes(sValue), 0, m_aData, nValuesIndex, sValue.Length);
                nValuesIndex += sValue.Length;
            }


            if (bEnquiry)
                m_aData[m_nDataSize - 2] = ENQ;
            m_aData[m_nDataSize - 1] = ETX;
        }


        /// <summary>
        /// Returns how many bytes of aData were consumed. An STX restarts the frame and drops the
        /// bytes before it; an ETX ends the frame and returns the index just past it, leaving later
        /// bytes to the caller. Worked case: the chunk STX R E ends without ETX, so a 4096-byte
        /// buffer is allocated, 3 bytes are copied and 3 is returned. The next chunk, X P M ETX,
        /// hits ETX at index 3 with no STX, appends 4 bytes (7 used) and returns 4.
        /// </summary>
        public int ReceiveData(byte[] aData, int nDataSize)
        {
            int nIncrement = 0;
            int? nStart = null;

            while (nIncrement < nDataSize)
            {
                if (aData[nIncrement] == STX)
                {
                    nStart = nIncrement;
                    m_aData = Array.Empty<byte>();
                }
                else if (aData[nIncrement] == ETX)
                {
                    int nDataReadCount;
                    if (nStart != null)
                    {
                        // When STX and ETX are in the same chunk, the frame is copied into a new
                        // array of exactly its length, replacing anything buffered earlier.
                        nDataReadCount = nIncrement - nStart.Value + 1;
                        m_nDataSize = nDataReadCount;
                        m_aData = new byte[m_nDataSize];
                        m_nRawRequestUsed = 0;
                    }
                    else if (m_aData != null && m_aData.Length > 0)
                    {
                        nDataReadCount = nIncrement + 1;

                        if (m_nRawRequestUsed + nDataReadCount > MAX_BUFFER_SIZE)
                        {
                            throw new Exception("Maximum buffer size reached");
                        }
                    }
                    else
                    {
                        // An ETX with no STX in this chunk and nothing buffered belongs to no
                        // frame, so it is skipped.
                        nIncrement++;
                        continue;
                    }

                    Buffer.BlockCopy(aData, nIncrement - nDataReadCount + 1, m_aData, m_nRawRequestUsed, nDataReadCount);
                    m_nRawRequestUsed += nDataReadCount;
                    return ++nIncrement;
                }

                nIncrement++;
            }

            if ((m_aData != null && m_aData.Length > 0) || nStart != null)
            {
                if (m_aData == null || m_aData.Length == 0)
                {
                    m_nDataSize = MAX_BUFFER_SIZE;
                    m_aData = new byte[m_nDataSize];
                    m_nRawRequestUsed = 0;
                }

                // Without an STX the whole chunk continues the buffered frame.
                int nDataReadCount = nDataSize - (nStart ?? 0);

                // A partial frame must stay under MAX_BUFFER_SIZE bytes in total; otherwise this
                // throws and TcpCommClient drops the message.
                if (m_nRawRequestUsed + nDataReadCount >= MAX_BUFFER_SIZE)
                {
                    throw new Exception("Maximum buffer size reached");
                }

                Buffer.BlockCopy(aData, nIncrement - nDataReadCount, m_aData, m_nRawRequestUsed, nDataReadCount);
                m_nRawRequestUsed += nDataReadCount;
            }

            return nIncrement;
        }

        public bool IsComplete()
        {
            return ((m_aData != null) && (m_nRawRequestUsed > 0) && (m_aData[m_nRawRequestUsed - 1] == ETX));
        }

        public byte[] GetData()
        {
            return m_aData;
        }

        public int GetDataSize()
        {
            return m_nDataSize;
        }

        public CommandType? GetCommand()
        {
            if ((IsComplete()) && (GetCommandIndex() is int nCommandIndex) && (Enum.TryParse(Encoding.ASCII.GetString(m_aData, nCommandIndex, COMMAND_SIZE), out CommandType eCommandType)))
            {
                return eCommandType;
            }

            return null;
        }

        public List<string> GetArguments()
        {
            if ((IsComplete()) && (GetCommandIndex() is int nCommandIndex))
            {
                List<string> aArguments = new();
                string sArgument = "";

                // Each GS, RS, ENQ or ETX closes the current field, and empty fields are dropped;
                // a field starting with EM comes back as an empty string. For STX REXPM RS 1 ENQ
                // ETX, the scan starts after the command: RS closes nothing, "1" is closed by ENQ,
                // and the list is ["1"].
                for (int nIndex = (nCommandIndex + COMMAND_SIZE); nIndex < m_nRawRequestUsed; nIndex++)
                {
                    switch (m_aData[nIndex])
                    {
                        case GS:
                        case RS:
                        case ENQ:        // End of Enquiry
                        case ETX:    // End Marker
                            if (sArgument.Length > 0)
                            {
                                aArguments.Add(sArgument[0] != EM ? sArgument : "");
                                sArgument = "";
                            }
                            break;
                        default:
                            sArgument += Encoding.ASCII.GetString(m_aData, nIndex, 1);
                            break;
                    }
                }
                return aArguments;
            }

            return null;
        }

        private int? GetCommandIndex()
        {
            // The scan starts at 1 because index 0 holds STX. The first R, W, S or N byte is taken
            // as the command start, which is index 1 for frames built by the list constructor.
            for (int nIndex = 1; nIndex < m_nRawRequestUsed; nIndex++)
            {
                if (m_aData[nIndex] == 'R' || m_aData[nIndex] == 'W' ||     // Read or Write Key
                m_aData[nIndex] == 'S' ||     // Subscribe Key
                m_aData[nIndex] == 'N')       // Notify Key
                {
                    return nIndex;
                }
            }

            return null;
        }
    }
}
